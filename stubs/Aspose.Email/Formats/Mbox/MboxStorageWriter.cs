/*
 * Stand-in for Aspose.Email's mbox writers: MboxrdStorageWriter appends each message to the
 * caller's stream in mboxrd form, a "From " line, then the MIME text with "From " lines quoted.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Mail;

namespace Aspose.Email.Formats.Mbox
{
    public abstract class MboxStorageWriter : IDisposable
    {
        public abstract void WriteMessage(MailMessage message);

        public abstract void Dispose();
    }

    public class MboxrdStorageWriter : MboxStorageWriter
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;

        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        public override void WriteMessage(MailMessage message)
        {
            MimeKit.MimeMessage mimeMessage = message.ToMime();
            string mime;
            using (MemoryStream text = new MemoryStream())
            {
                mimeMessage.WriteTo(text);
                mime = Encoding.UTF8.GetString(text.ToArray()).Replace("\r\n", "\n");
            }
            string sender = message.From?.Address;
            // The date of the "From " line is the Date header's, which is now for a message with none.
            string from = "From " + (string.IsNullOrEmpty(sender) ? "MAILER-DAEMON" : sender) + " " + mimeMessage.Date.UtcDateTime.ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture) + "\n";
            string body = Regex.Replace(mime, "^(>*From )", ">$1", RegexOptions.Multiline);
            byte[] bytes = Encoding.UTF8.GetBytes(from + body.TrimEnd('\n') + "\n\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        public override void Dispose()
        {
            stream.Flush();
            if (!leaveOpen)
            {
                stream.Dispose();
            }
        }
    }
}
