/*
 * Keeps a cache of byte arrays on disk under one folder, with an in-memory index from full file
 * path to type, size and write time, which is only touched under a lock on the index itself. Init
 * must run first to create the folder and rebuild the index from the files already there. Add
 * writes the file and then indexes it, while Get, Exists and GarbageCollect judge expiry from the
 * indexed write time and the type's period from GetItemValidation. GarbageCollect deletes expired
 * entries and then the oldest ones until count and size fit the limits, and Add calls it after
 * every Throttle additions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ToolBox
{
    /// <summary>
    /// A cache of byte data in a folder: one subfolder per type and one file per entry, named by
    /// the MD5 of its id. Additions are written at once; the age of an entry is the time its file
    /// was written.
    /// </summary>
    public class BinaryCacheFiles : IBinaryCache
    {
        /// <summary>
        /// Index record of one file; Type holds the sanitized folder name, and that is the key
        /// GetItemValidation is asked about.
        /// </summary>
        private class Entry
        {
            public string Type;
            public long Size;
            public DateTime Written;
        }

        private readonly string folder;
        /// <summary>
        /// Keys are full paths, from FileName or FileInfo.FullName, so both give the same key for
        /// one file.
        /// </summary>
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        /// <summary>
        /// Sum of the indexed sizes, kept in step by Remove and by the additions in Init and Add.
        /// </summary>
        private long currentSize;
        /// <summary>
        /// Counts Add calls since the last GarbageCollect, which resets it to zero.
        /// </summary>
        private int addsSinceCollect;

        /// <param name="folder">Folder of the cache; created when missing</param>
        public BinaryCacheFiles(string folder)
        {
            this.folder = folder;
        }

        public long? CacheDataSize { get; set; }

        public int? MaxItems { get; set; }

        public TimeSpan? ValidPeriod { get; set; }

        public int? Throttle { get; set; }

        public int Count
        {
            get { lock (entries) { return entries.Count; } }
        }

        public long CurrentSize
        {
            get { lock (entries) { return currentSize; } }
        }

        /// <summary>
        /// Reads the entries that are in the folder.
        /// </summary>
        public void Init()
        {
            lock (entries)
            {
                Directory.CreateDirectory(folder);
                entries.Clear();
                currentSize = 0;
                foreach (string typeFolder in Directory.GetDirectories(folder))
                {
                    foreach (FileInfo file in new DirectoryInfo(typeFolder).GetFiles())
                    {
                        // The type comes from the folder name, which is already the sanitized form
                        // that Add stores.
                        entries[file.FullName] = new Entry { Type = Path.GetFileName(typeFolder), Size = file.Length, Written = file.LastWriteTimeUtc };
                        currentSize += file.Length;
                    }
                }
            }
        }

        public void Done()
        {
            Save();
        }

        public void Add(string type, string id, byte[] data)
        {
            string path = FileName(type, id);
            lock (entries)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
                // Dropping the old index entry first subtracts an overwritten file's old size;
                // with 500 bytes in total including a 100-byte entry, rewriting it with 40 bytes
                // gives 440, not 540.
                Remove(path);
                // The write time is read back from the file, so it compares the same way as the
                // times Init reads.
                entries[path] = new Entry { Type = TypeFolder(type), Size = data.Length, Written = File.GetLastWriteTimeUtc(path) };
                currentSize += data.Length;
                // The counter only advances when Throttle is set; with Throttle 3 the third Add
                // since the last collect triggers one.
                if (Throttle != null && ++addsSinceCollect >= Throttle.Value)
                {
                    GarbageCollect();
                }
            }
        }

        public bool Exists(string type, string id)
        {
            lock (entries)
            {
                return IsValid(FileName(type, id));
            }
        }

        /// <summary>
        /// False, and no data, when the entry is missing or expired; an expired entry is dropped.
        /// </summary>
        public bool Get(string type, string id, out byte[] data)
        {
            string path = FileName(type, id);
            data = null;
            lock (entries)
            {
                if (!IsValid(path))
                {
                    if (entries.ContainsKey(path))
                    {
                        // Delete drops both the index entry and the expired file.
                        Delete(path);
                    }
                    return false;
                }
                try
                {
                    data = File.ReadAllBytes(path);
                }
                catch (IOException)
                {
                    // The file could not be read: only the index entry is dropped and the file
                    // stays on disk.
                    Remove(path);
                    return false;
                }
            }
            return true;
        }

        public bool Drop(string type, string id)
        {
            lock (entries)
            {
                return Delete(FileName(type, id));
            }
        }

        /// <summary>
        /// Every addition is written at once, so nothing is left to write.
        /// </summary>
        public void Save()
        {
        }

        /// <summary>
        /// Deletes every entry.
        /// </summary>
        public void Clear()
        {
            lock (entries)
            {
                foreach (string path in entries.Keys.ToArray())
                {
                    Delete(path);
                }
            }
        }

        public void GarbageCollect()
        {
            lock (entries)
            {
                addsSinceCollect = 0;
                // The keys are copied to an array first because Delete changes the dictionary
                // being enumerated.
                foreach (string path in entries.Keys.Where(p => !IsValid(p)).ToArray())
                {
                    Delete(path);
                }
                // Oldest write time first, stopping as soon as both limits hold; with MaxItems 2
                // and four entries the two oldest are deleted.
                foreach (string path in entries.OrderBy(e => e.Value.Written).Select(e => e.Key).ToArray())
                {
                    if ((MaxItems == null || entries.Count <= MaxItems.Value) &&
                        (CacheDataSize == null || currentSize <= CacheDataSize.Value))
                    {
                        break;
                    }
                    Delete(path);
                }
            }
        }

        /// <summary>
        /// Reads the entries again from the folder, removes empty type folders and applies the
        /// validity periods and limits.
        /// </summary>
        public void Reorganize()
        {
            lock (entries)
            {
                // Init takes the same lock again, which the lock statement allows on the thread
                // that already holds it.
                Init();
                foreach (string typeFolder in Directory.GetDirectories(folder))
                {
                    if (!Directory.EnumerateFileSystemEntries(typeFolder).Any())
                    {
                        Directory.Delete(typeFolder);
                    }
                }
                GarbageCollect();
            }
        }

        private string FileName(string type, string id)
        {
            // Hashing the id gives a file name of fixed length made only of hex digits, whatever
            // the id contains.
            return Path.GetFullPath(Path.Combine(folder, TypeFolder(type), Toolbox.CalcMD5Hex(id, Encoding.UTF8)));
        }

        private static string TypeFolder(string type)
        {
            return PathEx.RemoveInvalidCharacters(type, '_');
        }

        private bool IsValid(string path)
        {
            Entry entry;
            if (!entries.TryGetValue(path, out entry))
            {
                return false;
            }
            TimeSpan? period = this.GetItemValidation(entry.Type);
            // Valid while write time plus period lies in the future; written at 10:00 UTC with a
            // one-hour period it is valid until 11:00 UTC, and a null period never expires.
            return period == null || entry.Written + period.Value > DateTime.UtcNow;
        }

        private void Remove(string path)
        {
            Entry entry;
            if (entries.TryGetValue(path, out entry))
            {
                currentSize -= entry.Size;
                entries.Remove(path);
            }
        }

        private bool Delete(string path)
        {
            bool known = entries.ContainsKey(path);
            Remove(path);
            if (File.Exists(path))
            {
                File.Delete(path);
                return true;
            }
            // True when a file was deleted or an index entry was known.
            return known;
        }
    }
}
