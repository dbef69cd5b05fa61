/*
 * Serial-number scan window: the scanner types the code, at most length characters, and presses
 * Enter, which stores it in FormStart.barcode and closes the window. Opening the window clears
 * FormStart.barcode, so closing it without a scan leaves "" (no serial). Used modally and
 * modelessly with FormClosed.
 */
using System;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormBarCode : Form
    {
        public FormBarCode(int length)
        {
            InitializeComponent();
            TbCode.MaxLength = length;
            FormStart.barcode = "";
        }

        private void BtOK_Click(object sender, EventArgs e)
        {
            FormStart.barcode = TbCode.Text;
            Close();
        }
    }
}
