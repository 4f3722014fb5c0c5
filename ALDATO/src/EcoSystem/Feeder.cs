/*
 * Holds three storage-side helpers. ServerStatusConfig is a server-state record with fixed
 * defaults. StorageObjects parses an Azure storage account from a connection string, caches it
 * until that string changes, and hands out named queues, tables and a blob container.
 * TwoStepBinaryCache puts a local file cache in front of a cloud cache. Reads try the local cache
 * first and copy cloud hits back into it, writes go to both, and sizing, limits and cleanup apply
 * to the local cache only.
 */
using System;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;
using ToolBox;
using ToolBox.Azure;
using Microsoft.WindowsAzure.Storage.Queue;
using ALDATO.Data;
using System.Security;

namespace ALDATO.EcoSystem
{
  public class ServerStatusConfig
  {
    public ServerStatusConfig ()
    {
      // Defaults are version 1, not available, AvailableAgainUTC at default(DateTime), and
      // MinAppVersion taken from the assembly that defines the instance's runtime type.
      Version = 1;
      State = ServerStatus.State.NotAvailable;
      AvailableAgainUTC = default (DateTime);
      MinAppVersion = GetType().Assembly.GetName().Version;
    }

    public int Version { get; set; }
    public ServerStatus.State State { get; set; }
    public DateTime AvailableAgainUTC { get; set; }

    public string AvailableAgainLocalString
    {
      get
      {
        // Converted to machine-local time and formatted with the current culture on every read, so
        // nothing is stored.
        return AvailableAgainUTC.ToLocalTime().ToString();
      }
    }

    public Version MinAppVersion { get; set; }
  }

  /// <summary>
  /// Either the shared Default instance, which starts with no connection string, or an instance
  /// built with its own connection string; the account and clients derive from that string.
  /// </summary>
  public class StorageObjects
  {
    static StorageObjects instance = null;
    string connectionString;
    CloudStorageAccount storageAccount;

    StorageObjects()
    {

    }

    public StorageObjects(string storageAccountConnectionString):this()
    {
      connectionString = storageAccountConnectionString;
    }

    /// <summary>
    /// Created lazily with no lock. Its connection string stays null until
    /// StorageAccountConnectionString is set, so StorageAccount throws before then.
    /// </summary>
    public static StorageObjects Default
    {
      get
      {
        if (instance == null)
          instance = new StorageObjects();

        return instance;
      }
    }
    
    public CloudStorageAccount StorageAccount
    {
      get
      {
        // Parsed once and then reused. A null or empty connection string throws before parsing is
        // attempted.
        if (storageAccount == null)
        {
          if (string.IsNullOrEmpty(connectionString))
            throw new Exception("No connection string for azure storage account defined");

          storageAccount = CloudStorageAccount.Parse(StorageAccountConnectionString);
        }

        return storageAccount;
      }
    }

    void setStorageAccount(CloudStorageAccount value)
    {
      this.storageAccount = value;
    }

    public string StorageAccountConnectionString
    {
      get
      {
        return connectionString;
      }
      set
      {
        // A different value drops the cached account, so the next StorageAccount read parses the
        // new string; assigning the same string keeps the cached account.
        if (!string.Equals(this.connectionString, value))
          setStorageAccount(null);

        this.connectionString = value;
      }
    }

    CloudQueue getQueue(string type, bool createIfNotExists)
    {
      // Each call creates a fresh queue client. The queue name passes through
      // AzureToolbox.BuildContainerName, and CreateIfNotExists makes a round trip to the service.
      CloudQueueClient queueClient = StorageAccount.CreateCloudQueueClient();
      CloudQueue result = queueClient.GetQueueReference(AzureToolbox.BuildContainerName(type));

      if (createIfNotExists)
        result.CreateIfNotExists();

      return result;
    }

    Microsoft.WindowsAzure.Storage.Table.CloudTable getTable(string tableName, bool createIfNotExists)
    {
      Microsoft.WindowsAzure.Storage.Table.CloudTableClient tableClient = StorageAccount.CreateCloudTableClient();
      // Table names are used exactly as given, unlike queue and container names, which go through
      // BuildContainerName.
      Microsoft.WindowsAzure.Storage.Table.CloudTable result = tableClient.GetTableReference(tableName);

      if (createIfNotExists)
        result.CreateIfNotExists();

      return result;
    }

    CloudBlobContainer getBlobContainer(string type, bool createIfNotExists)
    {
      CloudBlobClient blobClient = StorageAccount.CreateCloudBlobClient();
      // The container name is built the same way as queue names.
      CloudBlobContainer result = blobClient.GetContainerReference(AzureToolbox.BuildContainerName(type));

      result.CreateIfNotExists();

      if (createIfNotExists)
        result.CreateIfNotExists();

      return result;
    }

    public CloudQueue Queue_AmazonASINs(bool createIfNotExists = true)
    {
      // These accessors fix the storage names, so callers never spell them; by default they create
      // the resource if it is missing.
      return getQueue("amazonasins", createIfNotExists);
    }

    public CloudTable Table_AmazonUrlInfo(bool createIfNotExists = true)
    {
      return getTable("AmazonUrlInfo", createIfNotExists);
    }

    public CloudQueue Queue_DiscogsReleases(bool createIfNotExists = true)
    {
      return getQueue("discogsreleases", createIfNotExists);
    }

    public CloudTable Table_DiscogsUrlInfo(bool createIfNotExists = true)
    {
      return getTable("DiscogsUrlInfo", createIfNotExists);
    }

    public CloudBlobContainer Blob_Maintenance(bool createIfNotExists = true)
    {
      return getBlobContainer("Maintenance", true);      
    }
  }

  /// <summary>
  /// Sizing, count, validity and throttle settings all forward to the local cache; the cloud cache
  /// takes part only in init, done, add, exists, get and save.
  /// </summary>
  public class TwoStepBinaryCache : IBinaryCache
  {
    public BinaryCacheFiles localC;
    public BinaryCacheAzure cloudC;

    public TwoStepBinaryCache(BinaryCacheFiles locCache, BinaryCacheAzure cloudCache)
    {
      this.localC = locCache;
      this.cloudC = cloudCache;
    }

    /// <summary>
    /// When true, a Get served from the local cache also uploads the item to the cloud cache if the
    /// cloud lacks it.
    /// </summary>
    bool learnFromLocal;
    public bool LearnFromLocal { get => learnFromLocal; set => learnFromLocal = value; }

    public long? CacheDataSize
    {
      get { return localC.CacheDataSize; }
      set { localC.CacheDataSize = value; }
    }

    public int Count
    {
      get { return localC.Count; }
    }

    public long CurrentSize
    {
      get { return localC.CurrentSize; }
    }

    public int? MaxItems
    {
      get
      {
        return localC.MaxItems;
      }
      set
      {
        localC.MaxItems = value;
      }
    }

    public TimeSpan? ValidPeriod
    {
      get
      {
        return localC.ValidPeriod;
      }
      set
      {
        localC.ValidPeriod = value;
      }
    }

    public int? Throttle
    {
      get
      {
        return localC.Throttle;
      }
      set
      {
        localC.Throttle = value;
      }
    }

    public void Init()
    {
      // Init starts the local cache before the cloud cache, and Done shuts them down in the
      // reverse order.
      localC.Init();
      cloudC.Init();
    }

    public void Done()
    {
      cloudC.Done();
      localC.Done();
    }

    public void Add(string type, string id, byte[] data)
    {
      // If the local Add throws, the cloud Add is not reached.
      localC.Add(type, id, data);
      cloudC.Add(type, id, data);
    }

    public bool Exists(string type, string id)
    {
      // The cloud cache is consulted only on a local miss.
      return localC.Exists(type, id) || cloudC.Exists(type, id);
    }

    public bool Get(string type, string id, out byte[] data)
    {
      // Trace: a local hit returns true; a local miss with a cloud hit copies the bytes into the
      // local cache and returns true; a miss in both returns false, with data as left by the cloud
      // Get.
      bool bResult = localC.Get(type, id, out data);

      if (!bResult)
      {
        if (cloudC.Get(type, id, out data))
        {
          localC.Add(type, id, data);
          bResult = true;
        }
      }
      else if (learnFromLocal && !cloudC.Exists(type, id))
      {
        try
        {
          // A failed upload is ignored, so the local hit is still returned.
          cloudC.Add(type, id, data);
        }
        catch
        {

        }
      }

      return bResult;
    }

    public bool Drop(string type, string id)
    {
      // Drop, Clear and GarbageCollect touch only the local cache. An item removed here can still
      // come back from the cloud on a later Get.
      return localC.Drop(type, id);
    }

    public void Save()
    {
      localC.Save();
      cloudC.Save();
    }

    public void Clear()
    {
      localC.Clear();
    }

    public void GarbageCollect()
    {
      localC.GarbageCollect();
    }
  }
}
