/*
 * Extension methods on ICloudBlob check whether a blob exists and move its entire content as a
 * byte array. Exists sends an attribute request and turns not-found failures into false instead of
 * an exception. The download and upload methods both pass the data through a MemoryStream, so
 * memory use grows with blob size.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.Storage.Blob;

namespace ToolBox.Azure
{
    public static class BlobExtensions
    {
        #region general blob methods

        public static Boolean Exists(this Microsoft.WindowsAzure.Storage.Blob.ICloudBlob blob)
        {
            try
            {
                // Fetching attributes is the existence probe: if it returns normally the blob is
                // there, and the blob's properties are refreshed as a side effect.
                blob.FetchAttributes();
                return true;
            }
            catch(Microsoft.WindowsAzure.Storage.StorageException e)
            {
                // Only a not-found status (a HEAD answer carries no error details) or error code
                // means the blob is absent; any other storage failure is rethrown to the caller.
                if( 
                    e.RequestInformation.HttpStatusCode == (int)System.Net.HttpStatusCode.NotFound ||
                    e.RequestInformation.ExtendedErrorInformation != null &&
                    (
                      e.RequestInformation.ExtendedErrorInformation.ErrorCode == "BlobNotFound" ||
                      e.RequestInformation.ExtendedErrorInformation.ErrorCode == "ResourceNotFound"
                     )
                  )
                {
                    return false;
                }
                else
                {
                    // A bare throw rethrows the original StorageException with its stack trace
                    // intact.
                    throw;
                }
            }
        }

        public static Byte[] DownloadByteArray(this Microsoft.WindowsAzure.Storage.Blob.ICloudBlob blob)
        {
            using(var ms = new MemoryStream())
            {
                // The whole blob is buffered in memory, and ToArray then copies it out, so an
                // empty blob gives a zero-length array.
                blob.DownloadToStream(ms);
                return ms.ToArray();
            }
        }

        public static void UploadByteArray(this Microsoft.WindowsAzure.Storage.Blob.ICloudBlob blob, Byte[] data)
        {
            // The stream reads straight from the caller's array, and a null array fails here
            // before any request is sent.
            using (var ms = new MemoryStream(data))
            {
                blob.UploadFromStream(ms);                
            }
        }

        #endregion

    }
}
