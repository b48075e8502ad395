/*
 * Lists four load states: none, prepare, loading and download.
 */
namespace Museum.Hall
{
    public enum LoadStatus
    {
        None,
        Prepare,
        Loading,
        Download,
    }
}
