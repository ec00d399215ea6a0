/*
 * Exception carrying the CacheFile that could not be stored because the cache size limit was
 * reached.
 */
using System;

using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1.Exceptions
{
    public class CacheSizeLimitMetException : Exception
    {
        public CacheFile CacheFile { get; private set; }

        public CacheSizeLimitMetException(CacheFile cacheFile)
        {
            CacheFile = cacheFile;
        }
    }
}
