/*
 * Stand-in for a Lotus Notes stream: Open reads the named file's text, which a MIME entity then
 * takes as its content; Close lets it go.
 */
using System.IO;
using System.Text;

namespace Domino
{
    internal class NotesStreamClass : NotesStream
    {
        internal string Text { get; private set; } = "";

        public bool Open(string pName, string pCharset = "")
        {
            if (!File.Exists(pName))
            {
                return false;
            }
            Text = File.ReadAllText(pName, pCharset == "" ? Encoding.UTF8 : Encoding.GetEncoding(pCharset));
            return true;
        }

        public void Close()
        {
            Text = "";
        }
    }
}
