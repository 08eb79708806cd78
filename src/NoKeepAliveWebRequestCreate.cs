/*
 * Builds HTTP requests for URIs that carry a one-character prefix, dropping that character and
 * turning off keep-alive.
 */
using System;
using System.Net;

namespace J_Desktop
{
    public class NoKeepAliveWebRequestCreate : IWebRequestCreate 
    {
        public WebRequest Create(Uri uri)
        {
            HttpWebRequest webrequest;

            string strUrl = uri.ToString().Substring(1);

            webrequest = (HttpWebRequest)WebRequest.Create(new Uri(strUrl));
            webrequest.KeepAlive = false;
            webrequest.Timeout = 10000;
            webrequest.ContentType = "text/xml";

            return webrequest;
        }
    }
}
