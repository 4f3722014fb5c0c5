// Stands in for the enums of the iTunes COM type library (iTunesLib) that the iTunes
// connector uses; the values are those of the type library.
namespace iTunesLib
{
    /// <summary>
    /// Kind of a track. The stand-in's library holds files only.
    /// </summary>
    public enum ITTrackKind
    {
        ITTrackKindUnknown = 0,
        ITTrackKindFile = 1
    }

    /// <summary>
    /// Format of a track's artwork.
    /// </summary>
    public enum ITArtworkFormat
    {
        ITArtworkFormatUnknown = 0,
        ITArtworkFormatJPEG = 1,
        ITArtworkFormatPNG = 2,
        ITArtworkFormatBMP = 3
    }
}
