/*
 * Stand-in for the Lotus Notes COM server's session class, which new NotesSession() creates. The
 * NSF issue makes it a plain file-backed stand-in; until then every member throws.
 */
using System;

namespace Domino
{
    public class NotesSessionClass : NotesSession
    {
        public bool ConvertMime
        {
            get { throw new NotSupportedException("NotesSession: the Notes stand-in is not written yet"); }
            set { throw new NotSupportedException("NotesSession: the Notes stand-in is not written yet"); }
        }

        public string UserName => throw new NotSupportedException("NotesSession: the Notes stand-in is not written yet");

        public NotesDbDirectory GetDbDirectory(string pServer)
        {
            throw new NotSupportedException("NotesSession: the Notes stand-in is not written yet");
        }

        public void Initialize(string pPassword = "")
        {
            throw new NotSupportedException("NotesSession: the Notes stand-in is not written yet");
        }

        public NotesStream CreateStream()
        {
            throw new NotSupportedException("NotesSession: the Notes stand-in is not written yet");
        }
    }
}
