/*
 * Gives the program one shared settings object whose only property is the upload web service's
 * address, with a built-in default used when the configuration supplies none.
 */
namespace ZalreLor.Properties
{
    /// <summary>
    /// The application's settings, read from App.config.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance for use from several threads; Default always returns
        /// this same wrapper.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.SpecialSetting(System.Configuration.SpecialSetting.WebServiceUrl)]
        [System.Configuration.DefaultSettingValue("http://localhost:8080/Service1.asmx")]
        public string ZalreLor_dataXfer_Service1
        {
            get { return (string)this["ZalreLor_dataXfer_Service1"]; }
        }
    }
}
