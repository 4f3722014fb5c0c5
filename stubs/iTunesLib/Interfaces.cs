// Stands in for the interfaces of the iTunes COM type library (iTunesLib): only the members the
// iTunes connector calls. The implementations (Library*.cs) keep the library in a folder.
using System.Collections;

namespace iTunesLib
{
    /// <summary>
    /// A source of playlists; here the one local library.
    /// </summary>
    public interface IITSource
    {
        IITPlaylistCollection Playlists { get; }
    }

    /// <summary>
    /// The playlists of a source, the library playlist first.
    /// </summary>
    public interface IITPlaylistCollection : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        IITPlaylist this[int index] { get; }
    }

    public interface IITPlaylist
    {
        int playlistID { get; }
        string Name { get; }
        IITTrackCollection Tracks { get; }
    }

    /// <summary>
    /// The playlist holding every track of the library.
    /// </summary>
    public interface IITLibraryPlaylist : IITPlaylist
    {
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        IITTrack this[int index] { get; }
    }

    public interface IITTrack
    {
        ITTrackKind Kind { get; }
        /// <summary>Same value for the same track in every playlist.</summary>
        int TrackDatabaseID { get; }
        /// <summary>1-based position in the collection the track was taken from.</summary>
        int Index { get; }
        string Name { get; set; }
        string Artist { get; set; }
        string Album { get; set; }
        string Genre { get; set; }
        string Comment { get; set; }
        int Year { get; set; }
        int TrackNumber { get; set; }
        int TrackCount { get; set; }
        IITArtworkCollection Artwork { get; }
        IITArtwork AddArtworkFromFile(string filePath);
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
        /// <summary>Re-reads the track's data from its file.</summary>
        void UpdateInfoFromFile();
    }

    public interface IITArtworkCollection : IEnumerable
    {
        int Count { get; }
        /// <summary>1-based.</summary>
        IITArtwork this[int index] { get; }
    }

    public interface IITArtwork
    {
        ITArtworkFormat Format { get; }
        void SaveArtworkToFile(string filePath);
        void SetArtworkFromFile(string filePath);
        void Delete();
    }
}
