namespace AT
{
    partial class FormShowDefects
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
            this.TbDefects = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // TbDefects
            // 
            this.TbDefects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbDefects.Font = new System.Drawing.Font("Courier New", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbDefects.Multiline = true;
            this.TbDefects.Name = "TbDefects";
            this.TbDefects.ReadOnly = true;
            this.TbDefects.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            // 
            // FormShowDefects
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.TbDefects);
            this.Name = "FormShowDefects";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Soubor závad";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox TbDefects;
    }
}
