using System;

namespace Framework.CodeAnnotations
{
    /// <summary>
    /// Can be added to the parameter of a JB's Code Annotations 'StringFormatMethod' attribute
    /// to inform ReSharper that the Idea.StringFormatter plugin should expect the format parameter
    /// to the attributed method to be a named format, rather than a numbered format.
    /// </summary>
    /// <example><code>
    /// [StringFormatMethod(&quot;messageFormat&quot;), AttributeUsage(AttributeTargets.Assembly)]
    /// internal class MyFunkyAttribute : Attribute {
    ///   public MyFunkyAttribute(String messageFormat, [InvokerParameterName] params Object[] args) {}
    /// }
    /// </code>
    /// 
    /// </example>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvokerParameterNameAttribute"/> class.
        /// </summary>
        public InvokerParameterNameAttribute() { }
    }
}
