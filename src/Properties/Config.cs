/*
 * Holds the program's settings as application-scoped values of ApplicationSettingsBase; each
 * property returns the site's configured value, or the default in its attribute when the config
 * file gives none. One shared instance is reached through Default, and DatabaseConnection reads
 * the connection string from it.
 */
namespace SyncDhis2ElmisOrders.Properties
{
    using System.Configuration;

    // The program's settings; a site overrides them in SyncDhis2ElmisOrders.dll.config.
    internal sealed class Config : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that several threads can read settings through it at
        /// once.
        /// </summary>
        private static Config defaultInstance = (Config)Synchronized(new Config());

        public static Config Default
        {
            get { return defaultInstance; }
        }

        // DHIS2's WAOS order report (CSV)
        [ApplicationScopedSetting]
        [DefaultSettingValue("orders.csv")]
        public string filePath
        {
            get { return (string)this["filePath"]; }
        }

        /// <summary>
        /// Application-scoped settings have getters only, so code cannot change these values at run
        /// time; only the config file can.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("sync.log")]
        public string log_url
        {
            get { return (string)this["log_url"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string api_username
        {
            get { return (string)this["api_username"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string api_password
        {
            get { return (string)this["api_password"]; }
        }

        /// <summary>
        /// SpecialSetting marks this value as a connection string, and its default names a local
        /// database file as the data source.
        /// </summary>
        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.ConnectionString)]
        [DefaultSettingValue("Data Source=LANDAVEL_IFS.db")]
        public string LANDAVEL_IFSConnectionString
        {
            get { return (string)this["LANDAVEL_IFSConnectionString"]; }
        }

        // IFS order service (createOrder, GetStuff)
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:48080/webservices/CCreateDhisOrderMangement")]
        public string ifs_order_url
        {
            get { return (string)this["ifs_order_url"]; }
        }

        // IFS stock service (getStock)
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:48080/webservices/GetStockDetails")]
        public string ifs_stock_url
        {
            get { return (string)this["ifs_stock_url"]; }
        }
    }
}
