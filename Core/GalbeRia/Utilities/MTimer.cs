using System;
using System.Runtime.InteropServices;

namespace GalbeRia.Utilities
{
    public class MTimer
    {
        uint mStartTime;

        [DllImport("coredll.dll", EntryPoint = "GetTickCount")]
        private static extern uint GetTickCountCE();

        [DllImport("kernel32.dll", EntryPoint = "GetTickCount")]
        private static extern uint GetTickCountWin32();

        public MTimer()
        {
            Start();
        }

        public void Start()
        {
            // A failed read is ignored and leaves the previous start value in place.
            try
            {
                mStartTime = GetTickCount();
            }
            catch (Exception)
            {
            }
        }

        public uint Stop()
        {
            uint nStopTime = 0;
            try
            {
                nStopTime = GetTickCount();
            }
            catch (Exception)
            {
            }
            // Allows for one wrap of the 32-bit millisecond counter, which happens about every
            // 49.7 days. Example: start 4294967000 and stop 100 give 296 + 100 = 396.
            if (mStartTime <= nStopTime)
                return (nStopTime - mStartTime);
            else
                return (((uint.MaxValue) - mStartTime) + nStopTime + 1);
        }


        //////////////////////////////////////////////////////////////////////
        /// Current tick count read
        /// There are not many information to add to what already writen in
        /// the MSDN
        //////////////////////////////////////////////////////////////////////
        public static uint GetTickCount()
        {
            // Only the import for the running platform is called, so the DLL that the other
            // platform lacks is never loaded.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return GetTickCountCE();

            return GetTickCountWin32();
        }

    }
}
