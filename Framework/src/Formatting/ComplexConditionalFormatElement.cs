/*
 * Decides whether a decimal value matches a chain of comparisons, each folded into a running
 * result by And or Or, and carries the expression inherited from ConditionalFormatElement for use
 * once it matches.
 */
using Framework.Exceptions;

namespace Framework.Formatting
{
    internal class ComplexConditionalFormatElement : ConditionalFormatElement
    {
        private readonly ComplexConditionalFormatExpression[] conditionalFormatExpressions;

        public ComplexConditionalFormatElement(ComplexConditionalFormatExpression[] conditionalFormatExpressions, Expression expression)
            : base(expression)
        {
            this.conditionalFormatExpressions = conditionalFormatExpressions;
        }

        public bool IsMatch(decimal value)
        {
            // The fold starts from false and runs in array order: for value 7 with [Or >5, And
            // <10] it goes false|true=true, then true&true=true. An empty array gives false.
            bool result = false;

            foreach (var expression in this.conditionalFormatExpressions)
            {
                // A combine value that neither case handles leaves the running result unchanged.
                switch (expression.CombineOperator)
                {
                    case Formatting.CombineOperator.And:
                        result &= expression.IsMatch(value);
                        break;

                    case Formatting.CombineOperator.Or:
                        result |= expression.IsMatch(value);
                        break;
                }
            }

            return result;
        }
    }
}
