/*
 * Describes a link to a web page from a given info source, with flags for visibility and whether
 * navigation is allowed, and round-trips it through a serialization context.
 */
namespace ALDATO.Data
{
    public class WebLink : DataIntfBase, IWebLink
    {
        public WebLink() {}
        /// <summary>
        /// Both flags default to true when omitted.
        /// </summary>
        public WebLink(InfoSource source, string url, bool visible = true, bool navigationAllowed = true)
            : this()
        {
            Source = source;
            Url = url;
            Visible = visible;
            NavigationAllowed = navigationAllowed;
        }

        public InfoSource Source { get; set; }
        public string Url { get; set; }
        public bool Visible { get; set; }
        public bool NavigationAllowed { get; set; }

        public override void Serialize(SerializationContext context)
        {
            base.Serialize(context);
            // Fields are written in a fixed order that Deserialize reads back in the same order,
            // so changing one side requires changing the other.
            context.Writer.Write(Source);
            context.Writer.Write(Url);
            context.Writer.Write(Visible);
            context.Writer.Write(NavigationAllowed);
        }

        public override void Deserialize(SerializationContext context)
        {
            base.Deserialize(context);
            Source = context.Reader.Read<InfoSource>();
            Url = context.Reader.Read<string>();
            Visible = context.Reader.Read<bool>();
            NavigationAllowed = context.Reader.Read<bool>();
        }
    }
}
