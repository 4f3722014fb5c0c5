using System.Configuration;

namespace ALDATO.Properties
{
    /// <summary>
    /// User settings of the model, stored with the user's application settings.
    /// </summary>
    public sealed class ModelSettings : ApplicationSettingsBase
    {
        static readonly ModelSettings defaultInstance = (ModelSettings)Synchronized(new ModelSettings());

        public static ModelSettings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Tracks of one album are also searched as an album.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AlbumModeActive
        {
            get { return (bool)this["AlbumModeActive"]; }
            set { this["AlbumModeActive"] = value; }
        }

        /// <summary>
        /// Speed class 0..4 of the connection, as measured by the speed test.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ConnectionSpeedIndex
        {
            get { return (int)this["ConnectionSpeedIndex"]; }
            set { this["ConnectionSpeedIndex"] = value; }
        }
    }
}
