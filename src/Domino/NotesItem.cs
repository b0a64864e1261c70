/*
 * The item type that ReplaceItemValue returns; its members come from IItem.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("2913156B-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface NotesItem : IItem
    {
    }
}
