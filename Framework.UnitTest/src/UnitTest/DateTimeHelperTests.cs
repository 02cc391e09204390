/*
 * Tests DateTimeHelper's calendar arithmetic: an age goes up on the birthday itself, and a
 * difference that needs extra days borrows them from the earlier date's month.
 */
using System;
using NUnit.Framework;

namespace Framework.UnitTest
{
    [TestFixture]
    public class DateTimeHelperTests
    {
        [Test]
        public void GetAgeInYearsCountsTheBirthdayItself()
        {
            var birthDate = new DateTime(2000, 6, 15);

            Assert.AreEqual(9, DateTimeHelper.GetAgeInYears(birthDate, new DateTime(2010, 6, 14)));
            Assert.AreEqual(10, DateTimeHelper.GetAgeInYears(birthDate, new DateTime(2010, 6, 15)));
        }

        [Test]
        public void GetDifferenceBorrowsDaysFromTheEarlierMonth()
        {
            int years, months, days;
            // The later date comes first. Here 15 minus 31 gives -16, and adding January's 31 days
            // gives 15, whereas February 2000's 29 days would give 13.
            DateTimeHelper.GetDifference(new DateTime(2000, 3, 15), new DateTime(2000, 1, 31), out years, out months, out days);

            Assert.AreEqual(new[] { 0, 1, 15 }, new[] { years, months, days });
        }
    }
}
