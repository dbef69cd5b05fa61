namespace AutoTester3
{
    partial class FormW12_UI31x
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
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Test Min power");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Upload Test FW");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload AI FW");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Test DI1");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Test DO1");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Calibration Pt1000");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Test temperature");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test humidity");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Test CO2");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Test LCD");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Test backlight");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Test knob");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Test PIR");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("Upload Final FW");
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Set register list");
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("Set address");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormW12_UI31x));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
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
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(366, 213);
            this.TbLog.TabIndex = 3;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Name = "Node1";
            treeNode1.Text = "Test Min power";
            treeNode2.Checked = true;
            treeNode2.Name = "Node1";
            treeNode2.Text = "Upload Test FW";
            treeNode3.Name = "Node1";
            treeNode3.Text = "Upload AI FW";
            treeNode4.Name = "Node0";
            treeNode4.Text = "Test DI1";
            treeNode5.Name = "Node2";
            treeNode5.Text = "Test DO1";
            treeNode6.Name = "Node0";
            treeNode6.Text = "Calibration Pt1000";
            treeNode7.Checked = true;
            treeNode7.Name = "Node2";
            treeNode7.Text = "Test temperature";
            treeNode8.Checked = true;
            treeNode8.Name = "Node3";
            treeNode8.Text = "Test humidity";
            treeNode9.Name = "Node2";
            treeNode9.Text = "Test CO2";
            treeNode10.Checked = true;
            treeNode10.Name = "Node1";
            treeNode10.Text = "Test LCD";
            treeNode11.Checked = true;
            treeNode11.Name = "Node1";
            treeNode11.Text = "Test backlight";
            treeNode12.Checked = true;
            treeNode12.Name = "Node0";
            treeNode12.Text = "Test knob";
            treeNode13.Name = "Node2";
            treeNode13.Text = "Test PIR";
            treeNode14.Checked = true;
            treeNode14.Name = "Node0";
            treeNode14.Text = "Upload Final FW";
            treeNode15.Checked = true;
            treeNode15.Name = "Node0";
            treeNode15.Text = "Set register list";
            treeNode16.Checked = true;
            treeNode16.Name = "Node0";
            treeNode16.Text = "Set address";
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
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new System.Drawing.Size(367, 287);
            this.treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            this.TbProtokol.AcceptsTab = true;
            this.TbProtokol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbProtokol.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbProtokol.Location = new System.Drawing.Point(0, 0);
            this.TbProtokol.Multiline = true;
            this.TbProtokol.Name = "TbProtokol";
            this.TbProtokol.Size = new System.Drawing.Size(414, 213);
            this.TbProtokol.TabIndex = 0;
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
            this.splitContainer5.Size = new System.Drawing.Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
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
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormW12_UI31x
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormW12_UI31x";
            this.Text = "FormUI31x";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormA5_UI_RL78_FormClosing);
            this.Load += new System.EventHandler(this.FormA5_UI_RL78_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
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
    }
}
