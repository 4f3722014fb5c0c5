namespace ALDATO.Data
{
    /// <summary>
    /// The writable current tag of a media item.
    /// </summary>
    public class TagWriteable : TagProposal, ITagWriteable
    {
    }
}
