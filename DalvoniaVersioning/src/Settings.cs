/*
 * Settings is one lazily built instance. It parses Dalvonia.ini from the program folder into a
 * case-insensitive table keyed "Section:Key". The constructor copies the block-level and online
 * values from that table into Configurations and OnlineSettings. GetValue reads either that table
 * or the per-user registry. GetInt and GetList turn missing or unparsable text into 0 or an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Dalvonia
{
    /// <summary>
    /// The program's settings: the Dalvonia.ini file shipped beside the program, and the per-user
    /// values kept under HKEY_CURRENT_USER\Software\Dalvonia.
    /// </summary>
    public class Settings
    {
        public enum SettingsType
        {
            Default,
            SETTINGS_HKCU_TYPE
        }

        public class Configurations
        {
            public List<string> BlockLevelFiles = new List<string>();
            public int BlockLevelInterval;
        }

        public class OnlineSettings
        {
            public bool m_bDBBackupEnabled;
            public bool m_bRestoreEnabled;

            public bool IsDBBackupEnabled()
            {
                return m_bDBBackupEnabled;
            }

            public bool IsRestoreEnabled()
            {
                return m_bRestoreEnabled;
            }
        }

        private static Settings s_oInstance;
        private static readonly object s_oLock = new object();
        /// <summary>
        /// Keys are compared without case, so "onlinesettings:restoreenabled" finds
        /// "OnlineSettings:RestoreEnabled".
        /// </summary>
        private readonly Dictionary<string, string> m_dicValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_lstForcedBlockLevelExts;

        public Configurations _Configurations = new Configurations();
        public OnlineSettings _OnlineSettings = new OnlineSettings();

        public static Settings GetInstance()
        {
            // The lock means that threads calling for the first time at the same moment all get
            // one instance, parsed once.
            lock (s_oLock)
            {
                if (s_oInstance == null)
                    s_oInstance = new Settings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalvonia.ini"));
                return s_oInstance;
            }
        }

        private Settings(string sFile)
        {
            string sSection = String.Empty;
            // Without the file, the table stays empty: every int reads 0, every list is empty, and
            // both online flags are false.
            if (File.Exists(sFile))
            {
                foreach (string sRawLine in File.ReadAllLines(sFile))
                {
                    string sLine = sRawLine.Trim();
                    // Blank lines and lines starting with ';' are skipped. Trimming first means an
                    // indented header or comment is recognized too.
                    if (sLine.Length == 0 || sLine.StartsWith(";"))
                        continue;
                    // A header sets the prefix for the lines after it, and a key line splits at
                    // its first '=', so "a=b=c" stores "b=c" under "a". A key seen again replaces
                    // the earlier value. Lines before any header get an empty section (":Key"),
                    // and lines with neither form are ignored.
                    if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                        sSection = sLine.Substring(1, sLine.Length - 2).Trim();
                    else if (sLine.Contains("="))
                        m_dicValues[sSection + ":" + sLine.Substring(0, sLine.IndexOf('=')).Trim()] = sLine.Substring(sLine.IndexOf('=') + 1).Trim();
                }
            }

            // The file is read only here, so changes made to it afterwards are not seen until the
            // program restarts.
            m_lstForcedBlockLevelExts = GetList("Configurations:ForcedBlockLevelExts");
            _Configurations.BlockLevelFiles = GetList("Configurations:BlockLevelFiles");
            _Configurations.BlockLevelInterval = GetInt("Configurations:BlockLevelInterval");
            // A flag is true only when its text parses to exactly 1; "true" or "2" leave it false.
            _OnlineSettings.m_bDBBackupEnabled = GetInt("OnlineSettings:DBBackupEnabled") == 1;
            _OnlineSettings.m_bRestoreEnabled = GetInt("OnlineSettings:RestoreEnabled") == 1;
        }

        /// <summary>
        /// "Section:Key" from the settings file, or from HKCU\Software\Dalvonia\Section value Key.
        /// A missing value is null.
        /// </summary>
        public object GetValue(string sName, SettingsType type)
        {
            // "OnlineSettings:DBBackupEnabled" gives section "OnlineSettings" and key
            // "DBBackupEnabled". A name with no ':' gives an empty section and the whole name as
            // key, since IndexOf returns -1 there.
            string sSection = sName.Substring(0, Math.Max(0, sName.IndexOf(':')));
            string sKey = sName.Substring(sName.IndexOf(':') + 1);
            if (type == SettingsType.SETTINGS_HKCU_TYPE)
            {
                // Registry values come back through ToString, so a DWORD 1 reads as "1" and
                // GetInt-style parsing still works; a missing subkey or value gives null.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Dalvonia\" + sSection))
                {
                    object oValue = key == null ? null : key.GetValue(sKey);
                    return oValue == null ? null : oValue.ToString();
                }
            }
            string sValue;
            return m_dicValues.TryGetValue(sSection + ":" + sKey, out sValue) ? sValue : null;
        }

        public List<string> GetForcedBlockLevelExts()
        {
            // Returns the stored list itself, so a caller that changes it changes what every later
            // call sees.
            return m_lstForcedBlockLevelExts;
        }

        public bool IsIntelli()
        {
            return GetInt("AppConfig:Intelli") == 1;
        }

        public bool AllowSocialLogin()
        {
            return GetInt("AppConfig:AllowSocialLogin") == 1;
        }

        public bool AllowRestoreFromDifferentAccount()
        {
            return GetInt("AppConfig:AllowRestoreFromDifferentAccount") == 1;
        }

        /// <summary>
        /// Reads only the settings file: "7" gives 7, while a missing or non-numeric value gives 0.
        /// </summary>
        private int GetInt(string sName)
        {
            int nValue;
            return Int32.TryParse((string)GetValue(sName, SettingsType.Default), out nValue) ? nValue : 0;
        }

        private List<string> GetList(string sName)
        {
            // "a;b;;c" gives a, b and c: empty entries are dropped and each entry is trimmed; a
            // missing value gives an empty list.
            string sValue = (string)GetValue(sName, SettingsType.Default) ?? String.Empty;
            return sValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }
    }
}
