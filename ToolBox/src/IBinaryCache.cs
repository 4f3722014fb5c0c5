using System;

namespace ToolBox
{
    /// <summary>
    /// A cache of byte data, keyed by a category (type) and an id within it.
    /// </summary>
    public interface IBinaryCache
    {
        /// <summary>
        /// Largest total size of the data in bytes; null means no limit.
        /// </summary>
        long? CacheDataSize { get; set; }

        /// <summary>
        /// Number of entries.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Total size of the data in bytes.
        /// </summary>
        long CurrentSize { get; }

        /// <summary>
        /// Largest number of entries; null means no limit.
        /// </summary>
        int? MaxItems { get; set; }

        /// <summary>
        /// How long an entry stays valid unless its type has its own period; null means forever.
        /// </summary>
        TimeSpan? ValidPeriod { get; set; }

        /// <summary>
        /// Number of additions after which the limits are enforced again; null leaves that to
        /// <see cref="GarbageCollect"/>.
        /// </summary>
        int? Throttle { get; set; }

        void Init();

        void Done();

        void Add(string type, string id, byte[] data);

        bool Exists(string type, string id);

        bool Get(string type, string id, out byte[] data);

        bool Drop(string type, string id);

        void Save();

        void Clear();

        /// <summary>
        /// Drops expired entries, then the oldest ones while a limit is exceeded.
        /// </summary>
        void GarbageCollect();
    }
}
