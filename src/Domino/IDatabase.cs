/*
 * Declares the database members reachable over COM: its file path and title, creating documents,
 * creating a database from a template and granting access. Each member is bound by its DispId, so
 * those numbers must match the server's type library.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Domino
{

    [ComImport]
    [Guid("29131563-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    [DefaultMember("FilePath")]
    public interface IDatabase
    {
        /// <summary>
        /// DispId 0 is the default value property named by DefaultMember, and FilePath is read-only
        /// here.
        /// </summary>
        [DispId(0)]
        string FilePath
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0x60020024)]
        string Title
        {
            [DispId(0x60020024)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x60020024)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0x6002002A)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDocument CreateDocument();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x6002002B)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDatabase CreateFromTemplate([In] [MarshalAs(UnmanagedType.BStr)] string pServer, [In] [MarshalAs(UnmanagedType.BStr)] string pFile, [In] bool bInherit, [In] int lMaxsize = 0);

        /// <summary>
        /// lLevel crosses COM as its raw ACLLEVEL number, so the enum's values decide the access
        /// granted.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x6002003B)]
        void GrantAccess([In] [MarshalAs(UnmanagedType.BStr)] string pName, [In] ACLLEVEL lLevel);
    }
}
