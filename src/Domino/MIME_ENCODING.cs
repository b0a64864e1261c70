/*
 * Maps MIME transfer encodings such as quoted-printable and base64 to the COM server's numeric
 * codes, which must stay as declared.
 */
namespace Domino
{

    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("29131520-2eed-1069-bf5d-00dd011186b7", "Domino.MIME_ENCODING")]
    public enum MIME_ENCODING
    {
        ENC_NONE = 1725,
        ENC_QUOTED_PRINTABLE = 1726,
        ENC_BASE64 = 1727,
        ENC_IDENTITY_7BIT = 1728,
        ENC_IDENTITY_8BIT = 1729,
        ENC_IDENTITY_BINARY = 1730,
        ENC_EXTENSION = 1731,
    }
}
