/*
 * Runs the MSG and EML exports end to end and checks the file names, the contents and the boxes
 * shown. Each mail becomes one file named by the scheme given in email_format, and a second file
 * with the same name gets (1). Briefcase items and tasks are named after the user with a counter,
 * and tasks stay Outlook .msg files even in an EML run. Further tests cover a failed folder, a
 * nested folder given alone, the twenty-mail limit on a folder, the naming scheme tasks need, the
 * static stop flag and calls that exit with 1.
 */
using System.Collections.Generic;
using System.Linq;
using MimeKit;
using MsgReader.Outlook;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class MsgEmlTests
    {
        [Fact]
        public void MsgWritesEveryMailBriefcaseItemAndTask()
        {
            string folder = Run.Folder("msg");
            string archive = Run.Archive(folder, "msguser", new[] { "Inbox", "Briefcase", "Tasks", "Contacts" });

            // email_format=SUBJECT names each mail by its subject.
            Assert.Equal(0, Run.Main("MSG", folder + "/out", archive, "email_format=SUBJECT"));

            string output = folder + "/out/MSG/msguser/";
            // Contacts is in the archive but gives no file here. The expected list is in ordinal
            // order, where '(' sorts before '.', so Lunch plans(1) comes before Lunch plans.
            Assert.Equal(new List<string> { "Briefcase/msguser(0).msg", "Briefcase/msguser(1).msg", "Inbox/Lunch plans(1).msg", "Inbox/Lunch plans.msg", "Inbox/Quarterly report.msg", "Tasks/msguser(0).msg", "Tasks/msguser(1).msg" }, Run.Files(output));
            using (Storage.Message msg = new Storage.Message(output + "Inbox/Quarterly report.msg"))
            {
                Assert.Equal("Quarterly report", msg.Subject);
                Assert.Equal("alice@example.com", msg.Sender.Email);
                Assert.Contains("report attached", msg.BodyText);
                // Only the year is checked, so the zone in which SentOn is read does not matter.
                Assert.Equal(2024, msg.SentOn.Value.Year);
                Assert.Equal("report.txt", Assert.Single(msg.Attachments.Cast<Storage.Attachment>()).FileName);
            }
            // The two mails with one subject are kept apart, the first under the plain name.
            Assert.Equal(new[] { "carol@example.com", "dave@example.com" }, new[] { "Lunch plans.msg", "Lunch plans(1).msg" }.Select(name =>
            {
                using (Storage.Message msg = new Storage.Message(output + "Inbox/" + name))
                {
                    return msg.Sender.Email;
                }
            }));
            // Task files are named after the user, not the subject, and must read back as Outlook
            // tasks.
            using (Storage.Message task = new Storage.Message(output + "Tasks/msguser(0).msg"))
            {
                Assert.Equal(MessageType.Task, task.Type);
            }
        }

        [Fact]
        public void EmlWritesEveryMailBriefcaseItemAndTaskAndEnds()
        {
            string folder = Run.Folder("eml");
            string archive = Run.Archive(folder, "emluser", new[] { "Inbox", "Briefcase", "Tasks" });
            List<string> boxes = new List<string>();

            // OUTPUT relative to the current folder, as a user gives it from a shell.
            System.IO.Directory.SetCurrentDirectory(folder);
            Assert.Equal(0, Run.Main(boxes, "EML", "out", archive, "email_format=SUBJECT"));

            string output = folder + "/out/EML/emluser/";
            // Mails and Briefcase items become .eml, but tasks are still .msg in an EML run.
            Assert.Equal(new List<string> { "Briefcase/emluser(0).eml", "Briefcase/emluser(1).eml", "Inbox/Lunch plans(1).eml", "Inbox/Lunch plans.eml", "Inbox/Quarterly report.eml", "Tasks/emluser(0).msg", "Tasks/emluser(1).msg" }, Run.Files(output));
            MimeMessage mail = MimeMessage.Load(output + "Inbox/Quarterly report.eml");
            Assert.Equal("Quarterly report", mail.Subject);
            Assert.Equal("alice@example.com", mail.From.Mailboxes.Single().Address);
            Assert.Contains("report attached", mail.TextBody);
            // UtcDateTime is compared with a plain 10:15, so the sent time must be 10:15 UTC
            // whatever the machine's zone.
            Assert.Equal(new System.DateTime(2024, 3, 5, 10, 15, 0), mail.Date.UtcDateTime);
            Assert.Equal("report.txt", mail.Attachments.Single().ContentDisposition.FileName);
            // With every folder converted, the run ends with the completion box.
            Assert.Contains(boxes, box => box.Contains("Conversion Done Successfully!"));
        }

        [Fact]
        public void SenderSchemeWritesEachMailOnce()
        {
            string folder = Run.Folder("scheme");
            string archive = Run.Archive(folder, "schemeuser", new[] { "Inbox" }, new Dictionary<string, string>
            {
                ["Inbox/4.eml"] = "From: Dave <dave@example.com>\r\nTo: bob@example.com\r\nSubject: Lunch plans\r\nDate: Thu, 07 Mar 2024 18:00:00 +0000\r\n\r\nSee you.\r\n",
            });

            // DATEy_SUB_FROM joins the date, the subject and the sender with no separator between
            // them.
            Run.Main("MSG", folder + "/out", archive, "email_format=DATEy_SUB_FROM");

            // The added mail repeats the date, subject and sender of a sample mail, so the second
            // of them gets (1); each mail still gets exactly one file.
            Assert.Equal(new List<string> { "2024-03-05Quarterly reportalice@example.com.msg", "2024-03-06Lunch planscarol@example.com.msg", "2024-03-07Lunch plansdave@example.com(1).msg", "2024-03-07Lunch plansdave@example.com.msg" }, Run.Files(folder + "/out/MSG/schemeuser/Inbox"));
        }

        [Fact]
        public void BriefcaseItemCarriesItsFile()
        {
            string folder = Run.Folder("msg_briefcase");
            string archive = Run.Archive(folder, "msg_briefcaseuser", new string[0], new Dictionary<string, string>
            {
                ["Briefcase/1.meta"] = "{\"subject\": \"minutes.txt\", \"date\": \"1709633700000\", \"sender\": \"alice@example.com\", \"metadata\": \"x\", \"Path\": \"/Briefcase/minutes.txt\"}",
                ["Briefcase/minutes.txt"] = "Minutes of the March meeting.\n",
            });

            Run.Main("MSG", folder + "/out", archive, "email_format=SUBJECT");
            // Both runs write into the same out folder, under MSG and EML.
            Run.Main("EML", folder + "/out", archive, "email_format=SUBJECT");

            using (Storage.Message msg = new Storage.Message(folder + "/out/MSG/msg_briefcaseuser/Briefcase/msg_briefcaseuser(0).msg"))
            {
                // The file lying next to the .meta becomes the item's only attachment, with its
                // bytes unchanged.
                Storage.Attachment file = Assert.Single(msg.Attachments.Cast<Storage.Attachment>());
                Assert.Equal("minutes.txt", file.FileName);
                Assert.Equal("Minutes of the March meeting.\n", System.Text.Encoding.UTF8.GetString(file.Data));
            }
            MimePart part = (MimePart)MimeMessage.Load(folder + "/out/EML/msg_briefcaseuser/Briefcase/msg_briefcaseuser(0).eml").Attachments.Single();
            Assert.Equal("minutes.txt", part.FileName);
            Assert.Equal("Minutes of the March meeting.\n", new System.IO.StreamReader(part.Content.Open()).ReadToEnd());
        }

        [Fact]
        public void TaskDatesAreReadWhereverTheyStand()
        {
            string folder = Run.Folder("msg_taskdates");
            string archive = Run.Archive(folder, "msg_taskdatesuser", new string[0], new Dictionary<string, string>
            {
                ["Tasks/1.meta"] = "{\"subject\": \"Pay rent\", \"metadata\": \"BEGIN:VTODO\\nDTSTART;VALUE=DATE:20240305\\nDUE;VALUE=DATE:20240310\\nSUMMARY:Pay rent\\nEND:VTODO\"}",
            });
            List<string> boxes = new List<string>();

            // The boxes of the MSG run are not collected; only those of the EML run are checked.
            Run.Main("MSG", folder + "/out", archive, "email_format=SUBJECT");
            Run.Main(boxes, "EML", folder + "/out", archive, "email_format=SUBJECT");

            using (Storage.Message task = new Storage.Message(folder + "/out/MSG/msg_taskdatesuser/Tasks/msg_taskdatesuser(0).msg"))
            {
                Assert.Equal(MessageType.Task, task.Type);
                // The dates come from DTSTART and DUE even though BEGIN:VTODO comes first in the
                // metadata.
                Assert.Equal(new System.DateTime(2024, 3, 5), task.Task.StartDate.Value.Date);
                Assert.Equal(new System.DateTime(2024, 3, 10), task.Task.DueDate.Value.Date);
            }
            // In the EML output the task is still a .msg, and it is the only file.
            Assert.Equal(new List<string> { "Tasks/msg_taskdatesuser(0).msg" }, Run.Files(folder + "/out/EML/msg_taskdatesuser"));
            Assert.Contains(boxes, box => box.Contains("Conversion Done Successfully!"));
        }

        [Fact]
        public void FailedFolderShowsAnErrorBoxAndNoSuccess()
        {
            string folder = Run.Folder("msg_failed");
            string archive = Run.Archive(folder, "msg_faileduser", new[] { "Inbox" }, new Dictionary<string, string>
            {
                ["Tasks/1.meta"] = "subject: Pay rent",
            });
            List<string> boxes = new List<string>();

            // A .meta that is not JSON makes Tasks fail; Inbox is still exported.
            Run.Main(boxes, "MSG", folder + "/out", archive, "email_format=SUBJECT");

            Assert.Contains(boxes, box => box.Contains("Tasks could not be fully converted"));
            Assert.DoesNotContain(boxes, box => box.Contains("Conversion Done Successfully!"));
            // All three Inbox mails are written even though Tasks failed.
            Assert.Equal(3, Run.Files(folder + "/out/MSG/msg_faileduser/Inbox").Count);
        }

        [Fact]
        public void MsgSubfolderAloneEndsWithItsParentKept()
        {
            string folder = Run.Folder("msg_subfolder");
            string archive = Run.Archive(folder, "msg_subfolderuser", new string[0], new Dictionary<string, string>
            {
                ["Projects/Work/1.eml"] = "From: Dan <dan@example.com>\r\nTo: bob@example.com\r\nSubject: Plan\r\nDate: Wed, 06 Mar 2024 10:15:00 +0000\r\n\r\nWork plan.\r\n",
            });
            List<string> boxes = new List<string>();

            // Only the nested Projects/Work folder is named. Its parent path is kept in the
            // output, and a run with nothing else to convert still ends with success.
            Run.Main(boxes, "MSG", folder + "/out", archive, "Projects/Work", "email_format=SUBJECT");

            Assert.Equal(new List<string> { "Projects/Work/Plan.msg" }, Run.Files(folder + "/out/MSG/msg_subfolderuser"));
            Assert.Contains(boxes, box => box.Contains("Conversion Done Successfully!"));
        }

        [Fact]
        public void TrialWritesTwentyMailsAFolder()
        {
            string folder = Run.Folder("limit");
            // Range(10, 21) gives 21 mails, numbered 10 to 30, one more than the limit.
            Dictionary<string, string> mails = Enumerable.Range(10, 21).ToDictionary(n => "Inbox/" + n + ".eml", n => "From: a@example.com\r\nTo: b@example.com\r\nSubject: Mail " + n + "\r\nDate: Tue, 05 Mar 2024 10:00:00 +0000\r\n\r\nBody\r\n");
            string archive = Run.Archive(folder, "limituser", new string[0], mails);

            Run.Main("EML", folder + "/out", archive, "email_format=SUBJECT");

            // Only twenty of the 21 mails are written.
            Assert.Equal(20, Run.Files(folder + "/out/EML/limituser/Inbox").Count);
        }

        [Fact]
        public void TasksNeedTheSubjectScheme()
        {
            string folder = Run.Folder("tasks");
            string archive = Run.Archive(folder, "tasksuser", new[] { "Tasks" });
            List<string> boxes = new List<string>();

            // ORIGINAL naming is refused for a Tasks folder, with a box asking for SUBJECT, and
            // nothing is written under out.
            Run.Main(boxes, "MSG", folder + "/out", archive, "email_format=ORIGINAL");

            Assert.Contains(boxes, box => box.Contains("Please select SUBJECT naming format"));
            Assert.Empty(Run.Files(folder + "/out"));
        }

        [Fact]
        public void StopBeforeTheCallWritesNothing()
        {
            string folder = Run.Folder("stop");
            string archive = Run.Archive(folder, "stopuser", new[] { "Inbox" });
            // The static stop flag is set before the call, so Main returns 0 without creating the
            // output folder.
            global_var.stop = true;

            // Program.Main is called directly with bare arguments, not through Run.Main.
            Assert.Equal(0, Program.Main(new[] { "MSG", folder + "/out", archive }));

            Assert.False(System.IO.Directory.Exists(folder + "/out"));
        }

        [Fact]
        public void WrongCallExitsWithOne()
        {
            string folder = Run.Folder("wrong");
            string archive = Run.Archive(folder, "wronguser", new[] { "Inbox" });

            // An unknown format and the argument lic=x both make Main return 1.
            Assert.Equal(1, Run.Main("DOCX", folder + "/out", archive));
            Assert.Equal(1, Run.Main("MSG", folder + "/out", archive, "lic=x"));
        }
    }
}
