/*
 * Declares the session object that starts work with the COM server: Initialize takes an optional
 * password, and the session then hands out database directories per server and streams.
 * ConvertMime is a read-write flag kept on the session itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Domino
{
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("UserName")]
    [Guid("29131578-2EED-1069-BF5D-00DD011186B7")]
    public interface ISession
    {
        [DispId(0x60020008)]
        bool ConvertMime
        {
            [DispId(0x60020008)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020008)]
            [param: In]
            set;
        }

        /// <summary>
        /// UserName is DispId 0, the default property named by DefaultMember, and is read-only
        /// here.
        /// </summary>
        [DispId(0)]
        string UserName
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The server name crosses COM as a BSTR, and the result is a NotesDbDirectory object for
        /// that server.
        /// </summary>
        [DispId(0x60020022)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDbDirectory GetDbDirectory([In] [MarshalAs(UnmanagedType.BStr)] string pServer);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x60020025)]
        void Initialize([In] [MarshalAs(UnmanagedType.BStr)] string pPassword = "");

        [DispId(0x6002002C)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesStream CreateStream();
    }
}
