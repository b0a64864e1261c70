using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class CsvIcsVcfTests
    {
        private static readonly string[] Folders = { "Contacts", "Calendar", "Inbox" };

        [Fact]
        public void CsvWritesALineForEachContact()
        {
            string folder = Run.Folder("csv");
            string archive = Run.Archive(folder, "csvuser", Folders);

            Assert.Equal(0, Run.Main("CSV", folder + "/out", archive));

            string[] lines = File.ReadAllLines(folder + "/out/CSV/csvuser/Contacts.csv");
            Assert.Equal("First Name,Last Name,City,Country,Street,Email,Mobile No", lines[0]);
            Assert.Equal(3, lines.Length);
            Assert.Contains(lines, l => l.StartsWith("Anna,Smith,Lyon,France,1 Main St,anna@example.com,555-0100"));
            Assert.Contains(lines, l => l.StartsWith("Bert,Jones,Oslo,Norway,2 Fjord Rd,bert@example.org,555-0199"));
        }

        [Fact]
        public void IcsWritesAFileForEachCalendarItem()
        {
            string folder = Run.Folder("ics");
            // A Zimbra-style event: times in a TZID, and a reminder whose text is not the event's.
            string zimbra = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nSUMMARY:Team sync\r\nDTSTART;TZID=\"Europe/Berlin\":20240312T140000\r\n" +
                "DTEND;TZID=\"Europe/Berlin\":20240312T150000\r\nBEGIN:VALARM\r\nDESCRIPTION:Reminder\r\nEND:VALARM\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
            string archive = Run.Archive(folder, "icsuser", Folders, new Dictionary<string, string> { { "Calendar/3.ics", zimbra } });

            Assert.Equal(0, Run.Main("ICS", folder + "/out", archive));

            string calendar = folder + "/out/ICS/icsuser/";
            List<string> files = Run.Files(calendar);
            Assert.Equal(new List<string> { "Calendar/Calendar(0).ics", "Calendar/Calendar(1).ics", "Calendar/Calendar(2).ics" }, files);
            List<string> texts = files.Select(f => File.ReadAllText(calendar + f)).ToList();
            Func<int, string> utc = hour => new DateTime(2024, 3, 5, hour, 0, 0).ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'");
            Assert.Contains("SUMMARY:Standup\r\n", texts[0]);
            Assert.Contains("DTSTART:" + utc(10) + "\r\nDTEND:" + utc(11) + "\r\n", texts[0]);
            string review = Assert.Single(texts, t => t.Contains("SUMMARY:Project review\r\n"));
            Assert.Contains("DTSTART:20240312T140000Z\r\nDTEND:20240312T150000Z\r\n", review);
            Assert.Contains("DESCRIPTION:Review the project plan\r\n", review);
            string sync = Assert.Single(texts, t => t.Contains("SUMMARY:Team sync\r\n"));
            Assert.Contains("DTSTART:20240312T130000Z\r\nDTEND:20240312T140000Z\r\n", sync);
            Assert.Contains("DESCRIPTION:\r\n", sync);
        }

        [Fact]
        public void VcfWritesAFileForEachContact()
        {
            string folder = Run.Folder("vcf");
            string archive = Run.Archive(folder, "vcfuser", Folders);

            Assert.Equal(0, Run.Main("VCF", folder + "/out", archive));

            string contacts = folder + "/out/VCF/vcfuser/";
            Assert.Equal(new List<string> { "Contacts/Anna Smith.vcf", "Contacts/Bert Jones.vcf" }, Run.Files(contacts));
            string vcard = Encoding.UTF8.GetString(File.ReadAllBytes(contacts + "Contacts/Anna Smith.vcf"));
            Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Anna Smith\r\nN:Smith;Anna;;;\r\n", vcard, StringComparison.Ordinal);
            Assert.Contains("EMAIL;TYPE=INTERNET:anna@example.com\r\n", vcard);
            Assert.Contains("TEL;TYPE=WORK:555-0100", vcard);
            Assert.Contains("ORG:Acme\r\nTITLE:Engineer\r\n", vcard);
        }
    }
}
