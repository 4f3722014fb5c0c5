using ToolBox.Azure;

namespace ALDATO.Worker.MusicBrainz
{
  /// <summary>
  /// One row of a url-info table: a cover image of a MusicBrainz release and the page that shows
  /// it. Rows are found by medium, the Base64 of the UTF-8 release id; the release id and the
  /// artwork index are the row's keys.
  /// </summary>
  public class WrkMBReleaseUrlInfo
  {
    static WrkMBReleaseUrlInfo()
    {
      TableEntityWrapper.DefineTableKeys(typeof(WrkMBReleaseUrlInfo), typeof(WrkMBReleaseUrlInfo).GetProperty("gid_release"), typeof(WrkMBReleaseUrlInfo).GetProperty("artwork_index"));
    }

    public string gid_release { get; set; }
    public string medium { get; set; }
    public int artwork_index { get; set; }
    public string imageurl { get; set; }
    public string url { get; set; }
  }
}
