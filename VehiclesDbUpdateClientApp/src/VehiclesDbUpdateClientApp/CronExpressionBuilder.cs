using System;
using System.Text;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// This cron expression builder provides methods to build cron expressions for some common 
    /// occurance scenarios.
    /// </summary>
    /// <remarks>
    /// This class is useful if you want to provide end users of your system a means to define
    /// occurance definitions, yet you don't want to expose the cron expression format to the
    /// users.
    /// </remarks>
    public class CronExpressionBuilder {
        /// <summary>
        /// Generates an expression allowing invoke every secondsInterval seconds
        /// </summary> 
        public static string everySecond(int secondsInterval) {
            return string.Format("*/{0} * * * * ?", secondsInterval, DateTime.Now.Second);
        }

        /// <summary>
        /// Generates an expression allowing invoke every minuteInterval minutes
        /// </summary>         
        public static string everyMinute(int minuteInterval) {
            return string.Format("{1} */{0} * * * ?", minuteInterval, DateTime.Now.Second);
        }

        /// <summary>
        /// Generates an expression allowing invoke every hourinterval hours
        /// </summary>         
        public static string hourly(int hourinterval) {
            return string.Format("{1} {2} */{0} * * ?", hourinterval, DateTime.Now.Second, DateTime.Now.Minute);
        }

        /// <summary>
        /// Hourly invocation from a start time is not supported; always returns null.
        /// </summary>         
        public static string hourly(DateTime startAt) {
            return null;
        }


        /// <summary>
        /// Generates an expression allowing daily invocation of this time.
        /// </summary>         
        public static string daily(int dayinterval, int hour, int minute, int second) {
            return string.Format("{0} {1} {2} */{3} * ?", second, minute, hour, dayinterval);
        }

        /// <summary>
        /// Generates an expression allowing daily invocation of this time.
        /// </summary>         
        public static string daily(int dayinterval, DateTime startAt) {
            return daily(dayinterval, startAt.Hour, startAt.Minute, startAt.Second);
        }

        /// <summary>
        /// Generates an expression allowing weekly invocation of the specified days at the specified time.
        /// </summary>
        /// <example>
        /// cronExpression = CronExpressionBuilder.weekly(false,true,true,true,true,true,false, 12,0,0);
        /// This will generate the cron expression for every Monday - Friday at 12 Noon.
        /// </example>         
        public static string weekly(bool sun, bool mon, bool tue, bool wed, bool thu, bool fri, bool sat, int hour, int minute, int second) {
            // Days are joined with commas in Sunday-to-Saturday order; with none chosen the day
            // field ends up empty.
            StringBuilder days = new StringBuilder();
            if (sun) {
                if (days.Length > 0) { days.Append(","); }
                days.Append("SUN");
            }
            if (mon) {
                if (days.Length > 0) { days.Append(","); }
                days.Append("MON");
            }
            if (tue) {
                if (days.Length > 0) { days.Append(","); }
                days.Append("TUE");
            }
            if (wed) {
                if (days.Length > 0) { days.Append(","); }
                days.Append("WED");
            }
            if (thu) {
                if (days.Length > 0) { days.Append(","); }
                days.Append("THU");
            }
            if (fri) {
                if (days.Length > 0) { days.Append(","); }
                days.Append("FRI");
            }
            if (sat) {
                if (days.Length > 0) { days.Append(","); }
                days.Append("SAT");
            }
            // Day-of-month is '?' because day-of-week is set; e.g. Mon and Fri at 12:00:00 gives
            // "0 0 12 ? * MON,FRI *".
            return string.Format("{0} {1} {2} ? * {3} *", second, minute, hour, days.ToString());
        }

        /// <summary>
        /// Generates an expression allowing weekly invocation of the specified days at the specified time.
        /// </summary>
        /// <example>
        /// cronExpression = CronExpressionBuilder.weekly(false,true,true,true,true,true,false, new DateTime(2000,1,1,12,0,0));
        /// This will generate the cron expression for every Monday - Friday at 12 Noon.
        /// </example>         
        public static string weekly(bool sun, bool mon, bool tue, bool wed, bool thu, bool fri, bool sat, DateTime startAt) {
            return weekly(sun, mon, tue, wed, thu, fri, sat, startAt.Hour, startAt.Minute, startAt.Second);
        }


        /// <summary>
        /// Generates an expression allowing monthly invocation of the specified day at the specified time.
        /// </summary>         
        public static string monthly(int day, int monthinterval, int hour, int minute, int second) {
            // Month field 1/n fires from January every n months; e.g. day 15, every 2 months at
            // 08:00:00 gives "0 0 8 15 1/2 ? *".
            return string.Format("{0} {1} {2} {3} 1/{4} ? *", second, minute, hour, day, monthinterval);
        }

        /// <summary>
        /// Generates an expression allowing monthly invocation of the specified day at the specified time.
        /// </summary>         
        public static string monthly(int day, int monthinterval, DateTime startAt) {
            return monthly(day, monthinterval, startAt.Hour, startAt.Minute, startAt.Second);
        }

        /// <summary>
        /// Generates an expression allowing monthly invocation of the specified ordinal/day at the specified time.
        /// </summary>
        /// <example>
        /// cronExpression = CronExpressionBuilder.monthly2(3, (int)DayOfWeek.Friday, 
        /// 1, 11,0,0);
        /// This will generate the cron expression for every third friday of the month at 
        /// 11am.
        /// </example>         
        public static string monthly2(int ordinal, int dayOfWeek, int monthinterval, int hour, int minute, int second) {
            // The day is written as a cron day number, where 1 is Sunday; Friday with ordinal 3
            // gives "6#3".
            return string.Format("{0} {1} {2} ? 1/{3} {4}#{5} *", second, minute, hour, monthinterval, dayOfWeek + 1, ordinal);
        }

        /// <summary>
        /// Generates an expression allowing yearly invocation of the specied ordinal/day of the month at 
        /// the indicated time.
        /// </summary>
        /// <example>
        /// cronExpression = CronExpressionBuilder.yearly(1, (int)DayOfWeek.Sunday,
        /// 6, 
        /// 14,1,0);
        /// This will generate the cron expression for the first Sunday of June at 2:01 
        /// pm.
        /// </example>
        public static string yearly(int ordinal, int dayOfWeek, int month, int hour, int minute, int second) {
            // Month is fixed, not stepped; e.g. first Sunday of June at 14:01:00 gives "0 1 14 ? 6
            // 1#1 *".
            return string.Format("{0} {1} {2} ? {3} {4}#{5} *", second, minute, hour, month, dayOfWeek + 1, ordinal);
        }

        /// <summary>
        /// Generates an expression allowing yearly invocation of the specied ordinal/day of the month at 
        /// the indicated time.
        /// </summary>
        /// <example>
        /// cronExpression = CronExpressionBuilder.yearly(1, (int)DayOfWeek.Sunday,
        /// 6, 
        /// new DateTime(2000,1,1,14,1,0));
        /// This will generate the cron expression for the first Sunday of June at 2:01 
        /// pm.
        /// </example>
        public static string yearly(int ordinal, int dayOfWeek, int month, DateTime startAt) {
            return yearly(ordinal, dayOfWeek, month, startAt.Hour, startAt.Minute, startAt.Second);
        }
    }

}
