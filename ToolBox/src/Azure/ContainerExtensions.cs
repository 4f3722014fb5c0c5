/*
 * Extension methods on CloudBlobContainer check whether the container exists, move named blobs as
 * bytes, and store or load objects as JSON. Saving an object goes through Serialization.ToJson,
 * then UploadByteArrayToBlob, a block blob reference and BlobExtensions.UploadByteArray. Loading
 * runs the same path in reverse. Each blob name is resolved as a block blob, so reads and writes
 * through these methods expect block blobs.
 */
using System;
using Microsoft.WindowsAzure.Storage.Blob;

namespace ToolBox.Azure
{
    public static class ContainerExtensions
    {
        #region container methods

        public static Boolean Exists(this Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer container)
        {
            try
            {
                // Reading the container's attributes is the existence probe, the same pattern
                // BlobExtensions uses for a single blob.
                container.FetchAttributes();
                return true;
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException e)
            {
                // Only a not-found status (a HEAD answer carries no error details) or
                // ContainerNotFound counts as absence; a missing blob code is never expected here,
                // and anything else propagates.
                if (
                    e.RequestInformation.HttpStatusCode == (int)System.Net.HttpStatusCode.NotFound ||
                    e.RequestInformation.ExtendedErrorInformation != null &&
                    e.RequestInformation.ExtendedErrorInformation.ErrorCode == "ContainerNotFound"
                   )
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }
        public static void UploadByteArrayToBlob(this CloudBlobContainer container, byte[] data, string blobName)
        {
            // Getting the reference makes no request, so a missing container shows up only as a
            // failure from the upload.
            var blob = container.GetBlockBlobReference(blobName);
            blob.UploadByteArray(data);
        }

        public static byte[] DownloadByteArrayFromBlob(this CloudBlobContainer container, string blobName)
        {
            // A missing blob raises a StorageException from the download rather than returning
            // null or an empty array.
            var blob = container.GetBlockBlobReference(blobName);
            return blob.DownloadByteArray();
        }

        public static void SerializeObjectToBlob(this CloudBlobContainer container, Object data, string blobName)
        {
            // The object becomes JSON bytes through Serialization.ToJson, and those bytes replace
            // whatever the named blob held.
            container.UploadByteArrayToBlob(Serialization.ToJson(data), blobName);
        }

        public static T DeserializeObjectFromBlob<T>(this CloudBlobContainer container, string blobName)
        {
            // T must be a type the stored JSON can be read into, normally the type that was passed
            // when the blob was written.
            return Serialization.FromJson<T>(container.DownloadByteArrayFromBlob(blobName));
        }
        #endregion
    }
}
