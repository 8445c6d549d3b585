using System;
using System.Runtime.InteropServices;

namespace GalbeRia.Utilities
{
    /// <summary>
    /// WaitEvent
    /// </summary>
    public class WaitEvent
    {
        /// <summary>
        /// These match the Win32 wait results. INFINITE is -1, so it reaches the native int
        /// parameter as 0xFFFFFFFF.
        /// </summary>
        public const int WAIT_OBJECT_0 = 0;
        public const int WAIT_TIMEOUT = 258;
        public const int WAIT_ABANDONED = 128;
        public const int INFINITE = -1;

        /// WIn32 Functions
        [DllImport("kernel32.dll", EntryPoint = "CreateEvent")]
        static extern IntPtr CreateEventWin32(IntPtr eventAttributes, bool manualReset, bool initialState, string name);
        [DllImport("coredll.dll", EntryPoint = "CreateEvent")]
        static extern IntPtr CreateEventWinCE(IntPtr eventAttributes, bool manualReset, bool initialState, string name);

        [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject")]
        static extern int WaitForSingleObjectWin32(IntPtr handle, int timeOut);
        [DllImport("coredll.dll", EntryPoint = "WaitForSingleObject")]
        static extern int WaitForSingleObjectCE(IntPtr handle, int timeOut);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        static extern IntPtr CloseHandleWin32(IntPtr handle);
        [DllImport("coredll.dll", EntryPoint = "CloseHandle")]
        static extern IntPtr CloseHandleCE(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "SetEvent")]
        static extern IntPtr SetEventWin32(IntPtr handle);
        /// <summary>
        /// On CE, set and reset go through EventModify, with SetEvent below passing 3 and
        /// ResetEvent passing 2. No CE import of SetEvent or ResetEvent is declared.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "EventModify")]
        static extern IntPtr EventModifyCE(IntPtr handle, int flag);

        [DllImport("kernel32.dll", EntryPoint = "ResetEvent")]
        static extern IntPtr ResetEventWin32(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "WaitForMultipleObjects")]
        static extern unsafe int WaitForMultipleObjectsWin32(int numHandles, IntPtr* handleArrays, bool waitAll, int timeOut);
        [DllImport("coredll.dll", EntryPoint = "WaitForMultipleObjects")]
        static extern unsafe int WaitForMultipleObjectsCE(int numHandles, IntPtr* handleArrays, bool waitAll, int timeOut);

        //////////////////////////////////////////////////////   
        /// Constructor
        //////////////////////////////////////////////////////
        unsafe public WaitEvent(bool bManualReset, Boolean bInitiallySignaled) 
        {
            mHandle = (IntPtr)0;
            // A null name creates an unnamed event. If creation fails the handle stays zero and
            // Dispose skips closing it.
            mHandle = CreateEvent((IntPtr)0, bManualReset, bInitiallySignaled, null);
        }

        IntPtr mHandle;
        
        //////////////////////////////////////////////////////   
        /// Dispose
        /// Close the open WinNT object if it is open
        //////////////////////////////////////////////////////
        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose, such as the finalizer after an explicit
            // call, do nothing.
            if (mHandle != (IntPtr)0)
            {
                CloseHandle(mHandle);
                mHandle = (IntPtr)0;
            }
        }

        //////////////////////////////////////////////////////       
        /// WaitOne - Will wait forever for the event to be set
        //////////////////////////////////////////////////////
        public bool WaitOne()
        {
            // Only WAIT_OBJECT_0 counts as signalled, so timeout, WAIT_ABANDONED and failure all
            // return false. A successful wait clears an auto-reset event.
            return (WaitForSingleObject(mHandle, INFINITE) == WAIT_OBJECT_0);
        }

        //////////////////////////////////////////////////////       
        /// WaitOne
        /// will return true if the object got signaled 
        /// within the ms period of time
        /// or false if the timeout happened
        //////////////////////////////////////////////////////
        public bool WaitOne(int timeoutMs)
        {
            // Wait WNT way to wait on event onject
            return (WaitForSingleObject(mHandle, timeoutMs) == WAIT_OBJECT_0);
        }

        //////////////////////////////////////////////////////       
        /// WaitAll        
        /// Wait for all the events in the array to be singalled
        //////////////////////////////////////////////////////
        unsafe static public bool WaitAll(System.Collections.ArrayList waitEvents)
        {
            // Events are waited on one at a time in list order, not all at once, so an auto-reset
            // event is cleared as soon as its own wait succeeds. The result is true only if every
            // wait succeeds.
            int i = 0;
            IntPtr[] handleArray = new IntPtr[waitEvents.Count];

            for (int j = 0; j < waitEvents.Count; j++)
            {
                handleArray[j] = ((WaitEvent)waitEvents[j]).mHandle;
            }

            // Pinning keeps the managed array from moving while native code reads it.
            fixed (IntPtr* p = handleArray)
            {
                for (i = 0; i < handleArray.Length; i++)
                {
                    if (WaitForSingleObject(p[i], INFINITE) != WAIT_OBJECT_0)
                        break;
                }
                return (i == handleArray.Length);
            }
        }

        //////////////////////////////////////////////////////       
        /// WaitAll
        /// wait on all the events in the WaitEvents array with a timeout
        /// before returning true; return false if the timeout happened
        //////////////////////////////////////////////////////
        unsafe static public bool WaitAll(System.Collections.ArrayList waitEvents, int timeoutMs)
        {
            int i = 0;
            IntPtr[] handleArray = new IntPtr[waitEvents.Count];

            for (int j = 0; j < waitEvents.Count; j++)
            {
                handleArray[j] = ((WaitEvent)waitEvents[j]).mHandle;
            }

            fixed (IntPtr* p = handleArray)
            {
                // The timeout is one budget for the whole list, and each wait gets what is left.
                // Example: timeoutMs 1000 and a first wait of 300 ms leave 700 for the next. When
                // nothing is left the remaining events are only polled, so a zero timeout checks
                // them all; INFINITE waits on each without limit.
                MTimer mt = new MTimer();
                int tm = 0;
                for (i = 0; i < handleArray.Length; i++)
                {
                    tm = (timeoutMs == INFINITE) ? INFINITE : Math.Max(timeoutMs - (int)mt.Stop(), 0);
                    if (WaitForSingleObject(p[i], tm) != WAIT_OBJECT_0)
                        break;
                }
                return (i == handleArray.Length);
            }
        }
        //////////////////////////////////////////////////////
        /// WaitAny
        /// wait until any of the events in the array is signaled
        //////////////////////////////////////////////////////
        unsafe static public int WaitAny(System.Collections.ArrayList waitEvents)
        {
            int i = 0;
            IntPtr[] handleArray = new IntPtr[waitEvents.Count];

            for (int j = 0; j < waitEvents.Count; j++)
            {
                handleArray[j] = ((WaitEvent)waitEvents[j]).mHandle;
            }

            fixed (IntPtr* p = handleArray)
            {
                // The native call returns the index of the first signalled handle. Timeout and
                // abandoned results lie above the last index and map to -1, and a failure already
                // reads as -1. The native call accepts at most 64 handles.
                i = WaitForMultipleObjects(handleArray.Length, p, false, INFINITE);
            }
            if (i > handleArray.Length - 1)
                return -1;
            else
                return i;
        }
        //////////////////////////////////////////////////////       
        /// WaitAny with timeout
        /// wait until any of the events in the array is signaled
        /// return the index of the event if any event has been 
        /// signaled within the period of the timeout
        /// return -1 if the timeout is passed
        //////////////////////////////////////////////////////
        unsafe static public int WaitAny(System.Collections.ArrayList waitEvents, int timeoutMs)
        {
            int i = 0;
            IntPtr[] handleArray = new IntPtr[waitEvents.Count];

            for (int j = 0; j < waitEvents.Count; j++)
            {
                handleArray[j] = ((WaitEvent)waitEvents[j]).mHandle;
            }

            fixed (IntPtr* p = handleArray)
            {
                i = WaitForMultipleObjects(handleArray.Length, p, false, timeoutMs);
            }
            if (i > handleArray.Length - 1)
                return -1;
            else
                return i;
        }

        //////////////////////////////////////////////////////
        /// set   
        /// The event will be set  - SetEvent Win32
        //////////////////////////////////////////////////////

        public void Set()
        {
            SetEvent(mHandle);
        }

        public void Reset()
        {
            ResetEvent(mHandle);
        }

        /// <summary>
        /// Closes the handle when Dispose was never called.
        /// </summary>
        ~WaitEvent()
        {
            Dispose();
        }

        //////////////////////////////////////////////////////       
        /// CreateEvent
        /// 
        //////////////////////////////////////////////////////
        private static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
        {
            // Each wrapper checks the platform on every call and calls only the matching import,
            // so the other platform's DLL is never loaded.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return CreateEventWinCE(eventAttributes, manualReset, initialState, name);

            return CreateEventWin32(eventAttributes, manualReset, initialState, name);
        }

        //////////////////////////////////////////////////////       
        /// WaitForSingleObject
        /// 
        public static int WaitForSingleObject(IntPtr handle, int timeOut)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return WaitForSingleObjectCE(handle, timeOut);

            return WaitForSingleObjectWin32(handle, timeOut);
        }

        //////////////////////////////////////////////////////
        /// CloseHandle
        private static IntPtr CloseHandle(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return CloseHandleCE(handle);

            return CloseHandleWin32(handle);
        }

        //////////////////////////////////////////////////////       
        /// SetEvent
        private static IntPtr SetEvent(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return EventModifyCE(handle, 3);

            return SetEventWin32(handle);
        }

        //////////////////////////////////////////////////////
        /// ResetEvent
        private static IntPtr ResetEvent(IntPtr handle)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return EventModifyCE(handle, 2);

            return ResetEventWin32(handle);
        }

        ////////////////////////////////////////////////////// 
        /// WaitForMultipleObjects
        //////////////////////////////////////////////////////
        unsafe private static int WaitForMultipleObjects(int numHandles, IntPtr* handleArrays, bool waitAll, int timeOut)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
                return WaitForMultipleObjectsCE(numHandles, handleArrays, waitAll, timeOut);
            return WaitForMultipleObjectsWin32(numHandles, handleArrays, waitAll, timeOut);
        }

    }
}
