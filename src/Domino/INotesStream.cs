/*
 * Declares a stream object from the COM server that is opened by name with an optional charset and
 * later closed; Open reports its outcome as a bool callers should check.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Domino
{
    [ComImport]
    [Guid("29131580-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface INotesStream
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020007)]
        void Close();

        [DispId(0x60020008)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool Open([In] [MarshalAs(UnmanagedType.BStr)] string pName, [In] [MarshalAs(UnmanagedType.BStr)] string pCharset = "");
    }
}
