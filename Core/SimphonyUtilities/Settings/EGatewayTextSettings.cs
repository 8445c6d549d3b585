/*
 * Looks up text entries from the EGatewayText settings file, reading it on the first GetString.
 * File and XML errors reach the caller, and a failed read is tried again on the next lookup
 * because m_Initialized stays false.
 */
using System.Data;
using System.Data.SqlClient;

using Microsoft.Win32;

namespace SimphonyUtilities.Settings
{
    /// <summary>
    /// Summary description for EGatewayTextSettings.
    /// </summary>
    public class EGatewayTextSettings
    {
        private XmlSettings m_Settings = new XmlSettings();

        bool m_Initialized = false;

        public EGatewayTextSettings()
        {
        }

        public void Read()
        {
            m_Settings.Read( "EGatewayText" );
            m_Initialized = true;
        }

        public string GetString( string name, string defaultValue )
        {
            if ( ! m_Initialized )
            {
                Read();
            }
            return m_Settings.GetString( name, defaultValue );
        }
    }
}
