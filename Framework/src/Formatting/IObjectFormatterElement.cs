namespace Framework.Formatting
{
	/// <summary>
	/// Common type of the elements of a parsed template.
	/// </summary>
	internal interface IObjectFormatterElement
	{
	}
}
