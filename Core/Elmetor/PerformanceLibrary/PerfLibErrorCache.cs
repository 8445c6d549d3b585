/*
 * Keeps a bounded in-memory list of library errors, with a parallel list of the times they were
 * added, so a reader can ask only for errors newer than its previous fetch. A ReaderWriterLock
 * guards both lists. Adding never throws, and failing to get the lock just drops the error. The
 * class also forwards log messages to an optional IPerfLibLogHelper.
 */
using System;
using System.Collections.Generic;

namespace Elmetor.PerformanceLibrary
{
    public static class PerfLibErrorCache
    {
        private const int MAX_LIST_SIZE = 100;
        private const int ITEMS_TO_DELETE_AFTER_MAX = 10;

        private static List<string> mErrorsList = new List<string>();
        private static List<DateTime> mErrorsListTimes = new List<DateTime>();
        private static System.Threading.ReaderWriterLock mLock = new System.Threading.ReaderWriterLock();
        private static DateTime mLastErrorAddedTime;

        public static void AddError(string error)
        {
            try
            {
                // If the lock is not obtained within 3 s, the acquire throws and the outer catch
                // drops the error. The inner try begins only once the lock is held.
                mLock.AcquireWriterLock(3 * 1000);
                try
                {
                    // The check runs before the add, so the list peaks at 101 entries: at 101 the
                    // oldest 10 go, leaving 91, and the new error makes 92.
                    if (mErrorsList.Count > MAX_LIST_SIZE)
                    {
                        mErrorsList.RemoveRange(0, ITEMS_TO_DELETE_AFTER_MAX);
                        mErrorsListTimes.RemoveRange(0, ITEMS_TO_DELETE_AFTER_MAX);
                    }

                    mLastErrorAddedTime = DateTime.Now;
                    mErrorsList.Add(error);
                    mErrorsListTimes.Add(mLastErrorAddedTime);
                }
                finally
                {
                    mLock.ReleaseWriterLock();
                }
            }
            catch { }
        }

        public static void AddException(Exception ex)
        {
            AddError(String.Format("Exception: {0}. StackTrace: {1}", ex.Message, ex.StackTrace));
        }


        /// <summary>
        /// Returns null, not an empty list, when nothing is newer than lastGetTime or the lock
        /// times out; the unlocked comparison is a cheap early exit.
        /// </summary>
        public static List<string> GetErrors(DateTime lastGetTime)
        {
            try
            {
                if (lastGetTime < mLastErrorAddedTime)
                {
                    List<string> retList = new List<string>();

                    mLock.AcquireReaderLock(10 * 1000);
                    try
                    {
                        int i;
                        // Relies on ascending times: it finds the first entry strictly later than
                        // lastGetTime and returns it and all later ones. With 10:00, 10:05, 10:07
                        // and lastGetTime 10:05, i stops at 2.
                        for (i = 0; i < mErrorsListTimes.Count; i++)
                        {
                            if (lastGetTime < mErrorsListTimes[i])
                                break;
                        }
                        
                        for (int j = i; j < mErrorsListTimes.Count; j++)
                        {
                            retList.Add(mErrorsList[j]);
                        }
                    }
                    finally
                    {
                        mLock.ReleaseReaderLock();
                    }

                    return retList;
                }
            }
            catch
            { }

            return null;
        }

        private static IPerfLibLogHelper mLogHelper;

        public static IPerfLibLogHelper LogHelper
        {
            set { mLogHelper = value; }
        }

        /// <summary>
        /// Each Print method does nothing until LogHelper has been set.
        /// </summary>
        public static void PrintInfo(string msg)
        {
            if (mLogHelper != null)
                mLogHelper.PrintInfo(msg);
        }

        public static void PrintError(string msg)
        {
            if (mLogHelper != null)
                mLogHelper.PrintError(msg);
        }

        public static void PrintError(string moduleName, Exception ex)
        {
            if (mLogHelper != null)
                mLogHelper.PrintError(moduleName, ex);
        }

        public static void PrintAlwaysInfo(string msg)
        {
            if (mLogHelper != null)
                mLogHelper.PrintAlwaysInfo(msg);
        }
    }
}
