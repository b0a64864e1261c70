/*
 * Raw access levels passed unchanged to GrantAccess, so each number must equal the COM server's
 * own constant.
 */
namespace Domino
{

    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("29131520-2eed-1069-bf5d-00dd011186b7", "Domino.ACLLEVEL")]
    public enum ACLLEVEL
    {
        ACLLEVEL_NOACCESS = 0,
        ACLLEVEL_DEPOSITOR = 1,
        ACLLEVEL_READER = 2,
        ACLLEVEL_AUTHOR = 3,
        ACLLEVEL_EDITOR = 4,
        ACLLEVEL_DESIGNER = 5,
        ACLLEVEL_MANAGER = 6,
    }
}
