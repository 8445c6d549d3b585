using System;
using System.Globalization;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace CalnoNia
{
   /// <summary>
   /// Wraps one time zone entry read from the registry. The constructor is private, so instances
   /// come only from EnumZones.
   /// </summary>
   public class TimeZoneInformation
   {
      private TZI m_tzi;
      private string m_name;
      private string m_displayName;
      private int m_index;
      private string m_standardName;
      private string m_daylightName;
      /// <summary>
      /// This buffer is replaced by InitTziNativeBytes once the registry data has been loaded.
      /// </summary>
      private byte[] m_tziNativeBytes = new byte[Marshal.SizeOf(typeof(TIME_ZONE_INFORMATION))];


      private TimeZoneInformation()
      {
         
      }

      /// <summary>
      /// The name of the region that this time zone represents
      /// </summary>
      public string Name
      {
         get { return m_name; }
      }

      /// <summary>
      /// The display name of this time zone
      /// </summary>
      public string DisplayName
      {
         get { return m_displayName; }
      }

      /// <summary>
      /// An integer value which uniquely identifies this time zone
      /// </summary>
      public int Index
      {
         get { return m_index; }
      }

      /// <summary>
      /// Name of this time zone in standard (winter) time
      /// </summary>
      public string StandardName
      {
         get { return m_standardName; }
      }

      /// <summary>
      /// Name of this time zone in daylight (summer) time
      /// </summary>
      public string DaylightName
      {
         get { return m_daylightName; }
      }

      /// <summary>
      /// Offset from UTC throughout the year (+/- 13 Hrs.  Example, Eastern.Bias = -300)
      /// </summary>
      public int Bias
      {
         // Windows stores bias as UTC minus local in minutes, so the sign is flipped to give local
         // minus UTC. A stored 300 reads as -300.
         get { return -m_tzi.bias; }
      }

      /// <summary>
      /// The offset from UTC while in standard time
      /// </summary>
      public int StandardBias
      {
         // The stored standard and daylight biases are deltas added to the base bias. Base 300 and
         // daylight delta -60 give DaylightBias -(300 - 60) = -240.
         get { return -(m_tzi.bias + m_tzi.standardBias); }
      }

      /// <summary>
      /// The offset from UTC while in daylight time
      /// </summary>
      public int DaylightBias
      {
         get { return -(m_tzi.bias + m_tzi.daylightBias); }
      }

      public override string ToString()
      {
         return m_displayName;
      }

      private void InitTzi(byte[] info)
      {
         // The registry blob must be exactly the TZI size, or the marshaler would read past the
         // end of the array.
         if (info.Length != Marshal.SizeOf(m_tzi))
         {
            throw new ArgumentException("Information size is incorrect", "info");
         }
         // The array is pinned so its address stays fixed while the structure is read. The finally
         // block always releases the pin.
         GCHandle hndl = GCHandle.Alloc(info, GCHandleType.Pinned);
         try
         {
            m_tzi = (TZI)Marshal.PtrToStructure(hndl.AddrOfPinnedObject(), typeof(TZI));
         }
         finally
         {
            hndl.Free();
         }

         // Rebuilds the native bytes from the new m_tzi. The names must already be set, because
         // TziNative copies them in.
         InitTziNativeBytes();
      }

      #region Conversion Support

      /// <summary>
      /// A TIME_ZONE_INFORMATION containing the data for this time zone (from the backing TZI object)
      /// </summary>
      /// <returns></returns>
      private TIME_ZONE_INFORMATION TziNative()
      {
         // TZI carries no names, so the native structure takes them from the registry Std and Dlt
         // values held on this instance.
         return new TIME_ZONE_INFORMATION
                   {
                      Bias = m_tzi.bias,
                      StandardDate = m_tzi.standardDate,
                      StandardBias = m_tzi.standardBias,
                      DaylightDate = m_tzi.daylightDate,
                      DaylightBias = m_tzi.daylightBias,
                      DaylightName = DaylightName,
                      StandardName = StandardName
                   };
      }

      private void InitTziNativeBytes()
      {
         TIME_ZONE_INFORMATION tzi = TziNative();
         m_tziNativeBytes = new byte[Marshal.SizeOf(tzi)];
         GCHandle hndl = GCHandle.Alloc(m_tziNativeBytes, GCHandleType.Pinned);
         try
         {
            Marshal.StructureToPtr(tzi, hndl.AddrOfPinnedObject(), true);
         }
         finally
         {
            hndl.Free();
         }
      }

      public byte[] TziNativeBytes
      {
         get { return m_tziNativeBytes; }
      }

      /// <summary>
      /// Convert the given DateTime from Universal time (UTC) to this time zone
      /// </summary>
      /// <param name="utc">A DateTime object expressed as UTC</param>
      /// <returns>The value of the utc parameter expressed as a value in this time zone</returns>
      public DateTime FromUniversalTime(DateTime utc)
      {
         //Convert to a native structure and back again

         SYSTEMTIME stUTC = DateTimeToSystemTime(utc);
         TIME_ZONE_INFORMATION tzi = TziNative();
         SYSTEMTIME stLocal;
         NativeMethods.SystemTimeToTzSpecificLocalTime(ref tzi, ref stUTC, out stLocal);
         return SystemTimeToDateTime(ref stLocal);
      }

      /// <summary>
      /// Convert a given DateTime from UTC (expressed as a native Windows system time) to the local time zone
      /// </summary>
      /// <param name="utc">A DateTime expressed as UTC time</param>
      /// <returns>A Windows SystemTime struct expressing the local time</returns>
      /// <remarks>
      /// The year of the native time is shifted by 1600 years, since Windows file times count from 01/01/1601.
      /// </remarks>
      public SYSTEMTIME FromUniversalTimeToSystemTime(DateTime utc)
      {
         SYSTEMTIME stUTC = DateTimeToSystemTime(utc);
         stUTC.wYear = (ushort)(stUTC.wYear - 1600);
         TIME_ZONE_INFORMATION tzi = TziNative();
         SYSTEMTIME stLocal;
         NativeMethods.SystemTimeToTzSpecificLocalTime(ref tzi, ref stUTC, out stLocal);
         return stLocal;
      }

      /// <summary>
      /// Convert a date from local tiem to UTC
      /// </summary>
      /// <param name="local">The local date and time to convert to UTC</param>
      /// <returns>The date and time expressed in UTC</returns>
      public DateTime ToUniversalTime(DateTime local)
      {
         //Convert to a native structure and back again
         SYSTEMTIME stLocal = DateTimeToSystemTime(local);
         TIME_ZONE_INFORMATION tzi = TziNative();
         try
         {
            // The native local-to-UTC call is used only on NT 5.1 or later. Older systems fall
            // back to subtracting the bias in managed code.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT &&
                Environment.OSVersion.Version >= new Version(5, 1))
            {
               SYSTEMTIME stUTC;
               NativeMethods.TzSpecificLocalTimeToSystemTime(ref tzi, ref stLocal, out stUTC);
               return SystemTimeToDateTime(ref stUTC);
            }
            
            if (IsDaylightSavingTime(local))
            {
               // Subtracting a positive bias from a time within that many minutes of
               // DateTime.MinValue would throw. For example, with a bias of 60 and a local time of
               // MinValue plus 30 minutes, the input is returned unchanged.
               if (DaylightBias > 0 && (local.Ticks - DateTime.MinValue.AddMinutes(DaylightBias).Ticks) < 0)
               {
                  return local;
               }
               else
               {
                  // Local minus offset gives UTC. With DaylightBias -240, a local time of 08:00
                  // becomes 12:00.
                  return local.AddMinutes(-DaylightBias);                  
               }
            }
            else
            {
               if (StandardBias > 0 && (local.Ticks - DateTime.MinValue.AddMinutes(StandardBias).Ticks) < 0)
               {
                  return local;
               }
               else
               {
                  return local.AddMinutes(-StandardBias);                  
               }
            }
         }
         catch(EntryPointNotFoundException epnfe)
         {
            // A missing native entry point is reported as NotSupportedException instead.
            throw new NotSupportedException("This method is not supported on this operating system", epnfe);
         }
         catch (Exception e)
         {
            throw e;
         }
      }

      #endregion


      #region Support for Daylight Savings Time rules

      /// <summary>
      /// True if this time zone observes daylight time
      /// </summary>
      public bool ObservesDaylightTime
      {
         // A daylight date with month 0 means the zone has no daylight transition rule.
         get { return m_tzi.daylightDate.wMonth != 0; }
      }

      /// <summary>
      /// Get the changeover dates for this time zone for a specified year
      /// </summary>
      /// <param name="year">The year for which to request dates</param>
      /// <returns>A DaylightTime structure which expresses the range during which daylight time is in affect</returns>

      public DaylightTime GetDaylightChanges(int year)
      {
         if (!ObservesDaylightTime)
         {
            // Callers must handle null. The instance IsDaylightSavingTime treats null as "not
            // daylight time".
            return null; 
         }
         return new DaylightTime(GetDaylightDateTime(year), GetStandardDateTime(year), TimeSpan.FromMinutes(DaylightBias - StandardBias));
      }

      /// <summary>
      /// Determine whether or not the specified date is in DST for this time zone
      /// </summary>
      /// <param name="time">The date to check</param>
      /// <returns>True if this is a daylight time for this time zone, false otherwise</returns>
      public bool IsDaylightSavingTime(DateTime time)
      {
         // The transition dates are computed for the checked time's own calendar year.
         DaylightTime dls = GetDaylightChanges(time.Year);
         if (dls == null)
         {
            return false;
         }
         else
         {
            return IsDaylightSavingTime(time, dls);
         }
      }

      /// <summary>
      /// Determine is a date is in DST
      /// </summary>
      /// <param name="time">The date to check</param>
      /// <param name="daylightTime">A DaylightTime structure which defines the start and end of daylight time in a year</param>
      /// <returns>True if this a daylight time according to the parameters provided, false otherwise</returns>
      public static bool IsDaylightSavingTime(DateTime time, DaylightTime daylightTime)
      {
         if (daylightTime == null)
         {
            throw new ArgumentNullException("daylightTime cannot be null");
         }
         return TimeZone.IsDaylightSavingTime(time, daylightTime);
      }

      /// <summary>
      /// Determine the datetime where standard time begins this year
      /// </summary>
      /// <param name="year">the year for which to check</param>
      /// <returns>A datetime with the date and time that standard becomes effective this year</returns>
      public DateTime GetStandardDateTime(int year)
      {
         return getChangeDate(year, m_tzi.standardDate);
      }

      /// <summary>
      /// Determine the datetime where daylight time begins this year
      /// </summary>
      /// <param name="year">The year to check</param>
      /// <returns>A datetime object which represents the date and time that daylight time becomes effective this year</returns>
      public DateTime GetDaylightDateTime(int year)
      {
         return getChangeDate(year, m_tzi.daylightDate);
      }

      /// <summary>
      /// The SYSTEMTIME uses the day-in-month form. wDay 1 to 4 selects the nth wDayOfWeek of
      /// wMonth, and any higher value selects the last one. Only the hour is used, and month 0
      /// yields DateTime.MinValue.
      /// </summary>
      private static DateTime getChangeDate(int year, SYSTEMTIME changeTime)
      {
         if (changeTime.wMonth == 0)
         {
            return DateTime.MinValue;            
         }
         else
         {
            if (changeTime.wDay < 5)
            {
               DateTime retval = new DateTime(year, changeTime.wMonth, 1, changeTime.wHour, 0, 0);
               int diff = 0;
               // This gives the days from the 1st to the first matching weekday. For example, if
               // the month starts on Tuesday (2) and the rule wants Sunday (0), diff is 7 - 2 = 5,
               // so day 6. With wDay 2 the result is day 13.
               if ((short)retval.DayOfWeek <= changeTime.wDayOfWeek)
               {
                  diff = changeTime.wDayOfWeek - (int)retval.DayOfWeek;
               }
               else
               {
                  diff = 7 - ((int)retval.DayOfWeek - changeTime.wDayOfWeek);
               }

               retval = retval.AddDays(diff + (7 * (changeTime.wDay - 1)));
               return retval;
            }
            else
            {
               // The last occurrence is found by stepping back from the 1st of the following
               // month.
               DateTime retval = new DateTime(year, changeTime.wMonth + 1, 1, changeTime.wHour, 0, 0);
               if ((short)retval.DayOfWeek > changeTime.wDayOfWeek)
               {
                  retval = retval.AddDays(-((int)retval.DayOfWeek - changeTime.wDayOfWeek));
               }
               else
               {
                  // When the next month starts on the wanted weekday itself, the step back is a
                  // full 7 days, so the date stays in the rule's month.
                  retval = retval.AddDays(-(7 - (changeTime.wDayOfWeek - (int)retval.DayOfWeek)));
               }
               return retval;
            }
         }
      }
      #endregion

      #region static utility functions/properties

      /// <summary>
      /// Get time zone informaiton for the computer OS's current time zone setting
      /// </summary>
      public static TimeZoneInformation CurrentTimeZone
      {
         get
         {
            TIME_ZONE_INFORMATION tzi;
            Dictionary<int, TimeZoneInformation> tzs = EnumZones();
            // The registry zone is matched to the OS setting by biases and names only; transition
            // dates are not compared. The first match in dictionary order wins, and null is
            // returned when nothing matches.
            NativeMethods.GetTimeZoneInformation(out tzi);

            foreach (int key in tzs.Keys)
            {
               if (tzs[key] != null &&
                   tzs[key].m_tzi.bias == tzi.Bias &&
                   tzs[key].m_tzi.daylightBias == tzi.DaylightBias &&
                   tzs[key].m_tzi.standardBias == tzi.StandardBias &&
                   tzs[key].m_standardName == tzi.StandardName &&
                   tzs[key].m_daylightName == tzi.DaylightName)
               {
                  return tzs[key];
               }
            }
            return null;
         }
      }

      /// <summary>
      /// Get a TimeZoneInformation based on its index (as defined in the Windows registry)
      /// </summary>
      /// <param name="index">The index of the time zone information to retrieve</param>
      /// <returns>A TimeZoneInformation structure</returns>
      /// <remarks>Indicies may vary depending on the operating system on which you are running</remarks>
      public static TimeZoneInformation FromIndex(int index)
      {
         Dictionary<int, TimeZoneInformation> zones = EnumZones();
         if (!zones.ContainsKey(index))
         {
            // For an unknown index, the static conversion helpers fall back to returning their
            // input unchanged.
            return null;
         }
         else
         {
            return zones[index];
         }
      }

      private static Dictionary<int, TimeZoneInformation> s_zones = null;
      private static readonly object s_lockZones = new object();
      /// <summary>
      /// This is a fallback index table for registry zones with no Index value. Keys are lower-case
      /// zone key names, and a duplicate key would make SortedList.Add throw.
      /// </summary>
      protected static SortedList<string, int> Translator()
      {
         string[] TZs =
         {
            "afghanistan standard time;175", "alaskan standard time;3", "arab standard time;150",
            "arabian standard time;165", "arabic standard time;158", "argentina standard time;-2147483572",
            "armenian standard time;-2147483574", "atlantic standard time;50", "aus central standard time;245",
            "aus eastern standard time;255", "azerbaijan standard time;-2147483584", "azores standard time;80",
            "canada central standard time;25", "cape verde standard time;83", "caucasus standard time;170",
            "cen. australia standard time;250", "central america standard time;33", "central asia standard time;195",
            "central brazilian standard time;-2147483576", "central europe standard time;95",
            "central european standard time;100", "central pacific standard time;280", "central standard time;20",
            "central standard time (mexico);-2147483581", "china standard time;210", "dateline standard time;0",
            "e. africa standard time;155", "e. australia standard time;260", "e. europe standard time;115",
            "e. south america standard time;65", "eastern standard time;35", "egypt standard time;120",
            "ekaterinburg standard time;180", "fiji standard time;285", "fle standard time;125",
            "georgian standard time;-2147483577", "gmt standard time;85", "greenland standard time;73",
            "greenwich standard time;90", "gtb standard time;130", "hawaiian standard time;2", "india standard time;190",
            "iran standard time;160", "jerusalem standard time;135", "jordan standard time;-2147483582",
            "korea standard time;230", "malay peninsula standard time;215", "mauritius standard time;-2147483569",
            "mexico standard time;30", "mexico standard time 2;13", "mid-atlantic standard time;75",
            "middle east standard time;-2147483583", "montevideo standard time;-2147483575",
            "morocco standard time;-2147483571", "mountain standard time;10",
            "mountain standard time (mexico);-2147483580", "myanmar standard time;203",
            "n. central asia standard time;201", "namibia standard time;-2147483578", "nepal standard time;193",
            "new zealand standard time;290", "newfoundland standard time;60", "north asia east standard time;227",
            "north asia standard time;207", "pacific sa standard time;56", "pacific standard time;4",
            "pacific standard time (mexico);-2147483579", "pakistan standard time;-2147483570",
            "romance standard time;105", "russian standard time;145", "sa eastern standard time;70",
            "sa pacific standard time;45", "sa western standard time;55", "samoa standard time;1",
            "se asia standard time;205", "south africa standard time;140", "sri lanka standard time;200",
            "taipei standard time;220", "tasmania standard time;265", "tokyo standard time;235",
            "tonga standard time;300", "us eastern standard time;40", "us mountain standard time;15",
            "venezuela standard time;-2147483573", "vladivostok standard time;270", "w. australia standard time;225",
            "w. central africa standard time;113", "w. europe standard time;110", "west asia standard time;185",
            "west pacific standard time;275", "yakutsk standard time;240"               
         };
         SortedList<string, int> translator = new SortedList<string, int>();
         char[] splitChar = {';'};
         foreach (string s in TZs)
         {
            string[] bits = s.Split(splitChar);
            translator.Add(bits[0], int.Parse(bits[1]));
         }
         return translator;
      }

      public static Dictionary<int, TimeZoneInformation> EnumZones()
      {
         // The zone table is built once under the lock and cached for the life of the process, so
         // later registry changes are not seen.
         if (s_zones == null)
         {
            lock (s_lockZones)
            {
               if (s_zones == null)
               {
                  List<TimeZoneInformation> zoneInfos = new List<TimeZoneInformation>();
                  int maxIndex = -1;
                  using (RegistryKey tzKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones"))
                  {
                     SortedList<string, int> xlist = null;
                     String[] zoneNames = tzKey.GetSubKeyNames();
                     foreach (String zoneName in zoneNames)
                     {
                        using (RegistryKey zoneKey = tzKey.OpenSubKey(zoneName))
                        {
                           TimeZoneInformation tzi = new TimeZoneInformation();
                           tzi.m_name = zoneName;
                           tzi.m_displayName = (string)zoneKey.GetValue("Display");
                           tzi.m_standardName = (string)zoneKey.GetValue("Std");
                           tzi.m_daylightName = (string)zoneKey.GetValue("Dlt");

                           object indexAsObject = zoneKey.GetValue("Index");
                           // Zones with no Index value take theirs from Translator by lower-cased
                           // key name. Zones found in neither place are left out.
                           if (indexAsObject == null)
                           {
                              if (xlist == null)
                              {
                                 xlist = Translator();
                              }
                              if (xlist.ContainsKey(zoneName.ToLower()))
                              {
                                 indexAsObject = xlist[zoneName.ToLower()];
                              }
                           }
                           if (indexAsObject != null)
                           {
                              // The Index value must be a DWORD (a boxed int); any other registry
                              // type makes this unboxing throw.
                              tzi.m_index = (int)indexAsObject;
                              if (tzi.m_index > maxIndex)
                              {
                                 maxIndex = tzi.m_index;
                              }
                              // The names are assigned above so that InitTzi's native byte copy
                              // includes them.
                              tzi.InitTzi((byte[])zoneKey.GetValue("Tzi"));
                              zoneInfos.Add(tzi);

                           }
                        }
                     }
                  }

                  s_zones = new Dictionary<int, TimeZoneInformation>();
                  foreach (TimeZoneInformation tzi in zoneInfos)
                  {
                     // If two zones share an index, the indexer keeps the later one instead of
                     // throwing.
                     s_zones[tzi.m_index] = tzi;
                  }
               }
            }
         }
         return s_zones;
      }

      /// <summary>
      /// Convert the given DateTime from Universal time (UTC) to a given time zone
      /// </summary>
      /// <param name="index">The index of the time zone to convert into</param>
      /// <param name="utc">A DateTime object expressed as UTC</param>
      /// <returns>The value of the utc parameter expressed as a value in the specified time zone</returns>
      public static DateTime FromUniversalTime(int index, DateTime utc)
      {
         TimeZoneInformation tzi = FromIndex(index);
         if (tzi == null)
         {
            // An unknown index returns the input as given, with no conversion.
            return utc;
         }
         else
         {
            return tzi.FromUniversalTime(utc);
         }
      }

      /// <summary>
      /// Convert a date from local tiem to UTC in a given time zone
      /// </summary>
      /// <param name="local">The local date and time to convert to UTC</param>
      /// <returns>The date and time expressed in UTC</returns>
      /// <param name="index">The index of the time zone</param>
      /// <returns>The date expressed in UTC</returns>
      public static DateTime ToUniversalTime(int index, DateTime local)
      {
         TimeZoneInformation tzi = FromIndex(index);
         if (tzi == null)
         {
            return local;
         }
         else
         {
            return tzi.ToUniversalTime(local);
         }
      }

      /// <summary>
      /// Get whether or not automatic clock adjustments are enabled
      /// </summary>
      /// <param name="tzi">The time zone to check (optional)</param>
      /// <returns>True if automatic clock changes are enabled, false otherwise</returns>
      /// <remarks>
      /// If tzi is provided, the observers daylight time property is used to determine
      /// DST status.  Otherwise we are going to check the registry for legacy information about
      /// whether the OS considers DST to be enabled
      /// </remarks>
      public static bool IsAutoDST(TimeZoneInformation tzi)
      {
         if (tzi != null)
         {
            return tzi.ObservesDaylightTime;
         }
         
         //This is not necessarily accurate on all platforms, so lets attempt to check if we should be automatically adjusting the clock
         const string TZKey = @"System\CurrentControlSet\Control\TimeZoneInformation";

         // The default is true. A missing value, a missing key or any registry error all leave it
         // true, because the exception is swallowed.
         bool retval = true;
         try
         {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(TZKey);
            object val = key.GetValue("DisableAutoDaylightTimeSet");
            int isdisabled = 0;
            if (val != null)
            {
               isdisabled = (int)val;
               // Any nonzero DisableAutoDaylightTimeSet means automatic adjustment is off.
               retval = (isdisabled == 0);
            }
            key.Close();
         }        
         catch (Exception)
         {
         }
         return retval;

      }

      #endregion

      #region Helper functions

      /// <summary>
      /// DateTime ticks count 100 ns from year 1, but FILETIME counts from 1601. So the resulting
      /// SYSTEMTIME year is 1600 higher: 2020 comes out as 3620. SystemTimeToDateTime reverses the
      /// same shift, and FromUniversalTimeToSystemTime subtracts it.
      /// </summary>
      private static SYSTEMTIME DateTimeToSystemTime(DateTime dt)
      {
         SYSTEMTIME retval;
         FILETIME ft = new FILETIME();
         long hundredns = dt.Ticks;
         ft.dwHighDateTime = (int)(hundredns >> 32);
         // The 64-bit tick count is split into two 32-bit halves. The int casts keep the bit
         // pattern even when the sign bit is set.
         ft.dwLowDateTime = (int)(hundredns & 0xFFFFFFFF);
         NativeMethods.FileTimeToSystemTime(ref ft, out retval);
         return retval;
      }

      private static DateTime SystemTimeToDateTime(ref SYSTEMTIME st)
      {
         FILETIME ft = new FILETIME();
         NativeMethods.SystemTimeToFileTime(ref st, out ft);
         // The low half is cast to uint so its sign bit is not extended across the high half.
         DateTime retval = new DateTime(((long)ft.dwHighDateTime << 32) | (uint)ft.dwLowDateTime);
         return retval;
      }

      #endregion
   }
}
