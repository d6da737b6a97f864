using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Dalvonia.Theme
{
    public enum ColorIds
    {
        IDC_LINK_DISABLED,
        IDC_LINK_ENABLED,
        RestoreDisableButtonColor,
        RestoreActiveButtonColor,
        Button_BackgroundColor
    }

    /// <summary>
    /// The colours of the theme file embedded in the program ("Theme.ini": ColorIds name=#RRGGBB).
    /// </summary>
    public static class ThemeLoader
    {
        private static Dictionary<string, Color> s_dicColors;

        // A colour the theme does not name is Color.Empty, the control's default.
        public static Color GetColor(ColorIds id)
        {
            if (s_dicColors == null)
            {
                Dictionary<string, Color> dicColors = new Dictionary<string, Color>();
                using (StreamReader oReader = new StreamReader(typeof(ThemeLoader).Assembly.GetManifestResourceStream("Theme.ini")))
                {
                    string sLine;
                    while ((sLine = oReader.ReadLine()) != null)
                    {
                        int nEq = sLine.IndexOf('=');
                        if (nEq > 0 && !sLine.StartsWith(";"))
                            dicColors[sLine.Substring(0, nEq).Trim()] = ColorTranslator.FromHtml(sLine.Substring(nEq + 1).Trim());
                    }
                }
                s_dicColors = dicColors;
            }
            Color oColor;
            return s_dicColors.TryGetValue(id.ToString(), out oColor) ? oColor : Color.Empty;
        }
    }
}
