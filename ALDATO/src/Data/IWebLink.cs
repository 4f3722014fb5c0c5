/*
 * Link with its source, URL and flags for visibility and whether navigation is allowed.
 */
using System;

namespace ALDATO.Data
{
    public interface IWebLink : IDataIntfBase
    {
        InfoSource Source { get; set; }
        string Url { get; set; }
        Boolean Visible { get; set; }
        Boolean NavigationAllowed { get; set; }
    }
}
