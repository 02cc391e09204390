/*
 * Turns the parts of one parsed placeholder into a fixed description that the formatter can query
 * without searching the option list again. The constructor normalises the member name, indexes the
 * options by letter and builds a conditional-format evaluator when conditions exist. It then
 * precomputes presence flags, on/off flags and parameter expressions for the known options.
 * Derived facts such as self, alternate source, line dependencies and the simple-path test come
 * last because they read fields set earlier. The fields are readonly, so each property only reads
 * a value fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace Framework.Formatting
{
	/// <summary>
	/// A parsed placeholder: a member name plus its separators, prefix, suffix, single-letter
	/// options and conditional formats. Option lookups are resolved once here into fields.
	/// </summary>
	internal class MemberExpression : Expression
	{
		/// <summary>
		/// Any argument except name and the two lists may be null, and the null is stored as given.
		/// Prefix and suffix being null is part of the simple-path test.
		/// </summary>
		public MemberExpression(
			Expression leftSeparator, Expression rightSeparator, Expression prefix, Expression suffix,
			string name,
			List<OptionElement> options,
			List<ConditionalFormatElement> conditions)
		{
			// Runs of dots collapse and leading dots are dropped. For example, "..a...b" becomes
			// ".a.b" and then "a.b". A name made only of dots becomes "." and counts as self.
			while (name.Contains(".."))
				name = name.Replace("..", ".");
			name = name.TrimStart('.');
			if (name.Length == 0)
				name = ".";

			// The name is normalised before it is stored, so Name, isSelf and isAlternateSource
			// all see the cleaned form.
			this.leadingSeparator = leftSeparator;
			this.trailingSeparator = rightSeparator;
			this.prefix = prefix;
			this.suffix = suffix;
			this.name = name;

			// Instances without options share the single static NoOptions dictionary. This class
			// only reads it through ContainsKey and TryGetValue.
			if (options == null || options.Count == 0)
				this.options = NoOptions;
			else
			{
				// The capacity is the raw option count. Duplicate letters leave the dictionary
				// smaller than the list.
				this.options = new Dictionary<char, OptionElement>(options.Count);
				// When a letter repeats, the later option overwrites the earlier one.
				foreach (var option in options)
					this.options[option.Name] = option;
			}

			// With no conditions the evaluator stays null. The simple-path test treats a null
			// evaluator as one of its requirements.
			if (conditions != null && conditions.Count > 0)
				this.conditionalFormattingEvaluator = new ConditionalFormattingEvaluator(conditions);

			// These lookups must run after the options dictionary is assigned, because
			// ContainsOption and OptionIsOn read this.options directly.
			this.containsMaximumWidthOption = this.ContainsOption(ObjectFormatterOptions.MaximumWidthOption);
			this.containsCapitaliseOption = this.ContainsOption(ObjectFormatterOptions.CapitaliseOption);
			this.containsCaseOption = this.ContainsOption(ObjectFormatterOptions.CaseOption);
			this.containsZeroOption = this.ContainsOption(ObjectFormatterOptions.ZeroOption);
			this.containsFullFormatOption = this.ContainsOption(ObjectFormatterOptions.FullFormatOption);
			this.containsUniqueDependencyOption = this.ContainsOption(ObjectFormatterOptions.UniqueDependencyOption);
			this.containsWeakUniqueDependencyOption = this.ContainsOption(ObjectFormatterOptions.WeakUniqueDependencyOption);
			// Trimming is on unless 't' is present and switched off.
			this.shouldTrim = this.ContainsOption(ObjectFormatterOptions.TrimOption) == false || this.OptionIsOn(ObjectFormatterOptions.TrimOption);
			// OptionIsOn returns false for an absent letter, so each of these flags is true only
			// when its option is present and switched on.
			this.isUniqueWeakDependencyOptionOn = this.OptionIsOn(ObjectFormatterOptions.WeakUniqueDependencyOption);
			this.isCaseOptionOn = this.OptionIsOn(ObjectFormatterOptions.CaseOption);
			this.isCapitalizeOptionOn = this.OptionIsOn(ObjectFormatterOptions.CapitaliseOption);
			this.containsBlankReplacementOption = this.ContainsOption(ObjectFormatterOptions.BlankDependencyOption);
			// Each expression is null when its option is absent and the empty literal when the
			// option has no parameter. This lets callers tell "not given" from "given bare".
			this.formatExpression = this.GetOptionExpression(ObjectFormatterOptions.FormatOption);
			this.listItemWidthExpression = this.GetOptionExpression(ObjectFormatterOptions.ListItemWidthOption);
			this.listSeparatorExpression = this.GetOptionExpression(ObjectFormatterOptions.ListSeparatorOption);
			this.listLastSeparatorExpression = this.GetOptionExpression(ObjectFormatterOptions.ListLastSeparatorOption);
			this.singularExpression = this.GetOptionExpression(ObjectFormatterOptions.SingularOption);
			this.pluralExpression = this.GetOptionExpression(ObjectFormatterOptions.PluralOption);
			this.maximumWidthExpression = this.GetOptionExpression(ObjectFormatterOptions.MaximumWidthOption);
			this.zeroExpression = this.GetOptionExpression(ObjectFormatterOptions.ZeroOption);
			this.nullOption = this.GetOptionExpression(ObjectFormatterOptions.NullOption);
			this.fullFormatOption = this.GetOptionExpression(ObjectFormatterOptions.FullFormatOption);

			{
				// Each braced block keeps its local variable from leaking into the rest of the
				// constructor.
				var dependencyOption = this.GetOption(ObjectFormatterOptions.DependencyOption);
				// A 'd' option without a parameter counts as off. ContainsDependencyOption still
				// reports it as present.
				if (dependencyOption == null || dependencyOption.Parameter == null)
				{
					this.isDependencyOptionOn = false;
					this.dependencyOptionParameter = null;
				}
				else
				{
					this.isDependencyOptionOn = dependencyOption.IsOn;
					this.dependencyOptionParameter = dependencyOption.Parameter;
				}
			}

			{
				// Unlike the 'd' option, the global dependency option needs no parameter to count
				// as on. Its IsOn value is used as given.
				var globalDependencyOption = this.GetOption(ObjectFormatterOptions.GlobalDependencyOption);
				if (globalDependencyOption == null)
				{
					this.containsGlobalDependencyOption = false;
					this.isGlobalDependencyOptionOn = false;
				}
				else
				{
					this.containsGlobalDependencyOption = true;
					this.isGlobalDependencyOptionOn = globalDependencyOption.IsOn;
				}
			}

			{
				// The same local holds first the target-string sort option and then the
				// source-items sort option. Each one gets its own pair of contains/is-on flags.
				var sortOption = this.GetOption(ObjectFormatterOptions.SortTargetStringsOption);
				if (sortOption == null)
				{
					this.containsSortTargetStringOption = false;
					this.isSortTargetStringOptionOn = false;
				}
				else
				{
					this.containsSortTargetStringOption = true;
					this.isSortTargetStringOptionOn = sortOption.IsOn;
				}

				sortOption = this.GetOption(ObjectFormatterOptions.SortSourceItemsOption);
				if (sortOption == null)
				{
					this.containsSortSourceItemsOption = false;
					this.isSortSourceItemsOptionOn = false;
				}
				else
				{
					this.containsSortSourceItemsOption = true;
					this.isSortSourceItemsOptionOn = sortOption.IsOn;
				}
			}

			// Note that we store the name for the dependency options instead of just a bool because when we specify a unique dependency it shouldn't resolve the members to a list.
			if (this.GetOption(ObjectFormatterOptions.UniqueDependencyOption) != null)
				this.uniqueDependencyOrWeakDependencyName = ObjectFormatterOptions.UniqueDependencyOption;
			else if (this.GetOption(ObjectFormatterOptions.WeakUniqueDependencyOption) != null)
				this.uniqueDependencyOrWeakDependencyName = ObjectFormatterOptions.WeakUniqueDependencyOption;
			else
				this.uniqueDependencyOrWeakDependencyName = '\0';

			// This stays true for a 'd' given without a parameter, even though
			// isDependencyOptionOn is false in that case.
			this.containsDependencyOption = this.ContainsOption(ObjectFormatterOptions.DependencyOption);
			// 'b' counts as a line dependency alongside 'd' and 'D'.
			this.hasNonListDependencies = this.containsDependencyOption || this.containsGlobalDependencyOption || this.containsBlankReplacementOption;

			// After normalisation the name is never empty, so this is true only for the single-dot
			// name. For example, "...", "." and "" all end up here.
			this.isSelf = name.Length == 0 || name == ".";
			// Safe to index because name is never empty after normalisation.
			this.isAlternateSource = !this.isSelf && name[0] == '#';
			// A simple path is a bare member path: no self, '#'-prefixed source, prefix, suffix,
			// conditional format or option other than an 'f' whose parameter is a plain literal.
			this.isSimpleMemberPath = this.isSelf == false && this.isAlternateSource == false
				&& this.prefix == null && this.suffix == null && this.conditionalFormattingEvaluator == null
				&& this.options.Count == (this.formatExpression == null ? 0 : 1)
				&& (this.formatExpression == null || this.formatExpression is StringLiteral);
		}

		/// <summary>
		/// For example, "a.b" with only 'f' and a literal parameter gives one option and a literal
		/// format, so the result is true. Adding 't' makes the count 2, so the result is false.
		/// </summary>
		public bool IsSimpleMemberPath
		{
			get { return this.isSimpleMemberPath; }
		}

		public bool IsSelf
		{
			get { return this.isSelf; }
		}

		public bool IsAlternateSource
		{
			get { return this.isAlternateSource; }
		}

		/// <summary>
		/// Gets whether the dependency option <c>d</c> is specified.
		/// </summary>
		public bool ContainsDependencyOption
		{
			get { return this.containsDependencyOption; }
		}

		/// <summary>
		/// Gets whether the expression contains any "line"/scope dependencies, such as the "d" option or the "D" option
		/// </summary>
		public bool HasNonListDependencies
		{
			get { return this.hasNonListDependencies; }
		}

		/// <summary>
		/// Returns '\0' when neither unique option is present. When both are present, the unique
		/// dependency option wins over the weak one.
		/// </summary>
		internal char UniqueDependencyOrWeakDependencyName
		{
			get { return this.uniqueDependencyOrWeakDependencyName; }
		}

		internal bool IsSortSourceItemsOptionOn
		{
			get { return this.isSortSourceItemsOptionOn; }
		}

		internal bool ContainsSortSourceItemsOption
		{
			get { return this.containsSortSourceItemsOption; }
		}

		internal bool IsSortTargetStringOptionOn
		{
			get { return this.isSortTargetStringOptionOn; }
		}

		internal bool ContainsSortTargetStringOption
		{
			get { return this.containsSortTargetStringOption; }
		}

		internal bool IsGlobalDependencyOptionOn
		{
			get { return this.isGlobalDependencyOptionOn; }
		}

		internal bool ContainsGlobalDependencyOption
		{
			get { return this.containsGlobalDependencyOption; }
		}

		internal bool IsDependencyOptionOn
		{
			get { return this.isDependencyOptionOn; }
		}

		/// <summary>
		/// Null both when 'd' is absent and when it has no parameter.
		/// </summary>
		internal Expression DependencyOptionParameter
		{
			get { return this.dependencyOptionParameter; }
		}

		/// <summary>
		/// This and the following Expression properties come from GetOptionExpression. Null means
		/// the option is absent, and the empty literal means it was given without a parameter.
		/// </summary>
		internal Expression FullFormatOption
		{
			get { return this.fullFormatOption; }
		}

		internal Expression NullOption
		{
			get { return this.nullOption; }
		}

		internal Expression ZeroExpression
		{
			get { return this.zeroExpression; }
		}

		internal Expression MaximumWidthExpression
		{
			get { return maximumWidthExpression; }
		}

		internal Expression SingularExpression
		{
			get { return singularExpression; }
		}

		internal Expression PluralExpression
		{
			get { return pluralExpression; }
		}

		internal Expression ListSeparatorExpression
		{
			get { return listSeparatorExpression; }
		}

		internal Expression ListLastSeparatorExpression
		{
			get { return listLastSeparatorExpression; }
		}

		internal Expression ListItemWidthExpression
		{
			get { return listItemWidthExpression; }
		}

		internal Expression FormatExpression
		{
			get { return formatExpression; }
		}

		internal bool ContainsBlankReplacementOption
		{
			get { return containsBlankReplacementOption; }
		}

		internal bool IsCapitalizeOptionOn
		{
			get { return isCapitalizeOptionOn; }
		}

		internal bool IsCaseOptionOn
		{
			get { return isCaseOptionOn; }
		}

		internal bool IsUniqueWeakDependencyOptionOn
		{
			get { return isUniqueWeakDependencyOptionOn; }
		}

		/// <summary>
		/// True when the trim option is absent. It is false only for a trim option that is present
		/// and switched off.
		/// </summary>
		internal bool ShouldTrim
		{
			get { return shouldTrim; }
		}

		internal bool ContainsMaximumWidthOption
		{
			get { return containsMaximumWidthOption; }
		}

		internal bool ContainsCapitaliseOption
		{
			get { return containsCapitaliseOption; }
		}

		internal bool ContainsCaseOption
		{
			get { return containsCaseOption; }
		}

		internal bool ContainsZeroOption
		{
			get { return containsZeroOption; }
		}

		internal bool ContainsFullFormatOption
		{
			get { return containsFullFormatOption; }
		}

		internal bool ContainsUniqueDependencyOption
		{
			get { return containsUniqueDependencyOption; }
		}

		internal bool ContainsWeakUniqueDependencyOption
		{
			get { return containsWeakUniqueDependencyOption; }
		}

		public Expression LeadingSeparator
		{
			get { return this.leadingSeparator; }
		}

		public Expression TrailingSeparator
		{
			get { return this.trailingSeparator; }
		}

		public Expression Prefix
		{
			get { return this.prefix; }
		}

		public Expression Suffix
		{
			get { return this.suffix; }
		}

		/// <summary>
		/// The normalised name, for example "a.b" for "..a...b". It is never empty, since an
		/// all-dot or empty name becomes ".".
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		public ConditionalFormattingEvaluator ConditionalFormattingEvaluator
		{
			get { return this.conditionalFormattingEvaluator; }
		}

		/// <summary>
		/// Reports presence only. An option switched off with '-' still counts as contained.
		/// </summary>
		public bool ContainsOption(char option)
		{
			return this.options.ContainsKey(option);
		}

		/// <summary>
		/// Both presence and the IsOn flag are required, so an absent option reads as off.
		/// </summary>
		public bool OptionIsOn(char option)
		{
			OptionElement optionElement;
			return this.options.TryGetValue(option, out optionElement) && optionElement.IsOn;
		}

		/// <summary>
		/// TryGetValue leaves the out value as null when the letter is missing, so the result is
		/// null for an absent option.
		/// </summary>
		public OptionElement GetOption(char option)
		{
			OptionElement optionElement;
			this.options.TryGetValue(option, out optionElement);
			return optionElement;
		}

		/// <summary>
		/// Returns null when the option is absent. A present option with no parameter yields the
		/// empty literal, so null and "no parameter" stay distinct.
		/// </summary>
		public Expression GetOptionExpression(char option)
		{
			OptionElement optionElement;
			if (this.options.TryGetValue(option, out optionElement) == false)
				return null;

			// An option without a parameter maps to StringLiteral.Empty, which keeps null reserved
			// for absence.
			return optionElement.Parameter ?? StringLiteral.Empty;
		}

		#region Fields

		private readonly Expression leadingSeparator;
		private readonly Expression trailingSeparator;
		private readonly Expression prefix;
		private readonly Expression suffix;
		private readonly string name;
		/// <summary>
		/// Keyed by option letter. When a letter repeats, only the last OptionElement given for it
		/// is kept.
		/// </summary>
		private readonly Dictionary<char, OptionElement> options;
		private readonly ConditionalFormattingEvaluator conditionalFormattingEvaluator;
		private readonly bool containsMaximumWidthOption;
		private readonly bool containsCapitaliseOption;
		private readonly bool containsCaseOption;
		private readonly bool containsZeroOption;
		private readonly bool containsFullFormatOption;
		private readonly bool containsUniqueDependencyOption;
		private readonly bool containsWeakUniqueDependencyOption;
		private readonly bool shouldTrim;
		private readonly bool isUniqueWeakDependencyOptionOn;
		private readonly bool isCaseOptionOn;
		private readonly bool isCapitalizeOptionOn;
		private readonly bool containsBlankReplacementOption;
		private readonly Expression formatExpression;
		private readonly Expression listItemWidthExpression;
		private readonly Expression listSeparatorExpression;
		private readonly Expression listLastSeparatorExpression;
		private readonly Expression singularExpression;
		private readonly Expression pluralExpression;
		private readonly Expression maximumWidthExpression;
		private readonly Expression zeroExpression;
		private readonly Expression nullOption;
		private readonly Expression fullFormatOption;
		private readonly bool isDependencyOptionOn;
		private readonly Expression dependencyOptionParameter;
		private readonly bool containsGlobalDependencyOption;
		private readonly bool isGlobalDependencyOptionOn;
		private readonly bool containsSortTargetStringOption;
		private readonly bool isSortTargetStringOptionOn;
		private readonly bool containsSortSourceItemsOption;
		private readonly bool isSortSourceItemsOptionOn;
		/// <summary>
		/// '\0' marks that neither unique dependency option was given.
		/// </summary>
		private readonly char uniqueDependencyOrWeakDependencyName;
		private readonly bool containsDependencyOption;
		private readonly bool hasNonListDependencies;
		private readonly bool isSelf;
		private readonly bool isAlternateSource;
		private readonly bool isSimpleMemberPath;

		/// <summary>
		/// A shared, zero-capacity dictionary used when no options are passed. The constructor
		/// never writes to it.
		/// </summary>
		private static readonly Dictionary<char, OptionElement> NoOptions = new Dictionary<char, OptionElement>(0);

		#endregion Fields
	}
}
