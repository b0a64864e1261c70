/*
 * Stand-in for Aspose.Email's MAPI contact: the name, telephone, e-mail, home address and
 * professional fields the program sets; Save writes a vCard 3.0 by hand.
 */
using System.IO;
using System.Text;

namespace Aspose.Email.Outlook
{
    public class MapiContact : IMapiMessageItem
    {
        public MapiContactNamePropertySet NameInfo { get; } = new MapiContactNamePropertySet();

        public MapiContactTelephonePropertySet Telephones { get; } = new MapiContactTelephonePropertySet();

        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; } = new MapiContactElectronicAddressPropertySet();

        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; } = new MapiContactPhysicalAddressPropertySet();

        public MapiContactProfessionalPropertySet ProfessionalInfo { get; set; } = new MapiContactProfessionalPropertySet("", "");

        /// <summary>
        /// The format argument is ignored and vCard text is always written, whereas Aspose's Save
        /// follows the ContactSaveFormat it is given.
        /// </summary>
        public void Save(string path, ContactSaveFormat format)
        {
            File.WriteAllText(path, ToVCard(), new UTF8Encoding(false));
        }

        /// <summary>
        /// The contact as vCard 3.0 text: FN, N, EMAIL, TEL, ORG, TITLE and ADR from what was set.
        /// </summary>
        internal string ToVCard()
        {
            string name = NameInfo.DisplayName ?? "";
            int space = name.IndexOf(' ');
            string given = space < 0 ? name : name.Substring(0, space);
            string family = space < 0 ? "" : name.Substring(space + 1);
            StringBuilder vcard = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            vcard.Append("FN:").Append(Escape(name)).Append("\r\n");
            vcard.Append("N:").Append(Escape(family)).Append(";").Append(Escape(given)).Append(";;;\r\n");
            vcard.Append("EMAIL;TYPE=INTERNET:").Append(Escape(ElectronicAddresses.Email1?.EmailAddress)).Append("\r\n");
            if (Telephones.BusinessTelephoneNumber != null) vcard.Append("TEL;TYPE=WORK:").Append(Escape(Telephones.BusinessTelephoneNumber)).Append("\r\n");
            if (Telephones.MobileTelephoneNumber != null) vcard.Append("TEL;TYPE=CELL:").Append(Escape(Telephones.MobileTelephoneNumber)).Append("\r\n");
            vcard.Append("ORG:").Append(Escape(ProfessionalInfo?.CompanyName)).Append("\r\n");
            vcard.Append("TITLE:").Append(Escape(ProfessionalInfo?.Title)).Append("\r\n");
            vcard.Append("ADR;TYPE=HOME:;;").Append(Escape(PhysicalAddresses.HomeAddress.Address)).Append(";;;;\r\n");
            return vcard.Append("END:VCARD\r\n").ToString();
        }

        private static string Escape(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\n", "\\n");
        }
    }

    public class MapiContactNamePropertySet
    {
        public string DisplayName { get; set; }
    }

    public class MapiContactTelephonePropertySet
    {
        public string BusinessTelephoneNumber { get; set; }

        public string MobileTelephoneNumber { get; set; }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; set; }
    }

    public class MapiContactElectronicAddress
    {
        internal string EmailAddress { get; private set; }

        public static implicit operator MapiContactElectronicAddress(string address)
        {
            return new MapiContactElectronicAddress { EmailAddress = address };
        }
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddress HomeAddress { get; } = new MapiContactPhysicalAddress();
    }

    public class MapiContactPhysicalAddress
    {
        public string Address { get; set; }
    }

    public class MapiContactProfessionalPropertySet
    {
        public MapiContactProfessionalPropertySet(string companyName, string title)
        {
            CompanyName = companyName;
            Title = title;
        }

        public string CompanyName { get; set; }

        internal string Title { get; }
    }

    public enum ContactSaveFormat
    {
        VCard,
    }
}
