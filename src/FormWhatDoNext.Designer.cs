namespace AutoTester3
{
    partial class FormWhatDoNext
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.LbMessage = new System.Windows.Forms.Label();
            this.PbPicture = new System.Windows.Forms.PictureBox();
            this.PnButtons = new System.Windows.Forms.TableLayoutPanel();
            this.Bt1 = new System.Windows.Forms.Button();
            this.Bt2 = new System.Windows.Forms.Button();
            this.Bt3 = new System.Windows.Forms.Button();
            this.Bt4 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.PbPicture)).BeginInit();
            this.PnButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // LbMessage
            // 
            this.LbMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LbMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LbMessage.Name = "LbMessage";
            this.LbMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PbPicture
            // 
            this.PbPicture.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PbPicture.Name = "PbPicture";
            this.PbPicture.Size = new System.Drawing.Size(584, 300);
            this.PbPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.PbPicture.Visible = false;
            // 
            // PnButtons
            // 
            this.PnButtons.ColumnCount = 4;
            this.PnButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.PnButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.PnButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.PnButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.PnButtons.Controls.Add(this.Bt1, 0, 0);
            this.PnButtons.Controls.Add(this.Bt2, 1, 0);
            this.PnButtons.Controls.Add(this.Bt3, 2, 0);
            this.PnButtons.Controls.Add(this.Bt4, 3, 0);
            this.PnButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PnButtons.Name = "PnButtons";
            this.PnButtons.RowCount = 1;
            this.PnButtons.Size = new System.Drawing.Size(584, 60);
            // 
            // Bt1
            // 
            this.Bt1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Bt1.Name = "Bt1";
            this.Bt1.Tag = "1";
            this.Bt1.Click += new System.EventHandler(this.Bt_Click);
            // 
            // Bt2
            // 
            this.Bt2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Bt2.Name = "Bt2";
            this.Bt2.Tag = "2";
            this.Bt2.Click += new System.EventHandler(this.Bt_Click);
            // 
            // Bt3
            // 
            this.Bt3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Bt3.Name = "Bt3";
            this.Bt3.Tag = "3";
            this.Bt3.Click += new System.EventHandler(this.Bt_Click);
            // 
            // Bt4
            // 
            this.Bt4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Bt4.Name = "Bt4";
            this.Bt4.Tag = "4";
            this.Bt4.Click += new System.EventHandler(this.Bt_Click);
            // 
            // FormWhatDoNext
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 261);
            this.Controls.Add(this.LbMessage);
            this.Controls.Add(this.PbPicture);
            this.Controls.Add(this.PnButtons);
            this.Name = "FormWhatDoNext";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AutoTester3";
            ((System.ComponentModel.ISupportInitialize)(this.PbPicture)).EndInit();
            this.PnButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label LbMessage;
        private System.Windows.Forms.PictureBox PbPicture;
        private System.Windows.Forms.TableLayoutPanel PnButtons;
        private System.Windows.Forms.Button Bt1;
        private System.Windows.Forms.Button Bt2;
        private System.Windows.Forms.Button Bt3;
        private System.Windows.Forms.Button Bt4;
    }
}
