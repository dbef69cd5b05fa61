namespace AutoTester3
{
    partial class FormStart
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
            this.label1 = new System.Windows.Forms.Label();
            this.TbUzivatelID = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.TbUzivatelJmeno = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.TbPolozka = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.TbModuleID = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.TbModuleName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.TbReklamace = new System.Windows.Forms.TextBox();
            this.CbManualStart = new System.Windows.Forms.CheckBox();
            this.CbStopOnError = new System.Windows.Forms.CheckBox();
            this.LbStations = new System.Windows.Forms.ListBox();
            this.BtStart = new System.Windows.Forms.Button();
            this.LbWork = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Číslo zaměstnance";
            //
            // TbUzivatelID
            //
            this.TbUzivatelID.Location = new System.Drawing.Point(170, 12);
            this.TbUzivatelID.Name = "TbUzivatelID";
            this.TbUzivatelID.Size = new System.Drawing.Size(200, 20);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Text = "Jméno";
            //
            // TbUzivatelJmeno
            //
            this.TbUzivatelJmeno.Location = new System.Drawing.Point(170, 38);
            this.TbUzivatelJmeno.Name = "TbUzivatelJmeno";
            this.TbUzivatelJmeno.Size = new System.Drawing.Size(200, 20);
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 67);
            this.label3.Name = "label3";
            this.label3.Text = "Položka objednávky";
            //
            // TbPolozka
            //
            this.TbPolozka.Location = new System.Drawing.Point(170, 64);
            this.TbPolozka.Name = "TbPolozka";
            this.TbPolozka.Size = new System.Drawing.Size(200, 20);
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 93);
            this.label4.Name = "label4";
            this.label4.Text = "Číslo výrobku (PN)";
            //
            // TbModuleID
            //
            this.TbModuleID.Location = new System.Drawing.Point(170, 90);
            this.TbModuleID.Name = "TbModuleID";
            this.TbModuleID.Size = new System.Drawing.Size(200, 20);
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 119);
            this.label5.Name = "label5";
            this.label5.Text = "Název výrobku";
            //
            // TbModuleName
            //
            this.TbModuleName.Location = new System.Drawing.Point(170, 116);
            this.TbModuleName.Name = "TbModuleName";
            this.TbModuleName.Size = new System.Drawing.Size(200, 20);
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 145);
            this.label6.Name = "label6";
            this.label6.Text = "Reklamace - výrobní číslo";
            //
            // TbReklamace
            //
            this.TbReklamace.Location = new System.Drawing.Point(170, 142);
            this.TbReklamace.Name = "TbReklamace";
            this.TbReklamace.Size = new System.Drawing.Size(200, 20);
            //
            // CbManualStart
            //
            this.CbManualStart.AutoSize = true;
            this.CbManualStart.Location = new System.Drawing.Point(12, 168);
            this.CbManualStart.Name = "CbManualStart";
            this.CbManualStart.Text = "Ruční start";
            //
            // CbStopOnError
            //
            this.CbStopOnError.AutoSize = true;
            this.CbStopOnError.Location = new System.Drawing.Point(170, 168);
            this.CbStopOnError.Name = "CbStopOnError";
            this.CbStopOnError.Text = "Zastavit při chybě";
            //
            // LbStations
            //
            this.LbStations.Location = new System.Drawing.Point(12, 198);
            this.LbStations.Name = "LbStations";
            this.LbStations.Size = new System.Drawing.Size(358, 290);
            this.LbStations.DoubleClick += new System.EventHandler(this.BtStart_Click);
            //
            // BtStart
            //
            this.BtStart.Location = new System.Drawing.Point(12, 498);
            this.BtStart.Name = "BtStart";
            this.BtStart.Size = new System.Drawing.Size(358, 35);
            this.BtStart.Text = "Start";
            this.BtStart.Click += new System.EventHandler(this.BtStart_Click);
            //
            // LbWork
            //
            this.LbWork.AutoSize = true;
            this.LbWork.Location = new System.Drawing.Point(12, 543);
            this.LbWork.Name = "LbWork";
            //
            // FormStart
            //
            this.ClientSize = new System.Drawing.Size(384, 568);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TbUzivatelID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.TbUzivatelJmeno);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.TbPolozka);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.TbModuleID);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.TbModuleName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.TbReklamace);
            this.Controls.Add(this.CbManualStart);
            this.Controls.Add(this.CbStopOnError);
            this.Controls.Add(this.LbStations);
            this.Controls.Add(this.BtStart);
            this.Controls.Add(this.LbWork);
            this.Name = "FormStart";
            this.Text = "AutoTester3";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox TbUzivatelID;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox TbUzivatelJmeno;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox TbPolozka;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox TbModuleID;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox TbModuleName;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox TbReklamace;
        private System.Windows.Forms.CheckBox CbManualStart;
        private System.Windows.Forms.CheckBox CbStopOnError;
        private System.Windows.Forms.ListBox LbStations;
        private System.Windows.Forms.Button BtStart;
        private System.Windows.Forms.Label LbWork;
    }
}
