namespace AutoTester3
{
    partial class FormQRCode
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
            this.LbPrompt = new System.Windows.Forms.Label();
            this.TbCode = new System.Windows.Forms.TextBox();
            this.BtOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LbPrompt
            // 
            this.LbPrompt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LbPrompt.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LbPrompt.Name = "LbPrompt";
            this.LbPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TbCode
            // 
            this.TbCode.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.TbCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbCode.Name = "TbCode";
            this.TbCode.TabIndex = 0;
            // 
            // BtOK
            // 
            this.BtOK.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BtOK.Name = "BtOK";
            this.BtOK.Size = new System.Drawing.Size(384, 40);
            this.BtOK.TabIndex = 1;
            this.BtOK.Text = "OK";
            this.BtOK.Click += new System.EventHandler(this.BtOK_Click);
            // 
            // FormQRCode
            // 
            this.AcceptButton = this.BtOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 161);
            this.Controls.Add(this.LbPrompt);
            this.Controls.Add(this.TbCode);
            this.Controls.Add(this.BtOK);
            this.Name = "FormQRCode";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QR kód";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label LbPrompt;
        private System.Windows.Forms.TextBox TbCode;
        private System.Windows.Forms.Button BtOK;
    }
}
