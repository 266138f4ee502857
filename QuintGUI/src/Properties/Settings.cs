/*
 * Keeps the window's position, size and right-panel state for each user through the .NET
 * application settings framework; changed values are kept between runs only after Save is called
 * on the instance.
 */
using System.Configuration;

namespace QuintGUI.Properties
{
    /// <summary>The window's placement and panel state, kept for each user between runs.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized, and every caller shares this one object through Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Left { get { return (double)this["Left"]; } set { this["Left"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Top { get { return (double)this["Top"]; } set { this["Top"] = value; } }

        /// <summary>
        /// With the defaults, the window opens 400 wide and 700 high at position 0, 0, with the
        /// right panel expanded.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("400")]
        public double Width { get { return (double)this["Width"]; } set { this["Width"] = value; } }

        [UserScopedSetting, DefaultSettingValue("700")]
        public double Height { get { return (double)this["Height"]; } set { this["Height"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool RightPanelExpanded { get { return (bool)this["RightPanelExpanded"]; } set { this["RightPanelExpanded"] = value; } }
    }
}
