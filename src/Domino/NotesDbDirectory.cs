/*
 * The database directory type the session hands out; all its members come from IDbDirectory.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("29131566-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface NotesDbDirectory : IDbDirectory
    {
    }
}
