/*
 * A MIME entity on a document item: headers are created on it by name, and its content is read
 * from an open stream with the given content type and encoding.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("6A2B0A4E-3D41-4C8F-9E57-1B0C2D3E4F52")]
    [TypeIdentifier]
    public interface NotesMIMEEntity
    {
        NotesMIMEHeader CreateHeader([In] [MarshalAs(UnmanagedType.BStr)] string pHeaderName);

        void SetContentFromText([In] [MarshalAs(UnmanagedType.Interface)] NotesStream pStream, [In] [MarshalAs(UnmanagedType.BStr)] string pContentType, [In] MIME_ENCODING lEncoding);
    }
}
