using System;
using System.Reflection;
using System.Threading.Tasks;
using J_Desktop;
using Xunit;

public class ProtocolTests
{
    [Fact]
    public void TextIsEncodedWithTheSessionIdsBytesWrappingAfterSevenDigits()
    {
        Connection connection = new Connection("localhost", 1, Ui.User, Ui.Password);
        // The encoding is keyed on the private m_strSessionID, so the test sets it directly.
        typeof(Connection).GetField("m_strSessionID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connection, "01234567");
        // Keys 01, 23, 45, 67, then 12 from position 8 % 7 = 1.
        Assert.Equal("4062042653", connection.EncodeString("AAAAA"));
        Assert.Equal("AAAAA", connection.DecodeString("4062042653"));
        Assert.Equal("", connection.EncodeString(""));
    }

    [Fact]
    public void AnAnswerWithoutADesktopImageFailsAfterShowingTheServersMessage()
    {
        var server = Ui.Server();
        Connection connection = new Connection("localhost", server.Port, Ui.User, Ui.Password);
        connection.DesktopSize = new System.Drawing.Size(240, 180);
        connection.OpenSession();
        Assert.NotNull(connection.DesktopImage);
        // Changing the server's session ID after OpenSession makes the next request refer to an
        // unknown session.
        server.SessionId = "ffffffff";
        string strShown = "";
        Ui.Message("Server error", text => strShown = text);
        Exception ex = Assert.Throws<Exception>(() => connection.RequestDesktop("RD", false));
        Ui.Check();
        Assert.Equal("Failed to retrieve desktop", ex.Message);
        Assert.Contains("No such session", strShown);
        server.Stop();

        // This server announces 100 bytes but sends only a byte, an int and ten zero bytes, then
        // closes. The request runs on a task while Ui.Until pumps messages, and the task's
        // AggregateException wraps the real exception.
        connection = new Connection("localhost", Ui.CutShortServer(100, (byte)3, 50, new byte[10]), Ui.User, Ui.Password);
        Task cut = Task.Run(() => connection.RequestDesktop("RD", false));
        Ui.Until(() => cut.IsCompleted);
        Assert.Equal("Connection closed", cut.Exception.InnerException.Message);
    }
}
