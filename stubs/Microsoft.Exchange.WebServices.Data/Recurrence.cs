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
            public DayOfTheWeekCollection DaysOfTheWeek { get; } = new DayOfTheWeekCollection();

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
            public int DayOfMonth { get; set; }

            public Month Month { get; set; }
        }

        /// <summary>
        /// On e.g. the last Friday of a month, every year.
        /// </summary>
        public sealed class RelativeYearlyPattern : Recurrence
        {
            public DayOfTheWeek DayOfTheWeek { get; set; }

            /// <summary>
            /// Which one of the month's such days.
            /// </summary>
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }

            public Month Month { get; set; }
        }
    }

    /// <summary>
    /// A day of the week, or a group of days.
    /// </summary>
    public enum DayOfTheWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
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
        First,
        Second,
        Third,
        Fourth,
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
        January = 1,
        February = 2,
        March = 3,
        April = 4,
        May = 5,
        June = 6,
        July = 7,
        August = 8,
        September = 9,
        October = 10,
        November = 11,
        December = 12
    }
}
