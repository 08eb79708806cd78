/*
 * Reuses the desktop help form's layout unchanged and only replaces the help text and the window
 * title with the login screen's.
 */
using System;
using System.Windows.Forms;

namespace J_Desktop
{
    /// <summary>
    /// Help for the login form: what each of its controls does, in the desktop help's form.
    /// </summary>
    public class frmHelpLogin : frmHelp
    {
        public frmHelpLogin()
        {
            // The base constructor has already filled txtHelp with the desktop help, so assigning
            // Text here overwrites it. The lines are joined with CR LF, as in the base text, so
            // the multiline box shows one control per line.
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
            // Only the title changes; size, colour and border stay as frmHelp set them.
            this.Text = "Login Help";
        }
    }
}
