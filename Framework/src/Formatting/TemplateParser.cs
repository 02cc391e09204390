/*
 * Turns the token stream of a TemplateLexer into an array of formatter elements by recursive
 * descent, with one token of lookahead held in currentToken. Parse loads that lookahead.
 * ReadElement then turns plain text into string literals and passes each expression start to
 * ReadExpression. ReadExpression dispatches to readers for quoted strings, bracketed separators,
 * conditional format lists and option lists, and those readers may call ReadExpression again for
 * nested expressions. Each reader expects its opening token to be current, consumes it and stops
 * at its closing token, and any unexpected token or early end of input throws
 * TemplateParseException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Framework;

namespace Framework.Formatting
{
	/// <summary>
	/// Holds one lexer token: its kind and the text it covered, both fixed at construction.
	/// </summary>
	[DebuggerDisplay("{TokenType} = '{Data}'")]
	internal class Token
	{
		private readonly TokenType tokenType;
		private readonly string data;

		public Token(TokenType tokenType, string data)
		{
			this.tokenType = tokenType;
			this.data = data;
		}

		public string Data
		{
			get { return this.data; }
		}

		public TokenType TokenType
		{
			get { return this.tokenType; }
		}
	}

	[SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Supporting fluent naming.")]
	internal class TemplateParser
	{
		private static readonly Dictionary<string, CombineOperator> combineOperatorLookup;
		private static readonly Dictionary<string, ComparisonOperator> comparisonOperatorLookup;

		private readonly TemplateLexer lexer;
		/// <summary>
		/// Reused by every Parse call on the same instance; Parse clears it first and returns a
		/// copy.
		/// </summary>
		private readonly List<IObjectFormatterElement> elements = new List<IObjectFormatterElement>();

		/// <summary>
		/// One-token lookahead; it stays null until the first Consume in Parse loads the first
		/// token from the lexer.
		/// </summary>
		private Token currentToken;

		static TemplateParser()
		{
			// Maps operator text from the lexer to enum values; "=" and "==" both give EqualTo and
			// "!" and "!=" both give NotEqualTo, while any text missing from these tables is
			// rejected by GetComparisonOperator or GetCombineOperator.
			comparisonOperatorLookup = new Dictionary<string, ComparisonOperator>
			{
				{"=", ComparisonOperator.EqualTo},
				{"==", ComparisonOperator.EqualTo},
				{"!", ComparisonOperator.NotEqualTo},
				{"!=", ComparisonOperator.NotEqualTo},
				{">", ComparisonOperator.GreaterThan},
				{"<", ComparisonOperator.LessThan},
				{">=", ComparisonOperator.GreaterThanOrEqualTo},
				{"<=", ComparisonOperator.LessThanOrEqualTo},
			};

			combineOperatorLookup = new Dictionary<string, CombineOperator>
			{
				{"&", CombineOperator.And},
				{"/", CombineOperator.Or},
			};
		}

		[SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
		internal TemplateParser(TemplateLexer lexer)
		{
			this.lexer = lexer;
		}

		/// <summary>
		/// Builds a fresh lexer and parser for the format string, so each call starts from the
		/// beginning of the text.
		/// </summary>
		public static IObjectFormatterElement[] Parse(string format)
		{
			TemplateParser parser = new TemplateParser(new TemplateLexer(format));

			return parser.Parse();
		}

		/// <summary>
		/// Returns the token that was current and advances the lookahead, so callers use the result
		/// when they need its text and ignore it when they only skip a known delimiter.
		/// </summary>
		private Token Consume()
		{
			Token token = this.currentToken;
			this.currentToken = this.lexer.Next();

			return token;
		}

		/// <summary>
		/// The lookahead advances before the type check, so on a mismatch it has already moved past
		/// the bad token when the exception is thrown; on success only the token's text is
		/// returned.
		/// </summary>
		private string Consume(TokenType tokenType)
		{
			Token token = this.currentToken;
			this.currentToken = this.lexer.Next();

			if (token.TokenType != tokenType)
			{
				throw new TemplateParseException(
					string.Format(ParseErrors.TokenMismatch, token.TokenType, tokenType));
			}

			return token.Data;
		}

		private Token CurrentToken
		{
			get { return this.currentToken; }
		}

		public IObjectFormatterElement[] Parse()
		{
			// release elements between runs, to not have side-effects.
			this.elements.Clear();
			// This first call returns the null lookahead and loads the first real token; no reader
			// can work until it has run.
			this.Consume();

			while (true)
			{
				var element = this.ReadElement();

				// ReadElement returns null only at EOF, which ends the loop.
				if (element == null)
				{
					break;
				}

				this.elements.Add(element);
			}

			// ToArray gives a new array, so a later Parse that clears the list leaves this result
			// unchanged.
			return this.elements.ToArray();
		}

		private IObjectFormatterElement ReadElement()
		{
			// At top level only plain text and expression starts may appear; any other token type,
			// such as a stray expression end, throws.
			switch (this.CurrentToken.TokenType)
			{
				case TokenType.EOF:
					return null;
				case TokenType.ExpressionStart:
					return this.ReadExpression();
				case TokenType.TextData:
					return new StringLiteral(this.Consume().Data);
				default:
					throw new TemplateParseException(string.Format(ParseErrors.UnexpectedToken, this.CurrentToken.TokenType));
			}
		}

		/// <summary>
		/// Reads a quoted string made of literal text and nested expressions, from
		/// QuotedStringStart through QuotedStringEnd.
		/// </summary>
		private Expression ReadQuotedString()
		{
			this.Consume(TokenType.QuotedStringStart);

			var expression = new CompositeExpression();

			while (true)
			{
				switch (this.CurrentToken.TokenType)
				{
					case TokenType.EOF:
						throw new TemplateParseException(ParseErrors.UnexpectedEndOfFile);
					case TokenType.QuotedStringEnd:
						this.Consume();
						goto done;

					case TokenType.QuotedStringLiteralText:
						expression.Add(new StringLiteral(this.Consume(TokenType.QuotedStringLiteralText)));
						break;
					case TokenType.ExpressionStart:
						expression.Add(this.ReadExpression());
						break;

					default:
						throw new TemplateParseException(
							string.Format(ParseErrors.UnexpectedToken, this.CurrentToken.TokenType));
				}
			}

			done:

			if (expression.Count == 1)
			{
				return expression[0];
			}
			
			if (expression.Count == 0)
			{
				return null;
			}

			return expression;
		}

		/// <summary>
		/// Reads the output of one conditional branch from SimpleFormatStart up to a
		/// GenericEndOfMode or item separator, which it consumes, so a separator both ends this
		/// item and leads into the next one in ReadConditionalFormatList. Parts are quoted strings
		/// or literal text, collapsed as in ReadQuotedString.
		/// </summary>
		private Expression ReadSimpleConditionalFormatExpression()
		{
			this.Consume(TokenType.SimpleFormatStart);

			var expression = new CompositeExpression();

			while (true)
			{
				switch (this.CurrentToken.TokenType)
				{
					case TokenType.EOF:
						throw new TemplateParseException(ParseErrors.UnexpectedEndOfFile);

					case TokenType.QuotedStringStart:
						expression.Add(this.ReadQuotedString());
						break;

					case TokenType.SimpleFormatLiteralText:
						expression.Add(new StringLiteral(this.Consume(TokenType.SimpleFormatLiteralText)));
						break;

					case TokenType.GenericEndOfMode:
					case TokenType.ConditionalFormatItemSeparator:
						this.Consume();
						goto done;

					default:
						throw new TemplateParseException(string.Format(ParseErrors.UnexpectedToken, this.CurrentToken.TokenType));
				}
			}

			done:

			if (expression.Count == 1)
			{
				return expression[0];
			}

			if (expression.Count == 0)
			{
				return null;
			}

			return expression;
		}

		/// <summary>
		/// Reads a bracketed separator from LBracket to RBracket, made of separator text and nested
		/// expressions, and collapses the parts the same way as the quoted-string reader.
		/// </summary>
		private Expression ReadSeparator()
		{
			this.Consume(TokenType.LBracket);

			var expression = new CompositeExpression();

			while (true)
			{
				// The token is kept before Consume so its text can still be used after the
				// lookahead moves on.
				var consumed = this.CurrentToken;
				switch (consumed.TokenType)
				{
					case TokenType.EOF:
						throw new TemplateParseException(ParseErrors.UnexpectedEndOfFile);

					case TokenType.RBracket:
						this.Consume();
						goto done;

					case TokenType.SeparatorText:
						this.Consume();
						expression.Add(new StringLiteral(consumed.Data));
						break;
					case TokenType.ExpressionStart:
						expression.Add(this.ReadExpression());
						break;

					default:
						throw new TemplateParseException(string.Format(ParseErrors.UnexpectedToken, this.CurrentToken.TokenType));
				}
			}

			done:
			
			if (expression.Count == 1)
			{
				return expression[0];
			}

			if (expression.Count == 0)
			{
				return null;
			}

			return expression;
		}

		/// <summary>
		/// Gathers the branches of a conditional format list in source order. A complex item after
		/// any simple item throws. Once a complex item has been seen, only one simple item may
		/// follow it, as a fallback. With no complex items, any number of simple items is allowed.
		/// </summary>
		private List<ConditionalFormatElement> ReadConditionalFormatList()
		{
			var list = new List<ConditionalFormatElement>();
			bool hasComplexFormat = false;
			bool hasSimpleFormat = false;

			this.Consume(TokenType.ConditionalFormatListStart);

			while (true)
			{
				switch (this.CurrentToken.TokenType)
				{
					// ExpressionEnd and Colon are left unconsumed, so ReadExpression sees them and
					// either finishes or reads the option list.
					case TokenType.ExpressionEnd:
					case TokenType.Colon:
						goto done;
					
					case TokenType.EOF:
						throw new TemplateParseException(ParseErrors.UnexpectedEndOfFile);

					case TokenType.GenericEndOfMode:
						this.Consume();
						goto done;

					case TokenType.ConditionalFormatItemSeparator:
						this.Consume();
						break;

					case TokenType.SimpleFormatStart:
						if (hasComplexFormat && hasSimpleFormat)
						{
							throw new TemplateParseException(ParseErrors.MultipleSimpleFormatsAfterComplexFormat);
						}

						var simpleFormat = this.ReadSimpleConditionalFormatExpression();
						list.Add(new SimpleConditionalFormatElement(simpleFormat));
						hasSimpleFormat = true;
						break;
					case TokenType.ComplexFormatComparisonOperator:
						if (hasSimpleFormat)
						{
							throw new TemplateParseException(ParseErrors.ComplexFormatCannotFollowSimpleFormat);
						}

						// loop over multiple complex format components.
						var complexFormat = this.ReadComplexConditionalFormat();

						if (!hasComplexFormat)
						{
							hasComplexFormat = true;
						}

						list.Add(complexFormat);
						break;

					default:
						throw new TemplateParseException(
							string.Format(ParseErrors.InvalidToken, this.CurrentToken.TokenType, "Conditional Format List"));
				}
			}

			done:

			return list;
		}

		/// <summary>
		/// Consumes the operator token and looks its text up in the table; text the table lacks,
		/// such as "=&gt;", throws.
		/// </summary>
		private ComparisonOperator GetComparisonOperator()
		{
			ComparisonOperator comparisonOperator;
			string op = this.Consume(TokenType.ComplexFormatComparisonOperator);

			if (!comparisonOperatorLookup.TryGetValue(op, out comparisonOperator))
			{
				throw new TemplateParseException(string.Format(ParseErrors.InvalidComparisonOperator, op));
			}

			return comparisonOperator;
		}

		private CombineOperator GetCombineOperator()
		{
			CombineOperator combineOperator;
			string op = this.Consume(TokenType.ComplexFormatCombineOperator);

			if (!combineOperatorLookup.TryGetValue(op, out combineOperator))
			{
				throw new TemplateParseException(string.Format(ParseErrors.InvalidConditionalOperator, op));
			}

			return combineOperator;
		}

		private decimal GetNumber()
		{
			// Only a sign and a decimal point are allowed, so "1,000" and "1e3" fail. The decimal
			// point is always '.', whatever the current culture.
			decimal number;
			string numberText = this.Consume(TokenType.ComplexFormatCompareNumber);

			if (
				!decimal.TryParse(
					numberText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
			{
				throw new TemplateParseException(
					string.Format(ParseErrors.InvalidDecimalNumber, numberText));
			}

			return number;
		}

		/// <summary>
		/// Reads one or more comparisons joined by combine operators up to a question mark, then
		/// reads the branch output. The first comparison is stored with Or because nothing precedes
		/// it, and each later one carries the operator read before it. For example, the tokens
		/// &lt;, 1, &amp;, &gt;=, 0, ? give (Or, LessThan, 1) then (And, GreaterThanOrEqualTo, 0).
		/// </summary>
		private ComplexConditionalFormatElement ReadComplexConditionalFormat()
		{
			var conditionals = new List<ComplexConditionalFormatExpression>();
			var combine = CombineOperator.Or;

			while (true)
			{
				var comparer = this.GetComparisonOperator();
				var number = this.GetNumber();

				conditionals.Add(new ComplexConditionalFormatExpression(combine, comparer, number));

				// Example:  Data?<1|2<3?...:
				if (this.CurrentToken.TokenType == TokenType.ComplexFormatQuestionMark)
				{
					this.Consume(TokenType.ComplexFormatQuestionMark);
					break;
				}

				combine = this.GetCombineOperator();
			}

			// A SimpleFormatStart token must follow the question mark, or this call throws.
			var simpleFormat = this.ReadSimpleConditionalFormatExpression();

			return new ComplexConditionalFormatElement(conditionals.ToArray(), simpleFormat);
		}

		/// <summary>
		/// Reads options after a colon until GenericEndOfMode. Each option is keyed by the first
		/// character of its token text and set on or off by the token type. Parameter options are
		/// followed by a quoted string whose value may be null when the quotes are empty.
		/// </summary>
		private List<OptionElement> ReadOptions()
		{
			var optionsList = new List<OptionElement>();

			this.Consume(TokenType.Colon);

			while (true)
			{
				OptionElement optionElement;
				Token option;
				Expression parameter;

				switch (this.CurrentToken.TokenType)
				{
					case TokenType.EOF:
						throw new TemplateParseException(ParseErrors.UnexpectedEndOfFile);

					case TokenType.GenericEndOfMode:
						this.Consume();
						goto done;

					case TokenType.OnOption:
						option = this.Consume(); 
						optionElement = new OptionElement(option.Data[0], true, null);
						break;

					case TokenType.OffOption:
						option = this.Consume();
						optionElement = new OptionElement(option.Data[0], false, null);
						break;

					case TokenType.OnParameterOption:
						option = this.Consume(); 
						parameter = this.ReadQuotedString();
						optionElement = new OptionElement(option.Data[0], true, parameter);
						break;

					case TokenType.OffParameterOption:
						option = this.Consume();
						parameter = this.ReadQuotedString();
						optionElement = new OptionElement(option.Data[0], false, parameter);
						break;

					default:
						throw new TemplateParseException(
							string.Format(ParseErrors.InvalidToken, this.CurrentToken.TokenType, "Option List"));
				}

				optionsList.Add(optionElement);
			}

			done:

			return optionsList;
		}

		/// <summary>
		/// Reads one expression from ExpressionStart to ExpressionEnd. Whether a member name has
		/// been seen decides where quoted strings and bracketed separators go: before the name they
		/// fill the prefix and if-null prefix, after it the suffix and if-empty suffix. Each slot
		/// may be filled only once.
		/// </summary>
		private Expression ReadExpression()
		{
			Expression optionalIfNullPrefix = null;
			Expression optionalIfEmptySuffix = null;
			Expression optionalPrefix = null;
			Expression optionalSuffix = null;
			string name = null;
			List<OptionElement> optionsList = null;
			List<ConditionalFormatElement> conditionalsList = null;

			this.Consume(TokenType.ExpressionStart);

			while (true)
			{
				switch (this.CurrentToken.TokenType)
				{
					case TokenType.ExpressionEnd:
						goto done;

					case TokenType.EOF:
						throw new TemplateParseException(ParseErrors.UnexpectedEndOfFile);

					case TokenType.QuotedStringStart:
						if (name == null)
						{
							// Example:  {{Abc "prefix" }}
							if (optionalPrefix != null)
							{
								throw new TemplateParseException(ParseErrors.OnlyOnePrefixStringAllowed);
							}

							optionalPrefix = this.ReadQuotedString();
						}
						else
						{
							// Example:  {Abc " suffix"}
							if (optionalSuffix != null)
							{
								throw new TemplateParseException(ParseErrors.OnlyOneSuffixStringAllowed);
							}

							optionalSuffix = this.ReadQuotedString();
						}

						break;

					case TokenType.LBracket:

						if (name == null)
						{
							// Example:  {C{{Data}, b}}
							if (optionalIfNullPrefix != null)
							{
								throw new TemplateParseException(ParseErrors.OnlyOneLeadingSeparatorStringAllowed);
							}

							optionalIfNullPrefix = this.ReadSeparator();
						}
						else
						{
							// Example:  {Data[, -]}
							if (optionalIfEmptySuffix != null)
							{
								throw new TemplateParseException(ParseErrors.OnlyOneTrailingSeparatorStringAllowed);
							}

							optionalIfEmptySuffix = this.ReadSeparator();
						}

						break;
						
					case TokenType.Name:

						var memberPath = this.Consume();
						name = memberPath.Data;

						break;

					case TokenType.Colon:

						if (name == null)
						{
							// Example:  {L}
							// Expression must be preceeded by a path
							throw new TemplateParseException(ParseErrors.OptionListMustComeAfterMemberPath);
						}

						// An option list ends the expression, so the jump goes straight to the
						// required ExpressionEnd.
						optionsList = this.ReadOptions();

						goto done;

					case TokenType.ConditionalFormatListStart:
						if (name == null)
						{
							// Example:  {[{C}|-]]
							// Expression must be preceeded by a path
							throw new TemplateParseException(ParseErrors.ConditionalFormatListMustComeAfterMemberPath);
						}

						// The list reader stops at ExpressionEnd or Colon without consuming them,
						// so the loop handles that token next.
						conditionalsList = this.ReadConditionalFormatList();

						break;

					default:
						throw new TemplateParseException(string.Format(ParseErrors.UnexpectedToken, this.CurrentToken.TokenType));
				}
			}

			done:

			this.Consume(TokenType.ExpressionEnd);

			if (name == null)
			{
				throw new TemplateParseException(ParseErrors.MemberPathIsMissing);
			}

			return new MemberExpression(optionalIfNullPrefix, optionalIfEmptySuffix, optionalPrefix, optionalSuffix, name, optionsList, conditionalsList);
		}
	}
}
