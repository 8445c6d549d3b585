/*
 * Declares kernel32 entry points that convert a SYSTEMTIME between UTC and the local time of a
 * given zone, read the machine's current zone, and convert between FILETIME and SYSTEMTIME.
 */
using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace CalnoNia
{
    /// <summary>
    /// The kernel32 time conversions that TimeZoneInformation calls, with the structs in Common.cs.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets a caller read the Win32 error through Marshal.GetLastWin32Error after
        /// a false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SystemTimeToTzSpecificLocalTime(ref TIME_ZONE_INFORMATION lpTimeZoneInformation, ref SYSTEMTIME lpUniversalTime, out SYSTEMTIME lpLocalTime);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool TzSpecificLocalTimeToSystemTime(ref TIME_ZONE_INFORMATION lpTimeZoneInformation, ref SYSTEMTIME lpLocalTime, out SYSTEMTIME lpUniversalTime);

        /// <summary>
        /// The int result is a zone-id code, not a success flag. CharSet.Unicode marshals the zone
        /// name fields as UTF-16.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetTimeZoneInformation(out TIME_ZONE_INFORMATION lpTimeZoneInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FileTimeToSystemTime(ref FILETIME lpFileTime, out SYSTEMTIME lpSystemTime);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SystemTimeToFileTime(ref SYSTEMTIME lpSystemTime, out FILETIME lpFileTime);
    }
}
