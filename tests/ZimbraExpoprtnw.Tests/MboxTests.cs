/*
 * Checks the MBOX export. A folder's mails go into one .mbox named after the folder, and the test
 * parses it back with MimeKit; tasks become separate Outlook .msg files next to Tasks.mbox and are
 * read back with MsgReader. The second test shows that a folder whose item cannot be read gets an
 * error box and no success box but still leaves an .mbox file, while the exit code stays 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using MsgReader.Outlook;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class MboxTests
    {
        [Fact]
        public void MboxHoldsEveryMailWithItsPartsAndTasksTheirMsg()
        {
            string folder = Run.Folder("mbox");
            // A Briefcase item with its file, and a task whose dates come first in its metadata.
            string archive = Run.Archive(folder, "mboxuser", new[] { "Inbox", "Tasks" }, new Dictionary<string, string>
            {
                ["Briefcase/1.meta"] = @"{""subject"": ""minutes.txt"", ""date"": ""1709633700000"", ""sender"": ""alice@example.com"", ""metadata"": ""x"", ""Path"": ""/Briefcase/minutes.txt""}",
                ["Briefcase/minutes.txt"] = "Minutes of the March meeting.\n",
                ["Tasks/3.meta"] = @"{""subject"": ""Call the bank"", ""date"": ""1709633700000"", ""Path"": ""/Tasks"", ""metadata"": ""DTSTART;VALUE=DATE:20240305\nDUE;VALUE=DATE:20240312\nSUMMARY:Call the bank""}",
            });
            // Attachments are staged there; the job must make it itself.
            if (Directory.Exists(Path.Combine(Path.GetTempPath(), "ZIMBRA_Attachments")))
            {
                Directory.Delete(Path.Combine(Path.GetTempPath(), "ZIMBRA_Attachments"), true);
            }

            Assert.Equal(0, Run.Main("MBOX", folder + "/out", archive));

            string output = folder + "/out/MBOX/mboxuser/";
            // Tasks holds one .msg for each task, the added one included, numbered after the user
            // name, next to the folder's own .mbox.
            Assert.Equal(new List<string> { "Tasks.mbox", "mboxuser(0).msg", "mboxuser(1).msg", "mboxuser(2).msg" }, Run.Files(output + "Tasks"));
            // The numbering order is not fixed, so the added task is found by its subject among
            // all three.
            List<Storage.Message> tasks = Enumerable.Range(0, 3).Select(n => new Storage.Message(output + "Tasks/mboxuser(" + n + ").msg")).ToList();
            Storage.Message bank = tasks.Single(m => m.Subject == "Call the bank");
            Assert.Equal(MessageType.Task, bank.Type);
            // Only the date part is compared, so the stored time of day does not matter.
            Assert.Equal(new DateTime(2024, 3, 5), bank.Task.StartDate.Value.Date);
            Assert.Equal(new DateTime(2024, 3, 12), bank.Task.DueDate.Value.Date);
            tasks.ForEach(task => task.Dispose());
            List<MimeMessage> mails = new List<MimeMessage>();
            using (Stream stream = File.OpenRead(output + "Inbox/Inbox.mbox"))
            {
                // MimeFormat.Mbox makes the parser split the stream at each From_ line, so each
                // ParseMessage call returns the next mail until the end of the stream.
                MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                while (!parser.IsEndOfStream)
                {
                    mails.Add(parser.ParseMessage());
                }
            }
            // The subjects are sorted so the order of mails in the mbox does not matter; two mails
            // share one subject.
            Assert.Equal(new[] { "Lunch plans", "Lunch plans", "Quarterly report" }, mails.Select(m => m.Subject).OrderBy(s => s));
            MimeMessage report = mails.Single(m => m.Subject == "Quarterly report");
            Assert.Equal("alice@example.com", report.From.Mailboxes.Single().Address);
            // The sent time must come back as 10:15 with a zero offset.
            Assert.Equal(new DateTimeOffset(2024, 3, 5, 10, 15, 0, TimeSpan.Zero), report.Date);
            Assert.Contains("report attached", report.TextBody);
            Assert.Equal("report.txt", Assert.Single(report.Attachments).ContentDisposition.FileName);
            // A Briefcase item carries the file that lies beside its .meta.
            MimePart minutes;
            using (Stream stream = File.OpenRead(output + "Briefcase/Briefcase.mbox"))
            {
                // Briefcase.mbox holds one message, and its only attachment is the file named by
                // the item's Path.
                minutes = (MimePart)Assert.Single(new MimeParser(stream, MimeFormat.Mbox).ParseMessage().Attachments);
            }
            Assert.Equal("minutes.txt", minutes.FileName);
            Assert.Equal("Minutes of the March meeting.\n", new StreamReader(minutes.Content.Open()).ReadToEnd());
        }

        [Fact]
        public void MboxShowsTheFolderThatFailedAndNoSuccess()
        {
            string folder = Run.Folder("mbox_failed");
            // A Briefcase item whose metadata was cut short.
            string archive = Run.Archive(folder, "mbox_failed", new[] { "Inbox" }, new Dictionary<string, string>
            {
                ["Briefcase/1.meta"] = @"{""subject"": ""budget.xlsx"", ""date"": ""1709633700000"", ""sender"": ""alice@exa",
            });
            List<string> boxes = new List<string>();

            Assert.Equal(0, Run.Main(boxes, "MBOX", folder + "/out", archive, "Briefcase", "Inbox"));

            // The truncated .meta makes Briefcase fail, and the error box does not stop Inbox from
            // being exported.
            Assert.Contains(boxes, box => box.StartsWith("ZIMBRA Export: Briefcase could not be fully converted: "));
            Assert.DoesNotContain(boxes, box => box.Contains("Conversion Done Successfully!"));
            // An .mbox is still written for the failed Briefcase folder, next to Inbox's.
            Assert.Equal(new List<string> { "Briefcase/Briefcase.mbox", "Inbox/Inbox.mbox" }, Run.Files(folder + "/out/MBOX/mbox_failed"));
        }
    }
}
