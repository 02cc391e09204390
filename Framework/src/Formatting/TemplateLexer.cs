/*
 * Turns template text into tokens, one per call to Next, using a mode-driven state machine. The
 * current mode picks the scanning method. Entering a nested construct pushes the old mode on a
 * stack, and its closing character pops it. So text holds expressions; expressions hold quoted
 * strings, separators, option lists and conditional format lists; and those can hold expressions
 * again. Each scanner marks startPosition and advances position, and CreateToken slices and
 * unescapes the text between them. A doubled special character stands for one literal copy.
 */
using Framework.Exceptions;
using System;
using System.Collections.Generic;

namespace Framework.Formatting
{
	internal class TemplateLexer
	{
		public TemplateLexer(string data)
		{
			Guard.NotNull(data, "data");

			this.data = data;
			this.currentMode = LexMode.Text;
		}

		/// <summary>
		/// Callers keep calling until an EOF token. Tokens with empty data, such as
		/// GenericEndOfMode and SimpleFormatStart, only report a mode change.
		/// </summary>
		public Token Next()
		{
			switch (this.currentMode)
			{
				case LexMode.Text:
					return this.NextText();
				case LexMode.OptionsList:
					return this.NextOption();
				case LexMode.Expression:
					return this.NextExpression();
				case LexMode.QuotedString:
					return this.NextQuotedString();
				case LexMode.SeparatorString:
					return this.NextSeparatorString();
				case LexMode.ConditionalFormatList:
					return this.NextConditionalFormat();
				case LexMode.ComplexConditionalFormat:
					return this.NextComplexConditionalFormat();
				case LexMode.SimpleConditionalFormat:
					return this.NextSimpleConditionalFormat();
				default:
					throw new CodeShouldBeUnreachableException(string.Format(ParseErrors.InvalidLexerMode, this.currentMode));
			}
		}

		private void EnterMode(LexMode mode)
		{
			this.modes.Push(this.currentMode);
			this.currentMode = mode;
		}

		/// <summary>
		/// Stack.Pop throws InvalidOperationException on an empty stack, so each LeaveMode must
		/// pair with an earlier EnterMode. NextText never calls it.
		/// </summary>
		private void LeaveMode()
		{
			this.currentMode = this.modes.Pop();
		}

		/// <summary>
		/// Returns EOF past the end of data, so scanners can peek without bounds checks.
		/// </summary>
		private char LookAhead(int count)
		{
			var location = this.position + count;
			return location < this.data.Length ? this.data[location] : EOF;
		}

		/// <summary>
		/// Callers invoke this only on a non-EOF character, so the direct index is in range. Both
		/// copies of a doubled character are consumed and left in the raw slice for CreateToken to
		/// collapse.
		/// </summary>
		private bool IsEscaped()
		{
			if (this.data[this.position] != this.LookAhead(+1))
				return false;

			this.position += 2;
			return true;
		}

		private Token CreateToken(TokenType kind)
		{
			// Example: the TextData slice "a$$b" becomes "a$b", and in separator text "]]" becomes
			// "]". Token kinds not listed keep their raw slice.
			var tokenData = this.data.Substring(this.startPosition, this.position - this.startPosition);

			switch (kind)
			{
				case TokenType.QuotedStringLiteralText:
					tokenData = tokenData.Replace("$$", "$");
					tokenData = tokenData.Replace("''", "'");
					break;
				case TokenType.TextData:
					tokenData = tokenData.Replace("$$", "$");
					break;
				case TokenType.SeparatorText:
					tokenData = tokenData.Replace("$$", "$");
					tokenData = tokenData.Replace("]]", "]");
					break;
				case TokenType.SimpleFormatLiteralText:
					tokenData = tokenData.Replace("$$", "$");
					tokenData = tokenData.Replace("::", ":");
					break;
			}

			return new Token(kind, tokenData);
		}

		private void ConsumeWhitespace()
		{
			for (; ; )
			{
				switch (this.LookAhead(0))
				{
					case ' ':
					case '\t':
					case '\n':
					case '\r':
						++this.position;
						continue;
				}

				break;
			}
		}

		/// <summary>
		/// Whitespace is skipped by recursing, so startPosition is reset past it.
		/// </summary>
		private Token NextExpression()
		{
			this.startPosition = this.position;
			char next = this.LookAhead(0);

			switch (next)
			{
				case EOF:
					return this.CreateToken(TokenType.EOF);
				case ' ':
				case '\t':
				case '\n':
				case '\r':
					this.ConsumeWhitespace();
					return this.NextExpression();
				case '\'':
					++this.position;
					this.EnterMode(LexMode.QuotedString);
					return this.CreateToken(TokenType.QuotedStringStart);
				case '$':
					++this.position;
					// '$' closes the expression and returns to whichever mode opened it.
					this.LeaveMode();
					return this.CreateToken(TokenType.ExpressionEnd);
				case '[':
					++this.position;
					this.EnterMode(LexMode.SeparatorString);
					return this.CreateToken(TokenType.LBracket);
				case ';':
					++this.position;
					this.EnterMode(LexMode.ConditionalFormatList);
					return this.CreateToken(TokenType.ConditionalFormatListStart);
				case ':':
					++this.position;
					this.EnterMode(LexMode.OptionsList);
					return this.CreateToken(TokenType.Colon);
				default:
					// A name may start with a letter, '_', '#' or '.'; ReadMemberPath then also
					// accepts digits.
					if (char.IsLetter(next) || next == '_' || next == '#' || next == '.')
						return this.ReadMemberPath();

					throw new TemplateParseException(string.Format(ParseErrors.InvalidCharacter, next, "Expression"), this.position);
			}
		}

		/// <summary>
		/// Quoted text runs until an unescaped quote or '$', and "''" stands for one quote. Pending
		/// text is returned first with the delimiter left unread, so the next call emits
		/// QuotedStringEnd or ExpressionStart.
		/// </summary>
		private Token NextQuotedString()
		{
			this.startPosition = this.position;

			for (; ; )
			{
				switch (this.LookAhead(0))
				{
					case EOF:
						return this.CreateToken(TokenType.EOF);
					case '$':
						if (this.IsEscaped())
							continue;

						if (this.startPosition != this.position)
							goto PROCESS_TOKEN;

						++this.position;
						this.EnterMode(LexMode.Expression);
						return this.CreateToken(TokenType.ExpressionStart);
					case '\'':
						if (this.IsEscaped())
							continue;

						if (this.startPosition != this.position)
							goto PROCESS_TOKEN;

						++this.position;
						this.LeaveMode();
						return this.CreateToken(TokenType.QuotedStringEnd);
					default:
						++this.position;
						break;
				}
			}

		PROCESS_TOKEN:
			return this.CreateToken(TokenType.QuotedStringLiteralText);
		}

		/// <summary>
		/// A quote opens a quoted string only at the start of an item; anywhere else it is literal
		/// text.
		/// </summary>
		private Token NextSimpleConditionalFormat()
		{
			this.startPosition = this.position;
			for (; ; )
			{
				char next = this.LookAhead(0);

				switch (next)
				{
					case EOF:
						return this.CreateToken(TokenType.EOF);
					case '\'':
						if (this.startPosition == this.position)
						{
							++this.position;
							this.EnterMode(LexMode.QuotedString);
							return this.CreateToken(TokenType.QuotedStringStart);
						}
						++this.position;
						break;
					case '|':
					case ';':
						// Leaving first returns to the conditional format list. When text is
						// pending, the separator stays unread and NextConditionalFormat emits it
						// on the next call.
						this.LeaveMode();
						if (this.startPosition != this.position)
						{
							goto PROCESS_TOKEN;
						}
						++this.position;
						return this.CreateToken(TokenType.ConditionalFormatItemSeparator);
					case '$':
					case ':':
						if (this.IsEscaped())
							continue;

						// An unescaped '$' or ':' ends this item, possibly with empty text. On the
						// next call NextConditionalFormat sees the same character and leaves again
						// with GenericEndOfMode.
						this.LeaveMode();
						goto PROCESS_TOKEN;
					default:
						this.position++;
						break;
				}
			}

		PROCESS_TOKEN:
			return this.CreateToken(TokenType.SimpleFormatLiteralText);
		}

		/// <summary>
		/// Bracketed separator text: "]]" is a literal ']' and '$' nests an expression. Pending
		/// text is returned before either delimiter.
		/// </summary>
		private Token NextSeparatorString()
		{
			this.startPosition = this.position;

			for (; ; )
			{
				switch (this.LookAhead(0))
				{
					case EOF:
						return this.CreateToken(TokenType.EOF);
					case '$':
						if (this.IsEscaped())
							continue;

						if (this.startPosition != this.position)
							goto PROCESS_TOKEN;

						++this.position;
						this.EnterMode(LexMode.Expression);
						return this.CreateToken(TokenType.ExpressionStart);
					case ']':
						if (this.IsEscaped())
							continue;

						if (this.startPosition != this.position)
							goto PROCESS_TOKEN;

						++this.position;
						this.LeaveMode();
						return this.CreateToken(TokenType.RBracket);
					default:
						++this.position;
						break;
				}
			}

		PROCESS_TOKEN:
			return this.CreateToken(TokenType.SeparatorText);
		}

		/// <summary>
		/// Example: after ';', the input "&gt;=10&amp;&lt;20|x$" yields operator "&gt;=", number
		/// "10", combine "&amp;", operator "&lt;", number "20", an item separator,
		/// SimpleFormatStart, literal "x" and GenericEndOfMode. Expression mode then emits
		/// ExpressionEnd.
		/// </summary>
		private Token NextConditionalFormat()
		{
			this.startPosition = this.position;
			char next = this.LookAhead(0);

			switch (next)
			{
				case EOF:
					return this.CreateToken(TokenType.EOF);
				case '>':
				case '<':
				case '=':
				case '!':
					++this.position;
					// Takes a following '=', giving ">=", "<=", "==" or "!=". A lone "!" also
					// forms an operator token.
					if (this.LookAhead(0) == '=')
						++this.position;
					this.EnterMode(LexMode.ComplexConditionalFormat);
					return this.CreateToken(TokenType.ComplexFormatComparisonOperator);
				case '$':
				// '$' and ':' are left unread so that Expression mode can end the expression or
				// open an option list.
				case ':':
					this.LeaveMode();
					return this.CreateToken(TokenType.GenericEndOfMode);
				case '|':
				case ';':
					++this.position;
					return this.CreateToken(TokenType.ConditionalFormatItemSeparator);
				default:
					// Nothing is consumed here. SimpleFormatStart has empty data, and the item
					// text is read in the new mode.
					this.EnterMode(LexMode.SimpleConditionalFormat);
					return this.CreateToken(TokenType.SimpleFormatStart);
			}
		}

		/// <summary>
		/// Whitespace is not skipped here; a space falls to the default branch and ends up starting
		/// a simple format item.
		/// </summary>
		private Token NextComplexConditionalFormat()
		{
			this.startPosition = this.position;
			char next = this.LookAhead(0);

			switch (next)
			{
				case '-':
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
					return this.ReadDecimalNumber();
				case '&':
				case '/':
					++this.position;
					return this.CreateToken(TokenType.ComplexFormatCombineOperator);
				case '?':
					++this.position;
					return this.CreateToken(TokenType.ComplexFormatQuestionMark);
				default:
					// Leaving and re-dispatching directly avoids an empty token, so the operator,
					// separator or terminator after a number is read in this same call.
					this.LeaveMode();
					return this.NextConditionalFormat();
			}
		}

		/// <summary>
		/// The first character, '-' or a digit, is consumed unchecked; then digits and dots follow,
		/// as in "-12.5".
		/// </summary>
		private Token ReadDecimalNumber()
		{
			this.startPosition = this.position;

			++this.position;
			for (; ; )
			{
				char next = this.LookAhead(0);
				if (char.IsDigit(next) == false && next != '.')
					break;

				++this.position;
			}

			return this.CreateToken(TokenType.ComplexFormatCompareNumber);
		}

		private Token NextOption()
		{
			this.ConsumeWhitespace();

			this.startPosition = this.position;
			char next = this.LookAhead(0);

			switch (next)
			{
				case EOF:
					return this.CreateToken(TokenType.EOF);
				case '$':
					// '$' stays unread so that Expression mode, restored here, emits
					// ExpressionEnd.
					this.LeaveMode();
					return this.CreateToken(TokenType.GenericEndOfMode);
				case '\'':
					++this.position;
					this.EnterMode(LexMode.QuotedString);
					return this.CreateToken(TokenType.QuotedStringStart);
				default:
					if (!char.IsLetter(next))
						throw new TemplateParseException(string.Format(ParseErrors.InvalidCharacter, next, "Option List"), this.position);

					++this.position;
					var onOff = this.LookAhead(0);

					var tokenType = TokenType.OnOption;
					// A letter may be followed by '+' or '-' and then '='. For example, "f-="
					// gives OffParameterOption. The bare letter is on by default.
					if (onOff == '-' || onOff == '+')
					{
						if (onOff == '-')
							tokenType = TokenType.OffOption;

						++this.position;
						onOff = this.LookAhead(0);
					}

					// '+' keeps the on state, so "x+=" gives OnParameterOption with data "x+=".
					if (onOff == '=')
					{
						++this.position;
						tokenType = tokenType == TokenType.OnOption ? TokenType.OnParameterOption : TokenType.OffParameterOption;
					}

					return this.CreateToken(tokenType);
			}
		}

		/// <summary>
		/// Plain text runs to EOF or an unescaped '$'. Pending text is returned before
		/// ExpressionStart, and EOF is reported only once nothing is pending.
		/// </summary>
		private Token NextText()
		{
			this.startPosition = this.position;

			for (; ; )
			{
				switch (this.LookAhead(0))
				{
					case EOF:
						if (this.startPosition == this.position)
							return this.CreateToken(TokenType.EOF);
						goto PROCESS_TOKEN;
					case '$':
						if (this.IsEscaped())
							continue;

						if (this.startPosition != this.position)
							goto PROCESS_TOKEN;

						++this.position;
						this.EnterMode(LexMode.Expression);
						return this.CreateToken(TokenType.ExpressionStart);
					default:
						++this.position;
						break;
				}
			}

		PROCESS_TOKEN:
			return this.CreateToken(TokenType.TextData);
		}

		private Token ReadMemberPath()
		{
			this.startPosition = this.position;

			++this.position;
			for (; ; )
			{
				char next = this.LookAhead(0);
				if (char.IsLetterOrDigit(next) == false && next != '_' && next != '.' && next != '#')
					break;

				++this.position;
			}

			return this.CreateToken(TokenType.Name);
		}

		#region Nested Types

		/// <summary>
		/// Each value selects one scanning method in Next.
		/// </summary>
		private enum LexMode
		{
			Text,
			OptionsList,
			Expression,
			QuotedString,
			SeparatorString,
			ConditionalFormatList,
			ComplexConditionalFormat,
			SimpleConditionalFormat,
		}

		#endregion Nested Types

		#region Fields

		/// <summary>
		/// Sentinel that LookAhead returns past the end of data.
		/// </summary>
		private const char EOF = '\0';

		private readonly string data;
		private LexMode currentMode;
		/// <summary>
		/// Modes to return to; the top is the mode that entered the current one.
		/// </summary>
		private readonly Stack<LexMode> modes = new Stack<LexMode>();

		/// <summary>
		/// Start of the token being scanned; CreateToken slices from here up to position.
		/// </summary>
		private int startPosition;
		private int position;

		#endregion Fields
	}
}
