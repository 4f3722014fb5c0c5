using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace ToolBox.Azure
{
    /// <summary>
    /// A cache of byte data in one blob container of a storage account: one blob per entry, named
    /// by its type and the MD5 of its id. Additions are written at once; the age of an entry is the
    /// time its blob was last written. Sizes and limits are not enforced here: they belong to the
    /// local cache in front of it.
    /// </summary>
    public class BinaryCacheAzure : IBinaryCache
    {
        private readonly CloudBlobContainer container;

        /// <param name="storageAccount">Account that holds the cache's container</param>
        public BinaryCacheAzure(CloudStorageAccount storageAccount)
        {
            container = storageAccount.CreateCloudBlobClient().GetContainerReference(AzureToolbox.BuildContainerName("BinaryCache"));
        }

        public long? CacheDataSize { get; set; }

        public int? MaxItems { get; set; }

        public TimeSpan? ValidPeriod { get; set; }

        public int? Throttle { get; set; }

        public int Count
        {
            get { return Blobs().Count(); }
        }

        public long CurrentSize
        {
            get { return Blobs().Sum(e => e.Properties.Length); }
        }

        /// <summary>
        /// Creates the container when it is missing.
        /// </summary>
        public void Init()
        {
            container.CreateIfNotExists();
        }

        public void Done()
        {
            Save();
        }

        public void Add(string type, string id, byte[] data)
        {
            Blob(type, id).UploadByteArray(data);
        }

        public bool Exists(string type, string id)
        {
            CloudBlockBlob blob = Blob(type, id);
            return blob.Exists() && IsValid(type, blob);
        }

        /// <summary>
        /// False, and no data, when the entry is missing or expired.
        /// </summary>
        public bool Get(string type, string id, out byte[] data)
        {
            CloudBlockBlob blob = Blob(type, id);
            data = null;
            try
            {
                byte[] blobData = blob.DownloadByteArray();
                if (!IsValid(type, blob))
                {
                    return false;
                }
                data = blobData;
                return true;
            }
            catch (StorageException ex)
            {
                if (ex.RequestInformation.HttpStatusCode == (int)HttpStatusCode.NotFound)
                {
                    return false;
                }
                throw;
            }
        }

        public bool Drop(string type, string id)
        {
            return Blob(type, id).DeleteIfExists();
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
            foreach (CloudBlob blob in Blobs().ToArray())
            {
                blob.DeleteIfExists();
            }
        }

        /// <summary>
        /// Drops expired entries.
        /// </summary>
        public void GarbageCollect()
        {
            foreach (CloudBlob blob in Blobs().ToArray())
            {
                if (!IsValid(blob.Name.Substring(0, blob.Name.LastIndexOf('/')), blob))
                {
                    blob.DeleteIfExists();
                }
            }
        }

        private CloudBlockBlob Blob(string type, string id)
        {
            return container.GetBlockBlobReference(type + "/" + Toolbox.CalcMD5Hex(id, Encoding.UTF8));
        }

        private IEnumerable<CloudBlob> Blobs()
        {
            return container.ListBlobs(null, true).OfType<CloudBlob>();
        }

        private bool IsValid(string type, CloudBlob blob)
        {
            TimeSpan? period = this.GetItemValidation(type);
            return period == null || blob.Properties.LastModified == null || blob.Properties.LastModified.Value.UtcDateTime + period.Value > DateTime.UtcNow;
        }
    }
}
