/*
 * Bundles a database connection with its DatabaseSettings; both public fields start null.
 */
using System.Data;
using System.Data.SqlClient;
using SimphonyUtilities.Settings;


namespace GalbeRia.EGateway
{
    public class SharedDbConnection
    {
        public IDbConnection Connection;
        public DatabaseSettings DbSettings;
    }
}
