// Stand-in for the drive layer (the device side: attached volumes, their serial numbers and
// whether they are USB drives). The roots of attached USB drives come from the environment
// variable DALVONIA_USB_DRIVES, separated by Path.PathSeparator (e.g. "/media/usb1:/media/usb2").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalvonia.BackupManager
{
    public class VolumesPopulator
    {
        private static readonly VolumesPopulator s_oInstance = new VolumesPopulator();
        // the roots of the attached USB drives
        private HashSet<string> m_setUSBRoots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static VolumesPopulator Instance()
        {
            return s_oInstance;
        }

        public void LoadVolumes()
        {
            string sDrives = Environment.GetEnvironmentVariable("DALVONIA_USB_DRIVES") ?? String.Empty;
            m_setUSBRoots = new HashSet<string>(sDrives.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(DataXMLGenerator.NormalizeRoot), StringComparer.OrdinalIgnoreCase);
        }

        internal bool IsUSBVolume(string sRoot)
        {
            return m_setUSBRoots.Contains(DataXMLGenerator.NormalizeRoot(sRoot));
        }

        // the part of sPath that is a listed root it lies under, null when it lies under none
        internal string GetUSBRoot(string sPath)
        {
            string sRoot = m_setUSBRoots.FirstOrDefault(r => sPath.Length > r.Length && sPath.StartsWith(r, StringComparison.OrdinalIgnoreCase) && (sPath[r.Length] == '/' || sPath[r.Length] == '\\'));
            return sRoot == null ? null : sPath.Substring(0, sRoot.Length);
        }
    }

    public class AttachedDrives
    {
        // A drive counts as an attached USB drive when its root is listed. An unreachable network
        // share is reported as such.
        public bool bShouldDeletedOrScanFromUSB(string sRoot, string sVolumeID, out bool isUSB, out bool isNetworkNotAvailable)
        {
            isUSB = VolumesPopulator.Instance().IsUSBVolume(sRoot);
            string sNormalized = DataXMLGenerator.NormalizeRoot(sRoot);
            isNetworkNotAvailable = sNormalized.Length > 2 && (sNormalized.StartsWith(@"\\") || sNormalized.StartsWith("//")) && !Directory.Exists(sRoot);
            return isUSB;
        }
    }

    public static class DataXMLGenerator
    {
        // The volume serial number, as a Windows volume shows it: 32 bits of the drive root,
        // "XXXX-XXXX" when bFormatted, else "XXXXXXXX".
        public static string GetVolumeID(string sRoot, bool bFormatted)
        {
            uint nSerial = 2166136261;
            foreach (char c in NormalizeRoot(sRoot).ToUpperInvariant())
                nSerial = (nSerial ^ c) * 16777619;
            string sID = nSerial.ToString("X8");
            return bFormatted ? sID.Substring(0, 4) + "-" + sID.Substring(4) : sID;
        }

        // Roots compare without case and without trailing separators ("/" and "//" are the same).
        internal static string NormalizeRoot(string sRoot)
        {
            return sRoot.Trim().TrimEnd('\\', '/');
        }
    }
}
