/*
 * Constant strings that AshInet2Api.Initialize uses to build registry paths, to name the product
 * and to pass to ainet_InitRegistrationManager.
 */
namespace Brivelin.CyUtil.Win32
{
    public static class MTBAccess
    {
        public const string SoftwareKey = "Software";
        public const string CompanyName = "Pelmerel";
        public const string ApplicationName = "Pelmerel MP3 Cover Finder";
        public const string ProductName = "Pelmerel MP3 Cover Finder";

        public const string Secret = "<REGISTRATION_SECRET>";
        public const string KeyVersion = "A";

        public const string ID = "AMCF";
    }//CLASS

}//NAMESPACE
