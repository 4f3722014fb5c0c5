/*
 * Keeps the largest size of cover previews as user-scoped settings, 400 by 400 unless the user
 * saved other values.
 */
using System.Configuration;

namespace MTBGUI.UserControls
{
    /// <summary>
    /// User settings for the cover preview tooltips: their largest size.
    /// </summary>
    public sealed class ImagePreviewSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("400")]
        public double MaxPreviewHeight
        {
            // The key must equal the property name, because ApplicationSettingsBase finds settings
            // by that name.
            get { return (double)this["MaxPreviewHeight"]; }
            set { this["MaxPreviewHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("400")]
        public double MaxPreviewWidth
        {
            get { return (double)this["MaxPreviewWidth"]; }
            set { this["MaxPreviewWidth"] = value; }
        }
    }
}
