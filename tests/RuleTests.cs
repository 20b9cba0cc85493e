using StageDebrief.Tracking;
using Xunit;

namespace StageDebrief.Tests
{
    /// <summary>The rules under the jobs, called in process.</summary>
    public class RuleTests
    {
        [Fact]
        public void StatFormatting_UsesSuffixesUnitsAndClock()
        {
            Assert.Equal("9,876", TrackedStats.Compact(9876));
            Assert.Equal("12.3K", TrackedStats.Compact(12345));
            Assert.Equal("4.5M", TrackedStats.Compact(4_500_000));
            Assert.Equal("2.25B", TrackedStats.Compact(2_250_000_000));
            Assert.Equal("$12.3K", TrackedStats.Format(StatFormat.Gold, 12345));
            Assert.Equal("850 m", TrackedStats.Format(StatFormat.Distance, 850));
            Assert.Equal("12.3 km", TrackedStats.Format(StatFormat.Distance, 12345));
            Assert.Equal("02:05", TrackedStats.Format(StatFormat.Seconds, 125.9));
            Assert.Equal("1:02:05", TrackedStats.Duration(3725.9f));
            Assert.Equal("00:00", TrackedStats.Duration(-3f));
        }
    }
}
