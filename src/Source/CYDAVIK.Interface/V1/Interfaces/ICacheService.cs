/*
 * Defines a disk cache whose entries are CacheFile records kept in a CacheManifest. Stores and
 * reads return promises from CYDAVIK.Promises, so callers see completion through the promise
 * rather than through a direct return value. Every disk read or write, whether it succeeds or
 * fails, is reported through CacheEvent with a CacheEventArgs whose type is one of the four
 * CacheEventType values. Space is governed by three settings working together: a maximum size in
 * bytes, each CacheFile's int Priority, and a permanence threshold below which entries may be
 * overwritten to make room. Sizes and lengths are int throughout, so totals above int.MaxValue
 * cannot be represented.
 */
using System.Collections.Generic;

using CYDAVIK.Promises.V1.Interfaces;

using CYDAVIK.CacheServices.V1.Payloads;
using CYDAVIK.CacheServices.V1.Events;

namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public interface ICacheService
    {
        /// <summary>
        /// Cache source event. This is raised whenever a reading, writing or failure to read or write from/to the disk.
        /// </summary>
        event CacheEventHandler CacheEvent;

        /// <summary>
        /// The local path to the current location of the cache. Relative to the Application.persistentDataPath.
        /// </summary>
        /// <value>The cache path.</value>
        string CachePath { get; }

        /// <summary>
        /// Gets the cache manifest in memory. Updated automatically as you make changes on the cache. It is updated
        /// automatically by adding, removing and saving through the CacheService. It may be explicitly by calling Save()
        /// and not all additions, removals, or saves will cause a write to file. Meaning that an instance created in a different
        /// thread that has a shared cache path will not have an updated view of the manifest UNLESS you explicitly call Save().
        /// Therefore if you change the cache in one thread or in-memory instance you should call Save() before doing operations
        /// with the shared cache path. Data files that exists in the file but is not in the manifest may be deleted as it is not
        /// "managed." Therefore be sure to call Save() before ClearAllCache or other operations that may insert or remove
        /// cache files.
        /// </summary>
        /// <value>The cache manifest.</value>
        CacheManifest CacheManifest { get; }

        /// <summary>
        /// Gets the full cache file path for a cached file. This includes both the CachePath and the CacheKey provided.
        /// </summary>
        /// <returns>The full cache file path.</returns>
        /// <param name="cacheFile">Cache file.</param>
        string GetFullCacheFilePath(CacheFile cacheFile);

        /// <summary>
        /// The manifest's list does not reject duplicate keys on its own, and CacheManifest.Remove
        /// deletes every entry sharing a key, so adding a key that is already present can leave
        /// several entries that are later removed together.
        /// </summary>
        void AddCacheFileToManifest(CacheFile cacheFile);

        /// <summary>
        /// Stores data on disk using the settings provided. Data will not be written without a non zero priority.Will not write due to 
        /// priority and cache size limit settings.
        /// </summary>
        /// <returns>True if data is written to the cache file.</returns>
        /// <param name="cacheFile">Cache file.</param>
        /// <param name="data">Data.</param>
        IPromiseBase StoreOnDisk(CacheFile cacheFile, byte[] data);

        /// <summary>
        /// Reads a cache file from the disk.
        /// </summary>
        /// <returns>The cached bytes.</returns>
        /// <param name="cacheFile">Settings to read the cache with.</param>
        IPromiseBase<byte[]> ReadFromDisk(CacheFile cacheFile);

        /// <summary>
        /// Gets a CacheFile for the provided key. This does not make a copy and any changes to the CacheFile will be shared with 
        /// the manifest the next time it is saved. Therefore be sure to call Save() after you make changes that you do not want
        /// persisted to disk.
        /// </summary>
        /// <returns>The cache file.</returns>
        /// <param name="key">Key.</param>
        CacheFile GetCacheFile(string key);

        /// <summary>
        /// Returns whether or not a cache file with the provided key exists in the cache manifest. 
        /// </summary>
        /// <returns>True if a CacheFile is registered in the manifest.</returns>
        /// <param name="key">Key.</param>
        bool HasCacheFile(string key);

        /// <summary>
        /// Takes the CacheFile rather than a path string; GetFullCacheFilePath is the member that
        /// combines CachePath with the file's key into a full location.
        /// </summary>
        void EnsureFolderPath(CacheFile cacheFile);
        /// <summary>
        /// Distinct from ClearFileFromCache, which is documented as the filesystem clear and
        /// reports failure on locked files through its bool; this member returns nothing.
        /// </summary>
        void Remove(CacheFile cacheFile);
        /// <summary>
        /// Public, so code outside an implementation can push its own CacheEventArgs to CacheEvent
        /// subscribers.
        /// </summary>
        void RaiseCacheEvent(CacheEventArgs cacheEventArgs);

        /// <summary>
        /// Clears a file from cache. If the cache file is locked, then this will fail and return false.
        /// </summary>
        /// <returns>Whether or not the cache file was successfully cleared.</returns>
        /// <param name="cacheFile">Cache file to clear from the filesystem.</param>
        bool ClearFileFromCache(CacheFile cacheFile);

        /// <summary>
        /// Force the cache to clear all cache. This may also remove data that exists in the cache directory but does not exist in the 
        /// manifest. Will not remove cache files that are locked. Be sure to call Save() to update the manifest when this operation
        /// is complete.
        /// </summary>
        void ClearAllCache();

        /// <summary>
        /// Takes an int in the same units as CacheFile.Priority; ClearAllCache is the variant
        /// without a priority argument.
        /// </summary>
        void ClearAllCachePriority(int priority);

        /// <summary>
        /// The result is an int, so like CacheFile.Size it cannot exceed int.MaxValue bytes.
        /// </summary>
        int GetTotalCachedDataOnDisk();

        /// <summary>
        /// Returns true if it has cleared cache with the total bytes of the data provided. Clears at least the provided amount of data.
        /// This may clear more data than is strictly needed. 
        /// </summary>
        /// <returns><c>true</c>, if there is cache room for the specified size of data, <c>false</c> otherwise.</returns>
        /// <param name="dataLength">Data length.</param>
        bool ClearCacheForSpace(int dataLength);

        /// <summary>
        /// Takes the same int length as ClearCacheForSpace but returns only a bool, so it can be
        /// called before ClearCacheForSpace with the same argument.
        /// </summary>
        bool CanClearRoomFor(int dataLength);

        /// <summary>
        /// Saves the manifest to disk.
        /// </summary>
        void Save();

        /// <summary>
        /// Sets the max cache size. Will ClearCacheForSpace if the current cache size is greater than the provided. 
        /// </summary>
        /// <param name="numOfBytes">Cache size in Bytes.</param>
        void SetMaxCacheSize(int numOfBytes);

        /// <summary>
        /// Sets the lower bounds for permanance. Meaning that all cached data below the provided priority is eligible to be overwritten, 
        /// if there is not enough room in the cache. This does not mean that it will clear any file below that priority, but 
        /// rather that a cached file may be written at that priority if there is a cache overrun to make room for that file.
        /// </summary>
        /// <param name="priority">Priority.</param>
        void SetPermanenceForPriority(int priority);

        /// <summary>
        /// The includePermanant flag chooses whether entries at or above the threshold from
        /// SetPermanenceForPriority are included; the result is an IEnumerable, so it may be
        /// evaluated lazily.
        /// </summary>
        IEnumerable<CacheFile> GetCacheFiles(bool includePermanant);

        /// <summary>
        /// Checks an int byte count against the limit set by SetMaxCacheSize, in the same units as
        /// its numOfBytes argument.
        /// </summary>
        bool CanCacheBytesAgainstMaxCacheSize(int bytes);
    }
}
