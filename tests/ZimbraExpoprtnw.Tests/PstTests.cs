/*
 * Tests the PST and PST_SEPARATE exports through Run.Archive and Run.Main, then reads the written
 * .pst files back as plain text. Items matches each item's folder line and the first Subject,
 * SUMMARY or FN line after it with one regex, then sorts the results ordinally, so the lists don't
 * depend on write order. The tests cover folder placement, one output per archive, size splitting,
 * bencoded metadata and error reporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class PstTests
    {
        /// <summary>
        /// These are the data folders that the first two tests and the metadata test put into their
        /// archives.
        /// </summary>
        private static readonly string[] Folders = { "Inbox", "Tasks", "Contacts", "Calendar" };

        /// <summary>
        /// The items of the PST files, each as its folder and its Subject, SUMMARY or FN, sorted.
        /// </summary>
        private static List<string> Items(string folder, params string[] psts)
        {
            // The regex matches "Folder:" at a line start, then lazily skips whole CRLF-ended
            // lines up to the nearest Subject:, SUMMARY: or FN: line. Lines must end in CRLF for
            // anything to match. For example, "Folder: \Inbox\Sub" followed later by "Subject:
            // Nested" gives "\Inbox\Sub Nested".
            return psts.SelectMany(pst => Regex.Matches(File.ReadAllText(Path.Combine(folder, "PST", pst)),
                    @"^Folder: ([^\r\n]*)\r\n(?:[^\r\n]*\r\n)*?(?:Subject: |SUMMARY:|FN:)([^\r\n]*)", RegexOptions.Multiline).Cast<Match>())
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).OrderBy(s => s, StringComparer.Ordinal).ToList();
        }

        [Fact]
        public void PstHoldsEveryItemInItsFolder()
        {
            string folder = Run.Folder("pst");
            string archive = Run.Archive(folder, "pstuser", Folders, new Dictionary<string, string>
            {
                ["Inbox/Sub/1.eml"] = "From: eve@example.com\r\nDate: Mon, 04 Mar 2024 08:00:00 +0000\r\nSubject: Nested\r\n\r\nHi\r\n",
                ["Briefcase/1.meta"] = "{\"subject\": \"minutes.txt\", \"date\": \"1709633700000\", \"sender\": \"alice@example.com\", \"metadata\": \"x\", \"Path\": \"/Briefcase/minutes.txt\"}",
                ["Briefcase/minutes.txt"] = "Minutes of the March meeting.\n",
            });

            // "Inbox\Sub" names the nested folder that holds the extra mail at Inbox/Sub/1.eml.
            Assert.Equal(0, Run.Main("PST", folder + "/out", archive, "Inbox", "Tasks", "Contacts", "Calendar", "Inbox\\Sub", "Briefcase"));

            Assert.Equal(new List<string> { "PST/pstuser.pst" }, Run.Files(folder + "/out"));
            // Under PST, the two calendar items land in \Calendar and \Calendars; under
            // PST_SEPARATE, the next test puts both in \Calendars.
            Assert.Equal(new List<string> { @"\Briefcase minutes.txt", @"\Calendar Standup", @"\Calendars Project review", @"\Contacts Anna Smith", @"\Contacts Bert Jones",
                @"\Inbox Lunch plans", @"\Inbox Lunch plans", @"\Inbox Quarterly report", @"\Inbox\Sub Nested", @"\Tasks Pay rent", @"\Tasks Renew passport" },
                Items(folder + "/out", "pstuser.pst"));
            // Attachments are found by their MIME filename parameter, which appears as text in the
            // file.
            Assert.Contains("filename=report.txt", File.ReadAllText(folder + "/out/PST/pstuser.pst"));
            Assert.Contains("filename=minutes.txt", File.ReadAllText(folder + "/out/PST/pstuser.pst"));
        }

        [Fact]
        public void PstSeparateWritesOnePstAnArchive()
        {
            string folder = Run.Folder("pstseparate");
            string first = Run.Archive(folder, "sepuser1", Folders, new Dictionary<string, string>
            {
                ["Briefcase/1.meta"] = "{\"subject\": \"minutes.txt\", \"date\": \"1709633700000\", \"sender\": \"alice@example.com\", \"metadata\": \"x\", \"Path\": \"/Briefcase/minutes.txt\"}",
                ["Briefcase/minutes.txt"] = "Minutes of the March meeting.\n",
            });
            string second = Run.Archive(folder, "sepuser2", new[] { "Sent" });

            // Two archives are passed, and each gets its own PST named after it.
            Assert.Equal(0, Run.Main("PST_SEPARATE", folder + "/out", first, second));

            Assert.Equal(new List<string> { "PST/sepuser1.pst", "PST/sepuser2.pst" }, Run.Files(folder + "/out"));
            Assert.Equal(new List<string> { @"\Briefcase minutes.txt", @"\Calendars Project review", @"\Calendars Standup", @"\Contacts Anna Smith", @"\Contacts Bert Jones",
                @"\Inbox Lunch plans", @"\Inbox Lunch plans", @"\Inbox Quarterly report", @"\Tasks Pay rent", @"\Tasks Renew passport" },
                Items(folder + "/out", "sepuser1.pst"));
            Assert.Contains("filename=report.txt", File.ReadAllText(folder + "/out/PST/sepuser1.pst"));
            Assert.Contains("filename=minutes.txt", File.ReadAllText(folder + "/out/PST/sepuser1.pst"));
            Assert.Equal(new List<string> { @"\Sent Re: Quarterly report" }, Items(folder + "/out", "sepuser2.pst"));
        }

        // Sizes are compared in MB to two decimals: each 11 KB mail fills a PST of 0.01 MB, so the
        // next mail, or the Briefcase items after them, go to a new numbered PST.
        [Theory]
        [InlineData("PST", "Belvoto(3).pst", "Belvoto_Converted_PST(1).pst", "Belvoto_Converted_PST(2).pst", "splituser.pst")]
        [InlineData("PST_SEPARATE", "splituser(1).pst", "splituser(2).pst", "splituser(3).pst", "splituser.pst")]
        public void SplitSizeStartsNumberedPstsAndLosesNothing(string format, params string[] psts)
        {
            string folder = Run.Folder("pstsplit");
            // The archive holds three mails of over 11,000 bytes each in a Big folder, plus the
            // Briefcase data folder.
            string archive = Run.Archive(folder, "splituser", new[] { "Briefcase" }, Enumerable.Range(1, 3).ToDictionary(i => "Big/" + i + ".eml",
                i => "From: eve@example.com\r\nDate: Mon, 04 Mar 2024 08:00:00 +0000\r\nSubject: Big " + i + "\r\n\r\n" + new string('b', 11000) + "\r\n"));

            Assert.Equal(0, Run.Main(format, folder + "/out", archive, "split_size=0.01 MB"));

            // Under PST the overflow files are named Belvoto(3) and Belvoto_Converted_PST(n),
            // while PST_SEPARATE numbers them after the archive; the test pins both naming
            // schemes.
            Assert.Equal(psts.Select(pst => "PST/" + pst).ToList(), Run.Files(folder + "/out"));
            // Items reads all the split files together, so every item must appear exactly once
            // across them.
            Assert.Equal(new List<string> { @"\Big Big 1", @"\Big Big 2", @"\Big Big 3", @"\Briefcase notes.txt", @"\Briefcase report.pdf" },
                Items(folder + "/out", psts));
        }

        // The metadata is bencoded: each key and value is preceded by its length and the keys are
        // sorted, so the end time (et) comes before the start time (st).
        [Theory]
        [InlineData("PST", @"\Calendar")]
        [InlineData("PST_SEPARATE", @"\Calendars")]
        public void PstReadsTasksContactsAndCalendarMetadataWhereverTheirKeysSit(string format, string calendars)
        {
            string folder = Run.Folder("pst_meta_" + format);
            // Each bencoded string carries its length: "5:start" is a 5-byte key, and
            // "27:DTSTART;VALUE=DATE:20240401" is its 27-character value. "d" opens a dictionary
            // and "e" closes it.
            string archive = Run.Archive(folder, "pst_meta_" + format, new[] { "Contacts" }, new Dictionary<string, string>
            {
                ["Tasks/1.meta"] = "{\"subject\": \"File taxes\", \"metadata\": \"d4:todod5:start27:DTSTART;VALUE=DATE:202404013:due23:DUE;VALUE=DATE:20240430ee\"}",
                ["Contacts/3.meta"] = "{\"subject\": \"Christiansen\", \"metadata\": \"d4:fldsd7:company21:Nordic Shipping Group8:jobTitle15:Logistics Chief"
                    + "8:lastName12:Christiansen10:homeStreet14:Havnegade 12 B5:email20:info@christiansen.dk11:mobilePhone8:555-0100ee\"}",
                ["Calendar/1.meta"] = "{\"subject\": \"Standup\", \"metadata\": \"d2:et34:TZID=Europe/Berlin:20240305T1100002:st34:TZID=Europe/Berlin:20240305T100000"
                    + "4:desc15:Daily team sync1:ni1ee\"}",
                ["Calendar/2.meta"] = "{\"subject\": \"Review\", \"metadata\": \"d2:et34:TZID=Europe/Berlin:20240306T1500002:st34:TZID=Europe/Berlin:20240306T140000e\"}",
            });

            // No folder names are passed, so the test relies on the default choice of folders.
            Assert.Equal(0, Run.Main(format, folder + "/out", archive));

            // The calendar folder is given by the parameter. The double space comes from the
            // expected FN value starting with a space; that contact's metadata has a last name but
            // no first name.
            Assert.Equal(new List<string> { calendars + " Review", calendars + " Standup", @"\Contacts  Christiansen", @"\Contacts Anna Smith", @"\Contacts Bert Jones", @"\Tasks File taxes" },
                Items(folder + "/out", "pst_meta_" + format + ".pst"));
            string pst = File.ReadAllText(folder + "/out/PST/pst_meta_" + format + ".pst");
            // The e-mail and mobile number must be written as consecutive vCard lines, with the
            // number typed WORK.
            Assert.Contains("EMAIL;TYPE=INTERNET:info@christiansen.dk\r\nTEL;TYPE=WORK:555-0100\r\n", pst);
            // The TZID prefix is dropped, and DTSTART comes before DTEND even though the metadata
            // lists et first.
            Assert.Contains("DTSTART:20240305T100000\r\nDTEND:20240305T110000\r\n", pst);
            Assert.Contains("DTSTART:20240306T140000\r\nDTEND:20240306T150000\r\n", pst);
            Assert.Contains("DTSTART;VALUE=DATE:20240401\r\nDUE;VALUE=DATE:20240430\r\n", pst);
        }

        // A .meta that is not JSON ends its folder, and a mail whose subject is too long for a file
        // name can't be saved: each is reported, the success message is not shown, and the mails
        // after the failed one are kept.
        [Theory]
        [InlineData("PST")]
        [InlineData("PST_SEPARATE")]
        public void PstReportsWhatFailsAndShowsNoSuccess(string format)
        {
            string folder = Run.Folder("pst_fail_" + format);
            string archive = Run.Archive(folder, "pst_fail_" + format, new[] { "Inbox" }, new Dictionary<string, string>
            {
                ["Inbox/0.eml"] = "From: eve@example.com\r\nDate: Mon, 04 Mar 2024 08:00:00 +0000\r\nSubject: "
                    + string.Join(" ", Enumerable.Repeat("Weekly status of the migration project", 8)) + "\r\n\r\nHi\r\n",
                ["Tasks/1.meta"] = "File taxes by April",
            });
            List<string> boxes = new List<string>();

            // The exit code stays 0 even though both items fail.
            Assert.Equal(0, Run.Main(boxes, format, folder + "/out", archive));

            // Exactly two boxes appear, both errors, and there is no success box.
            Assert.Equal(2, boxes.Count);
            // The mail is reported by its file name, and the task's failure by its folder's name.
            Assert.Contains(boxes, b => b.StartsWith("ZIMBRA Export: 0.eml could not be fully converted: "));
            Assert.Contains(boxes, b => b.StartsWith("ZIMBRA Export: Tasks could not be fully converted: "));
            // Inbox keeps its three data mails, the too-long mail is absent, and Tasks contributes
            // no item.
            Assert.Equal(new List<string> { @"\Inbox Lunch plans", @"\Inbox Lunch plans", @"\Inbox Quarterly report" },
                Items(folder + "/out", "pst_fail_" + format + ".pst"));
        }
    }
}
