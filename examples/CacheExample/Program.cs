/*
 * Caches each file named after the first argument and reads it back, printing every cache event,
 * then saves the manifest and prints the total size. Program serves as both hosts CacheService
 * needs, and args[0] gives the data root, so at least one argument is required.
 */
using System;
using System.IO;
using System.Linq;

using CYDAVIK.CacheServices.V1.Interfaces;
using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1.Examples
{
    public class Program : IApplication, IPathIO
    {
        public string persistentDataPath { get; private set; }

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static void Main(string[] args)
        {
            var host = new Program { persistentDataPath = args[0] };
            var cacheService = new CacheService(host, host, "cache", (format, values) => Console.WriteLine(format, values), Console.WriteLine);
            cacheService.CacheEvent += (sender, e) => Console.WriteLine("{0} {1}: {2} bytes, read {3} times", e.Type, e.Path, e.NumBytes, e.AccessCount);
            foreach (var path in args.Skip(1))
            {
                // Only the file name becomes the key, so two paths with the same name replace each
                // other's entry. Priority 1 is used because StoreOnDisk refuses priority 0.
                var cacheFile = new CacheFile { CacheKey = Path.GetFileName(path), SourcePath = path, Priority = 1 };
                cacheService.StoreOnDisk(cacheFile, File.ReadAllBytes(path));
                cacheService.ReadFromDisk(cacheFile);
            }

            cacheService.Save();
            Console.WriteLine("Total cached bytes: {0}", cacheService.GetTotalCachedDataOnDisk());
        }
    }
}
