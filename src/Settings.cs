using System;
using System.IO;
using System.Xml;
using System.Reflection;

namespace J_Desktop
{
    public class Settings
    {
        public string Username;
        public string Password;
        public bool RememberPassword;
        public string Resolution;
        public string Server;
        public int Port;
        public double CostPerMb;
        public int TotalSize;
        public string HomeResolution;
        public bool Landscape;

        public bool MyDesktop;
        public string MyDesktopEmail;
        public string MyDesktopPassword;

        protected Settings()
        {
            Username = string.Empty;
            Password = string.Empty;
            MyDesktopEmail = string.Empty;
            MyDesktopPassword = string.Empty;
            RememberPassword = true;
            Resolution = "240x180x16";
            Server = "Your IP Address here";
            Port = 80;
            CostPerMb = 0;
            TotalSize = 0;
            HomeResolution = "No Change";
            Landscape = true;
            MyDesktop = false;
        }

        public static Settings Load()
        {
            XmlDocument doc = new XmlDocument();

            Settings m_Settings = new Settings();

            try
            {
                //Load the file into the document
                doc.Load(m_Settings.SettingsPath);

                //Read the settings below the root node
                XmlNode packet = doc.ChildNodes[0];
                if (packet == null)
                    return m_Settings;

                for (int i = 0; i < packet.ChildNodes.Count; i++)
                {
                    XmlNode node = packet.ChildNodes[i];
                    switch (node.Name)
                    {
                        case "Username":
                            m_Settings.Username = node.InnerText;
                            break;

                        case "Password":
                            m_Settings.Password = Decrypt(node.InnerText);
                            break;

                        case "MyDesktopEmail":
                            m_Settings.MyDesktopEmail = node.InnerText;
                            break;

                        case "MyDesktopPassword":
                            m_Settings.MyDesktopPassword = Decrypt(node.InnerText);
                            break;

                        case "RememberPassword":
                            m_Settings.RememberPassword = Convert.ToBoolean(node.InnerText);
                            break;

                        case "Resolution":
                            m_Settings.Resolution = node.InnerText;
                            break;
                        case "Server":
                            m_Settings.Server = node.InnerText;
                            break;

                        case "Port":
                            m_Settings.Port = Convert.ToInt32(node.InnerText);
                            break;
                        case "CostPerMb":
                            m_Settings.CostPerMb = Convert.ToDouble(node.InnerText);
                            break;

                        case "TotalSize":
                            m_Settings.TotalSize = Convert.ToInt32(node.InnerText);
                            break;

                        case "HomeResolution":
                            m_Settings.HomeResolution = node.InnerText;
                            break;

                        case "Landscape":
                            m_Settings.Landscape = Convert.ToBoolean(node.InnerText);
                            break;

                        case "MyDesktop":
                            m_Settings.MyDesktop = Convert.ToBoolean(node.InnerText);
                            break;
                    }
                }
            }
            catch
            {

            }

            return m_Settings;

        }

        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode loginNode = doc.CreateElement("Login");
            doc.AppendChild(loginNode);

            SaveSetting(doc, "Username", Username);

            SaveSetting(doc, "Password", Encrypt(Password));
                
            SaveSetting(doc, "RememberPassword", RememberPassword);

            SaveSetting(doc, "Resolution", Resolution);

            SaveSetting(doc, "Server", Server);

            SaveSetting(doc, "Port", Port);

            SaveSetting(doc, "CostPerMb", CostPerMb);

            SaveSetting(doc, "TotalSize", TotalSize);

            SaveSetting(doc, "HomeResolution", HomeResolution);

            SaveSetting(doc, "Landscape", Landscape);

            SaveSetting(doc, "MyDesktop", MyDesktop);

            SaveSetting(doc, "MyDesktopEmail", MyDesktopEmail);

            SaveSetting(doc, "MyDesktopPassword", Encrypt(MyDesktopPassword));

            doc.Save(SettingsPath);
        }

        private string SettingsPath
        {
            get
            {
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly ().GetModules()[0].FullyQualifiedName );
                return Path.Combine(appPath, "Settings.xml");
            }
        }

        private void SaveSetting(XmlDocument doc, string strSetting, object objValue)
        {
            XmlNode newNode = doc.CreateElement(strSetting);
            newNode.InnerText = objValue.ToString();
            doc.ChildNodes[0].AppendChild(newNode);
        }

        private static string Encrypt(string strSource)
        {
            if (strSource.Length == 0) return string.Empty;
            char[] arrSource = strSource.ToCharArray();
            byte[] arrBytes = new byte[arrSource.Length];

            for (int i = 0; i < arrSource.Length; i++)
            {
                arrBytes[i] = (byte)arrSource[i];
            }

            return Convert.ToBase64String(arrBytes, 0, arrBytes.Length);
        }

        private static string Decrypt(string strSource)
        {
            if (strSource.Length == 0) return string.Empty;
            byte[] arrSource = Convert.FromBase64String(strSource);
            string strDest = string.Empty;

            foreach (byte b in arrSource)
            {
                strDest += (char)b;
            }

            return strDest;
        }
    }
}
