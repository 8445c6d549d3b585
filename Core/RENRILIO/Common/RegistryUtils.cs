using Microsoft.Win32;

namespace RENRILIO.Common
{
	/// <summary>
	/// utilities to manipulate with registry
	/// </summary>
	public class RegistryUtils
	{
        /// <summary>
        /// All RENRILIO related software are using this as the 'root directory'.  From this 
        /// branch, all other sub branches need to be added accordingly
        /// </summary>
        public const string RENRILIO_BASE = @"Software\ELMETOR\RENRILIO";

		/// <summary>
		/// Creates the key under HKEY_LOCAL_MACHINE, or opens it if it already exists, which needs
		/// write access there.
		/// </summary>
		public static void CreateKey(string path)
		{
			// key to HKLM
			RegistryKey rk = Registry.LocalMachine;
			
			RegistryKey hrs =  rk.CreateSubKey(path);
			hrs.Close();
			rk.Close();
		}

		/// <summary>
		/// Does nothing when the key at path is missing, because the key is not created.
		/// SetIntValue behaves the same way.
		/// </summary>
		public static void CreateStringValue(string path, string key, string val)
		{
			// key to HKLM
			RegistryKey rk = Registry.LocalMachine;
			
			RegistryKey hrs = rk.OpenSubKey(path, true);
			if(hrs!=null)
			{
				hrs.SetValue(key, val);
				hrs.Close();
			}
			rk.Close();
		}

        public static void SetIntValue(string path, string key, int val)
		{
			// key to HKLM
			RegistryKey rk = Registry.LocalMachine;
			
			RegistryKey hrs = rk.OpenSubKey(path, true);
			if(hrs!=null)
			{
				hrs.SetValue(key, val);
				hrs.Close();
			}
			rk.Close();
		}

		/// <summary>
		/// Returns dflt when the key or the value is missing. A value stored as another type, such
		/// as a DWORD, fails the cast with InvalidCastException.
		/// </summary>
		public static string GetStringValue(string path, string key, string dflt)
		{
			string sRetVal = dflt;
			// key to HKLM
			RegistryKey rkLocalMachine = Registry.LocalMachine;
			
			RegistryKey hrs = rkLocalMachine.OpenSubKey(path);
			if(hrs!=null)
			{
				object val  = hrs.GetValue(key, null);
				if (val != null)
					sRetVal = (string)val;
				hrs.Close();
			}
			rkLocalMachine.Close();
			return sRetVal;				
		}

        /// <summary>
        /// The unboxing cast needs a DWORD value. A string such as "1" throws InvalidCastException
        /// instead of being parsed.
        /// </summary>
        public static int GetIntValue(string path, string key, int dflt)
        {
            int retVal = dflt;
            // key to HKLM
            RegistryKey rkLocalMachine = Registry.LocalMachine;

            RegistryKey hrs = rkLocalMachine.OpenSubKey(path);
            if (hrs != null)
            {
                object val = hrs.GetValue(key, null);
                if (val != null)
                    retVal = (int)val;
                hrs.Close();
            }
            rkLocalMachine.Close();
            return retVal;
        }

        /// <summary>
        /// get an RENRILIO-specific registry value
        /// </summary>
        /// <param name="key">name of value</param>
        /// <param name="dflt">default value if none found in registry</param>
        /// <returns></returns>
        public static int GetRENRILIOIntValue(string key, int dflt)
        {
            return RegistryUtils.GetIntValue(RegistryUtils.RENRILIO_BASE, key, dflt);
        }

        /// <summary>
        /// get an RENRILIO-specific boolean registry value
        /// </summary>
        /// <param name="key">name of value</param>
        /// <param name="dflt">default value if none found in registry</param>
        /// <returns>bool</returns>
         public static bool GetRENRILIOBoolValue(string key, bool dflt)
        {
            // The default goes in as 1 or 0, and any positive stored value reads as true, so 0 or
            // a negative value reads as false.
            int val = RegistryUtils.GetIntValue(RegistryUtils.RENRILIO_BASE, key, (dflt)?(1):(0));
            return (val > 0) ? true : false;
        }

        /// <summary>
        /// get an RENRILIO-specific string registry value
        /// </summary>
        /// <param name="key">name of value</param>
        /// <param name="dflt">default value if none found in registry</param>
        /// <returns></returns>
        public static string GetRENRILIOStringValue(string key, string dflt)
        {
            return RegistryUtils.GetStringValue(RegistryUtils.RENRILIO_BASE, key, dflt);
        }



	}
}
