/*
 * Stand-in for a Lotus Notes database (or template): a text file. It opens with a Title line and
 * the ACL grants; every document saved in it is appended as a record, and every PutInFolder as a
 * Folder line naming the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Domino
{
    internal class NotesDatabaseClass : NotesDatabase
    {
        internal NotesDatabaseClass(string path)
        {
            FilePath = path;
        }

        public string FilePath { get; }

        public string Title
        {
            get
            {
                string line = File.ReadLines(FilePath).FirstOrDefault(l => l.StartsWith("Title: "));
                return line == null ? "" : line.Substring("Title: ".Length);
            }
            set
            {
                List<string> lines = File.ReadAllLines(FilePath).ToList();
                int index = lines.FindIndex(l => l.StartsWith("Title: "));
                if (index < 0)
                {
                    lines.Insert(0, "Title: " + value);
                }
                else
                {
                    lines[index] = "Title: " + value;
                }
                File.WriteAllLines(FilePath, lines);
            }
        }

        public NotesDocument CreateDocument()
        {
            return new NotesDocumentClass(this);
        }

        /// <summary>
        /// The new database is a copy of this template; like the server, it refuses to overwrite
        /// an existing database.
        /// </summary>
        public NotesDatabase CreateFromTemplate(string pServer, string pFile, bool bInherit, int lMaxsize = 0)
        {
            File.Copy(FilePath, pFile);
            return new NotesDatabaseClass(pFile);
        }

        public void GrantAccess(string pName, ACLLEVEL lLevel)
        {
            Append("ACL " + pName + ": " + lLevel + Environment.NewLine);
        }

        internal void Append(string text)
        {
            File.AppendAllText(FilePath, text);
        }
    }
}
