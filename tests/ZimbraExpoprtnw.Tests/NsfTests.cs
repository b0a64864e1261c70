using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class NsfTests
    {
        /// <summary>
        /// The one saved document of the Notes stand-in's database text holding text, with the
        /// folder line that names it.
        /// </summary>
        private static string Document(string database, string text)
        {
            return Regex.Matches(File.ReadAllText(database), @"^Document (\w+)\n(  .*\n)*End\n(Folder .*: \1\n)?", RegexOptions.Multiline)
                .Cast<Match>().Single(m => m.Value.Contains(text)).Value;
        }

        [Fact]
        public void NsfWritesMailTasksAndAppointmentsOfEveryFolder()
        {
            string folder = Run.Folder("nsf");
            // A calendar entry kept in Inbox, a folder after Calendar, is not an appointment.
            string archive = Run.Archive(folder, "nsfuser", new[] { "Calendar", "Inbox", "Sent", "Tasks" },
                new Dictionary<string, string> { { "Inbox/4.meta", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Calendar", "1.meta")).Replace("Standup", "Kept") } });

            Assert.Equal(0, Run.Main("NSF", folder + "/out", archive));

            string database = folder + "/out/NSF/nsfuser.nsf";
            Assert.Equal(new List<string> { "NSF/nsfuser.nsf" }, Run.Files(folder + "/out"));
            Assert.Equal(4, Regex.Matches(File.ReadAllText(database), "Item Form: Message").Count);
            string report = Document(database, "Header Subject: Quarterly report");
            Assert.Contains("Item Form: Message", report);
            Assert.Contains("Header From: Alice Smith <alice@example.com>", report);
            Assert.Contains("Header SendTo: Bob <bob@example.com>", report);
            Assert.Contains("Item PostedDate: 2024-03-05", report);
            // The body is the mail's own, with no header block before it.
            Assert.Contains("<body><pre>Please find the report attached.", report);
            Assert.Contains("File report.txt 27 bytes", report);
            Assert.Contains("\nFolder Inbox: ", report);
            Assert.Contains("\nFolder Sent: ", Document(database, "Header Subject: Re: Quarterly report"));
            Assert.Contains("Header StartDate: ", Document(database, "Header Subject: Pay rent"));
            string review = Document(database, "Header Subject: Project review");
            Assert.Contains("Item Form: Appointment", review);
            Assert.Contains("Header StartDate: " + new DateTime(2024, 3, 12, 14, 0, 0, DateTimeKind.Utc).ToLocalTime() + "\n", review);
            Assert.Contains("Header DueDate: " + new DateTime(2024, 3, 12, 15, 0, 0, DateTimeKind.Utc).ToLocalTime() + "\n", review);
            Assert.Contains("Item Form: Appointment", Document(database, "Header Subject: Standup"));
        }

        [Fact]
        public void NsfSeparateWritesOneDatabaseAnArchiveWithEveryFolder()
        {
            string folder = Run.Folder("nsfseparate");
            string first = Run.Archive(folder, "sepa", new[] { "Inbox", "Sent" });
            string second = Run.Archive(folder, "sepb", new[] { "Sent" });

            Assert.Equal(0, Run.Main("NSF_SEPARATE", folder + "/out", first, second));

            Assert.Equal(new List<string> { "NSF/sepa.nsf", "NSF/sepb.nsf" }, Run.Files(folder + "/out"));
            Assert.Equal(4, Regex.Matches(File.ReadAllText(folder + "/out/NSF/sepa.nsf"), "Item Form: Message").Count);
            string report = Document(folder + "/out/NSF/sepa.nsf", "Header Subject: Quarterly report");
            Assert.Contains("File report.txt 27 bytes", report);
            Assert.Contains("\nFolder Inbox: ", report);
            Assert.Contains("\nFolder Sent: ", Document(folder + "/out/NSF/sepa.nsf", "Header Subject: Re: Quarterly report"));
            Assert.Contains("\nFolder Sent: ", Document(folder + "/out/NSF/sepb.nsf", "Header Subject: Re: Quarterly report"));
        }

        [Fact]
        public void NsfSeparateKeepsEveryMailWhenALaterFolderSplitsAgain()
        {
            string folder = Run.Folder("nsfsplit");
            // Mails of about 4 KB: with split_size 0.01 MB each database holds two of them.
            Dictionary<string, string> mails = new[] { "Inbox/1.eml", "Inbox/2.eml", "Inbox/3.eml", "Sent/1.eml", "Sent/2.eml" }.ToDictionary(name => name,
                name => "From: ann@corp.test\r\nTo: bob@corp.test\r\nSubject: " + name.Replace("/", " ") + "\r\nDate: Tue, 05 Mar 2024 10:15:00 +0000\r\n\r\n" + new string('x', 4000) + "\r\n");
            string archive = Run.Archive(folder, "split", new string[0], mails);

            Assert.Equal(0, Run.Main("NSF_SEPARATE", folder + "/out", archive, "split_size=0.01 MB"));

            List<string> databases = Run.Files(folder + "/out");
            Assert.Equal(new List<string> { "NSF/split(1).nsf", "NSF/split(2).nsf", "NSF/split.nsf" }, databases);
            Assert.Equal(5, databases.Sum(database => Regex.Matches(File.ReadAllText(folder + "/out/" + database), "Item Form: Message").Count));
        }

        [Fact]
        public void NsfContactsWritesADocumentAContact()
        {
            string folder = Run.Folder("nsfcontacts");
            string archive = Run.Archive(folder, "contuser", new[] { "Contacts", "Inbox" });

            Assert.Equal(0, Run.Main("NSF_CONTACTS", folder + "/out", archive));

            string database = folder + "/out/NSF/contacts.nsf";
            Assert.Equal(new List<string> { "NSF/contacts.nsf" }, Run.Files(folder + "/out"));
            Assert.Contains("Header LastName: Jones", Document(database, "Header FirstName: Bert"));
            string anna = Document(database, "Header FirstName: Anna");
            foreach (string header in new[] { "LastName: Smith", "JobTitle: Engineer", "CompanyName: Acme", "MailAddress: anna@example.com", "StreetAddress: 1 Main St", "Country: France", "City: Lyon" })
            {
                Assert.Contains("Header " + header + "\n", anna);
            }
            Assert.Contains("\nFolder Contacts: ", anna);
        }

        [Fact]
        public void NsfWithoutTemplatesSaysNotesIsMissingAndWritesNothing()
        {
            string folder = Run.Folder("nsfnotemplate");
            string archive = Run.Archive(folder, "notmpl", new[] { "Inbox" });
            Directory.CreateDirectory(folder + "/notesdata");
            List<string> boxes = new List<string>();

            string data = Environment.GetEnvironmentVariable("NOTES_DATA");
            Environment.SetEnvironmentVariable("NOTES_DATA", folder + "/notesdata");
            try
            {
                Assert.Equal(0, Run.Main(boxes, "NSF", folder + "/out", archive));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NOTES_DATA", data);
            }

            // Only the box of the missing Notes; no completion box.
            Assert.Equal(new[] { "MBOX Export: Lotus Notes is not properly configured or installed !!" }, boxes);
            Assert.Empty(Run.Files(folder + "/out"));
        }
    }
}
