// Stand-in for Microsoft.Graph.Core's Date (a calendar date without time), used by Graph 4.x models
// such as RecurrenceRange.StartDate/EndDate: only the members this project uses.
using System;

namespace Microsoft.Graph
{
    /// <summary>
    /// A calendar date (year, month, day) without a time of day.
    /// </summary>
    public class Date
    {
        /// <summary>
        /// Creates the date; the parts must form a valid date.
        /// </summary>
        public Date(int Year, int Month, int Day)
        {
            this.DateTime = new DateTime(Year, Month, Day);
        }

        internal DateTime DateTime { get; }

        public int Year => this.DateTime.Year;

        /// <summary>
        /// The month, 1 to 12.
        /// </summary>
        public int Month => this.DateTime.Month;

        /// <summary>
        /// The day of the month.
        /// </summary>
        public int Day => this.DateTime.Day;

        /// <summary>
        /// The date as yyyy-MM-dd.
        /// </summary>
        public override string ToString()
        {
            return this.DateTime.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
