// Stands in for the playlist, source and collection objects of the iTunes COM type library
// (IITPlaylist, IITLibraryPlaylist, IITSource and their 1-based collections).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace iTunesLib
{
    /// <summary>
    /// A list read through a 1-based index, as the iTunes collections are.
    /// </summary>
    internal class OneBasedList<T> : IEnumerable
    {
        private readonly List<T> _items;

        public OneBasedList(IEnumerable<T> items)
        {
            _items = items.ToList();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    internal class PlaylistCollection : OneBasedList<IITPlaylist>, IITPlaylistCollection
    {
        public PlaylistCollection(IEnumerable<IITPlaylist> items) : base(items)
        {
        }
    }

    internal class TrackCollection : OneBasedList<IITTrack>, IITTrackCollection
    {
        public TrackCollection(IEnumerable<IITTrack> items) : base(items)
        {
        }
    }

    internal class ArtworkCollection : OneBasedList<IITArtwork>, IITArtworkCollection
    {
        public ArtworkCollection(IEnumerable<IITArtwork> items) : base(items)
        {
        }
    }

    /// <summary>
    /// The library: its playlists, the library playlist first.
    /// </summary>
    internal class LibrarySource : IITSource
    {
        public LibrarySource(IEnumerable<IITPlaylist> playlists)
        {
            Playlists = new PlaylistCollection(playlists);
        }

        public IITPlaylistCollection Playlists { get; }
    }

    /// <summary>
    /// A playlist (a folder) or the library playlist; a file in several playlists is the same
    /// track (same TrackDatabaseID) in each.
    /// </summary>
    internal class LibraryPlaylist : IITLibraryPlaylist
    {
        public LibraryPlaylist(int id, string name, IEnumerable<LibraryFile> files)
        {
            playlistID = id;
            Name = name;
            Tracks = new TrackCollection(files.Select((file, i) => (IITTrack)new LibraryTrack(file, i + 1)));
        }

        public int playlistID { get; }

        public string Name { get; }

        public IITTrackCollection Tracks { get; }
    }
}
