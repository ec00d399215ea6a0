/*
 * Carries the details of one cache disk event: its kind, local and remote paths, byte count and
 * access count.
 */
using System;

namespace CYDAVIK.CacheServices.V1.Events
{
    public class CacheEventArgs : EventArgs
    {
        public CacheEventType Type { get; set; }
        public string Path { get; set; }
        public string RemotePath { get; set; }
        /// <summary>
        /// NumBytes is an int, matching the int Size on CacheFile.
        /// </summary>
        public int NumBytes { get; set; }
        public int AccessCount { get; set; }

        public CacheEventArgs(CacheEventType type, string path, string remotePath, int numBytes, int accessCount)
        {
            Type = type;
            Path = path;
            RemotePath = remotePath;
            NumBytes = numBytes;
            AccessCount = accessCount;
        }
    }
}
