/*
 * Base for conditional format choices: stores the expression rendered once a value matches, while
 * the matching itself lives in subclasses such as ComplexConditionalFormatElement.
 */
using Framework.Exceptions;

namespace Framework.Formatting
{
    internal abstract class ConditionalFormatElement : IObjectFormatterElement
    {
        private readonly Expression expression;

        protected ConditionalFormatElement(Expression expression)
        {
            this.expression = expression;
        }

        public Expression Expression
        {
            get { return this.expression; }
        }
    }
}
