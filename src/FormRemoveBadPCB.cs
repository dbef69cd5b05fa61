/*
 * Asks the operator to take the failed board out of the fixture; OK closes the window. The station
 * then checks the fixture itself and may call Close() again, which does nothing.
 */
using System;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormRemoveBadPCB : Form
    {
        public FormRemoveBadPCB()
        {
            InitializeComponent();
        }

        private void BtOK_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
