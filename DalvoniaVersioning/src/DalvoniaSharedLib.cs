/*
 * Holds the error codes reported by service calls, string helpers for Windows paths, and a check
 * for a local SQL Server installation that reads the registry.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace DalvoniaSharedLib
{
    public enum DalvoniaErrorCodes
    {
        /// <summary>
        /// Success is 0, so a DalvoniaErrorCodes that was never assigned reads as Success; the rest
        /// follow from 1 in order.
        /// </summary>
        Success = 0,
        COM_ERROR_URLRESOLVE_FAILED,
        COM_ERROR_SERVERCON_FAILED,
        SERV_ERROR_PASSWORD,
        SERV_ERROR_NO_ACCOUNT_FOUND,
        SERV_ERROR_BLOCKED_USER,
        SERV_ERROR_ACCOUNT_EXPIRED,
        SERV_ERROR_ACCOUNT_SUSPENDED,
        SERV_ERR_ACCOUNT_SUSPENDED,
        SERV_ERROR_SEARCHONLY_USER_ACCOUNT,
        SERV_ERROR_BLOCKED_USER_IP_ADDRESS
    }

    public static class PathHelper
    {
        /// <summary>
        /// Appends the platform separator only when it is missing: "C:\Data" becomes "C:\Data\",
        /// and "C:\Data\" is returned unchanged. A null path throws NullReferenceException.
        /// </summary>
        public static string AddBS(this string sPath)
        {
            if (sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                return sPath;
            return sPath + Path.DirectorySeparatorChar;
        }

        public static string TrimLongPathSymbol(this string sPath)
        {
            // The UNC prefix is tested first because it also starts with \\?\. Removing its 8
            // characters and adding \\ turns \\?\UNC\srv\share into \\srv\share, while \\?\C:\x
            // becomes C:\x.
            if (sPath.StartsWith(@"\\?\UNC\"))
                return @"\\" + sPath.Substring(8);
            if (sPath.StartsWith(@"\\?\"))
                return sPath.Substring(4);
            return sPath;
        }

        // Windows keeps no short names here, so the long name is the path itself.
        public static string GetWindowsLongPathName(string sPath)
        {
            return sPath;
        }
    }

    public static class MSSQLVerifier
    {
        /// <summary>
        /// True only when the SQL Server key exists and lists at least one installed instance; a
        /// missing key, an empty list or any exception gives false.
        /// </summary>
        public static bool IsMSSQLInstalled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
                {
                    // The value has to be a multi-string; a value of any other kind becomes null
                    // through the as-cast and counts as not installed.
                    string[] instances = key == null ? null : key.GetValue("InstalledInstances") as string[];
                    return instances != null && instances.Length > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
