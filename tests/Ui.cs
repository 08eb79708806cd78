using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DesktopServerStandIn;
using J_Desktop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the program's forms as a user would: acts on a form once it is shown (from a timer, so
/// that it runs inside the program's own modal loops), raises the events of its private controls
/// and waits for answers while the message loop runs.
/// </summary>
public static class Ui
{
    public const string User = "alice", Password = "secret";
    private static Exception s_Failure;

    static Ui()
    {
        Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e) { Fail(e.Exception); };
    }

    /// <summary>A stand-in desktop server on a free loopback port, uploads kept in a new folder.</summary>
    public static DesktopServer Server()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return new DesktopServer(0, User, Password, folder);
    }

    /// <summary>
    /// A server on a free loopback port that reads one request, then sends the answer's length
    /// and the items as they are (each a byte, an int or a byte array) and closes, whatever
    /// lengths it announced.
    /// </summary>
    public static int CutShortServer(int iAnnounced, params object[] items)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Thread thread = new Thread(delegate()
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (BinaryWriter writer = new BinaryWriter(client.GetStream()))
            {
                for (int iHashes = 0; iHashes < 3; ) if (client.GetStream().ReadByte() == '#') iHashes++;
                writer.Write(iAnnounced);
                foreach (object item in items)
                {
                    if (item is int) writer.Write((int)item);
                    else if (item is byte[]) writer.Write((byte[])item);
                    else writer.Write((byte)item);
                }
            }
            listener.Stop();
        });
        thread.IsBackground = true;
        thread.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>Runs act on the newest shown form that matches, then closes it if it is still open.</summary>
    public static void When(Func<Form, bool> match, Action<Form> act)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        DateTime deadline = DateTime.Now.AddSeconds(30);
        timer.Interval = 50;
        timer.Tick += delegate
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && match(f));
            if (form == null && DateTime.Now < deadline) return;
            timer.Dispose();
            try
            {
                if (form == null) throw new TimeoutException("no such form was shown");
                act(form);
                if (form.Visible) form.Close();
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
        };
        timer.Start();
    }

    public static void When<T>(Action<T> act) where T : Form
    {
        When(f => f is T, f => act((T)f));
    }

    /// <summary>Closes the message box with this caption once it is shown, keeping its text.</summary>
    public static void Message(string caption, Action<string> check)
    {
        When(f => f.Text == caption, f => check(string.Join(" ", Controls(f).Select(c => c.Text)) + " " + Get<string>(f, "msgbox_text")));
    }

    /// <summary>Gives a file name to the open or save dialog with this title and accepts it.</summary>
    public static void FileDialog(string title, string file)
    {
        When(f => f.Text == title, f =>
        {
            ComboBox name = Controls(f).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First();
            name.Text = file;
            Controls(f).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        });
    }

    /// <summary>Fails the test with the first exception raised inside a form.</summary>
    public static void Check()
    {
        Exception failure = s_Failure;
        s_Failure = null;
        if (failure != null) throw new Exception("Failed inside a form: " + failure.Message, failure);
    }

    private static void Fail(Exception ex)
    {
        if (s_Failure == null) s_Failure = ex;
        foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
    }

    /// <summary>Runs the message loop until the condition holds, or fails after ten seconds.</summary>
    public static void Until(Func<bool> condition)
    {
        DateTime deadline = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.Now > deadline) throw new TimeoutException("waited in vain");
            Pump(20);
        }
    }

    public static void Pump(int iMilliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(iMilliseconds);
        do
        {
            Application.DoEvents();
            Thread.Sleep(5);
        } while (DateTime.Now < end);
    }

    /// <summary>
    /// Fills the login form, presses Login and runs work on the desktop form it opens; the login
    /// form is closed afterwards, which saves the settings.
    /// </summary>
    public static void Login(DesktopServer server, string strResolution, bool bLandscape, Action<frmDesktop> work, string strHomeRes = "No Change")
    {
        frmLogin login = LoginForm(server, Password);
        Get<ComboBox>(login, "cmbResolution").Text = strResolution;
        Get<CheckBox>(login, "chkLandscape").Checked = bLandscape;
        Get<ComboBox>(login, "cmbHomeRes").Text = strHomeRes;
        When<frmDesktop>(work);
        Click(login, "butLogin");
        login.Close();
        Check();
    }

    /// <summary>The login form shown, filled in for the server with this password.</summary>
    public static frmLogin LoginForm(DesktopServer server, string strPassword)
    {
        frmLogin login = new frmLogin();
        login.Show();
        Get<TextBox>(login, "txtAddress").Text = "localhost";
        Get<TextBox>(login, "txtPort").Text = server.Port.ToString();
        Get<TextBox>(login, "txtUsername").Text = User;
        Get<TextBox>(login, "txtPassword").Text = strPassword;
        Get<CheckBox>(login, "chkMyDesktop").Checked = false;
        return login;
    }

    public static void Click(Form form, string strButton)
    {
        Get<Button>(form, strButton).PerformClick();
    }

    public static void Menu(Form form, string strItem)
    {
        Get<MenuItem>(form, strItem).PerformClick();
    }

    public static void Toolbar(frmDesktop desktop, string strButton)
    {
        ToolBarButton button = Get<ToolBarButton>(desktop, strButton);
        if (button.Style == ToolBarButtonStyle.ToggleButton) button.Pushed = !button.Pushed;
        Raise(Get<ToolBar>(desktop, "bar"), "OnButtonClick", new ToolBarButtonClickEventArgs(button));
    }

    public static void Raise(object control, string strOnEvent, EventArgs e)
    {
        control.GetType().GetMethod(strOnEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
    }

    public static MouseEventArgs Mouse(int x, int y)
    {
        return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
    }

    public static T Get<T>(object o, string strField)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(strField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (field != null) return (T)field.GetValue(o);
        }
        return default(T);
    }

    private static Control[] Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c))).ToArray();
    }
}
