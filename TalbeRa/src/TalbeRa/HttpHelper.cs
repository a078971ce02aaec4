/*
 * Sends form-style parameters to a CGI program under /cgi-bin/ on a host and parses the reply as
 * XML into the public xml_doc field. A caller first sets the target with a constructor or
 * set_cgi_path. It then resets the parameter string with clear_cgi_param and adds pairs with
 * set_cgi_param. Finally it calls GetResponse to send them as a POST body, or GetResponse_GET to
 * send them in the query string. Both send methods return 0 on success and a negative code on
 * failure, and they replace xml_doc once a response arrives, even if it then fails to parse.
 * PrintXmlData dumps the loaded document to the console, and RemoteFileExists is a standalone HEAD
 * check.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Formatters.Binary;

namespace TalbeRa {
public class HttpHelper {
        /// <summary>
        /// Full target address, rebuilt by every set_cgi_path call and read by both send methods.
        /// </summary>
        public String   URL ;
        /// <summary>
        /// Pairs of the form name=value joined by "&amp;"; null means no parameters have been added
        /// since the last clear.
        /// </summary>
        public String cgi_param;
        private string name, passwd;
        /// <summary>
        /// Only the value 1 selects https; the field defaults to 0, and any other value gives http.
        /// </summary>
        private int m_UseSSL;
        public XmlDocument xml_doc;

        /// <summary>
        /// Leaves m_UseSSL at 0, so the URL uses plain http with the given port.
        /// </summary>
        public HttpHelper(string ip, int port, string login_name, string login_passwd, string cgi_path)
        {
            set_cgi_path(ip, port, login_name, login_passwd, cgi_path);
        }
        public HttpHelper(string ip, int port, string login_name, string login_passwd, string cgi_path, int use_ssl)
        {
            // m_UseSSL must be assigned before set_cgi_path runs, because set_cgi_path reads it to
            // choose the scheme.
            m_UseSSL = use_ssl;
            set_cgi_path(ip, port, login_name, login_passwd, cgi_path);
        }
        public void set_cgi_path(string ip, int port, string login_name, string login_passwd, string cgi_path) {
            if(port <= 0)
                port = 80;
            if (m_UseSSL == 1)
            {
                // The port is not written into the https URL, so the scheme's default port is used
                // whatever value was passed.
                URL = "https://"+ip+"/cgi-bin/"+cgi_path;
            }
            else
            {
                URL = "http://"+ip+":"+port.ToString()+"/cgi-bin/"+cgi_path;
            }

            name = login_name;
            passwd = login_passwd;
        }
        public void clear_cgi_param()
        {
            // Call this before building a new parameter set, because set_cgi_param keeps appending
            // to whatever string is already there.
            cgi_param = null;
        }
        public void set_cgi_param(string param_name, string param_value)
        {
            // Pairs are appended as given, without URL encoding; after a clear, setting a=1 and
            // then b=2 yields "a=1&b=2".
            if (cgi_param != null)
                cgi_param += "&";
            cgi_param += param_name + "=" + param_value ;
        }
        bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors )
        {
            return true;
        }

		public int GetResponse(int timeout)
		{
            int response = 0;
            
            if (m_UseSSL == 1)
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(AcceptAllCertifications); // allow any certifcation
            }
            HttpWebRequest myReq = null;
            try
            {
                myReq = (HttpWebRequest)WebRequest.Create(URL);
                myReq.Method = "POST";
                myReq.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                // timeout is in seconds; 5 becomes 5000 ms, both for the request as a whole and
                // for each stream read or write.
                myReq.Timeout = timeout * 1000;
                myReq.ReadWriteTimeout = timeout * 1000;
                myReq.ProtocolVersion = HttpVersion.Version10;
            }
            catch (Exception e)
            {
                Console.WriteLine("create request get exception {0}",e.Message);
                return -1;
            }
            WebClient webClient = new WebClient();
            // A null parameter string is sent as an empty body, and ContentLength must be set
            // before GetRequestStream opens the stream.
            Byte[] post_data = Encoding.ASCII.GetBytes(cgi_param ?? "");
            myReq.ContentLength = post_data.Length;
            Console.WriteLine("CGI Helper URL {0} , cgi_param {1}",URL,cgi_param);
            try
            {
                using (Stream stream = myReq.GetRequestStream())
                {
                    try
                    {
                        // Send the data.
                        stream.Write(post_data, 0, post_data.Length);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("HttpWebRequest.GetRequestStream:Catch Exception : {0}", e);
                    }
                    finally {
                        stream.Close();
                    }
                }
            }
            catch (WebException we) {
                Console.WriteLine("webclient GetResponse webexception {0}\nstatus:{1}\n response:{2}, ",we.ToString(), we.Status, we.Response);
				// The method returns -10 whether or not the status is one of these, so callers see
				// -10 for any failure to open or write the request.
				if (we.Status == WebExceptionStatus.ConnectFailure ||
					we.Status == WebExceptionStatus.NameResolutionFailure ||
					we.Status == WebExceptionStatus.ProtocolError ||
					we.Status == WebExceptionStatus.Timeout || 
                    we.Status == WebExceptionStatus.SendFailure )
                {
                    Console.WriteLine("webclient webexception connectfailure");
                    return -10;
                }
                return -10;
            }
			catch (Exception e) {
                Console.WriteLine("webclient GetResponse exception {0}", e.ToString());
				return -10;
			}
            // Get a respond from web server, and fill it into XmlDocument class xml_doc.
            try
            {
                 // The actual exchange happens here; an HTTP error status surfaces as a
                 // WebException and returns -10.
                 using (WebResponse webRespond = myReq.GetResponse())
                 {
                     StreamReader reader = null;
                     try
                     {
                         Stream dataStream = webRespond.GetResponseStream();
                         reader = new StreamReader(dataStream);
                         xml_doc = new XmlDocument();
                         // A null resolver stops Load from fetching external DTDs or entities that
                         // the reply refers to.
                         xml_doc.XmlResolver = null;
                         xml_doc.Load(reader);
                     }
                     catch (Exception e)
                     {
                          // A reply that is not well-formed XML returns -1 and leaves xml_doc as
                          // the new, unloaded document.
                          response = -1;
                          Console.WriteLine("WebResponse.GetResponse:Catch Exception : {0}", e);
                          return response;
                     }
                     finally
                     {
                          if (reader != null)
                              reader.Close();
                          webRespond.Close();
                     }
                 }
            }
            catch (WebException)
            {
                return -10;
            }
            catch (Exception e)
            {
                Console.WriteLine("webresponse GetResponse exception {0}", e.ToString());
                return -1;
            }
            return response;
		}
        public int GetResponse_GET(int timeout)
        {
            int response = 0;
            // Parameters travel in the query string, so with cgi_param null the URL ends in a bare
            // "?".
            string cgiUrl = URL + "?" + cgi_param;
            Console.WriteLine("url: {0}", cgiUrl);
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(cgiUrl);
            HttpWebResponse webRespond = null;
            XmlTextReader xmlReader = null;
            WebHeaderCollection headers = webRequest.Headers;
            webRequest.Method = "GET";
            webRequest.ContentType = "text/html, application/xhtml+xml, */*";
            headers.Add("Accept-Language:zh-TW");
            webRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
            headers.Add("Accept-Encoding:gzip, deflate");
            // Automatic decompression matches the gzip and deflate Accept-Encoding header, so the
            // XML reader sees plain text.
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // Any failure here, whether network or parse, returns -1; this path has no -10 code.
            try
            {
                webRespond = (HttpWebResponse)webRequest.GetResponse();
                xml_doc = new XmlDocument();
                xml_doc.XmlResolver = null;
                xmlReader = new XmlTextReader(webRespond.GetResponseStream());
                xmlReader.XmlResolver = null;

                xml_doc.Load(xmlReader);
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetResponse_GET exception: {0}", ex.Message);
                response = -1;
            }
            finally
            {
                webRequest = null;
                if (xmlReader != null)
                    xmlReader.Close();
                if (webRespond != null)
                    webRespond.Close();
                webRespond = null;
                xmlReader = null;
            }
            return response;
        }


        /// <summary>
        /// Prints each element's name, full inner text and attributes, then recurses into its
        /// children. Non-element nodes such as text are skipped, since their text already appears
        /// in the parent's inner text.
        /// </summary>
        void OutputNode(XmlNode node)
        {
            if (node == null)
                return;
            if (node.NodeType == XmlNodeType.Element)
            {
                Console.Write("node_Name:{0}, node_Value={1}, ", node.Name, node.InnerText);
                foreach (XmlAttribute attr in node.Attributes) {
                    Console.Write("{0}={1}, ", attr.Name, attr.Value);
                }
                Console.WriteLine();
                foreach (XmlNode child_node in node)
                {
                    OutputNode(child_node);
                }
            }
        }
        /// <summary>
        /// Needs xml_doc loaded by an earlier send call. Each top-level child and each of its
        /// direct children goes to OutputNode, which itself recurses further down.
        /// </summary>
        public void PrintXmlData()
        {
            XmlDocument doc = xml_doc;
            foreach (XmlNode node in doc.DocumentElement)
            {
                OutputNode(node);
                if (node.HasChildNodes)
                {
                    foreach (XmlNode cnode in node.ChildNodes)
                    {
                        OutputNode(cnode);
                    } 
                }
            }
        }

		/// <summary>
		/// Issues a HEAD request and returns true only for status 200; any exception, including an
		/// HTTP error status, yields false.
		/// </summary>
		public static bool RemoteFileExists(string url)
		{
			try
			{
				// 此处创建的WebRequest类允许访问的URL类型为http://开头，所以无法比较"ftp://test.rar"此类型的URL
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url) as HttpWebRequest;
				req.Method = "HEAD";
				HttpWebResponse res = (HttpWebResponse)req.GetResponse() as HttpWebResponse;
				return (res.StatusCode == HttpStatusCode.OK);
			}
			catch
			{
				return false;
			}
		}
	}
}
