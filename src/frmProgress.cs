/*
 * Shows a borderless box with a title, a file name and a progress bar sized to the transfer.
 * Callers report how much is still left rather than how much is done.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace J_Desktop
{
    public class frmProgress : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblFile;

        public frmProgress(String strTitle, String strFile, int iSize)
        {
            InitializeComponent();
            lblFile.Text = strFile;
            label1.Text = strTitle;
            progressBar1.Maximum = iSize;
        }

        /// <summary>
        /// With a size of 1000 and 250 left, the bar stands at 750.
        /// </summary>
        public void UpdateProgress(int iValue)
        {
            progressBar1.Value = progressBar1.Maximum - iValue;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
		
        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.lblFile = new System.Windows.Forms.Label();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(8, 40);
            this.progressBar1.Size = new System.Drawing.Size(224, 20);
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Size = new System.Drawing.Size(224, 20);
            this.label1.Text = "Downloading";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblFile
            // 
            this.lblFile.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.lblFile.Location = new System.Drawing.Point(8, 64);
            this.lblFile.Size = new System.Drawing.Size(224, 32);
            this.lblFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmProgress
            // 
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.ClientSize = new System.Drawing.Size(240, 104);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Text = "Downloading File";


        }
        #endregion
    }
}
