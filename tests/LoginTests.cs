using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using J_Desktop;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Settings.xml sits beside the assembly that holds Settings; the first test deletes it so the
    /// form starts from its defaults.
    /// </summary>
    private static string SettingsFile
    {
        get { return Path.Combine(Path.GetDirectoryName(typeof(Settings).Assembly.Location), "Settings.xml"); }
    }

    /// <summary>Presses Login and returns the text of the message with this caption; the login stays.</summary>
    private static string LoginMessage(frmLogin login, string strCaption)
    {
        string strShown = "";
        Ui.Message(strCaption, text => strShown = text);
        Ui.Click(login, "butLogin");
        Ui.Check();
        Assert.True(login.Visible);
        return strShown;
    }

    [Fact]
    public void ClosingTheLoginSavesItsSettingsAndTheNextLoginShowsThem()
    {
        // Without the file the defaults show, such as resolution 240x180x16.
        File.Delete(SettingsFile);
        frmLogin login = new frmLogin();
        login.Show();
        Assert.Equal("240x180x16", Ui.Get<ComboBox>(login, "cmbResolution").Text);
        Ui.Get<TextBox>(login, "txtAddress").Text = "desktop.example";
        Ui.Get<TextBox>(login, "txtPort").Text = "8080";
        Ui.Get<TextBox>(login, "txtUsername").Text = "bob";
        Ui.Get<TextBox>(login, "txtPassword").Text = "pw";
        // With Remember unchecked, closing keeps every field except both passwords, which Load
        // returns as empty strings.
        Ui.Get<CheckBox>(login, "chkRemember").Checked = false;
        Ui.Get<ComboBox>(login, "cmbResolution").Text = "640x480x256";
        Ui.Get<ComboBox>(login, "cmbHomeRes").Text = "800x600";
        Ui.Get<CheckBox>(login, "chkMyDesktop").Checked = true;
        Ui.Get<TextBox>(login, "txtMyDesktopEmail").Text = "bob@example.org";
        Ui.Get<TextBox>(login, "txtMyDesktopPassword").Text = "mail-pw";
        Ui.Click(login, "butClose");

        Settings settings = Settings.Load();
        Assert.Equal("", settings.Password);
        Assert.Equal("", settings.MyDesktopPassword);

        login = new frmLogin();
        login.Show();
        Assert.Equal("desktop.example", Ui.Get<TextBox>(login, "txtAddress").Text);
        Assert.Equal("8080", Ui.Get<TextBox>(login, "txtPort").Text);
        Assert.Equal("bob", Ui.Get<TextBox>(login, "txtUsername").Text);
        Assert.Equal("", Ui.Get<TextBox>(login, "txtPassword").Text);
        Assert.Equal("640x480x256", Ui.Get<ComboBox>(login, "cmbResolution").Text);
        Assert.Equal("800x600", Ui.Get<ComboBox>(login, "cmbHomeRes").Text);
        // Restored choices also reach the controls that depend on them, so their state is checked
        // as well as their text.
        Assert.True(Ui.Get<CheckBox>(login, "chkLandscape").Enabled);
        Assert.Equal("Email:", Ui.Get<Label>(login, "lblAddress").Text);
        Assert.Equal("bob@example.org", Ui.Get<TextBox>(login, "txtMyDesktopEmail").Text);
        Ui.Get<CheckBox>(login, "chkRemember").Checked = true;
        Ui.Get<TextBox>(login, "txtPassword").Text = "pw";
        Ui.Get<TextBox>(login, "txtMyDesktopPassword").Text = "mail-pw";
        // An empty port at close is not saved, so Load still returns 8080. The passwords are kept
        // this time because Remember is checked.
        Ui.Get<TextBox>(login, "txtPort").Text = "";
        login.Close();
        settings = Settings.Load();
        Assert.Equal("pw", settings.Password);
        Assert.Equal("mail-pw", settings.MyDesktopPassword);
        // Pins the exact encoded form the e-mail password takes in the file.
        Assert.Contains("bWFpbC1wdw==", File.ReadAllText(SettingsFile));
        Assert.Equal(8080, settings.Port);
    }

    [Fact]
    public void LoginShowsTheServersDesktopAtTheChosenResolution()
    {
        var server = Ui.Server();
        Ui.Login(server, "480x360x256", false, desktop =>
        {
            Assert.Equal(new Size(480, 360), Ui.Get<PictureBox>(desktop, "picDesktop").Image.Size);
            Assert.True(Ui.Get<Panel>(desktop, "hScroll").Visible);
        });
        // Header holds the request header the server received and is compared whole, so any change
        // in how the chosen resolution and options are sent fails here.
        Assert.Equal("W1e0000H168000C100O0", server.Header);
        Ui.Login(server, "240x180x16", false, desktop =>
        {
            Assert.Equal(new Size(240, 180), Ui.Get<PictureBox>(desktop, "picDesktop").Image.Size);
            Assert.False(Ui.Get<Panel>(desktop, "hScroll").Visible);
        });
        server.Stop();
    }

    [Fact]
    public void HomeResolutionIsSentAndLandscapeOnlyWhereItIsEnabled()
    {
        var server = Ui.Server();
        // Landscape is on and the home resolution is 1024x768. The empty action only lets the
        // desktop form close before the header is checked.
        Ui.Login(server, "240x180x256", true, desktop => { }, "1024x768");
        Assert.Equal("W0f0400H0b4300C100O0", server.Header);
        server.Stop();
    }

    [Fact]
    public void AWrongPasswordOrAClosedPortShowsAMessageAndReturnsToTheLogin()
    {
        var server = Ui.Server();
        frmLogin login = Ui.LoginForm(server, "wrong");
        string strShown = "";
        // The second handler is registered only inside the first, so it starts waiting once the
        // server error has been read. strShown gathers both texts.
        Ui.Message("Server error", text =>
        {
            strShown += text;
            Ui.Message("Connection error", more => strShown += more);
        });
        Ui.Click(login, "butLogin");
        Ui.Check();
        Assert.Contains("Wrong user name or password.", strShown);
        Assert.Contains("Failed to connect", strShown);

        // With the server gone, the same click yields only a connection error.
        server.Stop();
        Assert.Contains("Failed to connect", LoginMessage(login, "Connection error"));

        // An empty port is rejected before any connection, with a message captioned Login.
        Ui.Get<TextBox>(login, "txtPort").Text = "";
        Assert.Contains("The port must be a number.", LoginMessage(login, "Login"));
        login.Close();
    }

    [Fact]
    public void AutomaticDiscoveryConnectsToTheAddressTheServiceReturns()
    {
        var server = Ui.Server();
        int iDiscoveryPort = server.StartDiscovery(0, "alice@example.org", "mail-pw");
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + iDiscoveryPort);
        frmLogin login = Ui.LoginForm(server, Ui.Password);
        // The typed address goes unused, because the connection is made to the address that
        // discovery returns.
        Ui.Get<TextBox>(login, "txtAddress").Text = "unused.example";
        Ui.Get<CheckBox>(login, "chkMyDesktop").Checked = true;
        Ui.Get<TextBox>(login, "txtMyDesktopEmail").Text = "alice@example.org";
        Ui.Get<TextBox>(login, "txtMyDesktopPassword").Text = "mail-pw";
        bool bShown = false;
        // This is true only if the desktop form opened with an image.
        Ui.When<frmDesktop>(desktop => bShown = Ui.Get<PictureBox>(desktop, "picDesktop").Image != null);
        Ui.Click(login, "butLogin");
        Ui.Check();
        Assert.True(bShown);
        Assert.Matches("POST http://www.service-host.example/General.asmx .*close", server.Discovery[0]);

        // A wrong e-mail password fails at discovery, under the Automatic Discovery caption.
        Ui.Get<TextBox>(login, "txtMyDesktopPassword").Text = "wrong";
        Assert.Contains("Unknown e-mail or password.", LoginMessage(login, "Automatic Discovery"));
        login.Close();
        server.Stop();
    }

    [Fact]
    public void HelpOpensFromTheLoginAndFromTheDesktopMenu()
    {
        frmLogin login = new frmLogin();
        login.Show();
        string strHelp = "";
        // Help from the login opens frmHelpLogin and help from the desktop menu opens frmHelp;
        // each is told apart by its help text.
        Ui.When<frmHelpLogin>(help => strHelp = Ui.Get<TextBox>(help, "txtHelp").Text);
        Ui.Click(login, "butHelp");
        Ui.Check();
        Assert.Contains("Remember Login", strHelp);
        login.Close();

        var server = Ui.Server();
        Ui.Login(server, "240x180x16", false, desktop =>
        {
            Ui.When<frmHelp>(help => strHelp = Ui.Get<TextBox>(help, "txtHelp").Text);
            Ui.Menu(desktop, "mnuHelp");
        });
        Assert.Contains("Keyboard", strHelp);
        server.Stop();
    }
}
