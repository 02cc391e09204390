/*
 * A conditional format picked by index in the evaluator; it only forwards its expression to the
 * base.
 */
namespace Framework.Formatting
{
	internal class SimpleConditionalFormatElement : ConditionalFormatElement
	{
		public SimpleConditionalFormatElement(Expression expression)
			: base(expression)
		{
		}
	}
}
