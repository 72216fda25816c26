using System;
using System.Linq;

namespace VehiclesDbUpdateClientApp {
    /// <summary>
    /// This cron expression parser is still under construction. The main idea of this class is to 
    /// preview the cronexpression values in human readable format.
    /// </summary>
    public class CronExpressionParser {
        /// <summary>
        /// Cron expression generated using builder.
        /// </summary>
        public string CronExpression;
        /// <summary>
        /// string - Seconds
        /// </summary>
        public string seconds;
        /// <summary>
        /// string - Minutes
        /// </summary>
        public string minutes;
        /// <summary>
        /// string - hours
        /// </summary>
        public string hours;
        /// <summary>
        /// string - Day(s) of the Month
        /// </summary>
        public string dayOfMonth;
        /// <summary>
        /// string - Months
        /// </summary>
        public string month;
        /// <summary>
        /// string - Day(s) of the Week
        /// </summary>
        public string dayOfWeek;
        /// <summary>
        /// string - Year
        /// </summary>
        public string year;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CronExpressionParser() {
            // Starts every field as an empty string, never null.
            Clear();
        }
        private void Clear() {
            this.CronExpression = "";
            this.seconds = "";
            this.minutes = "";
            this.hours = "";
            this.dayOfMonth = "";
            this.month = "";
            this.dayOfWeek = "";
            this.year = "";
        }
        /// <summary>
        /// Stores the expression and checks that it has at least five fields.
        /// </summary>
        /// <remarks>
        /// The format of a cron expression is very simple. It is made of six fields, each of which represents some 
        /// portion of our time:
        /// <code>
        /// Seconds     Minutes     Hours     Day or Month   Month     Day of Week  eg.  Time and day of every friday of June
        /// 
        ///     00        00       09             ?             06      fri
        /// </code>
        /// </remarks>
        public bool Parse(string expression) {
            // Every field is reset before the new expression is stored; only CronExpression is
            // filled afterwards.
            this.Clear();
            this.CronExpression = expression;

            string[] fields = expression.Split(' ');
            // Fewer than five space-separated fields means failure; split fields are not copied
            // into the members.
            if (fields.Count() < 5) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks the stored CronExpression, not the argument, so Parse must be called first; any
        /// '/' counts as an interval.
        /// </summary>
        public bool HasInterval(string expression) {
            if (CronExpression.IndexOf('/') >= 0) {
                return true;
            }
            return false;
        }
    }
}
