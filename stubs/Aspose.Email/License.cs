/*
 * Stand-in for Aspose.Email's licence loader: the stand-in has no licensing of its own, so
 * SetLicense takes the file name and does nothing.
 */
namespace Aspose.Email
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
        }
    }
}
