/*
 * Names one tag field, or Art for the picture; Unknown is the default.
 */
namespace ALDATO.Data
{
    public enum TagInformationType
    { 
        Unknown
      , Title
      , Artist
      , Album
      , Year
      , TrackNum   //Disc Number
      , TrackCount //Disc Count
      , Genre
      , Comments
      , Art
    }
}
