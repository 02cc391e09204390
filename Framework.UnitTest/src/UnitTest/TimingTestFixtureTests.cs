/*
 * Tests the TimingTestFixture helpers from inside a subclass. The calls list records the order of
 * hooks and methods during Run, and the tests also count TimeProcess's action calls and check how
 * BuildRangeList groups numbers.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace Framework.UnitTest
{
    /// <summary>
    /// Derives from TimingTestFixture, so its own setup and teardown methods are the ones that
    /// Run calls around each test method.
    /// </summary>
    public class TimingTestFixtureTests : TimingTestFixture
    {
        private readonly List<string> calls = new List<string>();

        [TestFixtureSetUp]
        public void FixtureSetUp()
        {
            calls.Add("FixtureSetUp");
        }

        [SetUp]
        public void SetUp()
        {
            calls.Add("SetUp");
        }

        [TearDown]
        public void TearDown()
        {
            calls.Add("TearDown");
        }

        [TestFixtureTearDown]
        public void FixtureTearDown()
        {
            calls.Add("FixtureTearDown");
        }

        /// <summary>
        /// This method has no [Test] attribute, so NUnit never runs it directly and only Run
        /// reaches it.
        /// </summary>
        public void First()
        {
            calls.Add("First");
        }

        public void Second()
        {
            calls.Add("Second");
        }

        [Test]
        public void RunCallsSetUpAndTearDownAroundEachMethod()
        {
            // NUnit has already run the fixture setup and test setup for this test, so their
            // entries are cleared to leave only what Run records.
            calls.Clear();
            Run(First, Second);

            Assert.AreEqual("FixtureSetUp SetUp First TearDown SetUp Second TearDown FixtureTearDown", string.Join(" ", calls.ToArray()));
        }

        [Test]
        public void TimeProcessCallsEachRepeatOfEverySetAndTheJITPass()
        {
            TimingCount = 3;
            RepeatCount = 4;
            GarbageCollectMode = GarbageCollectMode.Never;
            var count = 0;

            TimeProcess(() => count++);

            // Three sets of four repeats make 12 calls, and the JIT pass adds one more for 13.
            Assert.AreEqual(3 * 4 + 1, count);

            // More than 1000 sets still records a result for every set.
            TimingCount = 1001;
            RepeatCount = 1;
            count = 0;
            TimeProcess(() => count++);
            Assert.AreEqual(1001 + 1, count);
        }

        [Test]
        public void BuildRangeListJoinsRuns()
        {
            // The runs 1-3 and 7-8 collapse into ranges, while the lone 5 stays a single number.
            CollectionAssert.AreEqual(new[] { "1-3", "5", "7-8" }, BuildRangeList(new[] { 1, 2, 3, 5, 7, 8 }));
        }
    }
}
