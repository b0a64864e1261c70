/*
 * Checks the NSF exports through the Notes session, whose database file is text: each saved
 * document is a block from a Document line with an id to an End line, and may be followed by a
 * Folder line ending in that id. Document picks out the one block that holds a given line, so each
 * test can check a single mail, task, appointment or contact by its headers. The tests cover one
 * database for an archive (NSF), one or more databases for each archive split by size
 * (NSF_SEPARATE) and a shared contacts.nsf (NSF_CONTACTS). They also cover a second run adding to
 * the databases left, a data folder without templates, and failed folders.
 */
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
            // Multiline makes ^ match at each line start, and the backreference \1 takes a Folder
            // line only when it ends in this document's id. Single fails the test if no document,
            // or more than one, holds the text.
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
            // NSF writes a single database named after the user, and nothing else under out.
            Assert.Equal(new List<string> { "NSF/nsfuser.nsf" }, Run.Files(folder + "/out"));
            // Exactly four documents have the Message form; the Calendar items are not among them.
            Assert.Equal(4, Regex.Matches(File.ReadAllText(database), "Item Form: Message").Count);
            string report = Document(database, "Header Subject: Quarterly report");
            Assert.Contains("Item Form: Message", report);
            Assert.Contains("Header From: Alice Smith <alice@example.com>", report);
            Assert.Contains("Header SendTo: Bob <bob@example.com>", report);
            Assert.Contains("Item PostedDate: 2024-03-05", report);
            // The body is the mail's own, with no header block before it.
            Assert.Contains("<body><pre>Please find the report attached.", report);
            // The attachment is recorded by name and size, and 27 must match the length of the
            // sample file.
            Assert.Contains("File report.txt 27 bytes", report);
            Assert.Contains("\nFolder Inbox: ", report);
            Assert.Contains("\nFolder Sent: ", Document(database, "Header Subject: Re: Quarterly report"));
            Assert.Contains("Header StartDate: ", Document(database, "Header Subject: Pay rent"));
            string review = Document(database, "Header Subject: Project review");
            Assert.Contains("Item Form: Appointment", review);
            // The expected times are UTC values turned to local time and formatted with the
            // current culture, as the database text writes them: in a UTC+1 zone, 14:00Z reads as
            // 15:00.
            Assert.Contains("Header StartDate: " + new DateTime(2024, 3, 12, 14, 0, 0, DateTimeKind.Utc).ToLocalTime() + "\n", review);
            Assert.Contains("Header DueDate: " + new DateTime(2024, 3, 12, 15, 0, 0, DateTimeKind.Utc).ToLocalTime() + "\n", review);
            // The Calendar Standup is an appointment, while its renamed copy in Inbox is not.
            Assert.Contains("Item Form: Appointment", Document(database, "Header Subject: Standup"));
        }

        [Fact]
        public void NsfSeparateWritesOneDatabaseAnArchiveWithEveryFolder()
        {
            string folder = Run.Folder("nsfseparate");
            string first = Run.Archive(folder, "sepa", new[] { "Inbox", "Sent" });
            string second = Run.Archive(folder, "sepb", new[] { "Sent" });

            // Two archives in one call give two databases, one for each archive, named after its
            // user.
            Assert.Equal(0, Run.Main("NSF_SEPARATE", folder + "/out", first, second));

            Assert.Equal(new List<string> { "NSF/sepa.nsf", "NSF/sepb.nsf" }, Run.Files(folder + "/out"));
            // Four Message documents: the three Inbox mails plus the one in Sent.
            Assert.Equal(4, Regex.Matches(File.ReadAllText(folder + "/out/NSF/sepa.nsf"), "Item Form: Message").Count);
            string report = Document(folder + "/out/NSF/sepa.nsf", "Header Subject: Quarterly report");
            Assert.Contains("File report.txt 27 bytes", report);
            Assert.Contains("\nFolder Inbox: ", report);
            Assert.Contains("\nFolder Sent: ", Document(folder + "/out/NSF/sepa.nsf", "Header Subject: Re: Quarterly report"));
            Assert.Contains("\nFolder Sent: ", Document(folder + "/out/NSF/sepb.nsf", "Header Subject: Re: Quarterly report"));

            // A second run into the same folder adds to the databases it left.
            Assert.Equal(0, Run.Main("NSF_SEPARATE", folder + "/out", first, second));
            // The second run appends instead of replacing, so the count doubles from 4 to 8.
            Assert.Equal(8, Regex.Matches(File.ReadAllText(folder + "/out/NSF/sepa.nsf"), "Item Form: Message").Count);
        }

        [Fact]
        public void NsfSeparateKeepsEveryMailWhenALaterFolderSplitsAgain()
        {
            string folder = Run.Folder("nsfsplit");
            // Mails of about 4 KB: with split_size 0.01 MB each database holds two of them.
            Dictionary<string, string> mails = new[] { "Inbox/1.eml", "Inbox/2.eml", "Inbox/3.eml", "Sent/1.eml", "Sent/2.eml" }.ToDictionary(name => name,
                name => "From: ann@corp.test\r\nTo: bob@corp.test\r\nSubject: " + name.Replace("/", " ") + "\r\nDate: Tue, 05 Mar 2024 10:15:00 +0000\r\n\r\n" + new string('x', 4000) + "\r\n");
            string archive = Run.Archive(folder, "split", new string[0], mails);

            // Five mails at two to a database need three databases, and the split begun in Inbox
            // carries on into Sent.
            Assert.Equal(0, Run.Main("NSF_SEPARATE", folder + "/out", archive, "split_size=0.01 MB"));

            List<string> databases = Run.Files(folder + "/out");
            // The names are in ordinal order, where '(' sorts before '.', so split.nsf comes last.
            Assert.Equal(new List<string> { "NSF/split(1).nsf", "NSF/split(2).nsf", "NSF/split.nsf" }, databases);
            // The sum over all the databases only proves that no mail is lost or doubled, not
            // which database holds which mail.
            Assert.Equal(5, databases.Sum(database => Regex.Matches(File.ReadAllText(folder + "/out/" + database), "Item Form: Message").Count));

            // A second run into the same folder adds to the split databases it left.
            Assert.Equal(0, Run.Main("NSF_SEPARATE", folder + "/out", archive, "split_size=0.01 MB"));
            // The rerun appends into the split databases it left, so the total doubles to ten.
            Assert.Equal(10, Run.Files(folder + "/out").Sum(database => Regex.Matches(File.ReadAllText(folder + "/out/" + database), "Item Form: Message").Count));
        }

        [Fact]
        public void NsfContactsWritesADocumentAContact()
        {
            string folder = Run.Folder("nsfcontacts");
            string archive = Run.Archive(folder, "contuser", new[] { "Contacts", "Inbox" });

            Assert.Equal(0, Run.Main("NSF_CONTACTS", folder + "/out", archive));

            string database = folder + "/out/NSF/contacts.nsf";
            // The database is contacts.nsf, not one named after the user, and it is the only file.
            Assert.Equal(new List<string> { "NSF/contacts.nsf" }, Run.Files(folder + "/out"));
            Assert.Contains("Header LastName: Jones", Document(database, "Header FirstName: Bert"));
            string anna = Document(database, "Header FirstName: Anna");
            // Each header is matched together with its line end, so a value that only starts with
            // the expected text does not pass.
            foreach (string header in new[] { "LastName: Smith", "JobTitle: Engineer", "CompanyName: Acme", "MailAddress: anna@example.com", "StreetAddress: 1 Main St", "Country: France", "City: Lyon" })
            {
                Assert.Contains("Header " + header + "\n", anna);
            }
            // The contact is filed in a Contacts folder.
            Assert.Contains("\nFolder Contacts: ", anna);
        }

        [Fact]
        public void NsfWithoutTemplatesSaysNotesIsMissingAndWritesNothing()
        {
            string folder = Run.Folder("nsfnotemplate");
            string archive = Run.Archive(folder, "notmpl", new[] { "Inbox" });
            // An empty data folder: pointing NOTES_DATA at it leaves the session without its
            // templates.
            Directory.CreateDirectory(folder + "/notesdata");
            List<string> boxes = new List<string>();
            List<string> separateBoxes = new List<string>();

            // NOTES_DATA is process-wide, so the old value is saved and put back in finally, even
            // when an assertion fails.
            string data = Environment.GetEnvironmentVariable("NOTES_DATA");
            Environment.SetEnvironmentVariable("NOTES_DATA", folder + "/notesdata");
            try
            {
                Assert.Equal(0, Run.Main(boxes, "NSF", folder + "/out", archive));
                Assert.Equal(0, Run.Main(separateBoxes, "NSF_SEPARATE", folder + "/out", archive));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NOTES_DATA", data);
            }

            // Only the box of the missing Notes; no completion box.
            Assert.Equal(new[] { "MBOX Export: Lotus Notes is not properly configured or installed !!" }, boxes);
            // NSF_SEPARATE then fails the folder: an error box, and no completion box.
            Assert.Equal(2, separateBoxes.Count);
            // Both formats first show the same missing-Notes box.
            Assert.Equal(boxes[0], separateBoxes[0]);
            Assert.StartsWith("ZIMBRA Export: Inbox could not be fully converted: ", separateBoxes[1]);
            // Neither run left any file under out.
            Assert.Empty(Run.Files(folder + "/out"));
        }

        [Fact]
        public void NsfReadsPlainTaskAndAppointmentDatesReportsAFailedFolderAndRunsAgain()
        {
            string folder = Run.Folder("nsf_dates");
            string archive = Run.Archive(folder, "nsf_dates", new string[0], new Dictionary<string, string>
            {
                { "Tasks/1.meta", "{\"subject\": \"Pay rent\", \"metadata\": \"DTSTART;VALUE=DATE:20240305\\nDUE;VALUE=DATE:20240310\\n\"}" },
                { "Calendar/1.meta", "{\"subject\": \"Standup\", \"metadata\": \"DTEND;TZID=Europe/Berlin:20240305T110000\\nDTSTART;TZID=Europe/Berlin:20240305T100000\\n\"}" },
                // A .meta cut short, which is not JSON.
                { "Home Tasks/1.meta", "{\"subject\": \"Call plumber\", \"metadata\": \"DTSTART;VALUE=DA" },
            });
            List<string> boxes = new List<string>();

            Assert.Equal(0, Run.Main(boxes, "NSF", folder + "/out", archive));

            string database = folder + "/out/NSF/nsf_dates.nsf";
            string task = Document(database, "Header Subject: Pay rent");
            // A day-only value is expected as midnight of that day, formatted by DateTime's
            // ToString with the current culture.
            Assert.Contains("Header StartDate: " + new DateTime(2024, 3, 5) + "\n", task);
            Assert.Contains("Header DueDate: " + new DateTime(2024, 3, 10) + "\n", task);
            string standup = Document(database, "Header Subject: Standup");
            // The expected values are the plain clock times from the metadata, 10:00 and 11:00,
            // with no zone shift.
            Assert.Contains("Header StartDate: " + new DateTime(2024, 3, 5, 10, 0, 0) + "\n", standup);
            Assert.Contains("Header DueDate: " + new DateTime(2024, 3, 5, 11, 0, 0) + "\n", standup);
            // Exactly one box: the cut-off .meta fails Home Tasks, and no completion box follows.
            Assert.StartsWith("ZIMBRA Export: Home Tasks could not be fully converted: ", Assert.Single(boxes));

            // A second run into the same folder adds to the database it left.
            Assert.Equal(0, Run.Main("NSF", folder + "/out", archive));
            // The rerun collects no boxes; the task's subject now appears twice, once from each
            // run.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(database), "Header Subject: Pay rent").Count);
        }

        [Fact]
        public void NsfContactsReadsPlainMetadataReportsAFailedFolderAndRunsAgain()
        {
            string folder = Run.Folder("nsf_contacts");
            // meta wraps the field text in the flds dictionary and its closing ee, so each field
            // is written as length:key followed by length:value.
            Func<string, string, string> meta = (subject, fields) => "{\"subject\": \"" + subject + "\", \"metadata\": \"d4:fldsd" + fields + "ee\"}";
            string archive = Run.Archive(folder, "nsf_contacts", new string[0], new Dictionary<string, string>
            {
                { "Contacts/1.meta", meta("Anna Vandenberghe", "7:company4:Acme5:email21:anna.smith7@acme.test9:firstName4:Anna8:homeCity4:Lyon11:homeCountry6:France10:homeStreet9:1 Main St8:jobTitle8:Engineer8:lastName12:Vandenberghe11:mobilePhone8:555-0100") },
                { "Contacts/2.meta", meta("Dubois", "8:homeCity5:Paris8:lastName6:Dubois11:mobilePhone8:555-0199") },
                { "Contacts/3.meta", meta("Bert Jones", "7:company18:Globex Corporation10:department24:Research and Development5:email16:bert@globex.test9:firstName4:Bert11:homeCountry6:Norway8:lastName5:Jones11:mobilePhone8:555-0111") },
                // A .meta cut short, which is not JSON.
                { "Emailed Contacts/1.meta", "{\"subject\": \"Carl Berg\", \"metadata\": \"d4:fldsd9:firstName4:Carl" },
            });
            List<string> boxes = new List<string>();

            Assert.Equal(0, Run.Main(boxes, "NSF_CONTACTS", folder + "/out", archive));

            string database = folder + "/out/NSF/contacts.nsf";
            string anna = Document(database, "Header FirstName: Anna");
            // mobilePhone is written as PersPager.
            foreach (string header in new[] { "LastName: Vandenberghe", "MailAddress: anna.smith7@acme.test", "PersPager: 555-0100" })
            {
                Assert.Contains("Header " + header + "\n", anna);
            }
            string dubois = Document(database, "Header LastName: Dubois");
            // A contact with no first name still gets an empty FirstName header, and homeCity
            // becomes City.
            foreach (string header in new[] { "FirstName: ", "City: Paris", "PersPager: 555-0199" })
            {
                Assert.Contains("Header " + header + "\n", dubois);
            }
            string bert = Document(database, "Header FirstName: Bert");
            foreach (string header in new[] { "MailAddress: bert@globex.test", "Country: Norway" })
            {
                Assert.Contains("Header " + header + "\n", bert);
            }
            // The truncated .meta fails Emailed Contacts alone, and it is the only box.
            Assert.StartsWith("ZIMBRA Export: Emailed Contacts could not be fully converted: ", Assert.Single(boxes));

            // A second run into the same folder adds to the contacts.nsf it left.
            Assert.Equal(0, Run.Main("NSF_CONTACTS", folder + "/out", archive));
            // The rerun appends to the same contacts.nsf, so the first contact is found twice.
            Assert.Equal(2, Regex.Matches(File.ReadAllText(database), "Header FirstName: Anna").Count);
        }
    }
}
