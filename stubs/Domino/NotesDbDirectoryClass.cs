/*
 * Stand-in for the Lotus Notes COM server's database directory: a folder of database files, the
 * data directory the session names. OpenDatabase takes a path, or a name within that folder.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Domino
{
    internal class NotesDbDirectoryClass : NotesDbDirectory
    {
        private readonly string folder;

        internal NotesDbDirectoryClass(string server, string folder)
        {
            Name = server;
            this.folder = folder;
        }

        public string Name { get; }

        public NotesDatabase OpenDatabase(string pDbfile, bool bFailover = false)
        {
            string path = Path.IsPathRooted(pDbfile) ? pDbfile : Path.Combine(folder, pDbfile);
            if (!File.Exists(path))
            {
                throw new COMException("File does not exist: " + path);
            }
            return new NotesDatabaseClass(path);
        }
    }
}
