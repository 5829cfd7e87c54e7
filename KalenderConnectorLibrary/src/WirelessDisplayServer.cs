/*
 * Sends task-order XML to a display server over plain HTTP and returns the transaction id from its
 * answer. Post hands the body to Request, which builds the URL from Addresse, Port and a path,
 * sends it and returns the response for the caller to dispose.
 */
namespace KalenderConnectorLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;

    public class WirelessDisplayServer
    {
        public string Addresse { get; set; }
        public int Port { get; set; }

        public WirelessDisplayServer(string addresse, int port)
        {
            Addresse = addresse;
            Port = port;
        }

        public string Post(string labelId, string xml)
        {
            // The response and its reader are disposed so that the connection is handed back;
            // otherwise the connection limit per server stalls every post after the second.
            using (HttpWebResponse response = Request("POST", @"/service/task", null, xml))
            {
                // Error statuses such as 404 or 500 never reach this check, because GetResponse
                // throws them as WebException.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        xmlDoc.LoadXml(reader.ReadToEnd());
                    // The answer's root element is <Transaction>, whose <id> holds the transaction id.
                    if (xmlDoc.DocumentElement.Name == "Transaction")
                    {
                        return xmlDoc.DocumentElement["id"].InnerText;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public HttpWebResponse Request(string type, string method, List<KeyValuePair<string, string>> urlParams = null, string content = null)
        {
            string request = $"http://{Addresse}:{Port}" + method;

            if (urlParams != null)
            {
                foreach (KeyValuePair<string, string> kv in urlParams)
                {
                    if (request.Contains("?"))
                    {
                        request = request + "&" + kv.Key + "=" + kv.Value;
                    }
                    else
                    {
                        request = request + "?" + kv.Key + "=" + kv.Value;
                    }
                }
            }

            
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(request);

            httpRequest.Method = type;
            httpRequest.ContentType = @"application/xml";
            // A null or whitespace-only content sends no body.
            if (!string.IsNullOrWhiteSpace(content))
            {
                Byte[] data = Encoding.UTF8.GetBytes(content);
                httpRequest.ContentType = @"application/xml";
                httpRequest.ContentLength = data.Length;
                Stream newStream = httpRequest.GetRequestStream();
                newStream.Write(data, 0, data.Length);
                // The request stream is closed before GetResponse so the whole body, of the
                // declared ContentLength, is sent first.
                newStream.Close();
            }
            return (HttpWebResponse)httpRequest.GetResponse();
        }
    }
}
