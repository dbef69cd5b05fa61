using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace AutoTester3
{
    partial class FormC5_TORLALOR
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
            TreeNode treeNode1 = new TreeNode("Power test 8V");
            TreeNode treeNode2 = new TreeNode("Power test 24V");
            TreeNode treeNode3 = new TreeNode("Power test 36V");
            TreeNode treeNode4 = new TreeNode("Firmware upload ST bootloader");
            TreeNode treeNode5 = new TreeNode("Firmware upload ST test application");
            TreeNode treeNode6 = new TreeNode("Calibration battery");
            TreeNode treeNode7 = new TreeNode("Test IO");
            TreeNode treeNode8 = new TreeNode("Check PCB number");
            TreeNode treeNode9 = new TreeNode("Check FENTEVO number");
            TreeNode treeNode10 = new TreeNode("Firmware upload ST final application");
            TreeNode treeNode11 = new TreeNode("Create label");
            ResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormC5_TORLALOR));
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
            treeNode1.Name = "Node1";
            treeNode1.Text = "Power test 8V";
            treeNode2.Name = "Node1";
            treeNode2.Text = "Power test 24V";
            treeNode3.Name = "Node2";
            treeNode3.Text = "Power test 36V";
            treeNode4.Name = "Node0";
            treeNode4.Text = "Firmware upload ST bootloader";
            treeNode5.Name = "Node0";
            treeNode5.Text = "Firmware upload ST test application";
            treeNode6.Name = "Node2";
            treeNode6.Text = "Calibration battery";
            treeNode7.Name = "Node1";
            treeNode7.Text = "Test IO";
            treeNode8.Name = "Node0";
            treeNode8.Text = "Check PCB number";
            treeNode9.Name = "Node1";
            treeNode9.Text = "Check FENTEVO number";
            treeNode10.Name = "Node0";
            treeNode10.Text = "Firmware upload ST final application";
            treeNode11.Checked = true;
            treeNode11.Name = "Node2";
            treeNode11.Text = "Create label";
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
            treeNode11});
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
            // FormC5_TORLALOR
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormC5_TORLALOR";
            this.Text = "TORLALOR";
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

        private TextBox TbLog;
        private TreeView treeView1;
        private TextBox TbProtokol;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;
    }
}
