// Stand-in for the EWS Managed API's recurrence types (Microsoft.Exchange.WebServices.Data): the
// recurrence with its pattern classes nested in it and derived from it, and the enums they use.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The recurrence of an appointment; one of the nested pattern classes.
    /// </summary>
    public abstract class Recurrence
    {
        /// <summary>
        /// The first day of the recurrence.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The last day, if it ends by date.
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// The number of occurrences, if it ends by count.
        /// </summary>
        public int? NumberOfOccurrences { get; set; }

        /// <summary>
        /// Whether the recurrence ends (by date or by count).
        /// </summary>
        public bool HasEnd => this.EndDate.HasValue || this.NumberOfOccurrences.HasValue;

        /// <summary>
        /// Every Interval days.
        /// </summary>
        public sealed class DailyPattern : Recurrence
        {
            /// <summary>
            /// Days between occurrences.
            /// </summary>
            public int Interval { get; set; }
        }

        /// <summary>
        /// On the given days of every Interval weeks.
        /// </summary>
        public sealed class WeeklyPattern : Recurrence
        {
            /// <summary>
            /// The days of the week it falls on.
            /// </summary>
            public DayOfTheWeekCollection DaysOfTheWeek { get; } = new DayOfTheWeekCollection();

            /// <summary>
            /// The first day of the week.
            /// </summary>
            public DayOfWeek FirstDayOfWeek { get; set; }

            /// <summary>
            /// Weeks between occurrences.
            /// </summary>
            public int Interval { get; set; }
        }

        /// <summary>
        /// On a day of the month, every Interval months.
        /// </summary>
        public sealed class MonthlyPattern : Recurrence
        {
            /// <summary>
            /// The day of the month.
            /// </summary>
            public int DayOfMonth { get; set; }

            /// <summary>
            /// Months between occurrences.
            /// </summary>
            public int Interval { get; set; }
        }

        /// <summary>
        /// On e.g. the second Tuesday, every Interval months.
        /// </summary>
        public sealed class RelativeMonthlyPattern : Recurrence
        {
            /// <summary>
            /// The day of the week.
            /// </summary>
            public DayOfTheWeek DayOfTheWeek { get; set; }

            /// <summary>
            /// Which one of the month's such days.
            /// </summary>
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }

            /// <summary>
            /// Months between occurrences.
            /// </summary>
            public int Interval { get; set; }
        }

        /// <summary>
        /// On a day of a month, every year.
        /// </summary>
        public sealed class YearlyPattern : Recurrence
        {
            /// <summary>
            /// The day of the month.
            /// </summary>
            public int DayOfMonth { get; set; }

            /// <summary>
            /// The month.
            /// </summary>
            public Month Month { get; set; }
        }

        /// <summary>
        /// On e.g. the last Friday of a month, every year.
        /// </summary>
        public sealed class RelativeYearlyPattern : Recurrence
        {
            /// <summary>
            /// The day of the week.
            /// </summary>
            public DayOfTheWeek DayOfTheWeek { get; set; }

            /// <summary>
            /// Which one of the month's such days.
            /// </summary>
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }

            /// <summary>
            /// The month.
            /// </summary>
            public Month Month { get; set; }
        }
    }

    /// <summary>
    /// A day of the week, or a group of days.
    /// </summary>
    public enum DayOfTheWeek
    {
        /// <summary>Sunday.</summary>
        Sunday,
        /// <summary>Monday.</summary>
        Monday,
        /// <summary>Tuesday.</summary>
        Tuesday,
        /// <summary>Wednesday.</summary>
        Wednesday,
        /// <summary>Thursday.</summary>
        Thursday,
        /// <summary>Friday.</summary>
        Friday,
        /// <summary>Saturday.</summary>
        Saturday,
        /// <summary>Any day.</summary>
        Day,
        /// <summary>Monday to Friday.</summary>
        Weekday,
        /// <summary>Saturday or Sunday.</summary>
        WeekendDay
    }

    /// <summary>
    /// Which one of a month's days of a kind.
    /// </summary>
    public enum DayOfTheWeekIndex
    {
        /// <summary>The first.</summary>
        First,
        /// <summary>The second.</summary>
        Second,
        /// <summary>The third.</summary>
        Third,
        /// <summary>The fourth.</summary>
        Fourth,
        /// <summary>The last.</summary>
        Last
    }

    /// <summary>
    /// The days of the week a weekly recurrence falls on.
    /// </summary>
    public class DayOfTheWeekCollection : List<DayOfTheWeek>
    {
    }

    /// <summary>
    /// A month, January = 1 to December = 12.
    /// </summary>
    public enum Month
    {
        /// <summary>January.</summary>
        January = 1,
        /// <summary>February.</summary>
        February = 2,
        /// <summary>March.</summary>
        March = 3,
        /// <summary>April.</summary>
        April = 4,
        /// <summary>May.</summary>
        May = 5,
        /// <summary>June.</summary>
        June = 6,
        /// <summary>July.</summary>
        July = 7,
        /// <summary>August.</summary>
        August = 8,
        /// <summary>September.</summary>
        September = 9,
        /// <summary>October.</summary>
        October = 10,
        /// <summary>November.</summary>
        November = 11,
        /// <summary>December.</summary>
        December = 12
    }
}
