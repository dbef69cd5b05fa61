namespace AutoTester3
{
    partial class FormMXPLC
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Min power test");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Firmware upload SILAB 1");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Firmware upload SILAB 2");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Firmware upload NEC");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Calibration AI1 1600 Ohm");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Calibration AI1 5000 Ohm");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Calibration AI9 1600 Ohm");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Calibration AI9 5000 Ohm");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Calibration AI9 10V");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Calibration AI9 20mA");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("AI test");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("DI test");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("DO test");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("AO test");
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Max power test");
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMXPLC));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.BIGINFO = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.BtUploadDriver = new System.Windows.Forms.Button();
            this.BtStart = new System.Windows.Forms.Button();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.TbProtocol = new System.Windows.Forms.TextBox();
            this.ReadStart = new System.Windows.Forms.Timer(this.components);
            this.ReadEnd = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(333, 222);
            this.TbLog.TabIndex = 3;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer3);
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(673, 426);
            this.splitContainer1.SplitterDistance = 200;
            this.splitContainer1.TabIndex = 5;
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Panel1.Controls.Add(this.treeView1);
            this.splitContainer3.Panel2.Controls.Add(this.BIGINFO);
            this.splitContainer3.Panel2.Controls.Add(this.pictureBox1);
            this.splitContainer3.Panel2.Controls.Add(this.BtUploadDriver);
            this.splitContainer3.Panel2.Controls.Add(this.BtStart);
            this.splitContainer3.Size = new System.Drawing.Size(673, 200);
            this.splitContainer3.SplitterDistance = 333;
            this.splitContainer3.TabIndex = 0;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Checked = true;
            treeNode1.Name = "Node1";
            treeNode1.Text = "Min power test";
            treeNode2.Checked = true;
            treeNode2.Name = "Node1";
            treeNode2.Text = "Firmware upload SILAB 1";
            treeNode3.Checked = true;
            treeNode3.Name = "Node2";
            treeNode3.Text = "Firmware upload SILAB 2";
            treeNode4.Checked = true;
            treeNode4.Name = "Node0";
            treeNode4.Text = "Firmware upload NEC";
            treeNode5.Checked = true;
            treeNode5.Name = "Node0";
            treeNode5.Text = "Calibration AI1 1600 Ohm";
            treeNode6.Checked = true;
            treeNode6.Name = "Node1";
            treeNode6.Text = "Calibration AI1 5000 Ohm";
            treeNode7.Checked = true;
            treeNode7.Name = "Node2";
            treeNode7.Text = "Calibration AI9 1600 Ohm";
            treeNode8.Checked = true;
            treeNode8.Name = "Node3";
            treeNode8.Text = "Calibration AI9 5000 Ohm";
            treeNode9.Checked = true;
            treeNode9.Name = "Node4";
            treeNode9.Text = "Calibration AI9 10V";
            treeNode10.Checked = true;
            treeNode10.Name = "Node5";
            treeNode10.Text = "Calibration AI9 20mA";
            treeNode11.Checked = true;
            treeNode11.Name = "Node0";
            treeNode11.Text = "AI test";
            treeNode12.Checked = true;
            treeNode12.Name = "Node2";
            treeNode12.Text = "DI test";
            treeNode13.Checked = true;
            treeNode13.Name = "Node1";
            treeNode13.Text = "DO test";
            treeNode14.Checked = true;
            treeNode14.Name = "Node0";
            treeNode14.Text = "AO test";
            treeNode15.Checked = true;
            treeNode15.Name = "Node0";
            treeNode15.Text = "Max power test";
            treeNode16.Checked = true;
            treeNode16.Name = "Node2";
            treeNode16.Text = "Save protocol";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11,
            treeNode12,
            treeNode13,
            treeNode14,
            treeNode15,
            treeNode16});
            this.treeView1.Size = new System.Drawing.Size(333, 200);
            this.treeView1.TabIndex = 0;
            // 
            // BIGINFO
            // 
            this.BIGINFO.AutoSize = true;
            this.BIGINFO.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BIGINFO.Font = new System.Drawing.Font("Microsoft Sans Serif", 72F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.BIGINFO.Location = new System.Drawing.Point(0, 92);
            this.BIGINFO.Name = "BIGINFO";
            this.BIGINFO.Size = new System.Drawing.Size(0, 108);
            this.BIGINFO.TabIndex = 3;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 46);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(336, 154);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // BtUploadDriver
            // 
            this.BtUploadDriver.Dock = System.Windows.Forms.DockStyle.Top;
            this.BtUploadDriver.Location = new System.Drawing.Point(0, 23);
            this.BtUploadDriver.Name = "BtUploadDriver";
            this.BtUploadDriver.Size = new System.Drawing.Size(336, 23);
            this.BtUploadDriver.TabIndex = 1;
            this.BtUploadDriver.Text = "Upload programmer driver";
            this.BtUploadDriver.UseVisualStyleBackColor = true;
            this.BtUploadDriver.Visible = false;
            this.BtUploadDriver.Click += new System.EventHandler(this.BtUploadDriver_Click);
            // 
            // BtStart
            // 
            this.BtStart.Dock = System.Windows.Forms.DockStyle.Top;
            this.BtStart.Location = new System.Drawing.Point(0, 0);
            this.BtStart.Name = "BtStart";
            this.BtStart.Size = new System.Drawing.Size(336, 23);
            this.BtStart.TabIndex = 0;
            this.BtStart.Text = "Start";
            this.BtStart.UseVisualStyleBackColor = true;
            this.BtStart.Click += new System.EventHandler(this.BtStart_Click);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.TbLog);
            this.splitContainer2.Panel2.Controls.Add(this.TbProtocol);
            this.splitContainer2.Size = new System.Drawing.Size(673, 222);
            this.splitContainer2.SplitterDistance = 333;
            this.splitContainer2.TabIndex = 4;
            // 
            // TbProtocol
            // 
            this.TbProtocol.AcceptsTab = true;
            this.TbProtocol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbProtocol.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbProtocol.Location = new System.Drawing.Point(0, 0);
            this.TbProtocol.Multiline = true;
            this.TbProtocol.Name = "TbProtocol";
            this.TbProtocol.Size = new System.Drawing.Size(336, 222);
            this.TbProtocol.TabIndex = 0;
            // 
            // ReadStart
            // 
            this.ReadStart.Interval = 500;
            this.ReadStart.Tick += new System.EventHandler(this.ReadStart_Tick);
            // 
            // ReadEnd
            // 
            this.ReadEnd.Interval = 500;
            this.ReadEnd.Tick += new System.EventHandler(this.ReadEnd_Tick);
            // 
            // FormMXPLC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(673, 426);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMXPLC";
            this.Text = "MXPLC";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMCIOII_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox TbLog;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TextBox TbProtocol;
        private System.Windows.Forms.Timer ReadStart;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Button BtStart;
        private System.Windows.Forms.Timer ReadEnd;
        private System.Windows.Forms.Button BtUploadDriver;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label BIGINFO;
    }
}
