/*
 * Measures how fast ObjectFormatter runs on a fixed set of templates and test people, using timing
 * helpers inherited from TimingTestFixture. Setup builds the people before each test. Each test
 * then attaches a nested AdditionalInfo to Simon where needed, builds formatters, and passes a
 * lambda that calls Format or FormatList to TimeProcess or TimeThroughput. The Reuse tests build
 * each formatter once, outside the timed lambda, while ObjectFormatterRecreate builds a new one
 * for every call, so comparing them shows the cost of construction. Every test carries an Ignore
 * attribute with the SpeedTest reason, so NUnit skips them in a normal run.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using System.Drawing;

namespace Framework.UnitTest
{
    /// <summary>
    /// TimeProcess, TimeThroughput and ThroughputScale come from TimingTestFixture. The person
    /// fields are rebuilt by Setup before each test, so a test that mutates or reassigns them
    /// cannot affect the next one.
    /// </summary>
    public class ObjectFormatterSpeedTests : TimingTestFixture
    {
        /// <summary>
        /// Simon is the only person given a Friends list. The list holds four people with only
        /// first and last names set, and the SuperFriends template walks it.
        /// </summary>
        private TestPerson Simon;
        private TestPerson Bailey;
        private TestPerson Madonna;
        private TestPerson Gandhi;
        /// <summary>
        /// Simon2 has the same names as Simon but a different birth date. Lists containing both
        /// therefore hold name duplicates that are distinct objects, as well as the repeated
        /// references to Madonna and Simon2.
        /// </summary>
        private TestPerson Simon2;
        private TestPerson Gandhi2;

        /// <summary>
        /// NUnit runs this before every test. Nothing here assigns AdditionalInfo, so each test
        /// that formats an AdditionalInfo path sets it on Simon first.
        /// </summary>
        [SetUp]
        public void Setup()
        {
            Simon = new TestPerson("Oliver", "Brandt", "Henry", true, new DateTime(1969, 1, 1), null)
            {
                Friends = new List<TestPerson> 
                { 
                    new TestPerson() { FirstName="Michael", LastName = "Scott" },
                    new TestPerson() { FirstName="Dwight", LastName = "Schrute" },
                    new TestPerson() { FirstName="Jim", LastName = "Halpert" },
                    new TestPerson() { FirstName="Pam", LastName = "Beasley" },
                }
            };

            Bailey = new TestPerson("Chloe", "Brandt", "Maple", false, new DateTime(2003, 9, 10), null);
            // Madonna has no last name and Gandhi has no first name. These people exercise the
            // templates on null fields, for example the Surname template's alternative text for a
            // missing last name.
            Madonna = new TestPerson("Madonna", null, null, true, new DateTime(1958, 8, 16), null);
            Gandhi = new TestPerson(null, "Gandhi", null, false, new DateTime(1910, 5, 19), new DateTime(1948, 1, 30));

            Simon2 = new TestPerson("Oliver", "Brandt", "Henry", true, new DateTime(1975, 6, 11), null);
            Gandhi2 = new TestPerson(null, "Gandhi", null, false, new DateTime(1922, 1, 2), null);
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuse()
        {
            var sizes = new Size[] { new Size(1, 1), new Size(4, 3), new Size(16, 9) };
            // The TestPerson[] is stored through an object[] reference by array covariance.
            // Writing a non-TestPerson into it would throw ArrayTypeMismatchException at run time.
            object[] peopleWithDuplicates = new TestPerson[] { Simon, Madonna, Gandhi, Simon2, Madonna, Gandhi2, Simon2 };
            // The inner AdditionalInfo2 is needed because the DaysHoliday and JobTitle templates
            // both reach through AdditionalInfo.AdditionalInfo2.
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var AdditionalInfoContent = new ObjectFormatter("$AdditionalInfo.AdditionalInfo2.DaysHoliday$");
            var FListUfRes = new ObjectFormatter("$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$$' #'#:U$");
            var PortOperations = new ObjectFormatter("$LastName$ $'('PortOperations')':l=', 'f='I am $OperationVerb$'$");
            // The conditions are written from the highest age down to a final unconditional Baby,
            // so the order of the branches matters.
            var SimplePersonSummary = new ObjectFormatter("$Age;>=55?Senior Citizen;>=30?Adult;>=18?Young Adult;>12?Teenager;>2?Child;Baby$");
            var StandClatChild = new ObjectFormatter("$.: l=' and ' f='($Width$ x $Height$)'$");
            var SuperFriends = new ObjectFormatter("$FirstName$ has $Friends.Count' friend': P z='no'$$':\r\n'Friends:l=', ' L=' and 'f='$FirstName$'$.");
            var Surname = new ObjectFormatter("$LastName$$.:bF='(No Last Name)'$");

            // cc is handed to the formatter at construction. It is the only way Simon reaches
            // ChessPlayerOps, since that formatter is later called with null.
            var cc = new object[] { Simon };
            var ChessPlayerOps = new ObjectFormatter("$#1.AdditionalInfo.AdditionalInfo2.JobTitle$", null, false, null, cc);

            // Only the lambda is timed, so the construction of the formatters above is excluded
            // from the measurement.
            TimeProcess(() =>
            {
                // Each pass makes 20 calls: 5 single Format calls before the loop, one FormatList
                // over 7 people, 14 calls inside the person loop and the final call with null.
                for (int i = 0; i < 10000; i++)
                {
                    AdditionalInfoContent.Format(Simon);
                    // FormatList receives all 7 entries, including the repeated Madonna and Simon2
                    // references.
                    FListUfRes.FormatList(peopleWithDuplicates);
                    PortOperations.Format(Simon);
                    StandClatChild.Format(sizes);
                    SuperFriends.Format(Simon);
                    // Two formatters run per person, so this loop adds 7 × 2 = 14 Format calls per
                    // pass.
                    foreach (var person in peopleWithDuplicates)
                    {
                        SimplePersonSummary.Format(person);
                        Surname.Format(person);
                    }
                    // The argument is null. Any Simon data this formatter uses came in through cc
                    // when it was constructed.
                    ChessPlayerOps.Format(null);
                }
            });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughputList1()
        {
            // This uses the bare PortOperations template, without the LastName prefix or list
            // options of the fuller version used in other tests.
            var PortOperations = new ObjectFormatter("Ops are: $PortOperations$");

            TimeThroughput(1000, () => { PortOperations.Format(Simon); });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughputAll()
        {
            var sizes = new Size[] { new Size(1, 1), new Size(4, 3), new Size(16, 9) };
            object[] peopleWithDuplicates = new TestPerson[] { Simon, Madonna, Gandhi, Simon2, Madonna, Gandhi2, Simon2 };
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var AdditionalInfoContent = new ObjectFormatter("$AdditionalInfo.AdditionalInfo2.DaysHoliday$");
            var FListUfRes = new ObjectFormatter("$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$$' #'#:U$");
            var PortOperations = new ObjectFormatter("$LastName$ $'('PortOperations')':l=', 'f='I am $OperationVerb$'$");
            var SimplePersonSummary = new ObjectFormatter("$Age;>=55?Senior Citizen;>=30?Adult;>=18?Young Adult;>12?Teenager;>2?Child;Baby$");
            var StandClatChild = new ObjectFormatter("$.: l=' and ' f='($Width$ x $Height$)'$");
            var SuperFriends = new ObjectFormatter("$FirstName$ has $Friends.Count' friend': P z='no'$$':\r\n'Friends:l=', ' L=' and 'f='$FirstName$'$.");
            var Surname = new ObjectFormatter("$LastName$$.:bF='(No Last Name)'$");

            var cc = new object[] { Simon };
            var ChessPlayerOps = new ObjectFormatter("$#1.AdditionalInfo.AdditionalInfo2.JobTitle$", null, false, null, cc);

            // 26 is the number of items one lambda call formats: 1 + 7 (FormatList) + 1 + 1 + 1 +
            // 14 (two calls for each of 7 people) + 1 = 26. The 26 single calls here match the 20
            // calls per pass counted in ObjectFormatterReuse.
            ThroughputScale = 26;
            TimeThroughput(1000, () =>
            {
                AdditionalInfoContent.Format(Simon);
                FListUfRes.FormatList(peopleWithDuplicates);
                PortOperations.Format(Simon);
                StandClatChild.Format(sizes);
                SuperFriends.Format(Simon);
                foreach (var person in peopleWithDuplicates)
                {
                    SimplePersonSummary.Format(person);
                    Surname.Format(person);
                }
                ChessPlayerOps.Format(null);
            });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput1()
        {
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };
            var AdditionalInfoContent = new ObjectFormatter("$AdditionalInfo.AdditionalInfo2.DaysHoliday$");
            TimeThroughput(1000, () => { AdditionalInfoContent.Format(Simon); });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput2()
        {
            object[] peopleWithDuplicates = new TestPerson[] { Simon, Madonna, Gandhi, Simon2, Madonna, Gandhi2, Simon2 };
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var FListUfRes = new ObjectFormatter("$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$$' #'#:U$");
            // The scale is 7 because one FormatList call covers every entry of
            // peopleWithDuplicates.
            ThroughputScale = peopleWithDuplicates.Length;
            TimeThroughput(1000, () => { FListUfRes.FormatList(peopleWithDuplicates); });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput3()
        {
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };
            var PortOperations = new ObjectFormatter("$LastName$ $'('PortOperations')':l=', 'f='I am $OperationVerb$'$");
            TimeThroughput(1000, () => { PortOperations.Format(Simon); });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput4()
        {
            object[] peopleWithDuplicates = new TestPerson[] { Simon, Madonna, Gandhi, Simon2, Madonna, Gandhi2, Simon2 };
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var SimplePersonSummary = new ObjectFormatter("$Age;>=55?Senior Citizen;>=30?Adult;>=18?Young Adult;>12?Teenager;>2?Child;Baby$");
            // The scale is 7 because the loop makes one Format call per person.
            ThroughputScale = peopleWithDuplicates.Length;
            TimeThroughput(1000, () =>
            {
                foreach (var person in peopleWithDuplicates)
                {
                    SimplePersonSummary.Format(person);
                }
            });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput5()
        {
            var sizes = new Size[] { new Size(1, 1), new Size(4, 3), new Size(16, 9) };
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var StandClatChild = new ObjectFormatter("$.: l=' and ' f='($Width$ x $Height$)'$");
            TimeThroughput(1000, () => { StandClatChild.Format(sizes); });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput6()
        {
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var SuperFriends = new ObjectFormatter("$FirstName$ has $Friends.Count' friend': P z='no'$$':\r\n'Friends:l=', ' L=' and 'f='$FirstName$'$.");
            TimeThroughput(1000, () => { SuperFriends.Format(Simon); });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput7()
        {
            object[] peopleWithDuplicates = new TestPerson[] { Simon, Madonna, Gandhi, Simon2, Madonna, Gandhi2, Simon2 };
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var Surname = new ObjectFormatter("$LastName$$.:bF='(No Last Name)'$");
            // The scale is 7 to match the seven Surname.Format calls per lambda call.
            ThroughputScale = peopleWithDuplicates.Length;
            TimeThroughput(1000, () =>
            {
                foreach (var person in peopleWithDuplicates)
                {
                    Surname.Format(person);
                }
            });
        }

        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterReuseThroughput8()
        {
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            var cc = new object[] { Simon };
            var ChessPlayerOps = new ObjectFormatter("$#1.AdditionalInfo.AdditionalInfo2.JobTitle$", null, false, null, cc);
            // As in ObjectFormatterReuse, null is passed and Simon reaches the formatter only
            // through cc at construction.
            TimeThroughput(1000, () => { ChessPlayerOps.Format(null); });
        }


        [Test, Ignore("SpeedTest")]
        public void ObjectFormatterRecreate()
        {
            var sizes = new Size[] { new Size(1, 1), new Size(4, 3), new Size(16, 9) };
            object[] peopleWithDuplicates = new TestPerson[] { Simon, Madonna, Gandhi, Simon2, Madonna, Gandhi2, Simon2 };
            Simon.AdditionalInfo = new AdditionalInfo(new DateTime(2007, 6, 21), "Software Developer", 20) { AdditionalInfo2 = new AdditionalInfo(null, "Software Developer", 15) };

            // Templates, inputs and call order match ObjectFormatterReuse. The only difference is
            // that each formatter is constructed inside the timed loop, so the gap between the two
            // timings is the cost of construction.
            TimeProcess(() =>
            {
                for (int i = 0; i < 10000; i++)
                {
                    new ObjectFormatter("$AdditionalInfo.AdditionalInfo2.DaysHoliday$").Format(Simon);
                    new ObjectFormatter("$LastName$$[, ]FirstName$$' ('DateOfBirth')':Uf='yyyy'$$' #'#:U$").FormatList(peopleWithDuplicates);
                    new ObjectFormatter("$LastName$ $'('PortOperations')':l=', 'f='I am $OperationVerb$'$").Format(Simon);
                    new ObjectFormatter("$.: l=' and ' f='($Width$ x $Height$)'$").Format(sizes);
                    new ObjectFormatter("$FirstName$ has $Friends.Count' friend': P z='no'$$':\r\n'Friends:l=', ' L=' and 'f='$FirstName$'$.").Format(Simon);
                    foreach (var person in peopleWithDuplicates)
                    {
                        new ObjectFormatter("$Age;>=55?Senior Citizen;>=30?Adult;>=18?Young Adult;>12?Teenager;>2?Child;Baby$").Format(person);
                        new ObjectFormatter("$LastName$$.:bF='(No Last Name)'$").Format(person);
                    }
                    // The cc array is also rebuilt on every pass, so its allocation is included in
                    // the timing here, unlike in the reuse tests.
                    var cc = new object[] { Simon };
                    new ObjectFormatter("$#1.AdditionalInfo.AdditionalInfo2.JobTitle$", null, false, null, cc).Format(null);
                }
            });

        }

        [Test, Ignore("SpeedTest")]
        public void ConditionalFormattingUsingParser()
        {
            var Simple = new ObjectFormatter("$Age;>=55?Senior Citizen;>=30?Adult;>=18?Young Adult;>12?Teenager;>2?Child;Baby$");
            // In this template / joins alternatives and & joins conditions that must both hold.
            // Its branches cover 5, 6 to 10, 11 to 12 and 13 to 18, and anything else falls
            // through to None.
            var Esoteric = new ObjectFormatter("$Age;=5?Kindergarten;=6/=7/=8/=9/=10?Elementary;>10&<=12?Middle School;>12&<=18?High School;None$");

            string SResultS = null;
            string SResultB = null;
            string EResultS = null;
            string EResultB = null;
            // This reassigns the fields that Setup built, with birth dates relative to today. Only
            // this test sees the new objects.
            Simon = new TestPerson("Oliver", "Brandt", "Henry", true, DateTime.Today.AddYears(-42), null);
            Bailey = new TestPerson("Chloe", "Brandt", "Maple", false, DateTime.Today.AddYears(-9), null);

            // Each pass overwrites all four results, so the asserts check only the values from the
            // last of the 100000 passes. The timing covers 400000 Format calls.
            TimeProcess(() =>
            {
                for (int i = 0; i < 100000; i++)
                {
                    SResultS = Simple.Format(Simon);
                    SResultB = Simple.Format(Bailey);
                    EResultS = Esoteric.Format(Simon);
                    EResultB = Esoteric.Format(Bailey);
                }
            });

            // Simon is 42 and Bailey 9 on any day, since their birth dates are set from today above.
            Assert.AreEqual("Adult", SResultS);
            // 9 fails every condition from 55 down to 12 and first meets the >2 branch, so the
            // expected result is Child rather than the trailing Baby.
            Assert.AreEqual("Child", SResultB);
            // 42 is above the 18 that the highest Esoteric condition allows, so no branch matches
            // and the expected result is the final None. Bailey's 9 meets the =9 alternative and
            // gives Elementary.
            Assert.AreEqual("None", EResultS);
            Assert.AreEqual("Elementary", EResultB);

        }
    }
}
