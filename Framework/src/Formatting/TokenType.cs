/*
 * Kinds of token a lexer can produce for a formatting template, from plain names and text to
 * quoted strings, on/off options and conditional-format comparison parts.
 */
namespace Framework.Formatting
{
	internal enum TokenType
	{
		EOF,

		Name,
		TextData,

		ExpressionStart,
		ExpressionEnd,

		LBracket,
		RBracket,
		Colon,

		QuotedStringStart,
		QuotedStringEnd,
		QuotedStringLiteralText,

		SeparatorText,

		OnOption,
		OffOption,
		OnParameterOption,
		OffParameterOption,

		ConditionalFormatListStart,

		ConditionalFormatItemSeparator,

		SimpleFormatStart,
		SimpleFormatLiteralText,

		ComplexFormatCombineOperator,
		ComplexFormatComparisonOperator,
		ComplexFormatCompareNumber,
		ComplexFormatQuestionMark,

		GenericEndOfMode,
	}
}
