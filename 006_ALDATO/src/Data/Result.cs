using System.Collections.Generic;

namespace ALDATO.Data
{
    public partial class Result : DataIntfBase, IResult
    {
        /// <summary>
        /// Web links of the tag proposal first, then those of the picture proposal; either part may
        /// be null and is then skipped.
        /// </summary>
        public IEnumerable<IWebLink> _AllWebLinks
        {
            get
            {
                // Lazy; proposals are read when enumerated, not when the property is fetched.
                if (_TagProposal != null)
                {
                    foreach (IWebLink webLink in _TagProposal.GetDataIntfs<IWebLink>())
                    {
                        yield return webLink;
                    }
                }
                if (_PictureProposal != null)
                {
                    foreach (IWebLink webLink in _PictureProposal.GetDataIntfs<IWebLink>())
                    {
                        yield return webLink;
                    }
                }
            }
        }

    }
}
