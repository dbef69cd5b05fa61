/*
 * Puts the product's pictures into a station's panel: one PictureBox per picture file of
 * <ProductFolder>\<group>\PN<moduleID>\<folder>, where group is moduleID rounded down to
 * thousands. A click on a picture goes to the station's own OpenPictures handler, found by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AutoTester3
{
    public class FindPicture
    {
        /// <summary>
        /// The product's folder, e.g. L:\WORK-Elektro\ISO\VYROBKY\8000\PN8249.
        /// </summary>
        internal static string ProductFolder()
        {
            return new FindSettings().FindValueOf("ProductFolder") + "\\" + (Convert.ToInt32(FormStart.moduleID) / 1000 * 1000) + "\\PN" + FormStart.moduleID;
        }

        public void FIND(string folder, Control panel, string formName)
        {
            string dir = ProductFolder() + "\\" + folder;
            if (!Directory.Exists(dir))
            {
                return;
            }
            // A station that starts again gets its pictures once.
            panel.Controls.RemoveByKey("pictures");
            FlowLayoutPanel pictures = new FlowLayoutPanel { Name = "pictures", Dock = DockStyle.Fill, AutoScroll = true };
            Form form = Application.OpenForms[formName] ?? panel.FindForm();
            MethodInfo open = form?.GetType().GetMethod("OpenPictures", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            string[] types = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
            foreach (string file in Directory.GetFiles(dir).Where(f => types.Contains(Path.GetExtension(f).ToLower())).OrderBy(f => f))
            {
                PictureBox box = new PictureBox { Width = 160, Height = 120, SizeMode = PictureBoxSizeMode.Zoom, WaitOnLoad = true, ImageLocation = file };
                if (open != null)
                {
                    box.Click += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, open);
                }
                pictures.Controls.Add(box);
            }
            panel.Controls.Add(pictures);
        }
    }
}
