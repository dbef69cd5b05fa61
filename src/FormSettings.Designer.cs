namespace AutoTester3
{
    partial class FormSettings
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
            this.LbAddress = new System.Windows.Forms.Label();
            this.NumAddress = new System.Windows.Forms.NumericUpDown();
            this.LbBaudrate = new System.Windows.Forms.Label();
            this.CbBaudrate = new System.Windows.Forms.ComboBox();
            this.BtOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.NumAddress)).BeginInit();
            this.SuspendLayout();
            // 
            // LbAddress
            // 
            this.LbAddress.Location = new System.Drawing.Point(12, 15);
            this.LbAddress.Name = "LbAddress";
            this.LbAddress.Size = new System.Drawing.Size(100, 20);
            this.LbAddress.Text = "Adresa:";
            // 
            // NumAddress
            // 
            this.NumAddress.Location = new System.Drawing.Point(120, 12);
            this.NumAddress.Maximum = new decimal(new int[] { 247, 0, 0, 0 });
            this.NumAddress.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.NumAddress.Name = "NumAddress";
            this.NumAddress.Size = new System.Drawing.Size(120, 20);
            this.NumAddress.TabIndex = 0;
            this.NumAddress.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // LbBaudrate
            // 
            this.LbBaudrate.Location = new System.Drawing.Point(12, 45);
            this.LbBaudrate.Name = "LbBaudrate";
            this.LbBaudrate.Size = new System.Drawing.Size(100, 20);
            this.LbBaudrate.Text = "Rychlost:";
            // 
            // CbBaudrate
            // 
            this.CbBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CbBaudrate.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.CbBaudrate.Location = new System.Drawing.Point(120, 42);
            this.CbBaudrate.Name = "CbBaudrate";
            this.CbBaudrate.Size = new System.Drawing.Size(120, 21);
            this.CbBaudrate.TabIndex = 1;
            // 
            // BtOK
            // 
            this.BtOK.Location = new System.Drawing.Point(120, 75);
            this.BtOK.Name = "BtOK";
            this.BtOK.Size = new System.Drawing.Size(120, 30);
            this.BtOK.TabIndex = 2;
            this.BtOK.Text = "OK";
            this.BtOK.Click += new System.EventHandler(this.BtOK_Click);
            // 
            // FormSettings
            // 
            this.AcceptButton = this.BtOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(264, 121);
            this.Controls.Add(this.LbAddress);
            this.Controls.Add(this.NumAddress);
            this.Controls.Add(this.LbBaudrate);
            this.Controls.Add(this.CbBaudrate);
            this.Controls.Add(this.BtOK);
            this.Name = "FormSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Nastavení";
            ((System.ComponentModel.ISupportInitialize)(this.NumAddress)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label LbAddress;
        private System.Windows.Forms.NumericUpDown NumAddress;
        private System.Windows.Forms.Label LbBaudrate;
        private System.Windows.Forms.ComboBox CbBaudrate;
        private System.Windows.Forms.Button BtOK;
    }
}
