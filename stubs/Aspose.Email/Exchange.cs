/*
 * Stand-in: the code imports Aspose.Email.Exchange and uses nothing from it; this marker type only
 * makes the namespace exist.
 */
namespace Aspose.Email.Exchange
{
    internal static class NamespaceMarker
    {
    }
}
