/*
 * Stand-in for Aspose.Email's save options: each static option names the format MailMessage.Save
 * writes.
 */
using System;

namespace Aspose.Email.Mail
{
    public class SaveOptions
    {
        internal enum Format
        {
            Eml,
            Msg,
            Html,
        }

        internal SaveOptions(Format kind)
        {
            Kind = kind;
        }

        internal Format Kind { get; }

        public static SaveOptions DefaultEml { get; } = new SaveOptions(Format.Eml);

        public static SaveOptions DefaultMsg { get; } = new SaveOptions(Format.Msg);

        /// <summary>
        /// This option gives the same output as DefaultMsg here, whereas Aspose writes Unicode MSG
        /// for it and ANSI MSG for DefaultMsg.
        /// </summary>
        public static SaveOptions DefaultMsgUnicode { get; } = new SaveOptions(Format.Msg);

        public static SaveOptions DefaultHtml { get; } = new HtmlSaveOptions();
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions()
            : base(Format.Html)
        {
        }

        public HtmlFormatOptions HtmlFormatOptions { get; set; }
    }

    [Flags]
    public enum HtmlFormatOptions
    {
        WriteHeader = 1,
        WriteCompleteEmailAddress = 2,
    }
}
