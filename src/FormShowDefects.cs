/*
 * Shows the defects list, the text file named by the DefectsFile setting, read-only, so the
 * operator can look up the defect of a failed board.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AutoTester3;

namespace AT
{
    public partial class FormShowDefects : Form
    {
        public FormShowDefects()
        {
            InitializeComponent();
            string file = new FindSettings().FindValueOf("DefectsFile");
            try
            {
                TbDefects.Text = File.ReadAllText(file);
            }
            catch (Exception ex)
            {
                TbDefects.Text = "Soubor závad nelze otevřít: " + file + "\r\n" + ex.Message;
            }
        }
    }
}
