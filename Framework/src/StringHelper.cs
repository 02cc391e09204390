using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Framework.CodeAnnotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Framework
{

    /// <summary>
    /// Static methods for common string manipulation tasks.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Resharper bug")]
    public static class StringHelper
    {

        #region Constants

        private const char SingleSpace = ' ';
        private const char Underscore = '_';
        private const char None = '\0';

        #endregion

        #region Fields
        // Only used in normalizing function so it is safe to lazily create it.
        private static Regex normalizeSpacingExpression;

        #endregion

        #region Properties

        /// <summary>
        /// Removes leading spaces, trailing spaces, and every space after the first in a run, on
        /// each line. "  a   b " becomes "a b". Only the space character is touched; tabs stay. The
        /// lazy setup is not synchronized, so two threads may each build a Regex, and either result
        /// is equivalent.
        /// </summary>
        private static Regex NormalizeSpacingExpression
        {
            get { return normalizeSpacingExpression ?? (normalizeSpacingExpression = new Regex(@"^ +|(?<= ) +| +$", RegexOptions.Multiline | RegexOptions.Compiled)); }
        }

        #endregion

        #region Methods

        #region Public Methods

        #region Object Extensions

        /// <summary>
        /// Takes an object and attempts to get its display text via <see cref="IDisplayText.DisplayText"/>.
        /// If unable, it returns the value of <see cref="Object.ToString"/> instead.
        /// </summary>
        public static string ToDisplayText(object item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (item is IDisplayText)
            {
                return ((IDisplayText)item).DisplayText;
            }
            return item.ToString();
        }

        #endregion

        #region String Extensions

        /// <summary>
        /// Conditionally replaces <paramref name="originalString"/> with <paramref name="proposedString"/> if they are different.
        /// </summary>
        /// <param name="originalString">The string that may need updated.</param>
        /// <param name="proposedString">The string to assign to <paramref name="originalString"/> if different.</param>
        public static void UpdateIfDifferent(ref string originalString, string proposedString)
        {
            // Assigns only when the value changed, so the ref target is left untouched when the
            // strings compare equal by value.
            if (originalString != proposedString)
            {
                originalString = proposedString;
            }
        }

        #endregion

        #region IList<string> Extensions

        /// <summary>
        /// Chooses a subset set of items given a set of <paramref name="indexes"/>.
        /// </summary>
        /// <param name="items">The items to subset from</param>
        /// <param name="indexes">Subset of indexes (0-indexed) from <paramref name="items"/> to return.</param>
        /// <returns>The subset of items.</returns>
        public static string[] GetSubset(IList<string> items, IEnumerable<int> indexes)
        {
            // Indexes may repeat or appear in any order; each one is copied as given. An index out
            // of range throws from the list indexer.
            var list = new List<string>();
            foreach (int index in indexes)
            {
                list.Add(items[index]);
            }
            return list.ToArray();
        }

        #region Strings of the same word with differing case.

        /// <summary>
        /// Finds the value indexes of the items (within <paramref name="items"/>) which differ in case only.
        /// </summary>
        /// <param name="items">The items to process.</param>
        /// <param name="comparer">The case-insensitive <see cref="StringComparer"/>.  Leave null for <see cref="StringComparer.InvariantCultureIgnoreCase"/>.</param>
        /// <exception cref="ArgumentNullException">When any items are null.</exception>
        /// <returns>
        /// <see cref="Dictionary{String,List{Int32}}"/> where:
        ///     Key = first instance of a value found.
        ///     Value = all indexes of the value.
        /// </returns>
        public static Dictionary<string, List<int>> FindDuplicateStringsIndexes(IList<string> items, StringComparer comparer = null)
        {
            Guard.NotNull(items, "items");
            Guard.NotNullInList(items, "items");

            return FindDuplicateStringsIndexesCore(items, comparer ?? StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A null comparer makes both dictionaries use default ordinal, case-sensitive equality.
        /// Only values seen at least twice appear in the result.
        /// </summary>
        internal static Dictionary<string, List<int>> FindDuplicateStringsIndexesCore(IList<string> items, StringComparer comparer = null)
        {
            if (items.Count == 0)
            {
                return new Dictionary<string, List<int>>(0);
            }

            int count = items.Count;
            var dictionary = new Dictionary<string, List<int>>(comparer);
            var first = new Dictionary<string, int>(count, comparer);

            for (int i = 0; i < count; i++)
            {
                string value = items[i];

                int firstIndex;
                // first holds the index of each value's first occurrence. At the second occurrence
                // that index starts the list, so {"a","A","a"} with an ignore-case comparer gives
                // "a" -> [0,1,2].
                if (!first.TryGetValue(value, out firstIndex))
                {
                    first.Add(value, i);
                }
                else
                {
                    List<int> indexes;
                    // first add
                    if (!dictionary.TryGetValue(value, out indexes))
                    {
                        indexes = new List<int> { firstIndex };
                        dictionary.Add(items[firstIndex], indexes);
                    }

                    indexes.Add(i);
                }
            }

            return dictionary;
        }


        #endregion

        #endregion

        #region Combining Fragments

        /// <summary>
        /// Combines several string fragments with given separator.
        /// </summary>
        /// <param name="separator">The character being used to separate.</param>
        /// <param name="fragments">Should NOT contain the separator character(s)</param>
        /// <returns>
        /// Returns combined string.
        /// </returns>
        /// <example>
        /// Code Sample (dot '.' separator with ID fragments):
        /// <code>
        ///    string[] getFragments = { "something", "member1", "member2" };
        ///
        ///    string result = StringHelper.CombineFragmentsToString( '.', getFragments);
        ///
        ///    Logger.Debug(result);
        /// </code>
        /// Code Sample Output: "something.member1.member2" 
        /// </example> 
        public static string CombineFragmentsToString(string separator, params string[] fragments)
        {
            return string.Join(separator, fragments);
        }

        public static string CombineFragmentsToString(char separator, params string[] fragments)
        {
            // Fragments that already contain the separator are split, and empty fragments are
            // dropped. With '.', {"a.b","","c"} gives "a.b.c". Empty pieces from splitting "a..b"
            // are kept, though.
            return string.Join(separator.ToString(), CombineFragmentsToArray(separator, fragments));
        }

        public static string[] CombineFragmentsToArray(char separator, params string[] fragments)
        {
            return SplitFragmentsToList(separator, fragments).ToArray();
        }

        public static List<string> SplitFragmentsToList(char separator, params string[] fragments)
        {
            var output = new List<string>();
            foreach (string fragment in fragments)
            {
                if (!string.IsNullOrEmpty(fragment))
                {
                    if (fragment.IndexOf(separator) == -1)
                    {
                        output.Add(fragment);
                    }
                    else
                    {
                        foreach (string split in fragment.Split(separator))
                        {
                            output.Add(split);
                        }
                    }
                }
            }
            return output;
        }

        #endregion
        #region General Functions

        /// <summary>
        /// Repeat the text.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <param name="text">The text.</param>
        /// <returns>The repated string</returns>
        public static string Repeat(int count, string text)
        {
            Guard.NotNull(text, "text");
            Guard.ValidArgumentRange(count >= 0, "count", "Cannot be negative");

            // Presizes to the exact final length. count times text.Length can overflow int for
            // large inputs.
            var builder = new StringBuilder(count * text.Length);

            for (int i = 0; i < count; i++)
            {
                builder.Append(text);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Creates a ".NET format string" for replacement tokens in strings, from the 
        ///   given token index, ie "{0}", "{1}", etc.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>
        /// The "{[token_index]}" formatted token string.
        /// </returns>
        public static string CreateFormatItem(int index)
        {
            Guard.ValidArgumentRange(index >= 0, "index");

            return "{" + index + "}";
        }

        /// <summary>
        /// From the given enumeration of parameters, determines what is the longest of all and returns 
        /// it as a result.
        /// </summary>
        /// <param name="values">One or more non-null string parameters to order by string length.</param>
        /// <returns>The longest string found in the given parameters</returns>
        public static string GetLongest(params string[] values)
        {
            Guard.NotNull(values, "values");

            // Throws IndexOutOfRange on an empty array. Ties keep the earlier string, and null
            // entries are skipped unless every entry is null.
            string longest = values[0];
            foreach (string value in values)
            {
                if (value != null)
                {
                    // longest should never be null here, but checking anyway for sanity.
                    // shouldn't be practical to test.
                    if (longest == null || value.Length > longest.Length)
                    {
                        longest = value;
                    }
                }
            }

            return longest;
        }

        #endregion

        #region Not Null or Empty Functions

        /// <summary>
        /// Returns a string repersenting the given value, or an empty string if the value is null 
        ///   (where Object.ToString() would be expected to throw a NullReferenceException)
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>See: <see cref="GetNotNull(String,String)"/></returns>
        public static string GetNotNull(object value)
        {
            if (value != null)
            {
                return GetNotNull(value.ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the given string value as is, or an empty string if the string is null.
        /// </summary>
        /// <param name="value">The string value to be wrapped.</param>
        /// <returns>See: <see cref="GetNotNull(String,String)"/></returns>
        public static string GetNotNull(string value)
        {
            return GetNotNull(value, string.Empty);
        }

        /// <summary>
        /// Returns the given string value as is, or the default value if the string is null.
        /// </summary>
        /// <param name="value">The string value to be wrapped.</param>
        /// <param name="defaultValue">The value to default to if null.</param>
        /// <returns>The string value as is, or the default (empty) in case the string is null.</returns>
        public static string GetNotNull(string value, string defaultValue)
        {
            Guard.ValidArgumentRange(defaultValue != null, "defaultValue");
            return value ?? defaultValue;
        }

        /// <summary>
        /// Only the empty string is replaced; null passes through unchanged. An empty default is
        /// rejected, but null is accepted.
        /// </summary>
        public static string GetNotEmpty(string value, string defaultValue = null)
        {
            Guard.ValidArgumentRange(defaultValue != string.Empty, "defaultValue");
            return value != string.Empty ? value : defaultValue;
        }

        /// <summary>
        /// Removes empty strings values from a list of strings.
        /// </summary>
        /// <param name="values">The values to remove empty strings from.</param>
        /// <returns>
        /// The given string list minus null or empty strings.
        /// </returns>
        public static string[] GetNotNullOrEmpty(string[] values)
        {
            Guard.NotNull(values, "values");

            // First scan: when nothing is null or empty, the same array instance is returned
            // without a copy, so callers must not rely on getting a new array.
            bool hasEmpty = false;
            foreach (string s in values)
            {
                if (string.IsNullOrEmpty(s))
                {
                    hasEmpty = true;
                    break;
                }
            }

            if (!hasEmpty)
            {
                return values;
            }

            // At least one entry is known to be dropped, so Length - 1 is an upper bound on the
            // capacity.
            List<string> notEmpty = new List<string>(values.Length - 1);
            foreach (string s in values)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    notEmpty.Add(s);
                }
            }
            return notEmpty.ToArray();
        }

        public static string GetNotNullOrEmpty(string value, string defaultValue)
        {
            Guard.ValidArgumentRange(!string.IsNullOrEmpty(defaultValue), "defaultValue");
            return !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        #endregion

        /// <summary>
        /// Takes a string and removes any leading, trailing or non-single inner spaces then returns the normalized string.
        /// </summary>
        /// <param name="value">The value to Normalize.</param>
        /// <returns>
        /// The normalized value.
        /// </returns>
        public static string NormalizeSpacing(string value)
        {
            return NormalizeSpacingExpression.Replace(value, string.Empty);
        }

        /// <summary>
        /// Finds the zero-based index of <paramref name="value"/> in the list of <paramref name="listValues"/>
        ///   or returns -1 if value is not found.
        /// </summary>
        /// <param name="value">The value being searched for.</param>
        /// <param name="listValues">The list of values to search are present in.</param>
        /// <returns>Either -1 for not found, or the zero-based index of the location found. See summary</returns>
        public static int FindInList(string value, params string[] listValues)
        {
            // Ordinal, case-sensitive comparison. A null value matches a null entry, and a null
            // list yields -1.
            if (listValues != null)
            {
                for (int i = 0; i < listValues.Length; i++)
                {
                    if (string.CompareOrdinal(value, listValues[i]) == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static bool ListContains(string value, params string[] listValues)
        {
            return FindInList(value, listValues) != -1;
        }

        #region Joining & Building

        /// <summary>
        /// Drops nulls, formats each item, truncates it to maxItemLength when that is positive, and
        /// drops results that end up empty.
        /// </summary>
        private static string[] FormatListNotNullOrEmpty(IEnumerable values, string format = null, IFormatProvider formatProvider = null, int maxItemLength = 0)
        {
            var stringValues = new List<string>();

            foreach (object value in values)
            {
                if (value == null)
                {
                    continue;
                }

                string eachValue = GetFormattedString(value, formatProvider, format);

                if (maxItemLength > 0 && eachValue.Length > maxItemLength)
                {
                    eachValue = eachValue.Substring(0, maxItemLength);
                }

                if (eachValue.Length != 0)
                {
                    stringValues.Add(eachValue);
                }
            }

            return stringValues.ToArray();
        }

        /// <summary>
        /// Joins the specified values (excluding empty items) with the given seperators and prefix/suffix.
        /// </summary>
        public static string Join(string[] values, string separator = ",", string lastSeparator = null, string prefix = null, string suffix = null)
        {
            return JoinCore(GetNotNullOrEmpty(values), separator, lastSeparator, prefix, suffix);
        }

        /// <summary>
        /// Expects no null entries, since the capacity loop reads value.Length. An empty array
        /// still returns prefix + suffix, so a caller may get just the wrappers.
        /// </summary>
        internal static string JoinCore(string[] values, string separator = ",", string lastSeparator = null, string prefix = null, string suffix = null)
        {
            if (values.Length == 0)
            {
                return prefix + suffix;
            }

            // Fast path only when there are no wrappers and the last separator matches the normal
            // one; everything else goes through the builder.
            if (prefix == null && suffix == null)
            {
                if (lastSeparator == null || lastSeparator == separator)
                {
                    return string.Join(separator, values);
                }
            }

            int lastValueIndex = values.Length - 1;
            int capacity = (prefix != null ? prefix.Length : 0) + (suffix != null ? suffix.Length : 0);
            foreach (string value in values)
            {
                capacity += value.Length;
            }
            if (values.Length > 1)
            {
                // One separator per gap, with the last gap adjusted by the length difference. For
                // three values with "," and " and ", that is 2*1 + (5-1) = 6.
                capacity += lastValueIndex * separator.Length + (lastSeparator != null ? lastSeparator.Length - separator.Length : 0);
            }

            var stringBuilder = new StringBuilder(capacity);
            stringBuilder.Append(prefix);
            stringBuilder.Append(values[0]);

            int i;
            // Loop stops before the last index, so the final value always gets lastSeparator. With
            // one value no separator is written.
            for (i = 1; i < lastValueIndex; i++)
            {
                stringBuilder.Append(separator);
                stringBuilder.Append(values[i]);
            }

            if (values.Length > 1)
            {
                stringBuilder.Append(lastSeparator ?? separator);
                stringBuilder.Append(values[lastValueIndex]);
            }

            stringBuilder.Append(suffix);

            return stringBuilder.ToString();
        }

        public static string BuildList(IEnumerable values, string separator = ",", string lastSeparator = null,
                                       string format = null, string prefix = null, string suffix = null,
                                       IFormatProvider formatProvider = null, int maxItemLength = 0)
        {
            if (values == null)
            {
                return string.Empty;
            }

            // A distinct last separator needs to know which item is last, so the items are
            // collected into an array first. Otherwise the streaming loop below builds the result
            // directly.
            if (lastSeparator != null)
            {
                return JoinCore(FormatListNotNullOrEmpty(values, format, formatProvider, maxItemLength), separator, lastSeparator, prefix, suffix);
            }

            var stringBuilder = new StringBuilder(prefix);
            bool first = true;

            foreach (object value in values)
            {
                if (value == null)
                {
                    continue;
                }

                string eachValue = GetFormattedString(value, formatProvider, format);

                if (maxItemLength > 0 && eachValue.Length > maxItemLength)
                {
                    eachValue = eachValue.Substring(0, maxItemLength);
                }

                if (eachValue.Length == 0)
                {
                    continue;
                }

                if (!first)
                {
                    stringBuilder.Append(separator);
                }
                else
                {
                    first = false;
                }
                stringBuilder.Append(eachValue);
            }

            stringBuilder.Append(suffix);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The format string is applied only to IFormattable values. Otherwise display text is
        /// preferred over ToString, matching ToDisplayText.
        /// </summary>
        internal static string GetFormattedString([NotNull] object value, IFormatProvider formatProvider, string format)
        {
            if (!string.IsNullOrEmpty(format))
            {
                var formattableValue = value as IFormattable;
                if (formattableValue != null)
                {
                    return formattableValue.ToString(format, formatProvider);
                }
            }

            var displayable = value as IDisplayText;
            return displayable != null ? displayable.DisplayText : value.ToString();
        }

        #endregion

        /// <overloads>
        /// Converts the specified string to title case (except for words
        /// that are entirely in uppercase) with cultural invariant.
        /// </overloads>
        /// <summary>
        /// Converts the specified string to title case (except for words
        /// that are entirely in uppercase) with cultural invariant.
        /// </summary>
        /// <param name="value">
        /// The string to title case.
        /// </param>
        /// <returns>
        /// The specified value converted to title case (except for words
        /// that are entirely in uppercase).
        /// </returns>
        public static string ToTitleCase(string value)
        {
            return ToTitleCase(value, true);
        }

        public static string ToTitleCase(string value, bool preserveUpperCase)
        {
            TextInfo textInfo = CultureInfo.InvariantCulture.TextInfo;
            if (!preserveUpperCase)
            {
                // Lowercasing first stops ToTitleCase from keeping all-caps words, so "ABC def"
                // becomes "Abc Def". With preserveUpperCase the result is "ABC Def".
                value = textInfo.ToLower(value);
            }
            return textInfo.ToTitleCase(value);
        }

        /// <summary>
        /// Throws on null. A negative maxLength throws from Substring unless the string is shorter
        /// than it.
        /// </summary>
        public static string Truncate(string value, int maxLength)
        {
            if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }
            return value;
        }

        #region ToWords / Phraseization

        /// <overloads>
        /// Converts a PascalCase or camelCase string to a phrase with spaces.
        /// </overloads>
        /// <summary>
        /// Converts a PascalCase or camelCase string to a phrase with spaces.
        /// </summary>
        /// <param name="value">
        /// The string to convert.
        /// </param>
        /// <returns>
        /// The phraseized string.
        /// </returns>
        public static string ToWords(string value)
        {
            return ToWords(value, true);
        }

        /// <summary>
        /// Splits on case, digit and underscore boundaries. "myVar2_x" becomes "My Var 2 X". Runs
        /// of whitespace or underscores collapse to one space.
        /// </summary>
        public static string ToWords(string value, bool uppercaseBoundary)
        {
            var builder = new StringBuilder();
            bool inWord = false;
            char previousChar = None;

            for (int i = 0; i < value.Length; i++)
            {
                char currentChar = value[i];

                // Strip out all whitespace 
                if (char.IsWhiteSpace(currentChar))
                {
                    currentChar = SingleSpace;

                    // Skip double whitespace.
                    if (previousChar == SingleSpace)
                    {
                        continue;
                    }
                }

                // Replace underscores with spaces, but only take a single space if they already exist.
                if (currentChar == Underscore)
                {
                    // previousChar is set to Underscore so that the next word-start character adds
                    // a single space. At the start, or after a space, no extra space is added.
                    switch (previousChar)
                    {
                        case None:
                        case SingleSpace:
                            break;

                        default:
                            previousChar = Underscore;
                            break;
                    }

                    // Ignore the current character in order to support only 
                    // one sequential space for underscores.
                    inWord = false;
                    continue;
                }

                if (IsWordStartBoundary(previousChar, currentChar, inWord))
                {
                    if (RequiresWordSeparator(previousChar, currentChar))
                    {
                        builder.Append(SingleSpace);
                    }

                    builder.Append(uppercaseBoundary ? char.ToUpper(currentChar) : currentChar);
                    inWord = true;
                }
                else
                {
                    builder.Append(currentChar);
                    // Digits and punctuation end the current word, so a letter after them can
                    // start a new word.
                    inWord = char.IsLetter(currentChar);
                }

                previousChar = currentChar;
            }

            return builder.ToString();
        }

        private static bool IsWordStartBoundary(char previousChar, char currentChar, bool inWord)
        {
            // The current letter is uppercased, so it always starts a new word.
            if (char.IsUpper(currentChar))
            {
                return true;
            }

            // If it is a letter, then we could be starting a new word.
            if (char.IsLetter(currentChar))
            {
                // If we are not in a word, but have previously been,
                // then we may be starting a "new word".
                // If the previous letter is uppercase, don't start a new word but continue instead.
                return !inWord && !char.IsUpper(previousChar);
            }

            // If the current character is a digit, we have begun a new word
            // so long as the previous character is not a digit.
            return char.IsDigit(currentChar) && !char.IsDigit(previousChar);
        }

        private static bool RequiresWordSeparator(char previousChar, char currentChar)
        {
            // Nothing to split since we're at the beginning of the string.
            if (previousChar == None || previousChar == SingleSpace)
            {
                return false;
            }

            // Underscores will have been replaced, but we desire a space regardless.
            if (previousChar == Underscore)
            {
                return true;
            }

            // We've already determined that it's the start of a new word,
            // but if we are adding an uppercase word to a lowercase word,
            // then we want a space between them.
            if (char.IsUpper(currentChar))
            {
                return char.IsLower(previousChar);
            }

            // We need to add a space to break out the digit into its own word.
            if (char.IsDigit(currentChar))
            {
                return !char.IsDigit(previousChar);
            }

            // We already know we are starting a new word, ex: "myVar" and currently at 'V'
            // We need a space if the current word is lowercase, but the next word isn't.
            return !char.IsLower(currentChar);
        }
        #endregion

        #endregion

        #endregion
    }
}
