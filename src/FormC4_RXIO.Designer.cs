namespace AutoTester3
{
    partial class FormC4_RXIO
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode35 = new System.Windows.Forms.TreeNode("Min power test");
            System.Windows.Forms.TreeNode treeNode36 = new System.Windows.Forms.TreeNode("Firmware upload SILAB 1");
            System.Windows.Forms.TreeNode treeNode37 = new System.Windows.Forms.TreeNode("Firmware upload SILAB 2");
            System.Windows.Forms.TreeNode treeNode38 = new System.Windows.Forms.TreeNode("Firmware upload ST 1");
            System.Windows.Forms.TreeNode treeNode39 = new System.Windows.Forms.TreeNode("Firmware upload ST 2");
            System.Windows.Forms.TreeNode treeNode40 = new System.Windows.Forms.TreeNode("Calibration AI1 1600 Ohm");
            System.Windows.Forms.TreeNode treeNode41 = new System.Windows.Forms.TreeNode("Calibration AI1 5000 Ohm");
            System.Windows.Forms.TreeNode treeNode42 = new System.Windows.Forms.TreeNode("Calibration AI9 1600 Ohm");
            System.Windows.Forms.TreeNode treeNode43 = new System.Windows.Forms.TreeNode("Calibration AI9 5000 Ohm");
            System.Windows.Forms.TreeNode treeNode44 = new System.Windows.Forms.TreeNode("Calibration AI9 10V");
            System.Windows.Forms.TreeNode treeNode45 = new System.Windows.Forms.TreeNode("Calibration AI9 20mA");
            System.Windows.Forms.TreeNode treeNode46 = new System.Windows.Forms.TreeNode("AI test");
            System.Windows.Forms.TreeNode treeNode47 = new System.Windows.Forms.TreeNode("DO- DI test");
            System.Windows.Forms.TreeNode treeNode48 = new System.Windows.Forms.TreeNode("AO test");
            System.Windows.Forms.TreeNode treeNode49 = new System.Windows.Forms.TreeNode("Max power test");
            System.Windows.Forms.TreeNode treeNode50 = new System.Windows.Forms.TreeNode("Set address");
            System.Windows.Forms.TreeNode treeNode51 = new System.Windows.Forms.TreeNode("Set register list");
            System.Windows.Forms.TreeNode treeNode52 = new System.Windows.Forms.TreeNode("Create label");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormC4_RXIO));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(367, 213);
            this.TbLog.TabIndex = 3;
            this.TbLog.Click += new System.EventHandler(this.TbLog_Click);
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode35.Checked = true;
            treeNode35.Name = "Node1";
            treeNode35.Text = "Min power test";
            treeNode36.Checked = true;
            treeNode36.Name = "Node1";
            treeNode36.Text = "Firmware upload SILAB 1";
            treeNode37.Checked = true;
            treeNode37.Name = "Node2";
            treeNode37.Text = "Firmware upload SILAB 2";
            treeNode38.Name = "Node0";
            treeNode38.Text = "Firmware upload ST 1";
            treeNode39.Name = "Node0";
            treeNode39.Text = "Firmware upload ST 2";
            treeNode40.Checked = true;
            treeNode40.Name = "Node0";
            treeNode40.Text = "Calibration AI1 1600 Ohm";
            treeNode41.Checked = true;
            treeNode41.Name = "Node1";
            treeNode41.Text = "Calibration AI1 5000 Ohm";
            treeNode42.Checked = true;
            treeNode42.Name = "Node2";
            treeNode42.Text = "Calibration AI9 1600 Ohm";
            treeNode43.Checked = true;
            treeNode43.Name = "Node3";
            treeNode43.Text = "Calibration AI9 5000 Ohm";
            treeNode44.Checked = true;
            treeNode44.Name = "Node4";
            treeNode44.Text = "Calibration AI9 10V";
            treeNode45.Checked = true;
            treeNode45.Name = "Node5";
            treeNode45.Text = "Calibration AI9 20mA";
            treeNode46.Checked = true;
            treeNode46.Name = "Node0";
            treeNode46.Text = "AI test";
            treeNode47.Checked = true;
            treeNode47.Name = "Node1";
            treeNode47.Text = "DO- DI test";
            treeNode48.Checked = true;
            treeNode48.Name = "Node0";
            treeNode48.Text = "AO test";
            treeNode49.Checked = true;
            treeNode49.Name = "Node0";
            treeNode49.Text = "Max power test";
            treeNode50.Checked = true;
            treeNode50.Name = "Node0";
            treeNode50.Text = "Set address";
            treeNode51.Checked = true;
            treeNode51.Name = "Node1";
            treeNode51.Text = "Set register list";
            treeNode52.Checked = true;
            treeNode52.Name = "Node2";
            treeNode52.Text = "Create label";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode35,
            treeNode36,
            treeNode37,
            treeNode38,
            treeNode39,
            treeNode40,
            treeNode41,
            treeNode42,
            treeNode43,
            treeNode44,
            treeNode45,
            treeNode46,
            treeNode47,
            treeNode48,
            treeNode49,
            treeNode50,
            treeNode51,
            treeNode52});
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new System.Drawing.Size(367, 287);
            this.treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            this.TbProtokol.AcceptsTab = true;
            this.TbProtokol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbProtokol.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbProtokol.Location = new System.Drawing.Point(0, 0);
            this.TbProtokol.Multiline = true;
            this.TbProtokol.Name = "TbProtokol";
            this.TbProtokol.Size = new System.Drawing.Size(413, 213);
            this.TbProtokol.TabIndex = 0;
            this.TbProtokol.Click += new System.EventHandler(this.TbProtokol_Click);
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.Location = new System.Drawing.Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer4.Panel1
            // 
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            // 
            // splitContainer4.Panel2
            // 
            this.splitContainer4.Panel2.Controls.Add(this.splitContainer6);
            this.splitContainer4.Size = new System.Drawing.Size(784, 504);
            this.splitContainer4.SplitterDistance = 287;
            this.splitContainer4.TabIndex = 6;
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer5.Location = new System.Drawing.Point(0, 0);
            this.splitContainer5.Name = "splitContainer5";
            // 
            // splitContainer5.Panel1
            // 
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer5.Panel2
            // 
            this.splitContainer5.Panel2.Controls.Add(this.BtInfo);
            this.splitContainer5.Size = new System.Drawing.Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new System.Drawing.Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new System.Drawing.Size(413, 287);
            this.BtInfo.TabIndex = 4;
            this.BtInfo.Text = "...";
            this.BtInfo.UseVisualStyleBackColor = true;
            this.BtInfo.Visible = false;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer6.Location = new System.Drawing.Point(0, 0);
            this.splitContainer6.Name = "splitContainer6";
            // 
            // splitContainer6.Panel1
            // 
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 367;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormC4_RXIO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormC4_RXIO";
            this.Text = "RXIO";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Closed);
            this.Load += new System.EventHandler(this.Form_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.TextBox TbLog;
        private System.Windows.Forms.TextBox TbProtokol;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        private System.Windows.Forms.Button BtInfo;


        #endregion
    }
}
