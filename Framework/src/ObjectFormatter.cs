/*
 * Renders a parsed text template against one object, or against each item of a list, with extra
 * values reachable by number or by name. Parsed templates are shared through a static cache keyed
 * by template text. Formatter walks the elements, resolving member values, checking dependency
 * options and adding separators, prefixes, suffixes and plural forms; enumerable member values are
 * joined by MemberListFormatter, which may run a nested ListFormatter. ListFormatter formats every
 * item, then formats duplicate results again with unique-dependency expressions turned on one at a
 * time. Per-call state is kept in Formatter fields, so calls on one ObjectFormatter share it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading;
using Framework.Formatting;

namespace Framework
{
    public sealed class ObjectFormatter
    {
        /// <summary>
        /// Parsed templates are shared by every instance and keyed by the exact template text. The
        /// dictionary is locked while it is read or written.
        /// </summary>
        private static readonly Dictionary<string, IObjectFormatterElement[]> TemplateCache = new Dictionary<string, IObjectFormatterElement[]>();

        /// <summary>
        /// Parsed template elements; the same array may be held by other instances through the
        /// template cache, so it is only read.
        /// </summary>
        private readonly IObjectFormatterElement[] elements;
        /// <summary>
        /// Provider for every value format, passed on to nested formatters built for list members.
        /// </summary>
        private readonly IFormatProvider formatProvider;
        /// <summary>
        /// Compared with each member expression's global dependency option in
        /// EvaluateGlobalDependencyExpression.
        /// </summary>
        private readonly bool globalDependency;
        /// <summary>
        /// Alternate-source values looked up by non-numeric names in Formatter.GetCustomValue; when
        /// null, no name resolves.
        /// </summary>
        private readonly Dictionary<string, object> namedTargets;
        /// <summary>
        /// Alternate-source values reached by number: number 1 is the first entry, while number 0
        /// stands for the current target.
        /// </summary>
        private readonly object[] additionalTargets;
        private readonly Formatter formatter;
        /// <summary>
        /// Built on the first FormatList call and reused afterwards, together with its
        /// unique-dependency expression list.
        /// </summary>
        private ListFormatter listFormatter;

        /// <summary>
        /// formatProvider defaults to the current thread's culture as read at construction, not at
        /// each Format call.
        /// </summary>
        public ObjectFormatter(string template, IFormatProvider formatProvider = null, bool globalDependency = false, Dictionary<string, object> namedTargets = null, params object[] additionalTargets)
        {
            this.formatProvider = formatProvider ?? Thread.CurrentThread.CurrentCulture;
            this.globalDependency = globalDependency;
            this.namedTargets = namedTargets;
            this.additionalTargets = additionalTargets;
            this.elements = GetTemplateElements(template, false);
            // Created last because the Formatter copies the parsed elements from this instance.
            this.formatter = new Formatter(this);
        }

        /// <summary>
        /// The template is checked by Guard.NotNull, then lookup, parse and store all happen under
        /// one lock, so concurrent first uses of any templates parse one at a time. With noCache
        /// true a cached entry is still returned, but a fresh parse is not stored. Entries are only
        /// ever added here.
        /// </summary>
        private static IObjectFormatterElement[] GetTemplateElements(string template, bool noCache = false)
        {
            Guard.NotNull(template, "template");

            IObjectFormatterElement[] templateElements;
            lock (TemplateCache)
            {
                if (!TemplateCache.TryGetValue(template, out templateElements))
                {
                    templateElements = TemplateParser.Parse(template);
                    if (!noCache)
                        TemplateCache[template] = templateElements;
                }
            }
            return templateElements;
        }

        /// <summary>
        /// Uses the single shared Formatter; a maximumLength of 0 leaves the text uncut.
        /// </summary>
        public string Format(object target, int maximumLength = 0)
        {
            return this.formatter.Format(target, maximumLength);
        }

        public string[] FormatList(IList targets, int maximumLength = 0)
        {
            // Created lazily, so instances that only call Format never scan for unique-dependency
            // expressions.
            if (this.listFormatter == null)
                this.listFormatter = new ListFormatter(this);

            return this.listFormatter.FormatList(targets, maximumLength);
        }

        private abstract class FormatterBase
        {
            /// <summary>
            /// Gives nested formatters access to the owner's private settings: provider, targets
            /// and global flag.
            /// </summary>
            public ObjectFormatter Owner { get; private set; }

            protected FormatterBase(ObjectFormatter owner)
            {
                this.Owner = owner;
            }

            /// <summary>
            /// Parses option text into an int, falling back to defaultValue for null, empty,
            /// non-numeric or out-of-range text: "12" gives 12, while "abc" or "99999999999" give
            /// defaultValue.
            /// </summary>
            protected static int GetNumber(string value, int defaultValue)
            {
                try
                {
                    if (string.IsNullOrEmpty(value))
                        return defaultValue;
                    return Convert.ToInt32(value);
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Evaluates an element array against one target per Format call, keeping that target and
        /// the separator state in fields until the call ends.
        /// </summary>
        private class Formatter : FormatterBase
        {
            /// <summary>
            /// Either the owner's whole template or a single nested expression wrapped as a
            /// one-element array.
            /// </summary>
            protected readonly IObjectFormatterElement[] elements;
            /// <summary>
            /// Reads member paths from the current target and from alternate sources.
            /// </summary>
            private readonly LocalMemberPathCache localMemberPathCache = new LocalMemberPathCache(6);
            /// <summary>
            /// Set only for the duration of Format; null between calls.
            /// </summary>
            private object target;
            /// <summary>
            /// Trailing separator left by the last member expression that produced text, offered to
            /// the next one; it replaces that member's leading separator when longer.
            /// </summary>
            private string pendingSeparator;
            /// <summary>
            /// True until a top-level element of a multi-element template produces text; it gates
            /// leading separators and the blank-replacement option.
            /// </summary>
            private bool isBlank;
            /// <summary>
            /// Reused across calls to avoid reallocating, and emptied at the end of every Format.
            /// </summary>
            private StringBuilder buffer;

            /// <summary>
            /// One list formatter per member expression instance, created on first use. Its
            /// separator, width and sort settings are evaluated once, against whatever target is
            /// current then, and reused for later targets.
            /// </summary>
            private Dictionary<MemberExpression, MemberListFormatter> memberListFormatterCache;

            public Formatter(ObjectFormatter owner)
                : base(owner)
            {
                this.elements = owner.elements;
            }

            /// <summary>
            /// Used for nested formats: a full format option or a list item format becomes the only
            /// element.
            /// </summary>
            protected Formatter(Expression element, ObjectFormatter owner)
                : base(owner)
            {
                this.elements = new Expression[] { element };
            }

            /// <summary>
            /// Renders one member expression: checks dependency gates, resolves the value, picks
            /// its text by case (null, list, conditional, zero, plain), then applies trim, case,
            /// width, separators, prefix and suffix. An empty result returns before the separators,
            /// so pendingSeparator is kept for the next member that does produce text.
            /// </summary>
            protected virtual string ProcessMemberExpression(MemberExpression expression)
            {
                // Each failed gate returns empty text at once, leaving pendingSeparator untouched.
                if (expression.HasNonListDependencies)
                {
                    if (expression.ContainsDependencyOption && !this.EvaluateDependencyExpression(expression))
                        return string.Empty;
                    if (expression.ContainsGlobalDependencyOption && !this.EvaluateGlobalDependencyExpression(expression))
                        return string.Empty;
                    if (expression.ContainsBlankReplacementOption && !this.EvaluateBlankReplacementDependencyExpression(expression))
                        return string.Empty;
                }

                // Local member path cache resolves the member path for the current object target as efficiently as possible...
                object value = expression.IsSelf ? target : (expression.IsAlternateSource ? this.GetCustomValue(expression.Name) : this.localMemberPathCache.GetValue(target, expression.Name));
                // Database nulls take the same NullOption path as null references.
                if (value == DBNull.Value)
                    value = null;

                string result;

                if (value == null)
                {
                    // With no null option set, the element is null and ProcessElement yields empty
                    // text.
                    result = this.ProcessElement(expression.NullOption);
                }
                else if (!(value is string) && value is IEnumerable)
                {
                    // Strings are kept out of the list branch because string itself is enumerable.
                    if (this.memberListFormatterCache == null)
                        this.memberListFormatterCache = new Dictionary<MemberExpression, MemberListFormatter>();
                    MemberListFormatter listFormatter;
                    if (!this.memberListFormatterCache.TryGetValue(expression, out listFormatter))
                    {
                        listFormatter = new MemberListFormatter(this, expression);
                        this.memberListFormatterCache.Add(expression, listFormatter);
                    }
                    result = listFormatter.Build((IEnumerable)value);
                }
                else if (expression.ConditionalFormattingEvaluator != null)
                {
                    // The evaluator picks an element for the value; with a plain format,
                    // conditional text "@ items" and value 3 come out as "3 items".
                    ConditionalFormatElement conditionalFormatElement = expression.ConditionalFormattingEvaluator.GetConditionalFormatElement(value);
                    if (conditionalFormatElement != null)
                    {
                        result = this.ProcessElement(conditionalFormatElement.Expression);
                        // '@' means 'the dynamic value'...
                        if (result.Contains("@"))
                            result = result.Replace("@", this.FormatValue(value, expression));
                    }
                    else
                    {
                        // No matching element yields empty text, which then returns early below.
                        result = string.Empty;
                    }
                }
                else if (expression.ContainsZeroOption && Formatter.IsZeroValue(value))
                {
                    // IsZeroValue rounds through Convert.ToInt32, so 0.4 also counts as zero here.
                    result = this.ProcessElement(expression.ZeroExpression);
                }
                else
                {
                    // Plain case: the value is rendered with the member's full format or format
                    // string.
                    result = this.FormatValue(value, expression);
                }

                // Trimming comes before the empty check, so whitespace-only text is dropped along
                // with its separators.
                if (expression.ShouldTrim)
                    result = result.Trim();

                // Avoid unnecessary operations by returning empty string whenever we can...
                if (result.Length == 0)
                    return result;

                // Case/Capitalize options applied before all other modifications and additions...
                if (expression.ContainsCaseOption)
                {
                    // ToUpper and ToLower here use the current culture, not formatProvider.
                    result = expression.IsCaseOptionOn ? result.ToUpper() : result.ToLower();
                }
                else if (expression.ContainsCapitaliseOption)
                {
                    result = StringHelper.ToTitleCase(result, !expression.IsCapitalizeOptionOn);
                }

                if (expression.ContainsMaximumWidthOption)
                {
                    // The width expression is rendered as text and parsed; text that is missing,
                    // non-numeric, or 0 or less leaves the value uncut. Width 5 turns "Hello
                    // world" into "Hello".
                    int maximumItemWidth = Formatter.GetNumber(this.ProcessElement(expression.MaximumWidthExpression), 0);
                    if (maximumItemWidth > 0 && result.Length > maximumItemWidth)
                        result = result.Substring(0, maximumItemWidth);
                }

                // A leading separator is rendered only when a separator is pending or earlier text
                // exists. A pending separator wins only if longer: pending ", " beats leading " ",
                // but pending " " gives way to leading " - ".
                string leadingSeparator = this.pendingSeparator != null || !this.isBlank ? this.ProcessElement(expression.LeadingSeparator) : string.Empty;
                if (this.pendingSeparator != null && this.pendingSeparator.Length > leadingSeparator.Length)
                    leadingSeparator = this.pendingSeparator;
                string prefix = this.ProcessElement(expression.Prefix);
                string suffix;
                // Singular and plural forms replace or extend the suffix depending on which are
                // set. Only singular: value 1 gives the singular text alone, other values the
                // suffix. Only plural: value 1 gives the suffix, others the plural text, or the
                // suffix plus "s" when the plural renders empty, so suffix " item" gives " items"
                // for 3. Both: suffix followed by the singular or plural text.
                Expression singularExpression = expression.SingularExpression, pluralExpression = expression.PluralExpression;
                if (singularExpression == null && pluralExpression == null)
                {
                    suffix = this.ProcessElement(expression.Suffix);
                }
                else
                {
                    // IsSingularValue rounds through Convert.ToInt32, so 1.2 counts as singular
                    // and a list value never does.
                    if (Formatter.IsSingularValue(value))
                    {
                        suffix = (pluralExpression == null ? string.Empty : this.ProcessElement(expression.Suffix)) + this.ProcessElement(singularExpression);
                    }
                    else
                    {
                        string pluralString = this.ProcessElement(pluralExpression);
                        if (pluralString.Length == 0 && singularExpression == null)
                            suffix = this.ProcessElement(expression.Suffix) + "s";
                        else
                            suffix = (singularExpression == null ? string.Empty : this.ProcessElement(expression.Suffix)) + pluralString;
                    }
                }

                // Skips building a new string when there is nothing to add.
                if (leadingSeparator.Length + prefix.Length + suffix.Length != 0)
                    result = leadingSeparator + prefix + result + suffix;

                // Every member that produces text replaces the pending separator, with empty text
                // when it has no trailing separator.
                this.pendingSeparator = this.ProcessElement(expression.TrailingSeparator);

                return result;
            }

            /// <summary>
            /// Splits an alternate-source name after its first character: text up to the next dot
            /// picks the source, and the rest is the member path read from it. A remainder of
            /// "2.City" reads City from additionalTargets[1]; without a dot the whole remainder
            /// picks the source and the path is empty. Numeric names go to
            /// GetAdditionalTargetValue, other names to namedTargets, and an unknown name leaves
            /// the source null.
            /// </summary>
            protected virtual object GetCustomValue(string name)
            {
                object value = null;

                string childName;
                int indexOfDot = name.IndexOf('.', 1);
                if (indexOfDot == -1)
                {
                    childName = name.Substring(1);
                    name = string.Empty;
                }
                else
                {
                    childName = name.Substring(1, indexOfDot - 1);
                    name = name.Substring(indexOfDot + 1);
                }

                if (childName.Length > 0)
                {
                    int additionalTargetsIndex;
                    if (int.TryParse(childName, out additionalTargetsIndex))
                    {
                        value = this.GetAdditionalTargetValue(additionalTargetsIndex);
                    }
                    else
                    {
                        if (this.Owner.namedTargets != null && this.Owner.namedTargets.ContainsKey(childName))
                            value = this.Owner.namedTargets[childName];
                    }
                }

                return this.localMemberPathCache.GetValue(value, name);
            }

            /// <summary>
            /// The fields set here are what ProcessMemberExpression and the dependency checks read
            /// during the call.
            /// </summary>
            public string Format(object target, int maximumLength = 0)
            {
                string result;
                try
                {
                    this.target = target;
                    this.pendingSeparator = null;
                    this.isBlank = true;

                    // A single element is returned directly without the buffer, then cut to
                    // maximumLength.
                    if (this.elements.Length == 1)
                    {
                        result = this.ProcessElement(this.elements[0]);
                        if (maximumLength > 0 && result.Length > maximumLength)
                            result = result.Substring(0, maximumLength);
                    }
                    else
                    {
                        if (this.buffer == null)
                            this.buffer = new StringBuilder();

                        // First non empty string returned...
                        string firstNonEmptyString = null;

                        foreach (var formatterElement in this.elements)
                        {
                            string content = this.ProcessElement(formatterElement);
                            if (content.Length != 0)
                            {
                                this.buffer.Append(content);
                                if (firstNonEmptyString == null)
                                    firstNonEmptyString = content;

                                // Stops once the limit is reached: with maximumLength 10 and texts
                                // "Hello" and ", world" the buffer reaches 12, the loop stops and
                                // the result is cut to "Hello, wor".
                                if (maximumLength != 0 && this.buffer.Length >= maximumLength)
                                    break;

                                // Elements after the first one that produced text see isBlank
                                // false.
                                this.isBlank = false;
                            }
                        }

                        if (firstNonEmptyString == null)
                            result = string.Empty;
                        else if (maximumLength > 0 && this.buffer.Length > maximumLength)
                            result = this.buffer.ToString(0, maximumLength);
                        // Avoid creating unnecessary string...
                        else if (this.buffer.Length == firstNonEmptyString.Length)
                            result = firstNonEmptyString;
                        else
                            result = this.buffer.ToString();
                    }
                }
                finally
                {
                    // The buffer is kept for reuse but emptied here, also when an element throws.
                    if (this.buffer != null)
                        this.buffer.Length = 0;
                    // Clearing target drops the reference to the formatted object between calls.
                    this.target = null;
                    this.pendingSeparator = null;
                    this.isBlank = true;
                }

                return result;
            }

            /// <summary>
            /// A full format option is rendered by a nested formatter whose target is the value
            /// itself, so member paths inside it read from the value; otherwise the format
            /// expression is rendered against the current target and used as a format string.
            /// </summary>
            private string FormatValue(object target, MemberExpression expression)
            {
                if (expression.ContainsFullFormatOption)
                {
                    return this.ProcessElementNested(expression.FullFormatOption, target);
                }
                else
                {
                    string format = this.ProcessElement(expression.FormatExpression);

                    return StringHelper.GetFormattedString(target, this.Owner.formatProvider, format);
                }
            }

            /// <summary>
            /// Number 0 is the current target and 1..Length map to additionalTargets[index - 1];
            /// with three additional targets, 3 gives the last one and 4 or -1 give null.
            /// </summary>
            private object GetAdditionalTargetValue(int index)
            {
                if (index < 0 || index > this.Owner.additionalTargets.Length)
                    return null;

                if (index == 0)
                    return this.target;

                return this.Owner.additionalTargets[index - 1];
            }

            /// <summary>
            /// A new Formatter is built for each call, so its member path and list caches start
            /// empty every time; string literals skip that work.
            /// </summary>
            private string ProcessElementNested(Expression formatterElement, object target)
            {
                if (formatterElement == null)
                    return string.Empty;

                if (formatterElement is StringLiteral)
                    return formatterElement.ToString();

                Formatter formatter = new Formatter(formatterElement, this.Owner);
                return formatter.Format(target, 0);
            }

            /// <summary>
            /// Dispatches by element type. A composite renders its children in order, and each
            /// member child can change pendingSeparator for the next. Any other element type
            /// throws.
            /// </summary>
            internal string ProcessElement(IObjectFormatterElement formatterElement)
            {
                if (formatterElement == null)
                    return string.Empty;

                if (formatterElement is MemberExpression)
                {
                    return this.ProcessMemberExpression((MemberExpression)formatterElement);
                }
                else if (formatterElement is StringLiteral)
                {
                    return formatterElement.ToString();
                }
                else if (formatterElement is CompositeExpression)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (IObjectFormatterElement element in ((CompositeExpression)formatterElement).Expressions)
                    {
                        builder.Append(this.ProcessElement(element));
                    }
                    return builder.ToString();
                }
                else
                {
                    throw new Exceptions.CodeShouldBeUnreachableException();
                }
            }

            /// <summary>
            /// Renders the dependency parameter and tests its text case-sensitively. With the
            /// option on, it passes for any non-empty text except "False", so "0" or "false" pass;
            /// with it off, it passes only for empty text or "False". A missing parameter always
            /// passes.
            /// </summary>
            private bool EvaluateDependencyExpression(MemberExpression memberExpression)
            {
                var dependencyOption = memberExpression.DependencyOptionParameter;
                if (dependencyOption == null)
                    return true;

                string optionResult = this.ProcessElement(dependencyOption);
                if (memberExpression.IsDependencyOptionOn)
                {
                    return optionResult.Length != 0 && (optionResult == "True" || optionResult != "False");
                }
                else
                {
                    return optionResult.Length == 0 || optionResult == "False";
                }
            }

            private bool EvaluateGlobalDependencyExpression(MemberExpression memberExpression)
            {
                // Passes when the option's on/off state equals the owner's globalDependency flag.
                if (!memberExpression.ContainsGlobalDependencyOption)
                    return true;

                if (memberExpression.IsGlobalDependencyOptionOn)
                    return this.Owner.globalDependency;
                else
                    return !this.Owner.globalDependency;
            }

            /// <summary>
            /// Passes only while nothing has been written in the current Format call; isBlank is
            /// cleared only for multi-element templates, so single-element formats always pass.
            /// </summary>
            private bool EvaluateBlankReplacementDependencyExpression(MemberExpression memberExpression)
            {
                if (!memberExpression.ContainsBlankReplacementOption)
                    return true;

                return this.isBlank;
            }

            /// <summary>
            /// Convert.ToInt32 rounds to even, so 1.4 counts as singular and 0.5 does not; values
            /// that cannot convert, such as lists or non-numeric text, count as not singular.
            /// </summary>
            private static bool IsSingularValue(object value)
            {
                try
                {
                    return Convert.ToInt32(value) == 1;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Same rounding as IsSingularValue: 0.4 and 0.5 count as zero, 0.6 does not, and
            /// non-convertible values are not zero.
            /// </summary>
            private static bool IsZeroValue(object value)
            {
                try
                {
                    return Convert.ToInt32(value) == 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Formats each list item, then formats the items whose results collide again, turning
        /// unique-dependency expressions on one at a time until the results differ or no
        /// expressions are left.
        /// </summary>
        private class ListFormatter : Formatter
        {
            /// <summary>
            /// These names are matched against the full alternate-source name, before the base
            /// class splits it.
            /// </summary>
            private const string CustomListContextIndex = "#";
            private const string CustomListIndex = "#ListIndex#";
            private const string CustomListPosition = "#ListPosition#";

            /// <summary>
            /// Member expressions with a unique or weak unique dependency option, in template
            /// order, which is the order they are turned on. Only top-level elements are scanned,
            /// so such options inside composite expressions are not found.
            /// </summary>
            private readonly MemberExpression[] uniqueDependencyExpressions;
            /// <summary>
            /// -1 outside a duplicate pass; otherwise the index of the dependency expression
            /// currently turned on.
            /// </summary>
            private int activeUniqueDependencyIndex = -1;
            /// <summary>
            /// Position of the item being formatted; -1 outside FormatListCore, which switches off
            /// the unique-dependency gate.
            /// </summary>
            private int listIndex = -1;
            /// <summary>
            /// Position within, and size of, the duplicate group being formatted again; -1 outside
            /// a duplicate pass.
            /// </summary>
            private int uniqueListIndex = -1, uniqueListCount = -1;

            public ListFormatter(ObjectFormatter owner)
                : base(owner)
            {
                this.uniqueDependencyExpressions = this.GetUniqueDependencyExpressions();
            }

            public ListFormatter(Expression element, ObjectFormatter owner)
                : base(element, owner)
            {
                this.uniqueDependencyExpressions = this.GetUniqueDependencyExpressions();
            }

            private MemberExpression[] GetUniqueDependencyExpressions()
            {
                return this.elements.OfType<MemberExpression>().Where(me => me.ContainsUniqueDependencyOption || me.ContainsWeakUniqueDependencyOption).ToArray();
            }

            /// <summary>
            /// A maximumLength of 0 means items are not cut.
            /// </summary>
            public string[] FormatList(IList targets, int maximumLength = 0)
            {
                Guard.NotNull(targets, "targets");
                Guard.ValidArgumentRange(maximumLength >= 0, "maximumLength");

                return this.FormatListCore(targets, maximumLength);
            }

            /// <summary>
            /// The first pass runs with no dependency active, so every unique-dependency expression
            /// renders empty. Results are written in place into the returned array.
            /// MemberListFormatter calls this directly, skipping the argument checks.
            /// </summary>
            public string[] FormatListCore(IList targets, int maximumLength)
            {
                string[] result = new string[targets.Count];

                try
                {
                    for (int i = 0; i < result.Length; i++)
                    {
                        this.listIndex = i;
                        result[i] = this.Format(targets[i], maximumLength);
                    }

                    if (this.uniqueDependencyExpressions.Length != 0)
                        this.ApplyUniqueDependencyExpressions(targets, maximumLength, result);
                }
                finally
                {
                    this.listIndex = -1;
                }

                return result;
            }

            /// <summary>
            /// Inside a list pass, unique-dependency expressions stay hidden unless active; a plain
            /// Format call on this instance leaves listIndex at -1 and renders them normally.
            /// </summary>
            protected override string ProcessMemberExpression(MemberExpression expression)
            {
                if (listIndex != -1 && !this.EvaluateUniqueDependencyExpression(expression))
                    return string.Empty;

                return base.ProcessMemberExpression(expression);
            }

            /// <summary>
            /// Handles list position names before falling back to the base alternate-source lookup.
            /// "#ListPosition#" gives the 1-based position and "#ListIndex#" the 0-based one, both
            /// as ints; "#" also gives the 1-based position outside a duplicate pass.
            /// </summary>
            protected override object GetCustomValue(string name)
            {
                switch (name)
                {
                    // This expression provides numbers within the duplicates only while unique dependency is processed...
                    case CustomListContextIndex:
                        if (this.activeUniqueDependencyIndex != -1)
                        {
                            // Zero-pads the position within a duplicate group to the number of
                            // digits of the group size. For example, 12 duplicates give
                            // "01".."12", and 10 give "01".."10".
                            int numberOfDigits = (int)Math.Log10(this.uniqueListCount) + 1;
                            // This branch returns a padded string while the others return an int;
                            // a duplicate group always holds at least two items, so the logarithm
                            // is taken of 2 or more.
                            return (this.uniqueListIndex + 1).ToString("D" + numberOfDigits);
                        }
                        return this.listIndex + 1;

                    case CustomListPosition:
                        return this.listIndex + 1;

                    case CustomListIndex:
                        return this.listIndex;
                }

                return base.GetCustomValue(name);
            }

            /// <summary>
            /// Expressions with neither option always pass.
            /// </summary>
            private bool EvaluateUniqueDependencyExpression(MemberExpression memberExpression)
            {
                switch (memberExpression.UniqueDependencyOrWeakDependencyName)
                {
                    case ObjectFormatterOptions.UniqueDependencyOption:
                        return this.IsUniqueDependencyExpressionActive(memberExpression, isStrongDependency: true);

                    case ObjectFormatterOptions.WeakUniqueDependencyOption:
                        return this.IsUniqueDependencyExpressionActive(memberExpression, isStrongDependency: false);

                    default:
                        return true;
                }
            }

            /// <summary>
            /// Nothing is active in the first pass. A weak dependency renders only in the pass
            /// where it is active, a strong one also in every later pass. With [A strong, B weak, C
            /// strong] and C active, A and C render and B does not.
            /// </summary>
            private bool IsUniqueDependencyExpressionActive(MemberExpression memberExpression, bool isStrongDependency)
            {
                if (this.activeUniqueDependencyIndex == -1)
                    return false;

                // A strong dependency also stays active for all previously processed dependencies...
                if (isStrongDependency)
                {
                    for (int i = 0; i < this.activeUniqueDependencyIndex; i++)
                        if (this.uniqueDependencyExpressions[i] == memberExpression)
                            return true;
                }

                return this.uniqueDependencyExpressions[this.activeUniqueDependencyIndex] == memberExpression;
            }

            /// <summary>
            /// Groups results by text, and for each dependency in turn formats every duplicate
            /// group again with that dependency active and "#" numbering by position in the group.
            /// After each dependency, duplicates are searched again over all results; the loop ends
            /// when none remain or every dependency has had its pass.
            /// </summary>
            private void ApplyUniqueDependencyExpressions(IList targets, int maximumLength, string[] result)
            {
                var duplicateDictionary = StringHelper.FindDuplicateStringsIndexesCore(result);
                if (duplicateDictionary.Count == 0)
                    return;

                try
                {
                    this.activeUniqueDependencyIndex = 0;
                    do
                    {
                        MemberExpression currentDependency = this.uniqueDependencyExpressions[this.activeUniqueDependencyIndex];
                        bool isWeakUniqueDependencyOptionOn = currentDependency.ContainsWeakUniqueDependencyOption;

                        // Keys are copied to an array so that earlier groups can be reached by
                        // position when restoring.
                        string[] duplicateKeyCache = duplicateDictionary.Keys.ToArray();
                        for (int i = 0; i < duplicateKeyCache.Length; i++)
                        {
                            string duplicateValue = duplicateKeyCache[i];
                            var duplicateIndexes = duplicateDictionary[duplicateValue];
                            // Group size and position feed the "#" numbering in GetCustomValue.
                            this.uniqueListCount = duplicateIndexes.Count;

                            for (int j = 0; j < this.uniqueListCount; j++)
                            {
                                int masterIndex = duplicateIndexes[j];
                                // listIndex is set to the item's place in the full list, so
                                // position names still refer to it.
                                this.listIndex = masterIndex;
                                this.uniqueListIndex = j;
                                result[masterIndex] = this.Format(targets[masterIndex], maximumLength);
                            }

                            // With weak unique dependency, duplicates that remain are restored to their original values...
                            if (isWeakUniqueDependencyOptionOn && StringHelper.FindDuplicateStringsIndexesCore(StringHelper.GetSubset(result, duplicateIndexes)).Count > 0)
                            {
                                // When IsUniqueWeakDependencyOptionOn is set, every group handled
                                // so far in this pass gets its original text back and the pass
                                // stops, leaving later groups as they were; otherwise only this
                                // group is restored. For example "Box","Box" turned into "Box
                                // L","Box L" goes back to "Box","Box".
                                bool isStrongUniqueDependencyOptionOn = currentDependency.IsUniqueWeakDependencyOptionOn;
                                for (int j = isStrongUniqueDependencyOptionOn ? 0 : i; j <= i; j++)
                                {
                                    string value = duplicateKeyCache[j];
                                    foreach (int index in duplicateDictionary[value])
                                        result[index] = value;
                                }

                                if (isStrongUniqueDependencyOptionOn)
                                    break;
                            }
                        }

                        this.activeUniqueDependencyIndex++;
                        // Stops before searching again once every dependency has been used.
                        if (this.activeUniqueDependencyIndex == this.uniqueDependencyExpressions.Length)
                            break;

                        // Only texts that still collide, including ones created in this pass, go
                        // to the next dependency.
                        duplicateDictionary = StringHelper.FindDuplicateStringsIndexesCore(result);
                    }
                    while (duplicateDictionary.Count > 0);
                }
                finally
                {
                    // Reset even after a failure, so the next list pass starts with no dependency
                    // active.
                    this.uniqueListIndex = this.uniqueListCount = -1;
                    this.activeUniqueDependencyIndex = -1;
                }
            }
        }

        /// <summary>
        /// Joins the items of one enumerable member value into a single string, with separators,
        /// item width, sorting and an item format taken from the member expression.
        /// </summary>
        private class MemberListFormatter : FormatterBase
        {
            private readonly string separator;
            private readonly string lastSeparator;
            private readonly int maximumItemLength;
            private readonly Expression formatOption;
            private readonly bool isSimpleFormat;
            private readonly SortType sourceItemSort;
            private readonly SortType targetStringSort;
            private ListFormatter listFormatter;

            private enum SortType { None, Ascending, Descending }
            private Type lastCommonType;
            private GenericGetter lastCommonGetter;

            public MemberListFormatter(Formatter formatter, MemberExpression expression)
                : base(formatter.Owner)
            {
                // A null or empty separator falls back to ",".
                this.separator = StringHelper.GetNotNullOrEmpty(formatter.ProcessElement(expression.ListSeparatorExpression), ",");
                // An empty last separator becomes null.
                this.lastSeparator = StringHelper.GetNotEmpty(formatter.ProcessElement(expression.ListLastSeparatorExpression), null);
                // Item width is 0 when absent or non-numeric, meaning items are not cut.
                this.maximumItemLength = Formatter.GetNumber(formatter.ProcessElement(expression.ListItemWidthExpression), 0);

                this.formatOption = expression.FormatExpression;

                // A missing or literal format can be handed to StringHelper.BuildList as a plain
                // format string.
                this.isSimpleFormat = this.formatOption == null || this.formatOption is StringLiteral;
                // An absent option means no sort; on sorts ascending and off sorts descending.
                // Target strings follow the same rule.
                this.sourceItemSort = !expression.ContainsSortSourceItemsOption ? SortType.None : (expression.IsSortSourceItemsOptionOn ? SortType.Ascending : SortType.Descending);
                this.targetStringSort = !expression.ContainsSortTargetStringOption ? SortType.None : (expression.IsSortTargetStringOptionOn ? SortType.Ascending : SortType.Descending);
            }

            /// <summary>
            /// Picks the cheapest path: a direct BuildList when there is no sort and a plain
            /// format; otherwise nulls are removed, source items are sorted, items are rendered by
            /// a cached getter or a nested ListFormatter, and the texts are sorted and joined.
            /// </summary>
            public string Build(IEnumerable values)
            {
                if (this.isSimpleFormat && this.sourceItemSort == SortType.None && this.targetStringSort == SortType.None)
                    return StringHelper.BuildList(values, separator, lastSeparator, this.formatOption == null ? null : this.formatOption.ToString(), null, null, this.Owner.formatProvider, this.maximumItemLength);

                // With a source sort a new list is always made, because the IList overload may
                // return the caller's own list and sorting would reorder it in place.
                var cleanValues = values is IList && this.sourceItemSort == SortType.None ? RemoveNulls((IList)values) : RemoveNulls(values);
                if (cleanValues.Count == 0)
                    return string.Empty;

                // The cast holds because a source sort always goes through the IEnumerable
                // overload, which returns a List<object>.
                if (this.sourceItemSort != SortType.None)
                    this.SortSourceItems((List<object>)cleanValues);

                // No formatting or sorting on target string:
                if (this.isSimpleFormat && this.targetStringSort == SortType.None)
                    return StringHelper.BuildList(cleanValues, separator, lastSeparator, this.formatOption == null ? null : this.formatOption.ToString(), null, null, this.Owner.formatProvider, this.maximumItemLength);

                // When all items share one runtime type and the format is a plain member path, a
                // cached getter replaces a full template format, unless a value is itself a list.
                string[] result = TrySimpleMemberPathList(cleanValues);

                if (result == null)
                {
                    if (this.listFormatter == null)
                    {
                        // Built once. A missing or literal format becomes a small template owned
                        // by a new ObjectFormatter that gets only the provider, not this owner's
                        // targets or global flag, and whose template text is added to the shared
                        // cache. A member expression format runs with this owner instead.
                        if (formatOption == null)
                            this.listFormatter = new ListFormatter(new ObjectFormatter("$.$", this.Owner.formatProvider));
                        else if (formatOption is StringLiteral)
                            this.listFormatter = new ListFormatter(new ObjectFormatter("$.:f='" + this.formatOption + "'$", this.Owner.formatProvider));
                        else
                            this.listFormatter = new ListFormatter(this.formatOption, this.Owner);
                    }
                    // maximumItemLength becomes each item's maximumLength.
                    result = this.listFormatter.FormatListCore(cleanValues, this.maximumItemLength);
                    result = StringHelper.GetNotNullOrEmpty(result);
                }
                else if (this.targetStringSort == SortType.None)
                {
                    // Getter results without target sorting are joined straight away.
                    return StringHelper.JoinCore(result, this.separator, this.lastSeparator);
                }

                // Sort formatted strings last...
                if (this.targetStringSort != SortType.None)
                    this.SortTargetStrings(result);

                return StringHelper.JoinCore(result, this.separator, this.lastSeparator);
            }

            /// <summary>
            /// Returns null, so the caller falls back to the nested ListFormatter, when the format
            /// is not a simple member path, the items differ in runtime type, no getter is found,
            /// or any value read is itself a non-string enumerable. Otherwise each value is
            /// formatted, trimmed and cut to the item width; null values and empty texts are
            /// dropped.
            /// </summary>
            private string[] TrySimpleMemberPathList(IList cleanValues)
            {
                var simpleMemberExpression = this.formatOption as MemberExpression;
                if (simpleMemberExpression == null || !simpleMemberExpression.IsSimpleMemberPath)
                    return null;

                var commonGetter = this.FindCommonGetter(cleanValues, simpleMemberExpression.Name);
                if (commonGetter == null)
                    return null;

                var result = new List<string>(cleanValues.Count);
                string formatString = simpleMemberExpression.FormatExpression == null ? null : simpleMemberExpression.FormatExpression.ToString();
                var formatProvider = this.Owner.formatProvider;

                for (int i = 0; i < cleanValues.Count; i++)
                {
                    object value = commonGetter(cleanValues[i]);
                    if (!(value is string) && value is IEnumerable)
                        return null;
                    if (value != null)
                    {
                        string text = StringHelper.GetFormattedString(value, formatProvider, formatString).Trim();
                        if (this.maximumItemLength > 0)
                            text = StringHelper.Truncate(text, this.maximumItemLength);
                        if (!string.IsNullOrEmpty(text))
                            result.Add(text);
                    }
                }

                return result.ToArray();
            }

            /// <summary>
            /// Requires every item to have exactly the same runtime type, so a mix of a class and
            /// its subclass fails. The list is non-empty here because Build returns early on an
            /// empty list. The last type and getter are remembered, a null getter included, so
            /// repeated lists of one type skip the lookup.
            /// </summary>
            private GenericGetter FindCommonGetter(IList list, string memberPath)
            {
                // Null values have been removed...
                Type listType = list[0].GetType();
                for (int i = 1; i < list.Count; i++)
                {
                    if (list[i].GetType() != listType)
                        return null;
                }

                if (listType == this.lastCommonType)
                    return this.lastCommonGetter;

                GenericGetter result = MemberPathCache.GetAccessor(listType, memberPath);
                this.lastCommonType = listType;
                this.lastCommonGetter = result;

                return result;
            }

            /// <summary>
            /// Any exception from sorting is ignored and the strings are joined as they stand.
            /// </summary>
            private void SortTargetStrings(string[] values)
            {
                try
                {
                    // Default string ordering; descending order comes from reversing the ascending
                    // result.
                    Array.Sort(values);
                    if (this.targetStringSort == SortType.Descending)
                        Array.Reverse(values);
                }
                catch
                {
                }
            }

            /// <summary>
            /// List.Sort with the default comparer needs items of mutually comparable types; if it
            /// throws, the exception is ignored and the items are joined in whatever order the list
            /// is left in.
            /// </summary>
            private void SortSourceItems(List<object> values)
            {
                try
                {
                    values.Sort();
                    if (this.sourceItemSort == SortType.Descending)
                        values.Reverse();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Always returns a new list, which a source sort may reorder freely.
            /// </summary>
            private static List<object> RemoveNulls(IEnumerable values)
            {
                var cleanValues = new List<object>();
                foreach (object value in values)
                {
                    if (value != null)
                        cleanValues.Add(value);
                }
                return cleanValues;
            }

            /// <summary>
            /// Returns the original list when it holds no null, avoiding a copy; otherwise copies
            /// it, with capacity Count - 1 since at least one item is null.
            /// </summary>
            private static IList RemoveNulls(IList values)
            {
                bool valuesContainNulls = false;
                foreach (object value in values)
                {
                    if (value == null)
                    {
                        valuesContainNulls = true;
                        break;
                    }
                }
                if (!valuesContainNulls)
                    return values;

                var indexedResult = new List<object>(values.Count - 1);
                foreach (object value in values)
                {
                    if (value != null)
                        indexedResult.Add(value);
                }
                return indexedResult;

            }
        }
    }
}
