/*
 * The stations' question window: a message, up to four buttons and an optional picture. A click
 * writes the button's number (1-4) to FormStart.returnvalue at once and closes the window, so it
 * serves both ShowDialog and a Show whose caller polls returnvalue; creating it resets the value
 * to 0, and closing it any other way leaves 0. An empty caption hides its button; the colours
 * c1-c4 paint the buttons and c5 the message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormWhatDoNext : Form
    {
        public FormWhatDoNext(string message, string btn1, string btn2, string btn3, string btn4, Color c1, Color c2, Color c3, Color c4, Color c5, string picturePath = "")
        {
            InitializeComponent();
            FormStart.returnvalue = 0;
            LbMessage.Text = message;
            LbMessage.BackColor = c5;
            Button[] buttons = { Bt1, Bt2, Bt3, Bt4 };
            string[] captions = { btn1, btn2, btn3, btn4 };
            Color[] colors = { c1, c2, c3, c4 };
            for (int i = 0; i < 4; i++)
            {
                buttons[i].Text = captions[i];
                buttons[i].BackColor = colors[i];
                buttons[i].Visible = captions[i] != "";
            }
            if (!string.IsNullOrEmpty(picturePath))
            {
                // A path starting with a backslash lies in the product's folder.
                if (picturePath.StartsWith("\\"))
                {
                    picturePath = FindPicture.ProductFolder() + picturePath;
                }
                try
                {
                    PbPicture.Image = Image.FromFile(picturePath);
                    PbPicture.Visible = true;
                    Height += PbPicture.Height;
                }
                catch
                {
                    // A missing picture leaves only the message.
                }
            }
        }

        private void Bt_Click(object sender, EventArgs e)
        {
            FormStart.returnvalue = Convert.ToInt32(((Button)sender).Tag);
            Close();
        }
    }
}
