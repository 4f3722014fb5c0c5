using Xunit;

namespace MTB.Tests.ImageWorker
{
    /// <summary>
    /// J10: the format a cover is exported in (SaveImageAs itself is WPF imaging, which does not
    /// run here).
    /// </summary>
    public class ImageWorkerTests
    {
        [Fact]
        public void TheExportFormatFollowsTheExtensionInAnyCase()
        {
            Assert.Equal(global::ImageWorker.ImageEncoderFormat.Png, global::ImageWorker.ImageWorker.ImageEncoderFormatFromFileName(@"C:\Covers\Band-Song-Cover.PNG"));
        }
    }
}
