using System;
using System.Data;
using System.Data.Common;
using System.IO;

using GalbeRia.Utilities;
using SimphonyUtilities;
using SimphonyUtilities.Settings;

namespace GalbeRia.EGateway
{
    /// <summary>
    /// Per-host settings passed to handlers: logger, server directory and the key and URL lookup
    /// delegates, plus per-request slots (workstation id, request context, progress delegate,
    /// shared connection) that callers fill in.
    /// </summary>
    public class EGatewayAppParams
    {
        public const int LOG_ZONE = 2; //Debugging Messages - updated for E6315137
        public const string LOG_ZONE_NAME = "DebugHandlers"; //E6315137
        public const int CAL_LOG_ZONE = 5; //CAL Messages
        public const string CAL_ZONE_NAME = "SimphonyCAL"; 
        public const string OLC_ZONE_NAME = "OlcHandlers";
        public const int OLC_LOG_ZONE = 0;//E6315137
        public const string DB_DFLT_ALIAS = "default";  // default Simphony database.

        /// <summary>
        /// Base directory that MapPath resolves relative paths against.
        /// </summary>
        string mServerDir = "";
        // These are delegates to lookup workstation security keys:
        public GetWSPublicKeyDelegate mWsKeyDelegate = null;		// Used to unpack request and sign response
        public GetWSPublicKeyDelegate mAuthKeyDelegate = null;		// Used to access this server from EGateway REST services
        public GetServerUrlDelegate mServerUrlDelegate = null;

        /// <summary>
        /// Stays 0 when no workstation id was found. Clone leaves it 0 if the token is null, has no
        /// ClientId, or the ClientId does not parse.
        /// </summary>
        public Int64 mWsId = 0;
        private Logger mDebugLogger = null;
        public RequestContext mRequestContext = null;
        public UpdateRequestProgressDelegete mRequestProgressDelegate = null;

        public SharedDbConnection mDbConnection = null;
        /// <summary>
        /// Constructor for EGateway Handler / MessageHandler Application Params object.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="serverDir"></param>
        /// <param name="getWsKeyDelegate"></param>
        public EGatewayAppParams(Logger logger, String serverDir, GetWSPublicKeyDelegate getWsKeyDelegate)
        {
            this.mDebugLogger = logger;
            this.mServerDir = serverDir;
            this.mWsKeyDelegate = getWsKeyDelegate;
        }
        /// <summary>
        /// Constructor for EGateway Handler / MessageHandler Application Params object.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="serverDir"></param>
        /// <param name="getWsKeyDelegate"></param>
        /// <param name="getServerUrlDelegate"></param>
        public EGatewayAppParams(Logger logger, String serverDir, GetWSPublicKeyDelegate getWsKeyDelegate, GetServerUrlDelegate getServerUrlDelegate)
        {
            this.mDebugLogger = logger;
            this.mServerDir = serverDir;
            this.mWsKeyDelegate = getWsKeyDelegate;
            this.mServerUrlDelegate = getServerUrlDelegate;
        }
        /// <summary>
        /// Constructor for EGateway Handler / MessageHandler Application Params object.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="serverDir"></param>
        /// <param name="getWsKeyDelegate"></param>
        /// <param name="getServerUrlDelegate"></param>
        /// <param name="getAuthKeyDelegate"></param>
        public EGatewayAppParams(Logger logger, String serverDir, GetWSPublicKeyDelegate getWsKeyDelegate, 
            GetServerUrlDelegate getServerUrlDelegate, GetWSPublicKeyDelegate getAuthKeyDelegate)
        {
            this.mDebugLogger = logger;
            this.mServerDir = serverDir;
            this.mWsKeyDelegate = getWsKeyDelegate;
            this.mServerUrlDelegate = getServerUrlDelegate;
            this.mAuthKeyDelegate = getAuthKeyDelegate;
        }

        /// <summary>
        /// A null path returns the server directory itself. A rooted path is returned unchanged. A
        /// relative path is joined under the server directory, e.g. "logs\a.txt" with "C:\srv"
        /// gives "C:\srv\logs\a.txt".
        /// </summary>
        public string MapPath(string strPath)
        {
            if (strPath == null) return (mServerDir);
            return (Path.IsPathRooted(strPath) ? strPath : Path.Combine(mServerDir, strPath));
        }

        /// <summary>
        /// Get the associated logger for this appParams
        /// </summary>
        public Logger DebugLogger
        {
            get { return mDebugLogger; }
        }

        /// <summary>
        /// Copies only the logger, directory and the three delegates. mRequestContext,
        /// mRequestProgressDelegate and mDbConnection start null in the copy, and mWsId is taken
        /// from the token's "ClientId" value.
        /// </summary>
        public EGatewayAppParams Clone( AuthTokenHelper securityToken )
        {
            EGatewayAppParams retVal = new EGatewayAppParams(
                mDebugLogger,
                mServerDir,
                mWsKeyDelegate,
                mServerUrlDelegate,
                mAuthKeyDelegate
                );
            // Any failure while reading or converting ClientId, such as non-numeric text or a
            // value beyond Int64, is swallowed and leaves mWsId at 0, so the clone is still
            // returned.
            try {
                string workstationId = null;
                if (securityToken != null)
                {
                    workstationId = securityToken.GetValue("ClientId");
                }
                if (workstationId != null && workstationId != "") {
                    retVal.mWsId = Convert.ToInt64( workstationId );
                }
            }
            catch( Exception ) {
            }
            return retVal;
        }

       /// <summary>
        /// Get the database settings for the given database alias
        /// </summary>
        /// <param name="dbAlias"></param>
        public DatabaseSettings GetDbSettings(string dbAlias)
        {
            DatabaseSettings dbSettings = DatabaseSettings.GetDbSettings(dbAlias);
            return dbSettings;
        }

        /// <summary>
        /// Get the database settings for the given database alias, static version
        /// </summary>
        /// <param name="dbAlias"></param>
        public static DatabaseSettings GetStaticDbSettings(string dbAlias)
        {
            DatabaseSettings dbSettings = DatabaseSettings.GetDbSettings(dbAlias);
            return dbSettings;
        }

        /// <summary>
        /// Same alias lookup as GetStaticDbSettings, but it goes through
        /// DatabaseSettings.GetDbSettingsWODflt instead of GetDbSettings.
        /// </summary>
        public static DatabaseSettings GetStaticDbSettingsWODflt(string dbAlias)
        {
            DatabaseSettings dbSettings = DatabaseSettings.GetDbSettingsWODflt(dbAlias);
            return dbSettings;
        }

        public static DatabaseSettings GetStaticDbSettings(DatabaseSettings.DatabaseAlias dbAlias)
        {
            DatabaseSettings dbSettings = DatabaseSettings.GetDbSettings(dbAlias);
            return dbSettings;
        }

        public static DatabaseSettings GetStaticDbSettingsWODflt(DatabaseSettings.DatabaseAlias dbAlias)
        {
            DatabaseSettings dbSettings = DatabaseSettings.GetDbSettingsWODflt(dbAlias);
            return dbSettings;
        }
    }
}
