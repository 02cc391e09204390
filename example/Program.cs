/*
 * Shows the template formatter on a sample book. One template renders the whole book, another
 * renders each chapter as its own line, and a malformed template shows the parse error and the
 * position where it occurred.
 */
using System;
using System.Collections.Generic;

namespace Framework.Example
{
	public class Chapter
	{
		public string Name { get; set; }
		public int Pages { get; set; }
	}

	public class Book
	{
		public string Title { get; set; }
		public List<Chapter> Chapters { get; set; }
	}

	/// <summary>
	/// Formats a book and its chapters through templates, then shows the error for a mistaken one.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			var book = new Book
			{
				Title = "Emma",
				Chapters = new List<Chapter>
				{
					new Chapter { Name = "Prologue", Pages = 12 },
					new Chapter { Name = "Arrival", Pages = 30 },
					new Chapter { Name = "Letter", Pages = 1 }
				}
			};

			var formatter = new ObjectFormatter("$Title$ ($Chapters.Count;=1?one chapter;@ chapters$): $Chapters:l=', 'L=' and 'f='$Name$'$");
			Console.WriteLine(formatter.Format(book));

			foreach (string line in FormatHelper.FormatList("$Name$$' - 'Pages' page':P$", book.Chapters))
				Console.WriteLine(line);

			try
			{
				// Only the constructor runs here, so a bad template is rejected when the formatter
				// is built, before anything is formatted.
				new ObjectFormatter("$Title$ by $Auth%or$");
			}
			catch (TemplateParseException e)
			{
				Console.WriteLine("{0} (position {1})", e.Message, e.Position);
			}
		}
	}
}
