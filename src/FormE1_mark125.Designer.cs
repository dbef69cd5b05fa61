namespace AutoTester3 {
    using System;
    using Microsoft.Win32;
    using System.Drawing;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO.Ports;
    using ESG.Drivers.SscpClient;
    using ESG.Drivers.SscpParser;

    partial class FormE1_mark125 {
        /// Required designer variable.
        private System.ComponentModel.IContainer components = null;

        /// Clean up any resources being used.
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        private void InitializeComponent() {
            this.treeView1 = new System.Windows.Forms.TreeView();
            TbProtokol = new System.Windows.Forms.TextBox();
            TbLog = new System.Windows.Forms.TextBox();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Min power test");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Check MAC address");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload RT");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Upload Project");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Upload WEB");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("RTC set");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Test RS232");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test RS485");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Test LCD BUTTONS");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Test LED");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Test RTC");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Check WEB");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Reset To Factory");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormE1_mark125));
            splitContainer4 = new System.Windows.Forms.SplitContainer();
            splitContainer5 = new System.Windows.Forms.SplitContainer();
            BtInfo = new System.Windows.Forms.Button();
            splitContainer6 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(splitContainer4)).BeginInit();
            splitContainer4.Panel1.SuspendLayout();
            splitContainer4.Panel2.SuspendLayout();
            splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(splitContainer5)).BeginInit();
            splitContainer5.Panel1.SuspendLayout();
            splitContainer5.Panel2.SuspendLayout();
            splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(splitContainer6)).BeginInit();
            splitContainer6.Panel1.SuspendLayout();
            splitContainer6.Panel2.SuspendLayout();
            splitContainer6.SuspendLayout();
            SuspendLayout();
            // 
            // treeView1
            // 
            treeView1.CheckBoxes = true;
            treeView1.Dock = DockStyle.Fill;
            treeView1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            treeView1.Location = new Point(0, 0);
            treeView1.Name = "treeView1";
            treeNode1.Checked = true;
            treeNode1.Name = "Node1";
            treeNode1.Text = "Min power test";
            treeNode2.Checked = true;
            treeNode2.Name = "Node1";
            treeNode2.Text = "Check MAC address";
            treeNode3.Name = "Node2";
            treeNode3.Text = "Upload RT";
            treeNode4.Checked = true;
            treeNode4.Name = "Node0";
            treeNode4.Text = "Upload Project";
            treeNode5.Checked = true;
            treeNode5.Name = "Node0";
            treeNode5.Text = "Upload WEB";
            treeNode6.Name = "Node2";
            treeNode6.Text = "RTC set";
            treeNode7.Checked = true;
            treeNode7.Name = "Node0";
            treeNode7.Text = "Test RS232";
            treeNode8.Checked = true;
            treeNode8.Name = "Node0";
            treeNode8.Text = "Test RS485";
            treeNode9.Checked = true;
            treeNode9.Name = "Node1";
            treeNode9.Text = "Test LCD BUTTONS";
            treeNode10.Name = "Node2";
            treeNode10.Text = "Test LED";
            treeNode11.Name = "Node1";
            treeNode11.Text = "Test RTC";
            treeNode12.Checked = true;
            treeNode12.Name = "Node1";
            treeNode12.Text = "Check WEB";
            treeNode13.Checked = true;
            treeNode13.Name = "Node2";
            treeNode13.Text = "Reset To Factory";
            treeNode14.Checked = true;
            treeNode14.Name = "Node3";
            treeNode14.Text = "Save protocol";
            treeView1.Nodes.AddRange(new TreeNode[] { treeNode1, treeNode2, treeNode3, treeNode4, treeNode5, treeNode6, treeNode7, treeNode8, treeNode9, treeNode10, treeNode11, treeNode12, treeNode13, treeNode14 });
            treeView1.Scrollable = false;
            treeView1.Size = new Size(367, 287);
            treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            TbProtokol.AcceptsTab = true;
            TbProtokol.Dock = DockStyle.Fill;
            TbProtokol.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            TbProtokol.Location = new Point(0, 0);
            TbProtokol.Multiline = true;
            TbProtokol.Name = "TbProtokol";
            TbProtokol.Size = new Size(414, 213);
            TbProtokol.TabIndex = 0;
            // 
            // TbLog
            // 
            TbLog.Dock = DockStyle.Fill;
            TbLog.Location = new Point(0, 0);
            TbLog.Multiline = true;
            TbLog.Name = "TbLog";
            TbLog.Size = new Size(366, 213);
            TbLog.TabIndex = 3;
            // 
            // splitContainer4
            // 
            splitContainer4.Dock = DockStyle.Fill;
            splitContainer4.Location = new Point(0, 0);
            splitContainer4.Name = "splitContainer4";
            splitContainer4.Orientation = Orientation.Horizontal;
            // 
            // splitContainer4.Panel1
            // 
            splitContainer4.Panel1.Controls.Add(splitContainer5);
            // 
            // splitContainer4.Panel2
            // 
            splitContainer4.Panel2.Controls.Add(splitContainer6);
            splitContainer4.Size = new Size(784, 504);
            splitContainer4.SplitterDistance = 287;
            splitContainer4.TabIndex = 6;
            // 
            // splitContainer5
            // 
            splitContainer5.Dock = DockStyle.Fill;
            splitContainer5.Location = new Point(0, 0);
            splitContainer5.Name = "splitContainer5";
            // 
            // splitContainer5.Panel1
            // 
            splitContainer5.Panel1.Controls.Add(treeView1);
            // 
            // splitContainer5.Panel2
            // 
            splitContainer5.Panel2.Controls.Add(BtInfo);
            splitContainer5.Size = new Size(784, 287);
            splitContainer5.SplitterDistance = 367;
            splitContainer5.TabIndex = 0;
            // 
            // BtInfo
            // 
            BtInfo.Dock = DockStyle.Fill;
            BtInfo.Font = new Font("Microsoft Sans Serif", 48F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            BtInfo.Location = new Point(0, 0);
            BtInfo.Name = "BtInfo";
            BtInfo.Size = new Size(413, 287);
            BtInfo.TabIndex = 4;
            BtInfo.Text = "...";
            BtInfo.UseVisualStyleBackColor = true;
            BtInfo.Visible = false;
            // 
            // splitContainer6
            // 
            splitContainer6.Dock = DockStyle.Fill;
            splitContainer6.Location = new Point(0, 0);
            splitContainer6.Name = "splitContainer6";
            // 
            // splitContainer6.Panel1
            // 
            splitContainer6.Panel1.Controls.Add(TbLog);
            // 
            // splitContainer6.Panel2
            // 
            splitContainer6.Panel2.Controls.Add(TbProtokol);
            splitContainer6.Size = new Size(784, 213);
            splitContainer6.SplitterDistance = 366;
            splitContainer6.TabIndex = 0;
            // 
            // AT
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 504);
            Controls.Add(splitContainer4);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            Name = "FormE1_mark125";
            Text = "Mark125";
            WindowState = FormWindowState.Maximized;
            FormClosed += new FormClosedEventHandler(this.Form_FormClosed);
            Load += new EventHandler(this.FormMain_Load);
            splitContainer4.Panel1.ResumeLayout(false);
            splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitContainer4)).EndInit();
            splitContainer4.ResumeLayout(false);
            splitContainer5.Panel1.ResumeLayout(false);
            splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitContainer5)).EndInit();
            splitContainer5.ResumeLayout(false);
            splitContainer6.Panel1.ResumeLayout(false);
            splitContainer6.Panel1.PerformLayout();
            splitContainer6.Panel2.ResumeLayout(false);
            splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(splitContainer6)).EndInit();
            splitContainer6.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.TextBox TbLog;
        private System.Windows.Forms.TextBox TbProtokol;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        private System.Windows.Forms.Button BtInfo;
    }
}
