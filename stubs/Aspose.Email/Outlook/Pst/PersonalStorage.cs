/*
 * Stand-in for Aspose.Email's PST storage. No served package writes PST; the PST issue makes this
 * a plain record file. Until then every member throws.
 */
using System;

namespace Aspose.Email.Outlook.Pst
{
    public class PersonalStorage
    {
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            throw new NotSupportedException("PersonalStorage.Create: the PST stand-in is not written yet");
        }

        public FolderInfo RootFolder => throw new NotSupportedException("PersonalStorage.RootFolder: the PST stand-in is not written yet");

        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folderType)
        {
            throw new NotSupportedException("PersonalStorage.CreatePredefinedFolder: the PST stand-in is not written yet");
        }

        public void Dispose()
        {
            throw new NotSupportedException("PersonalStorage.Dispose: the PST stand-in is not written yet");
        }
    }

    public class FolderInfo
    {
        public FolderInfo AddSubFolder(string name)
        {
            throw new NotSupportedException("FolderInfo.AddSubFolder: the PST stand-in is not written yet");
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            throw new NotSupportedException("FolderInfo.AddSubFolder: the PST stand-in is not written yet");
        }

        public FolderInfo GetSubFolder(string name)
        {
            throw new NotSupportedException("FolderInfo.GetSubFolder: the PST stand-in is not written yet");
        }

        public void AddMessage(MapiMessage message)
        {
            throw new NotSupportedException("FolderInfo.AddMessage: the PST stand-in is not written yet");
        }

        public void AddMapiMessageItem(IMapiMessageItem item)
        {
            throw new NotSupportedException("FolderInfo.AddMapiMessageItem: the PST stand-in is not written yet");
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
