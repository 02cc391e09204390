/*
 * Holds one comparison of a decimal against a fixed value, plus the operator that tells
 * ComplexConditionalFormatElement how to fold its outcome into the running result.
 */
using Framework.Exceptions;

namespace Framework.Formatting
{
    internal class ComplexConditionalFormatExpression
    {
        private readonly CombineOperator combineOperator;
        private readonly ComparisonOperator comparisonOperator;
        private readonly decimal compareValue;

        public ComplexConditionalFormatExpression(CombineOperator combineOperator, ComparisonOperator comparisonOperator, decimal compareValue)
        {
            this.combineOperator = combineOperator;
            this.comparisonOperator = comparisonOperator;
            this.compareValue = compareValue;
        }

        public CombineOperator CombineOperator
        {
            get { return this.combineOperator; }
        }

        /// <summary>
        /// The given value is on the left and the stored one on the right, so GreaterThan with
        /// compareValue 10 matches 11 but not 10. Decimal equality ignores trailing zeros, so 1.0
        /// equals 1.
        /// </summary>
        public bool IsMatch(decimal value)
        {
            switch (this.comparisonOperator)
            {
                case ComparisonOperator.EqualTo:
                    return value == this.compareValue;

                case ComparisonOperator.GreaterThan:
                    return value > this.compareValue;

                case ComparisonOperator.LessThan:
                    return value < this.compareValue;

                case ComparisonOperator.GreaterThanOrEqualTo:
                    return value >= this.compareValue;

                case ComparisonOperator.LessThanOrEqualTo:
                    return value <= this.compareValue;

                case ComparisonOperator.NotEqualTo:
                    return value != this.compareValue;
            }

            // Reached only for a comparison value that none of the six cases handle, such as an
            // integer cast to the enum type.
            throw new CodeShouldBeUnreachableException();
        }
    }
}
