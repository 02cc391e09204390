using System;

namespace Framework.Exceptions
{
    /// <summary>
    /// Use this exception when some code should not be executed.
    /// This must be used instead of the JB Code Analysis attribute "[ContractAnnotation("=> halt")]" in several circumstances
    /// (planned executions, ignorable exceptions, throwing general exceptions that have to be caught somewhere, other code analisys...) 
    /// or when we do not want the exception to be controlled by JB code analysis)
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Minor Code Smell", "S3925:\"ISerializable\" should be implemented correctly", Justification = "CodeShouldBeUnreachableException does not contain any complex object. Default serialization should work.")]
    public class CodeShouldBeUnreachableException : Exception
    {
        /// <summary>
        /// Exception with empty message. 
        /// </summary>
        public CodeShouldBeUnreachableException () { }

        /// <summary>
        /// Exception with a specific message. 
        /// </summary>
        public CodeShouldBeUnreachableException(String message) : base(message) { }
    }
}
