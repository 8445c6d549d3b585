using System;

namespace GalbeRia.EGateway
{
	/// <summary>
	/// Credentials and connection options for the network layer.
	/// </summary>
	public class NetCredentials
	{
        public string  mstrUserName;
        public string  mstrPassword;
        public string  mstrUrl;
        public bool    mbUseAuth;
        /// <summary>
        /// Of the constructors, only the four-argument one can set this to false.
        /// </summary>
        public bool    mbPingConnectionStatus = true;       // the default is to ping the connection state at initialization.
        public bool    mbPingDbStatus;
        public bool	   mbSyncTime;          // an additional way of executing a DB status is to synchronize time with DB during initial DB get

        // The only way to enable AES encyription for the TCP framework is using this flag
        // AES encryption requires SharedSecret authentication, so enabling this flag will either
        // use the shared secret passed by the client, or the default.
        public bool    mbUseEncryption;             

        // in seconds - the wait that the interface gateway does at initialization in order to get the correct connection status from
        // the gateway.
        public uint    mdwInitialConnectionStatusWaitTimeInSec = 30;
        
        // Determines if Encryption is only going to be applied from the Client to the Server.
        // By default, if this flag is false, then the encryption will occur in both directions: client to server, and from server to client.
        public bool    mbOnewayEncryptionClientToServer; 


        /// <summary>
        /// Leaves mstrUrl null, so GetHostFromUrl returns an empty string.
        /// </summary>
        public NetCredentials(string strUserName, string strPassword)
        {
            mstrUserName = strUserName;
            mstrPassword = strPassword;
        }

        public NetCredentials(string strUserName, string strPassword, string strUrl)
		{
            mstrUserName = strUserName;
            mstrPassword = strPassword;
            mstrUrl = strUrl;
		}

		// Added for the switch from connecting to a specific workstation to connecting
		// to a location and having it pick a workstation.
        public NetCredentials(string strUserName, string strPassword, string strUrl, bool bPingConnectionStatus)
		{
            mstrUserName = strUserName;
            mstrPassword = strPassword;
            mstrUrl = strUrl;
            mbPingConnectionStatus = bPingConnectionStatus;
		}

        /// <summary>
        /// Returns an empty string for a null URL or one Uri cannot parse, including a relative
        /// one. For an absolute URL with a host and port, only the host is returned, without scheme
        /// or port.
        /// </summary>
        public string GetHostFromUrl()
        {
            string sHost = "";
            try
            {
                if (mstrUrl != null)
                {
                    Uri uri = new Uri(mstrUrl);
                    sHost = uri.Host;
                }
            }
            catch (System.Exception)
            {
                // ignore exception
            }

            return sHost;
        }
	}
}
