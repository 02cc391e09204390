/*
 * Operators for comparing values and for joining conditions with And or Or.
 */
namespace Framework.Formatting
{
	internal enum ComparisonOperator
	{
		EqualTo,
		NotEqualTo,
		GreaterThan,
		LessThan,
		GreaterThanOrEqualTo,
		LessThanOrEqualTo,
	}

	internal enum CombineOperator
	{
		And,
		Or,
	}
}
