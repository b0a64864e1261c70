/*
 * The rich text item type that embeds attachments; its members come from IRichTextItem.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("29131574-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface NotesRichTextItem : IRichTextItem
    {
    }
}
