/*
 * Reads the Common settings file through XmlSettings and exposes the gateway URL, with a local
 * default when the entry is missing. Read does not throw: it records success in Valid and keeps
 * any error in LastException.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.Win32;

namespace SimphonyUtilities.Settings
{
	/// <summary>
	/// Summary description for CommonSettings.
	/// </summary>
	public class CommonSettings
	{
		private XmlSettings m_Settings = new XmlSettings();
        public bool Valid = false;
        public Exception LastException = null;

		public CommonSettings()
		{
		}

		public bool Read()
		{
			try
			{
				m_Settings.Read( "Common" );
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
	}
}
