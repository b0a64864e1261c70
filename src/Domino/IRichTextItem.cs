/*
 * Declares a rich text item that extends IItem and can embed objects into itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Domino
{

    [ComImport]
    [Guid("29131574-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface IRichTextItem : IItem
    {
        /// <summary>
        /// Hides IItem.Name with the same DispId 0, so the default property is declared directly on
        /// this interface.
        /// </summary>
        [DispId(0)]
        new string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// lType crosses COM as its raw EMBED_TYPE number, and every string argument is marshalled
        /// as a BSTR.
        /// </summary>
        [DispId(0x60030009)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NotesEmbeddedObject EmbedObject([In] EMBED_TYPE lType, [In] [MarshalAs(UnmanagedType.BStr)] string pClass, [In] [MarshalAs(UnmanagedType.BStr)] string pSource, [In] [MarshalAs(UnmanagedType.BStr)] string pName = "");
    }
}
