/*
 * The operator picks the module's address and baud rate. OK stores the address in
 * FormStart.setaddress and the baud rate as its code in FormStart.setbaudrate: 10 to 17 for
 * 1200 to 115200, the order of the list. The window opens with the previous choice.
 */
using System;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormSettings : Form
    {
        public FormSettings()
        {
            InitializeComponent();
            if (FormStart.setaddress >= 1 && FormStart.setaddress <= 247)
            {
                NumAddress.Value = FormStart.setaddress;
            }
            CbBaudrate.SelectedIndex = FormStart.setbaudrate >= 10 && FormStart.setbaudrate <= 17 ? FormStart.setbaudrate - 10 : 3;
        }

        private void BtOK_Click(object sender, EventArgs e)
        {
            FormStart.setaddress = (int)NumAddress.Value;
            FormStart.setbaudrate = 10 + CbBaudrate.SelectedIndex;
            Close();
        }
    }
}
