/*
 * Stand-in for the Lotus Notes COM server's session class, which new NotesSession() creates. The
 * server keeps its databases in a data directory: here the folder named by the NOTES_DATA
 * environment variable, else notesdata beside the program, where the build puts the templates.
 */
using System;
using System.IO;

namespace Domino
{
    public class NotesSessionClass : NotesSession
    {
        public bool ConvertMime { get; set; }

        public string UserName => Environment.UserName;

        public NotesDbDirectory GetDbDirectory(string pServer)
        {
            string data = Environment.GetEnvironmentVariable("NOTES_DATA");
            return new NotesDbDirectoryClass(pServer, string.IsNullOrEmpty(data) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notesdata") : data);
        }

        public void Initialize(string pPassword = "")
        {
        }

        public NotesStream CreateStream()
        {
            return new NotesStreamClass();
        }
    }
}
