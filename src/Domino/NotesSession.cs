/*
 * The session type the code creates with new NotesSession(); CoClass names the class that
 * construction makes, and all its members come from ISession.
 */
using System;
using System.Runtime.InteropServices;

namespace Domino
{
    [ComImport]
    [Guid("29131578-2EED-1069-BF5D-00DD011186B7")]
    [CoClass(typeof(NotesSessionClass))]
    [TypeIdentifier]
    public interface NotesSession : ISession
    {
    }
}
