/*
 * Abstracts the application's persistent data folder, which is the root the cache path is relative
 * to.
 */
namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public interface IApplication
    {
        string persistentDataPath { get; }
    }
}
