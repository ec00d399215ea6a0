/*
 * Lists the four disk outcomes reported: a read or a write, each succeeding or failing.
 */
namespace CYDAVIK.CacheServices.V1.Events
{
    public enum CacheEventType
    {
        WriteToDisk,
        WriteToDiskFailure,
        ReadFromDisk,
        ReadFromDiskFailure
    }
}
