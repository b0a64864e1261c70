/*
 * Stand-in for Aspose.Email's mail message. It holds the parts the program reads and sets (To,
 * From, Subject, Date, the two bodies and the attachments); Load reads an .eml with MimeKit, and
 * Save writes the message as EML (MimeKit), as Outlook .msg (MsgKit) or as an HTML page with the
 * header lines and the body.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;

namespace Aspose.Email.Mail
{
    public class MailMessage
    {
        public MailAddressCollection To { get; set; } = new MailAddressCollection();

        public MailAddress From { get; set; }

        public string Subject { get; set; }

        public DateTime Date { get; set; }

        public string HtmlBody { get; set; }

        public string Body { get; set; }

        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        public static MailMessage Load(string path)
        {
            // Only MIME (.eml) input is read here, whereas Aspose's MailMessage.Load also opens
            // .msg and other message formats.
            MimeMessage mime = MimeMessage.Load(path);
            MailMessage message = new MailMessage
            {
                Subject = mime.Subject ?? "",
                Date = mime.Date.LocalDateTime,
                HtmlBody = mime.HtmlBody,
                Body = mime.TextBody,
            };
            // Only To recipients are copied. This MailMessage has no Cc or Bcc lists, which
            // Aspose's MailMessage carries, so those recipients of the loaded message are dropped.
            message.To.AddRange(mime.To.Mailboxes.Select(m => new MailAddress(m.Name, m.Address)));
            MailboxAddress sender = mime.From.Mailboxes.FirstOrDefault();
            if (sender != null)
            {
                message.From = new MailAddress(sender.Name, sender.Address);
            }
            foreach (MimePart part in mime.Attachments.OfType<MimePart>())
            {
                using (MemoryStream content = new MemoryStream())
                {
                    part.Content.DecodeTo(content);
                    message.Attachments.Add(new Attachment(part.FileName ?? "attachment", content.ToArray()));
                }
            }
            return message;
        }

        public void Save(string path, SaveOptions options)
        {
            switch (options.Kind)
            {
                case SaveOptions.Format.Eml:
                    ToMime().WriteTo(path);
                    break;
                case SaveOptions.Format.Msg:
                    SaveMsg(path);
                    break;
                default:
                    File.WriteAllText(path, ToHtml(((HtmlSaveOptions)options).HtmlFormatOptions), Encoding.UTF8);
                    break;
            }
        }

        /// <summary>
        /// The message as MIME, as the EML save, the mbox writer and the PST stand-in write it.
        /// </summary>
        internal MimeMessage ToMime()
        {
            MimeMessage mime = new MimeMessage();
            if (From != null)
            {
                mime.From.Add(new MailboxAddress(From.DisplayName, From.Address));
            }
            mime.To.AddRange(To.Select(a => new MailboxAddress(a.DisplayName, a.Address)));
            mime.Subject = Subject ?? "";
            mime.Date = new DateTimeOffset(Date == DateTime.MinValue ? DateTime.Now : Date);
            BodyBuilder body = new BodyBuilder { TextBody = Body, HtmlBody = HtmlBody };
            foreach (Attachment attachment in Attachments)
            {
                body.Attachments.Add(attachment.Name, attachment.Content);
            }
            mime.Body = body.ToMessageBody();
            return mime;
        }

        private void SaveMsg(string path)
        {
            MsgKit.Sender sender = new MsgKit.Sender(From?.Address ?? "", From?.DisplayName ?? "");
            using (MsgKit.Email email = new MsgKit.Email(sender, Subject ?? ""))
            {
                foreach (MailAddress to in To)
                {
                    email.Recipients.AddTo(to.Address, to.DisplayName);
                }
                if (Date != DateTime.MinValue)
                {
                    email.SentOn = Date.ToUniversalTime();
                }
                email.BodyText = Body;
                email.BodyHtml = HtmlBody;
                foreach (Attachment attachment in Attachments)
                {
                    email.Attachments.Add(new MemoryStream(attachment.Content), attachment.Name);
                }
                email.Save(path);
            }
        }

        private string ToHtml(HtmlFormatOptions options)
        {
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body>");
            if (options.HasFlag(HtmlFormatOptions.WriteHeader))
            {
                bool complete = options.HasFlag(HtmlFormatOptions.WriteCompleteEmailAddress);
                string from = From == null ? "" : complete ? From.ToString() : From.DisplayName == "" ? From.Address : From.DisplayName;
                string to = complete ? To.ToString() : string.Join(", ", To.Select(a => a.DisplayName == "" ? a.Address : a.DisplayName));
                html.Append("<p><b>From:</b> ").Append(WebUtility.HtmlEncode(from)).Append("<br>");
                html.Append("<b>Sent:</b> ").Append(WebUtility.HtmlEncode(Date.ToString("F"))).Append("<br>");
                html.Append("<b>To:</b> ").Append(WebUtility.HtmlEncode(to)).Append("<br>");
                html.Append("<b>Subject:</b> ").Append(WebUtility.HtmlEncode(Subject ?? "")).Append("</p><hr>");
            }
            html.Append(string.IsNullOrEmpty(HtmlBody) ? "<pre>" + WebUtility.HtmlEncode(Body ?? "") + "</pre>" : HtmlBody);
            return html.Append("</body></html>").ToString();
        }
    }
}
