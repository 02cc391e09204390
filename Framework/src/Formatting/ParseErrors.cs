/*
 * Holds the message texts raised while reading a formatting template. Those with braces are
 * composite format strings meant for string.Format, so the placeholder numbers must match the
 * arguments supplied.
 */
using System.Collections.Generic;

namespace Framework.Formatting
{
	internal static class ParseErrors
	{
		public const string OnlyOnePrefixStringAllowed = "Only one Prefix string is allowed.";
		public const string OnlyOneSuffixStringAllowed = "Only one Suffix string is allowed.";
		public const string OnlyOneLeadingSeparatorStringAllowed = "Only one Leading Separator string is allowed.";
		public const string OnlyOneTrailingSeparatorStringAllowed = "Only one Trailing Separator string is allowed.";
		public const string OptionListMustComeAfterMemberPath = "Option List must come after the Member Path.";
		public const string ConditionalFormatListMustComeAfterMemberPath = "Conditional Format List must come after the Member Path.";
		public const string MemberPathIsMissing = "Member Path is Missing.";
		public const string UnexpectedEndOfFile = "Unexpected end-of-file.";
		public const string InvalidConditionalOperator = "'{0}' is not a valid Conditional Operator.";
		public const string InvalidComparisonOperator = "'{0}' is not a valid Comparison Operator.";
		/// <summary>
		/// {0} receives the text that failed to parse as a decimal.
		/// </summary>
		public const string InvalidDecimalNumber = "Failed to read invalid decimal number: '{0}'";
		public const string MultipleSimpleFormatsAfterComplexFormat = "Only one Simple Format can follow a Complex Format.";
		public const string ComplexFormatCannotFollowSimpleFormat = "A Complex Format cannot follow an Simple Format";
		/// <summary>
		/// Filled with {0} as the token found and {1} as the token expected.
		/// </summary>
		public const string TokenMismatch = "Unexpected token: '{0}'. Was expecting '{1}'.";
		public const string UnexpectedToken = "Unexpected token: '{0}'.";
		/// <summary>
		/// Here {0} takes the token and {1} the place it was found in; InvalidCharacter below uses
		/// the same order.
		/// </summary>
		public const string InvalidToken = "Invalid token found in {1}: '{0}'.";
		public const string InvalidCharacter = "Invalid character found in {1}: '{0}'.";
		public const string InvalidLexerMode = "Encountered invalid lexer mode: '{0}'";
	}
}
