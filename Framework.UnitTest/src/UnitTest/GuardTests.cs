/*
 * Checks that Guard.NotNullOrEmpty lets a non-empty string through and rejects an empty one with
 * an ArgumentOutOfRangeException that names the given parameter.
 */
using System;
using NUnit.Framework;

namespace Framework.UnitTest
{
    [TestFixture]
    public class GuardTests
    {
        [Test]
        public void NotNullOrEmptyThrowsWithTheParameterName()
        {
            Guard.NotNullOrEmpty("x", "name");

            var exception = Assert.Throws<ArgumentOutOfRangeException>(() => Guard.NotNullOrEmpty(string.Empty, "name"));
            Assert.AreEqual("name", exception.ParamName);
        }
    }
}
