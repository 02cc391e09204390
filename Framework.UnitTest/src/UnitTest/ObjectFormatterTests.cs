/*
 * Runs NUnit tests against the template formatting library. Lexer and parser tests hand a template
 * to TemplateParser and check only that parsing succeeds or throws TemplateParseException.
 * Formatting tests run templates through FormatHelper against TestPerson fixtures, primitives,
 * dates, time spans, data rows and arrays, and compare the output text. Setup rebuilds every
 * shared fixture field before each test, so a test may replace or mutate them freely. The private
 * Format and FormatList overloads wrap FormatHelper, echo templates and results to the console,
 * and pick between a format provider, positional extra targets, a maximum length, named targets or
 * a global dependency flag.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;

using NUnit.Framework;

using Framework.Formatting;

#endregion


namespace Framework.UnitTest
{
    /// <summary>
    /// Holds the people the tests format as instance fields. NUnit runs Setup before every test,
    /// and Setup reassigns all eight fields and rebuilds the friends list, so one test's changes do
    /// not carry into the next.
    /// </summary>
    [TestFixture]
    public class ObjectFormatterTests
    {
        /// <summary>
        /// Main subject of most formatting tests. It is the only fixture that Setup gives a Friends
        /// list, and several tests replace it or set its AdditionalInfo before formatting.
        /// </summary>
        private TestPerson Prinomex;
        /// <summary>
        /// Only some conditional-format tests use this field, and they rebuild it with a birth date
        /// nine years before today so that Age is fixed.
        /// </summary>
        private TestPerson Bailey;
        /// <summary>
        /// Has a first name but a null last name. It shows how optional separators and prefixes
        /// behave when the leading member is empty.
        /// </summary>
        private TestPerson Madonna;
        /// <summary>
        /// Has only a last name and is the only fixture with a death date, so the date tests can
        /// contrast a filled and a missing DateOfDeath.
        /// </summary>
        private TestPerson Gandhi;
        /// <summary>
        /// Alias of Prinomex, not a new object, so any change to one is seen through the other.
        /// </summary>
        private TestPerson Married;
        /// <summary>
        /// Alias of Gandhi, whose IsMarried is false. The boolean tests use it for the false
        /// branch.
        /// </summary>
        private TestPerson Unmarried;
        /// <summary>
        /// Same names as Prinomex but born in 1975. The uniqueness tests need this so that "last,
        /// first" text collides and only the birth year can tell the two apart.
        /// </summary>
        private TestPerson Prinomex2;
        /// <summary>
        /// Same name data as Gandhi but born in 1922, giving a second colliding group that the year
        /// tie-breaker can resolve.
        /// </summary>
        private TestPerson Gandhi2;

        #region TemplateLexer and TemplateParser checks

        /// <summary>
        /// The ';' opens the conditional list and ':' starts the option list straight away, so the
        /// single simple format is empty. The parser must accept this.
        /// </summary>
        [Test]
        public void CheckLexerConditionalFormatting_ListEmpty()
        {
            // simple format is empty
            string template = "$a;:$";

            // Parsing is the whole check. No exception means the test passes.
            parseTemplate(template);
        }

        [Test]
        public void CheckLexerConditionFormatting_ListEmptyAndNoOptions()
        {
            // simple format is empty and no options
            string template = "$Age;$";

            // With no ':' after it, the empty conditional list runs up to the closing '$' and must
            // still parse.
            parseTemplate(template);
        }

        [Test]
        public void CheckLexerConditionFormatting_ListSimple()
        {
            // Two simple formats separated by ';', the pair the boolean tests use for true and
            // false.
            string template = "$Age;True;False$";

            parseTemplate(template);
        }

        [Test]
        public void CheckLexerConditionFormatting_FirstFormatWithConditionalOperatorCompilesAsSimple()
        {
            // just as there is a simple way to express equals we can do the same with inequalities
            string template = "$Age;&=5?x$<";

            // The '<' after the closing '$' is plain template text outside the element. Only the
            // element before it is what this case is about.
            parseTemplate(template);
        }

        [Test, ExpectedException(typeof(TemplateParseException))]
        public void CheckLexerConditionFormatting_ComplexMissingQuestionMark()
        {
            // A complex format needs '?' between its condition and its text. "=5" without it must
            // be rejected.
            string template = "$Age;=5$";

            parseTemplate(template);
        }

        [Test, ExpectedException(typeof(TemplateParseException))]
        public void CheckLexerConditionFormatting_ComplexNoValue()
        {
            // The condition and '?' are present, but no text follows before '$'. The parser must
            // reject a complex format with nothing to output.
            string template = "$Age;=5?$";

            parseTemplate(template);
        }

        [Test]
        public void CheckLexerConditionFormatting_EmptySimpleFormat()
        {
            // Two ';' in a row leave an empty simple format between them, and the parser accepts
            // it.
            string template = "$Age;;$";

            parseTemplate(template);
        }

        [Test, ExpectedException(ExpectedMessage="A Complex Format cannot follow an Simple Format")]
        public void CheckLexerConditionFormatting_ComplexCannotFollowSimple()
        {
            // Order rule within a conditional list: every complex "condition?text" format must
            // come before any simple format. Here the simple "simple" comes first, which raises
            // the quoted message.
            string template = "$Age;simple;>=55?Senior Citizen$";

            parseTemplate(template);
        }

        /// <summary>
        /// The attribute names no exception type, so any exception satisfies it.
        /// </summary>
        [Test, ExpectedException]
        public void CheckLexerConditionalFormatting_OneSimplyCanFollowComplex()
        {
            // The test requires parsing to fail when two simple formats follow one complex format.
            string template = "$Age;>=55?complex1;simple1;simple2$";

            parseTemplate(template);
        }
        #endregion


        #region Template Format checks

        /// <summary>
        /// Recreates every fixture before each test. Setup has to reassign all eight fields because
        /// NUnit keeps one fixture instance and tests overwrite these fields.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            // Constructor arguments as the expectations bear out: first name, last name, a third
            // name, IsMarried, birth date. This person is married and born 1 Jan 1969.
            Prinomex    = new TestPerson("Prinomex",  "Teltavik",  "Christian", true,  new DateTime(1969,  1,  1));
            Bailey   = new TestPerson("Casey",  "Teltavik",  "Ashford",   false, new DateTime(2003,  9, 10));
            Madonna  = new TestPerson("Madonna", null,     null,        true,  new DateTime(1958,  8, 16));
            // The sixth argument sets the death date. Only this fixture has one, and the date
            // tests print it as 1948.
            Gandhi   = new TestPerson(null,      "Gandhi", null,        false, new DateTime(1910,  5, 19), new DateTime(1948, 1, 30));
            Prinomex2   = new TestPerson("Prinomex",  "Teltavik",  "Christian", true,  new DateTime(1975,  6, 11));
            // Born 1922, so its "(yyyy)" tie-breaker differs from Gandhi's 1910 even though the
            // names match.
            Gandhi2  = new TestPerson(null,      "Gandhi", null,        false, new DateTime(1922,  1,  2));

            // Assigns aliases, not copies, so Married and Unmarried follow any change made to
            // Prinomex or Gandhi later in a test.
            Married   = Prinomex;
            Unmarried = Gandhi;

            // Four friends with only first and last names set. The list tests format them, and T1
            // removes them one at a time, which works because Setup builds a fresh list for each
            // test.
            Prinomex.Friends = 
                new List<TestPerson>
                (
                    new TestPerson[ ] 
                            {
                                new TestPerson { FirstName = "Michael", LastName = "Scott" },
                                new TestPerson { FirstName = "Dwight", LastName = "Schrute"},
                                new TestPerson { FirstName = "Jim", LastName = "Halpert"},
                                new TestPerson { FirstName = "Pam", LastName = "Beasley"}
                            }
                );
        }

        /// <summary>
        /// The only Format overload that forwards a format provider. A null provider leaves the
        /// choice of culture to FormatHelper, so tests that pass none rely on the thread's current
        /// culture for numbers and dates.
        /// </summary>
        private static string Format(string template, object target, IFormatProvider formatProvider=null)
        {
            // Prints the call, including the target's ToString, before formatting. A failing
            // test's console output then shows which template and target were in use.
            Console.WriteLine("Format(\"" + template + "\", " + target + ")");
            Console.WriteLine();
            string results = FormatHelper.Format(template, target, formatProvider);
            Console.WriteLine(results);
            Console.WriteLine();
            return results;
        }

        /// <summary>
        /// Lets a test pass extra targets after the main one, which templates reach as #1, #2 and
        /// so on. It forwards a maximum length of 0, and the tests that go through it expect
        /// untruncated output.
        /// </summary>
        private static string Format(string template, object target, params object[ ] additionalTargets)
        {
            return Format(template, target, 0, additionalTargets);
        }

        /// <summary>
        /// Forwards maximumLength and the extra targets and fills the remaining FormatHelper
        /// parameters with null and false. Calling it with maximumLength: 3 selects this overload
        /// by name.
        /// </summary>
        private static string Format(string template, object target, int maximumLength, params object[ ] additionalTargets)
        {
            string results = FormatHelper.Format(template, target, null, false, maximumLength, null, additionalTargets); 
            Console.WriteLine(results);
            Console.WriteLine();
			return results;
        }

        /// <summary>
        /// Passes a dictionary whose keys templates reach as "#Key" paths. The maximum length is 0
        /// and the extra-targets argument is left out.
        /// </summary>
        private static string Format(string template, object target, Dictionary<string, object> namedTargets)
        {
            string results = FormatHelper.Format(template, target, null, false, 0, namedTargets); 
            Console.WriteLine(results);
            Console.WriteLine();
			return results;
        }

        /// <summary>
        /// Formats each element of targets with the same template and returns one string per
        /// element in the same order. Each result is printed with its zero-based index
        /// right-aligned in three columns.
        /// </summary>
        private static string[ ] FormatList(string template, IList targets)
        {
            string[ ] results = FormatHelper.FormatList(template, targets);

            for (int i = 0; i < results.Length; i += 1)
                Console.WriteLine("{0,3}: {1}", i, results[i]);

            return results;
        }

        /// <summary>
        /// Same as the two-argument FormatList but also forwards globalDependency, which controls
        /// whether elements with the D option are shown. The null passed before it fills the
        /// parameter that this helper does not use.
        /// </summary>
        private static string[ ] FormatList(string template, IList targets, bool globalDependency)
        {
			string[] results;
            int i;

            results = FormatHelper.FormatList(template, targets, null, globalDependency);

            for (i = 0; i < results.Length; i += 1)
                Console.WriteLine("{0,3}: {1}", i, results[i]);

            return results;
        }

        #endregion

        #region unit tests

        [Test]
        public void CheckFixedSeparator()
        {
            // The ", " is plain text between two elements, so it is printed even when a member is
            // null. The Madonna fixture gives ", Madonna" and Gandhi gives "Gandhi, ".
            string template = "$LastName$, $FirstName$";

            Assert.AreEqual("Teltavik, Prinomex", Format(template, Prinomex));
            Assert.AreEqual(", Madonna",     Format(template, Madonna));
            Assert.AreEqual("Gandhi, ",      Format(template, Gandhi));
        }

        [Test]
		public void CheckOptionalSeparatorOnFirstItemOfTwo()
        {
            // "[, ]" is a trailing separator. It is printed only when a later element produces
            // text. The '<' is literal text, so for Gandhi, whose first name is null, the result
            // is "Gandhi<" with no comma.
            string template = "$LastName[, ]$$FirstName$<";

            Assert.AreEqual("Teltavik, Prinomex<", Format(template, Prinomex));
            Assert.AreEqual("Madonna<",       Format(template, Madonna));
            Assert.AreEqual("Gandhi<",        Format(template, Gandhi));
        }

		[Test]
		public void CheckOptionalSeparatorOnSecondItemOfTwo()
        {
            // "[, ]" before FirstName is a leading separator, printed only when text comes before
            // it. The Madonna fixture has no last name, so its first name appears alone.
            string template = "$LastName$$[, ]FirstName$";

            Assert.AreEqual("Teltavik, Prinomex", Format(template, Prinomex));
            Assert.AreEqual("Madonna",       Format(template, Madonna));
            Assert.AreEqual("Gandhi",        Format(template, Gandhi));
        }

		[Test]
		public void CheckOptionalSeparatorOnFirstItemOfThree()
        {
            // Same trailing-separator rule with literal text after the element: " XX" is always
            // printed, and the comma depends only on FirstName having text.
            string template = "$LastName[, ]$$FirstName$ XX";

            Assert.AreEqual("Teltavik, Prinomex XX", Format(template, Prinomex));
            Assert.AreEqual("Madonna XX",       Format(template, Madonna));
            Assert.AreEqual("Gandhi XX",        Format(template, Gandhi));
        }

		[Test]
		public void CheckOptionalSeparatorOnSecondItemOfThree()
        {
            // Leading-separator version of the previous test. The output must match it exactly for
            // all three fixtures.
            string template = "$LastName$$[, ]FirstName$ XX";

            Assert.AreEqual("Teltavik, Prinomex XX", Format(template, Prinomex));
            Assert.AreEqual("Madonna XX",       Format(template, Madonna));
            Assert.AreEqual("Gandhi XX",        Format(template, Gandhi));
        }

		[Test]
		public void CheckBooleanProperty()
        {
            // With no options, a bool member prints as True or False inside the surrounding
            // literal text.
            string template = "$LastName$$[, ]FirstName$ (Married=$IsMarried$)";

            Assert.AreEqual("Teltavik, Prinomex (Married=True)", Format(template, Prinomex));
            Assert.AreEqual("Madonna (Married=True)",       Format(template, Madonna));
            Assert.AreEqual("Gandhi (Married=False)",       Format(template, Gandhi));
        }

        [Test]
		public void CheckBooleanPropertyAlternateSyntax()
        {
            // The quoted ' (' and ')' are a prefix and a suffix around the chosen conditional
            // text. The first simple format is used for true and the second for false.
            string template = "$LastName$$[, ]FirstName$$' ('IsMarried')';Married;Unmarried$";

            Assert.AreEqual("Teltavik, Prinomex (Married)", Format(template, Prinomex));
            Assert.AreEqual("Madonna (Married)",       Format(template, Madonna));
            Assert.AreEqual("Gandhi (Unmarried)",      Format(template, Gandhi));
        }

        [Test]
		public void CheckBooleanPropertyAlternateSyntaxConditional()
        {
            // Only a true format is given, so a false value produces an empty element. The prefix
            // and suffix are dropped with it, leaving Gandhi's result with no brackets at all.
            string template = "$LastName$$[, ]FirstName$$' ('IsMarried')';Married$";

            Assert.AreEqual("Teltavik, Prinomex (Married)", Format(template, Prinomex));
            Assert.AreEqual("Madonna (Married)",       Format(template, Madonna));
            Assert.AreEqual("Gandhi",                  Format(template, Gandhi));
        }

		[Test]
		public void CheckBirthAndDeathDatesFixedHyphen()
        {
            // f='yyyy' formats each date as a year. A missing death date gives empty text, but the
            // hyphen is fixed text, so living fixtures show "(1969-)" and "(1958-)".
            string template = "$LastName$$[, ]FirstName$ ($DateOfBirth:f='yyyy'$-$DateOfDeath:f='yyyy'$)";

            Assert.AreEqual("Teltavik, Prinomex (1969-)",     Format(template, Prinomex));
            Assert.AreEqual("Madonna (1958-)",           Format(template, Madonna));
            Assert.AreEqual("Gandhi (1910-1948)",        Format(template, Gandhi));
        }

        [Test]
		public void CheckBirthAndDeathDatesOptionalHyphen() 
        {
            // Moving the hyphen into a "[-]" leading separator on DateOfDeath makes it appear only
            // when there is a death date: "(1910-1948)" for Gandhi and no hyphen for the others.
            string template = "$LastName$$[, ]FirstName$ ($DateOfBirth:f='yyyy'$$[-]DateOfDeath:f='yyyy'$)";

            Assert.AreEqual("Teltavik, Prinomex (1969)",      Format(template, Prinomex));
            Assert.AreEqual("Madonna (1958)",            Format(template, Madonna));
            Assert.AreEqual("Gandhi (1910-1948)",        Format(template, Gandhi));
        }

		[Test]
		public void CheckSimpleList() 
        {
            // With no options, a list member joins its items with a bare comma and no space.
            string template = "$SimpleListProperty$";

            Assert.AreEqual("First,Second,Third",        Format(template, Prinomex));

            // l= replaces the item separator. Its quoted text is used exactly, trailing space
            // included.
            template  = "$SimpleListProperty:l='; '$";
            Assert.AreEqual("First; Second; Third",      Format(template, Prinomex));

            template  = "$SimpleListProperty:l=', '$";
            Assert.AreEqual("First, Second, Third",      Format(template, Prinomex));

            // A prefix and suffix on a list member wrap the whole joined list once, not each item.
            template  = "$'<'SimpleListProperty'>':l=', '$";
            Assert.AreEqual("<First, Second, Third>",    Format(template, Prinomex));

            template  = "$'['SimpleListProperty']'$";
            Assert.AreEqual("[First,Second,Third]",      Format(template, Prinomex));
        }

        [Test]
        public void CheckSimpleListAsInitials() 
        {
            // i='1' cuts each list item to its first character before the items are joined.
            string template = "$SimpleListProperty:i='1'$";
            Assert.AreEqual("F,S,T", Format(template, Prinomex));

            // PortOperations items format through their own text, here the single letters L, B and
            // D. The item width, separator and brackets all combine.
            template = "$LastName$ $'('PortOperations')':i='1'l=', '$";
            Assert.AreEqual("Teltavik (L, B, D)", Format(template, Prinomex));
        }

        [Test]
        public void CheckSimpleListAsInitialsAndTruncateList()
        {
            string template = "$SimpleListProperty:i='1'$";
            Assert.AreEqual("F,S,T", Format(template, Prinomex));

            // Worked example: the items L, B and D joined with ", " give "L, B, D". w='3' cuts
            // that joined text to "L, ", and the brackets are then added, giving "(L, )".
            template = "$LastName$ $'('PortOperations')':w='3'i='1'l=', '$";
            Assert.AreEqual("Teltavik (L, )", Format(template, Prinomex));
        }



		[Test]
		public void CheckFormattedPropertyListPropertyOnly() 
        {
            // f= on a list member is an item template. Each operation becomes the target of
            // "$OperationVerb$", and the results are joined with l.
            string template = "$LastName$ $'('PortOperations')':l=', 'f='$OperationVerb$'$";

            Assert.AreEqual("Teltavik (Loading, Bunkering, Discharging)", Format(template, Prinomex));
        }


		[Test]
		public void CheckFormattedPropertyListWithAlternateLastSeparator()
        {
            // L= sets the separator between the last two items only. Earlier items still use l,
            // giving "Loading, Bunkering & Discharging".
            string template = "$'('PortOperations')':l=', ' L=' & ' f='$OperationVerb$'$";

            Assert.AreEqual("(Loading, Bunkering & Discharging)", Format(template, Prinomex));
        }


		[Test]
		public void CheckFormattedPropertyListWithItemMaxLength() 
        {
            // w='3' inside the item template truncates each verb, so "Loading" becomes "Loa"
            // before joining.
            string template = "$LastName$ $'('PortOperations')':l=', 'f='$OperationVerb:w='3'$'$";

            Assert.AreEqual("Teltavik (Loa, Bun, Dis)", Format(template, Prinomex));
        }

        [Test]
        public void CheckLexerSupportsOptionalOptionDelimiters()
        {
            // Whitespace between the ':' and the options, and between options, is skipped by the
            // lexer and does not change the output.
            string template = "$LastName$ $'('PortOperations')':  l=', '  f='$OperationVerb:w='3'$'  $";

            Assert.AreEqual("Teltavik (Loa, Bun, Dis)", Format(template, Prinomex));
        }


		[Test]
		public void CheckFormattedPropertyListIgnoredItemWidth()
        {
            // OperationVerb is not a list, so the item width i='1' in the item template has no
            // effect and only w='3' applies. The output matches the w-only test.
            string template = "$LastName$ $'('PortOperations')':l=', 'f='$OperationVerb:i='1'w='3'$'$";

            Assert.AreEqual("Teltavik (Loa, Bun, Dis)", Format(template, Prinomex));
        }


		[Test]
		public void CheckFormattedPropertyListPropertyAndLiteral() 
        {
            // Literal text inside the item template is repeated for every item.
            string template = "$LastName$ $'('PortOperations')':l=', 'f='I am $OperationVerb$'$";

            Assert.AreEqual("Teltavik (I am Loading, I am Bunkering, I am Discharging)", Format(template, Prinomex));
        }

        
		[Test]
		public void CheckFormattedPropertyListWithSorting() 
        {
            // s+ sorts the formatted item text. "Loa", "Bun" and "Dis" sort as Bun, Dis, Loa.
            string template = "$'('PortOperations')':l=', 'f='$OperationVerb:w='3'$'s+$";

            Assert.AreEqual("(Bun, Dis, Loa)", Format(template, Prinomex));
        }

        
		[Test]
		public void CheckFormattedPropertyListWithSourceSorting() 
        {
            // S+ sorts the source items instead of their text. For these operations that gives the
            // same order as the text sort.
            string template = "$'('PortOperations')':l=', 'f='$OperationVerb:w='3'$'S+$";

            Assert.AreEqual("(Bun, Dis, Loa)", Format(template, Prinomex));
        }

        
		[Test]
		public void CheckFormattedPropertyListWithReverseSourceSorting() 
        {
            // S- sorts the source items in descending order, the reverse of the S+ result.
            string template = "$'('PortOperations')':l=', 'f='$OperationVerb:w='3'$'S-$";

            Assert.AreEqual("(Loa, Dis, Bun)", Format(template, Prinomex));
        }

        
		[Test]
		public void CoverFormattedPropertyListWithNonComparableSourceSorting()
        {
            // The test expects empty output when S- is applied to items that cannot be compared.
            string template = "$GetNonComparableItems:S-$";

            Assert.AreEqual("", Format(template, Prinomex));
        }

        
		[Test]
		public void CheckFormattedPropertyListWithReverseSorting() 
        {
            // s- sorts the formatted text in descending order: Loa, Dis, Bun.
            string template = "$'('PortOperations')':l=', 'f='$OperationVerb:w='3'$'s-$";

            Assert.AreEqual("(Loa, Dis, Bun)", Format(template, Prinomex));
        }


        [Test]
        public void CoverDBNullIsNull()
        {
            // '.' makes the target itself the member. DBNull.Value is treated like null, so the n
            // replacement text is printed.
            string template = "$.:n='(null)'$";

            Assert.AreEqual("(null)", Format(template, DBNull.Value));
        }

        [Test]
        public void CoverIsSingular()
        {
            // p supplies the suffix when the value is one, and P when it is not. The numeric
            // strings "0" to "2" are read as numbers, and the non-numeric "X" falls under P.
            string template = "$.:p=' = one'P=' = not one'$";

            Assert.AreEqual("0 = not one", Format(template, "0"));
            Assert.AreEqual("1 = one", Format(template, "1"));
            Assert.AreEqual("2 = not one", Format(template, "2"));
            Assert.AreEqual("X = not one", Format(template, "X"));
        }

        [Test]
        public void CoverIsZeroValue()
        {
            // z replaces a zero value. The string "0" counts as zero, while "1", "2" and "X" are
            // printed unchanged.
            string template = "$.:z='Zero'$";

            Assert.AreEqual("Zero", Format(template, "0"));
            Assert.AreEqual("1", Format(template, "1"));
            Assert.AreEqual("2", Format(template, "2"));
            Assert.AreEqual("X", Format(template, "X"));
        }

        [Test]
        public void CoverIsGetNumberAssumesZeroForInvalidMaximumWidthOption()
        {
            // w needs a number. The non-numeric 'x' is read as width 0, which does not truncate,
            // so "X" is printed whole.
            string template = "$.:w='x'$";

            Assert.AreEqual("X", Format(template, "X"));
        }

        [Test]
        public void CoverLexerCanEscapeSimpleFormatSeparator()
        {
            // The quoted '|' is kept as a literal instead of splitting the formats. That leaves a
            // single simple format, which is used for the value 1.
            string template = "$.;'|' xx$";

            Assert.AreEqual("| xx", Format(template, 1));
        }

        [Test]
        public void CheckFormattedPropertyListWithProblemItems() 
        {
            // Without sorting, the problem items come out in source order, B then A.
            string template = "$'('GetProblemItems')':l=', '$";

            Assert.AreEqual("(B, A)", Format(template, Prinomex));

            // s sorts them to A, B, and s- reverses that to B, A.
            template = "$'('GetProblemItems')':l=', 's$";
            Assert.AreEqual("(A, B)", Format(template, Prinomex));

            template = "$'('GetProblemItems')':l=', 's-$";
            Assert.AreEqual("(B, A)", Format(template, Prinomex));

            // With only two items, the L separator replaces the single separator, so l never
            // appears.
            template = "$'('GetProblemItems')':l=', 'L=' & '$";
            Assert.AreEqual("(B & A)", Format(template, Prinomex));

            template = "$'('GetProblemItems')':l=', 'L=' & 's$";
            Assert.AreEqual("(A & B)", Format(template, Prinomex));

            template = "$'('GetProblemItems')':l=', 'L=' & 's-$";
            Assert.AreEqual("(B & A)", Format(template, Prinomex));
        }

        [Test]
        public void CheckListItemWidth()
        {
            // A bare i, i='0' and a width longer than every item all leave the items whole.
            string template = "$SimpleListProperty:i$";
            Assert.AreEqual("First,Second,Third", Format(template, Prinomex));

            template = "$SimpleListProperty:i='0'$";
            Assert.AreEqual("First,Second,Third", Format(template, Prinomex));

            template = "$SimpleListProperty:i='1'$";
            Assert.AreEqual("F,S,T", Format(template, Prinomex));

            template = "$SimpleListProperty:i='2'$";
            Assert.AreEqual("Fi,Se,Th", Format(template, Prinomex));

            // Width 5 cuts only "Second" to "Secon". "First" and "Third" are already five
            // characters long.
            template = "$SimpleListProperty:i='5'$";
            Assert.AreEqual("First,Secon,Third", Format(template, Prinomex));

            template = "$SimpleListProperty:i='10'$";
            Assert.AreEqual("First,Second,Third", Format(template, Prinomex));
        }

        [Test]
        public void CheckListItemOptionsWithSameTypedItems()
        {
            // The friends all share one type, so a cached getter may read the item template; the
            // width and the item's own options must still apply, and a member that is a list must
            // still be formatted as a list.
            string template = "$Friends:i='3'f='$FirstName$'$";
            // The width is applied to each friend's formatted first name: three characters give
            // "Mic,Dwi,Jim,Pam".
            Assert.AreEqual("Mic,Dwi,Jim,Pam", Format(template, Prinomex));

            // A bare c inside the item template upper-cases each friend's first name.
            template = "$Friends:f='$FirstName:c$'$";
            Assert.AreEqual("MICHAEL,DWIGHT,JIM,PAM", Format(template, Prinomex));

            // The outer l='; ' separates the friends, while each friend's own SimpleListProperty
            // keeps its default bare comma.
            template = "$Friends:f='$SimpleListProperty$'l='; '$";
            Assert.AreEqual("First,Second,Third; First,Second,Third; First,Second,Third; First,Second,Third", Format(template, Prinomex));
        }

        [Test]
        public void CheckSortedListKeepsFormatProvider()
        {
            // Each double is formatted with n1 under the passed culture, then the formatted text
            // is sorted, because s sorts text rather than numbers.
            string template = "$.:f='n1'l='; 's$";
            double[ ] targets = { 2.3, 1234.5 };

            // Under de-DE, 1234.5 becomes "1.234,5" and 2.3 becomes "2,3". Text order puts '1'
            // before '2', which is the reverse of numeric order, so the result shows both that the
            // provider reached each item and that sorting used the formatted text.
            Assert.AreEqual("1.234,5; 2,3", Format(template, targets, new CultureInfo("de-DE")));
        }

        [Test]
        public void CheckReusedFormatterDropsTextOfAFailedFormat()
        {
            // One ObjectFormatter is built from the template and reused for both calls below, so
            // any text it keeps between calls would show up in the second result.
            var formatter = new ObjectFormatter("$FirstName$ $DateOfBirth:f='%'$");

            // The test requires formatting to throw FormatException on the f='%' date format,
            // after the first-name text has already been produced.
            Assert.Throws<FormatException>(() => formatter.Format(Prinomex));
            // The new person has only a first name, and its date element comes out empty. The
            // expected result holds only that name and the space, with nothing left over from the
            // failed first call.
            Assert.AreEqual("Michael ", formatter.Format(new TestPerson { FirstName = "Michael" }));
        }


		/// <summary>
		/// Builds a lexer over the template and a parser over that lexer, then parses. The parse
		/// result is discarded, so callers test only for success or a TemplateParseException.
		/// </summary>
		private static void parseTemplate(string template)
        {
			TemplateLexer lexer = new TemplateLexer(template);
            TemplateParser parser = new TemplateParser(lexer);

            // Printed before parsing, so the template that failed still appears in the output when
            // Parse throws.
            Console.WriteLine(template);
            parser.Parse();
		}

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Only one Prefix string is allowed.")]
		public void CheckLexerAdditionalPrefix()
        {
            // Two quoted strings before the member name would both be prefixes. The parser allows
            // only one.
            string template = "$'a' 'b'PropName$";

            parseTemplate(template);
		}

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Only one Suffix string is allowed.")]
		public void CheckLexerAdditionalSuffix()
        {
            // Two quoted strings after the member name would both be suffixes, and that is
            // rejected.
            string template = "$PropName'a' 'b'$";

            parseTemplate(template);
		}

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Only one Leading Separator string is allowed.")]
		public void CheckLexerAdditionalLeadingSeparator()
        {
            // Two bracketed separators before the member name would both be leading separators,
            // and that is rejected.
            string template = "$[a] [b]PropName$";

            parseTemplate(template);
		}

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Only one Trailing Separator string is allowed.")]
		public void CheckLexerAdditionalTrailingSeparator()
        {
            // Two bracketed separators after the member name would both be trailing separators,
            // and that is rejected.
            string template = "$PropName[a] [b]$";

            parseTemplate(template);
		}

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Member Path is Missing.")]
		public void CheckLexerEmpty()
        {
            // An element holding only whitespace has no member path, and the parser reports it as
            // missing.
            string template = "$ $";

            parseTemplate(template);
		}

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Member Path is Missing.")]
		public void CheckLexerNoMemberName()
        {
			// A prefix with no member name after it still leaves the member path missing.
			string template = "$'a'$";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerOptionSimple()
        {
            // Option letter with no modifier and no parameter, the simplest form the lexer
            // accepts.
            string template = "$a:a$";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerOptionOn()
        {
            // '+' after the option letter is accepted, like the c+ and t+ forms the formatting
            // tests use.
            string template = "$a:a+$";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerOptionOff()
        {
            // '-' after the option letter is accepted, like c- and t-.
            string template = "$a:a-$";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerOptionWithParameter()
        {
            // '=' followed by an empty quoted parameter is valid. The parameter may be empty.
            string template = "$a:a=''$";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerOptionOnWithParameter()
        {
            // '+' and a parameter together are accepted, like the u+ form the uniqueness tests
            // use.
            string template = "$a:a+=''$";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerOptionOffWithParameter()
        {
            // '-' and a parameter together are accepted, like the d- form of the dependency
            // option.
            string template = "$a:a-=''$";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException))]
		public void CheckLexerOptionParameterMissingName()
        {
            // '=' with no option letter before it is rejected.
            string template = "$a:=''$";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException))]
		public void CheckLexerOptionParameterMissingEquals()
        {
            // A quoted parameter must be introduced by '='. Leaving it out is rejected.
            string template = "$a:a''$";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException))]
		public void CheckLexerOptionParameterMissingEndQuote()
        {
            // The parameter's quote is never closed before the template ends, which is rejected.
            string template = "$a:a='$";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException))]
		public void CheckLexerOptionParameterMissingParameter()
        {
            // '=' must be followed by a quoted parameter. Ending the element straight after it is
            // rejected.
            string template = "$a:a=$";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerConditionListComplex()
        {
            // Several complex formats checked in order, with the trailing simple "Baby" as the
            // fallback.
            string template = "$Age;>=55?Senior Citizen;>=30?Adult;>=18?Young Adult;>12?Teenager;>2?Child;Baby$";
		
            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerConditionListComplex2()
        {
            // '/' joins alternative conditions, any of which may match, and '&' joins conditions
            // that must all match.
            string template = "$Age;=5?Kindergarten;=6/=7/=8/=9/=10?Elementary;>10&<=12?Middle School;>12&<=18?High School;None$";
            
            parseTemplate(template);
		}
        

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Unexpected end-of-file.")]
		public void CheckLexerEndOfFileInQuotedString()
        {
			// An opening quote with no closing quote runs off the end of the template.
			string template = @"$ '";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Unexpected end-of-file.")]
		public void CheckLexerEndOfFileInSeparator()
        {
			// An opening '[' with no closing ']' runs off the end of the template.
			string template = @"$[";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Unexpected end-of-file.")]
		public void CheckLexerEndOfFileInSimpleConditionalFormat()
        {
			// The simple format never reaches a closing '$'.
			string template = @"$a;True";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Unexpected end-of-file.")]
		public void CheckLexerEndOfFileInConditionList()
        {
			// The conditional list is opened but the template ends immediately.
			string template = @"$a;";

            parseTemplate(template);
		}
        
		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Unexpected end-of-file.")]
		public void CheckLexerEndOfFileInOptionsList()
        {
			// The option list is opened but the template ends immediately.
			string template = @"$a:";

            parseTemplate(template);
		}
        
		[Test]
		public void CheckLexerAllowsExpressionInSeparator()
        {
			// The separator itself holds an element, "$#1$", which is evaluated against the first
			// extra target "~". That gives "a ~a".
			string template = @"$.$ $[$#1$].$";

            Assert.AreEqual("a ~a", Format(template, "a", "~"));

            // Literal text around the nested element inside the separator is kept: "_~_".
            template = @"$.$ $[_$#1$_].$";
            Assert.AreEqual("a _~_a", Format(template, "a", "~"));

        }
        
		[Test]
		public void CheckBooleanOptionsNone()
        {
            // With no conditional formats, bool values print as True and False.
            string template = "$IsMarried$";

            Assert.AreEqual("True",  Format(template, Married));
            Assert.AreEqual("False", Format(template, Unmarried));
        }

        [Test]
		public void CheckBooleanOptionsFormatDefault()
        {
            // The first simple format is used for true and the second for false.
            string template = "$IsMarried;Yes;No$";

            Assert.AreEqual("Yes", Format(template, Married));
            Assert.AreEqual("No",  Format(template, Unmarried));
        }

		[Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage="Conditional Format List must come after the Member Path.")]
		public void CheckConditionalFormatListMustFollowMemberPath()
        {
			// The ';' that opens the conditional list must come after a member path. Starting the
			// element with it is rejected with the quoted message.
			string template = "$;xyz:$";

            parseTemplate(template);
		}

		[Test]
		public void CheckBooleanOptionsFormatEmpty()
        {
            string template = "$IsMarried;Yes;No$";

            Assert.AreEqual("Yes", Format(template, Married));
            Assert.AreEqual("No",  Format(template, Unmarried));
        }
        
		[Test]
		public void CheckBooleanOptionsFormatSingleValue()
        {
            // With only one format, a false value gives empty output.
            string template = "$IsMarried;Yes$";

            Assert.AreEqual("Yes", Format(template, Married));
            Assert.AreEqual("",    Format(template, Unmarried));
        }
        
		[Test]
		public void CheckBooleanOptionsFormatTrueSet()
        {
            string template = "$IsMarried;Yes$";

            Assert.AreEqual("Yes", Format(template, Married));
            Assert.AreEqual("",    Format(template, Unmarried));
        }
        
		[Test]
		public void CheckBooleanOptionsFormatFalseSet()
        {
            // An empty quoted '' is a valid true format, so true prints nothing while false takes
            // the second format.
            string template = "$IsMarried;'';False$";

            Assert.AreEqual("",      Format(template, Married));
            Assert.AreEqual("False", Format(template, Unmarried));
        }
        
		[Test]
		public void CheckPluralLowerPAndNoSuffix()
        {
            // p=' day' appends its text only when the value is one: zero and two print bare
            // numbers, one prints "1 day".
            string template = "$ZeroValue:p=' day'$";
            Assert.AreEqual("0", Format(template, Prinomex));

            template = "$OneValue:p=' day'$";
            Assert.AreEqual("1 day", Format(template, Prinomex));

            template = "$TwoValue:p=' day'$";
            Assert.AreEqual("2", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckPluralLowerPAndSuffix()
        {
            // The suffix ' days' is the default text, and p replaces it when the value is one: 0
            // days, 1 day, 2 days.
            string template = "$ZeroValue' days':p=' day'$";
            Assert.AreEqual("0 days", Format(template, Prinomex));

            template = "$OneValue' days':p=' day'$";
            Assert.AreEqual("1 day", Format(template, Prinomex));

            template = "$TwoValue' days':p=' day'$";
            Assert.AreEqual("2 days", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckPluralUpperPAndNoSuffix()
        {
            // P=' days' appends its text for every value except one, so one prints a bare "1".
            string template = "$ZeroValue:P=' days'$";
            Assert.AreEqual("0 days", Format(template, Prinomex));

            template = "$OneValue:P=' days'$";
            Assert.AreEqual("1", Format(template, Prinomex));

            template = "$TwoValue:P=' days'$";
            Assert.AreEqual("2 days", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckPluralUpperPAndSuffix()
        {
            // Inverse of the lower-p case: the suffix ' day' is used for one, and P replaces it
            // for zero and two.
            string template = "$ZeroValue' day':P=' days'$";
            Assert.AreEqual("0 days", Format(template, Prinomex));

            template = "$OneValue' day':P=' days'$";
            Assert.AreEqual("1 day", Format(template, Prinomex));

            template = "$TwoValue' day':P=' days'$";
            Assert.AreEqual("2 days", Format(template, Prinomex));
        }

		[Test]
		public void CheckPluralEmptyUpperPAndNoSuffix() 
        {
            // P with no parameter adds "s" to the suffix. With no suffix this gives "0s" and "2s",
            // while one is unchanged.
            string template = "$ZeroValue:P$";
            Assert.AreEqual("0s", Format(template, Prinomex));

            template = "$OneValue:P$";
            Assert.AreEqual("1", Format(template, Prinomex));

            template = "$TwoValue:P$";
            Assert.AreEqual("2s", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckPluralEmptyUpperPAndSuffix()
        {
            // The bare P adds "s" to the ' day' suffix, so zero and two print " days".
            string template = "$ZeroValue' day':P$";
            Assert.AreEqual("0 days", Format(template, Prinomex));

            template = "$OneValue' day':P$";
            Assert.AreEqual("1 day", Format(template, Prinomex));

            template = "$TwoValue' day':P$";
            Assert.AreEqual("2 days", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckPluralBothPAndNoSuffix()
        {
            // With both p and P and no suffix, each value takes exactly one of the two texts.
            string template = "$ZeroValue:p=' day'P=' days'$";
            Assert.AreEqual("0 days", Format(template, Prinomex));

            template = "$OneValue:p=' day'P=' days'$";
            Assert.AreEqual("1 day", Format(template, Prinomex));

            template = "$TwoValue:p=' day'P=' days'$";
            Assert.AreEqual("2 days", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckPluralBothPAndSuffix()
        {
            // The suffix ' ' is kept for every value, and p or P adds the noun after it.
            string template = "$ZeroValue' ':p='day'P='days'$";
            Assert.AreEqual("0 days", Format(template, Prinomex));

            template = "$OneValue' ':p='day'P='days'$";
            Assert.AreEqual("1 day", Format(template, Prinomex));

            template = "$TwoValue' ':p='day'P='days'$";
            Assert.AreEqual("2 days", Format(template, Prinomex));
        }

		[Test]
		public void CheckDependencyWithParameter() 
        {
            // d takes an expression evaluated against the same target. The member is shown only
            // when that expression gives True, so FalseValue hides the last name.
            string template = "$LastName:d='$TrueValue$'$";
            Assert.AreEqual("Teltavik", Format(template, Prinomex));

            template = "$LastName:d='$FalseValue$'$";
            Assert.AreEqual("", Format(template, Prinomex));
        }

        [Test]
        public void CheckInvertedDependencyWithParameter()
        {
            // d- reverses the test: a True dependency hides the member and a False one shows it.
            string template = "$LastName:d-='$TrueValue$'$";
            Assert.AreEqual("", Format(template, Prinomex));

            template = "$LastName:d-='$FalseValue$'$";
            Assert.AreEqual("Teltavik", Format(template, Prinomex));

            // Any text that d passes, not only "True", hides the member under d-.
            template = "$LastName:d-='$FirstName$'$";
            Assert.AreEqual("", Format(template, Prinomex));
        }

		[Test]
		public void CheckDependencyNoParameterNotBoolean() 
        {
            // With no parameter, on a member that is not boolean, neither d nor d- hides the text.
            string template = "$LastName:d$";
            Assert.AreEqual("Teltavik", Format(template, Prinomex));

            template = "$LastName:d-$";
            Assert.AreEqual("Teltavik", Format(template, Prinomex));
        }

		[Test]
		public void CheckNullOption()
        {
            // n replaces the output when the member's value is null.
            string template = "$NullValue:n='replacement'$";

            Assert.AreEqual("replacement", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckNullOptionNonExistantName()
        {
            // A member name the target does not have is treated like a null value, not an error,
            // so n still applies.
            string template = "$doesnotexist:n='replacement'$";

            Assert.AreEqual("replacement", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckNullOptionAlternateValue()
        {
            // The n parameter is itself a template evaluated against the same target, so
            // "$LastName$" inside it resolves.
            string template = "$doesnotexist:n='$LastName$ as replacement'$";

            Assert.AreEqual("Teltavik as replacement", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckFormattableNumber()
        {
            // No format provider is passed here, so the expected text depends on the thread's
            // current culture. The plain value prints in full, n1 adds grouping and one decimal,
            // and c2 prints currency with two decimals.
            string template = "$doubleValue$";
            Assert.AreEqual("1842.787", Format(template, Prinomex));

            template = "$doubleValue:f='n1'$";
            Assert.AreEqual("1,842.8", Format(template, Prinomex));

            template = "$doubleValue:f='c2'$";
            Assert.AreEqual("£1,842.79", Format(template, Prinomex));
        }

		[Test]
		public void CheckAllTrailingSeparatorCombinations()
        {
            // A trailing separator with nothing after it is dropped.
            Assert.AreEqual("Teltavik",
						    Format("$LastName[, ]$", Prinomex));

            // A quoted suffix is always printed, unlike a bracketed separator.
            Assert.AreEqual("Teltavik, XX",
							Format("$LastName', '$XX", Prinomex));

            Assert.AreEqual("Teltavik, Prinomex",
							Format("$LastName[, ]$$FirstName$", Prinomex));


            // An element producing empty text does not trigger a trailing separator.
            Assert.AreEqual("Teltavik",
							Format("$LastName[, ]$$Empty$", Prinomex));

            Assert.AreEqual("Teltavik, Prinomex",
							Format("$LastName[, ]$$FirstName$", Prinomex));

            // The separator is printed because FirstName produced text. Literal "XX" after that is
            // appended without affecting it.
            Assert.AreEqual("Teltavik, PrinomexXX",
							Format("$LastName[, ]$$FirstName$XX", Prinomex));

            Assert.AreEqual("Teltavik, PrinomexPrinomex",
							Format("$LastName[, ]$$FirstName$$FirstName$", Prinomex));

            Assert.AreEqual("Teltavik, Prinomex",
							Format("$LastName[, ]$$FirstName$$Empty$", Prinomex));

            Assert.AreEqual("Teltavik",
							Format("$LastName[, ]$$Empty$", Prinomex));

            // The only element after the separator is empty, so literal "XX" alone does not bring
            // the comma back.
            Assert.AreEqual("TeltavikXX",
							Format("$LastName[, ]$$Empty$XX", Prinomex));

            // The separator carries past an empty element and is printed before the next element
            // that has text.
            Assert.AreEqual("Teltavik, Prinomex",
							Format("$LastName[, ]$$Empty$$FirstName$", Prinomex));

            // Two empty elements in a row still leave the separator unprinted.
            Assert.AreEqual("Teltavik",
							Format("$LastName[, ]$$Empty$$Empty$", Prinomex));
        }
        
		[Test]
		public void CheckFormatAsList()
        {
            // FormatList applies one template to each item, and each result follows the same
            // separator rules as a single Format call.
            string template = "$LastName[, ]$$FirstName$<";

			string[ ] results = FormatList(template, new object[ ] { Prinomex, Madonna, Gandhi });

            Assert.AreEqual("Teltavik, Prinomex<", results[0]);
            Assert.AreEqual("Madonna<",       results[1]);
            Assert.AreEqual("Gandhi<",        results[2]);
        }

		[Test]
		public void CheckFormatAsList_2()
        {
            // "<" is literal text after the name, followed by the TrueValue member, for every
            // person.
            string template = "$LastName$$[, ]FirstName$<$TrueValue$";

			string[ ] results = FormatList(template, new object[ ] { Prinomex, Madonna, Gandhi });

            Assert.AreEqual("Teltavik, Prinomex<True", results[0]);
            Assert.AreEqual("Madonna<True",       results[1]);
            Assert.AreEqual("Gandhi<True",        results[2]);
        }

		[Test]
		public void CheckFormatAsList_3()
        {
            // The '=' prefix is printed because TrueValue has text for every person.
            string template = "$LastName$$[, ]FirstName$$'='TrueValue$";

			string[ ] results = FormatList(template, new object[ ] { Prinomex, Madonna, Gandhi });

            Assert.AreEqual("Teltavik, Prinomex=True", results[0]);
            Assert.AreEqual("Madonna=True",       results[1]);
            Assert.AreEqual("Gandhi=True",        results[2]);
        }


		[Test]
		public void CheckUpperCase()
        {
            // c+ upper-cases LastName only. The Madonna fixture has no last name, so its result is
            // the unchanged first name.
            string template = "$LastName:c+$$[, ]FirstName$";

            Assert.AreEqual("TELTAVIK, Prinomex", Format(template, Prinomex));
            Assert.AreEqual("Madonna",       Format(template, Madonna));
            Assert.AreEqual("GANDHI",        Format(template, Gandhi));
        }
        
		[Test]
		public void CheckLowerCase()
        {
            // c- lower-cases LastName and leaves the first name's case alone.
            string template = "$LastName:c-$$[, ]FirstName$";

            Assert.AreEqual("teltavik, Prinomex", Format(template, Prinomex));
            Assert.AreEqual("Madonna",       Format(template, Madonna));
            Assert.AreEqual("gandhi",        Format(template, Gandhi));
        }
        
		[Test]
		public void CheckUpperCaseNotExplicit()
        {
            // A bare c acts like c+ and gives the same output.
            string template = "$LastName:c$$[, ]FirstName$";

            Assert.AreEqual("TELTAVIK, Prinomex", Format(template, Prinomex));
            Assert.AreEqual("Madonna",       Format(template, Madonna));
            Assert.AreEqual("GANDHI",        Format(template, Gandhi));
        }
        
		[Test]
		public void CheckCapitalisationOn()
        {
            // C+ and a bare C capitalise the first letter and lower the rest. C- does the same
            // but keeps all-capital words as they are.
            string template = "$LastName:C+$$[, ]FirstName:C+$";

            // Replaces the Setup person with mixed-case names, first name "PRINOMEX" and last name
            // "TeltaVik", so the capitalisation rules have something to change.
            Prinomex = new TestPerson("PRINOMEX",  "TeltaVik",  "Christian", true, new DateTime(1969, 1, 1));
            Assert.AreEqual("Teltavik, Prinomex", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckCapitalisationOff()
        {
            string template = "$LastName:C-$$[, ]FirstName:C-$";

            Prinomex = new TestPerson("PRINOMEX",  "TeltaVik",  "Christian", true, new DateTime(1969, 1, 1));
            // Under C-, the all-capital first name is kept as it is, while the mixed-case last
            // name is still capitalised.
            Assert.AreEqual("Teltavik, PRINOMEX", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckCapitialisationNotExplicit()
        {
            string template = "$LastName:C$$[, ]FirstName:C$";

            Prinomex = new TestPerson("PRINOMEX",  "TeltaVik",  "Christian", true, new DateTime(1969, 1, 1));
            // A bare C gives the same result as C+.
            Assert.AreEqual("Teltavik, Prinomex", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckZeroValue()
        {
            // z with no parameter replaces a zero value with empty text.
            string template = "$ZeroValue:z$";

			Assert.AreEqual("", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckZeroValueAsNone()
        {
            // z='None' replaces the zero with its parameter.
            string template = "$ZeroValue:z='None'$";

			Assert.AreEqual("None", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckZeroValueAsStringValue()
        {
            // z only affects zero values. A non-numeric string is printed unchanged.
            string template = "$FirstName:z$";

			Assert.AreEqual("Prinomex", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckNestedProperty()
        {
			DateTime startDate = new DateTime(2007, 6, 21);
            string template = "$AdditionalInfo.DaysHoliday$";


			// AdditionalInfo is null on the Setup person, so the dotted path yields empty text
			// instead of throwing.
			Assert.AreEqual("", Format(template, Prinomex));


            // The third constructor argument, 20, is what DaysHoliday prints once the path is
            // complete.
            Prinomex.AdditionalInfo = new AdditionalInfo(startDate, "Software Developer", 20);
			Assert.AreEqual("20", Format(template, Prinomex));
        }

		[Test]
		public void CheckNestedPropertyAsNull()
        {
			DateTime startDate = new DateTime(2007, 6, 21);
            string template = "$AdditionalInfo.DateStarted:f='dd/MM/yyyy'n='n/a'$";

			// n covers a null anywhere along the path: here AdditionalInfo itself is null.
			Assert.AreEqual("n/a", Format(template, Prinomex));


            Prinomex.AdditionalInfo = new AdditionalInfo(startDate, "Software Developer", 20);
			// With the path complete, f='dd/MM/yyyy' formats 21 June 2007 as "21/06/2007".
			Assert.AreEqual("21/06/2007", Format(template, Prinomex));


			// DateStarted accepts null, and a null leaf brings the n replacement back.
			Prinomex.AdditionalInfo.DateStarted = null;
			Assert.AreEqual("n/a", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckNestedNestedProperty()
        {
			DateTime startDate = new DateTime(2007, 6, 21);
            string template = "$AdditionalInfo.AdditionalInfo2.DaysHoliday$";


			// Each missing level along the path gives empty output: first AdditionalInfo is null.
			Assert.AreEqual("", Format(template, Prinomex));


            Prinomex.AdditionalInfo = new AdditionalInfo(startDate, "Software Developer", 20);
			// The first level now exists but AdditionalInfo2 is still null.
			Assert.AreEqual("", Format(template, Prinomex));


			// Only once both levels exist does DaysHoliday, 15 here, appear.
			Prinomex.AdditionalInfo.AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15);
			Assert.AreEqual("15", Format(template, Prinomex));
        }
        
		[Test]
		public void CheckSimpleTemplateReusesPropertyString()
        {
            string template = "$FirstName$";
			string[ ] results;

			results = FormatList(template, new object[ ] { Prinomex, Madonna });

            Assert.AreEqual("Prinomex",   results[0]);
            Assert.AreEqual("Madonna", results[1]);

			// AreSame compares references. String literals are interned, so the "Prinomex" literal
			// here is the same instance Setup passed to the constructor, and the test requires the
			// formatter to return the property's own string when the template is a single member.
			Assert.AreSame("Prinomex",   results[0]);
			Assert.AreSame("Madonna", results[1]);
        }
        
		[Test]
		public void CheckCustomPropertyListIndex()
        {
            // #ListIndex is the item's zero-based position in the list.
            string template = "$FirstName$$' (#'#ListIndex#')'$";
			string[ ] results;


			results = FormatList(template, new object[ ] { Prinomex, Madonna });


			Assert.AreEqual("Prinomex (#0)",   results[0]);
            Assert.AreEqual("Madonna (#1)", results[1]);
        }

		[Test]
		public void CheckCustomPropertyListPosition()
        {
            // #ListPosition is one-based: the first item shows #1.
            string template = "$FirstName$$' (#'#ListPosition#')'$";
			string[ ] results;


			results = FormatList(template, new object[ ] { Prinomex, Madonna });

            Assert.AreEqual("Prinomex (#1)",   results[0]);
            Assert.AreEqual("Madonna (#2)", results[1]);
        }
        
		[Test]
		public void CheckCustomPropertyListPositionAsJustHash()
        {
            // A bare '#' gives the same one-based position as #ListPosition.
            string template = "$FirstName$$' (#'#')'$";
			string[ ] results;


			results = FormatList(template, new object[ ] { Prinomex, Madonna });

            Assert.AreEqual("Prinomex (#1)",   results[0]);
            Assert.AreEqual("Madonna (#2)", results[1]);
        }
        
		[Test]
		public void CheckCustomPropertyListPositionNotInList()
        {
            // Outside a list, '#' has no value, so the whole element disappears, prefix and suffix
            // included.
            string template = "$FirstName$$' (#'#')'$";

            Assert.AreEqual("Prinomex", Format(template, Prinomex));
        }

        /// <summary>
        /// Writes each value into a dictionary keyed by itself, so duplicates overwrite one entry.
        /// The count then matches the input length only if every value is distinct: ["a", "b", "a"]
        /// leaves two keys against three values and returns false. A null value makes the indexer
        /// throw ArgumentNullException.
        /// </summary>
        private static bool ListIsUnique(List<string> values)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            foreach (string value in values)
                dictionary[value] = value;

            return dictionary.Count == values.Count;
        }

        [Test]
        public void CheckUniqueWithOneTieBreaker_MakeAllUnique()
        {
            // U adds the tie-breaker only to entries whose text would otherwise collide. Madonna
            // and Gandhi stay plain, and both Prinomexs gain their birth year.
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$";

            // unique all
            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2 };
            // FormatList is needed because uniqueness is judged across the whole list. The checks
            // use Contains only, so the order of results is not fixed by this test.
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1969)"));
            Assert.IsTrue(results.Contains("Madonna"));
            Assert.IsTrue(results.Contains("Gandhi"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1975)"));
        }

        [Test]
        public void CoverUniqueWithNoDuplicates()
        {
            // Nothing collides, so no entry gets the birth-year tie-breaker.
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$";

            // unique all
            object[ ] people = new TestPerson[ ] { Prinomex, Madonna };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex"));
            Assert.IsTrue(results.Contains("Madonna"));
        }

        [Test]
        public void CoverMaximumLengthWithSingleElement()
        {
            string template = "$LastName$";

            // maximumLength 3 cuts the formatted text to "Tel".
            Assert.AreEqual("Tel", Format(template, Prinomex, maximumLength: 3));
        }

        [Test]
        public void CoverMaximumLengthWithMultiElementAndShortCircuit()
        {
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$";

            // The length limit cuts the result at three characters even though later elements and
            // a U tie-breaker follow.
            Assert.AreEqual("Tel", Format(template, Prinomex, maximumLength: 3));
        }

        [Test]
        public void CoverNoFirstStringValue()
        {
            string template = "";

            // An empty template produces empty output, not an error.
            Assert.AreEqual("", Format(template, Prinomex));
        }

        [Test]
        public void CoverConvertsDataRow()
        {
            string template = "$Col1$";
            DataTable dt = new DataTable( );
            dt.Columns.Add("Col1", typeof(string));
            dt.Rows.Add(new object[ ] {"Hello"});

            // A DataRow target resolves the member name as a column name, so "$Col1$" reads the
            // cell.
            Assert.AreEqual("Hello", Format(template, dt.Rows[0]));
        }

        [Test]
        public void CoverConvertsDataRowView()
        {
            string template = "$Col1$";
            DataTable dt = new DataTable( );
            dt.Columns.Add("Col1", typeof(string));
            dt.Rows.Add(new object[ ] {"Hello"});
            DataView dv = new DataView(dt);

            // A DataRowView from a DataView resolves column names the same way as the row itself.
            Assert.AreEqual("Hello", Format(template, dv[0]));
        }

        [Test]
        public void CoverBlankDependencyAndFullFormat()
        {
            // The second element formats the target itself with b and F. The expectations show its
            // F text appearing only when the last name was blank, as for the Madonna fixture, and
            // nothing extra appearing otherwise.
            string template = "$LastName$$.:bF='(No Last Name)'$";

            Assert.AreEqual("Teltavik", Format(template, Prinomex));
            Assert.AreEqual("(No Last Name)", Format(template, Madonna));
            Assert.AreEqual("Gandhi", Format(template, Gandhi));
        }

        [Test]
		public void CheckUniqueWithOneTieBreaker_MakePartlyUnique()
        {
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$";

            // partial unique 
            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2, Prinomex2 };
            // Prinomex2 appears twice with the same year. The single tie-breaker cannot separate
            // those two, so they stay identical and the list is not unique.
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(!ListIsUnique(results));                  // should not be unique

            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1969)"));
            Assert.IsTrue(results.Contains("Madonna"));
            Assert.IsTrue(results.Contains("Gandhi"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1975)"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1975)"));
        }
        
		[Test]
		public void CheckUniqueWithIndexTieBreaker()
        {
            // A '#' tie-breaker numbers entries within each colliding group starting at 1. Entries
            // that do not collide get no number.
            string template = "$LastName$$[, ]FirstName$$' ('#')':U$";

            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2 };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1)"));
            Assert.IsTrue(results.Contains("Madonna"));
            Assert.IsTrue(results.Contains("Gandhi"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (2)"));
        }

        [Test]
		public void CheckUniqueWithTwoTieBreakers()
        {
            // The tie-breakers are tried in order. The year resolves the Prinomex and Gandhi
            // clashes. Madonna appears twice with the same year, so the # breaker follows and
            // numbers within that group, giving #1 and #2. Prinomex2 appears twice, so 1975 alone
            // is not enough and it gets #1 and #2 as well.
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$$' #'#:U$";

            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2, Madonna, Gandhi2, Prinomex2 };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            // ListIsUnique confirms that, after both breakers, no two of the seven entries share
            // text.
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1969)"));
            Assert.IsTrue(results.Contains("Madonna (1958) #1"));
            Assert.IsTrue(results.Contains("Gandhi (1910)"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1975) #1"));
            Assert.IsTrue(results.Contains("Madonna (1958) #2"));
            Assert.IsTrue(results.Contains("Gandhi (1922)"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1975) #2"));
        }

        [Test]
		public void CheckUniqueWithTwoTieBreakersFirstAlwaysSucceeds()
        {
            // With # first, every collision is resolved at once, so the year breaker is never
            // applied. Numbering counts within each group of equal text: Prinomex and Prinomex2
            // share "Teltavik, Prinomex" and take #1 to #3.
            string template = "$LastName$$[, ]FirstName$$' #'#:U$$' ('DateOfBirth')':Uf='yyyy'$";

            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2, Madonna, Gandhi2, Prinomex2 };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex #1"));
            Assert.IsTrue(results.Contains("Madonna #1"));
            Assert.IsTrue(results.Contains("Gandhi #1"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex #2"));
            Assert.IsTrue(results.Contains("Madonna #2"));
            Assert.IsTrue(results.Contains("Gandhi #2"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex #3"));
        }

        [Test]
        public void CheckUniqueWithTwoTieBreakers_ListWeak_MakeAllUnique()
        {
            // u+ marks the year breaker as weak. Here every clash is resolved by the year, so the
            // result matches a plain U and '#' is never used.
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':u+f='yyyy'$$' #'#:U$";

            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2, Gandhi2 };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1969)"));
            Assert.IsTrue(results.Contains("Madonna"));
            Assert.IsTrue(results.Contains("Gandhi (1910)"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1975)"));
            Assert.IsTrue(results.Contains("Gandhi (1922)"));
        }

        [Test]
        public void CheckUniqueWithTwoTieBreakers_ListWeak_MakePartlyUnique()
        {
            // Both Prinomex2 entries share 1975, so the year breaker cannot resolve that group.
            // Under u+ the year is then dropped for every group and # numbers all of them. That is
            // why Gandhi shows #1 and #2 even though the Gandhi birth years differ.
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':u+f='yyyy'$$' #'#:U$";

            // partial unique 
            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2, Gandhi2, Prinomex2 };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex #1"));
            Assert.IsTrue(results.Contains("Madonna"));
            Assert.IsTrue(results.Contains("Gandhi #1"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex #2"));
            Assert.IsTrue(results.Contains("Gandhi #2"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex #3"));
        }

        [Test]
        public void CheckUniqueWithTwoTieBreakers_GroupWeak_MakeAllUnique()
        {
            // With every group resolved by the year, u- produces the same output as u+.
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':u-f='yyyy'$$' #'#:U$";

            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2, Gandhi2 };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1969)"));
            Assert.IsTrue(results.Contains("Madonna"));
            Assert.IsTrue(results.Contains("Gandhi (1910)"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex (1975)"));
            Assert.IsTrue(results.Contains("Gandhi (1922)"));
        }

        [Test]
        public void CheckUniqueWithTwoTieBreakers_GroupWeak_MakePartlyUnique()
        {
            // u- makes the weakness apply per group. Only the unresolved Prinomex group falls back
            // to # numbering, while the Gandhi group keeps its distinct birth years.
            string template = "$LastName$$[, ]FirstName$$' ('DateOfBirth')':u-f='yyyy'$$' #'#:U$";

            // partial unique 
            object[ ] people = new TestPerson[ ] { Prinomex, Madonna, Gandhi, Prinomex2, Gandhi2, Prinomex2 };
            List<string> results = new List<string>(FormatList(template, people));

            Assert.AreEqual(people.Length, results.Count);
            Assert.IsTrue(ListIsUnique(results));

            Assert.IsTrue(results.Contains("Teltavik, Prinomex #1"));
            Assert.IsTrue(results.Contains("Madonna"));
            Assert.IsTrue(results.Contains("Gandhi (1910)"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex #2"));
            Assert.IsTrue(results.Contains("Gandhi (1922)"));
            Assert.IsTrue(results.Contains("Teltavik, Prinomex #3"));
        }

		[Test]
		public void CheckGlobalDependencyOptionInList()
        {
            // ":D" ties the element to the global dependency flag. Married and Unmarried are a
            // pipe-separated pair of formats for true and false.
            string template = "$LastName$$[, ]FirstName$$' ('IsMarried')';Married|Unmarried:D$";

            object[ ] people = new object[ ] { Prinomex, Madonna, Gandhi };
            bool globalDependency = true;
            List<string> results;

			// With the flag true, the element is shown with its brackets.
			results = new List<string>(FormatList(template, people, globalDependency));

			Assert.AreEqual(people.Length, results.Count);

            Assert.AreEqual("Teltavik, Prinomex (Married)",   results[0]);
            Assert.AreEqual("Madonna (Married)",         results[1]);
            Assert.AreEqual("Gandhi (Unmarried)",        results[2]);


			globalDependency = false;

            // With the flag false, the whole element is dropped, prefix and suffix included.
            results = new List<string>(FormatList(template, people, globalDependency));

			Assert.AreEqual(people.Length, results.Count);

            Assert.AreEqual("Teltavik, Prinomex", results[0]);
            Assert.AreEqual("Madonna",       results[1]);
            Assert.AreEqual("Gandhi",        results[2]);
        }

		[Test]
		public void CheckPropertyTrimmingOption()
        {
            // The same names with and without surrounding spaces, to tell trimmed output from
            // untrimmed output.
            TestPerson prinomex     = new TestPerson("Prinomex",   "Teltavik",  "Christian", true, new DateTime(1975, 6, 11));
            TestPerson paddedPrinomex = new TestPerson("Prinomex ", " Teltavik ", "Christian", true, new DateTime(1975, 6, 11));

            // t+ trims both members, so the padded person formats exactly like the unpadded one.
            string template = "$LastName:t+$$[, ]FirstName:t+$";

            Assert.AreEqual("Teltavik, Prinomex", Format(template, prinomex));
            Assert.AreEqual("Teltavik, Prinomex", Format(template, paddedPrinomex));

            // t- keeps the spaces, giving " Teltavik , Prinomex ".
            template = "$LastName:t-$$[, ]FirstName:t-$";

            Assert.AreEqual("Teltavik, Prinomex",    Format(template, prinomex));
            Assert.AreEqual(" Teltavik , Prinomex ", Format(template, paddedPrinomex));
                                                         
            // With no t option, the padded person still comes out trimmed, just as under t+.
            template = "$LastName$$[, ]FirstName$";

            Assert.AreEqual("Teltavik, Prinomex", Format(template, prinomex));
            Assert.AreEqual("Teltavik, Prinomex", Format(template, paddedPrinomex));
        }

		[Test]
		public void CheckSupportsToString()
        {
            // A '.' target of this type prints its first constructor argument, "L", which is the
            // text the PortOperations lists show for each item.
            Assert.AreEqual("L", Format("$.$", new PortOperation("L", "Load", null)));
        }

		[Test]
		public void CheckSupportsIDisplayText()
        {
            // Formatting a whole TestPerson gives its first and last name.
            Assert.AreEqual("Prinomex Teltavik", Format("$.$", Prinomex));
        }

        
		[Test]
		public void CheckAdditionalTargetsSimple()
        {
            // The main target is null, and #1 and #2 select the extra targets in the order they
            // were passed.
            Assert.AreEqual("First",  Format("$#1$",  null, "First", "Second"));
            Assert.AreEqual("Second", Format("$#2$",  null, "First", "Second"));
        }

        
		[Test]
		public void CheckAdditionalTargetsNumberIsZeroGivesMainTarget() 
        {
            // #0 is the main target itself, so it prints as '.' would.
            Assert.AreEqual("Prinomex Teltavik",  Format("$#0$",  Prinomex, "First", "Second"));
        }


		[Test]
		public void CheckAdditionalTargetsWithPropertyPath()
        {
			AdditionalInfo holidayInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20);
			AdditionalInfo descriptionInfo = new AdditionalInfo(null, "Software Developer", 15);

            Prinomex.AdditionalInfo = holidayInfo;
            Prinomex.AdditionalInfo.AdditionalInfo2 = descriptionInfo;

			// A member path can continue after an extra-target reference, through as many levels
			// as the object has.
			Assert.AreEqual("20",			   
							Format("$#1.AdditionalInfo.DaysHoliday$", null, Prinomex));
			Assert.AreEqual("Software Developer",	   
							Format("$#1.AdditionalInfo.AdditionalInfo2.JobTitle$", null, Prinomex));
        }

		[Test]
		public void CheckNamedTargetsSimple() 
        {
            Dictionary<string, object> namedTargets = new Dictionary<string, object>
                                                      { { "Prinomex", Prinomex } };

            // "#Prinomex" looks up the dictionary key and prints that person's display text.
            Assert.AreEqual("Prinomex Teltavik",  Format("$#Prinomex$", null, namedTargets));
        }


		[Test]
		public void CheckNamedTargetsWithPropertyPath()
        {
            Dictionary<string, object> namedTargets = new Dictionary<string, object>
                                                      { { "Prinomex", Prinomex } };

			AdditionalInfo holidayInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20);
			AdditionalInfo descriptionInfo = new AdditionalInfo(null, "Software Developer", 15);

            Prinomex.AdditionalInfo = holidayInfo;
            Prinomex.AdditionalInfo.AdditionalInfo2 = descriptionInfo;

			// Named targets accept dotted member paths just like numbered ones.
			Assert.AreEqual("20",			   
							Format("$#Prinomex.AdditionalInfo.DaysHoliday$", null, namedTargets));
			Assert.AreEqual("Software Developer",	   
							Format("$#Prinomex.AdditionalInfo.AdditionalInfo2.JobTitle$", null, namedTargets));
        }

		[Test]
		public void CheckNoTargets() 
        {
			// With a null target, '.' and every member path, nested or not, give empty text.
			Assert.AreEqual("", Format("$.$",  null as object));
			Assert.AreEqual("", Format("$MyProperty$",  null as object));
			Assert.AreEqual("", Format("$MyProperty.MyProperty2$",  null as object));
        }

		[Test]
		public void CheckListSpecificCustomValueIdentifiersWithNonListInvoke() 
        {
            // List-only identifiers have no value outside FormatList, so the element and its
            // prefix and suffix vanish.
            string template = "$' (#'#ListIndex#')'$";

			string results = Format(template, Prinomex);

			Assert.AreEqual("", results);
        }


		/// <summary>
		/// MyValue is typed object, so nested member lookups must use the value's runtime type.
		/// </summary>
		public class MyClass
		{
			public int Value;
			public object MyValue { get; set; }
		}

		/// <summary>
		/// A value type the formatter has no special handling for. It is used for the ToString and
		/// unknown-type conditional tests.
		/// </summary>
		public struct MyStruct
		{
			public int Value;
			public string StringValue;
		}

		[Test]
		public void CheckNestedPropertyWithNoDirectAccess()
        {
			MyClass templateObject = 
					new MyClass
					{
						MyValue = new MyClass { MyValue = 1 }
					};

			// MyClass does not override ToString, so the inherited object.ToString gives its full
			// type name.
			Assert.AreEqual(typeof(MyClass).FullName,
							Format("$MyValue$", templateObject));

			// The inner MyValue holds a boxed 1, which prints as "1".
			Assert.AreEqual("1",
							Format("$MyValue.MyValue$", templateObject));

			// An int has no MyValue member, so the third step resolves to nothing and prints
			// empty.
			Assert.AreEqual("",
							Format("$MyValue.MyValue.MyValue$", templateObject));
        }

        
		[Test]
		public void CheckCanCallToStringOnClass()
        {
			MyClass myClass = new MyClass();

			// "$ToString$" calls the parameterless method, and its result must equal a direct
			// call.
			Assert.AreEqual(myClass.ToString(),
							Format("$ToString$", myClass));
        }

        
		[Test]
		public void CheckCanCallToStringOnStruct() 
        {
			MyStruct myStruct = new MyStruct();

			// Works on a struct too. The default struct ToString also returns the type's full
			// name.
			Assert.AreEqual(myStruct.ToString(),
							Format("$ToString$", myStruct));
        }

        [Test, ExpectedException(typeof(TemplateParseException), ExpectedMessage = "Option List must come after the Member Path.")]
		public void CheckLexerOptionsBeforeMemberName()
        {
			// The ':' option list appears before any member path, and the parser rejects it with
			// the quoted message.
			Format("$:$", null);
		}

		[Test]
		public void CheckCanEscapeDollarInText()
        {
			// "$$" in plain text prints one "$". So "$$" + "$.$" + " " + "$$$$" gives "$123.45
			// $$".
			string template = "$$$.$ $$$$";

			Assert.AreEqual("$123.45 $$", Format(template, 123.45));
		}

        [Test]
		public void CheckCanEscapeDollarInQuotedString()
        {
			// Doubling '$' also works inside quotes: the prefix is "($", the suffix ") $$", and
			// the value sits between them.
			string template = "$'($$'.') $$$$'$";

			Assert.AreEqual("($123.45) $$", Format(template, 123.45));
		}

        [Test]
		public void CheckCanEscapeSingleQuoteInQuotedString()
        {
            // single quote has to be doubled to use in quoted names
			string template = "$'('''.''')'$";

			Assert.AreEqual("('123.45')", Format(template, 123.45));
		}

        [Test]
		public void CheckCanEscapeDollarInSeparator()
        {
			// Separators " ($" and ") $$ " surround '.', then "#1" follows. A null target leaves
			// only "X". With one value the leading separator follows "X", and the trailing one is
			// dropped because #1 is empty. With both values everything is printed.
			string template = "X$[ ($$].[) $$$$ ]$$#1$";

			Assert.AreEqual("X",                       Format(template, null));
			Assert.AreEqual("X ($123.45",              Format(template, 123.45));
			Assert.AreEqual("X ($123.45) $$ 6.78",     Format(template, 123.45, 6.78));
		}

        [Test]
		public void CheckCanEscapeClosingBracketrInSeparator()
        {
			// "[[]" is a leading separator holding "[", and "[]]]" a trailing one in which "]]"
			// stands for a single "]". The same three cases then give "X", "X[123.45" and
			// "X[123.45]6.78".
			string template = "X$[[].[]]]$$#1$";

			Assert.AreEqual("X",                       Format(template, null));
			Assert.AreEqual("X[123.45",                Format(template, 123.45));
			Assert.AreEqual("X[123.45]6.78",           Format(template, 123.45, 6.78));
		}

		[Test]
		public void CheckCanEscapeDollarInSimpleConditionalFormat()
        {
			// In a simple format, "$$" gives "$" and '@' is replaced by the value, giving "is
			// $123".
			string template = "$.;is $$@$";

			Assert.AreEqual("is $123", Format(template, 123));
			// A doubled colon gives one ':' inside a simple format, where a single ':' would start
			// the option list.
			Assert.AreEqual("is: 123", Format("$.;is:: @$", 123));
		}

		[Test]
		public void CheckSingleQuoteDoesNotNeedEscapingInSimpleConditionalFormat()
        {
			// Inside a simple format, single quotes are ordinary characters and are printed as
			// written.
			string template = "$.;is '@'$";

			Assert.AreEqual("is '123'", Format(template, 123));
		}


		[Test]
		public void T1() 
        {
            /*
				'Prinomex has 4 friends:
				'Michael, Dwight, Jim and Pam.
             */
        	string template = "$FirstName$ has $Friends.Count' friend': P z='no'$$':\r\n'Friends:l=', ' L=' and 'f='$FirstName$'$.";

			string results = Format(template, Prinomex);
			// Each RemoveAt drops the last friend, so the counts run 4, 3, 2, 1, 0. This relies on
			// Setup having built a fresh list for this test.
			Prinomex.Friends.RemoveAt(Prinomex.Friends.Count - 1);
			string results2 = Format(template, Prinomex);
			Prinomex.Friends.RemoveAt(Prinomex.Friends.Count - 1);
			string results3 = Format(template, Prinomex);
			Prinomex.Friends.RemoveAt(Prinomex.Friends.Count - 1);
			string results4 = Format(template, Prinomex);
			Prinomex.Friends.RemoveAt(Prinomex.Friends.Count - 1);
			string results5 = Format(template, Prinomex);

			// With two or more friends, L=' and ' replaces only the last separator, and P
			// pluralises "friend".
			Assert.AreEqual("Prinomex has 4 friends:\r\nMichael, Dwight, Jim and Pam.", results);
			Assert.AreEqual("Prinomex has 3 friends:\r\nMichael, Dwight and Jim.", results2);
			Assert.AreEqual("Prinomex has 2 friends:\r\nMichael and Dwight.", results3);
			Assert.AreEqual("Prinomex has 1 friend:\r\nMichael.", results4);
			// At zero, z replaces the count with "no" and P still pluralises. The empty friends
			// list drops its element together with the ":\r\n" prefix, so the sentence ends
			// straight after "friends".
			Assert.AreEqual("Prinomex has no friends.", results5);
		}

		[Test]
		public void T2() 
        {
			/*
      			'All dates: 12/31/1999 and 10/10/2010 and 1/1/3000
			 */
		    string template = @"All dates: $.: l=' and ' f='d'$";
		    // The en-us short date pattern prints month/day/year without leading zeros, for
		    // example "1/1/3000". That is why the culture is passed explicitly.
		    CultureInfo cultureInfo = new CultureInfo("en-us");
		    DateTime[ ] targets = { new DateTime(1999, 12, 31), new DateTime(2010, 10, 10), new DateTime(3000, 1, 1) };

		    Assert.AreEqual("All dates: 12/31/1999 and 10/10/2010 and 1/1/3000", Format(template, targets, cultureInfo));
		}
        
		[Test]
		public void T3()
        {
			/*
      			' Name: Prinomex Teltavik  Age: 42  # of friends: 4.00
			 */
		    string template = @"Name: $FirstName$$[ ]LastName$  Age: $Age$  # of friends: $Friends.Count:f='N2'$";
		    // Builds a person born 42 years before today so that Age is 42. The initializer reads
		    // Prinomex.Friends before the field is overwritten, so the new person gets Setup's
		    // four-friend list.
		    Prinomex = new TestPerson("Prinomex", "Teltavik", "Christian", true, DateTime.Today.AddYears(-42)) { Friends = Prinomex.Friends };

			// N2 formats the friend count 4 as "4.00".
			Assert.AreEqual("Name: Prinomex Teltavik  Age: 42  # of friends: 4.00", Format(template, Prinomex));
		}

		[Test]
		public void T4()
        {
			/*
      			'(1 x 1) and (4 x 3) and (16 x 9)
			 */
		    string template = @"$.: l=' and ' f='($Width$ x $Height$)'$";
		    // Each Size becomes the target of the item template, which reads its Width and Height.
		    Size[ ] targets = { new Size(1, 1), new Size(4, 3), new Size(16, 9) };

		    Assert.AreEqual("(1 x 1) and (4 x 3) and (16 x 9)", Format(template, targets));
		}
        
		[Test]
		public void T5()
        {
			/*
      			'There are 0 items remaining...
      			'There is  1 item  remaining...
      			'There are 2 items remaining...
			 */
            string template = @"There $.;is|are$ $.' item':P$ remaining...";
            // Two formats pick "is" only for 1 and "are" for every other value, zero included. P
            // adds the "s" for the same values.
            Assert.AreEqual("There are 0 items remaining...", Format(template, 0));
            Assert.AreEqual("There is 1 item remaining...", Format(template, 1));
            Assert.AreEqual("There are 2 items remaining...", Format(template, 2));
        }
        
		[Test]
		public void T5_2()
        {
			/*
      			'There are 0 items remaining...
      			'There is  1 item  remaining...
      			'There are 2 items remaining...
			 */
            string template = @"There $.;is|are$ $.$ $.;item|items$ remaining...";
            // Same sentences as T5, built from two-format conditionals instead of the P option.
            Assert.AreEqual("There are 0 items remaining...", Format(template, 0));
            Assert.AreEqual("There is 1 item remaining...", Format(template, 1));
            Assert.AreEqual("There are 2 items remaining...", Format(template, 2));
        }
        
		[Test]
		public void T6()
        {

			/*
				'Person0: Prinomex, Person1: Madonna
			 */
		    string template = @"Person0: $#0.FirstName$, Person1: $#1.FirstName$";

		    // Madonna travels as the first extra target, so "#1" reaches it while "#0" is the main
		    // target.
		    Assert.AreEqual("Person0: Prinomex, Person1: Madonna", Format(template, Prinomex, Madonna));
		}
        
		[Test]
		public void T7()
        {
			/*
				'My birthday was on January 1
				'My birthday will be on January 1
				'My birthday may be Today!
			 */
		    string template = @"My birthday $#0;was on @|is Today!|will be on @:f='MMMM d'$";

		    // January 1 of last year and of next year always fall before and after today. The
		    // first and third formats are chosen, with '@' replaced by the date formatted as "MMMM
		    // d".
		    Assert.AreEqual("My birthday was on January 1", Format(template, new DateTime(DateTime.Now.Year - 1, 1, 1)));
		    Assert.AreEqual("My birthday will be on January 1", Format(template, new DateTime(DateTime.Now.Year + 1, 1, 1)));
		    // Today itself selects the middle format, which has no '@', so no date is printed.
		    Assert.AreEqual("My birthday is Today!", Format(template, DateTime.Today));
		}
        
		[Test]
		public void T7_2()
        {
			/*
				'My birthday was on January 1
				'My birthday will be on January 1
			 */
		    string template = @"My birthday $#0;was on|will be on$ $#0:f='MMMM d'$";

		    // With only two formats, a past date takes the first and a future date the second. The
		    // date is printed by a separate element.
		    Assert.AreEqual("My birthday was on January 1", Format(template, new DateTime(DateTime.Now.Year - 1, 1, 1)));
		    Assert.AreEqual("My birthday will be on January 1", Format(template, new DateTime(DateTime.Now.Year + 1, 1, 1)));
		}
        
		[Test]
		public void T8()
        {
			/*
				'My birthday was 40 days ago.
				'My birthday will be in 32 days.
			 */
		    string template = @"My birthday $.;was @ days ago;will be in @ days:F='$Duration.Days$'$.";

		    // F supplies the text put in place of '@'. Duration is the absolute value of the span,
		    // so -40 days prints 40 and the sign only chooses between the two formats.
		    Assert.AreEqual("My birthday was 40 days ago.", Format(template, TimeSpan.FromDays(-40)));
		    Assert.AreEqual("My birthday will be in 32 days.", Format(template, TimeSpan.FromDays(32)));
		}
        
		[Test]
		public void T8_2()
        {
			/*
				'My birthday was 40 days ago.
				'My birthday will be in 32 days.
				'My birthday.
			 */
		    string template = @"My birthday$[ ].[ ];was @ ago;will be in @:F='$Duration.Days' days'$'$.";

		    // The '.' element has " " as both leading and trailing separator. A null target
		    // empties the element, so both separators disappear and only "My birthday." remains.
		    Assert.AreEqual("My birthday was 40 days ago.", Format(template, TimeSpan.FromDays(-40)));
		    Assert.AreEqual("My birthday will be in 32 days.", Format(template, TimeSpan.FromDays(32)));
		    Assert.AreEqual("My birthday.", Format(template, null));
		}
        
		[Test]
		public void T8_3()
        {
			/*
				Kickoff is in 2 days.
				Kickoff is in 2 days and 1 hour.
				Kickoff is in 2 days and 2 hours.
				Kickoff is in 1 day.
				Kickoff is in 1 day and 1 hour.
				Kickoff is in 1 day and 2 hours.
				Kickoff is now.
				Kickoff is in 1 hour.
				Kickoff is in 2 hours.

				Kickoff was 2 days ago.
				Kickoff was 2 days and 1 hour ago.
				Kickoff was 2 days and 2 hours ago.
				Kickoff was 1 day ago.
				Kickoff was 1 day and 1 hour ago.
				Kickoff was 1 day and 2 hours ago.
				Kickoff is now.
				Kickoff was 1 hour ago.
				Kickoff was 2 hours ago.
			 */
		    string template = @"Kickoff $.;was @ ago;is now;is in @:F='$Duration.Days' day':z=''P$$[ and ]Duration.Hours' hour':z=''P$'$.";
		    TimeSpan timeSpan_2d_0h_0m = new TimeSpan(2, 0, 0, 0);
		    TimeSpan timeSpan_2d_1h_0m = new TimeSpan(2, 1, 0, 0);
		    TimeSpan timeSpan_2d_2h_0m = new TimeSpan(2, 2, 0, 0);
		    TimeSpan timeSpan_1d_0h_0m = new TimeSpan(1, 0, 0, 0);
		    TimeSpan timeSpan_1d_1h_0m = new TimeSpan(1, 1, 0, 0);
		    TimeSpan timeSpan_1d_2h_0m = new TimeSpan(1, 2, 0, 0);
		    TimeSpan timeSpan_0d_0h_0m = new TimeSpan(0, 0, 0, 0);
		    TimeSpan timeSpan_0d_1h_0m = new TimeSpan(0, 1, 0, 0);
		    TimeSpan timeSpan_0d_2h_0m = new TimeSpan(0, 2, 0, 0);

		    // Positive spans choose the third format. For 2 days and 0 hours the hours part is
		    // zero, z='' blanks it, and the " and " separator is dropped with it.
		    Assert.AreEqual("Kickoff is in 2 days.", Format(template, timeSpan_2d_0h_0m));
		    Assert.AreEqual("Kickoff is in 2 days and 1 hour.", Format(template, timeSpan_2d_1h_0m));
		    Assert.AreEqual("Kickoff is in 2 days and 2 hours.", Format(template, timeSpan_2d_2h_0m));
		    Assert.AreEqual("Kickoff is in 1 day.", Format(template, timeSpan_1d_0h_0m));
		    Assert.AreEqual("Kickoff is in 1 day and 1 hour.", Format(template, timeSpan_1d_1h_0m));
		    Assert.AreEqual("Kickoff is in 1 day and 2 hours.", Format(template, timeSpan_1d_2h_0m));
		    // A zero span selects the middle format, "is now".
		    Assert.AreEqual("Kickoff is now.", Format(template, timeSpan_0d_0h_0m));
		    // For 0 days and 1 hour the blank days part means nothing precedes the hours, so the
		    // leading " and " is not printed.
		    Assert.AreEqual("Kickoff is in 1 hour.", Format(template, timeSpan_0d_1h_0m));
		    Assert.AreEqual("Kickoff is in 2 hours.", Format(template, timeSpan_0d_2h_0m));

		    // Negated spans select the first format. Duration makes the day and hour counts
		    // positive again, so the wording matches the positive cases.
		    Assert.AreEqual("Kickoff was 2 days ago.", Format(template, -timeSpan_2d_0h_0m));
		    Assert.AreEqual("Kickoff was 2 days and 1 hour ago.", Format(template, -timeSpan_2d_1h_0m));
		    Assert.AreEqual("Kickoff was 2 days and 2 hours ago.", Format(template, -timeSpan_2d_2h_0m));
		    Assert.AreEqual("Kickoff was 1 day ago.", Format(template, -timeSpan_1d_0h_0m));
		    Assert.AreEqual("Kickoff was 1 day and 1 hour ago.", Format(template, -timeSpan_1d_1h_0m));
		    Assert.AreEqual("Kickoff was 1 day and 2 hours ago.", Format(template, -timeSpan_1d_2h_0m));
		    Assert.AreEqual("Kickoff is now.", Format(template, -timeSpan_0d_0h_0m));
		    Assert.AreEqual("Kickoff was 1 hour ago.", Format(template, -timeSpan_0d_1h_0m));
		    Assert.AreEqual("Kickoff was 2 hours ago.", Format(template, -timeSpan_0d_2h_0m));
		}



        //
        // Conditional Formatting checks
        //
		[Test]
		public void TestNumberRangeFormatting_InvalidNumber()
        {
            // The test expects "small" for Double.MaxValue under this template.
            string template = "$.;>10?big|small$";
            Assert.AreEqual("small", Format(template, Double.MaxValue));
        }
        
		[Test]
		public void TestNumberRangeFormatting_No_Templates()
        {
            string template = "$.$";
            // With no conditional formats, numbers print as plain values, negatives included.
            Assert.AreEqual("-1", Format(template, -1));
            Assert.AreEqual("0", Format(template, 0));
            Assert.AreEqual("1", Format(template, 1));
            Assert.AreEqual("2", Format(template, 2));
        }
        
		[Test]
		public void MemberNameTwoConsectivePeriodsConvertedToOne()
        {
            // The two periods are read as one, so the path is PortOperations.Count, and the three
            // operations give "3".
            string template = "$PortOperations..Count$";
            Assert.AreEqual("3", Format(template, Prinomex));
        }
        
		[Test]
		public void TestNumberRangeFormatting_One_Templates()
        {
            string template = "$.;some items$";
            // A single format is used for every value.
            Assert.AreEqual("some items", Format(template, -1));
            Assert.AreEqual("some items", Format(template, 0));
            Assert.AreEqual("some items", Format(template, 1));
            Assert.AreEqual("some items", Format(template, 2));
        }
        
		[Test]
		public void TestNumberRangeFormatting_Two_Templates()
        {
            string template = "$.$ $.;item|items$";
            // Two formats split on one: 1 takes the first, and every other value, negative or
            // zero, takes the second.
            Assert.AreEqual("-1 items", Format(template, -1));
            Assert.AreEqual("0 items", Format(template, 0));
            Assert.AreEqual("1 item", Format(template, 1));
            Assert.AreEqual("2 items", Format(template, 2));
        }
        
		[Test]
		public void TestNumberRangeFormatting_Three_Templates()
        {
            string template = "$.;no items|one item|many items$";
            // Three formats map zero, one and everything else. A negative value falls into the
            // last, "many", case.
            Assert.AreEqual("many items", Format(template, -1));
            Assert.AreEqual("no items", Format(template, 0));
            Assert.AreEqual("one item", Format(template, 1));
            Assert.AreEqual("many items", Format(template, 2));
        }
        
		[Test]
		public void TestNumberRangeFormatting_Four_Templates()
        {
            // Four formats give negatives their own case before zero, one and many.
            string template = "$.;negative items|no items|one item|many items$";
            Assert.AreEqual("negative items", Format(template, -1));
            Assert.AreEqual("no items", Format(template, 0));
            Assert.AreEqual("one item", Format(template, 1));
            Assert.AreEqual("many items", Format(template, 2));
        }
        
		[Test]
		public void TestNumberRangeFormatting_Five_Templates()
        {
            // A fifth format is never picked for these values. The result matches the four-format
            // case.
            string template = "$.;negative items|no items|one item|many items|XXX$";
            Assert.AreEqual("negative items", Format(template, -1));
            Assert.AreEqual("no items", Format(template, 0));
            Assert.AreEqual("one item", Format(template, 1));
            Assert.AreEqual("many items", Format(template, 2));
        }
        
		[Test]
		public void TestDateTimeRangeFormatting_No_Templates()
        {
            string template = "$.;$";
            // An empty conditional list leaves a date printed as its own ToString, which uses the
            // thread's current culture on both sides of the assertion.
            Assert.AreEqual(DateTime.MinValue.ToString(), Format(template, DateTime.MinValue));
            Assert.AreEqual(DateTime.Today.ToString(), Format(template, DateTime.Today));
            Assert.AreEqual(DateTime.MaxValue.ToString(), Format(template, DateTime.MaxValue));
        }
        
		[Test]
		public void TestDateTimeRangeFormatting_One_Templates()
        {
            string template = "$.;any$";
            // A single format is used for every date, however far in the past or future.
            Assert.AreEqual("any", Format(template, DateTime.MinValue));
            Assert.AreEqual("any", Format(template, DateTime.Today));
            Assert.AreEqual("any", Format(template, DateTime.MaxValue));
        }
        
		[Test]
		public void TestDateTimeRangeFormatting_Two_Templates()
        {
            string template = "$.;past;future$";
            // With two formats, today counts as past. Only a later date takes the second format.
            Assert.AreEqual("past", Format(template, DateTime.MinValue));
            Assert.AreEqual("past", Format(template, DateTime.Today));
            Assert.AreEqual("future", Format(template, DateTime.MaxValue));
        }     

		[Test]
		public void TestDateTimeRangeFormatting_Three_Templates()
        {
            string template = "$.;past;today;future$";
            Assert.AreEqual("past", Format(template, DateTime.MinValue));
            // A third format gives today a case of its own between past and future.
            Assert.AreEqual("today", Format(template, DateTime.Today));
            Assert.AreEqual("future", Format(template, DateTime.MaxValue));
        }
        
		[Test]
		public void TestDateTimeRangeFormatting_Four_Templates()
        {
            string template = "$.;past;today;future;XXX$";
            // A fourth format is never used for dates. The result matches the three-format case.
            Assert.AreEqual("past", Format(template, DateTime.MinValue));
            Assert.AreEqual("today", Format(template, DateTime.Today));
            Assert.AreEqual("future", Format(template, DateTime.MaxValue));
        }
        
		[Test]
		public void TestTimeSpanRangeFormatting_No_Templates()
        {
            string template = "$.;$";
            // An empty list prints each span through its own ToString.
            Assert.AreEqual(TimeSpan.MinValue.ToString(), Format(template, TimeSpan.MinValue));
            Assert.AreEqual(TimeSpan.Zero.ToString(), Format(template, TimeSpan.Zero));
            Assert.AreEqual(TimeSpan.MaxValue.ToString(), Format(template, TimeSpan.MaxValue));
        }
        
		[Test]
		public void TestTimeSpanRangeFormatting_One_Templates()
        {
            string template = "$.;any$";
            Assert.AreEqual("any", Format(template, TimeSpan.MinValue));
            Assert.AreEqual("any", Format(template, TimeSpan.Zero));
            Assert.AreEqual("any", Format(template, TimeSpan.MaxValue));
        }
        
		[Test]
		public void TestTimeSpanRangeFormatting_Two_Templates()
        {
            string template = "$.;past;future$";
            // For spans, zero plays the role of today: with two formats it falls with the
            // negatives.
            Assert.AreEqual("past", Format(template, TimeSpan.MinValue));
            Assert.AreEqual("past", Format(template, TimeSpan.Zero));
            Assert.AreEqual("future", Format(template, TimeSpan.MaxValue));
        }     

		[Test]
		public void TestTimeSpanRangeFormatting_Three_Templates()
        {
            string template = "$.;past;today;future$";
            Assert.AreEqual("past", Format(template, TimeSpan.MinValue));
            // With three formats, zero selects the middle one.
            Assert.AreEqual("today", Format(template, TimeSpan.Zero));
            Assert.AreEqual("future", Format(template, TimeSpan.MaxValue));
        }
        
		[Test]
		public void TestTimeSpanRangeFormatting_Four_Templates()
        {
            string template = "$.;past;today;future;XXX$";
            // The fourth format is never reached for spans either.
            Assert.AreEqual("past", Format(template, TimeSpan.MinValue));
            Assert.AreEqual("today", Format(template, TimeSpan.Zero));
            Assert.AreEqual("future", Format(template, TimeSpan.MaxValue));
        }
        
		[Test]
		public void TestBooleanRangeFormatting_No_Templates()
        {
            // An r option with an empty parameter leaves booleans printed as True and False.
            string template = "Enabled? $.:r=''$";
            Assert.AreEqual("Enabled? True", Format(template, true));
            Assert.AreEqual("Enabled? False", Format(template, false));
        }
        
		[Test]
		public void TestBooleanRangeFormatting_One_Templates()
        {
            string template = "Enabled? $.;Yes$";
            // A single format applies to true only. False prints nothing, and the literal
            // "Enabled? " keeps its trailing space.
            Assert.AreEqual("Enabled? Yes", Format(template, true));
            Assert.AreEqual("Enabled? ", Format(template, false));
        }
        
		[Test]
		public void TestBooleanRangeFormatting_Two_Templates()
        {
            string template = "Enabled? $.;Yes|No$";
            // Two pipe-separated formats map true and false.
            Assert.AreEqual("Enabled? Yes", Format(template, true));
            Assert.AreEqual("Enabled? No", Format(template, false));
        }     

		[Test]
		public void TestBooleanRangeFormatting_Three_Templates()
        {
            string template = "Enabled? $.;Yes|No|XXX$";
            // A third format is never chosen for a boolean.
            Assert.AreEqual("Enabled? Yes", Format(template, true));
            Assert.AreEqual("Enabled? No", Format(template, false));
        }

        [Test]
        public void TestComplexCondition_1()
        {
            // 42
            string template = "$Age;>=55?Senior Citizen;>=30?Adult;>=18?Young Adult;>12?Teenager;>2?Child;Baby$";
            // Both people are rebuilt with birth dates set relative to today, so their ages are
            // exactly 42 and 9 whenever the test runs.
            Prinomex = new TestPerson("Prinomex", "Teltavik", "Christian", true, DateTime.Today.AddYears(-42));
            Bailey = new TestPerson("Casey", "Teltavik", "Ashford", false, DateTime.Today.AddYears(-9));
            // Formats are tried in order and the first match wins. At 42, ">=55" fails and ">=30"
            // matches. At 9, every test fails until ">2" gives "Child".
            Assert.AreEqual("Adult", Format(template, Prinomex));

            // 9
            Assert.AreEqual("Child", Format(template, Bailey));
        }
        
		[Test]
		public void TestComplexCondition_2()
        {
            string template = "$Age;=5?Kindergarten;=6/=7/=8/=9/=10?Elementary;>10&<=12?Middle School;>12&<=18?High School;None$";
            // Only Bailey is rebuilt. The test uses Prinomex as Setup made it, born in 1969.
            Bailey = new TestPerson("Casey", "Teltavik", "Ashford", false, DateTime.Today.AddYears(-9));
            // Born in 1969, Prinomex is older than every range in the list, so the trailing simple
            // "None" is used.
            Assert.AreEqual("None", Format(template, Prinomex)); // 42
            // 9 fails "=5" but matches "=9" in the '/' list, which needs only one alternative to
            // match.
            Assert.AreEqual("Elementary", Format(template, Bailey)); // 9
        }

        [Test]
        public void CheckComplexConditionNumberIsReadTheSameInEveryCulture()
        {
            // Saves the thread culture and restores it in finally, so switching to de-DE cannot
            // leak into later tests, even when the assertion fails.
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // If "1.5" were read with the German decimal comma it would be 15, and 2 would
                // fall under "Small". Expecting "Big" requires the condition number to be read
                // with '.' as the decimal point, giving 1.5.
                Assert.AreEqual("Big", Format("$.;>1.5?Big;Small$", 2));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
        
		[Test]
		public void CoverComplexCondition_3()
        {
            // "!15" adds an exclusion to the high-school range. At 9, "=5" fails and "<11" matches
            // first, giving "Elementary".
            string template = "$Age;=5?Kindergarten;<11?Elementary;>10&<=12?Middle School;>12&<=18&!15?High School;None$";
            Bailey = new TestPerson("Casey", "Teltavik", "Ashford", false, DateTime.Today.AddYears(-9));

            Assert.AreEqual("None", Format(template, Prinomex)); // 42
            Assert.AreEqual("Elementary", Format(template, Bailey)); // 9
        }

        [Test]
        public void CoverComplexCondition_WithNoSimpleUsesPlaceholder()
        {
            // 42
            string template = "$Age;>100?TooOld;$";
            // The empty simple format after the complex one means "use the value", so an age under
            // 100 prints as the number.
            Assert.AreEqual(Prinomex.Age.ToString(), Format(template, Prinomex));
        }

        [Test, ExpectedException( typeof( TemplateParseException ), MatchType = MessageMatch.Regex, ExpectedMessage = "invalid decimal number" )]
        public void TestComplexCondition_InvalidDecimalNumberThrowsException()
        {
            // 42
            string template = "$Age;=555555555555555555555555555555555555555?;None$";
            Assert.AreEqual("None", Format(template, Prinomex));
        }

        
		[Test]
		public void CoverComplexConditionForUnknownObjectReturnsFirstOption()
        {
            // MyStruct is not a number, date, time span or bool, so no range rule applies and the
            // first format is chosen.
            string template = "$.;OptionA;OptionB$";
            Assert.AreEqual("OptionA", Format(template, new MyStruct()));
        }

        
		[Test]
		public void Testxzx()
        {
            // '@' in a simple format is replaced by the value, so age 42 gives "ABC 42 XYZ".
            string template = "$Age;ABC @ XYZ$";
            Prinomex = new TestPerson("Prinomex", "Teltavik", "Christian", true, DateTime.Today.AddYears(-42));
            Assert.AreEqual("ABC 42 XYZ", Format(template, Prinomex));
        }

		[Test]
        public void CoverPositionPropertyOnTemplateParseException() 
        {
            // '%' cannot start a member path. It sits at zero-based index 1, right after the
            // opening '$'.
            string template = "$%$";

			try
            {
				parseTemplate(template);
			}
            catch (TemplateParseException e)
            {
				// Position reports the zero-based character index where parsing failed.
				Assert.AreEqual(1, e.Position);
			}
		}
        #endregion
    }
}
