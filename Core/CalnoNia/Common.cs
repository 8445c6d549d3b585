/*
 * Declares a lookup contract for hierarchy-structure ids and playback configurations, and the
 * structs used to pass time-zone data to and from unmanaged code. The structs use sequential
 * layout, so their fields are laid out in declaration order to match the Win32 SYSTEMTIME and
 * TIME_ZONE_INFORMATION layouts.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace CalnoNia
{
    public interface IPlaybackConfigCache
    {
        /// <summary>
        /// Each lookup uses its bool result to report whether a value was obtained, and returns the
        /// value through the out parameter.
        /// </summary>
        bool GetWsPropHierStrucId(int wsId, out Int64 hierStrucId);
        bool GetKdsPropHierStrucId(int kdsId, out Int64 hierStrucId);
        bool GetEnterpriseConfig(out PlaybackCfg config);
        bool GetPropertyConfig(Int64 hierStrucId, out PlaybackCfg config);
    }

    ///////////////////////////////////////////
    // TimeZone Interop

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct TIME_ZONE_INFORMATION
    {
        [MarshalAs(UnmanagedType.I4)]
        public int Bias;
        /// <summary>
        /// Marshaled as a fixed buffer of 32 UTF-16 characters that includes the terminator, so a
        /// longer name is cut to 31 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string StandardName;
        public SYSTEMTIME StandardDate;
        [MarshalAs(UnmanagedType.I4)]
        public int StandardBias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DaylightName;
        public SYSTEMTIME DaylightDate;
        [MarshalAs(UnmanagedType.I4)]
        public int DaylightBias;
    };

    [StructLayout(LayoutKind.Sequential)]
    internal struct TZI
    {
        public int bias;
        public int standardBias;
        public int daylightBias;
        public SYSTEMTIME standardDate;
        public SYSTEMTIME daylightDate;
    }
}
