using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System;
using System.Configuration;
using System.Diagnostics;

namespace MissingBadges.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings) (SettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1995-03-08")]
        public DateTime BadgeFetchDate
        {
            get { return ((DateTime) (this["BadgeFetchDate"])); }
            set { this["BadgeFetchDate"] = value; }
        }

        [DefaultSettingValue("")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public string BadgeListFull
        {
            get { return ((string) (this["BadgeListFull"])); }
            set { this["BadgeListFull"] = value; }
        }
    }
}
