using System;
using System.IO;
using System.Net;
using ALDATO.Data;
using ALDATO.EcoSystem;
using Logging;
using ToolBox;

namespace ALDATO.Worker
{
    /// <summary>
    /// Base of every worker: initialised once before its first run, then a run for a media item or
    /// for an album.
    /// </summary>
    [CacheLocal(CacheTypeImage, 30)]
    [CacheAzure(CacheTypeImage, 90)]
    public abstract class WrkBase : IBaseWorker
    {
        #region declarations
        /// <summary>
        /// Cache type of downloaded images, keyed by the MD5 of their url.
        /// </summary>
        public const string CacheTypeImage = "Image";

        protected IProcessWorker processWorker;
        readonly object initLock = new object();
        bool initialized;
        #endregion

        #region constructors
        protected WrkBase(IProcessWorker processWorker)
        {
            this.processWorker = processWorker;
        }
        #endregion

        #region methodes
        protected abstract void Init();

        protected abstract ProceedingResult ProcessIntern(IJob job, IMediaItem mediaItem);

        /// <summary>
        /// Unless overridden an album is worked on like any other media item.
        /// </summary>
        protected virtual ProceedingResult ProcessInternAlbum(IJob job, IAlbumItem albumItem)
        {
            return ProcessIntern(job, albumItem);
        }

        /// <summary>
        /// Runs Init once, then the album or the item run.
        /// </summary>
        public ProceedingResult Process(IJob job, IMediaItem mediaItem)
        {
            lock (initLock)
            {
                if (!initialized)
                {
                    Init();
                    initialized = true;
                }
            }
            var albumItem = mediaItem as IAlbumItem;
            return albumItem != null ? ProcessInternAlbum(job, albumItem) : ProcessIntern(job, mediaItem);
        }

        /// <summary>
        /// Downloads an image, from the cache when useCache and it holds it, sized to the job's
        /// MaxPictureSize; null when it cannot be had (the error goes to the media item).
        /// </summary>
        public static byte[] GetImage<T>(IJob job, IProcessWorker processWorker, IMediaItem mediaItem, string url, InfoSource infoSource, NetworkCredential credential, bool useCache) where T : class
        {
            IBinaryCache cache = useCache ? processWorker.Cache : null;
            string cacheKey = Toolbox.CalcMD5Hex(url, System.Text.Encoding.UTF8);
            byte[] data;
            if (cache != null && cache.Get(CacheTypeImage, cacheKey, out data))
                return data;

            try
            {
                using (var stream = new MemoryStream())
                {
                    if (!HttpTools.DownloadToStream(url, stream, job.CancellationToken, credential))
                    {
                        Log<T>.LogInfo("{0}: image of {1} not loaded: {2}", mediaItem.DebugDisplayName, infoSource, url);
                        return null;
                    }
                    data = stream.ToArray();
                }

                // A picture that already fits is taken as it is.
                int width, height, dpiX, dpiY;
                if (!ImageTools.GetJpegHeaderInfo(data, out width, out height, out dpiX, out dpiY) || width > job.Options.MaxPictureSize || height > job.Options.MaxPictureSize)
                    data = ImageWorker.ImageWorker.Resize(data, job.Options.MaxPictureSize, job.CancellationToken);
            }
            catch (Exception ex)
            {
                job.CancellationToken.ThrowIfCancellationRequested();
                Log<T>.LogError("{0}: image {1} failed: {2}", mediaItem.DebugDisplayName, url, ex.Message);
                mediaItem.AddExceptionError(ex);
                return null;
            }

            if (cache != null && data != null)
                cache.Add(CacheTypeImage, cacheKey, data);
            return data;
        }
        #endregion
    }
}
