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
        private static readonly string[] Folders = { "Inbox", "Tasks", "Contacts", "Calendar" };

        /// <summary>
        /// The items of the PST files, each as its folder and its Subject, SUMMARY or FN, sorted.
        /// </summary>
        private static List<string> Items(string folder, params string[] psts)
        {
            return psts.SelectMany(pst => Regex.Matches(File.ReadAllText(Path.Combine(folder, "PST", pst)),
                    @"^Folder: ([^\r\n]*)\r\n(?:[^\r\n]*\r\n)*?(?:Subject: |SUMMARY:|FN:)([^\r\n]*)", RegexOptions.Multiline).Cast<Match>())
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).OrderBy(s => s, StringComparer.Ordinal).ToList();
        }

        [Fact]
        public void PstHoldsEveryItemInItsFolder()
        {
            string folder = Run.Folder("pst");
            string archive = Run.Archive(folder, "pstuser", Folders,
                new Dictionary<string, string> { ["Inbox/Sub/1.eml"] = "From: eve@example.com\r\nDate: Mon, 04 Mar 2024 08:00:00 +0000\r\nSubject: Nested\r\n\r\nHi\r\n" });

            Assert.Equal(0, Run.Main("PST", folder + "/out", archive, "Inbox", "Tasks", "Contacts", "Calendar", "Inbox\\Sub"));

            Assert.Equal(new List<string> { "PST/pstuser.pst" }, Run.Files(folder + "/out"));
            Assert.Equal(new List<string> { @"\Calendar Standup", @"\Calendars Project review", @"\Contacts Anna Smith", @"\Contacts Bert Jones",
                @"\Inbox Lunch plans", @"\Inbox Lunch plans", @"\Inbox Quarterly report", @"\Inbox\Sub Nested", @"\Tasks Pay rent", @"\Tasks Renew passport" },
                Items(folder + "/out", "pstuser.pst"));
            Assert.Contains("filename=report.txt", File.ReadAllText(folder + "/out/PST/pstuser.pst"));
        }

        [Fact]
        public void PstSeparateWritesOnePstAnArchive()
        {
            string folder = Run.Folder("pstseparate");
            string first = Run.Archive(folder, "sepuser1", Folders);
            string second = Run.Archive(folder, "sepuser2", new[] { "Sent" });

            Assert.Equal(0, Run.Main("PST_SEPARATE", folder + "/out", first, second));

            Assert.Equal(new List<string> { "PST/sepuser1.pst", "PST/sepuser2.pst" }, Run.Files(folder + "/out"));
            Assert.Equal(new List<string> { @"\Calendars Project review", @"\Calendars Standup", @"\Contacts Anna Smith", @"\Contacts Bert Jones",
                @"\Inbox Lunch plans", @"\Inbox Lunch plans", @"\Inbox Quarterly report", @"\Tasks Pay rent", @"\Tasks Renew passport" },
                Items(folder + "/out", "sepuser1.pst"));
            Assert.Contains("filename=report.txt", File.ReadAllText(folder + "/out/PST/sepuser1.pst"));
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
            string archive = Run.Archive(folder, "splituser", new[] { "Briefcase" }, Enumerable.Range(1, 3).ToDictionary(i => "Big/" + i + ".eml",
                i => "From: eve@example.com\r\nDate: Mon, 04 Mar 2024 08:00:00 +0000\r\nSubject: Big " + i + "\r\n\r\n" + new string('b', 11000) + "\r\n"));

            Assert.Equal(0, Run.Main(format, folder + "/out", archive, "split_size=0.01 MB"));

            Assert.Equal(psts.Select(pst => "PST/" + pst).ToList(), Run.Files(folder + "/out"));
            Assert.Equal(new List<string> { @"\Big Big 1", @"\Big Big 2", @"\Big Big 3", @"\Briefcase notes.txt", @"\Briefcase report.pdf" },
                Items(folder + "/out", psts));
        }
    }
}
