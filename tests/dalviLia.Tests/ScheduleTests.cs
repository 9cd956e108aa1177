/*
 * Checks UpdateAgentService.IsDue(time, day, hour, interval): Daily ignores the day, Weekly needs
 * the named weekday, and Monthly needs that weekday's first occurrence in the month.
 */
using System;
using Xunit;

namespace dalviLia.Tests
{
    public class ScheduleTests
    {
        [Fact]
        public void TheScheduledCheckIsDueOnlyInItsHourAndOnItsDay()
        {
            // 2026-12-04 is the first Friday of December, 2026-12-11 the second.
            var firstFriday = new DateTime(2026, 12, 4, 18, 30, 0);
            var secondFriday = new DateTime(2026, 12, 11, 18, 0, 0);
            var saturday = new DateTime(2026, 12, 5, 18, 0, 0);

            Assert.True(UpdateAgentService.IsDue(saturday, "Friday", 18, "Daily"));
            Assert.True(UpdateAgentService.IsDue(secondFriday, "Friday", 18, "Weekly"));
            Assert.False(UpdateAgentService.IsDue(saturday, "Friday", 18, "Weekly"));
            Assert.True(UpdateAgentService.IsDue(firstFriday, "Friday", 18, "Monthly"));
            Assert.False(UpdateAgentService.IsDue(secondFriday, "Friday", 18, "Monthly"));
            // At 18:30 the hour 18 matched above, but hour 17 fails even under Daily, so the hour
            // is checked for every interval.
            Assert.False(UpdateAgentService.IsDue(firstFriday, "Friday", 17, "Daily"));
        }
    }
}
