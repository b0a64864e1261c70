/*
 * One header of a MIME entity; SetHeaderVal sets its value and reports the outcome as a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("6A2B0A4E-3D41-4C8F-9E57-1B0C2D3E4F53")]
    [TypeIdentifier]
    public interface NotesMIMEHeader
    {
        bool SetHeaderVal([In] [MarshalAs(UnmanagedType.BStr)] string pHeaderValue);
    }
}
