/*
 * The stream type that feeds a file into a MIME entity; its members come from INotesStream.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("29131580-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface NotesStream : INotesStream
    {
    }
}
