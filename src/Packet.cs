/*
 * Reads and writes length-prefixed values over a connected socket, using one caller-supplied byte
 * buffer for every receive and every send chunk. Integers and sizes travel as 4-byte little-endian
 * values, and strings, streams and files travel as a 4-byte length followed by that many raw
 * bytes, one byte per character. OpenParentPacket reads an outer length, and after that each Read
 * call adds its header and body bytes to m_ReadSize, so ParentPacketHasData can tell when the
 * outer packet is used up. Callers must read fields in the same order the sender wrote them,
 * because nothing on the wire marks a field's type.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace J_Desktop
{
    public class Packet
    {
        private Socket m_Socket;

        /// <summary>
        /// Scratch space for every receive and send; each call overwrites it, so its contents hold
        /// only until the next call.
        /// </summary>
        private byte[] m_Buffer;
        /// <summary>
        /// Receives and file reads never ask for more than this many bytes per chunk, so it must
        /// not exceed m_Buffer.Length.
        /// </summary>
        private int m_BufferSize;

        /// <summary>
        /// Declared size of the outer packet, read by OpenParentPacket.
        /// </summary>
        private int m_TotalSize;
        /// <summary>
        /// Bytes consumed since OpenParentPacket, counting each field's 4-byte length header as
        /// well as its body.
        /// </summary>
        private int m_ReadSize;

        public Packet(Socket socket, byte[] buffer, int bufferSize)
        {
            m_Socket = socket;
            m_Buffer = buffer;
            m_BufferSize = bufferSize;
            m_TotalSize = 0;
        }

        public bool ParentPacketHasData
        {
            get
            {
                // For a parent of size 13 holding an int and the string "hello", ReadIntPacket
                // adds 4 and ReadStringPacket adds 4 + 5, which makes 13, so this turns false.
                return m_ReadSize < m_TotalSize;
            }
        }

        public int TotalSize
        {
            get
            {
                return m_TotalSize;
            }
        }

        public void OpenParentPacket()
        {
            // GetPacketSize adds its own 4 header bytes to m_ReadSize, so the reset has to follow
            // it; the outer length then counts only the nested fields.
            m_TotalSize = GetPacketSize();
            m_ReadSize = 0;
        }

        public int ReadIntPacket()
        {
            //Get int value
            int iPacketSize = m_Socket.Receive(m_Buffer, 0, 4, SocketFlags.None);

            if (iPacketSize < 4)
            {
                throw new Exception("Failed to get packet size");
            }

            m_ReadSize += iPacketSize;
            // Decoded little-endian: bytes 2C 01 00 00 give 300.
            return BufferToInt(m_Buffer);
        }

        public int ReadShortPacket()
        {
            //Get short value
            int iPacketSize = m_Socket.Receive(m_Buffer, 0, 2, SocketFlags.None);

            if (iPacketSize < 2)
            {
                throw new Exception("Failed to get packet size");
            }

            m_ReadSize += iPacketSize;
            // The result is unsigned: bytes FF FF give 65535, not -1.
            return BufferToShort(m_Buffer);
        }

        public byte ReadBytePacket()
        {
            //Get byte value
            int iPacketSize = m_Socket.Receive(m_Buffer, 0, 1, SocketFlags.None);

            if (iPacketSize < 1)
            {
                throw new Exception("Failed to get packet size");
            }

            m_ReadSize += iPacketSize;
            return m_Buffer[0];
        }

        public MemoryStream ReadStreamPacket()
        {
            MemoryStream sm = new MemoryStream();
            int iTotalSize = GetPacketSize();

            // The body is counted before any of it arrives, so a read that throws partway still
            // leaves m_ReadSize as if the field had been read in full.
            m_ReadSize += iTotalSize;

            while (iTotalSize > 0)
            {
                // Each receive asks for at most the bytes still due, so a 10000-byte body with a
                // 4096-byte chunk size takes at least three calls, and none of them reads into the
                // next field.
                int p = m_Socket.Receive(m_Buffer, 0,
                    Math.Min(iTotalSize, m_BufferSize), SocketFlags.None);
                // Receive returns 0 once the peer has shut down the connection, and looping on
                // that would never finish.
                if (p == 0) throw new Exception("Connection closed");
                sm.Write(m_Buffer, 0, p);
                iTotalSize -= p;
            }

            // After the writes the stream's position sits at its end, so a caller must rewind it
            // before reading.
            return sm;
        }

        public void ReadStreamPacket(FileStream stream)
        {
            int iTotalSize = GetPacketSize();

            // The form gets the full body size, and after each chunk it gets the count of bytes
            // still to come.
            frmProgress frmProgress = new frmProgress("Downloading",
                stream.Name, iTotalSize);
            frmProgress.Show();
            frmProgress.Refresh();
            try
            {
                m_ReadSize += iTotalSize;

                while (iTotalSize > 0)
                {
                    int p = m_Socket.Receive(m_Buffer, 0,
                        Math.Min(iTotalSize, m_BufferSize), SocketFlags.None);
                    if (p == 0) throw new Exception("Connection closed");
                    stream.Write(m_Buffer, 0, p);
                    iTotalSize -= p;

                    frmProgress.UpdateProgress(iTotalSize);
                }
            }
            finally
            {
                // The form is hidden even when a receive or a write throws.
                frmProgress.Hide();
            }
        }

        /// <summary>
        /// Reads a length-prefixed field and discards its body, so that the next read starts on the
        /// following field.
        /// </summary>
        public void Skip()
        {
            int iTotalSize = GetPacketSize();

            m_ReadSize += iTotalSize;

            while (iTotalSize > 0)
            {
                int p = m_Socket.Receive(m_Buffer, 0,
                    Math.Min(iTotalSize, m_BufferSize), SocketFlags.None);
                if (p == 0) throw new Exception("Connection closed");
                iTotalSize -= p;
            }
        }

        public int GetPacketSize()
        {
            //Get int packet size
            int iPacketSize = m_Socket.Receive(m_Buffer, 0, 4, SocketFlags.None);

            if (iPacketSize < 4)
            {
                throw new Exception("Failed to get packet size");
            }

            m_ReadSize += iPacketSize;

            return BufferToInt(m_Buffer);
        }

        public string ReadStringPacket()
        {
            //Get text packet size
            StringBuilder strBuilder;
            int iTotalSize = GetPacketSize();

            strBuilder = new StringBuilder(iTotalSize + 1);

            m_ReadSize += iTotalSize;

            while (iTotalSize > 0)
            {
                int p = m_Socket.Receive(m_Buffer, 0,
                    Math.Min(iTotalSize, m_BufferSize), SocketFlags.None);
                if (p == 0) throw new Exception("Connection closed");
                for (int i = 0; i < p; i++)
                {
                    // Convert.ToChar on a byte gives the character with the same code (0–255), so
                    // bytes map one to one and no UTF-8 decoding takes place.
                    strBuilder.Append(Convert.ToChar(m_Buffer[i]));
                }
                iTotalSize -= p;
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Sends the raw bytes only, with no length prefix, and returns false if Send reports fewer
        /// bytes than were given.
        /// </summary>
        public bool SendString(string strSend)
        {
            //Send as a string
            byte[] output = StringToByte(strSend);

            int p = m_Socket.Send(output);
            if (p < output.Length)
            {
                return false;
            }

            return true;
        }
        public bool SendFile(string strFile)
        {

            using (FileStream f = File.OpenRead(strFile))
            {
                //Close weirdness
                Thread.Sleep(1000);

                int iReadSize;

                //Send the file length with the to packet
                byte[] lengthPacket = IntToBuffer(Convert.ToInt32(f.Length));
                // The 4-byte little-endian header matches what GetPacketSize reads; if it goes out
                // short, the method returns false before any file bytes are sent.
                int p = m_Socket.Send(lengthPacket, 0, 4, SocketFlags.None);
                if (p < 4)
                {
                    return false;
                }

                frmProgress frmProgress = new frmProgress("Uploading", strFile,
                    Convert.ToInt32(f.Length));
                frmProgress.Show();
                try
                {
                    frmProgress.Refresh();
                    //Send all the bytes
                    while (f.Position < f.Length)
                    {
                        // Reads up to one chunk from the file, and the loop ends when the file
                        // position reaches its length.
                        iReadSize = f.Read(m_Buffer, 0, m_BufferSize);
                        p = m_Socket.Send(m_Buffer, 0, iReadSize, SocketFlags.None);
                        if (p < iReadSize)
                        {
                            // Leaving here still runs the finally block, which hides the form, and
                            // the using block, which closes the file.
                            return false;
                        }

                        frmProgress.UpdateProgress(Convert.ToInt32(f.Length - f.Position));
                    }
                }
                finally
                {
                    frmProgress.Hide();
                }
            }


            return true;
        }

        /// <summary>
        /// Inverse of BufferToInt: 300 becomes 2C 01 00 00.
        /// </summary>
        private static byte[] IntToBuffer(int i)
        {
            byte[] buffer = new byte[4];

            buffer[0] = (byte)(i & 0xFF);
            buffer[1] = (byte)((i >> 8) & 0xFF);
            buffer[2] = (byte)((i >> 16) & 0xFF);
            buffer[3] = (byte)((i >> 24) & 0xFF);

            return buffer;
        }

        /// <summary>
        /// Keeps only the low byte of each character, so characters above 255 lose their high bits.
        /// </summary>
        public static byte[] StringToByte(string strText)
        {
            byte[] arrBytes = new byte[strText.Length];

            for (int i = 0; i < strText.Length; i++)
            {
                arrBytes[i] = (byte)strText[i];
            }

            return arrBytes;
        }

        public static int BufferToInt(byte[] buffer)
        {
            // A top byte of 0x80 or above makes the result negative; FF FF FF FF gives -1, and a
            // size read that way skips the body loops.
            return buffer[0] + (buffer[1] << 8) + (buffer[2] << 16) + (buffer[3] << 24);
        }

        public static int BufferToShort(byte[] buffer)
        {
            return buffer[0] + (buffer[1] << 8);
        }

        /// <summary>
        /// Pads lowercase hex to iLen digits, so (255, 4) gives "00ff". If the hex is longer than
        /// iLen, the string constructor throws ArgumentOutOfRangeException, and a negative iNum
        /// gives eight digits, such as "ffffffff" for -1.
        /// </summary>
        public static string IntToHex(int iNum, int iLen)
        {
            string str = iNum.ToString("x");
            str = new string('0', iLen - str.Length) + str;
            return str;
        }

    }
}
