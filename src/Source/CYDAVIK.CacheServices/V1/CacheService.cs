/*
 * Stores byte blobs as files under a cache folder in the host's data path and tracks them in a
 * manifest held in memory. The manifest is loaded from manifest.xml when the service is built and
 * written back only by Save. StoreOnDisk refuses priority 0 and data that cannot fit. It then
 * evicts unlocked, non-permanent entries (lowest priority first, then fewest reads) until the new
 * bytes fit, writes the file and swaps in the new manifest entry. ReadFromDisk raises the stored
 * entry's read count, which later eviction sorts by. Results come back both as promises and as
 * CacheEvent notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using CYDAVIK.Promises.V1;
using CYDAVIK.Promises.V1.Interfaces;

using CYDAVIK.CacheServices.V1.Events;
using CYDAVIK.CacheServices.V1.Exceptions;
using CYDAVIK.CacheServices.V1.Interfaces;
using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1
{
    public class CacheService : ICacheService
    {
        private readonly IApplication _application;
        private readonly IPathIO _pathIO;
        private readonly LogDelegate _log;
        private readonly LogExceptionDelegate _logException;
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(CacheManifest));
        /// <summary>
        /// Limit on the sum of the manifest entries' Size values. The int.MaxValue default leaves
        /// it effectively unbounded until SetMaxCacheSize is called.
        /// </summary>
        private int _maxCacheSize = int.MaxValue;
        /// <summary>
        /// Entries with a Priority at or above this value are left out of eviction for space. With
        /// the int.MaxValue default, only priority int.MaxValue is protected.
        /// </summary>
        private int _permanencePriority = int.MaxValue;

        public event CacheEventHandler CacheEvent;

        public string CachePath { get; private set; }

        public CacheManifest CacheManifest { get; private set; }

        private string CacheFolder => Path.Combine(_application.persistentDataPath, CachePath);

        private string ManifestPath => Path.Combine(CacheFolder, "manifest.xml");

        public CacheService(IApplication application, IPathIO pathIO, string cachePath, LogDelegate log, LogExceptionDelegate logException)
        {
            _application = application;
            _pathIO = pathIO;
            CachePath = cachePath;
            _log = log;
            _logException = logException;
            // The folder must exist before any file or the manifest is written. CreateDirectory
            // does nothing when the folder already exists.
            Directory.CreateDirectory(CacheFolder);
            CacheManifest = new CacheManifest();
            // Without a saved manifest the service starts empty, even if cached files remain on
            // disk. ClearAllCache later deletes such unlisted files.
            if (File.Exists(ManifestPath))
            {
                using (var stream = File.OpenRead(ManifestPath))
                {
                    CacheManifest = (CacheManifest)_serializer.Deserialize(stream);
                }
            }
        }

        public string GetFullCacheFilePath(CacheFile cacheFile)
        {
            // The key may contain subfolders: the key images/a.png gives <data
            // path>/cache/images/a.png. This is why StoreOnDisk calls EnsureFolderPath.
            return Path.Combine(CacheFolder, cacheFile.CacheKey);
        }

        public void AddCacheFileToManifest(CacheFile cacheFile)
        {
            // The key is not checked, so duplicates can arise here. StoreOnDisk calls Remove first
            // to avoid them.
            CacheManifest.Files.Add(cacheFile);
        }

        public IPromiseBase StoreOnDisk(CacheFile cacheFile, byte[] data)
        {
            var promise = new Promise();
            // Handlers are attached before the promise settles, so the success or failure event
            // fires when Resolve or Reject runs. Both events report the requested length.
            promise.Then(() => RaiseCacheEvent(CacheEventType.WriteToDisk, cacheFile, data.Length));
            promise.Catch(exception => RaiseCacheEvent(CacheEventType.WriteToDiskFailure, cacheFile, data.Length));
            if (cacheFile.Priority == 0)
            {
                promise.Reject(new FailedToWriteCacheException(cacheFile));
            }
            else if (!CanCacheBytesAgainstMaxCacheSize(data.Length) || !CanClearRoomFor(data.Length))
            {
                // Reached when the data alone exceeds the limit, or would not fit even with every
                // clearable entry gone. For example, with a limit of 8 and 8 bytes cached, 4 of
                // them clearable, a 5-byte store gives 8 - 4 + 5 = 9 and is refused before
                // anything is deleted.
                promise.Reject(new CacheSizeLimitMetException(cacheFile));
            }
            else
            {
                try
                {
                    // Eviction runs before the write, and the check above ensures it can reach a
                    // fit. An older entry with the same key counts toward the total and may itself
                    // be evicted.
                    ClearCacheForSpace(data.Length);
                    EnsureFolderPath(cacheFile);
                    cacheFile.FilePath = GetFullCacheFilePath(cacheFile);
                    File.WriteAllBytes(cacheFile.FilePath, data);
                    cacheFile.Size = data.Length;
                    // Drops any earlier entry with this key, so storing again replaces it instead
                    // of duplicating it. The old entry's read count is not carried over.
                    Remove(cacheFile);
                    AddCacheFileToManifest(cacheFile);
                }
                catch (Exception exception)
                {
                    _logException(exception);
                    promise.Reject(new FailedToWriteCacheException(cacheFile, exception));
                    // Returning here keeps the rejected promise from also being resolved below.
                    return promise;
                }

                promise.Resolve();
            }

            return promise;
        }

        public IPromiseBase<byte[]> ReadFromDisk(CacheFile cacheFile)
        {
            var promise = new Promise<byte[]>();
            var path = GetFullCacheFilePath(cacheFile);
            // Both a manifest entry and the file on disk are required.
            if (!HasCacheFile(cacheFile.CacheKey) || !File.Exists(path))
            {
                // Raised directly, with zero bytes, because no handler on this promise reports
                // failures.
                RaiseCacheEvent(CacheEventType.ReadFromDiskFailure, cacheFile, 0);
                promise.Reject(new MissingCacheFileException(cacheFile));
                return promise;
            }

            var data = File.ReadAllBytes(path);
            // Swaps in the manifest entry so the read count grows on the stored object, which
            // eviction order and Save use. The caller may pass a new CacheFile that holds only the
            // key.
            cacheFile = GetCacheFile(cacheFile.CacheKey);
            cacheFile.AccessCount++;
            RaiseCacheEvent(CacheEventType.ReadFromDisk, cacheFile, data.Length);
            promise.Resolve(data);
            return promise;
        }

        public CacheFile GetCacheFile(string key)
        {
            // Gives the first entry with the key, or null when none matches.
            return CacheManifest.Files.FirstOrDefault(file => file.CacheKey == key);
        }

        public bool HasCacheFile(string key)
        {
            return CacheManifest.HasKey(key);
        }

        public void EnsureFolderPath(CacheFile cacheFile)
        {
            Directory.CreateDirectory(_pathIO.GetDirectoryName(GetFullCacheFilePath(cacheFile)));
        }

        public void Remove(CacheFile cacheFile)
        {
            CacheManifest.Remove(cacheFile.CacheKey);
        }

        public void RaiseCacheEvent(CacheEventArgs cacheEventArgs)
        {
            CacheEvent?.Invoke(this, cacheEventArgs);
        }

        private void RaiseCacheEvent(CacheEventType type, CacheFile cacheFile, int numBytes)
        {
            // The event path is built from the key, so it is filled in even when FilePath was
            // never set.
            RaiseCacheEvent(new CacheEventArgs(type, GetFullCacheFilePath(cacheFile), cacheFile.SourcePath, numBytes, cacheFile.AccessCount));
        }

        public bool ClearFileFromCache(CacheFile cacheFile)
        {
            // A locked entry stays on disk and in the manifest, and false tells the caller nothing
            // was removed.
            if (cacheFile.GetIsLocked())
            {
                return false;
            }

            File.Delete(GetFullCacheFilePath(cacheFile));
            Remove(cacheFile);
            return true;
        }

        public void ClearAllCache()
        {
            // Keeps the files of locked entries and the manifest. GetFullPath normalizes both
            // sides so that separator or relative-path differences do not break the match. Every
            // other file under the folder is deleted, including unlisted files and files in
            // subfolders; permanence is not considered here.
            var keptPaths = CacheManifest.Files.Where(file => file.GetIsLocked()).Select(GetFullCacheFilePath).Append(ManifestPath).Select(Path.GetFullPath).ToList();
            foreach (var path in Directory.GetFiles(CacheFolder, "*", SearchOption.AllDirectories).Where(path => !keptPaths.Contains(Path.GetFullPath(path))))
            {
                File.Delete(path);
            }

            // The manifest is trimmed to match, leaving only locked entries.
            CacheManifest.Files.RemoveAll(file => !file.GetIsLocked());
        }

        public void ClearAllCachePriority(int priority)
        {
            // ToList copies the matches because ClearFileFromCache removes entries from Files
            // during the loop. Locked entries of this priority stay.
            foreach (var file in CacheManifest.Files.Where(file => file.Priority == priority).ToList())
            {
                ClearFileFromCache(file);
            }
        }

        public int GetTotalCachedDataOnDisk()
        {
            // Sums the recorded Size values, not what is actually on disk, so an entry whose file
            // has vanished still counts.
            return CacheManifest.Files.Sum(file => file.Size);
        }

        public bool ClearCacheForSpace(int dataLength)
        {
            // The lowest priority goes first, and within a priority the least-read entry goes
            // first. ToList takes a snapshot because clearing changes the manifest.
            foreach (var file in GetClearableFiles().OrderBy(file => file.Priority).ThenBy(file => file.AccessCount).ToList())
            {
                // Checked before each removal so eviction stops at the first fit. A dataLength of
                // 0 only brings the current total within the limit.
                if (Fits(GetTotalCachedDataOnDisk(), dataLength))
                {
                    break;
                }

                ClearFileFromCache(file);
                _log("Cleared {0} for space", file.CacheKey);
            }

            // Returns false when locked and permanent entries alone leave too little room.
            // StoreOnDisk ignores this result because CanClearRoomFor has already ruled that case
            // out.
            return Fits(GetTotalCachedDataOnDisk(), dataLength);
        }

        public bool CanClearRoomFor(int dataLength)
        {
            // The best case: the total that would remain if every clearable entry were evicted.
            return Fits(GetTotalCachedDataOnDisk() - GetClearableFiles().Sum(file => file.Size), dataLength);
        }

        private IEnumerable<CacheFile> GetClearableFiles()
        {
            return GetCacheFiles(false).Where(file => !file.GetIsLocked());
        }

        private bool Fits(int cachedBytes, int dataLength)
        {
            // Adding as long keeps a sum beyond int.MaxValue from wrapping to a negative number
            // and passing the check.
            return (long)cachedBytes + dataLength <= _maxCacheSize;
        }

        public void Save()
        {
            // File.Create overwrites any earlier manifest. Until this runs, changes exist only in
            // memory.
            using (var stream = File.Create(ManifestPath))
            {
                _serializer.Serialize(stream, CacheManifest);
            }
        }

        public void SetMaxCacheSize(int numOfBytes)
        {
            _maxCacheSize = numOfBytes;
            // Evicts at once until the existing total fits the new limit, as far as locked and
            // permanent entries allow.
            ClearCacheForSpace(0);
        }

        public void SetPermanenceForPriority(int priority)
        {
            // Evicts nothing now; it only changes which entries later clearing for space may take.
            _permanencePriority = priority;
        }

        public IEnumerable<CacheFile> GetCacheFiles(bool includePermanant)
        {
            return CacheManifest.Files.Where(file => includePermanant || file.Priority < _permanencePriority);
        }

        public bool CanCacheBytesAgainstMaxCacheSize(int bytes)
        {
            // Compares a single size against the limit and ignores what is already cached.
            return bytes <= _maxCacheSize;
        }
    }
}
