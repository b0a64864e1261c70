using System.Collections.Generic;
using System.IO;
using MsgReader.Outlook;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class MsgEmlTests
    {
        [Fact]
        public void MsgWritesEveryMailWithItsParts()
        {
            string folder = Run.Folder("msg");
            string archive = Run.Archive(folder, "msguser", new[] { "Inbox" });

            Assert.Equal(0, Run.Main("MSG", folder + "/out", archive, "email_format=SUBJECT"));

            string inbox = folder + "/out/MSG/msguser/Inbox/";
            Assert.Equal(new List<string> { "Lunch plans(1).msg", "Lunch plans.msg", "Quarterly report.msg" }, Run.Files(inbox));
            using (Storage.Message msg = new Storage.Message(inbox + "Quarterly report.msg"))
            {
                Assert.Equal("Quarterly report", msg.Subject);
                Assert.Equal("alice@example.com", msg.Sender.Email);
                Assert.Contains("report attached", msg.BodyText);
                Assert.Equal(2024, msg.SentOn.Value.Year);
                Storage.Attachment attachment = (Storage.Attachment)Assert.Single(msg.Attachments);
                Assert.Equal("report.txt", attachment.FileName);
            }
        }
    }
}
