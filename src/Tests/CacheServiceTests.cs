/*
 * Tests CacheService with the test class itself as host. Each test instance gets a new temporary
 * data folder, so all services created in one test share the same cache folder, and a new service
 * sees only what an earlier one saved. Events and log calls are collected in lists. Store records
 * the last rejection: the promise returned by StoreOnDisk has already settled, so its Catch
 * handler runs at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CYDAVIK.CacheServices.V1.Events;
using CYDAVIK.CacheServices.V1.Exceptions;
using CYDAVIK.CacheServices.V1.Interfaces;
using CYDAVIK.CacheServices.V1.Payloads;

using Xunit;

namespace CYDAVIK.CacheServices.V1.Tests
{
    public class CacheServiceTests : IApplication, IPathIO
    {
        private readonly List<CacheEventArgs> _events = new List<CacheEventArgs>();
        private readonly List<string> _log = new List<string>();
        private Exception _rejection;

        public string persistentDataPath { get; } = Directory.CreateTempSubdirectory().FullName;

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        private CacheService CreateService()
        {
            // Only the format string or the exception message is kept, so _log.Count counts
            // evictions plus logged write failures.
            var service = new CacheService(this, this, "cache", (format, args) => _log.Add(format), exception => _log.Add(exception.Message));
            service.CacheEvent += (sender, e) => _events.Add(e);
            return service;
        }

        private CacheFile Store(CacheService service, string key, int priority, int size)
        {
            var cacheFile = new CacheFile { CacheKey = key, Priority = priority };
            _rejection = null;
            service.StoreOnDisk(cacheFile, new byte[size]).Catch(exception => _rejection = exception);
            return cacheFile;
        }

        private static IEnumerable<string> Keys(CacheService service)
        {
            return service.CacheManifest.Files.Select(file => file.CacheKey);
        }

        [Fact]
        public void Remove_TakesEveryManifestEntryWithTheKeyAndLeavesTheOthers()
        {
            var service = CreateService();
            // AddCacheFileToManifest does not remove duplicates, so "a" is listed twice.
            foreach (var key in new[] { "a", "b", "a" })
            {
                service.AddCacheFileToManifest(new CacheFile { CacheKey = key });
            }

            service.Remove(service.GetCacheFile("a"));

            Assert.False(service.HasCacheFile("a"));
            Assert.True(service.HasCacheFile("b"));
        }

        [Fact]
        public void StoreOnDisk_ThenReadFromDisk_ReturnsTheBytesAndRaisesEvents()
        {
            var service = CreateService();
            var cacheFile = new CacheFile { CacheKey = "images/a.png", SourcePath = "remote/a.png", Priority = 1 };
            byte[] read = null;

            service.StoreOnDisk(cacheFile, new byte[] { 1, 2, 3 });
            // A new CacheFile holding only the key is enough. ReadFromDisk uses the manifest
            // entry, so the AccessCount of cacheFile becomes 1.
            service.ReadFromDisk(new CacheFile { CacheKey = "images/a.png" }).Then(data => read = data);

            Assert.Equal(new byte[] { 1, 2, 3 }, read);
            Assert.Equal(new object[] { 3, 1, Path.Combine(persistentDataPath, "cache", "images/a.png") }, new object[] { cacheFile.Size, cacheFile.AccessCount, cacheFile.FilePath });
            Assert.Equal(new[] { CacheEventType.WriteToDisk, CacheEventType.ReadFromDisk }, _events.Select(e => e.Type));
            Assert.Equal("remote/a.png", _events[1].RemotePath);
        }

        [Fact]
        public void StoreOnDisk_RejectsPriorityZeroAndAWriteTheFileSystemRefuses()
        {
            var service = CreateService();
            Store(service, "zero", 0, 1);
            Assert.IsType<FailedToWriteCacheException>(_rejection);

            Store(service, "a", 1, 1);
            // The key a is already a file, so creating folder a for a/b throws an IOException. The
            // service wraps and logs it, and this is the only log entry.
            Store(service, "a/b", 1, 1);

            Assert.IsAssignableFrom<IOException>(Assert.IsType<FailedToWriteCacheException>(_rejection).InnerException);
            Assert.Equal(CacheEventType.WriteToDiskFailure, _events.Last().Type);
            Assert.Single(_log);
        }

        [Fact]
        public void ClearingForSpace_TakesTheLowestPriorityThenLeastReadAndKeepsPermanentAndLockedFiles()
        {
            var service = CreateService();
            // Files with priority 3 and up are never evicted for space.
            service.SetPermanenceForPriority(3);
            // One read places this entry after unread in eviction order, since both have priority
            // 1.
            service.ReadFromDisk(Store(service, "read", 1, 2));
            Store(service, "unread", 1, 2);
            Store(service, "locked", 1, 2).Lock();
            Store(service, "mid", 2, 2);
            Store(service, "permanent", 3, 2);

            // 10 bytes exceed the limit of 8. unread (priority 1, no reads) goes first, leaving 8
            // bytes, which fits; this makes the first log entry.
            service.SetMaxCacheSize(8);
            // 9 bytes exceed the limit on their own.
            Store(service, "huge", 1, 9);
            Assert.IsType<CacheSizeLimitMetException>(_rejection);
            // Only read and mid (4 bytes) are clearable: 8 - 4 + 5 = 9 > 8, so nothing is deleted.
            Store(service, "big", 1, 5);
            Assert.IsType<CacheSizeLimitMetException>(_rejection);
            Assert.Equal(new[] { "read", "locked", "mid", "permanent" }, Keys(service));

            // 8 + 2 exceeds 8, so read (priority 1) goes before mid (priority 2), leaving 6 + 2 =
            // 8; this makes the second log entry.
            Store(service, "new", 1, 2);
            Assert.Equal(new[] { "locked", "mid", "permanent", "new" }, Keys(service));
            Assert.Equal(2, _log.Count);
        }

        [Fact]
        public void ReadFromDisk_RejectsAFileGoneFromDiskOrNotInTheManifest()
        {
            var service = CreateService();
            var gone = Store(service, "gone", 1, 1);
            var unlisted = Store(service, "unlisted", 1, 1);
            // gone keeps its manifest entry but loses its file, while unlisted keeps its file but
            // loses its entry.
            File.Delete(gone.FilePath);
            service.Remove(unlisted);
            var rejections = new List<Exception>();

            service.ReadFromDisk(gone).Catch(rejections.Add);
            service.ReadFromDisk(unlisted).Catch(rejections.Add);

            Assert.Equal(2, rejections.OfType<MissingCacheFileException>().Count());
            Assert.Equal(CacheEventType.ReadFromDiskFailure, _events.Last().Type);
        }

        [Fact]
        public void Save_LetsANewInstanceOnTheSameCachePathSeeTheEntries()
        {
            var service = CreateService();
            Store(service, "a", 1, 1);
            // Storing the same key twice leaves one entry, because StoreOnDisk removes the old one
            // first.
            Store(service, "a", 1, 1);
            // Nothing has been saved yet, so a new service finds no manifest and starts empty.
            Assert.Empty(Keys(CreateService()));

            service.Save();

            Assert.Equal(new[] { "a" }, Keys(CreateService()));
        }

        [Fact]
        public void Clearing_LeavesLockedFilesAndDeletesUnlistedOnes()
        {
            var service = CreateService();
            var locked = Store(service, "locked", 1, 1);
            locked.Lock();
            Store(service, "one", 1, 1);
            Store(service, "two", 2, 1);
            // A file in the cache folder that no manifest entry lists.
            File.WriteAllText(Path.Combine(persistentDataPath, "cache", "unlisted"), "");

            Assert.False(service.ClearFileFromCache(locked));
            // Removes one; locked also has priority 1 but is kept.
            service.ClearAllCachePriority(1);
            Assert.Equal(new[] { "locked", "two" }, Keys(service));

            // Save writes manifest.xml, which ClearAllCache keeps along with locked files.
            service.Save();
            service.ClearAllCache();
            Assert.Equal(new[] { "locked" }, Keys(service));
            // The unlisted file and two are deleted from disk, and Order sorts the names for the
            // comparison.
            Assert.Equal(new[] { "locked", "manifest.xml" }, Directory.GetFiles(Path.Combine(persistentDataPath, "cache")).Select(Path.GetFileName).Order());
        }
    }
}
