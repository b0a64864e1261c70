/*
 * The database type; all its members come from IDatabase.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("29131563-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    public interface NotesDatabase : IDatabase
    {
    }
}
