/*
 * Declares the document members for filling a document over COM: setting field values, adding rich
 * text and MIME bodies, filing it in a folder and saving it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Domino
{

    [ComImport]
    [Guid("29131567-2EED-1069-BF5D-00DD011186B7")]
    [DefaultMember("UniversalID")]
    [TypeIdentifier]
    public interface IDocument
    {
        /// <summary>
        /// UniversalID is DispId 0, the default value, and can be written as well as read.
        /// </summary>
        [DispId(0)]
        string UniversalID
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            set;
        }

        [DispId(0x6002002E)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesRichTextItem CreateRichTextItem([In] [MarshalAs(UnmanagedType.BStr)] string pName);

        [DispId(0x60020035)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void PutInFolder([In] [MarshalAs(UnmanagedType.BStr)] string pName, [In] bool bCreateonfail = true);

        /// <summary>
        /// Value is marshalled as a VARIANT, so a string, number, date or array can be passed in
        /// the one object argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x6002003A)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesItem ReplaceItemValue([In] [MarshalAs(UnmanagedType.BStr)] string pName, [In] [MarshalAs(UnmanagedType.Struct)] object Value);

        /// <summary>
        /// Save reports its outcome through the bool result, and all three flags cross COM as
        /// VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x6002003B)]
        bool Save([In] bool bForce, [In] bool bMakeresponse, [In] bool bMarkread = false);

        /// <summary>
        /// Omitting pName creates the entity on the item named Body.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x6002003F)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesMIMEEntity CreateMIMEEntity([In] [MarshalAs(UnmanagedType.BStr)] string pName = "Body");
    }
}
