/*
 * Exception carrying the CacheFile whose data was expected on disk but not found.
 */
using System;

using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1.Exceptions
{
    public class MissingCacheFileException : Exception
    {
        public CacheFile CacheFile { get; private set; }

        public MissingCacheFileException(CacheFile cacheFile)
        {
            CacheFile = cacheFile;
        }
    }
}
