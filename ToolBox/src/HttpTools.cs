using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ToolBox
{
    #region HTTP download

    /// <summary>
    /// Http tools on a picture server
    /// </summary>
    public static class HttpTools
    {
        #region Get image data stream

        /// <summary>
        /// Gets a memory stream from a uri
        /// </summary>
        /// <param name="uri">PropertyPicture uri</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A memory stream</returns>
        public static MemoryStream DownloadImageStream(string uri, CancellationToken cancellationToken)
        {
            // Stays null unless the status is a success and the media type starts with "image", so
            // callers must check for null.
            MemoryStream result = null;
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.SendLimited(new HttpRequestMessage(HttpMethod.Get, uri), cancellationToken))
                {
                    // Could get the response
                    if ((response.IsSuccessStatusCode) && (response.Content.Headers.ContentType?.MediaType.StartsWith("image", StringComparison.OrdinalIgnoreCase) == true))
                    {
                        // Read the image binaries
                        Task<byte[]> readTask = response.Content.ReadAsByteArrayAsync();
                        // Waiting with the token makes cancellation surface as an
                        // OperationCanceledException from this call.
                        readTask.Wait(cancellationToken);
                        // The stream wraps the downloaded array, so it stays usable after the
                        // response and client are disposed.
                        result = new MemoryStream(readTask.Result);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Get Bitmap image data stream

        /// <summary>
        /// Gets a bitmap image from a uri
        /// </summary>
        /// <param name="uri">PropertyPicture uri</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A bitmap image</returns>
        public static BitmapImage DownloadBitmapImage(string uri, CancellationToken cancellationToken)
        {
            // Stays null when the status fails or the content is not an image.
            BitmapImage result = null;
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.SendLimited(new HttpRequestMessage(HttpMethod.Get, uri), cancellationToken))
                {
                    // Could get the response
                    if ((response.IsSuccessStatusCode) && (response.Content.Headers.ContentType?.MediaType.StartsWith("image", StringComparison.OrdinalIgnoreCase) == true))
                    {
                        // Read the image binaries
                        result = new BitmapImage();
                        // The content stream has to be assigned between BeginInit and EndInit.
                        result.BeginInit();
                        result.CacheOption = BitmapCacheOption.OnLoad;
                        Task<Stream> readTask = response.Content.ReadAsStreamAsync();
                        readTask.Wait(cancellationToken);
                        result.StreamSource = readTask.Result;
                        // With OnLoad, EndInit decodes the whole image here, while the response and
                        // its content stream are still open, because both are disposed as soon as
                        // this method returns.
                        result.EndInit();
                        // Freezing makes the image readable from threads other than the one that
                        // created it.
                        result.Freeze();
                    }
                }
            }
            return result;
        }

        #endregion

        #region Get image data bytes

        /// <summary>
        /// Gets image binaries from a uri
        /// </summary>
        /// <param name="uri">PropertyPicture uri</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>Image binaries</returns>
        public static byte[] DownloadImageData(string uri, CancellationToken cancellationToken)
        {
            // Stays null when the status fails or the content is not an image.
            byte[] result = null;
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.SendLimited(new HttpRequestMessage(HttpMethod.Get, uri), cancellationToken))
                {
                    // Could get the response
                    if ((response.IsSuccessStatusCode) && (response.Content.Headers.ContentType?.MediaType.StartsWith("image", StringComparison.OrdinalIgnoreCase) == true))
                    {
                        // Read the image binaries
                        Task<byte[]> readTask = response.Content.ReadAsByteArrayAsync();
                        readTask.Wait(cancellationToken);
                        result = readTask.Result;
                    }
                }
            }
            return result;
        }

        #endregion

        #region Download stream

        /// <summary>
        /// Downloads data from an HTTP GET into the given stream
        /// and rewinds that stream to its beginning.
        /// </summary>
        /// <param name="uri">Uri of the file to download</param>
        /// <param name="result">The resulting stream</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="credential">Credential to use</param>
        /// <returns>True if the download succeeded</returns>
        public static bool DownloadToStream(string uri, Stream result, CancellationToken cancellationToken, NetworkCredential credential = null)
        {
            // Build the handler
            using (HttpClientHandler handler = new HttpClientHandler())
            {
                // Set the credential
                if (credential != null)
                {
                    // Without a credential the handler keeps its default credentials.
                    handler.Credentials = credential;
                }

                // Create the client
                using (HttpClient client = new HttpClient(handler))
                {
                    // The handler and client are disposed only after the whole body has been
                    // copied into the target stream.
                    using (HttpResponseMessage response = client.SendLimited(new HttpRequestMessage(HttpMethod.Get, uri), cancellationToken))
                    {
                        // A failed status returns false before anything is written to the target
                        // stream.
                        if (response.IsSuccessStatusCode)
                        {
                            // Get the stream
                            Task<Stream> readTask = response.Content.ReadAsStreamAsync();
                            readTask.Wait(cancellationToken);
                            Stream source = readTask.Result;
                            source.CopyTo(result);
							// Rewinding lets the caller read the data right away, so the target
							// stream must be seekable.
							result.Seek(0, SeekOrigin.Begin);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }

        #endregion

        #region Test link

        /// <summary>
        /// Tests a link to see if it is available
        /// </summary>
        /// <param name="uri">Uri</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true if the link is valid</returns>
        public static bool TestLink(string uri, CancellationToken cancellationToken)
        {
            // HEAD fetches only the headers, so no body is downloaded.
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.SendLimited(new HttpRequestMessage(HttpMethod.Head, uri), cancellationToken))
                {
                    return response.IsSuccessStatusCode;
                }
            }
        }

        #endregion

        #region Test link complete information

        /// <summary>
        /// Tests a link to see if it is available and returns the content length
        /// </summary>
        /// <param name="uri">Uri to test</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="size">Content length, if known</param>
        /// <param name="lastModified">Last modified date, if known</param>
        /// <param name="credential">Credential</param>
        /// <returns>True if the link is valid</returns>
        public static bool TestLinkEx(string uri, out long? size, out DateTimeOffset? lastModified, CancellationToken cancellationToken, NetworkCredential credential = null)
        {
            // Build the handler
            using (HttpClientHandler handler = new HttpClientHandler())
            {
                // Set the credential
                if (credential != null)
                {
                    // Without a credential the handler keeps its default credentials.
                    handler.Credentials = credential;
                }

                // Create the client
                using (HttpClient client = new HttpClient(handler))
                {
                    // Test the link
                    using (HttpResponseMessage response = client.SendLimited(new HttpRequestMessage(HttpMethod.Head, uri), cancellationToken))
                    {
                        // Extract the size and date
                        size = response.Content.Headers.ContentLength;
                        // Both values are null when the server omits the headers, and they are
                        // also filled in for failed responses.
                        lastModified = response.Content.Headers.LastModified;
                        // The out values are assigned before this return, as an out parameter
                        // requires.
                        return response.IsSuccessStatusCode;
                    }
                }
            }
        }

        /// <summary>
        /// Tests a link to see if it is an image and complete link information
        /// </summary>
        /// <param name="uri">Uri to test</param>
        /// <param name="size">Content length, if known</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if the link is valid</returns>
        public static bool TestImageLink(string uri, out long? size, CancellationToken cancellationToken)
        {
            // Create a client for links
            using (HttpClient client = new HttpClient())
            {
                // Test the link
                using (HttpResponseMessage response = client.SendLimited(new HttpRequestMessage(HttpMethod.Head, uri), cancellationToken))
                {
                    // Test for forbidden
                    // This happens when using static azure blob containers
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // Use this to test
                        using (HttpResponseMessage response2 = client.SendLimited(new HttpRequestMessage(HttpMethod.Get, uri), cancellationToken))
                        {
                            // Extract the size
                            size = response2.IsSuccessStatusCode ? response2.Content.Headers.ContentLength : null;

                            // Check the response and content type
                            return response2.IsSuccessStatusCode
                                && (response2.Content.Headers.ContentType?.MediaType.StartsWith("image", StringComparison.OrdinalIgnoreCase) == true);
                        }
                    }
                    else
                    {
                        // Extract the size
                        size = response.IsSuccessStatusCode ? response.Content.Headers.ContentLength : null;

                        // Check the response and content type
                        return response.IsSuccessStatusCode
                            && (response.Content.Headers.ContentType?.MediaType.StartsWith("image", StringComparison.OrdinalIgnoreCase) == true);
                    }
                }
            }
        }


        /// <summary>
        /// Tests a link to see if it is an image
        /// </summary>
        /// <param name="uri">Uri to test</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if the link is valid</returns>
        public static bool TestImageLink(string uri, CancellationToken cancellationToken)
        {
            // The size is discarded; only the image test result is returned.
            long? size;
            return TestImageLink(uri, out size, cancellationToken);
        }

        #endregion

        #region SendLimited methods

        /// <summary>
        /// Sends a limited http request
        /// </summary>
        /// <param name="client">Sending client</param>
        /// <param name="request">Request to send</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>A running task</returns>
        public static Task<HttpResponseMessage> SendLimitedAsync(this HttpClient client, HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Start a limited connection
            object connection = ConnectionLimiterDispatcher.StartConnection(cancellationToken);

            // Wait for response so that we can stop the connection count
            // The connection will probably be closed before the content is fully
            // read but we have no way of knowing it here
            long? size = null;
            // Result on the send task below blocks until the headers arrive, so the connection
            // slot is held until then.
            Task<HttpResponseMessage> result = null;
            try
            {
                // The send is started inside the try, so the finally block always releases the
                // connection slot, even when the send throws or is cancelled.
                result = client.SendAsync(request, cancellationToken);
                if ((result.Result.Content != null) && (result.Result.Content.Headers != null))
                {
                    // The content length, which may be null, is passed to the limiter when the
                    // connection is stopped.
                    size = result.Result.Content.Headers.ContentLength;
                }
            }
            finally
            {
                // This runs on every path, so each StartConnection is matched by exactly one
                // StopConnection.
                ConnectionLimiterDispatcher.StopConnection(connection, size);
            }

            // Return the task
            return result;
        }

        /// <summary>
        /// Sends a limited http request
        /// </summary>
        /// <param name="client">Client</param>
        /// <param name="request">Request to send</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Response</returns>
        public static HttpResponseMessage SendLimited(this HttpClient client, HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Send the request
            return client.SendLimitedAsync(request, cancellationToken).Result;
        }

        #endregion

        #region Download to file

        /// <summary>
        /// Downloads a file to a path, returning the file name
        /// </summary>
        /// <param name="uri">Uri to download</param>
        /// <param name="filepath">File path to complete the name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="credential">Credential to use</param>
        /// <returns>The local file name, or null when the download failed</returns>
        public static string DownloadToFile(string uri, string filepath, CancellationToken cancellationToken, NetworkCredential credential = null)
        {
            // Build the result
            string result = filepath;
            if (PathEx.IsDirectory(result))
            {
                // Get the file name from the uri, without its query or fragment
                var name = Path.GetFileName(uri?.Split('?', '#')[0]);
                // Path.GetFileName returns null for a null uri, and in that case the directory
                // path is kept unchanged.
                if ((uri != null) && (name != null))
                {
                    // Otherwise the given path is used as the full file name.
                    result = Path.Combine(result, name);
                }
            }

            // Open the local file
            bool downloaded;
            using (FileStream target = new FileStream(result, FileMode.Create))
            {
                // Download to the local stream
                downloaded = DownloadToStream(uri, target, cancellationToken, credential);
            }
            // A failed download leaves no file behind.
            if (!downloaded)
            {
                File.Delete(result);
                return null;
            }
            return result;
        }

        #endregion
    }

    #endregion
}
