/*
 * Stand-in for Aspose.Email's MAPI message: FromFile reads an Outlook .msg with MsgReader back into
 * the parts of a MailMessage, and the interpretor hands that MailMessage on.
 */
using System;
using System.Linq;
using Aspose.Email.Mail;
using MsgReader.Outlook;

namespace Aspose.Email.Outlook
{
    public class MapiMessage
    {
        private MapiMessage(string messageClass, MailMessage message)
        {
            MessageClass = messageClass;
            Message = message;
        }

        public string MessageClass { get; }

        internal MailMessage Message { get; }

        public static MapiMessage FromFile(string path)
        {
            using (Storage.Message msg = new Storage.Message(path))
            {
                MailMessage message = new MailMessage
                {
                    Subject = msg.Subject ?? "",
                    Date = msg.SentOn?.LocalDateTime ?? DateTime.MinValue,
                    Body = msg.BodyText,
                    HtmlBody = msg.BodyHtml,
                };
                if (!string.IsNullOrEmpty(msg.Sender?.Email))
                {
                    message.From = new MailAddress(msg.Sender.DisplayName, msg.Sender.Email);
                }
                // Only To recipients are kept. Cc and Bcc recipients of the .msg are dropped, as
                // this MailMessage has no such lists, unlike Aspose's.
                foreach (Storage.Recipient recipient in msg.Recipients.Where(r => r.Type == RecipientType.To))
                {
                    message.To.Add(new MailAddress(recipient.DisplayName, recipient.Email));
                }
                foreach (Storage.Attachment attachment in msg.Attachments.OfType<Storage.Attachment>())
                {
                    message.Attachments.Add(new Attachment(attachment.FileName, attachment.Data));
                }
                // 001A is PR_MESSAGE_CLASS, such as IPM.Note for a mail.
                return new MapiMessage(msg.GetMapiProperty("001A") as string, message);
            }
        }
    }

    public class MailMessageInterpretorFactory
    {
        public static MailMessageInterpretorFactory Instance { get; } = new MailMessageInterpretorFactory();

        /// <summary>
        /// The message class is ignored and the same interpretor always comes back, passing the
        /// read message through unchanged, whereas Aspose picks the interpretor by class.
        /// </summary>
        public MailMessageInterpretor GetIntepretor(string messageClass)
        {
            return new MailMessageInterpretor();
        }
    }

    public class MailMessageInterpretor
    {
        public MailMessage Interpret(MapiMessage message)
        {
            return message.Message;
        }
    }
}
