using System;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Dalvonia.CommonTypes;

namespace Dalvonia.Helpers
{
    /// <summary>
    /// Opens the web pages of the settings file's [Links] section (key = link id) in the browser.
    /// </summary>
    public class LinkBuilder
    {
        private static LinkBuilder s_oInstance;

        public static LinkBuilder GetInstance()
        {
            if (s_oInstance == null)
                s_oInstance = new LinkBuilder();
            return s_oInstance;
        }

        // sExtra is appended to the link, e.g. a query string.
        public void GoLinkId(int nId, string sExtra)
        {
            string sUrl = (string)Settings.GetInstance().GetValue("Links:" + nId, Settings.SettingsType.Default);
            if (string.IsNullOrEmpty(sUrl))
            {
                CoreStaticMembers.ologger.LogToFile("No link with id " + nId);
                return;
            }
            try
            {
                Process.Start(sUrl + sExtra);
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException("Cannot open " + sUrl + sExtra, ex);
            }
        }
    }

    /// <summary>
    /// The screen resolution, read once from the first control asked about.
    /// </summary>
    public class DpiChecker
    {
        private static DpiChecker s_oInstance;
        public int dpiHorizontalResolution;

        public static DpiChecker Instance(Control oControl)
        {
            if (s_oInstance == null)
            {
                using (Graphics g = oControl.CreateGraphics())
                {
                    s_oInstance = new DpiChecker { dpiHorizontalResolution = (int)g.DpiX };
                }
            }
            return s_oInstance;
        }
    }
}

namespace Dalvonia
{
    /// <summary>
    /// The top-level folders of a phone or tablet backup (path without Android's storage number),
    /// shown under the names of the matching special folders.
    /// </summary>
    public static class MobilePathPatterns
    {
        public static readonly Regex DocumentsFolder = new Regex("^Documents$", RegexOptions.IgnoreCase);
        public static readonly Regex MusicFolder = new Regex("^Music$", RegexOptions.IgnoreCase);
        public static readonly Regex PhotosFolder = new Regex("^(DCIM|Pictures|Photos)$", RegexOptions.IgnoreCase);
        public static readonly Regex VideosFolder = new Regex("^(Videos|Movies)$", RegexOptions.IgnoreCase);
    }
}
