/*
 * Scoring criteria names; cover scoring passes three of them as ToString text.
 */
namespace ALDATO.Worker
{
    internal enum ScoreItem
    {
        ArtistMatches = 0,
        Type = 1,
        Country = 2,
        Date = 3,
        CoverExists = 4,
        CoverSize = 5,
        OriginalTagMatches = 6,
        ImageSource = 7,
        ImageHW = 8,
        ImageRatioDev = 9
    }
}
