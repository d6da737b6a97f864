using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Dalvonia.Helpers;

namespace Dalvonia
{
    /// <summary>
    /// The program's message box, texts, images and sizes. Texts and images are embedded in the
    /// program: "Strings.txt" (ID=text lines) and "Images.&lt;ID&gt;.png".
    /// </summary>
    public static class GHelper
    {
        private static Dictionary<string, string> s_dicStrings;

        public static DialogResult GMessageBox(string sText, string sCaption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            using (GMessageBoxForm oBox = new GMessageBoxForm(sText, sCaption, buttons, icon, defaultButton))
            {
                return oBox.ShowDialog();
            }
        }

        /// <summary>
        /// The text of sId. A missing id gives the id itself when bIdIfMissing is set, else "".
        /// </summary>
        public static string GetResourceString(string sId, bool bIdIfMissing)
        {
            if (s_dicStrings == null)
                s_dicStrings = ReadResourceValues("Strings.txt");
            string sText;
            if (s_dicStrings.TryGetValue(sId, out sText))
                return sText;
            return bIdIfMissing ? sId : "";
        }

        /// <summary>
        /// A new copy of the image sId, scaled from 96 dpi to the dpi of oControl's screen.
        /// </summary>
        public static Image GetResourceImage(string sId, Control oControl)
        {
            using (Stream oStream = typeof(GHelper).Assembly.GetManifestResourceStream("Images." + sId + ".png"))
            {
                if (oStream == null)
                    return null;
                using (Image oImage = Image.FromStream(oStream))
                {
                    int nDpi = DpiChecker.Instance(oControl).dpiHorizontalResolution;
                    return new Bitmap(oImage, oImage.Width * nDpi / 96, oImage.Height * nDpi / 96);
                }
            }
        }

        // the ID=value lines of an embedded text file; ';' starts a comment line
        internal static Dictionary<string, string> ReadResourceValues(string sResource)
        {
            Dictionary<string, string> dicValues = new Dictionary<string, string>();
            using (StreamReader oReader = new StreamReader(typeof(GHelper).Assembly.GetManifestResourceStream(sResource)))
            {
                string sLine;
                while ((sLine = oReader.ReadLine()) != null)
                {
                    int nEq = sLine.IndexOf('=');
                    if (nEq > 0 && !sLine.StartsWith(";"))
                        dicValues[sLine.Substring(0, nEq).Trim()] = sLine.Substring(nEq + 1).Trim().Replace("\\n", "\n");
                }
            }
            return dicValues;
        }

        // 512 -> "512 bytes", 1536 -> "1.5 KB", 2097152 -> "2.0 MB"
        public static string SizeFormat(long llSize)
        {
            if (llSize < 1024)
                return llSize + " bytes";
            string[] arrUnits = { "KB", "MB", "GB", "TB" };
            double dSize = llSize / 1024.0;
            int nUnit = 0;
            while (dSize >= 1024 && nUnit < arrUnits.Length - 1)
            {
                dSize /= 1024;
                nUnit++;
            }
            return dSize.ToString("0.0", CultureInfo.InvariantCulture) + " " + arrUnits[nUnit];
        }
    }

    /// <summary>
    /// The dialog behind GHelper.GMessageBox: the text, and one button per choice that closes it
    /// with that choice.
    /// </summary>
    public class GMessageBoxForm : Form
    {
        public Label lblMessage;

        public GMessageBoxForm(string sText, string sCaption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Text = sCaption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // like a Yes/No message box, that one can only be answered by its buttons
            ControlBox = buttons != MessageBoxButtons.YesNo;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 150);

            int nLeft = 20;
            Icon oIcon = icon == MessageBoxIcon.Error ? SystemIcons.Error : icon == MessageBoxIcon.Warning ? SystemIcons.Warning
                : icon == MessageBoxIcon.Asterisk ? SystemIcons.Information : icon == MessageBoxIcon.Question ? SystemIcons.Question : null;
            if (oIcon != null)
            {
                Controls.Add(new PictureBox { Image = oIcon.ToBitmap(), Location = new Point(20, 20), Size = new Size(32, 32) });
                nLeft = 64;
            }
            lblMessage = new Label { Text = sText, Location = new Point(nLeft, 20), Size = new Size(360 - nLeft, 80) };
            Controls.Add(lblMessage);

            DialogResult[] arrChoices = buttons == MessageBoxButtons.RetryCancel ? new[] { DialogResult.Retry, DialogResult.Cancel }
                : buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No } : new[] { DialogResult.OK };
            for (int i = 0; i < arrChoices.Length; i++)
            {
                Button btnChoice = new Button { Text = arrChoices[i].ToString(), DialogResult = arrChoices[i], Size = new Size(80, 28) };
                btnChoice.Location = new Point(ClientSize.Width - 20 - (arrChoices.Length - i) * 90 + 10, 108);
                Controls.Add(btnChoice);
                if (i == (int)defaultButton / 256)
                    AcceptButton = btnChoice;
                CancelButton = btnChoice;
            }
        }
    }
}
