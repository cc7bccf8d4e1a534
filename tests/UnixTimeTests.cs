/*
 * Checks that UnixTime converts between DateTime and Unix seconds without loss either way, and
 * that UnixTimeNow agrees with converting DateTime.Now to within one second.
 */
using System;
using App.Utilities;
using Xunit;

namespace App.Tests
{
    public class UnixTimeTests
    {
        [Fact]
        public void ConvertsBothWaysAndNow()
        {
            DateTime time = new DateTime(2024, 5, 6, 7, 8, 9);
            Assert.Equal(time, UnixTime.FromUnixTime(UnixTime.ToUnixTime(time)));
            Assert.Equal(1700000000, UnixTime.ToUnixTime(UnixTime.FromUnixTime(1700000000)));
            Assert.InRange(UnixTime.UnixTimeNow() - UnixTime.ToUnixTime(DateTime.Now), -1, 1);
        }
    }
}
