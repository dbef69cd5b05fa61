namespace AutoTester3
{
    partial class FormRemoveBadPCB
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
            this.LbText = new System.Windows.Forms.Label();
            this.BtOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LbText
            // 
            this.LbText.BackColor = System.Drawing.Color.Salmon;
            this.LbText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LbText.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LbText.Name = "LbText";
            this.LbText.Text = "Vyjměte vadnou DPS z přípravku.";
            this.LbText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BtOK
            // 
            this.BtOK.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BtOK.Name = "BtOK";
            this.BtOK.Size = new System.Drawing.Size(384, 40);
            this.BtOK.Text = "OK";
            this.BtOK.Click += new System.EventHandler(this.BtOK_Click);
            // 
            // FormRemoveBadPCB
            // 
            this.AcceptButton = this.BtOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 161);
            this.Controls.Add(this.LbText);
            this.Controls.Add(this.BtOK);
            this.Name = "FormRemoveBadPCB";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Vadná DPS";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label LbText;
        private System.Windows.Forms.Button BtOK;
    }
}
