using System;
using System.IO;

namespace Dalvonia.DeltaManagers
{
    public static class RSyncManager
    {
        // The delta engine keeps one signature file per item: "<path hash>.sig" in the folder the
        // settings file names (the temp folder when empty).
        public static string GetSignatureFilePath(string itemPath)
        {
            string sFolder = (string)Settings.GetInstance().GetValue("DeltaManagers:SignatureFolder", Settings.SettingsType.Default);
            if (String.IsNullOrEmpty(sFolder))
                sFolder = Path.GetTempPath();
            return Path.Combine(sFolder, Platform.ComputeHashEx(itemPath) + ".sig");
        }
    }
}
