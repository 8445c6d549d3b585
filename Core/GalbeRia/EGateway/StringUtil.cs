using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;

//////////////////////////////////////////////////////////////////////////
// These naspace and class are ElmetorUtils specific
namespace GalbeRia.EGateway
{
    /// <summary>
    /// Summary description for StringUtil.
    /// This class has methods for common string operations
    /// </summary>
    public class StringUtil
    {
        static public bool IsEmpty(string s)
        {
            if (s == null)
            {
                return true;
            }

            if (s.Length <= 0)
            {
                return true;
            }

            return false;
        }

        static public bool IsBlank(string s)
        {
            if (StringUtil.IsEmpty(s))
            {
                return true;
            }

            for (int j = 0; j < s.Length; j++)
            {
                // A '\0' counts as blank too, so a buffer of nulls from a fixed-size field is
                // reported as blank.
                if (!Char.IsWhiteSpace(s[j]) &&
                    s[j] != 0)
                {
                    return false;
                }
            }

            return true;
        }

        static public string Truncate(string s, int length)
        {
            // A null s throws. A negative length with a non-empty s throws
            // ArgumentOutOfRangeException.
            if (s.Length <= length)
            {
                return s;
            }

            return s.Substring(0, length);
        }

        static public string BlankIfNull(string s)
        {
            if (s == null)
            {
                return String.Empty;
            }

            return s;
        }

        static public IComparer GetStringSorterAscending()
        {
            return new StringSorterAscending();
        }

        static public IComparer GetStringSorterDescending()
        {
            return new StringSorterDescending();
        }

        static public void Sort(ref string[] unsortedstrings, bool bAscending)
        {
            // Sorts the array in place; the order changes even without ref.
            if (bAscending)
            {
                Array.Sort(unsortedstrings, 0, unsortedstrings.Length, GetStringSorterAscending());
            }
            else
            {
                Array.Sort(unsortedstrings, 0, unsortedstrings.Length, GetStringSorterDescending());
            }

        }
        internal class StringSorterAscending : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                // Non-string items become null through the as cast. CaseInsensitiveComparer orders
                // null before any string and compares using the current culture.
                string sX = x as string;
                string sY = y as string;
                System.Collections.CaseInsensitiveComparer comparer = new System.Collections.CaseInsensitiveComparer();
                int result = comparer.Compare(sX, sY);
                return result;
            }
        }

        internal class StringSorterDescending : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                string sX = x as string;
                string sY = y as string;
                System.Collections.CaseInsensitiveComparer comparer = new System.Collections.CaseInsensitiveComparer();
                // The arguments are swapped to reverse the ascending order.
                int result = comparer.Compare(sY, sX);
                return result;
            }
        }
    }
    /// <summary>
    /// Helpers for splitting file paths and creating directories.
    /// </summary>
    public class FilenameManipulator
    {
        /// <summary>
        /// This function strips any path and the extension from
        /// a file path and filename.
        /// </summary>
        /// <param name="filenamePath">filename</param>
        /// <returns></returns>
        public static string StripFilePathExt(string filenamePath)
        {
            string newstr = String.Copy(filenamePath);

            // The extension is cut at the first dot after the last backslash, so
            // "dir.old\name.tar.gz" becomes "dir.old\name" and then "name".
            int i = newstr.IndexOf(".", newstr.LastIndexOf('\\') + 1);

            if (-1 != i)
            {
                newstr = newstr.Remove(i, newstr.Length - i);
            }

            newstr = FilenameManipulator.StripFilePath(newstr);

            return newstr;
        }

        /// <summary>
        /// This fucntion strips any path from the filename and extension and returns
        /// just the file and extension.
        /// </summary>
        /// <param name="filenamePath">file path and filename</param>
        /// <returns></returns>
        public static string StripFilePath(string filenamePath)
        {
            string newstr = String.Copy(filenamePath);

            // The loop stops before index 0 and only looks for '\\'. So a lone leading backslash,
            // or '/' separators, leave the input unchanged.
            for (int i = newstr.Length - 1; i > 0; --i)
            {
                if ('\\' == newstr[i])
                {
                    return newstr.Substring(i + 1, newstr.Length - i - 1);
                }
            }

            return newstr;
        }

        /// <summary>
        /// This function strips out the filenmae and extension 
        /// from the file path and returns just the path.
        /// </summary>
        /// <param name="aFullFilenamePath">file path and filename</param>
        /// <returns></returns>
        public static string StripFilename(string aFullFilenamePath)
        {

            string newstr = String.Copy(aFullFilenamePath);

            for (int i = newstr.Length - 1; i > 0; --i)
            {
                if ('\\' == newstr[i])
                {
                    // Keeps the trailing backslash, where StripLastFilePath drops it. Input
                    // without a backslash is returned whole.
                    return newstr.Substring(0, i + 1);
                }
            }

            return newstr;
        }

        /// <summary>
        /// This function removes the last path, filename and extension
        /// IE: "\\path\\path\\filename.ext" returns "\\path\\path"
        /// </summary>
        /// <param name="filenamePath">file path and filename</param>
        /// <returns></returns>
        public static string StripLastFilePath(string filenamePath)
        {
            string newstr = String.Copy(filenamePath);

            for (int i = newstr.Length - 1; i > 0; --i)
            {
                if ('\\' == newstr[i])
                {
                    return newstr.Substring(0, i);
                }
            }

            return newstr;
        }

        /// <summary>
        /// This function creates an entire directory path for
        /// a directory path that doesn't exist.
        /// </summary>
        /// <param name="aDirectoryPath"></param>
        public static void CreateDirectoryPath(string aDirectoryPath)
        {
            if (!Directory.Exists(aDirectoryPath))
            {
                // CreateDirectory also creates every missing parent directory.
                Directory.CreateDirectory(aDirectoryPath);
            }
        }
    }

    public class Win32Class
    {
        [DllImport("coredll.dll", EntryPoint = "GetLastError", SetLastError = false)]
        static extern int GetLastError_CE();

        [DllImport("Kernel32.dll", EntryPoint = "GetLastError", SetLastError = false)]
        static extern int GetLastError_Win32();

        [DllImportAttribute("kernel32.dll", EntryPoint = "GetComputerName", CharSet = CharSet.Auto, SetLastError = false)]
        static extern int GetComputerName(StringBuilder buffer, ref uint size);

        /// <summary>
        /// Basic Win32 wrapper on GetLastError for Win32 and Windows CE
        /// </summary>
        /// <returns></returns>
        public static int GetLastError()
        {
            // The runtime's own calls overwrite the thread's error value, so GetLastError is not
            // imported for this; the value the runtime saved after the last import declared with
            // SetLastError is returned, on Win32 and Windows CE alike.
            return Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// Returns the machine name, works on both Windows CE and Win32.
        /// </summary>
        /// <returns>Machine name</returns>
        public static string GetMachineName()
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                return Dns.GetHostName();
            }
            else
            {
                // capacity counts characters. The return value of GetComputerName is ignored, so a
                // failed call returns an empty string.
                StringBuilder sb = new StringBuilder(128);
                uint capacity = (uint)sb.Capacity;
                GetComputerName(sb, ref capacity);
                return sb.ToString();
            }
        }
    }
}
