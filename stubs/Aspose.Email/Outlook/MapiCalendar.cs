/*
 * Stand-in for Aspose.Email's MAPI calendar entry: the location, summary, description, start and
 * end it was made with, which the PST stand-in records as VEVENT text.
 */
using System;
using System.Globalization;
using System.Text;

namespace Aspose.Email.Outlook
{
    public class MapiCalendar : IMapiMessageItem
    {
        public MapiCalendar(string location, string summary, string description, DateTime startDate, DateTime endDate)
        {
            Location = location;
            Summary = summary;
            Description = description;
            StartDate = startDate;
            EndDate = endDate;
        }

        internal string Location { get; }

        internal string Summary { get; }

        internal string Description { get; }

        internal DateTime StartDate { get; }

        internal DateTime EndDate { get; }

        /// <summary>
        /// The entry as a VEVENT with the dates as given (local time).
        /// </summary>
        internal string ToVEvent()
        {
            StringBuilder vevent = new StringBuilder("BEGIN:VEVENT\r\n");
            vevent.Append("SUMMARY:").Append(Summary).Append("\r\n");
            vevent.Append("LOCATION:").Append(Location).Append("\r\n");
            vevent.Append("DESCRIPTION:").Append(Description).Append("\r\n");
            vevent.Append("DTSTART:").Append(StartDate.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)).Append("\r\n");
            vevent.Append("DTEND:").Append(EndDate.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)).Append("\r\n");
            return vevent.Append("END:VEVENT\r\n").ToString();
        }
    }
}
