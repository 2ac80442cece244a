namespace BeldaRex.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WallpaperPath
        {
            get { return ((string)(this["WallpaperPath"])); }
            set { this["WallpaperPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color TaskbarColor
        {
            get { return ((global::System.Drawing.Color)(this["TaskbarColor"])); }
            set { this["TaskbarColor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Light")]
        public string Theme
        {
            get { return ((string)(this["Theme"])); }
            set { this["Theme"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DarkModeEnabled
        {
            get { return ((bool)(this["DarkModeEnabled"])); }
            set { this["DarkModeEnabled"] = value; }
        }
    }
}
