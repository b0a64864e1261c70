/*
 * Declares a directory of databases on one server: its default Name property and OpenDatabase,
 * which yields a NotesDatabase for a database file name.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Domino
{

    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Name")]
    [Guid("29131566-2EED-1069-BF5D-00DD011186B7")]
    public interface IDbDirectory
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The file name crosses COM as a BSTR and bFailover as a VARIANT_BOOL that is false unless
        /// the caller passes true.
        /// </summary>
        [DispId(0x60020005)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesDatabase OpenDatabase([In] [MarshalAs(UnmanagedType.BStr)] string pDbfile, [In] bool bFailover = false);
    }
}
