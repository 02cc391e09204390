/*
 * Tests how NumberState.FromObject classifies values: integers as numbers with a sign, the word
 * "yes" as a pseudo number equal to one, an unknown object as an error, and a DateTime by its sign
 * against the current UTC time.
 */
using System;
using NUnit.Framework;

namespace Framework.UnitTest
{
    [TestFixture]
    public class NumberStateTests
    {
        [Test]
        public void FromObjectClassifiesNumbersWordsAndOtherValues()
        {
            var number = NumberState.FromObject(42);
            Assert.IsTrue(number.IsIntegralNumber);
            Assert.IsTrue(number.IsPositive);
            Assert.IsFalse(number.IsOne);

            // "yes" reads as one, but only as a pseudo number.
            var word = NumberState.FromObject("yes");
            Assert.IsTrue(word.IsPseudoNumber);
            Assert.IsTrue(word.IsOne);

            Assert.IsTrue(NumberState.FromObject(new object()).IsError);
        }

        [Test]
        public void FromObjectComparesAUtcDateWithTheUtcClock()
        {
            // The 30-minute offsets keep each date clearly on one side of the clock, even allowing
            // for the time the test takes to run.
            Assert.IsTrue(NumberState.FromObject(DateTime.UtcNow.AddMinutes(30)).IsPositive);
            Assert.IsTrue(NumberState.FromObject(DateTime.UtcNow.AddMinutes(-30)).IsNegative);
        }
    }
}
