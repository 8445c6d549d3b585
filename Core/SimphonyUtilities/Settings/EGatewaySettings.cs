/*
 * Reads the EGateway settings file through XmlSettings and derives the gateway host and port from
 * its DefaultGatewayUrl entry, using a local default URL when the entry is missing. Read reports
 * errors through Valid and LastException instead of throwing. The URL properties still answer when
 * Read was never called or failed, falling back to the default.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.Win32;

namespace SimphonyUtilities.Settings
{
    /// <summary>
    /// Summary description for EGatewaySettings.
    /// </summary>
    public class EGatewaySettings
    {
        private XmlSettings m_Settings = new XmlSettings();
        public bool Valid = false;
        public Exception LastException = null;

        public EGatewaySettings()
        {
        }

        public bool Read()
        {
            try
            {
                m_Settings.Read( "EGateway" );
                Valid = true;
            }
            catch ( Exception e )
            {
                Valid = false;
                LastException = e;
            }
            return Valid;
        }
        const string DEFAULT_GATEWAY_URL = "http://localhost:8080/EGateway/EGateway.asmx";
        public string DefaultGatewayUrl
        {
            get { return m_Settings.GetString( "DefaultGatewayUrl", DEFAULT_GATEWAY_URL ); }
        }
        public int DefaultPort
        {
            get
            {
                // The URL is parsed on every call, so a malformed configured value makes new Uri
                // throw here rather than in Read. With the default URL, the port is 8080 and the
                // host is localhost.
                Uri uri = new Uri(DefaultGatewayUrl);
                return uri.Port;
            }
        }
        public string DefaultHost
        {
            get
            {
                Uri uri = new Uri(DefaultGatewayUrl);
                return uri.Host;
            }
        }
        public static string VirtualDirName
        {
            get { return "EGateway"; }
        }
        public static string MainFileName
        {
            get { return "EGateway.asmx"; }
        }

    }
}
