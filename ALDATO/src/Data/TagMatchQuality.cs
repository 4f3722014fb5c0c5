namespace ALDATO.Data
{
    /// <summary>
    /// Ordered from weakest to strongest, so later values may be compared as stronger.
    /// </summary>
    public enum TagMatchQuality
    {
          Unknown
        , Weak   // für Informationen die ohne Relativierung übernommen werden können, also wenn kurze Strings verglichen werden
        , Medium //levenshtein distance <= 2
        , Good   //levenshtein distance 0..2
        , BestBet // that would be my guess ....
        , FromOriginalFile //Value is read from original File
        , UserProved //gesehen am Cover oder vom Besitzer geprüft
    }
}
