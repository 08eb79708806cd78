/*
 * Runs the login screen. Saved settings fill the controls when the form loads and are written back
 * whenever it closes. The Automatic Discovery box swaps the address and port boxes for email and
 * discovery-password boxes drawn in the same places. Login checks the port and takes the address
 * either from the address box or from the discovery service. It then parses the chosen resolutions
 * and hands everything, with the shared settings object, to a modal desktop form.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using J_Desktop.com.j_desktop.www;

using Microsoft.Win32;
using Microsoft.WindowsCE.Forms; 

namespace J_Desktop
{
    public partial class frmLogin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkRemember;
        private System.Windows.Forms.Button butLogin;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cmbResolution;
        private MainMenu mainMenu1;
        private TextBox txtAddress;
        private Button butClose;
        private ComboBox cmbHomeRes;
        private Label label6;
        private Button butHelp;
        private CheckBox chkLandscape;
        private CheckBox chkMyDesktop;
        private TextBox txtMyDesktopEmail;
        private TextBox txtMyDesktopPassword;
        private Label lblAddress;
        private Label lblPort;
        /// <summary>
        /// Loaded in the constructor and passed to the desktop form, so anything changed through it
        /// there is saved when this form closes.
        /// </summary>
        Settings m_Settings = null;

        public frmLogin()
        {
            InitializeComponent();
            m_Settings = Settings.Load();
            // Starts on the first resolution, which keeps Landscape disabled until a larger one is
            // picked; Load may then replace it with the saved choice.
            cmbResolution.SelectedIndex = 0;
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            txtUsername.Text = m_Settings.Username;
            txtPassword.Text = m_Settings.Password;
            txtPort.Text = m_Settings.Port.ToString();
            txtAddress.Text = m_Settings.Server;
            chkRemember.Checked = m_Settings.RememberPassword;
            chkLandscape.Checked = m_Settings.Landscape;
            chkMyDesktop.Checked = m_Settings.MyDesktop;
            txtMyDesktopEmail.Text = m_Settings.MyDesktopEmail;
            txtMyDesktopPassword.Text = m_Settings.MyDesktopPassword;

            // Setting Checked raises CheckStateChanged only when the value changes, so this call
            // also lays out the fields when discovery stays off.
            UpdateMyDesktop();

            // An exception while applying a saved resolution is ignored, which leaves the default
            // choice in place.
            try
            {
                cmbResolution.Text = m_Settings.Resolution;
            }
            catch
            {
            }

            try
            {
                cmbHomeRes.Text = m_Settings.HomeResolution;
            }
            catch
            {
            }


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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.lblAddress = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.chkRemember = new System.Windows.Forms.CheckBox();
            this.butLogin = new System.Windows.Forms.Button();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.cmbResolution = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.butClose = new System.Windows.Forms.Button();
            this.cmbHomeRes = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.butHelp = new System.Windows.Forms.Button();
            this.chkLandscape = new System.Windows.Forms.CheckBox();
            this.chkMyDesktop = new System.Windows.Forms.CheckBox();
            this.txtMyDesktopEmail = new System.Windows.Forms.TextBox();
            this.txtMyDesktopPassword = new System.Windows.Forms.TextBox();
            // 
            // lblAddress
            // 
            this.lblAddress.Location = new System.Drawing.Point(8, 8);
            this.lblAddress.Size = new System.Drawing.Size(64, 20);
            this.lblAddress.Text = "Address:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(72, 160);
            this.txtUsername.Size = new System.Drawing.Size(160, 20);
            this.txtUsername.Text = "";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(72, 184);
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(160, 20);
            this.txtPassword.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 160);
            this.label2.Size = new System.Drawing.Size(64, 20);
            this.label2.Text = "Username:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 184);
            this.label3.Size = new System.Drawing.Size(64, 20);
            this.label3.Text = "Password:";
            // 
            // chkRemember
            // 
            this.chkRemember.Location = new System.Drawing.Point(72, 208);
            this.chkRemember.Size = new System.Drawing.Size(120, 20);
            this.chkRemember.Text = "Remember Login";
            this.chkRemember.CheckStateChanged += new System.EventHandler(this.chkRemember_CheckStateChanged);
            // 
            // butLogin
            // 
            this.butLogin.Location = new System.Drawing.Point(160, 240);
            this.butLogin.Text = "Login";
            this.butLogin.Click += new System.EventHandler(this.butLogin_Click);
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(72, 32);
            this.txtPort.Size = new System.Drawing.Size(160, 20);
            this.txtPort.Text = "";
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(8, 32);
            this.lblPort.Size = new System.Drawing.Size(64, 20);
            this.lblPort.Text = "Port:";
            // 
            // cmbResolution
            // 
            this.cmbResolution.Items.Add("240x180x256");
            this.cmbResolution.Items.Add("240x180x16");
            this.cmbResolution.Items.Add("480x360x256");
            this.cmbResolution.Items.Add("480x360x16");
            this.cmbResolution.Items.Add("640x480x256");
            this.cmbResolution.Items.Add("640x480x16");
            this.cmbResolution.Items.Add("800x600x256");
            this.cmbResolution.Items.Add("800x600x16");
            this.cmbResolution.Items.Add("1024x768x256");
            this.cmbResolution.Items.Add("1024x768x16");
            this.cmbResolution.Location = new System.Drawing.Point(72, 88);
            this.cmbResolution.Size = new System.Drawing.Size(160, 21);
            this.cmbResolution.SelectedIndexChanged += new System.EventHandler(this.cmbResolution_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 88);
            this.label5.Size = new System.Drawing.Size(64, 24);
            this.label5.Text = "Resolution:";
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(72, 8);
            this.txtAddress.Size = new System.Drawing.Size(160, 20);
            this.txtAddress.Text = "";
            // 
            // butClose
            // 
            this.butClose.Location = new System.Drawing.Point(8, 240);
            this.butClose.Text = "Close";
            this.butClose.Click += new System.EventHandler(this.butClose_Click);
            // 
            // cmbHomeRes
            // 
            this.cmbHomeRes.Items.Add("No Change");
            this.cmbHomeRes.Items.Add("640x480");
            this.cmbHomeRes.Items.Add("800x600");
            this.cmbHomeRes.Items.Add("1024x768");
            this.cmbHomeRes.Items.Add("1280x1024");
            this.cmbHomeRes.Location = new System.Drawing.Point(72, 112);
            this.cmbHomeRes.Size = new System.Drawing.Size(160, 21);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 112);
            this.label6.Size = new System.Drawing.Size(64, 20);
            this.label6.Text = "Home Res:";
            // 
            // butHelp
            // 
            this.butHelp.Location = new System.Drawing.Point(88, 240);
            this.butHelp.Size = new System.Drawing.Size(64, 20);
            this.butHelp.Text = "Help";
            this.butHelp.Click += new System.EventHandler(this.butHelp_Click);
            // 
            // chkLandscape
            // 
            this.chkLandscape.Location = new System.Drawing.Point(72, 136);
            this.chkLandscape.Text = "Landscape";
            this.chkLandscape.CheckStateChanged += new System.EventHandler(this.chkLandscape_CheckStateChanged);
            // 
            // chkMyDesktop
            // 
            this.chkMyDesktop.Location = new System.Drawing.Point(72, 56);
            this.chkMyDesktop.Size = new System.Drawing.Size(160, 16);
            this.chkMyDesktop.Text = "Automatic Discovery";
            this.chkMyDesktop.CheckStateChanged += new System.EventHandler(this.chkMyDesktop_CheckStateChanged);
            // 
            // txtMyDesktopEmail
            // 
            this.txtMyDesktopEmail.Location = new System.Drawing.Point(72, 8);
            this.txtMyDesktopEmail.Size = new System.Drawing.Size(160, 20);
            this.txtMyDesktopEmail.Text = "";
            // 
            // txtMyDesktopPassword
            // 
            this.txtMyDesktopPassword.Location = new System.Drawing.Point(72, 32);
            this.txtMyDesktopPassword.PasswordChar = '*';
            this.txtMyDesktopPassword.Size = new System.Drawing.Size(160, 20);
            this.txtMyDesktopPassword.Text = "";
            // 
            // frmLogin
            // 
            this.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.Controls.Add(this.txtMyDesktopPassword);
            this.Controls.Add(this.txtMyDesktopEmail);
            this.Controls.Add(this.chkMyDesktop);
            this.Controls.Add(this.chkLandscape);
            this.Controls.Add(this.butHelp);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cmbHomeRes);
            this.Controls.Add(this.butClose);
            this.Controls.Add(this.txtAddress);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cmbResolution);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.butLogin);
            this.Controls.Add(this.chkRemember);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.lblAddress);
            this.Menu = this.mainMenu1;
            this.Text = "J-Desktop Login";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmLogin_Closing);
            this.Load += new System.EventHandler(this.frmLogin_Load);

        }
        #endregion
    
        /// <summary>
        /// Entry point; the message loop runs until this login form closes.
        /// </summary>
        static void Main()
        {
            Application.Run(new frmLogin());
        }

        /// <summary>
        /// Every way of closing, including the Close button, saves the current entries.
        /// </summary>
        private void frmLogin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
        }

        private void SaveSettings()
        {
            m_Settings.Username = txtUsername.Text;
            // The passwords are stored only when Remember Login is checked. Otherwise empty
            // strings are saved.
            m_Settings.Password = (chkRemember.Checked ? txtPassword.Text : "");
            // A port box that holds no number keeps the port saved before.
            int iPort;
            if (Int32.TryParse(txtPort.Text, out iPort)) m_Settings.Port = iPort;
            m_Settings.Server = txtAddress.Text;
            m_Settings.RememberPassword = chkRemember.Checked;
            m_Settings.Resolution = cmbResolution.Text;
            m_Settings.HomeResolution = cmbHomeRes.Text;
            m_Settings.Landscape = chkLandscape.Checked;
            m_Settings.MyDesktop = chkMyDesktop.Checked;
            m_Settings.MyDesktopEmail = txtMyDesktopEmail.Text;
            m_Settings.MyDesktopPassword = (chkRemember.Checked ? txtMyDesktopPassword.Text : "");
            m_Settings.Save();
        }

        private void butClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the desktop with the chosen settings. With Automatic Discovery the address comes
        /// from the discovery service, asked through NoKeepAliveWebRequestCreate: its one-letter
        /// prefix is put before the service's Url and dropped again when the request is made.
        /// </summary>
        private void butLogin_Click(object sender, EventArgs e)
        {
            int iPort;
            // The port is checked first, so a bad value ends the login before any discovery
            // request is sent.
            if (!Int32.TryParse(txtPort.Text, out iPort))
            {
                MessageBox.Show("The port must be a number.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            string strAddress = txtAddress.Text;
            if (chkMyDesktop.Checked)
            {
                try
                {
                    WebRequest.RegisterPrefix("x", new NoKeepAliveWebRequestCreate());
                    General general = new General();
                    general.Url = "x" + general.Url;
                    // The returned string replaces the typed address. The port still comes from
                    // txtPort, which keeps its value while the box is hidden.
                    strAddress = general.RetrieveIP(txtMyDesktopEmail.Text, txtMyDesktopPassword.Text);
                }
                catch (Exception ex)
                {
                    // Any failure during discovery shows its message and ends the login without
                    // opening the desktop.
                    MessageBox.Show("Automatic Discovery failed\n" + ex.Message, "Automatic Discovery", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    return;
                }
            }

            // "640x480x256" is width, height and colours; "No Change" asks for no home resolution.
            string[] arrResolution = cmbResolution.Text.Split('x');
            string[] arrHomeRes = cmbHomeRes.Text.Split('x');

            frmDesktop frm = new frmDesktop();
            frm.Address = strAddress;
            frm.Port = iPort;
            frm.Username = txtUsername.Text;
            frm.Password = txtPassword.Text;
            frm.DesktopSize = new Size(Convert.ToInt32(arrResolution[0]), Convert.ToInt32(arrResolution[1]));
            frm.Colors = Convert.ToInt32(arrResolution[2]);
            // Only a width and height pair sets a server size. 800x600 splits into two parts,
            // while No Change gives one part and is skipped.
            if (arrHomeRes.Length == 2)
            {
                frm.ServerResize = new Size(Convert.ToInt32(arrHomeRes[0]), Convert.ToInt32(arrHomeRes[1]));
            }
            // Landscape counts only while its box is enabled, which needs a resolution at index 2
            // or above.
            frm.Landscape = chkLandscape.Enabled && chkLandscape.Checked;
            frm.GlobalSettings = m_Settings;
            // Blocks until the desktop form closes, then frees it; the login form stays open for
            // another session.
            frm.ShowDialog();
            frm.Dispose();
        }

        private void butHelp_Click(object sender, EventArgs e)
        {
            frmHelpLogin f = new frmHelpLogin();
            f.ShowDialog();
            f.Dispose();
        }

        private void cmbResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indices 0 and 1 are the two 240x180 entries; every larger resolution allows
            // landscape.
            chkLandscape.Enabled = (cmbResolution.SelectedIndex >= 2);
        }

        /// <summary>
        /// The discovery boxes sit where the address and port boxes are, so exactly one pair is
        /// shown and the two labels are renamed to match.
        /// </summary>
        private void UpdateMyDesktop()
        {
            if (chkMyDesktop.Checked == true)
            {
                lblAddress.Text = "Email:";
                lblPort.Text = "Password:";
            }
            else
            {
                lblAddress.Text = "Address:";
                lblPort.Text = "Port:";
            }
            txtMyDesktopPassword.Visible = txtMyDesktopEmail.Visible = chkMyDesktop.Checked;
            txtAddress.Visible = txtPort.Visible = (chkMyDesktop.Checked == false);
        }
        
        private void chkMyDesktop_CheckStateChanged(object sender, EventArgs e)
        {
            UpdateMyDesktop();
        }

        private void chkLandscape_CheckStateChanged(object sender, EventArgs e)
        {

        }

        private void chkRemember_CheckStateChanged(object sender, EventArgs e)
        {

        }

    }
}
