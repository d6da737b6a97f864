// Stand-in for the third-party ZetaLongPaths library (long-path file access on Windows): the few
// members the snapshot database uses, written over System.IO.
using System;
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        public static bool FileExists(string sPath)
        {
            return File.Exists(sPath);
        }

        public static bool DirectoryExists(string sPath)
        {
            return Directory.Exists(sPath);
        }

        public static void DeleteFile(string sPath)
        {
            File.Delete(sPath);
        }
    }

    public static class ZlpPathHelper
    {
        private static readonly char[] s_arrSeparators = { '\\', '/' };

        public static string GetParentPath(string sPath)
        {
            return Path.GetDirectoryName(sPath);
        }

        // the drive root without its trailing separator ("C:", "" for "/"): callers append it. A
        // path under a listed USB root lies on that attached volume, so that root is its root.
        public static string GetPathRoot(string sPath)
        {
            return (Dalvonia.BackupManager.VolumesPopulator.Instance().GetUSBRoot(sPath) ?? Path.GetPathRoot(sPath)).TrimEnd(s_arrSeparators);
        }

        // Joins with one separator (the one the first part uses); a leading separator of the
        // second part does not discard the first part.
        public static string Combine(string sPath1, string sPath2)
        {
            int nLast = sPath1.LastIndexOfAny(s_arrSeparators);
            char cSeparator = nLast < 0 ? Path.DirectorySeparatorChar : sPath1[nLast];
            return sPath1.TrimEnd(s_arrSeparators) + cSeparator + sPath2.TrimStart(s_arrSeparators);
        }
    }

    public class ZlpFileInfo
    {
        private readonly FileInfo m_oInfo;

        public ZlpFileInfo(string sPath)
        {
            m_oInfo = new FileInfo(sPath);
        }

        public string Extension { get { return m_oInfo.Extension; } }
        public string FullName { get { return m_oInfo.FullName; } }
        public FileAttributes Attributes { get { return m_oInfo.Attributes; } }
        public DateTime LastWriteTime { get { return m_oInfo.LastWriteTime; } }
        public long Length { get { return m_oInfo.Length; } }
    }
}
