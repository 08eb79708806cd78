/*
 * Holds connection, login and display options and persists them as child elements of a Login root
 * in Settings.xml, next to the executable. Load starts from the constructor's defaults and
 * overwrites each field whose element it finds by name, so element order doesn't matter and
 * unknown elements are ignored. Save rebuilds the whole file from the current fields. The two
 * password fields are stored Base64-encoded through Encrypt and Decrypt, which round-trip only
 * characters whose codes fit in one byte.
 */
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

        /// <summary>
        /// Protected, so instances come from Load or from subclasses, and the values set here are
        /// the defaults for any element the file lacks.
        /// </summary>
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

            Settings settings = new Settings();

            // Any exception here (missing file, bad XML, an unparsable number or boolean, bad
            // Base64) ends up in the empty catch. Fields read before it keep their values and the
            // rest stay at their defaults; for example, a Port of "abc" after Username keeps
            // Username but leaves every later element unread.
            try
            {
                //Load the file into the document
                doc.Load(settings.SettingsPath);

                //Read the settings below the root node
                XmlNode loginNode = doc.ChildNodes[0];
                // The document's first node is taken as the root whose children are the settings,
                // which is the Login element that Save writes.
                if (loginNode == null)
                    return settings;

                for (int i = 0; i < loginNode.ChildNodes.Count; i++)
                {
                    XmlNode node = loginNode.ChildNodes[i];
                    switch (node.Name)
                    {
                        case "Username":
                            settings.Username = node.InnerText;
                            break;

                        case "Password":
                            settings.Password = Decrypt(node.InnerText);
                            break;

                        case "MyDesktopEmail":
                            settings.MyDesktopEmail = node.InnerText;
                            break;

                        case "MyDesktopPassword":
                            settings.MyDesktopPassword = Decrypt(node.InnerText);
                            break;

                        case "RememberPassword":
                            // Convert.ToBoolean accepts the "True"/"False" text that Save writes,
                            // without regard to case.
                            settings.RememberPassword = Convert.ToBoolean(node.InnerText);
                            break;

                        case "Resolution":
                            settings.Resolution = node.InnerText;
                            break;
                        case "Server":
                            settings.Server = node.InnerText;
                            break;

                        case "Port":
                            settings.Port = Convert.ToInt32(node.InnerText);
                            break;
                        case "CostPerMb":
                            // Both this parse and Save's ToString use the current culture, so the
                            // value round-trips only when it is saved and loaded under the same
                            // number format.
                            settings.CostPerMb = Convert.ToDouble(node.InnerText);
                            break;

                        case "TotalSize":
                            settings.TotalSize = Convert.ToInt32(node.InnerText);
                            break;

                        case "HomeResolution":
                            settings.HomeResolution = node.InnerText;
                            break;

                        case "Landscape":
                            settings.Landscape = Convert.ToBoolean(node.InnerText);
                            break;

                        case "MyDesktop":
                            settings.MyDesktop = Convert.ToBoolean(node.InnerText);
                            break;
                    }
                }
            }
            catch
            {

            }

            return settings;

        }

        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            // The root must be appended before any SaveSetting call, because SaveSetting adds its
            // element under doc.ChildNodes[0].
            XmlNode loginNode = doc.CreateElement("Login");
            doc.AppendChild(loginNode);

            SaveSetting(doc, "Username", Username);

            // The password is written, encoded, whatever the value of RememberPassword.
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

            // Replaces any existing file. Unlike Load, this method has no catch, so write errors
            // reach the caller.
            doc.Save(SettingsPath);
        }

        private string SettingsPath
        {
            get
            {
                // Directory of the executing assembly's first module, so the file sits next to the
                // program and not in the working directory.
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly ().GetModules()[0].FullyQualifiedName );
                return Path.Combine(appPath, "Settings.xml");
            }
        }

        private void SaveSetting(XmlDocument doc, string strSetting, object objValue)
        {
            XmlNode newNode = doc.CreateElement(strSetting);
            // ToString on a null field throws NullReferenceException, so string fields must not be
            // null when Save runs; booleans come out as "True"/"False".
            newNode.InnerText = objValue.ToString();
            doc.ChildNodes[0].AppendChild(newNode);
        }

        /// <summary>
        /// Encodes the low byte of each character as Base64, so "ab" becomes bytes 61 62 and then
        /// "YWI=".
        /// </summary>
        private static string Encrypt(string strSource)
        {
            // Empty input gives an empty element, which Decrypt maps back to an empty string
            // without decoding.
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
            // Text that isn't valid Base64 throws FormatException, which Load's catch swallows.
            byte[] arrSource = Convert.FromBase64String(strSource);
            string strDest = string.Empty;

            foreach (byte b in arrSource)
            {
                // Each byte becomes the character with the same code, which undoes Encrypt for
                // characters 0–255.
                strDest += (char)b;
            }

            return strDest;
        }
    }
}
