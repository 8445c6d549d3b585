using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace GalbeRia.EGateway
{
	/// <summary>
	/// Enables reading, writing and managing a list of application name/value pairs
	/// where the values are written as strings. When AutoWrite = true the name/value
	/// pairs are written out to the current location whenever a value is set or removed.
	/// Set FilePath to change the file location being read, edited and written during
	/// program execution.
	/// </summary>
	public class AppSettings
	{
		/// <summary>
		/// Key names for the client endpoint URL and the base64 flag; they must match the keys
		/// stored in the settings file.
		/// </summary>
		public class AppSettingsKeys
        {
		    /// <summary>
		    /// EGateway Client App Settings Key for DataBlockingService WebProxy Url
		    /// </summary>
		    public const string EGATEWAYCE_URL = "EGatewayClientWinCE.EGatewayService.DBS";
            /// <summary>
			/// EGateway Client App Settings Key for Use Base64 Encoding.
			/// </summary>
			public const string EGATEWAYCE_USE_BASE64 = "EGatewayClientWinCE.EGatewayService.UseBase64Encoding";
		    /// <summary>
		    /// EGateway Client App Settings Key for DataBlockingService WebProxy Url
		    /// </summary>
		    public const string EGATEWAYWIN32_URL = "EGatewayClientWin32.EGatewayService.DBS";
            /// <summary>
			/// EGateway Client App Settings Key for Use Base64 Encoding.
			/// </summary>
			public const string EGATEWAYWIN32_USE_BASE64 = "EGatewayClientWin32.EGatewayService.UseBase64Encoding";
		}

		/// <summary>
		/// Keys compare case-sensitively, so "Key" and "key" are separate settings.
		/// </summary>
		private Hashtable m_hashList = new Hashtable();
		private string m_filePath = "";
		/// <summary>
		/// On by default, so every SetValue and RemoveKey rewrites the whole file.
		/// </summary>
		private bool m_autoWrite = true;
		private string[,] m_defaultValues;

		/// <summary>
		/// Created by the first GetInstance call, which also reads the file.
		/// </summary>
		private static AppSettings m_singletonThis;

		private AppSettings()
		{
			// A missing file leaves the list empty until InitWithDefaults or SetValue fills it.
			m_filePath = GetFilePath();
			Read();
		}

		/// <value>
		/// Returns whether the app settings will be automatically written out when an object is set.
		/// </value>
		public bool AutoWrite
		{
			get { return m_autoWrite; }
			set { m_autoWrite = value; }
		}

		/// <value>Returns/Sets the path where the settings file is read/written.</value>
		public string FilePath
		{
			get { return m_filePath; }
			set
			{
				// Only a different path rereads, and rereading discards values set since the last
				// write; setting the same path again reloads nothing.
				if ( m_filePath.CompareTo ( value ) != 0 )
				{
					m_filePath = value;
					Read();
				}
			}
		}

	    /// <summary>
		/// Singleton class - returns singleton instance.
		/// </summary>
		/// <returns>Instance of the AppSettings singleton.</returns>
		public static AppSettings GetInstance()
		{
			if (m_singletonThis == null)
			{
				m_singletonThis = new AppSettings();
			}
			return m_singletonThis;
		}

		/// <summary>
		/// Initializes AppSettings with the default values to use in the case
		/// that the file is not present when the object is constructed or the
		/// default values are restored.
		/// </summary>
		/// <param name="defaultValues">Default key value pairs.</param>
		public void InitWithDefaults ( string[,] defaultValues )
		{
			// A default fills only a key that the file did not give, so saved values stay. Nothing
			// is written to disk here.
			m_defaultValues = defaultValues;
			for ( int numToLoad = 0; numToLoad < m_defaultValues.GetLength( 0 ); numToLoad++ )
			{
				if ( !m_hashList.ContainsKey( m_defaultValues[numToLoad,0] ) )
					m_hashList[m_defaultValues[numToLoad,0]] = m_defaultValues[numToLoad,1];
			}
		}

		/// <summary>
		/// Set a key value pair into the AppSettings object.
		/// </summary>
		/// <param name="key">Key to set</param>
		/// <param name="value">Value to set</param>
		public void SetValue(String key, String value)
		{
			// A null key throws from Hashtable before anything is written.
			m_hashList[key] = value;
			if ( m_autoWrite )
			{
				Write();
			}
		}

		/// <summary>
		/// Set a key value pair into the AppSettings object.
		/// </summary>
		/// <param name="key">Key to set</param>
		/// <param name="value">Value to set</param>
		public void SetValue(String key, bool value)
		{
			// Stored as "True" or "False", which Convert.ToBoolean reads back.
			SetValue(key, value.ToString());
		}

		/// <summary>
		/// Set a key value pair into the AppSettings object.
		/// </summary>
		/// <param name="key">Key to set</param>
		/// <param name="value">Value to set</param>
		public void SetValue(String key, int value)
		{
			SetValue(key, value.ToString());
		}

		/// <summary>
		/// Remove a key value pair from the AppSettings object.
		/// </summary>
		/// <param name="key">Key to remove.</param>
		public void RemoveKey(String key)
		{
			m_hashList.Remove(key);
			if (m_autoWrite)
			{
				Write();
			}
		}

		/// <summary>
		/// Get a value from the AppSettings object from the key provided.
		/// </summary>
		/// <param name="key">Key of value to get.</param>
		/// <returns>Value associated with the key passed in key.</returns>
		public String GetValue(String key)
		{
			Object value = m_hashList[key];
			if (value != null)
			{
				return value.ToString();
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Get a value from the AppSettings object from the key provided.
		/// </summary>
		/// <param name="key">Key of value to get.</param>
		/// <param name="defaultValue">Default value if key is not found</param>
		/// <returns>Value associated with the key passed in key.</returns>
		public bool GetValue(String key, Boolean defaultValue)
		{
			String value = GetValue( key );
			// An empty stored value counts as missing and returns the default. Text that is not a
			// boolean throws FormatException.
			if (value == "")
			{
				return defaultValue;
			}
			else
			{
				return Convert.ToBoolean( value );
			}
		}

		/// <summary>
		/// Get a value from the AppSettings object from the key provided.
		/// </summary>
		/// <param name="key">Key of value to get.</param>
		/// <param name="defaultValue">Default value if key is not found</param>
		/// <returns>Value associated with the key passed in key.</returns>
		public int GetValue(String key, Int32 defaultValue)
		{
			String value = GetValue( key );
			if (value == "")
			{
				return defaultValue;
			}
			else
			{
				// Non-numeric text throws FormatException; it is not mapped to the default.
				return Convert.ToInt32(value);
			}
		}

		/// <summary>
		/// Get a value from the AppSettings object from the key provided.
		/// </summary>
		/// <param name="key">Key of value to get.</param>
		/// <param name="defaultValue">Default value if key is not found</param>
		/// <returns>Value associated with the key passed in key.</returns>
		public String GetValue(String key, String defaultValue)
		{
			String value = GetValue( key );
			if (value == "")
			{
				return defaultValue;
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Writes settings to file in .NET standard app.config (.exe.config) format
		/// with settings in appSettings key.
		/// </summary>
		public void Write()
		{
			try
			{
				// CreateText truncates, so the file always holds exactly the in-memory list. Any
				// failure is swallowed, leaving the file and memory out of step.
				using (StreamWriter sw = File.CreateText (m_filePath))
				{
					sw.WriteLine( "<configuration>" );
					sw.WriteLine( "\t<appSettings>" );

					IDictionaryEnumerator i = m_hashList.GetEnumerator();
					while (i.MoveNext() == true)
					{
						// Escaping keeps quotes, ampersands and angle brackets in keys and values
						// readable by Read.
						sw.WriteLine( "\t\t<add key=\"{0}\" value=\"{1}\" />",
							System.Security.SecurityElement.Escape(i.Key.ToString()),
							System.Security.SecurityElement.Escape(i.Value as string) );
					}

					sw.WriteLine( "\t</appSettings>" );
					sw.WriteLine( "</configuration>" );
					sw.Close(); // not necessary with "using"
				}
			}
			catch ( Exception ) {}
		}

		/// <summary>
		/// Writes default values to app.config.  Deletes app.config then writes out
		/// the default values.
		/// </summary>
		public void RestoreDefaults()
		{
			try
			{
				// Requires InitWithDefaults to have been called: otherwise the loop throws after
				// the file is deleted and the list cleared, and the exception is swallowed.
				File.Delete ( m_filePath );
				m_hashList.Clear();
				for ( int numToLoad = 0; numToLoad < m_defaultValues.GetLength( 0 ); numToLoad++ )
				{
					m_hashList[m_defaultValues[numToLoad,0]] = m_defaultValues[numToLoad,1];
				}
				Write();
			}
			catch ( Exception ) {}
		}

		/// <summary>
		///	Read application settings from .NET standard app.config format, where settings
		/// are in appSettings key.
		/// </summary>
		public void Read()
		{
			try
			{
				// The list is cleared first, so a missing or unreadable file yields an empty list.
				// A parse error keeps the pairs read up to that point.
				m_hashList.Clear();
				if ( System.IO.File.Exists( m_filePath ) )
				{
					XmlTextReader xtr = new XmlTextReader( m_filePath );
					xtr.XmlResolver = null;
					while (xtr.Read() == true)
					{
						if (xtr.NodeType == XmlNodeType.Element)
						{
							// Any add element counts, at any depth; for a repeated key the last
							// one wins.
							if (xtr.Name == "add")
								m_hashList[xtr.GetAttribute("key")] = xtr.GetAttribute("value");
						}
					}
					xtr.Close();
				}
			}
			catch ( Exception ) {}
		}

		/// <summary>
		/// Get the file name and path of the current executable to setup the file name of the
		/// AppSettings.
		/// </summary>
		/// <returns>Directory where the app settings file is located.</returns>
		private string GetFilePath()
		{
			string strFilePath = null;
			try
			{
				// Module is the one that defines AppSettings, so the file sits beside it, e.g.
				// X.dll gives X.dll.config. On failure the path is null and Read finds no file.
				strFilePath = GetType().Module.FullyQualifiedName + ".config";
			}
			catch(System.Exception){}
			
			return strFilePath;
		}
	}
}
