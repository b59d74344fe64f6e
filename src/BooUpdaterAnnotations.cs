/*
 * Holds a shared object used as a source-location failure marker.
 */
namespace BooUpdater
{
    class BooUpdaterAnnotations
    {
        public static object SourceLocationFixFailure = new object();
    }
}
