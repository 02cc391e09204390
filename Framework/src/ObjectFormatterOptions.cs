/*
 * Single-letter option codes for a formatting template, alongside a delegate type that reads a
 * value from a target object. Several codes differ only by letter case, such as 'd' and 'D' or 's'
 * and 'S', so they must be compared case-sensitively.
 */
namespace Framework
{
	delegate object GenericGetter(object target);

	internal static class ObjectFormatterOptions
	{
		public const char BlankDependencyOption = 'b';
		public const char DependencyOption = 'd';
		public const char GlobalDependencyOption = 'D';
		public const char NullOption = 'n';
		public const char ListSeparatorOption = 'l';
		public const char ListLastSeparatorOption = 'L';
		public const char FormatOption = 'f';
		public const char FullFormatOption = 'F';
		public const char MaximumWidthOption = 'w';
		public const char ListItemWidthOption = 'i';
		public const char SortTargetStringsOption = 's';
		public const char SortSourceItemsOption = 'S';
		public const char CaseOption = 'c';
		public const char CapitaliseOption = 'C';
		public const char SingularOption = 'p';
		public const char PluralOption = 'P';
		public const char ZeroOption = 'z';
		public const char UniqueDependencyOption = 'U';
		public const char WeakUniqueDependencyOption = 'u';
		public const char TrimOption = 't';
	}
}
