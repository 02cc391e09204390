using System;

namespace Framework.CodeAnnotations
{
    /// <summary>
    /// Apply this attribute to a method, property, field or parameter to indicate that it never returns a null value, 
    /// and to lay the burden on code analysis to locate any API methods that return null or do not use error codes 
    /// to indicate exceptional circumstances (usually functions that accept and work with object references). 
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    public sealed class NotNullAttribute : Attribute
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public NotNullAttribute() { }
    }
}
