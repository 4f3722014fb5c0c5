/*
 * Fixed GUID keys for kinds of cover art hint, of the same Guid type as ICoverArtHint.Type.
 */
using System;


namespace ALDATO.Data
{
    public static class WellKnownCoverHintTypes
    {
        public static Guid AmazonID = new Guid("{B50AD6D4-8B80-4654-9FE6-EF2751C88AA9}");
        public static Guid DiscogsLink = new Guid("{9C858D2D-9166-4047-9CCB-5CBA9A88E948}");
    }
}
