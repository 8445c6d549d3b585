/*
 * Locates settings files on disk and builds a CommonSettings that has already attempted its read.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.IO;

using Microsoft.Win32;

namespace SimphonyUtilities.Settings
{
	/// <summary>
	/// Summary description for SimphonySettings.
	/// </summary>
	public class SimphonySettings
	{
        /// <summary>
        /// When non-null, GetSettingsFileName uses only this directory and skips the search. It
        /// must be set before DatabaseSettings is first used, because that class captures its file
        /// name once.
        /// </summary>
        public static string DefaultRootPath = null;

		static SimphonySettings()
		{
		}

		public static CommonSettings GetCommonSettings()
		{
			CommonSettings commonSettings = new CommonSettings();
			// The result of Read is not checked here; callers look at Valid and LastException.
			commonSettings.Read();
			return commonSettings;
		}

		public static string GetSettingsFileName( string fileName )
		{
            // If the default settings file path has been set, use it exclusively.
            if (DefaultRootPath != null)
            {
                String filenameWithPath = DefaultRootPath + "\\" + fileName;
                return filenameWithPath;
            }

			// CodeBase is a URI: for an assembly at C:\App\bin\X.dll this gives
			// "file:\C:\App\bin", and stripping the prefix leaves C:\App\bin. The search then
			// tries C:\App\bin\..\EGatewayService\name, then
			// C:\App\bin\..\..\EGatewayService\name.
			string currentDir = Path.GetDirectoryName( Assembly.GetExecutingAssembly().GetName().CodeBase );
			string filePrefix = @"file:\";
			if ( currentDir.StartsWith( filePrefix ) )
			{
				currentDir = currentDir.Substring( filePrefix.Length );
			}
            currentDir += @"\";

            string gwFile = currentDir + @"..\EGatewayService\" + fileName;
            if ( ! File.Exists( gwFile ) )
            {
				gwFile = currentDir + @"..\..\EGatewayService\" + fileName;
				if ( ! File.Exists( gwFile ) )
				{
					// If neither candidate exists, the bare name is returned, which later file
					// opens resolve against the current working directory.
					gwFile = fileName;
				}
            }

			return gwFile;
		}
	}
}
