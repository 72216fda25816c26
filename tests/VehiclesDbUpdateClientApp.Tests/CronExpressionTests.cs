/*
 * Tests that the cron builder writes Quartz expressions for weekly, monthly, daily and
 * ordinal-weekday schedules, checking the ordinal ones through Quartz's next firing time, and that
 * the parser rejects a short expression and tells stepped schedules from fixed ones.
 */
using System;
using Quartz;
using VehiclesDbUpdateClientApp;
using Xunit;

namespace VehiclesDbUpdateClientApp.Tests
{
    public class CronExpressionTests
    {
        [Fact]
        public void BuilderWritesQuartzExpressions()
        {
            // The seven flags run Sunday to Saturday, so false, five trues, false gives Monday to
            // Friday, at the DateTime's 12:00:00.
            Assert.Equal("0 0 12 ? * MON,TUE,WED,THU,FRI *",
                CronExpressionBuilder.weekly(false, true, true, true, true, true, false, new DateTime(2000, 1, 1, 12, 0, 0)));
            // Day 15, every 2 months from January (1/2), at 8:00:00.
            Assert.Equal("0 0 8 15 1/2 ? *", CronExpressionBuilder.monthly(15, 2, 8, 0, 0));
            Assert.Equal("5 30 6 */3 * ?", CronExpressionBuilder.daily(3, new DateTime(2000, 1, 1, 6, 30, 5)));

            // Quartz takes the ordinal weekday forms: the third Friday of each month, the first Sunday of June.
            var from = new DateTimeOffset(2026, 12, 1, 0, 0, 0, TimeSpan.Zero);
            // UTC keeps the expected instants independent of the machine's time zone.
            var thirdFriday = new CronExpression(CronExpressionBuilder.monthly2(3, (int)DayOfWeek.Friday, 1, 11, 0, 0)) { TimeZone = TimeZoneInfo.Utc };
            Assert.Equal(new DateTimeOffset(2026, 12, 18, 11, 0, 0, TimeSpan.Zero), thirdFriday.GetNextValidTimeAfter(from));
            var firstSundayOfJune = new CronExpression(CronExpressionBuilder.yearly(1, (int)DayOfWeek.Sunday, 6, 14, 1, 0)) { TimeZone = TimeZoneInfo.Utc };
            Assert.Equal(new DateTimeOffset(2027, 6, 6, 14, 1, 0, TimeSpan.Zero), firstSundayOfJune.GetNextValidTimeAfter(from));
        }

        [Fact]
        public void ParserNeedsFiveFieldsAndFindsIntervals()
        {
            var parser = new CronExpressionParser();
            Assert.False(parser.Parse("0 0 12 ?"));
            Assert.True(parser.Parse(CronExpressionBuilder.daily(3, 6, 30, 0)));
            Assert.True(parser.HasInterval(null));
            Assert.True(parser.Parse(CronExpressionBuilder.weekly(true, false, false, false, false, false, true, 9, 0, 0)));
            Assert.False(parser.HasInterval(null));
        }
    }
}
