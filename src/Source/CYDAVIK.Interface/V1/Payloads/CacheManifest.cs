/*
 * Holds the list of cached entries, with a key lookup and a removal that handles duplicate keys.
 */
using System.Collections.Generic;

namespace CYDAVIK.CacheServices.V1.Payloads
{
    public class CacheManifest
    {
        public List<CacheFile> Files { get; set; }

        public CacheManifest()
        {
            Files = new List<CacheFile>();
        }

        public bool HasKey(string key)
        {
            // Linear scan with string ==, so matching is ordinal and case-sensitive.
            foreach (var file in Files)
            {
                if (file.CacheKey == key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 
        /// May be multiple entries with the same Cache Key, Removes all of them.
        /// 
        /// </summary>
        public void Remove(string key)
        {
            // Walks backwards so that RemoveAt only shifts items already visited. With keys a, b,
            // b, removing b deletes index 2 and then index 1. A forward loop would skip the second
            // b.
            for (var i = Files.Count - 1; i >= 0; i--)
            {
                if (Files[i].CacheKey == key)
                {
                    Files.RemoveAt(i);
                }
            }
        }
    }
}
