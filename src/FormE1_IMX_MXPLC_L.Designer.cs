namespace AutoTester3
{
    partial class FormE1_IMX_MXPLC_L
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
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Min power test");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Erase flash");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Boot from server");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Clean ARP table");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Upload Project");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Start and config project");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Test RS232 COM1");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test RS232 COM2");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Test RS485 COM3");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Test RS485 COM4");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Test LED");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Configure RT");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Test RTC");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("Set MAC");
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Save protocol");
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("Stick label");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormE1_IMX_MXPLC_L));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tBkonzole = new System.Windows.Forms.TextBox();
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
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(366, 115);
            this.TbLog.TabIndex = 3;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Checked = true;
            treeNode1.Name = "Node0";
            treeNode1.Text = "Min power test";
            treeNode2.Checked = true;
            treeNode2.Name = "Node2";
            treeNode2.Text = "Erase flash";
            treeNode3.Checked = true;
            treeNode3.Name = "Node2";
            treeNode3.Text = "Boot from server";
            treeNode4.Checked = true;
            treeNode4.Name = "Node0";
            treeNode4.Text = "Clean ARP table";
            treeNode5.Checked = true;
            treeNode5.Name = "Node2";
            treeNode5.Text = "Upload Project";
            treeNode6.Checked = true;
            treeNode6.Name = "Node2";
            treeNode6.Text = "Start and config project";
            treeNode7.Checked = true;
            treeNode7.Name = "Node1";
            treeNode7.Text = "Test RS232 COM1";
            treeNode8.Checked = true;
            treeNode8.Name = "Node2";
            treeNode8.Text = "Test RS232 COM2";
            treeNode9.Checked = true;
            treeNode9.Name = "Node1";
            treeNode9.Text = "Test RS485 COM3";
            treeNode10.Checked = true;
            treeNode10.Name = "Node0";
            treeNode10.Text = "Test RS485 COM4";
            treeNode11.Checked = true;
            treeNode11.Name = "Node1";
            treeNode11.Text = "Test LED";
            treeNode12.Checked = true;
            treeNode12.Name = "Node3";
            treeNode12.Text = "Configure RT";
            treeNode13.Checked = true;
            treeNode13.Name = "Node0";
            treeNode13.Text = "Test RTC";
            treeNode14.Checked = true;
            treeNode14.Name = "Node2";
            treeNode14.Text = "Set MAC";
            treeNode15.Checked = true;
            treeNode15.Name = "Node3";
            treeNode15.Text = "Save protocol";
            treeNode16.Checked = true;
            treeNode16.Name = "Node0";
            treeNode16.Text = "Stick label";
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
            this.treeView1.Size = new System.Drawing.Size(367, 265);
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
            this.TbProtokol.Size = new System.Drawing.Size(414, 235);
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
            this.splitContainer4.SplitterDistance = 265;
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
            this.splitContainer5.Size = new System.Drawing.Size(784, 265);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new System.Drawing.Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new System.Drawing.Size(413, 265);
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
            this.splitContainer6.Panel1.Controls.Add(this.splitContainer1);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 235);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tBkonzole);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.TbLog);
            this.splitContainer1.Size = new System.Drawing.Size(366, 235);
            this.splitContainer1.SplitterDistance = 116;
            this.splitContainer1.TabIndex = 4;
            // 
            // tBkonzole
            // 
            this.tBkonzole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tBkonzole.Location = new System.Drawing.Point(0, 0);
            this.tBkonzole.Multiline = true;
            this.tBkonzole.Name = "tBkonzole";
            this.tBkonzole.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.tBkonzole.Size = new System.Drawing.Size(366, 116);
            this.tBkonzole.TabIndex = 4;
            // 
            // FormE1_IMX_MXPLC_L
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormE1_IMX_MXPLC_L";
            this.Text = "IMX";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TextBox TbLog;
        private System.Windows.Forms.TextBox TbProtokol;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        private System.Windows.Forms.Button BtInfo;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TextBox tBkonzole;
    }
}
