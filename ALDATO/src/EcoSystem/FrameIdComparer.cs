/*
 * Orders ID3v2 frames so every frame with id PRIV sorts after all other frames.
 */
using System.Collections.Generic;
using TagLib.Id3v2;

namespace ALDATO.EcoSystem
{
    class FrameIdComparer : IComparer<Frame>
    {
        public FrameIdComparer() { }
        public int Compare(Frame x, Frame y)
        {
            return Comparer<bool>.Default.Compare(x.FrameId == "PRIV", y.FrameId == "PRIV");
        }
    }
}
