using System;
using VehiclesDbUpdateClientApp;
using Xunit;

namespace VehiclesDbUpdateClientApp.Tests
{
    public class CronExpressionTests
    {
        [Fact]
        public void BuilderWritesQuartzExpressions()
        {
            Assert.Equal("0 0 12 ? * MON,TUE,WED,THU,FRI *",
                CronExpressionBuilder.weekly(false, true, true, true, true, true, false, new DateTime(2000, 1, 1, 12, 0, 0)));
            Assert.Equal("0 0 8 15 1/2 ? *", CronExpressionBuilder.monthly(15, 2, 8, 0, 0));
            Assert.Equal("5 30 6 */3 * ?", CronExpressionBuilder.daily(3, new DateTime(2000, 1, 1, 6, 30, 5)));
            Assert.Equal("0 1 14 ? 6 Sunday#1 *", CronExpressionBuilder.yearly(1, (int)DayOfWeek.Sunday, 6, 14, 1, 0));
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
