/*
 * Stand-in for Aspose.Email's appointment: Load reads the first VEVENT of an iCalendar file
 * (SUMMARY, LOCATION, DESCRIPTION, DTSTART and DTEND in their TZID) and Save writes a VCALENDAR
 * with one VEVENT holding what the constructor was given, the organizer and attendees as mailto
 * addresses and the dates in UTC. The iCalendar lines are read and written by hand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Email.Mail
{
    public class Appointment
    {
        private readonly MailAddress organizer;
        private readonly MailAddressCollection attendees;

        public Appointment(string location, string summary, string description, DateTime startDate, DateTime endDate, MailAddress organizer, MailAddressCollection attendees)
        {
            Location = location;
            Summary = summary;
            Description = description;
            StartDate = startDate;
            EndDate = endDate;
            this.organizer = organizer;
            this.attendees = attendees;
        }

        public string Location { get; }

        public string Summary { get; }

        public string Description { get; }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }

        public static Appointment Load(string path)
        {
            // Continuation lines start with a space or a tab and are joined to the line before.
            string text = Regex.Replace(File.ReadAllText(path), @"\r?\n[ \t]", "");
            Dictionary<string, string> properties = new Dictionary<string, string>();
            Dictionary<string, string> zones = new Dictionary<string, string>();
            bool inEvent = false;
            int nested = 0;
            foreach (string line in Regex.Split(text, @"\r?\n"))
            {
                // The name and parameters end at the first colon outside double quotes.
                string head = Regex.Match(line, "^(?:[^:\"]|\"[^\"]*\")*").Value;
                if (line == "BEGIN:VEVENT")
                {
                    inEvent = true;
                }
                else if (line == "END:VEVENT")
                {
                    break;
                }
                else if (inEvent && line.StartsWith("BEGIN:", StringComparison.OrdinalIgnoreCase))
                {
                    // Lines of a component inside the event (a VALARM) are not the event's.
                    nested++;
                }
                else if (inEvent && line.StartsWith("END:", StringComparison.OrdinalIgnoreCase))
                {
                    nested--;
                }
                else if (inEvent && nested == 0 && head.Length < line.Length)
                {
                    string name = head.Split(';')[0].ToUpperInvariant();
                    if (!properties.ContainsKey(name))
                    {
                        properties[name] = line.Substring(head.Length + 1);
                        zones[name] = Regex.Match(head, ";TZID=\"?([^\";]*)", RegexOptions.IgnoreCase).Groups[1].Value;
                    }
                }
            }
            if (!inEvent)
            {
                throw new FormatException("No VEVENT in " + path);
            }
            // Organizer and attendees are always null in this stub; Aspose's loader reads
            // ORGANIZER and ATTENDEE from the file.
            return new Appointment(Text(properties, "LOCATION"), Text(properties, "SUMMARY"), Text(properties, "DESCRIPTION"),
                Time(properties, zones, "DTSTART"), Time(properties, zones, "DTEND"), null, null);
        }

        /// <summary>
        /// The format argument is ignored in this stub, which always writes iCalendar text;
        /// Aspose's Save also writes MSG when asked.
        /// </summary>
        public void Save(string path, AppointmentSaveFormat format)
        {
            StringBuilder ics = new StringBuilder();
            ics.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Aspose.Email stand-in//EN\r\nMETHOD:PUBLISH\r\nBEGIN:VEVENT\r\n");
            ics.Append("UID:").Append(Guid.NewGuid()).Append("\r\n");
            ics.Append("DTSTAMP:").Append(Utc(DateTime.Now)).Append("\r\n");
            ics.Append("DTSTART:").Append(Utc(StartDate)).Append("\r\n");
            ics.Append("DTEND:").Append(Utc(EndDate)).Append("\r\n");
            ics.Append("SUMMARY:").Append(Escape(Summary)).Append("\r\n");
            ics.Append("LOCATION:").Append(Escape(Location)).Append("\r\n");
            ics.Append("DESCRIPTION:").Append(Escape(Description)).Append("\r\n");
            if (organizer != null)
            {
                ics.Append("ORGANIZER:mailto:").Append(organizer.Address).Append("\r\n");
            }
            foreach (MailAddress attendee in attendees ?? new MailAddressCollection())
            {
                ics.Append("ATTENDEE:mailto:").Append(attendee.Address).Append("\r\n");
            }
            ics.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");
            File.WriteAllText(path, ics.ToString());
        }

        private static string Text(Dictionary<string, string> properties, string name)
        {
            string value;
            if (!properties.TryGetValue(name, out value))
            {
                return "";
            }
            return Regex.Replace(value, @"\\([nN,;\\])", m => m.Groups[1].Value == "n" || m.Groups[1].Value == "N" ? "\n" : m.Groups[1].Value);
        }

        private static DateTime Time(Dictionary<string, string> properties, Dictionary<string, string> zones, string name)
        {
            string value;
            if (!properties.TryGetValue(name, out value))
            {
                return DateTime.MinValue;
            }
            if (value.Length == 8)
            {
                return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            if (value.EndsWith("Z"))
            {
                return DateTime.ParseExact(value, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
            }
            DateTime time = DateTime.ParseExact(value, "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            try
            {
                // A time with a TZID is in that zone; one the system does not know stays local.
                return zones[name] == "" ? time : TimeZoneInfo.ConvertTimeToUtc(time, TimeZoneInfo.FindSystemTimeZoneById(zones[name])).ToLocalTime();
            }
            catch (TimeZoneNotFoundException)
            {
                return time;
            }
        }

        private static string Utc(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
        }

        private static string Escape(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }

    /// <summary>
    /// This stub's enum has only Ics; Aspose's AppointmentSaveFormat also has Msg.
    /// </summary>
    public enum AppointmentSaveFormat
    {
        Ics,
    }
}
