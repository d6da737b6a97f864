using System.Collections.Generic;
using System.Drawing;
using System.Linq;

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
                s_dicColors = GHelper.ReadResourceValues("Theme.ini").ToDictionary(kv => kv.Key, kv => ColorTranslator.FromHtml(kv.Value));
            Color oColor;
            return s_dicColors.TryGetValue(id.ToString(), out oColor) ? oColor : Color.Empty;
        }
    }
}
