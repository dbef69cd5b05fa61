/*
 * Scan window: shows the operator's prompt and takes the code a scanner types, ended by Enter.
 * FormStart.qrcodestring gets the raw text and FormStart.qrcode the board serial read from it, the
 * last run of digits (a bare serial stays as it is). Closing the window without a scan leaves both
 * as the caller set them.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormQRCode : Form
    {
        public FormQRCode(string prompt)
        {
            InitializeComponent();
            LbPrompt.Text = prompt;
        }

        private void BtOK_Click(object sender, EventArgs e)
        {
            FormStart.qrcodestring = TbCode.Text;
            MatchCollection digits = Regex.Matches(TbCode.Text, "[0-9]+");
            FormStart.qrcode = digits.Count > 0 ? digits[digits.Count - 1].Value : "";
            Close();
        }
    }
}
