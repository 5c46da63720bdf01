/*
 * Gives data-access classes the connection string stored in the program's settings.
 */
namespace SyncDhis2ElmisOrders.Configuration
{
    class DatabaseConnection
    {
        public static string getLocalConnectionString()
        {
            return Properties.Config.Default.LANDAVEL_IFSConnectionString;
        }
    }
}
