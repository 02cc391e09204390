/*
 * Common abstract base for parsed template expression nodes.
 */
namespace Framework.Formatting
{
    internal abstract class Expression : IObjectFormatterElement
    {
        protected Expression()
        {
        }
    }
}
