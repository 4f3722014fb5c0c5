/*
 * Fixed GUIDs used as IUID.Type values to tell kinds of external identifier apart; matching
 * compares Guid values, so a stored UID is found only if its Type equals one of these exactly.
 */
using System;

namespace ALDATO.Data
{
    public static class WellKnownUIDs
    {
        public static Guid MB_PUID = new Guid("{3E3B70CE-3896-47B6-8808-A16C99C659C8}");
        public static Guid MB_Release = new Guid("{FEB000E1-550E-4D44-BD48-338AD00F0F96}");
        public static Guid MB_Recording = new Guid("{0872DEEE-F434-44F5-A9B2-9023F9AA745D}");
        public static Guid MB_Artist = new Guid("{4AD85212-0BE6-4AB1-9286-CBC3143139FF}");
        public static Guid LastfmId = new Guid("{D04B9AE9-690E-45B9-85D4-8E031F10E276}");
        /// <summary>
        /// The key that GetAccoustID looks for.
        /// </summary>
        public static Guid AcoustID = new Guid("{DB9239FB-AA0D-483D-927B-184646CDC041}");
        public static Guid DiscogsRelease = new Guid("{4625E3E3-F500-4032-8ADA-B8D53A9F413F}");

        public static Guid FullCacheResultId = new Guid("{7E87ADC7-7930-4A7B-A3B2-EB54E2CF3873}");
    }
}
