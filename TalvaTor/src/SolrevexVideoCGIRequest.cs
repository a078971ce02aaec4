/*
 * Sends form-encoded POST requests (and a test GET) to a device's /cgi-bin/ scripts and parses
 * each reply body into xml_doc. A constructor builds URL through set_cgi_path. Callers then reset
 * the body with clear_cgi_param, add name=value pairs with set_cgi_param, call GetResponse, and
 * read xml_doc or dump it with PrintXmlData. URL, cgi_param and xml_doc are public fields shared
 * by these calls, so one instance carries one request at a time. RemoteFileExists is a standalone
 * static HEAD probe.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Net;

namespace TalvaTor
{
    public class SolrevexVideoCGIRequest
    {
        public string URL;    // cgi full URL, ex: http://ip/cgi-bin/ptz.cgi, https://ip/cgi_bin/do_login
        public string cgi_param;    // POST CGI's Param, ex: Action=Add&FileName=aa
        string name;    // login username
        string passwd;  // login password
	    /// <summary>
	    /// A value of 1 selects https with default port 443, and any other value gives http with
	    /// port 80. Only the six-argument constructor sets it.
	    /// </summary>
	    private int m_UseSSL = 0;
	    /// <summary>
	    /// Null until a request gets a response. Each response replaces it with a new document
	    /// before parsing, so after a failed parse it no longer holds the previous reply.
	    /// </summary>
	    public XmlDocument xml_doc;

        public SolrevexVideoCGIRequest (string ip, int port, string login_name, string login_passwd, string cgi_path)
        {
            set_cgi_path (ip, port, login_name, login_passwd, cgi_path);
        }

        public SolrevexVideoCGIRequest (string ip, int port, string login_name, string login_passwd, string cgi_path, int use_ssl)
        {
            // Assigned before set_cgi_path because that method reads m_UseSSL to choose the scheme
            // and the default port.
            m_UseSSL = use_ssl;
            set_cgi_path (ip, port, login_name, login_passwd, cgi_path);
        }


        // function to generate URL
        public void set_cgi_path (string ip, int port, string login_name, string login_passwd, string cgi_path)
        {
		    if (port <= 0) {
                if (m_UseSSL == 1)
                    port = 443;
                else
                    port = 80;
		    }

            if (m_UseSSL == 1)
                URL = "https://"+ip+":"+port.ToString()+"/cgi-bin/"+cgi_path;
            else
                URL = "http://"+ip+":"+port.ToString()+"/cgi-bin/"+cgi_path;
            name = login_name;
            passwd = login_passwd;
        }

        // clear POST CGI Param
        public void clear_cgi_param () 
        {
            // Null rather than empty, so the next set_cgi_param adds no leading '&'.
            cgi_param = null;
        }

        // set POST CGI Param
        public void set_cgi_param (string param_name, string param_value)
        {
            // Pairs are appended raw with no URL encoding; for example, ("Action","Add") then
            // ("FileName","aa") gives Action=Add&FileName=aa, and a value containing '&' would
            // split into extra pairs.
            if (cgi_param != null) 
                cgi_param =  cgi_param + "&";
            cgi_param = cgi_param + param_name + "=" + param_value;
        }

	    /*
	     * timeout = 0, default will use 5 ms , 250 ms after each try
	     * timeout > 0, timeout = seconds
	     */
    	public int GetResponse (int timeout)
        {
            Console.WriteLine (string.Format ("CGIHelper GetResponse timeout {0} use_ssl {1}.", timeout, m_UseSSL));

            int ret = 0;

            // ServicePointManager settings are process-wide, so with SSL on this call switches
            // every later request in the process to TLS 1.2 and to AcceptAllCertifications
            // validation.
            if (m_UseSSL == 1)
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptAllCertifications);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;            
            }

            HttpWebRequest request = null;
            byte[] bytes = null;         

            // Starting timeout in milliseconds, used only when timeout is 0. It grows by 250 after
            // each timed-out attempt.
            int request_timeout = 5;

            // The loop repeats only when sending times out. On leaving it, request holds the last
            // attempt, whose reply is read below.
            while (true)
            {
                try
                {
                    request = (HttpWebRequest)WebRequest.Create(URL);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                    if (timeout == 0)
                    {
                        // HttpWebRequest timeouts are in milliseconds, which is why a caller's
                        // timeout in seconds is multiplied by 1000 below.
                        request.Timeout = request_timeout;
                        request.ReadWriteTimeout = request_timeout;
                    }
                    else
                    {
                        request.Timeout = timeout * 1000;
                        request.ReadWriteTimeout = timeout * 1000;
                    }

                    request.ProtocolVersion = HttpVersion.Version10;
                }
                catch (Exception e)
                {
                    Console.WriteLine("create request get exception {0}", e.Message);
                    return -1;
                }
                // A null cgi_param sends an empty body with Content-Length 0. ASCII encoding turns
                // any non-ASCII character into '?'.
                bytes = Encoding.ASCII.GetBytes(cgi_param ?? string.Empty);
                request.ContentLength = bytes.Length;


                Console.WriteLine("{3} -- CGI Helper URL {0} , cgi_param length {1}, request timeout {2}", URL, bytes.Length, request.Timeout, DateTime.Now);
                try
                {
                    // GetRequestStream opens the connection, so connect timeouts surface here as
                    // WebException.
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        try
                        {
                            requestStream.Write(bytes, 0, bytes.Length);
                        }
                        catch (Exception ex)
                        {
                            // Write errors are only logged; the loop still breaks and the reply is
                            // still read.
                            Console.WriteLine("HttpWebRequest.GetRequestStream:Catch Exception : {0}", ex);
                        }
                        finally
                        {
                            requestStream.Close();
                        }
                    }
                } // using
		        catch (WebException e) 
                {
			        Console.WriteLine ("GetResponse WebException " + e.ToString ());
                    Console.WriteLine(string.Format("GetResponse securityprotocol is {0}", ServicePointManager.SecurityProtocol));

			        //HTTP_Server don't response
			        if (e.Status == WebExceptionStatus.Timeout) {
				        // Attempts use 5, 255, 505, 755 and 1005 ms. After the fifth timeout the
				        // catch falls through to break, so GetResponse below still runs. With
				        // timeout > 0 the counter still advances, so the same fixed timeout is
				        // retried up to four times.
				        if (request_timeout < 1000) {
					        request_timeout = request_timeout + 250;
					        Console.WriteLine ("retry with request timeout {0}", request_timeout);
					        continue;
				        }
			        }
		        }
                catch (Exception e)
                {
                    // Every WebException is taken by the catch above, so this handles other
                    // exceptions and ends the call with -1.
                    Console.WriteLine("GetResponse exception " + e.ToString());
                    //HTTP_Server don't response
                    if (e is WebException && ((WebException)e).Status == WebExceptionStatus.Timeout)
                    {
                        if (request_timeout < 1000)
                        {
                            request_timeout = request_timeout + 250;
                            Console.WriteLine("retry with request timeout {0}", request_timeout);
                            continue;
                        }
                    }
                    return -1;
                }

                break;
            } // while (true)

            try
            {

                // GetResponse throws WebException for timeouts and HTTP error statuses, and the
                // outer catch turns these into -1.
                using (WebResponse response = request.GetResponse())
                {
                    StreamReader reader = null;
                    try
                    {
                        reader = new StreamReader(response.GetResponseStream());
                        xml_doc = new XmlDocument();
                        // Load throws on a body that is not well-formed XML, giving -1.
                        xml_doc.Load(reader);
                    }
                    catch (Exception e)
                    {
                        ret = -1;
                        Console.WriteLine("WebResponse.GetResponse:Catch Exception : {0}", e);
                        return ret;
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Close();
                        response.Close();
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine("GetResponse exception " + e.ToString());
                return -1;
            }

		// 0 means xml_doc holds the parsed reply.
		return ret;
        }

        /*
         * for testing purpose
         * */
        public int GetResponse_GET (int timeout)
        {
            int ret = 0;

            // cgi_param becomes the query string; when it is null the URL ends in a bare '?'.
            string url = URL + "?" + cgi_param;
            // assume cgi, ex : http://ip/cgi-bin/ptz.cgi?Pan=-30&Tilt=0
            Console.WriteLine("url: {0}", URL);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            XmlTextReader reader = null;

            WebHeaderCollection header = request.Headers;
            request.Method = "GET";
            request.ContentType = "text/html, application/xhtml+xml, */*";
            header.Add("Accept-Language:zh-TW");
            request.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
            header.Add("Accept-Encoding:gzip, deflate");


            try
            {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                xml_doc = new XmlDocument();
                reader = new XmlTextReader(response.GetResponseStream());
                xml_doc.Load(reader);
            }
            catch (Exception e)
            {
                Console.WriteLine("GetResponse_GET exception: {0}", e.Message);
                // -1 covers both request and parse failures. On a parse failure, xml_doc is
                // already a new document that did not load.
                ret = -1;
            }
            finally
            {
                request = null;
                reader = null;
            }
            return ret;
        }

        /// <summary>
        /// Prints an element's name, its full InnerText and its attributes, then recurses into its
        /// children. Text and other non-element nodes print nothing themselves, because their
        /// content already shows in the parent's InnerText.
        /// </summary>
        void OutputNode(XmlNode node)
        {
            if (node == null)
                return;
            if (node.NodeType == XmlNodeType.Element)
            {
                Console.Write("node_Name:{0}, node_Value={1}, ", node.Name, node.InnerText);

                foreach (XmlAttribute attr in node.Attributes)
                {
                    Console.Write("{0}={1}, ", attr.Name, attr.Value);
                }
                Console.WriteLine();

                foreach (XmlNode chldNode in node)
                {
                    OutputNode(chldNode);
                }

            }
        }

        /// <summary>
        /// Needs a loaded xml_doc, otherwise DocumentElement access throws. OutputNode already
        /// prints each root child with its whole subtree, and the inner loop prints the
        /// grandchildren again, so everything from the grandchildren down appears twice.
        /// </summary>
        public void PrintXmlData()
        {
            foreach (XmlNode node in xml_doc.DocumentElement)
            {
                OutputNode(node);
                if (node.HasChildNodes)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        OutputNode(child);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a HEAD request and returns true only for status 200. Error statuses make
        /// GetResponse throw, and any exception returns false, as does any other 2xx status.
        /// </summary>
        public static bool RemoteFileExists(string url)
        {
            try
            {
                // Raises the process-wide per-host connection limit to 100 when it is below 64,
                // and never lowers it.
                if (ServicePointManager.DefaultConnectionLimit < 64) {
                    ServicePointManager.DefaultConnectionLimit = 100;
                }

                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptAllCertifications);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                var response = request.GetResponse() as HttpWebResponse;
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true whatever sslPolicyErrors holds, so once registered, every server
        /// certificate passes validation.
        /// </summary>
        private static bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }
    }

    // CGI names and reply roots of the device requests
    public static class PridaTroCGIPath
    {
        public const string LOGIN = "login.cgi";
        public const string EVENTLOG = "eventlog.cgi";
        public const string STAT_INFO = "statinfo.cgi";
        public const string STAT_INFO_STATUS = "status";
        public const string XML_LOGIN_INFO = "/LoginInfo";
        public const string XML_STAT_INFO = "/StatusInfo";
    }
}
