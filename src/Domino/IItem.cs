/*
 * Declares the base item interface, exposing only its Name property as DispId 0, the default
 * member; IRichTextItem redeclares that same property for itself.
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
    [Guid("2913156B-2EED-1069-BF5D-00DD011186B7")]
    public interface IItem
    {
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
