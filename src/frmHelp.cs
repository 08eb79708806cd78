/*
 * A fixed-size form that shows the desktop help in a read-only, vertically scrolling text box. The
 * text box is protected, so a derived form can swap in its own text and title after the layout is
 * built.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace J_Desktop
{
    /// <summary>
    /// Help for the desktop form: what its taps, toolbar and menus do.
    /// </summary>
    public class frmHelp : System.Windows.Forms.Form
    {
        protected System.Windows.Forms.TextBox txtHelp;

        public frmHelp()
        {
            // This builds txtHelp with the desktop text. A derived constructor runs after this
            // line, so any text it sets replaces the desktop text.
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
            this.txtHelp.TabStop = false;
            this.txtHelp.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtHelp.Size = new System.Drawing.Size(240, 268);
            this.txtHelp.Text = "Tap: left click. Tap twice, or push D first: double click. Hold until the sound, or push R first: right click. Tap and drag: drag and drop.\r\n" +
                "Menu button: Download File, Download Zipped, Upload File, Task Manager, Lock Desktop, Report (size and cost of the session) and Help.\r\n" +
                "Refresh: gets the desktop again.\r\n" +
                "Security: masks the text box; the text is sent with Enter and cleared.\r\n" +
                "Keyboard: keys pressed while it is down are collected (for example LCtrl+C) and sent when it is released.\r\n" +
                "Send Text: types the text box on the PC. Its menu gets or sends the PC's clipboard, and selects, copies, cuts, deletes or pastes all.\r\n" +
                "Scroll bars and arrow keys move around a large desktop; drag the blue bar to resize the view.\r\n" +
                "Hold the text box for Copy, Cut, Paste and Delete.";
            // 
            // frmHelp
            // 
            this.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txtHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Help";

        }
        #endregion
    }
}
