/*
 * Stand-in for Aspose.Email's PST storage. No served package writes PST, so this is a plain record
 * file: Create makes the file, folders live in memory, and every item added is appended to the file
 * at once as a record, a "Folder: <path>" line followed by the item's text (a mail as MIME, a
 * contact as vCard, a calendar entry as VEVENT, a task as VTODO), so the file grows as items are
 * added and can be read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;

namespace Aspose.Email.Outlook.Pst
{
    public class PersonalStorage
    {
        private readonly string path;
        private bool disposed;

        private PersonalStorage(string path)
        {
            this.path = path;
            RootFolder = new FolderInfo(this, "");
        }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            File.WriteAllBytes(path, new byte[0]);
            return new PersonalStorage(path);
        }

        public FolderInfo RootFolder { get; }

        /// <summary>
        /// The root folder of that name, added unless it is there already.
        /// </summary>
        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folderType)
        {
            return RootFolder.GetSubFolder(name) ?? RootFolder.AddSubFolder(name);
        }

        public void Dispose()
        {
            disposed = true;
        }

        internal void Append(string folderPath, string text)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(path);
            }
            File.AppendAllText(path, "Folder: " + folderPath + "\r\n" + text + "\r\n", new UTF8Encoding(false));
        }
    }

    public class FolderInfo
    {
        private readonly PersonalStorage storage;
        private readonly string path;
        private readonly Dictionary<string, FolderInfo> subFolders = new Dictionary<string, FolderInfo>();

        internal FolderInfo(PersonalStorage storage, string path)
        {
            this.storage = storage;
            this.path = path;
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            return AddSubFolder(name);
        }

        public FolderInfo AddSubFolder(string name)
        {
            if (GetSubFolder(name) != null)
            {
                throw new InvalidOperationException("The folder " + path + "\\" + name + " already exists");
            }
            FolderInfo folder = new FolderInfo(storage, path + "\\" + name);
            subFolders.Add(name, folder);
            return folder;
        }

        public FolderInfo GetSubFolder(string name)
        {
            FolderInfo folder;
            return subFolders.TryGetValue(name, out folder) ? folder : null;
        }

        public void AddMessage(MapiMessage message)
        {
            using (MemoryStream mime = new MemoryStream())
            {
                FormatOptions options = FormatOptions.Default.Clone();
                options.NewLineFormat = NewLineFormat.Dos;
                message.Message.ToMime().WriteTo(options, mime);
                storage.Append(path, Encoding.UTF8.GetString(mime.ToArray()));
            }
        }

        public void AddMapiMessageItem(IMapiMessageItem item)
        {
            MapiContact contact = item as MapiContact;
            MapiCalendar calendar = item as MapiCalendar;
            storage.Append(path, contact != null ? contact.ToVCard() : calendar != null ? calendar.ToVEvent() : ((MapiTask)item).ToVTodo());
        }
    }

    public enum FileFormatVersion
    {
        Unicode,
    }

    public enum StandardIpmFolder
    {
        Appointments,
        Contacts,
        Tasks,
    }
}
