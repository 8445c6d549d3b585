/*
 * Declares two overloads of PrintError, one taking plain text and one taking a module name with
 * its exception, beside two info calls.
 */
using System;

namespace Elmetor.PerformanceLibrary
{
    /// <summary>
    /// Provides log functionality.
    /// </summary>
    public interface IPerfLibLogHelper
    {
        void PrintInfo(string msg);
        void PrintError(string msg);
        void PrintError(string moduleName, Exception ex);
        void PrintAlwaysInfo(string msg);
    }
}
