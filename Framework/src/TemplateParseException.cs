/*
 * Reports a template syntax error, optionally with the index in the template data where scanning
 * stopped. The message-only constructor leaves Position at 0.
 */
using System;

namespace Framework
{
	public class TemplateParseException : Exception
	{
		public TemplateParseException(string message)
			: base(message)
		{
		}

		public TemplateParseException(string message, int position)
			: base(message)
		{
			this.position = position;
		}

		#region Properties

		public int Position
		{
			get { return this.position; }
		}

		#endregion Properties

		private readonly int position;
	}
}
