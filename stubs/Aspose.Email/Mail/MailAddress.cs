/*
 * Stand-in for Aspose.Email's addresses, parsed with MimeKit. A MailAddress prints as
 * "Name <addr>" when it has a display name and as the bare address otherwise; a collection prints
 * its addresses joined by ", ". Both convert from a string.
 */
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace Aspose.Email.Mail
{
    public class MailAddress
    {
        internal MailAddress(string displayName, string address)
        {
            DisplayName = displayName ?? "";
            Address = address ?? "";
        }

        internal string DisplayName { get; }

        internal string Address { get; }

        public static implicit operator MailAddress(string address)
        {
            MailboxAddress mailbox = MailboxAddress.Parse(address);
            return new MailAddress(mailbox.Name, mailbox.Address);
        }

        public override string ToString()
        {
            return DisplayName == "" ? Address : DisplayName + " <" + Address + ">";
        }
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public static implicit operator MailAddressCollection(string addresses)
        {
            MailAddressCollection collection = new MailAddressCollection();
            collection.AddRange(InternetAddressList.Parse(addresses).Mailboxes.Select(m => new MailAddress(m.Name, m.Address)));
            return collection;
        }

        public override string ToString()
        {
            return string.Join(", ", this);
        }
    }
}
