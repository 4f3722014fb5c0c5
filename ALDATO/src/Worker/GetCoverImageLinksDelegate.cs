/*
 * Cover search signature: a query, cache and job give candidate images.
 */
using System.Collections.Generic;
using ALDATO.EcoSystem;
using ToolBox;

namespace ALDATO.Worker
{
    public delegate IEnumerable<WebImageInfo> GetCoverImageLinksDelegate(string query, IBinaryCache cache, IJob job);
}
