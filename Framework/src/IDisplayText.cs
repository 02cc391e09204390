/*
 * Gives an object a text to show for it.
 */
namespace Framework
{
	public interface IDisplayText
	{
		string DisplayText { get; }
	}
}
