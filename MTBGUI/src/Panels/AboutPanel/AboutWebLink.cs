namespace MTBGUI.Panels.AboutPanel
{
	/// <summary>
	/// A credits entry of the about panel; a click opens <see cref="URL"/>.
	/// </summary>
	public class AboutWebLink
	{
		public string ProviderName { get; set; }

		public string URL { get; set; }
	}
}
