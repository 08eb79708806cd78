/*
 * Shows session and running sizes in Kb and their cost at a per-Mb rate kept in the shared
 * settings, which must be set before the form loads. The rate is read on load and written back on
 * closing. The labels are refilled on load, on Calculate and on Reset. MenuItemEventAdapter pairs
 * one menu item with a string tag and forwards its click with the adapter as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace J_Desktop
{
	public class frmReport : System.Windows.Forms.Form
	{

        public Settings GlobalSettings = null;
		
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numCost;
		private System.Windows.Forms.Button butCalculate;
        private System.Windows.Forms.ToolBar toolBar1;
        private System.Windows.Forms.Label lblSessionSize;
        private System.Windows.Forms.Label lblTotalCost;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblTotalSize;
        private System.Windows.Forms.Label lblSessionCost;
        public int DownloadedSize = 0;
        private System.Windows.Forms.Button butReset;
        public int TotalSize = 0;
        public frmReport()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
            this.label1 = new System.Windows.Forms.Label();
            this.lblSessionSize = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblTotalCost = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numCost = new System.Windows.Forms.NumericUpDown();
            this.butCalculate = new System.Windows.Forms.Button();
            this.toolBar1 = new System.Windows.Forms.ToolBar();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblTotalSize = new System.Windows.Forms.Label();
            this.lblSessionCost = new System.Windows.Forms.Label();
            this.butReset = new System.Windows.Forms.Button();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Text = "Session Size:";
            // 
            // lblSessionSize
            // 
            this.lblSessionSize.Location = new System.Drawing.Point(112, 8);
            this.lblSessionSize.Size = new System.Drawing.Size(120, 20);
            this.lblSessionSize.Text = "label2";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 80);
            this.label2.Text = "Total Cost:";
            // 
            // lblTotalCost
            // 
            this.lblTotalCost.Location = new System.Drawing.Point(112, 80);
            this.lblTotalCost.Size = new System.Drawing.Size(120, 20);
            this.lblTotalCost.Text = "label3";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 104);
            this.label3.Text = "Cost per Mb:";
            // 
            // numCost
            // 
            this.numCost.Increment = new System.Decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numCost.Location = new System.Drawing.Point(112, 104);
            this.numCost.Maximum = new System.Decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.numCost.Size = new System.Drawing.Size(120, 20);
            // 
            // butCalculate
            // 
            this.butCalculate.Location = new System.Drawing.Point(160, 136);
            this.butCalculate.Text = "Calculate";
            this.butCalculate.Click += new System.EventHandler(this.butCalculate_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 32);
            this.label4.Text = "Total Size:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 56);
            this.label5.Text = "Session Cost:";
            // 
            // lblTotalSize
            // 
            this.lblTotalSize.Location = new System.Drawing.Point(112, 32);
            this.lblTotalSize.Size = new System.Drawing.Size(120, 20);
            this.lblTotalSize.Text = "label6";
            // 
            // lblSessionCost
            // 
            this.lblSessionCost.Location = new System.Drawing.Point(112, 56);
            this.lblSessionCost.Size = new System.Drawing.Size(120, 20);
            this.lblSessionCost.Text = "label7";
            // 
            // butReset
            // 
            this.butReset.Location = new System.Drawing.Point(8, 136);
            this.butReset.Size = new System.Drawing.Size(88, 20);
            this.butReset.Text = "Reset Total";
            this.butReset.Click += new System.EventHandler(this.butReset_Click);
            // 
            // frmReport
            // 
            this.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.ClientSize = new System.Drawing.Size(240, 231);
            this.Controls.Add(this.butReset);
            this.Controls.Add(this.lblSessionCost);
            this.Controls.Add(this.lblTotalSize);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.butCalculate);
            this.Controls.Add(this.numCost);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblTotalCost);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblSessionSize);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.toolBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Report";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmReport_Closing);
            this.Load += new System.EventHandler(this.frmReport_Load);


		}
		#endregion

        private void frmReport_Load(object sender, EventArgs e)
        {
            numCost.Text = Convert.ToString(GlobalSettings.CostPerMb);

            // Passes a null sender and arguments, which the handler never reads, so the labels are
            // filled at once.
            butCalculate_Click(null, null);
        }

        private void frmReport_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Writes the rate back into the shared settings object so the next report starts from
            // it.
            GlobalSettings.CostPerMb = Convert.ToDouble(numCost.Text);

        }
        
        private void butCalculate_Click(object sender, EventArgs e)
        {
            // Sizes are cut to whole Kb before pricing. For example, 2,500,999 at a rate of 20
            // gives 2500 Kb and 2500 × 20 / 1000 = 50, while anything under 1000 costs 0.
            double dbCperMb = Convert.ToDouble(numCost.Text);

            lblSessionSize.Text = Convert.ToString(DownloadedSize/1000) + " Kb";
            lblTotalSize.Text = Convert.ToString(TotalSize / 1000) + " Kb"; 
            lblSessionCost.Text = Convert.ToString( ((DownloadedSize/1000)*dbCperMb)/1000);
            lblTotalCost.Text = Convert.ToString( ((TotalSize / 1000) * dbCperMb) / 1000);
        }

        private void butReset_Click(object sender, EventArgs e)
        {
            // Zeros the session count as well as the total, then refreshes the labels.
            TotalSize = 0;
            DownloadedSize = 0;
            butCalculate_Click(null, null);

        }
	}

    public class MenuItemEventAdapter
    {
        public string Tag;
        private System.Windows.Forms.MenuItem m_mi = null;

        public event System.EventHandler Click;

        #region Public Methods
        public MenuItemEventAdapter()
        {
            m_mi = new System.Windows.Forms.MenuItem();
            m_mi.Click += new System.EventHandler(OnClick);
        }

        /// <summary>
        /// Sets up and returns the one item made in the constructor, so calling it again changes
        /// that same item.
        /// </summary>
        public System.Windows.Forms.MenuItem AttachMenu(string strText, string strTag, bool bChecked)
        {
            Tag = strTag;
            m_mi.Text = strText;			
            m_mi.Checked = bChecked; 
            return m_mi;
        }
        #endregion

        #region Private Methods
        private void OnClick(object source, EventArgs e)
        {
            // Raised with the adapter as sender so handlers can read Tag to tell items apart.
            Click(this, e);
        }        
        #endregion
    }
}
