/*
 * Returns the first AcoustID UID value from a result's tag proposal, or null when there is no
 * proposal or no such UID.
 */
using System.Linq;

namespace ALDATO.Data
{
    public static class IResultExtensions
    {
        public static string GetAccoustID(this IResult result)
        {
            var propos = result._TagProposal;
            if (propos != null)
            {
                var uid = propos.GetUIDIntfs(WellKnownUIDs.AcoustID).FirstOrDefault();
                if (uid != null)
                    return uid.Value;
            }
            return null;
        }
    }
}
