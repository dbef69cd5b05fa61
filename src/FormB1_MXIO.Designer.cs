using System;

namespace AutoTester3
{
    partial class FormB1_MXIO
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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode71 = new System.Windows.Forms.TreeNode("Min power test");
            System.Windows.Forms.TreeNode treeNode72 = new System.Windows.Forms.TreeNode("Firmware upload SILAB 1");
            System.Windows.Forms.TreeNode treeNode73 = new System.Windows.Forms.TreeNode("Firmware upload SILAB 2");
            System.Windows.Forms.TreeNode treeNode74 = new System.Windows.Forms.TreeNode("Firmware upload NEC");
            System.Windows.Forms.TreeNode treeNode75 = new System.Windows.Forms.TreeNode("Calibration AI1 1600 Ohm");
            System.Windows.Forms.TreeNode treeNode76 = new System.Windows.Forms.TreeNode("Calibration AI1 5000 Ohm");
            System.Windows.Forms.TreeNode treeNode77 = new System.Windows.Forms.TreeNode("Calibration AI9 1600 Ohm");
            System.Windows.Forms.TreeNode treeNode78 = new System.Windows.Forms.TreeNode("Calibration AI9 5000 Ohm");
            System.Windows.Forms.TreeNode treeNode79 = new System.Windows.Forms.TreeNode("Calibration AI9 10V");
            System.Windows.Forms.TreeNode treeNode80 = new System.Windows.Forms.TreeNode("Calibration AI9 20mA");
            System.Windows.Forms.TreeNode treeNode81 = new System.Windows.Forms.TreeNode("AI test");
            System.Windows.Forms.TreeNode treeNode82 = new System.Windows.Forms.TreeNode("DI test");
            System.Windows.Forms.TreeNode treeNode83 = new System.Windows.Forms.TreeNode("DO test");
            System.Windows.Forms.TreeNode treeNode84 = new System.Windows.Forms.TreeNode("AO test");
            System.Windows.Forms.TreeNode treeNode85 = new System.Windows.Forms.TreeNode("Max power test");
            System.Windows.Forms.TreeNode treeNode86 = new System.Windows.Forms.TreeNode("Set address");
            System.Windows.Forms.TreeNode treeNode87 = new System.Windows.Forms.TreeNode("Set register list");
            System.Windows.Forms.TreeNode treeNode88 = new System.Windows.Forms.TreeNode("Create label");
            System.Windows.Forms.TreeNode treeNode89 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormB1_MXIO));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.ReadStart = new System.Windows.Forms.Timer(this.components);
            this.ReadEnd = new System.Windows.Forms.Timer(this.components);
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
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
            treeNode71.Checked = true;
            treeNode71.Name = "Node1";
            treeNode71.Text = "Min power test";
            treeNode72.Checked = true;
            treeNode72.Name = "Node1";
            treeNode72.Text = "Firmware upload SILAB 1";
            treeNode73.Checked = true;
            treeNode73.Name = "Node2";
            treeNode73.Text = "Firmware upload SILAB 2";
            treeNode74.Checked = true;
            treeNode74.Name = "Node0";
            treeNode74.Text = "Firmware upload NEC";
            treeNode75.Checked = true;
            treeNode75.Name = "Node0";
            treeNode75.Text = "Calibration AI1 1600 Ohm";
            treeNode76.Checked = true;
            treeNode76.Name = "Node1";
            treeNode76.Text = "Calibration AI1 5000 Ohm";
            treeNode77.Checked = true;
            treeNode77.Name = "Node2";
            treeNode77.Text = "Calibration AI9 1600 Ohm";
            treeNode78.Checked = true;
            treeNode78.Name = "Node3";
            treeNode78.Text = "Calibration AI9 5000 Ohm";
            treeNode79.Checked = true;
            treeNode79.Name = "Node4";
            treeNode79.Text = "Calibration AI9 10V";
            treeNode80.Checked = true;
            treeNode80.Name = "Node5";
            treeNode80.Text = "Calibration AI9 20mA";
            treeNode81.Checked = true;
            treeNode81.Name = "Node0";
            treeNode81.Text = "AI test";
            treeNode82.Checked = true;
            treeNode82.Name = "Node2";
            treeNode82.Text = "DI test";
            treeNode83.Checked = true;
            treeNode83.Name = "Node1";
            treeNode83.Text = "DO test";
            treeNode84.Checked = true;
            treeNode84.Name = "Node0";
            treeNode84.Text = "AO test";
            treeNode85.Checked = true;
            treeNode85.Name = "Node0";
            treeNode85.Text = "Max power test";
            treeNode86.Checked = true;
            treeNode86.Name = "Node0";
            treeNode86.Text = "Set address";
            treeNode87.Checked = true;
            treeNode87.Name = "Node1";
            treeNode87.Text = "Set register list";
            treeNode88.Checked = true;
            treeNode88.Name = "Node2";
            treeNode88.Text = "Create label";
            treeNode89.Checked = true;
            treeNode89.Name = "Node2";
            treeNode89.Text = "Save protocol";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode71,
            treeNode72,
            treeNode73,
            treeNode74,
            treeNode75,
            treeNode76,
            treeNode77,
            treeNode78,
            treeNode79,
            treeNode80,
            treeNode81,
            treeNode82,
            treeNode83,
            treeNode84,
            treeNode85,
            treeNode86,
            treeNode87,
            treeNode88,
            treeNode89});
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
            // ReadStart
            // 
            this.ReadStart.Interval = 500;
            this.ReadStart.Tick += new System.EventHandler(this.ReadStart_Tick);
            // 
            // ReadEnd
            // 
            this.ReadEnd.Interval = 2000;
            this.ReadEnd.Tick += new System.EventHandler(this.ReadEnd_Tick);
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
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormB1_MXIO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMXIO";
            this.Text = "MXIO";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMCIOII_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            this.splitContainer6.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TextBox TbLog;
        private System.Windows.Forms.TextBox TbProtokol;
        private System.Windows.Forms.Timer ReadStart;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Timer ReadEnd;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        private System.Windows.Forms.Button BtInfo;
    }
}
