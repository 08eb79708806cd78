using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows.Forms;
using DesktopServerStandIn;
using J_Desktop;
using Xunit;

public class DesktopTests : IDisposable
{
    private readonly DesktopServer m_Server = Ui.Server();

    public void Dispose()
    {
        m_Server.Stop();
    }

    /// <summary>
    /// With a hold of zero, the press and release are raised back to back. With a positive hold,
    /// Ui.Pump of that many milliseconds is put between them; the held right click below uses 900.
    /// </summary>
    private static void Tap(frmDesktop desktop, int x, int y, int iHoldMilliseconds)
    {
        PictureBox pic = Ui.Get<PictureBox>(desktop, "picDesktop");
        Ui.Raise(pic, "OnMouseDown", Ui.Mouse(x, y));
        if (iHoldMilliseconds > 0) Ui.Pump(iHoldMilliseconds);
        Ui.Raise(pic, "OnMouseUp", Ui.Mouse(x, y));
    }

    private void WaitForMarks(int iCount)
    {
        Ui.Until(() => m_Server.Marks.Count == iCount);
    }

    [Fact]
    public void TapsBecomeLeftDoubleAndRightClicksAndAMoveBecomesADrag()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            PictureBox pic = Ui.Get<PictureBox>(desktop, "picDesktop");
            Tap(desktop, 100, 50, 0);
            // There is no mark right after a single tap. The test expects the left click to be
            // held back, since a second tap could still turn it into a double click.
            Assert.Empty(m_Server.Marks);
            WaitForMarks(1);
            Assert.Equal(Color.Black.ToArgb(), ((Bitmap)pic.Image).GetPixel(100, 50).ToArgb());
            Assert.Equal(Color.Teal.ToArgb(), ((Bitmap)pic.Image).GetPixel(100, 40).ToArgb());

            // Two taps close together give a single DC at the second tap's point, 32,41, and no LC
            // for either. The final list checks this.
            Tap(desktop, 30, 40, 0);
            Tap(desktop, 32, 41, 0);
            WaitForMarks(2);

            // A 900 ms hold on one spot gives a right click at that spot, 60,70.
            Tap(desktop, 60, 70, 900);
            WaitForMarks(3);

            // After butRClick or butDClick, the next plain tap becomes a right or a double click
            // at the tap point.
            Ui.Toolbar(desktop, "butRClick");
            Tap(desktop, 5, 6, 0);
            WaitForMarks(4);
            Ui.Toolbar(desktop, "butDClick");
            Tap(desktop, 7, 8, 0);
            WaitForMarks(5);

            // A press at 10,10 and a release at 50,12 are sent as one DD, from the press point to
            // the release point.
            Ui.Raise(pic, "OnMouseDown", Ui.Mouse(10, 10));
            Ui.Raise(pic, "OnMouseUp", Ui.Mouse(50, 12));
            WaitForMarks(6);
            Ui.Pump(300);
        });
        // Marks keeps every click in arrival order. Six entries therefore also show that the taps
        // forming the double click sent no LC of their own.
        Assert.Equal(new[] { "LC 100,50", "DC 32,41", "RC 60,70", "RC 5,6", "DC 7,8", "DD 10,10 50,12" }, m_Server.Marks);
    }

    [Fact]
    public void LandscapeTurnsTheDesktopAndTheTaps()
    {
        Ui.Login(m_Server, "640x480x256", true, desktop =>
        {
            PictureBox pic = Ui.Get<PictureBox>(desktop, "picDesktop");
            Assert.Equal(new Size(480, 640), pic.Image.Size);
            Tap(desktop, 10, 20, 0);
            WaitForMarks(1);
            // After the quarter turn, the server point 620,10 lands at (10,19) in the picture. The
            // vertical stroke of its cross covers (10,20), so the tapped pixel is black.
            Assert.Equal(Color.Black.ToArgb(), ((Bitmap)pic.Image).GetPixel(10, 20).ToArgb());
        });
        // The header fields are hex. W holds 280 (width 640) and 000 (home width); H holds 1e0
        // (height 480) and 000 (home height); C holds 100 (256 colours); O holds 1 (landscape). A
        // home width of 0 is drawn as No Change.
        Assert.Equal("W280000H1e0000C100O1", m_Server.Header);
        // The tap (10,20) on the turned picture reaches the server as x = 640 - 20 = 620 and y =
        // 10, which undoes the quarter turn.
        Assert.Equal("LC 620,10", m_Server.Marks[0]);
    }

    [Fact]
    public void RefreshFetchesTheDesktopAgain()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            Image before = Ui.Get<PictureBox>(desktop, "picDesktop").Image;
            Ui.Toolbar(desktop, "butRefresh");
            Assert.NotSame(before, Ui.Get<PictureBox>(desktop, "picDesktop").Image);
        });
        Assert.Equal(new[] { "RD" }, m_Server.Received);
    }

    [Fact]
    public void TextIsTypedAndTheSecurityToggleMasksAddsEnterAndClears()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            TextBox text = Ui.Get<TextBox>(desktop, "txtText");
            text.Text = "Hello, world";
            Ui.Toolbar(desktop, "butSendText");
            Assert.Equal("Hello, world", m_Server.Document);
            Assert.Equal("Hello, world", text.Text);

            // With security on, the box is masked. Sending adds a newline, clears the box and lets
            // the toggle up again.
            Ui.Toolbar(desktop, "butSecurity");
            Assert.Equal('*', text.PasswordChar);
            text.Text = "pässword";
            Ui.Toolbar(desktop, "butSendText");
            Assert.Equal("", text.Text);
            Assert.False(Ui.Get<ToolBarButton>(desktop, "butSecurity").Pushed);
        });
        Assert.Equal("Hello, worldpässword\n", m_Server.Document);
    }

    [Fact]
    public void KeysPressedWhileTheKeyboardToggleIsDownAreSentAsOneCombination()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            TextBox text = Ui.Get<TextBox>(desktop, "txtText");
            text.Focus();
            Ui.Toolbar(desktop, "butKeyboard");
            foreach (Keys key in new[] { Keys.ControlKey, Keys.Menu, Keys.C })
            {
                KeyEventArgs e = new KeyEventArgs(key);
                // While the toggle is down, each key press is marked handled, and its name is
                // added to the box as part of a plus-joined combination.
                Ui.Raise(text, "OnKeyDown", e);
                Assert.True(e.Handled);
            }
            Assert.Equal("LCtrl+LAlt+C", text.Text);
            // While the toggle is down, the input panel is enabled and the box sits at Top 100. On
            // release, the box moves back under pnlSeparator.
            Assert.True(Ui.Get<Microsoft.WindowsCE.Forms.InputPanel>(desktop, "inputPanel1").Enabled);
            Assert.Equal(100, text.Top);
            Ui.Toolbar(desktop, "butKeyboard");
            // Releasing the toggle sends the collected combination as KS and empties the box.
            Assert.Equal("", text.Text);
            Assert.False(Ui.Get<Microsoft.WindowsCE.Forms.InputPanel>(desktop, "inputPanel1").Enabled);
            Assert.Equal(Ui.Get<Panel>(desktop, "pnlSeparator").Bottom, text.Top);
        });
        Assert.Equal("LCtrl+LAlt+C", m_Server.Keys);
    }

    [Fact]
    public void TheTextMenuWorksTheRemoteClipboardAndDocument()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            TextBox text = Ui.Get<TextBox>(desktop, "txtText");
            text.Text = "copied";
            Ui.Menu(desktop, "mnuSendClipboard");
            Assert.Equal("copied", m_Server.Clipboard);
            text.Text = "";
            Ui.Menu(desktop, "mnuGetClipboard");
            Assert.Equal("copied", text.Text);

            Ui.Menu(desktop, "mnuPasteAll");
            Assert.Equal("copied", m_Server.Document);
            Ui.Menu(desktop, "mnuSelectAll");
            Assert.True(m_Server.Selected);
            text.Text = "new";
            Ui.Toolbar(desktop, "butSendText");
            Assert.Equal("new", m_Server.Document);
            Ui.Menu(desktop, "mnuCopyAll");
            Assert.Equal("new", m_Server.Clipboard);
            Ui.Menu(desktop, "mnuCutAll");
            Assert.Equal("", m_Server.Document);
            Ui.Menu(desktop, "mnuPasteAll");
            Ui.Menu(desktop, "mnuDeleteAll");
            Assert.Equal("", m_Server.Document);
        });
        // Only two-letter entries are kept. This drops TC and ST, whose entries carry an argument
        // after a colon.
        Assert.Equal(new[] { "GC", "PA", "SA", "YA", "CA", "PA", "DA" }, Array.FindAll(m_Server.Received.ToArray(), c => c.Length == 2));
    }

    [Fact]
    public void DownloadsAreSavedWhereTheUserPicks()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        // This is set before login, so both downloads carry the text: DF as the plain file, and DZ
        // as a zip with one Document.txt entry.
        m_Server.Document = "remote text";
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            Ui.FileDialog("Save As", Path.Combine(folder, "plain.txt"));
            Ui.Menu(desktop, "mnuDownloadFile");
            Ui.FileDialog("Save As", Path.Combine(folder, "zipped.zip"));
            Ui.Menu(desktop, "mnuDownloadZipped");
        });
        Assert.Equal("remote text", File.ReadAllText(Path.Combine(folder, "plain.txt")));
        using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "zipped.zip")))
        using (StreamReader reader = new StreamReader(zip.GetEntry("Document.txt").Open()))
        {
            Assert.Equal("remote text", reader.ReadToEnd());
        }

        Connection connection = new Connection("localhost", Ui.CutShortServer(100, (byte)6, 5, new byte[] { 99, 117, 116, 46, 49 }, (byte)7, 50, new byte[10]), Ui.User, Ui.Password);
        string strShown = "";
        Ui.FileDialog("Save As", Path.Combine(folder, "cut.1"));
        Ui.Message("File Download", text => strShown = text);
        Task cut = Task.Run(() => connection.RequestDesktop("DF", false));
        Ui.Until(() => cut.IsCompleted);
        Ui.Check();
        Assert.Contains("File download failed.", strShown);
    }

    [Fact]
    public void UploadSendsTheFileThatTheUserPicks()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(file, "upload me");
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            Ui.FileDialog("Open", file);
            Ui.Menu(desktop, "mnuUploadFile");
        });
        Assert.Equal(Path.GetFileName(file) + ", 9 bytes", m_Server.Upload);
    }

    [Fact]
    public void TaskManagerIsAskedForAndLockSendsOnlyAndClosesTheDesktop()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            Ui.Menu(desktop, "mnuTaskManager");
            Assert.True(m_Server.TaskManager);
            Ui.Menu(desktop, "mnuLockDesktop");
            Assert.False(desktop.Visible);
        });
        Ui.Until(() => m_Server.Locked);
    }

    [Fact]
    public void TheReportShowsSizeAndCostAndTheTotalGrowsByEachSession()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop => { });
        // Even the first, empty session adds its downloads to the saved total.
        int iTotal = Settings.Load().TotalSize;
        Assert.True(iTotal > 0);
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            Ui.Toolbar(desktop, "butRefresh");
            Ui.When<frmReport>(report =>
            {
                int iSession = report.DownloadedSize;
                // The report's total is the saved total plus this session's downloaded bytes.
                Assert.Equal(iTotal + iSession, report.TotalSize);
                // Sizes show in whole Kb by integer division; for example, 25,600 bytes show as 25
                // Kb.
                Assert.Equal(iSession / 1000 + " Kb", Ui.Get<Label>(report, "lblSessionSize").Text);
                Ui.Get<NumericUpDown>(report, "numCost").Value = 10;
                Ui.Click(report, "butCalculate");
                // Cost is whole Kb times the cost per Mb, over 1000; for example, 25 Kb at 10
                // gives 0.25.
                Assert.Equal(Convert.ToString((iSession / 1000) * 10.0 / 1000), Ui.Get<Label>(report, "lblSessionCost").Text);
                Ui.Click(report, "butReset");
                Assert.Equal("0 Kb", Ui.Get<Label>(report, "lblTotalSize").Text);
            });
            Ui.Menu(desktop, "mnuDownloaded");
            // This refresh comes after the report's reset. The saved total therefore ends between
            // 1 and the earlier total, as asserted below.
            Ui.Toolbar(desktop, "butRefresh");
        });
        Settings settings = Settings.Load();
        // The cost entered in the report is kept in the saved settings.
        Assert.Equal(10.0, settings.CostPerMb);
        Assert.InRange(settings.TotalSize, 1, iTotal);

        int iLastSession = 0;
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            Ui.When<frmReport>(report => iLastSession = report.DownloadedSize);
            Ui.Menu(desktop, "mnuDownloaded");
        });
        // The third session grows the saved total by exactly the size its report showed.
        Assert.Equal(settings.TotalSize + iLastSession, Settings.Load().TotalSize);
    }

    [Fact]
    public void ALargeDesktopScrollsByTrackCursorArrowKeysAndTheSeparator()
    {
        Ui.Login(m_Server, "640x480x16", false, desktop =>
        {
            PictureBox pic = Ui.Get<PictureBox>(desktop, "picDesktop");
            Panel hScroll = Ui.Get<Panel>(desktop, "hScroll");
            Ui.Raise(hScroll, "OnMouseDown", Ui.Mouse(126, 5));
            // In integer arithmetic, -(114 * 412 / 228) is -206. The Right key check below starts
            // from that value.
            Assert.Equal(-(114 * 412 / 228), pic.Left);
            Ui.Raise(Ui.Get<PictureBox>(desktop, "vCursor"), "OnMouseDown", Ui.Mouse(3, 168));
            Assert.Equal(-312, pic.Top);

            Ui.Raise(pic, "OnKeyDown", new KeyEventArgs(Keys.Up));
            // Up moves the picture 46 pixels down, from Top -312 to -266. Right then moves it 30
            // pixels left, from Left -206 to -236.
            Assert.Equal(-(312 - 46), pic.Top);
            Ui.Raise(pic, "OnKeyDown", new KeyEventArgs(Keys.Right));
            Assert.Equal(-(206 + 30), pic.Left);

            Panel separator = Ui.Get<Panel>(desktop, "pnlSeparator");
            // Dragging the separator 38 pixels down, from y 2 to 40, makes the upper panel 220
            // high and puts the separator at Top 220.
            Ui.Raise(separator, "OnMouseDown", Ui.Mouse(10, 2));
            Ui.Raise(separator, "OnMouseMove", Ui.Mouse(10, 40));
            Ui.Raise(separator, "OnMouseUp", Ui.Mouse(10, 40));
            Assert.Equal(220, Ui.Get<Panel>(desktop, "pnlUpper").Height);
            Assert.Equal(220, separator.Top);
            // A move after the release is expected to leave the separator where it is.
            Ui.Raise(separator, "OnMouseMove", Ui.Mouse(10, 90));
            Assert.Equal(220, separator.Top);

            Ui.Raise(separator, "OnMouseDown", Ui.Mouse(10, 2));
            // When dragged far above the top, the separator is expected to stop at Top 40.
            Ui.Raise(separator, "OnMouseMove", Ui.Mouse(10, 24 - 220));
            Ui.Raise(Ui.Get<Panel>(desktop, "vScroll"), "OnMouseDown", Ui.Mouse(3, 20));
            Assert.Equal(40, separator.Top);
        });
    }

    [Fact]
    public void TheTextBoxMenuCopiesCutsPastesAndDeletesWithTheLocalClipboard()
    {
        Ui.Login(m_Server, "240x180x16", false, desktop =>
        {
            TextBox text = Ui.Get<TextBox>(desktop, "txtText");
            ContextMenu menu = Ui.Get<ContextMenu>(desktop, "contextTextbox");
            text.Text = "";
            // With an empty box, Copy is disabled on popup. Once something has been copied, Paste
            // is enabled.
            Ui.Raise(menu, "OnPopup", EventArgs.Empty);
            Assert.False(Ui.Get<MenuItem>(desktop, "mnuTextboxCopy").Enabled);
            text.Text = "word";
            Ui.Menu(desktop, "mnuTextboxCopy");
            Ui.Raise(menu, "OnPopup", EventArgs.Empty);
            Assert.True(Ui.Get<MenuItem>(desktop, "mnuTextboxPaste").Enabled);
            text.Text = "ab";
            text.SelectionStart = 1;
            // Pasting at SelectionStart 1 inserts between the two letters, so "ab" becomes
            // "awordb".
            Ui.Menu(desktop, "mnuTextboxPaste");
            Assert.Equal("awordb", text.Text);
            Ui.Menu(desktop, "mnuTextboxCut");
            Assert.Equal("", text.Text);
            // Cut is expected to empty the box and put all of "awordb" on the system clipboard,
            // read here straight through System.Windows.Forms.Clipboard.
            Assert.Equal("awordb", System.Windows.Forms.Clipboard.GetText());
            text.Text = "gone";
            Ui.Menu(desktop, "mnuTextboxDelete");
            Assert.Equal("", text.Text);
        });
    }
}
