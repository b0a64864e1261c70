/*
 * Runs the program end to end for the CSV, ICS and VCF exports. Each test builds an archive for
 * one user in a fresh folder, calls Run.Main with the format, an output folder and the archive,
 * and then reads what was written under out/FORMAT/user. Friends supplies contacts in their raw
 * metadata form together with one damaged item in a folder named by its caller, and
 * AssertBrokenFolderReported checks the message boxes that such a run collects. Where the expected
 * times depend on the machine's zone, they are computed from local time at test time, so the
 * assertions hold on any machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class CsvIcsVcfTests
    {
        /// <summary>
        /// Folder names handed to Run.Archive by the three tests that use the stock sample items;
        /// each test then checks only the output of the folder its format exports.
        /// </summary>
        private static readonly string[] Folders = { "Contacts", "Calendar", "Inbox" };

        [Fact]
        public void CsvWritesALineForEachContact()
        {
            string folder = Run.Folder("csv");
            string archive = Run.Archive(folder, "csvuser", Folders);

            Assert.Equal(0, Run.Main("CSV", folder + "/out", archive));

            string[] lines = File.ReadAllLines(folder + "/out/CSV/csvuser/Contacts.csv");
            Assert.Equal("First Name,Last Name,City,Country,Street,Email,Mobile No", lines[0]);
            // The header row plus one line for each contact: two contacts give three lines, so the
            // Calendar and Inbox items add nothing to the CSV.
            Assert.Equal(3, lines.Length);
            // Only the start of each line is checked, so nothing after the mobile number takes
            // part in the match.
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
            // The extra entry is a third calendar item next to the two in the sample folder, which
            // is why three .ics files are expected.
            string archive = Run.Archive(folder, "icsuser", Folders, new Dictionary<string, string> { { "Calendar/3.ics", zimbra } });

            Assert.Equal(0, Run.Main("ICS", folder + "/out", archive));

            string calendar = folder + "/out/ICS/icsuser/";
            List<string> files = Run.Files(calendar);
            // Files are numbered from (0). Only the first is picked by index; the other two are
            // found by their summaries with Assert.Single, so their order does not matter.
            Assert.Equal(new List<string> { "Calendar/Calendar(0).ics", "Calendar/Calendar(1).ics", "Calendar/Calendar(2).ics" }, files);
            List<string> texts = files.Select(f => File.ReadAllText(calendar + f)).ToList();
            // The Standup times carry no zone and are read as local time, so the expected value is
            // converted here on the test machine: at UTC+1, 10:00 local becomes 09:00Z.
            Func<int, string> utc = hour => new DateTime(2024, 3, 5, hour, 0, 0).ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'");
            Assert.Contains("SUMMARY:Standup\r\n", texts[0]);
            Assert.Contains("DTSTART:" + utc(10) + "\r\nDTEND:" + utc(11) + "\r\n", texts[0]);
            string review = Assert.Single(texts, t => t.Contains("SUMMARY:Project review\r\n"));
            // These expected times are fixed UTC values that do not depend on the machine's zone.
            Assert.Contains("DTSTART:20240312T140000Z\r\nDTEND:20240312T150000Z\r\n", review);
            Assert.Contains("DESCRIPTION:Review the project plan\r\n", review);
            string sync = Assert.Single(texts, t => t.Contains("SUMMARY:Team sync\r\n"));
            // The TZID times are shifted to UTC: Europe/Berlin is one hour ahead of UTC in March,
            // before summer time, so 14:00 becomes 13:00Z and 15:00 becomes 14:00Z.
            Assert.Contains("DTSTART:20240312T130000Z\r\nDTEND:20240312T140000Z\r\n", sync);
            // The event's DESCRIPTION is empty: the DESCRIPTION inside VALARM belongs to the
            // reminder and must not be taken as the event's.
            Assert.Contains("DESCRIPTION:\r\n", sync);
        }

        [Fact]
        public void VcfWritesAFileForEachContact()
        {
            string folder = Run.Folder("vcf");
            string archive = Run.Archive(folder, "vcfuser", Folders);

            Assert.Equal(0, Run.Main("VCF", folder + "/out", archive));

            string contacts = folder + "/out/VCF/vcfuser/";
            // One card for each contact, named by its full name.
            Assert.Equal(new List<string> { "Contacts/Anna Smith.vcf", "Contacts/Bert Jones.vcf" }, Run.Files(contacts));
            // Decoding the raw bytes keeps any byte-order mark, which File.ReadAllText would drop,
            // so the ordinal StartsWith below also requires the card to begin directly with
            // BEGIN:VCARD and CRLF line ends.
            string vcard = Encoding.UTF8.GetString(File.ReadAllBytes(contacts + "Contacts/Anna Smith.vcf"));
            Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Anna Smith\r\nN:Smith;Anna;;;\r\n", vcard, StringComparison.Ordinal);
            Assert.Contains("EMAIL;TYPE=INTERNET:anna@example.com\r\n", vcard);
            Assert.Contains("TEL;TYPE=CELL:555-0100", vcard);
            Assert.Contains("ORG:Acme\r\nTITLE:Engineer\r\n", vcard);
        }

        // Plain contacts as the export holds them: keys near the start and past the middle of the
        // text, digits in an address, a contact with no first name, two of the same name; and a
        // truncated .meta in a folder of its own.
        private static Dictionary<string, string> Friends(string broken)
        {
            // Each metadata value is a length-prefixed dictionary under flds: 11:+4755512345
            // yields those eleven characters, and 8:jobTitle starts the next key. The broken
            // argument sets both the folder and the damage: a name ending in .ics gets a calendar
            // cut off inside DTSTART, and any other name gets a .meta whose JSON ends inside its
            // metadata.
            return new Dictionary<string, string>
            {
                { "Friends/1.meta", "{\"subject\": \"Carl Larsen\", \"metadata\": \"d4:fldsd11:homeCountry6:Norway9:firstName4:Carl8:lastName6:Larsen" +
                    "10:homeStreet12:3 Bryggen St11:mobilePhone11:+47555123458:jobTitle7:Captain5:email18:carl99@example.net8:homeCity6:Bergen4:note6:friende4:vers1:1e\"}" },
                { "Friends/2.meta", "{\"subject\": \"Berg\", \"metadata\": \"d4:fldsd8:lastName4:Berg5:email15:berg@example.no8:homeCity4:Oslo11:homeCountry6:Norway4:note3:newe4:vers1:1e\"}" },
                { "Friends/3.meta", "{\"subject\": \"Dana Moe\", \"metadata\": \"d4:fldsd9:firstName4:Dana8:lastName3:Moe5:email16:dana@example.com4:note4:worke4:vers1:1e\"}" },
                { "Friends/4.meta", "{\"subject\": \"Dana Moe\", \"metadata\": \"d4:fldsd9:firstName4:Dana8:lastName3:Moe5:email14:dana@moe.homes4:note4:homee4:vers1:1e\"}" },
                { broken, broken.EndsWith(".ics") ? "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nSUMMARY:Lunch\r\nDTSTART:2024" : "{\"subject\": \"Eva Holm\", \"metadata\": \"d4:fldsd9:firstN" },
            };
        }

        private static void AssertBrokenFolderReported(List<string> boxes)
        {
            // The failed folder must be named in an error box, and the run must then not claim
            // success. The callers still expect exit code 0.
            Assert.Contains(boxes, b => b.StartsWith("ZIMBRA Export: Broken could not be fully converted: "));
            Assert.DoesNotContain(boxes, b => b.Contains("Conversion Done Successfully!"));
        }

        [Fact]
        public void CsvReadsEachFieldWhereverItSits()
        {
            string folder = Run.Folder("csv_fields");
            // No stock folders: the archive holds only the Friends entries and the broken one.
            string archive = Run.Archive(folder, "csv_fields", new string[0], Friends("Broken/1.meta"));
            List<string> boxes = new List<string>();

            // Naming Friends and Broken limits the export to those two folders; Broken fails
            // without stopping Friends.
            Assert.Equal(0, Run.Main(boxes, "CSV", folder + "/out", archive, "Friends", "Broken"));

            string[] lines = File.ReadAllLines(folder + "/out/CSV/csv_fields/Friends.csv");
            // The header plus all four Friends contacts, the two with the same name included.
            Assert.Equal(5, lines.Length);
            Assert.Contains("Carl,Larsen,Bergen,Norway,3 Bryggen St,carl99@example.net,+4755512345", lines);
            // A field missing from the metadata comes out as Not Available, while a missing first
            // name leaves the first column empty.
            Assert.Contains(",Berg,Oslo,Norway,Not Available,berg@example.no,Not Available", lines);
            Assert.Contains("Dana,Moe,Not Available,Not Available,Not Available,dana@example.com,Not Available", lines);
            AssertBrokenFolderReported(boxes);
        }

        [Fact]
        public void VcfReadsEachFieldAndNumbersASecondContactOfTheSameName()
        {
            string folder = Run.Folder("vcf_fields");
            string archive = Run.Archive(folder, "vcf_fields", new string[0], Friends("Broken/1.meta"));
            List<string> boxes = new List<string>();

            Assert.Equal(0, Run.Main(boxes, "VCF", folder + "/out", archive, "Friends", "Broken"));

            string contacts = folder + "/out/VCF/vcf_fields/Friends/";
            // A contact with no first name gets a file name that starts with a space, and the
            // second contact of a repeated name gets (1).
            Assert.Equal(new List<string> { " Berg.vcf", "Carl Larsen.vcf", "Dana Moe(1).vcf", "Dana Moe.vcf" }, Run.Files(contacts));
            string carl = File.ReadAllText(contacts + "Carl Larsen.vcf");
            Assert.Contains("EMAIL;TYPE=INTERNET:carl99@example.net\r\n", carl);
            Assert.Contains("TEL;TYPE=CELL:+4755512345\r\n", carl);
            // The address parts may be joined by any non-word characters, so only their order is
            // fixed: city, street, country.
            Assert.Matches(@"ADR;TYPE=HOME:;;Bergen\W+3 Bryggen St\W+Norway;", carl);
            Assert.Contains("EMAIL;TYPE=INTERNET:berg@example.no\r\n", File.ReadAllText(contacts + " Berg.vcf"));
            // The emails are sorted before the comparison, so it does not matter which same-name
            // contact got the plain file name.
            Assert.Equal(new[] { "dana@example.com", "dana@moe.homes" }, new[] { "Dana Moe.vcf", "Dana Moe(1).vcf" }
                .Select(f => Regex.Match(File.ReadAllText(contacts + f), "EMAIL;TYPE=INTERNET:(.*)\r\n").Groups[1].Value).OrderBy(e => e));
            AssertBrokenFolderReported(boxes);
        }

        [Fact]
        public void IcsReadsTheTimesOfARecordThatStartsWithThem()
        {
            string folder = Run.Folder("ics_times");
            // This time the broken item is a calendar file cut off mid-line, so a failed folder is
            // also checked for .ics input.
            Dictionary<string, string> extra = Friends("Broken/2.ics");
            // DTEND comes before DTSTART and the record starts with them, with no BEGIN line, so
            // the times have to be found by key and not by position.
            extra.Add("Events/1.meta", "{\"subject\": \"Dentist\", \"metadata\": \"DTEND;TZID=Europe/Oslo:20240307T090000\\nDTSTART;TZID=Europe/Oslo:20240307T083000\\n\"}");
            string archive = Run.Archive(folder, "ics_times", new string[0], extra);
            List<string> boxes = new List<string>();

            Assert.Equal(0, Run.Main(boxes, "ICS", folder + "/out", archive, "Events", "Broken"));

            string ics = File.ReadAllText(folder + "/out/ICS/ics_times/Events/Events(0).ics");
            // The expected values treat 08:30 and 09:00 as local times converted to UTC, so the
            // assertion holds in any machine zone.
            Func<int, int, string> utc = (hour, minute) => new DateTime(2024, 3, 7, hour, minute, 0).ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'");
            Assert.Contains("DTSTART:" + utc(8, 30) + "\r\nDTEND:" + utc(9, 0) + "\r\n", ics);
            AssertBrokenFolderReported(boxes);
        }
    }
}
