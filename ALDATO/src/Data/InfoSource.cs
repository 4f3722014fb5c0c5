/*
 * Origin of a piece of data: the original file, user input, or one of several online lookup and
 * search sources; Unknown is 0, the default.
 */
namespace ALDATO.Data
{
    public enum InfoSource
    {
        Unknown
        , OriginalFile
        , MusicBrainz
        , Discogs
        , AcoustID
        , Amazon
        , Lastfm
        , GoogleSearch
        , BingSearch
        , iTunesSearch
        , CoverArtArchive
        , UserData
        , Ixrolia
        , Spotify
        , Bandcamp
        , Deezer
        , Web
    }
}
