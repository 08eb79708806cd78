// Stand-in for the desktop server, the PC program that the Pocket PC client connects to, and for
// the discovery web service (General.asmx) that tells the client where that PC is. Both are
// outside programs that can't be had here. This stand-in speaks the client's protocol on a
// loopback port and keeps a small desktop of its own: a document, a clipboard and what it has
// received, drawn fresh at the size each request asks for. It prints every request it gets.
//
// Start: mono DesktopServer.exe PORT USER PASSWORD UPLOADFOLDER [DISCOVERYPORT EMAIL EMAILPASSWORD]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;

namespace DesktopServerStandIn
{
    public class DesktopServer
    {
        public string SessionId = "";
        public string Document = "";
        public string Clipboard = "";
        public bool Selected;
        public bool Locked;
        public bool TaskManager;
        public string Keys = "";
        public string Window = "";
        public string Upload = "";
        /// <summary>The last request's W, H, C and O fields as received.</summary>
        public string Header = "";
        /// <summary>Every command as received, in order.</summary>
        public List<string> Received = new List<string>();
        /// <summary>Every discovery request line, with its Connection header.</summary>
        public List<string> Discovery = new List<string>();
        /// <summary>Clicks and drags as "LC 320,10" or "DD 10,20 50,60", in server coordinates.</summary>
        public List<string> Marks = new List<string>();

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly TcpListener m_Listener;
        private TcpListener m_Discovery;
        private readonly string m_strUser, m_strPassword, m_strFolder;
        private string m_strEmail, m_strEmailPassword;
        private readonly Random m_Random = new Random();

        public DesktopServer(int iPort, string strUser, string strPassword, string strFolder)
        {
            m_strUser = strUser;
            m_strPassword = strPassword;
            m_strFolder = strFolder;
            m_Listener = Listen(iPort, ServeDesktop);
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        /// <summary>Answers RetrieveIP with this server's address for one e-mail and password.</summary>
        public int StartDiscovery(int iPort, string strEmail, string strPassword)
        {
            m_strEmail = strEmail;
            m_strEmailPassword = strPassword;
            m_Discovery = Listen(iPort, ServeDiscovery);
            return ((IPEndPoint)m_Discovery.LocalEndpoint).Port;
        }

        public void Stop()
        {
            m_Listener.Stop();
            if (m_Discovery != null) m_Discovery.Stop();
        }

        private static TcpListener Listen(int iPort, Action<NetworkStream> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            Thread thread = new Thread(delegate()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (SocketException) { return; }
                    catch (ObjectDisposedException) { return; }
                    try
                    {
                        using (client)
                        using (NetworkStream stream = client.GetStream()) serve(stream);
                    }
                    catch (Exception ex) { Console.WriteLine("failed: " + ex.Message); }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        // "J-D:" session "#" W www sss H hhh sss C ccc O o "#" command "#", then for SF the file.
        private void ServeDesktop(NetworkStream stream)
        {
            StringBuilder request = new StringBuilder();
            for (int iHashes = 0; iHashes < 3; )
            {
                int b = stream.ReadByte();
                if (b < 0) throw new IOException("request cut short");
                if (b == '#') iHashes++;
                request.Append((char)b);
            }
            string[] parts = request.ToString().Split('#');
            string strSession = parts[0].Substring(4), head = parts[1], strCommand = parts[2];
            Console.WriteLine("{0} {1} {2}", strSession, head, strCommand.StartsWith("OS:") ? "OS:" + strCommand.Split('/')[0].Substring(3) + "/***" : strCommand);
            byte[] upload = strCommand.StartsWith("SF:") ? ReadExactly(stream, BitConverter.ToInt32(ReadExactly(stream, 4), 0)) : null;

            Size size = new Size(Hex(head, 1), Hex(head, 8));
            View view = new View(size, new Size(Hex(head, 4), Hex(head, 11)), Hex(head, 15), head[19] == '1');
            MemoryStream answer = new MemoryStream();
            lock (this)
            {
                Header = head;
                if (!Handle(strSession, strCommand, upload, view, answer)) return;
            }
            stream.Write(BitConverter.GetBytes((int)answer.Length), 0, 4);
            answer.WriteTo(stream);
        }

        private class View
        {
            public Size Size, Home;
            public int Colors;
            public bool Landscape;
            public View(Size size, Size home, int iColors, bool bLandscape)
            {
                Size = size; Home = home; Colors = iColors; Landscape = bLandscape;
            }
        }

        /// <summary>Acts on one command and writes its answer; false for send-only (SS).</summary>
        private bool Handle(string strSession, string strCommand, byte[] upload, View view, MemoryStream answer)
        {
            if (strCommand.StartsWith("OS:"))
            {
                if (strCommand.Substring(3) != m_strUser + "/" + m_strPassword)
                {
                    Item(answer, 2, Latin1.GetBytes("Wrong user name or password."));
                    return true;
                }
                SessionId = m_Random.Next().ToString("x8");
                Item(answer, 1, Latin1.GetBytes(SessionId));
                Item(answer, 3, Png(Render(view)));
                return true;
            }
            if (strSession != SessionId)
            {
                Item(answer, 2, Latin1.GetBytes("No such session: log in again."));
                return true;
            }
            string code = strCommand.Length < 2 ? strCommand : strCommand.Substring(0, 2);
            string arg = strCommand.Length > 3 ? strCommand.Substring(3) : "";
            bool bMark = code == "LC" || code == "RC" || code == "DC" || code == "DD";
            Bitmap before = bMark ? Render(view) : null;
            Received.Add(strCommand);
            switch (code)
            {
                case "LC": case "RC": case "DC":
                    Marks.Add(code + " " + Point(arg, 0));
                    break;
                case "DD":
                    Marks.Add(code + " " + Point(arg, 0) + " " + Point(arg, 6));
                    break;
                case "ST":
                    Document = (Selected ? "" : Document) + Decode(arg);
                    Selected = false;
                    break;
                case "TC": Clipboard = Decode(arg); break;
                case "GC": Item(answer, 5, Latin1.GetBytes(Clipboard)); break;
                case "SA": Selected = true; break;
                case "YA": Clipboard = Document; break;
                case "CA": Clipboard = Document; Document = ""; Selected = false; break;
                case "DA": Document = ""; Selected = false; break;
                case "PA":
                    Document = (Selected ? "" : Document) + Clipboard;
                    Selected = false;
                    break;
                case "KS": Keys = arg; break;
                case "TM": TaskManager = true; break;
                case "WC": Window = arg; break;
                case "DF":
                    Item(answer, 6, Latin1.GetBytes("Document"));
                    Item(answer, 7, Latin1.GetBytes(Document));
                    break;
                case "DZ":
                    Item(answer, 6, Latin1.GetBytes("Document.zip"));
                    Item(answer, 7, Zip("Document.txt", Latin1.GetBytes(Document)));
                    break;
                case "SF":
                    string strName = Path.GetFileName(arg);
                    File.WriteAllBytes(Path.Combine(m_strFolder, strName), upload);
                    Upload = string.Format("{0}, {1} bytes", strName, upload.Length);
                    break;
                case "SS":
                    Locked = true;
                    Console.WriteLine("desktop locked");
                    return false;
            }
            Bitmap after = Render(view);
            if (before != null) Item(answer, 4, Png(Overlap(before, after)));
            else Item(answer, 3, Png(after));
            return true;
        }

        private static void Item(MemoryStream answer, byte bType, byte[] data)
        {
            answer.WriteByte(bType);
            answer.Write(BitConverter.GetBytes(data.Length), 0, 4);
            answer.Write(data, 0, data.Length);
        }

        private static int Hex(string str, int iStart)
        {
            return Convert.ToInt32(str.Substring(iStart, 3), 16);
        }

        private static string Point(string str, int iStart)
        {
            return Hex(str, iStart) + "," + Hex(str, iStart + 3);
        }

        /// <summary>Undoes the client's text encoding: each character XOR a byte of the session id.</summary>
        private string Decode(string strHex)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < strHex.Length / 2; i++)
            {
                int key = Convert.ToInt32(SessionId.Substring((i * 2) % (SessionId.Length - 1), 2), 16);
                text.Append((char)(Convert.ToInt32(strHex.Substring(i * 2, 2), 16) ^ key));
            }
            return text.ToString();
        }

        private static byte[] ReadExactly(Stream stream, int iLength)
        {
            byte[] data = new byte[iLength];
            for (int iRead = 0; iRead < iLength; )
            {
                int n = stream.Read(data, iRead, iLength - iRead);
                if (n <= 0) throw new IOException("request cut short");
                iRead += n;
            }
            return data;
        }

        private static byte[] Zip(string strName, byte[] content)
        {
            MemoryStream zipped = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
            using (Stream entry = zip.CreateEntry(strName).Open())
            {
                entry.Write(content, 0, content.Length);
            }
            return zipped.ToArray();
        }

        private static byte[] Png(Bitmap bmp)
        {
            MemoryStream png = new MemoryStream();
            bmp.Save(png, ImageFormat.Png);
            bmp.Dispose();
            return png.ToArray();
        }

        /// <summary>
        /// The desktop in server coordinates, turned a quarter turn anticlockwise for landscape,
        /// as the client turns taps back.
        /// </summary>
        private Bitmap Render(View view)
        {
            int w = view.Size.Width, h = view.Size.Height;
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 7f))
            {
                g.Clear(Locked ? Color.DimGray : Color.Teal);
                StringBuilder status = new StringBuilder();
                status.AppendFormat("Session {0}: {1}x{2}, {3} colours{4}\n", SessionId, w, h, view.Colors, view.Landscape ? ", landscape" : "");
                status.AppendFormat("Home resolution: {0}\n", view.Home.Width == 0 ? "No Change" : view.Home.Width + "x" + view.Home.Height);
                if (Received.Count > 0) status.AppendFormat("Received: {0}\n", Received[Received.Count - 1]);
                if (Keys != "") status.AppendFormat("Keys: {0}\n", Keys);
                if (Clipboard != "") status.AppendFormat("Clipboard: {0}\n", Clipboard);
                if (Upload != "") status.AppendFormat("Uploaded: {0}\n", Upload);
                if (TaskManager) status.Append("Task Manager open\n");
                if (Window != "") status.AppendFormat("Window: {0}\n", Window);
                if (Locked) status.Append("Locked\n");
                g.DrawString(status.ToString(), font, Brushes.White, 2, 2);

                Rectangle doc = new Rectangle(4, h / 2, w - 8, h / 2 - 4);
                g.FillRectangle(Brushes.Navy, doc.X, doc.Y - 12, doc.Width, 12);
                g.DrawString("Document", font, Brushes.White, doc.X + 2, doc.Y - 12);
                g.FillRectangle(Selected ? Brushes.LightSkyBlue : Brushes.White, doc);
                g.DrawString(Document + "|", font, Brushes.Black, doc);

                foreach (string strMark in Marks)
                {
                    string[] p = strMark.Split(' ', ',');
                    int x = int.Parse(p[1]), y = int.Parse(p[2]);
                    switch (p[0])
                    {
                        case "LC": g.DrawLine(Pens.Black, x - 4, y, x + 4, y); g.DrawLine(Pens.Black, x, y - 4, x, y + 4); break;
                        case "RC": g.DrawRectangle(Pens.Red, x - 3, y - 3, 6, 6); break;
                        case "DC": g.DrawEllipse(Pens.Yellow, x - 4, y - 4, 8, 8); g.DrawEllipse(Pens.Yellow, x - 2, y - 2, 4, 4); break;
                        case "DD":
                            g.DrawLine(Pens.Orange, x, y, int.Parse(p[3]), int.Parse(p[4]));
                            g.FillEllipse(Brushes.Orange, int.Parse(p[3]) - 2, int.Parse(p[4]) - 2, 5, 5);
                            break;
                    }
                }
            }
            if (view.Landscape) bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
            return bmp;
        }

        /// <summary>The new desktop with every pixel that did not change made magenta.</summary>
        private static Bitmap Overlap(Bitmap before, Bitmap after)
        {
            Rectangle r = new Rectangle(0, 0, after.Width, after.Height);
            BitmapData a = before.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData b = after.LockBits(r, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            int[] pa = new int[r.Width * r.Height], pb = new int[r.Width * r.Height];
            Marshal.Copy(a.Scan0, pa, 0, pa.Length);
            Marshal.Copy(b.Scan0, pb, 0, pb.Length);
            int magenta = Color.FromArgb(255, 0, 255).ToArgb();
            for (int i = 0; i < pb.Length; i++) if (pa[i] == pb[i]) pb[i] = magenta;
            Marshal.Copy(pb, 0, b.Scan0, pb.Length);
            after.UnlockBits(b);
            before.UnlockBits(a);
            before.Dispose();
            return after;
        }

        // A SOAP request for RetrieveIP, usually through the client's http_proxy.
        private void ServeDiscovery(NetworkStream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) throw new IOException("request cut short");
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            int iLength = 0;
            string strConnection = "";
            foreach (string line in lines)
            {
                string[] pair = line.Split(new char[] { ':' }, 2);
                string name = pair[0].Trim().ToLowerInvariant();
                if (name == "content-length") iLength = int.Parse(pair[1].Trim());
                if (name == "connection" || name == "proxy-connection") strConnection = line;
                if (name == "expect") stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
            }
            string strLog = lines[0] + (strConnection != "" ? " (" + strConnection + ")" : "");
            Console.WriteLine("HTTP: " + strLog);

            XmlDocument request = new XmlDocument();
            request.LoadXml(Encoding.UTF8.GetString(ReadExactly(stream, iLength)));
            XmlNode email = request.SelectSingleNode("//*[local-name()='strEmail']");
            XmlNode password = request.SelectSingleNode("//*[local-name()='strPassword']");
            string strBody, strStatus = "200 OK";
            if (email != null && password != null && email.ParentNode.LocalName == "RetrieveIP"
                && email.InnerText == m_strEmail && password.InnerText == m_strEmailPassword)
            {
                strBody = string.Format("<RetrieveIPResponse xmlns=\"{0}\"><RetrieveIPResult>{1}</RetrieveIPResult></RetrieveIPResponse>",
                    email.ParentNode.NamespaceURI, ((IPEndPoint)m_Listener.LocalEndpoint).Address);
            }
            else
            {
                strStatus = "500 Internal Server Error";
                strBody = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown e-mail or password.</faultstring></soap:Fault>";
            }
            lock (this) Discovery.Add(strLog);
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + strBody + "</soap:Body></soap:Envelope>");
            byte[] answer = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", strStatus, body.Length));
            stream.Write(answer, 0, answer.Length);
            stream.Write(body, 0, body.Length);
        }

        public static int Main(string[] args)
        {
            if (args.Length != 4 && args.Length != 7)
            {
                Console.WriteLine("usage: DesktopServer.exe PORT USER PASSWORD UPLOADFOLDER [DISCOVERYPORT EMAIL EMAILPASSWORD]");
                return 2;
            }
            DesktopServer server = new DesktopServer(int.Parse(args[0]), args[1], args[2], args[3]);
            Console.WriteLine("Desktop server stand-in on 127.0.0.1:{0}", server.Port);
            if (args.Length == 7)
            {
                Console.WriteLine("Discovery service stand-in on 127.0.0.1:{0}", server.StartDiscovery(int.Parse(args[4]), args[5], args[6]));
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
