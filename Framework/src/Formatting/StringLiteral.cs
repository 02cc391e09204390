/*
 * An Expression that holds fixed text: null content becomes empty, ToString returns the text
 * unchanged, and Empty is a shared instance with no text.
 */
namespace Framework.Formatting
{
	internal class StringLiteral : Expression
	{
		public StringLiteral(string content)
		{
			this.content = content ?? string.Empty;
		}

		public override string ToString()
		{
			return this.content;
		}

		#region Fields

		public static readonly StringLiteral Empty = new StringLiteral(string.Empty);

		private readonly string content;

		#endregion Fields
	}
}
