/*
 * Checks how SvcConfig reads operation entries made of key=value pairs.
 */
using System;
using System.Collections.Generic;

using RALRIZA.BrimeNex.Priority.BL;
using Xunit;

namespace RALRIZA.BrimeNex.Priority.Tests
{
    public class SvcConfigTests
    {
        [Fact]
        public void OperationPairs_IntervalTimesAndSkipped()
        {
            var config = new SvcConfig("", new List<string>
            {
                "operation=CheckData|interval=5|debug=x|connection=Host=localhost;Password=a=b",
                "operation=Daily|time=08:30,17:45",
                "operation=Skipped|debug=y",
            }, false, 0, "");

            // The entry with neither interval nor time is not listed.
            Assert.Equal(new[] { "CheckData", "Daily" }, config.Services);
            // An interval of 5 reads as 300, that is 5 times 60.
            Assert.Equal(300, config.GetInterval("CheckData"));
            // Each pair splits only at its first '=', so the connection string keeps its own.
            Assert.Equal("Host=localhost;Password=a=b", config.GetConnectionString("CheckData"));
            Assert.Equal("x", config.GetDebug("CheckData"));
            Assert.Equal(-1, config.GetInterval("Daily"));
            Assert.Equal(new[] { new TimeSpan(8, 30, 0), new TimeSpan(17, 45, 0) }, config.GetTimes("Daily"));
        }
    }
}
