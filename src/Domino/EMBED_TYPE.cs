/*
 * Raw codes for the lType argument of EmbedObject; the COM server reads the numbers, so they must
 * stay as declared.
 */
namespace Domino
{

    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("29131520-2eed-1069-bf5d-00dd011186b7", "Domino.EMBED_TYPE")]
    public enum EMBED_TYPE
    {
        EMBED_OBJECTLINK = 1452,
        EMBED_OBJECT = 1453,
        EMBED_ATTACHMENT = 1454,
    }
}
