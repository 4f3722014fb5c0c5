using System;

namespace ToolBox
{
    /// <summary>
    /// A candidate image found on the web. The scorer reads ImageRatioDev, ImageHW and CoverSize
    /// by name and writes ScoreValue.
    /// </summary>
    public class WebImageInfo
    {
        /// <summary>
        /// Address of the image.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Page to link to; null links the image itself.
        /// </summary>
        public string LinkUrl { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Size of the image file in bytes, null when not known.
        /// </summary>
        public long? CoverSize { get; set; }

        /// <summary>
        /// The smaller of width and height.
        /// </summary>
        public int ImageHW
        {
            get { return Math.Min(Width, Height); }
        }

        /// <summary>
        /// How far the ratio width/height is from a square, null without a height.
        /// </summary>
        public double? ImageRatioDev
        {
            get { return Height == 0 ? (double?)null : Math.Abs((double)Width / Height - 1); }
        }

        public double ScoreValue { get; set; }
    }
}
