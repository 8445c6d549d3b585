/*
 * Finds and creates the IDbHelper implementation for a database type by looking for a helper
 * assembly in the app domain's probing directories. A created helper is cached in a static field
 * per database type, so a later call for that type returns it without loading again. For Oracle, a
 * first assembly is tried without throwing when it is missing, and a second one is the fallback.
 * The search looks for the file in each directory of DllPathList, loads the assembly by name, and
 * takes the first class whose first listed interface has IDbHelper's full name.
 */
using System;
using System.Reflection;
using System.IO;
using SimphonyUtilities.Settings;
using RENRILIO.Data.Sql.DatabaseHelper;

namespace RENRILIO.Data.Sql
{
	/// <summary>
	/// Summary description for DllLoader.
	/// </summary>
	public class DbHelperLoader
	{
		private static string[] mDllPathList = null;
		private static string mOraDllName = "OraDbHelper.dll";
		private static string mMsOraDllName = "OraMSDbHelper.dll";
		private static string mSqlDllName = "SqlDbHelper.dll";

		private static IDbHelper mOraHelper = null;
		private static IDbHelper mSqlHelper = null;

		public static string[] DllPathList
		{
			get
			{
				// Computed on the first read and kept for the life of the process.
				if (mDllPathList == null) 
				{
					// do get required information
					AppDomainSetup domainSetup = AppDomain.CurrentDomain.SetupInformation;
					// With no relative search path, only the application base is searched;
					// otherwise each ';'-separated entry becomes one directory.
					string sRelPath = AppDomain.CurrentDomain.RelativeSearchPath;
					if (sRelPath == null)
						mDllPathList = new string [] { domainSetup.ApplicationBase };
					else
						mDllPathList = sRelPath.Split(';');
				}
				return mDllPathList;
			}
		}
		public static IDbHelper LoadHelper(DatabaseSettings dbSettings)
		{
			if (dbSettings == null) 
			{
				throw new SqlException( SqlException.ExceptionType.DCE_WRONG_SETTINGS );
			}

			// load 'SqlDbHelper.dll'
			if (dbSettings.mDatabaseType == DatabaseSourceType.SqlServer) 
			{
				if (mSqlHelper == null) 
				{
					// true: a missing helper throws rather than caching null.
					mSqlHelper = LoadHelper(mSqlDllName, true);
				}
				return mSqlHelper;
			}
			// load 'OraDbHelper.dll'
			if (dbSettings.mDatabaseType == DatabaseSourceType.Oracle) 
			{
				if (mOraHelper == null) 
				{
					// false, so a missing file returns null and lets the fallback assembly be
					// tried.
					mOraHelper = LoadHelper(mOraDllName, false);
					if (mOraHelper == null)	
					{
						mOraHelper = LoadHelper(mMsOraDllName, true);
					}
				}
				return mOraHelper;
			}
			// Any database type other than SqlServer or Oracle ends here.
			throw new SqlException( SqlException.ExceptionType.DCE_UNKNOWN_DB_TYPE, dbSettings );
		}
		private static IDbHelper LoadHelper(string dllName, bool fThrow)
		{
			IDbHelper helper = null;
			try 
			{
				foreach (string sDir in DllPathList) 
				{
					// Relative directories are under the application base, not the current one.
					string sFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sDir, dllName);
					if (File.Exists(sFile)) 
					{

						// The file only proves the helper exists; the assembly is then loaded by
						// its simple name, which is the file name without its extension.
						Assembly lib = Assembly.Load(new AssemblyName(Path.GetFileNameWithoutExtension(sFile)));
						Type[] intfsThis = null;

						Type[] ts = lib.GetTypes() ;
						foreach( Type t in ts ) 
						{
							intfsThis = t.GetInterfaces();
							// Only the first interface of each class is compared, by its full name
							// as a string, so a class listing IDbHelper second is not picked.
							if (t.IsClass && intfsThis != null && intfsThis.Length > 0
								&& intfsThis[0].FullName == "RENRILIO.Data.Sql.DatabaseHelper.IDbHelper") 
							{
								helper = Activator.CreateInstance(t) as IDbHelper ; 
								if (helper != null) break;
								throw new Exception("Can not create instance of type " + t.FullName);
							}
						}
						// Stops scanning further directories once a helper has been created.
						if (helper != null) break;
					}
				}
				// failed to create instance of IDbHelper
				if (helper == null) 
				{
					string sMsg = "DatabaseHelper not found in directories: ";
					foreach (string sDir in DllPathList)
					{
						sMsg += sDir + ";";
					}
					// With fThrow false the method returns null here.
					if (fThrow)
						throw new Exception(sMsg);
				}
				return helper;
			} 
			catch (Exception ex) 
			{
				// Every failure, including the not-found message above, is rethrown as
				// DCE_ERROR_LOAD_HELPER carrying only the message. So with fThrow false, only a
				// missing file gives null, while a load or type error still throws.
				throw new SqlException(SqlException.ExceptionType.DCE_ERROR_LOAD_HELPER, ex.Message );
			}
		}
	}
}
