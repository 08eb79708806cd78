/*
 * Drives a desktop-viewing client's exchanges with a server, opening a new TCP connection for each
 * request. The constructor only records the credentials and address. Each RequestDesktop call
 * sends a text header built from the session id and the size, color and orientation fields,
 * optionally sends a file, and then reads typed sub-packets. These replace the session id, desktop
 * bitmap, overlay or text, or save a downloaded file. OpenSession is meant to run first so the
 * server can hand back a session id, which later headers use and EncodeString and DecodeString use
 * as their key.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;

namespace J_Desktop
{
	public class Connection : IDisposable
	{
		/// <summary>
		/// One buffer per instance, handed to every Packet this instance creates, so requests on
		/// one instance share it.
		/// </summary>
		private const Int32 BUFFER_SIZE = 8 * 1024;
		private byte[] m_Buffer;

		/// <summary>
		/// Replaced by each full-desktop packet, and the overlay is then drawn onto it; Dispose
		/// releases it.
		/// </summary>
		public Bitmap DesktopImage;
		public Bitmap OverlapImage;
		public Point OverlapPosition;
		/// <summary>
		/// These four values go into every request header through MakeSendHeader, so set them
		/// before calling RequestDesktop.
		/// </summary>
		public Size DesktopSize;
		public Size ServerResize;
		public Int32 Colors;
		public bool Landscape;
		public String Text;
		/// <summary>
		/// Running total of Packet.TotalSize over all replies; nothing here resets it.
		/// </summary>
		public Int32 DownloadedSize;

		private string m_strAddress;
		private Int32 m_iPort;

		private string m_strUsername;
		private string m_strPassword;
		private string m_strSessionID;

		/// <summary>
		/// Resolved once by OpenConnection and reused; Login does not clear it, so a later address
		/// change has no effect once it is set.
		/// </summary>
		private EndPoint m_endPoint;

		/// <summary>
		/// Only stores the arguments; no connection is made until a request is sent.
		/// </summary>
		public Connection(String strAddress, Int32 iPort, String strUsername, String strPassword)
		{
			m_Buffer = new byte[BUFFER_SIZE];
			Login(strUsername, strPassword, strAddress, iPort);
		}

		public void Dispose()
		{
			if (DesktopImage != null)
			{
				DesktopImage.Dispose();
				DesktopImage = null;
			}

			if (OverlapImage != null)
			{
				OverlapImage.Dispose();
				OverlapImage = null;
			}
		}

		/// <summary>
		/// Resets the session id to a fixed placeholder and sends the credentials, expecting a type
		/// 1 packet in the reply to carry the real id.
		/// </summary>
		public void OpenSession()
		{
			m_strSessionID = "00000000";
			string strSend = String.Format("OS:{0}/{1}", m_strUsername, m_strPassword);
			RequestDesktop(strSend, false);
		}

		public void RequestDesktop(String strSend, bool bSendOnly)
		{
			RequestDesktop(strSend, null, bSendOnly);
		}

		public void RequestDesktop(String strSend, String strFileToSend, bool bSendOnly)
		{
			bool bSuccess = false;
			string strSavedFilename = "";
			Socket myConnection = OpenConnection();
			if (myConnection == null) throw new Exception("Failed connection");

			Packet myPacket = new Packet(myConnection, m_Buffer, BUFFER_SIZE);

			String strSendHeader = MakeSendHeader(strSend);

			if (!myPacket.SendString(strSendHeader)) throw new Exception("Failed sending data");
			if (strFileToSend != null)
			{
				myPacket.SendFile(strFileToSend);
			}

			if (!bSendOnly)
			{
				// The previous overlay is dropped first, so a reply without a type 4 packet leaves
				// OverlapImage null and DoOverlapImage draws nothing.
				if (OverlapImage != null)
				{
					OverlapImage.Dispose();
					OverlapImage = null;
				}

				myPacket.OpenParentPacket();
				while (myPacket.ParentPacketHasData)
				{
					byte bPacketType = myPacket.ReadBytePacket();
					switch (bPacketType)
					{
						// The new id is used by every later header and by EncodeString and
						// DecodeString.
						case 1 :
							// SessionID
							m_strSessionID = myPacket.ReadStringPacket();
							break;
						case 2 :
							// Error message
							String strMsg = myPacket.ReadStringPacket();
							MessageBox.Show(strMsg, "Server error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
							break;
						case 3 :
							// Full-size desktop
							Stream streamImage = myPacket.ReadStreamPacket();
							if (DesktopImage != null)
							{
								DesktopImage.Dispose();
								DesktopImage = null;
							}
							DesktopImage = new Bitmap(streamImage);
							streamImage.Close();
							bSuccess = true;
							break;
						case 4 :
							// Overlap image
							Stream streamOverlap = myPacket.ReadStreamPacket();
							OverlapImage = new Bitmap(streamOverlap);
							streamOverlap.Close();
							bSuccess = true;
							break;
						case 5 :
							// Text
							Text = myPacket.ReadStringPacket();
							break;
						case 6 :
							// Download file name
							strSavedFilename = myPacket.ReadStringPacket();
							break;
						case 7 :
							// File content
							Cursor.Current = Cursors.Default;
							SaveFileDialog dlg = new SaveFileDialog();
							dlg.FileName = strSavedFilename+".txt";
							dlg.Filter = "All files (*.*)|*.*";
							try
							{
								if (dlg.ShowDialog() == DialogResult.OK)
								{
									using (FileStream stream = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write, FileShare.Write))
									{
										myPacket.ReadStreamPacket(stream);
									}
								} else {
									// On cancel the content is skipped instead, so the loop's next
									// ReadBytePacket starts after this file's data.
									myPacket.Skip();
								}
							}
							catch
							{
								MessageBox.Show("File download failed.", "File Download", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
							}
							Cursor.Current = Cursors.WaitCursor;
							break;
						// Type 0 and any unlisted type are ignored without reading further
						// content.
						case 0 :
							break;
					}
				}

				DownloadedSize += myPacket.TotalSize;

				// Only types 3 and 4 set success, so a reply with just a session id or text throws
				// here.
				if (!bSuccess) throw new Exception("Failed to retrieve desktop");

				DoOverlapImage();
			}

			CloseConnection(myConnection);
		}

		private Socket OpenConnection()
		{
			Socket newConnection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			if (m_endPoint == null)
			{
				IPAddress ipAddress = null;
				try
				{
					// The first resolved address is used; a failure is swallowed and the string is
					// then tried as a literal IP address.
					IPHostEntry hostEntry = Dns.Resolve(m_strAddress);
					ipAddress = hostEntry.AddressList[0];
				}
				catch { }

				if (ipAddress == null)
				{
					try
					{
						ipAddress = IPAddress.Parse(m_strAddress);
					}
					catch { }
				}

				if (ipAddress == null)
				{
					MessageBox.Show("Host not found.", "Open Connection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					newConnection.Close();
					// RequestDesktop turns this null into a "Failed connection" exception after
					// the message box.
					return null;
				}

				m_endPoint = new IPEndPoint(ipAddress, m_iPort);
			}

			newConnection.Connect(m_endPoint);

			return newConnection;
		}

		private void CloseConnection(Socket socket)
		{
			socket.Close();
		}

		private String MakeSendHeader(String strSend)
		{
			// The result has the form "J-D:<session>#W<w><rw>H<h><rh>C<colors>O<0 or
			// 1>#<payload>#". Each value goes through IntToHex with a width of 3, except
			// Landscape, which uses width 1.
			String strHead = "W" + Packet.IntToHex(DesktopSize.Width, 3) + Packet.IntToHex(ServerResize.Width, 3) + "H" + Packet.IntToHex(DesktopSize.Height, 3) + Packet.IntToHex(ServerResize.Height, 3) + "C" + Packet.IntToHex(Colors, 3) + "O" + Packet.IntToHex((Landscape?1:0), 1);
			return "J-D:" + m_strSessionID + "#" + strHead + "#" + strSend + "#";
		}

		public void Login(String strUsername, String strPassword, String strAddress, Int32 iPort)
		{
			m_strUsername = strUsername;
			m_strPassword = strPassword;

			m_strAddress = strAddress;
			m_iPort = iPort;
		}

		public void Close()
		{
		}

		private void DoOverlapImage()
		{
			if (OverlapImage == null)
			{
				return;
			}
			
			Color clr_mask = Color.FromArgb(255, 0, 255);
			ImageAttributes att = new ImageAttributes();
			// Setting both ends of the color key to magenta makes magenta overlay pixels
			// transparent.
			att.SetColorKey(clr_mask, clr_mask);

			Graphics g_desktop = Graphics.FromImage(DesktopImage);

			// The overlay is stretched over the whole desktop bitmap and then disposed, so
			// OverlapImage is null once the merge is done.
			g_desktop.DrawImage(OverlapImage,
				new Rectangle(0, 0, DesktopImage.Width, DesktopImage.Height),
				0,0,OverlapImage.Width, OverlapImage.Height,
				GraphicsUnit.Pixel , att);
			OverlapImage.Dispose();
			OverlapImage = null;

			g_desktop.Dispose();
			att.Dispose();
		}

		/// <summary>
		/// Reverses EncodeString: each pair of hex digits is XORed with the key byte at offset i
		/// mod (id length − 1). With id "1A2B3C4D" the offsets are 0, 2, 4, 6, then 8 mod 7 = 1.
		/// Odd-length input throws in Substring, and an id of length 1 divides by zero.
		/// </summary>
		public string DecodeString(string strEncodedText)
		{
			string strPlainText = "";
			if (strEncodedText.Length > 0)
			{
				Int32 idSessionLen = m_strSessionID.Length - 1;
				for (int i = 0; i < strEncodedText.Length; i = i + 2)
				{
					int keygen = Int32.Parse(m_strSessionID.Substring(i % idSessionLen, 2), System.Globalization.NumberStyles.HexNumber);

					char c = (char)(Int32.Parse(strEncodedText.Substring(i, 2), System.Globalization.NumberStyles.HexNumber) ^ keygen);

					strPlainText = strPlainText + c;
				}
			}
			return strPlainText;
		}

		/// <summary>
		/// Each char keeps only its low 8 bits, is XORed with the key byte read at offset 2i mod
		/// (id length − 1), and becomes two hex digits. With id "1A2B3C4D", 'A' (65) XOR 0x1A (26)
		/// = 91, written as "5B".
		/// </summary>
		public string EncodeString(string strText)
		{
			string strEncoded = "";
			if (strText.Length > 0)
			{
				Int32 idSessionLen = m_strSessionID.Length - 1;
				for (int i = 0; i < strText.Length; i++)
				{
					int keygen = Int32.Parse(m_strSessionID.Substring((i * 2) % idSessionLen, 2), System.Globalization.NumberStyles.HexNumber);

					byte bEncoded = (byte)((byte)strText[i] ^ keygen);
					strEncoded = strEncoded + bEncoded.ToString("X2");
				}
			}
			return strEncoded;
		}

	}
}
