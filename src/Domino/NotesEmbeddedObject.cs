/*
 * The object EmbedObject returns for an embedded file; the code only holds it, so it declares no
 * members.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("6A2B0A4E-3D41-4C8F-9E57-1B0C2D3E4F51")]
    [TypeIdentifier]
    public interface NotesEmbeddedObject
    {
    }
}
