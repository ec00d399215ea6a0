/*
 * Describes one cached item: its key, storage and source paths, checksum, size, access count,
 * priority and an in-memory lock flag.
 */
namespace CYDAVIK.CacheServices.V1.Payloads
{
    public class CacheFile
    {
        /// <summary>
        /// Lock and Unlock only set this flag, so repeated calls are harmless and no lock count is
        /// kept.
        /// </summary>
        private bool _isLocked;

        public string CacheKey { get; set; }

        public string FilePath { get; set; }

        public string SourcePath { get; set; }

        public string Checksum { get; set; }

        public int Size { get; set; }

        public int AccessCount { get; set; }

        public int Priority { get; set; }

        public bool GetIsLocked()
        {
            return _isLocked;
        }

        public void Lock()
        {
            _isLocked = true;
        }

        public void Unlock()
        {
            _isLocked = false;
        }
    }
}
