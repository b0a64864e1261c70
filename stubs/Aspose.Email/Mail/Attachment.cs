/*
 * Stand-in for Aspose.Email's attachment: a file name and its bytes, read from a file or from a
 * loaded message, and written back to a file by Save.
 */
using System.Collections.ObjectModel;
using System.IO;

namespace Aspose.Email.Mail
{
    public class Attachment
    {
        public Attachment(string filePath)
            : this(Path.GetFileName(filePath), File.ReadAllBytes(filePath))
        {
        }

        internal Attachment(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }

        public string Name { get; }

        internal byte[] Content { get; }

        public void Save(string filePath)
        {
            File.WriteAllBytes(filePath, Content);
        }
    }

    public class AttachmentCollection : Collection<Attachment>
    {
    }
}
