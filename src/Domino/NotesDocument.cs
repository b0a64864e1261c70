/*
 * The document type; all its members come from IDocument.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("29131567-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface NotesDocument : IDocument
    {
    }
}
