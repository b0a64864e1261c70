using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class MboxTests
    {
        [Fact]
        public void MboxHoldsEveryMailWithItsPartsAndTasksTheirMsg()
        {
            string folder = Run.Folder("mbox");
            string archive = Run.Archive(folder, "mboxuser", new[] { "Inbox", "Tasks" });
            // Attachments are staged there; the job must make it itself.
            if (Directory.Exists(Path.Combine(Path.GetTempPath(), "ZIMBRA_Attachments")))
            {
                Directory.Delete(Path.Combine(Path.GetTempPath(), "ZIMBRA_Attachments"), true);
            }

            Assert.Equal(0, Run.Main("MBOX", folder + "/out", archive));

            string output = folder + "/out/MBOX/mboxuser/";
            Assert.Equal(new List<string> { "Tasks.mbox", "mboxuser(0).msg", "mboxuser(1).msg" }, Run.Files(output + "Tasks"));
            List<MimeMessage> mails = new List<MimeMessage>();
            using (Stream stream = File.OpenRead(output + "Inbox/Inbox.mbox"))
            {
                MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                while (!parser.IsEndOfStream)
                {
                    mails.Add(parser.ParseMessage());
                }
            }
            Assert.Equal(new[] { "Lunch plans", "Lunch plans", "Quarterly report" }, mails.Select(m => m.Subject).OrderBy(s => s));
            MimeMessage report = mails.Single(m => m.Subject == "Quarterly report");
            Assert.Equal("alice@example.com", report.From.Mailboxes.Single().Address);
            Assert.Equal(new DateTimeOffset(2024, 3, 5, 10, 15, 0, TimeSpan.Zero), report.Date);
            Assert.Contains("report attached", report.TextBody);
            Assert.Equal("report.txt", Assert.Single(report.Attachments).ContentDisposition.FileName);
        }
    }
}
