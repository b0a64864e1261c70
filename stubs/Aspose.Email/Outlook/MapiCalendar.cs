/*
 * Stand-in for Aspose.Email's MAPI calendar entry: the location, summary, description, start and
 * end it was made with.
 */
using System;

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
    }
}
