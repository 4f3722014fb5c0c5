/*
 * Tests three ToolBox rules: a global connection limiter, JPEG header parsing and file-size
 * formatting. The limiter test changes a static limit, so its class joins a collection with
 * parallelization disabled and restores the limit in a finally block. The JPEG test builds a real
 * image with System.Drawing, patches its density fields and checks both header readers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ToolBox;
using Xunit;

namespace MTB.Tests.ToolBox
{
    /// <summary>
    /// Disabling parallelization keeps other collections from running while ConnectionLimiter's
    /// static counters are being changed.
    /// </summary>
    [CollectionDefinition("ConnectionLimiter", DisableParallelization = true)]
    public class ConnectionLimiterCollection
    {
    }

    [Collection("ConnectionLimiter")]
    public class ToolBoxRulesTests
    {
        [Fact]
        public void DispatcherNeverHandsOutMoreSlotsThanTheLimit()
        {
            int oldLimit = ConnectionLimiter.ConcurrentConnections;
            int before = ConnectionLimiter.CurrentConnections;
            // Setting the limit one above the connections already open lets exactly one new
            // connection in at a time.
            ConnectionLimiter.ConcurrentConnections = before + 1;
            int inside = 0, maxInside = 0;
            try
            {
                Parallel.For(0, 16, new ParallelOptions { MaxDegreeOfParallelism = 16 }, i =>
                {
                    object handle = ConnectionLimiterDispatcher.StartConnection(CancellationToken.None);
                    try
                    {
                        int now = Interlocked.Increment(ref inside);
                        int seen;
                        // This compare-and-swap loop records the peak of inside without a lock. It
                        // retries only when another thread changed maxInside in between.
                        while ((seen = maxInside) < now && Interlocked.CompareExchange(ref maxInside, now, seen) != seen)
                        {
                        }
                        Thread.Sleep(5);
                        Interlocked.Decrement(ref inside);
                    }
                    finally
                    {
                        ConnectionLimiterDispatcher.StopConnection(handle, null);
                    }
                });
                // Sixteen workers ran, but the peak is 1 and every slot was given back.
                Assert.Equal(1, maxInside);
                Assert.Equal(before, ConnectionLimiter.CurrentConnections);

                // A cancelled wait takes no slot.
                object held = ConnectionLimiterDispatcher.StartConnection(CancellationToken.None);
                var cts = new CancellationTokenSource(100);
                // The held slot fills the limit, so this call waits until the token cancels after
                // 100 ms, and then it throws.
                Assert.Throws<OperationCanceledException>(() => ConnectionLimiterDispatcher.StartConnection(cts.Token));
                ConnectionLimiterDispatcher.StopConnection(held, 10);
                // The count is back to before, which shows that the cancelled call took no slot.
                Assert.Equal(before, ConnectionLimiter.CurrentConnections);
            }
            finally
            {
                ConnectionLimiter.ConcurrentConnections = oldLimit;
            }
        }

        [Fact]
        public void JpegHeaderOfARealJpeg()
        {
            byte[] jpeg;
            using (var bmp = new Bitmap(40, 30))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            // libgdiplus writes no density (units 0): set 72 dots per inch in the JFIF segment.
            Assert.Equal("JFIF", System.Text.Encoding.ASCII.GetString(jpeg, 6, 4));
            // In the JFIF segment, byte 13 is the density unit, where 1 means dots per inch. Bytes
            // 14-15 and 16-17 are the big-endian X and Y densities.
            jpeg[13] = 1;
            jpeg[14] = 0; jpeg[15] = 72;
            jpeg[16] = 0; jpeg[17] = 72;

            int width, height, depth, channels;
            // The extension overload reports bit depth and channel count, and the test expects 8
            // and 3 for this image.
            Assert.True(jpeg.GetJpegHeaderInfo(out width, out height, out depth, out channels));
            Assert.Equal(new[] { 40, 30, 8, 3 }, new[] { width, height, depth, channels });

            int dpiX, dpiY;
            // The static ImageTools overload reports the densities that were patched in above.
            Assert.True(ImageTools.GetJpegHeaderInfo(jpeg, out width, out height, out dpiX, out dpiY));
            Assert.Equal(new[] { 40, 30, 72, 72 }, new[] { width, height, dpiX, dpiY });

            // Bytes that do not begin a JPEG make the reader return false.
            Assert.False(new byte[] { 0x89, 0x50, 0x4E, 0x47 }.GetJpegHeaderInfo(out width, out height, out depth, out channels));
        }

        [Theory]
        [InlineData("{0:fs}", 5L * 1024 * 1024, "5 mB")]
        [InlineData("{0:fs}", 3L * 1024, "3 kB")]
        [InlineData("{0:fs}", 100L, "100 Bytes")]
        [InlineData("{0:kB}", 2048L, "2 kB")]
        [InlineData("{0:gB}", 2L * 1024 * 1024 * 1024, "2 gB")]
        [InlineData("{0:B}", 2048L, "2 kB")]
        public void FileSizeText(string format, long size, string expected)
        {
            string text = string.Format(new FileSizeFormatProvider(), format, size);
            // Runs of whitespace are collapsed, so padding in the formatted text does not matter.
            // The fs format picks the unit from the size, and 2048 with the B format is expected
            // as 2 kB.
            Assert.Equal(expected, Regex.Replace(text.Trim(), @"\s+", " "));
        }
    }
}
