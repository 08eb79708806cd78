using System;
using System.Drawing;
using System.Windows.Forms;

namespace J_Desktop
{
    /// <summary>
    /// Help for the login form: what each of its controls does.
    /// </summary>
    public class frmHelpLogin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox txtHelp;

        public frmHelpLogin()
        {
            InitializeComponent();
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
            this.txtHelp = new System.Windows.Forms.TextBox();
            // 
            // txtHelp
            // 
            this.txtHelp.Location = new System.Drawing.Point(0, 0);
            this.txtHelp.Multiline = true;
            this.txtHelp.ReadOnly = true;
            this.txtHelp.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtHelp.Size = new System.Drawing.Size(240, 268);
            this.txtHelp.Text = "Address: name or IP address of the PC that runs the desktop server.\r\n" +
                "Port: the port the desktop server listens on.\r\n" +
                "Automatic Discovery: the address is looked up for you; enter the e-mail and password of your discovery account in place of address and port.\r\n" +
                "Resolution: width x height x colours of the desktop image.\r\n" +
                "Home Res: the resolution the PC is switched to, or No Change.\r\n" +
                "Landscape: shows the desktop turned a quarter turn (not at 240x180).\r\n" +
                "Username, Password: your login on the desktop server.\r\n" +
                "Remember Login: keeps the password for the next time.\r\n" +
                "Login: connects and shows the desktop.\r\n" +
                "Close: saves the settings and quits.";
            // 
            // frmHelpLogin
            // 
            this.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txtHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Login Help";

        }
        #endregion
    }
}
