/*
 * Covers three StringHelper routines: joining with a separate last separator and wrappers,
 * grouping duplicates by index regardless of case, and title-casing that leaves all-capital words
 * alone.
 */
using NUnit.Framework;

namespace Framework.UnitTest
{
    [TestFixture]
    public class StringHelperTests
    {
        [Test]
        public void JoinSkipsEmptyItemsAndUsesLastSeparator()
        {
            string[] values = { "Ann", "", "Bob", null, "Cy" };

            // Empty and null items are dropped before the separators are chosen, so " and " falls
            // between Bob and Cy rather than before the null.
            Assert.AreEqual("(Ann, Bob and Cy)", StringHelper.Join(values, ", ", " and ", "(", ")"));
        }

        [Test]
        public void FindDuplicateStringsIndexesIgnoresCaseAndKeysByFirstInstance()
        {
            var result = StringHelper.FindDuplicateStringsIndexes(new[] { "Foo", "foo", "bar", "FOO", "bar" });

            // Keys keep the order and spelling of each first appearance, and each index list
            // includes that first occurrence's own index.
            CollectionAssert.AreEqual(new[] { "Foo", "bar" }, result.Keys);
            CollectionAssert.AreEqual(new[] { 0, 1, 3 }, result["Foo"]);
            CollectionAssert.AreEqual(new[] { 2, 4 }, result["bar"]);
        }

        [Test]
        public void ToTitleCaseKeepsUpperCaseWords()
        {
            Assert.AreEqual("The NASA Mission", StringHelper.ToTitleCase("the NASA mission"));
        }
    }
}
