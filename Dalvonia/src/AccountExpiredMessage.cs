/*
 * Builds a fixed-size dialog whose title and message come from GHelper's embedded texts; a missing
 * text shows its id instead.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dalvonia.Forms
{
    /// <summary>
    /// Tells the user the account has expired; OK closes it.
    /// </summary>
    public class AccountExpiredMessage : Form
    {
        public AccountExpiredMessage()
        {
            Text = GHelper.GetResourceString("APP_TITLE", true);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 130);
            Controls.Add(new Label { Text = GHelper.GetResourceString("ERR_ACCOUNT_EXPIRED", true), Location = new Point(20, 20), Size = new Size(320, 60) });
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(260, 90), Size = new Size(80, 28) };
            Controls.Add(btnOK);
            // Enter and Escape both press OK, so either key closes the dialog with
            // DialogResult.OK.
            AcceptButton = btnOK;
            CancelButton = btnOK;
        }
    }
}
