/*
 * Exception carrying the CacheFile whose write failed, optionally wrapping the underlying error.
 */
using System;

using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1.Exceptions
{
    public class FailedToWriteCacheException : Exception
    {
        public CacheFile CacheFile { get; set; }

        public FailedToWriteCacheException(CacheFile cacheFile)
        {
            CacheFile = cacheFile;
        }

        /// <summary>
        /// Uses the file's FilePath as the message, so a null cacheFile throws
        /// NullReferenceException before the constructor body runs.
        /// </summary>
        public FailedToWriteCacheException(CacheFile cacheFile, Exception innerException) : base(cacheFile.FilePath, innerException)
        {
            CacheFile = cacheFile;
        }
    }
}
