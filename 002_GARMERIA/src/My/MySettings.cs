using System.Configuration;

namespace GARMERIA.My
{
    // The library's settings: the EET service URL that the web reference starts with (EET.SetURL changes it).
    // A host program overrides it in its .config under applicationSettings/GARMERIA.My.MySettings.
    public sealed class MySettings : ApplicationSettingsBase
    {
        private static readonly MySettings defaultInstance = (MySettings)Synchronized(new MySettings());

        public static MySettings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3")]
        public string EET_cz_etrzby_www_EETService
        {
            get { return (string)this["EET_cz_etrzby_www_EETService"]; }
        }
    }
}
