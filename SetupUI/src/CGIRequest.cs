/*
 * Talks to a device's CGI endpoints over HTTP or HTTPS and turns its XML replies into settings
 * objects. The constructor fixes the endpoint URL and the login. Each operation then clears
 * cgi_param, adds name, passwd and its own keys with set_cgi_param, and calls GetResponse, which
 * POSTs that form body and parses the reply into xml_doc. The operation reads xml_doc through
 * XPath and copies element values into caller-supplied lists or objects, or into the shared
 * setupui_globals. Every call overwrites cgi_param and xml_doc, so a reply must be read before the
 * next call, and most methods return 0 on success and -1 on failure.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

namespace SetupUI
{
    partial class CGIRequest
    {
        /// <summary>
        /// Static and shared by every instance: it turns true after the first HTTPS construction,
        /// so later instances skip reassigning the process-wide ServicePointManager callback.
        /// </summary>
        public static bool HttpsServerCertificateValidationCallback = false;
        /// <summary>
        /// Full endpoint without a query string, built by set_cgi_path or https_set_cgi_path;
        /// GetResponse posts to it as is, while GetResponse1 appends '?' and cgi_param.
        /// </summary>
        public string URL;
        /// <summary>
        /// Form or query parameters for the next request; null stands for "no parameters yet",
        /// which set_cgi_param uses to decide whether a leading '&amp;' is needed.
        /// </summary>
        public string cgi_param;
        /// <summary>
        /// The login is copied from the constructor and sent as the name and passwd parameters of
        /// every operation; passwd is also the text that log_safe masks.
        /// </summary>
        string name;
        string passwd;
        /// <summary>
        /// Parsed reply of the most recent request. GetResponse assigns a fresh document just
        /// before loading, so a failed parse leaves an empty or partial document, while a failure
        /// before any response keeps the earlier reply; callers test the return code before reading
        /// it.
        /// </summary>
        public XmlDocument xml_doc;

        /// <summary>
        /// The scheme is picked from setupui_globals.using_https; in HTTPS mode the port argument
        /// is ignored and setupui_globals.https_port is used instead.
        /// </summary>
        public CGIRequest(string ip, int port, string login_name, string login_passwd, string cgi_path)
        {
            if (setupui_globals.using_https)
            {
                // ServicePointManager is static, so the callback applies to every HttpWebRequest
                // in the process; the flag makes the assignment happen once.
                if ( HttpsServerCertificateValidationCallback == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback) ((e, h, i, o) => true);
                    HttpsServerCertificateValidationCallback = true;
                }
                // Same login and CGI path as the HTTP branch; only the port source and scheme
                // differ.
                https_set_cgi_path(ip, setupui_globals.https_port, login_name, login_passwd, cgi_path);
            }
            else
            {
                set_cgi_path(ip, port, login_name, login_passwd, cgi_path);
            }

        }

        /// <summary>
        /// Builds the HTTPS endpoint and stores the login; it does not reset cgi_param or xml_doc.
        /// </summary>
        public void https_set_cgi_path(string ip, int https_port, string login_name, string login_passwd, string cgi_path)
        {
            if (https_port <= 0)
            {
                https_port = 443; // default https port
            }
            // cgi_path is appended as given after /cgi-bin/, so it may carry its own
            // subdirectories; no slash or encoding checks are made.
            URL = "https://" + ip + ":" + https_port.ToString() + "/cgi-bin/" + cgi_path;
            name = login_name;
            passwd = login_passwd;
        }

        /// <summary>
        /// HTTP counterpart of https_set_cgi_path; it fills the same three fields.
        /// </summary>
        public void set_cgi_path(string ip, int port, string login_name, string login_passwd, string cgi_path)
        {
            if (port <= 0)
            {
                port = 80; // default http port
            }
            URL = "http://" + ip + ":" + port.ToString() + "/cgi-bin/" + cgi_path;
            name = login_name;
            passwd = login_passwd;
        }

        /// <summary>
        /// Setting null, not an empty string, matters: set_cgi_param only omits the '&amp;'
        /// separator when cgi_param is null.
        /// </summary>
        public void clear_cgi_param()
        {
            cgi_param = null;
        }

        /// <summary>
        /// Appends one name=value pair, inserting both parts as given. Example: after
        /// clear_cgi_param, set_cgi_param("a","1") then set_cgi_param("b","2") gives "a=1&amp;b=2".
        /// </summary>
        public void set_cgi_param(string param_name, string param_value)
        {
            if (cgi_param != null) cgi_param += '&';
            cgi_param = cgi_param + param_name + '=' + param_value;
        }

        /// <summary>
        /// Masks only the exact substring "passwd=" followed by the stored password, e.g.
        /// "name=u&amp;passwd=xyz&amp;action=get" becomes "name=u&amp;passwd=***&amp;action=get";
        /// text is returned unchanged when it or passwd is null or empty.
        /// </summary>
        private string log_safe(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(passwd))
                return text;
            return text.Replace("passwd=" + passwd, "passwd=***");
        }

        /// <summary>
        /// GET variant of GetResponse: the parameters travel in the query string rather than the
        /// body, the reply is parsed into xml_doc, and the result is 0 or -1; timeout is in
        /// seconds.
        /// </summary>
        public int GetResponse1(int timeout)
        {
            int ret = 0;
            // With cgi_param null the concatenation still works and the URI simply ends with '?'.
            String uri = URL + '?' + cgi_param;
            Console.WriteLine("url: {0}", log_safe(uri));
            HttpWebRequest req;
            try
            {
                // WebRequest.Create throws on a malformed URI or unsupported scheme; that returns
                // -1 before any network traffic.
                req = (HttpWebRequest)WebRequest.Create(uri);
            }
            catch
            {
                return -1;
            }
            XmlTextReader reader = null;

            WebHeaderCollection headers = req.Headers;
            // Seconds to milliseconds, e.g. 5 becomes 5000; Timeout covers getting the response
            // and ReadWriteTimeout each stream read or write.
            req.Timeout = timeout * 1000;
            req.ReadWriteTimeout = timeout * 1000;
            req.Method = "GET";
            req.ContentType = "text/html, application/xhtml+xml, */*";
            headers.Add("Accept-Language:zh-TW");
            req.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
            headers.Add("Accept-Encoding:gzip, deflate");

            try
            {
                // HttpWebRequest throws WebException for non-success status codes as well as for
                // network failures, so both reach the catch and give -1.
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                // The new document is assigned before Load, so if parsing throws, xml_doc is left
                // empty rather than holding the previous reply.
                xml_doc = new XmlDocument();
                reader = new XmlTextReader(resp.GetResponseStream());
                xml_doc.Load(reader);
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetResponse_GET exception: {0}", ex.Message);
                ret = -1;
            }
            finally
            {
                req = null;
                reader = null;
            }
            return ret;
        }

        /// <summary>
        /// Static helper independent of instance fields: sends HEAD and is true only for status
        /// 200; other 2xx codes give false, and every exception (bad URL, unreachable host, 4xx or
        /// 5xx status) also gives false.
        /// </summary>
        public static Boolean RemoteFileExists(string url)
        {
            try
            {
                //Creating the HttpWebRequest
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //Setting the Request method HEAD, you can also use GET too.
                request.Method = "HEAD";
                //Getting the Web Response.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                //Returns TRUE and FALSE
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                //Any exception will returns false.
                return false;
            }
        }

        /// <summary>
        /// Main transport for every operation below: POSTs cgi_param as a UTF-8 form body to URL
        /// and parses the reply into xml_doc. Returns 0 on success, -1 when the request cannot be
        /// created, the body stream cannot be opened or the reply is not XML, and -1024 when no
        /// response is obtained; callers only compare with 0.
        /// </summary>
        public int GetResponse(int timeout)
        {
            int ret = 0;
            HttpWebRequest req;
            try
            {
                req = (HttpWebRequest)WebRequest.Create(URL);
            }
            catch
            {
                return -1;
            }
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            // timeout is in seconds; the callers pass values from 3 up to 60, becoming 3000 to
            // 60000 ms.
            req.Timeout = timeout * 1000;
            req.ReadWriteTimeout = timeout * 1000;

            req.ProtocolVersion = HttpVersion.Version10;
            req.UseDefaultCredentials = true;
            req.KeepAlive = true;

            // ContentLength must equal the exact byte count and be set before GetRequestStream;
            // UTF-8 bytes can outnumber characters, e.g. "é" takes two bytes.
            byte[] bytes_param = Encoding.UTF8.GetBytes(cgi_param);
            req.ContentLength = bytes_param.Length;

            try
            {
                // Opening the request stream connects to the server; a failure here returns -1 at
                // once and GetResponse is never attempted.
                using (Stream reqStream = req.GetRequestStream())
                {
                    try
                    {
                        reqStream.Write(bytes_param, 0, bytes_param.Length);
                    }
                    catch ( Exception e )
                    {
                        Console.WriteLine("HttpWebRequest.GetRequestStream:Catch Exception 1 : {0}", e); 

                    }
                    finally
                    {
                        reqStream.Close();
                    }
                }
            }
            catch ( Exception e )
            {
                Console.WriteLine("HttpWebRequest.GetRequestStream:Catch Exception 2 : {0}", e);
                return -1;
            }


            try
            {
                // Sending is complete at this point; GetResponse waits for the status line and
                // headers, and throws for non-success codes.
                using (WebResponse wr = req.GetResponse())
                {
                    StreamReader strmreader = null;

                    try
                    {
                        strmreader = new StreamReader(wr.GetResponseStream());
                        // Same ordering as GetResponse1: xml_doc is replaced before Load, so a
                        // parse failure leaves it empty and returns -1.
                        xml_doc = new XmlDocument();
                        xml_doc.Load(strmreader);
                    }
                    catch ( Exception e )
                    {
                        ret = -1;
                        Console.WriteLine("WebResponse.GetResponseStream:Catch Exception 3 : {0}", e);  
                    }
                    finally
                    {
                        // Both readers are closed in finally so the connection is released whether
                        // or not the XML parsed.
                        if (strmreader != null) strmreader.Close();
                        wr.Close();
                    }
                }
            }
            catch ( Exception e )
            {
                // -1024 is kept separate from -1 so a missing or failed response can be told apart
                // from an unparseable one.
                ret = -1024;
                Console.WriteLine("WebResponse.GetResponse:Catch Exception 4 : {0}", e);
            }

            return ret;
        }

        /// <summary>
        /// Prints an element's name, its InnerText (the text of all descendants joined), and its
        /// attributes, then recurses into its children; text, comment and other non-element nodes
        /// print nothing, and null is ignored.
        /// </summary>
        private void OutputNode(XmlNode node)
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

                foreach (XmlNode cnode in node)
                {
                    OutputNode(cnode);
                }
            }
        }

        /// <summary>
        /// Debug dump of the reply; it needs xml_doc loaded with a root element and walks the
        /// root's children and their children through OutputNode.
        /// </summary>
        public void PrintXmlData()
        {
            foreach (XmlNode node in xml_doc.DocumentElement)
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
        /// Reads the reply already in xml_doc without sending a request. The root must be ErrInfo;
        /// the first child element named errno or error is converted and returned. -1 is returned
        /// for no document, another root, or no such child, which looks the same as a device value
        /// of -1.
        /// </summary>
        public int GetXmlErrorCode()
        {
            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            XmlNode errInfo = doc.SelectSingleNode("/ErrInfo");
            if (errInfo == null)
                return -1;
            
            // The whole reply is printed to the console before the search.
            PrintXmlData(); //debug
            foreach (XmlNode error in errInfo.ChildNodes)
            {
                if (error.NodeType == XmlNodeType.Element)
                {
                    if (error.Name == "errno" || error.Name == "error")
                    {
                        // Convert.ToInt32 throws FormatException on non-numeric text, and nothing
                        // in this method catches it.
                        int errno = Convert.ToInt32(error.InnerText);
                        Console.WriteLine( "error code={0}", errno );
                        return errno;
                    }
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Asks the device to synchronise its clock now, against each server in order, with the
        /// given protocol; the result is the device's error value, or -1 for an empty server list,
        /// failed request or missing error element.
        /// </summary>
        public int do_time_sync_now(List<string> servers, string protocol)
        {
            if (servers == null || servers.Count == 0)
                return -1;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "sync");
            set_cgi_param("protocol", protocol);

            // Base of 5 seconds plus 7 per server, e.g. three servers give 5 + 3 × 7 = 26 seconds
            // for the whole request.
            int timeout = 5;
            for (int i = 0; i < servers.Count; i++)
            {
                // Servers are sent as server0, server1, … in list order.
                set_cgi_param("server" + i.ToString(), servers[i]);
                timeout += 7; // plus 7 sec for each server (may blocked)
            }
            
            if (GetResponse(timeout) != 0)
                return -1;
            
            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            // Only the fixed path /ErrInfo/error is read here, unlike GetXmlErrorCode, which also
            // accepts an errno element.
            XmlNode errNode = doc.SelectSingleNode("/ErrInfo/error");
            if (errNode == null)
                return -1;

            // Trim allows whitespace around the number; the returned value is whatever the device
            // reports, including 0.
            return Convert.ToInt32(errNode.InnerText.Trim());
        }

        /// <summary>
        /// Fetches the NTP log and appends one TimeLogsData per log element under the NTPLog root,
        /// keeping existing entries in the caller's list. Each log element must carry time_str,
        /// protocol, result and offset attributes, since they are read without null checks.
        /// </summary>
        public int ParseXmlToNtpLogs(List<TimeLogsData> logs)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            if (GetResponse(3) != 0)
                return -1;

            XmlDocument logsDoc = xml_doc;
            if (logsDoc == null)
                return -1;

            XmlNode logsNode = logsDoc.SelectSingleNode("/NTPLog");
            foreach ( XmlNode modNode in logsNode.ChildNodes)
            {
                // log
                if (modNode.NodeType == XmlNodeType.Element && modNode.Name == "log")
                {
                    TimeLogsData lg = new TimeLogsData();

                    lg.time_str = modNode.Attributes["time_str"].Value;
                    lg.protocol = modNode.Attributes["protocol"].Value;
                    lg.result = modNode.Attributes["result"].Value;
                    // The offset is trimmed and stored; a whitespace-only offset becomes "".
                    if (modNode.Attributes["offset"].Value.Trim() != "")
                        lg.offset = modNode.Attributes["offset"].Value.Trim();
                    else
                        lg.offset = ""; // NTP fail, no offset value, show blank

                    logs.Add(lg);
                }
            }
            return 0;
        }

        /// <summary>
        /// Fetches device information with action=get and writes it into the static
        /// setupui_globals, including the current user's account under AccInfo. Returns -1 only
        /// when the request fails or no document exists; otherwise 0.
        /// </summary>
        public int ParseXmlToSetupui_Globals()
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            if (GetResponse(5) != 0)
                return -1;

            XmlDocument nvrDoc = xml_doc;
            if (nvrDoc == null)
                return -1;

            XmlNode info = nvrDoc.SelectSingleNode("/NVRInfo");

            // The reset happens only after a successful reply, so a failed request leaves the
            // previous globals intact, and any field whose element is absent from the reply keeps
            // its reset value.
            setupui_globals.reset();

            foreach (XmlNode node in info.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    // Numeric elements go through Convert.ToInt32, so non-numeric text throws out
                    // of this method after the reset has already happened.
                    if (node.Name == "cam_num")
                    {
                        setupui_globals.cam_num = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "model")
                    {
                        setupui_globals.model = node.InnerText;
                    }
                    else if (node.Name == "is_standalone")
                    {
                        // True only for the exact text "1"; "true" or " 1" give false.
                        setupui_globals.is_standalone = (node.InnerText == "1") ? true : false;
                    }
                    else if (node.Name == "popup_cam")
                    {
                        // From here the flag elements are presence-only: the element's existence
                        // sets the flag, and its text is not read, so <popup_cam>0</popup_cam>
                        // still sets true.
                        setupui_globals.popup_cam = true;
                    }
                    else if (node.Name == "is_tvwall")
                    {
                        setupui_globals.is_tvwall_on = true; 
                    }
                    else if (node.Name == "CHT")
                    {
                        setupui_globals.is_CHT_MRT = true;
                    }
                    else if (node.Name == "failover")
                    {
                        setupui_globals.failover = true;
                    }
                    else if (node.Name == "docker")
                    {
                        setupui_globals.is_docker = true;
                    }
                    else if (node.Name == "use_cam_desc")
                    {
                        setupui_globals.use_cam_desc = true;
                    }
                    else if (node.Name == "use_cam_proto")
                    {
                        setupui_globals.use_cam_proto = true;
                    }
                    else if (node.Name == "use_vendor_info")
                    {
                        setupui_globals.use_vendor_info = true;
                    }
                    else if (node.Name == "dontkeepalive")
                    {
                        setupui_globals.dontkeepalive = true;
                    }
                    else if ( node.Name == "adminalias" )
                    {
                        setupui_globals.adminalias = true;                        
                    }
                    else if (node.Name == "axis_traff")
                    {
                        setupui_globals.axis_traff = true;
                    }
                    else if (node.Name == "streaming_port")
                    {
                        setupui_globals.streaming_port = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "osdcfg")
                    {
                        setupui_globals.osdcfg = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "din_num")
                    {
                        setupui_globals.din_num = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "dout_num")
                    {
                        setupui_globals.dout_num = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "sdi_num")
                    {
                        setupui_globals.sdi_num = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "sd_num")
                    {
                        setupui_globals.sd_num = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "sdi_enc_1080")
                    {
                        setupui_globals.sdi_enc_1080 = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "AccInfo")
                    {
                        // Counts dev_list elements inside AccInfo: the first goes to dev_list_0,
                        // the second to dev_list_1, and any later ones are counted but not stored.
                        int dev_list_id = 0;
                        foreach (XmlNode info_node in node.ChildNodes)
                        {
                            if (info_node.NodeType == XmlNodeType.Element)
                            {
                                if (info_node.Name == "name")
                                {
                                    setupui_globals.cur_user.name = info_node.InnerText.Trim();
                                }
                                else if (info_node.Name == "enable")
                                {
                                    setupui_globals.cur_user.enable = Convert.ToInt32(info_node.InnerText);
                                }
                                else if (info_node.Name == "type")
                                {
                                    setupui_globals.cur_user.type = Convert.ToInt32(info_node.InnerText);
                                }
                                else if (info_node.Name == "auth")
                                {
                                    setupui_globals.cur_user.auth = Convert.ToInt32(info_node.InnerText);
                                }
                                else if (info_node.Name == "max_view_time")
                                {
                                    setupui_globals.cur_user.max_view_time = info_node.InnerText.Trim();
                                }
                                else if (info_node.Name == "dev_list")
                                {
                                    if (dev_list_id == 0)
                                    {
                                        // Convert.ToUInt32 accepts 0 to 4294967295; a negative or
                                        // larger value throws.
                                        setupui_globals.cur_user.dev_list_0 = Convert.ToUInt32(info_node.InnerText);
                                    }
                                    if (dev_list_id == 1)
                                    {
                                        setupui_globals.cur_user.dev_list_1 = Convert.ToUInt32(info_node.InnerText);
                                    }
                                    dev_list_id++;
                                }
                            }
                        }

                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Logs in with only name and passwd, no action key, waiting up to 20 seconds. The key is
        /// returned only when the LoginInfo reply has errno 0 and an sskey element; otherwise null.
        /// </summary>
        public string ParseXmlToSectionKey()
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            if (GetResponse(20) != 0)
                return null;
            
            XmlDocument login_info = xml_doc;
            if (login_info == null)
                return "";
            
            XmlNode logineds = login_info.SelectSingleNode("/LoginInfo");
            if (logineds == null)
                return null;
            // errno starts at -1, so a reply without an errno element counts as a failure; if
            // errno or sskey appear more than once, the last one wins.
            int errno = -1;
            string sskey = null;
            
            foreach (XmlNode logined in logineds.ChildNodes)
            {
                if (logined.NodeType == XmlNodeType.Element)
                {
                    if (logined.Name == "errno")
                    {
                        errno = Convert.ToInt32(logined.InnerText);
                    }
                    else if (logined.Name == "sskey")
                    {
                        // The key is trimmed, so surrounding whitespace in the reply is not
                        // returned.
                        sskey = logined.InnerText.Trim();
                    }
                }
            }
            if ( errno == 0 && sskey != null )
            {
                return sskey;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Convenience overload with a 60-second timeout.
        /// </summary>
        public int ParseXmlToStreamProfiles(List<ProfileCtx> profile_list, DevAttr dev_attr, int cam_id)
        {
            return ParseXmlToStreamProfiles(profile_list, dev_attr, cam_id, 60);
        }

        /// <summary>
        /// Fetches a camera's stream profiles and appends one ProfileCtx per profile element under
        /// /StreamInfo/module, in document order. A profile's position in that order is its
        /// profile_id, used for stream matching, for the resolution XPath and for
        /// settings.profile_id. Returns -1 when the request fails or no module element exists.
        /// </summary>
        public int ParseXmlToStreamProfiles(List<ProfileCtx> profile_list, DevAttr dev_attr, int cam_id, int timeout)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            set_cgi_param("cam_id", cam_id.ToString());

            int ret = GetResponse(timeout);
            Console.WriteLine("ParseXmlToStreamProfiles: param={0} ret={1}", log_safe(cgi_param), ret);
            if (ret != 0)
                return -1;

            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            XmlNode info = doc.SelectSingleNode("/StreamInfo/module");
            if (info == null)
            {
                //不一定要有自訂組合(因為有可能還没設定自訂組合)
                return -1;
            }

            // profile id list (support: part of rtspri in profile)
            List<int> profile_id_list = new List <int>();
            // Collects the integer value of every profile_id element under module, in document
            // order; when any exist they decide cur_stream_id instead of the per-profile stream_id
            // attributes.
            XmlNodeList profile_id_nodes = doc.SelectNodes("/StreamInfo/module/profile_id");
            if ( profile_id_nodes != null )
            {
                int i = 0;
                
                foreach (XmlNode profile_id_node in profile_id_nodes)
                {
                    if (profile_id_node.NodeType == XmlNodeType.Element)
                    {
                        int node_profile_id = Convert.ToInt32(profile_id_node.InnerText);
                        profile_id_list.Add(node_profile_id); // save it, use later

                        // Each profile_id element must carry a stream_id attribute for this log
                        // line to run.
                        Console.WriteLine("!!!!==========> profile_id stream_id={0} node_value={1}", profile_id_node.Attributes["stream_id"].Value, profile_id_node.InnerText);

                        i++;
                    }
                }
            }

            XmlNodeList profile_nodes = doc.SelectNodes("/StreamInfo/module/profile");
            if (profile_nodes == null)
                return -1;
            
            int profile_id = 0;

            foreach (XmlNode profile_node in profile_nodes)
            {
                ProfileCtx profile_ctx = new ProfileCtx();
                profile_ctx.cur_stream_id = 0;
                // The profile at position p gets cur_stream_id j+1, where j is the last index in
                // profile_id_list holding p; unlisted profiles keep 0. Example: list [2, 0] gives
                // profile 0 → 2, profile 1 → 0, profile 2 → 1.
                if ( profile_id_list != null && profile_id_list.Count > 0 ) // support: <profile profile_id= "0:1:2" rtspri="0" > 
                {
                    int j = 0;

                    foreach (int pid in profile_id_list) 
                    {
                        if (pid == profile_id) 
                        {
                            profile_ctx.cur_stream_id = j + 1;
                        }
                        j++;
                    }
                } 
                else
                {
                    // Without profile_id elements the profile's own attributes decide: stream_id n
                    // gives n+1 (0 → 1), stream_id -1 leaves 0, stream2="1" overrides with 3, and
                    // a profile lacking stream_id gets -1.
                    if (profile_node.Attributes != null && profile_node.Attributes["stream_id"] != null)
                    {
                        int stream_id = Convert.ToInt32(profile_node.Attributes["stream_id"].Value);
                        if (stream_id != -1)
                        {
                            profile_ctx.cur_stream_id = stream_id + 1;
                        }

                        if (profile_node.Attributes["stream2"] != null) // for 520 + 520
                        {
                            if (Convert.ToInt32(profile_node.Attributes["stream2"].Value) == 1)
                                profile_ctx.cur_stream_id = 3; 
                        }
                    }
                    else
                    {
                        profile_ctx.cur_stream_id = -1;
                    }
                }

                foreach (XmlNode node in profile_node.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "capacity")
                        {
                            profile_ctx.capacity = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "codec")
                        {
                            // The number is cast straight to CODEC_SET_FLAGS, so values outside
                            // its named members are kept as raw numbers.
                            profile_ctx.codec = (CODEC_SET_FLAGS)Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "h265")
                        {
                            // h265 text 1 maps to 1; any other number maps to 2.
                            profile_ctx.h265_h264 = (Convert.ToInt32(node.InnerText) == 1) ? 1 : (2) ;
                        }
                        else if (node.Name == "resolution")
                        {
                            // Looks the profile up again by its id attribute, e.g. profile_id 1
                            // gives "/StreamInfo/module/profile[@id='1']/resolution"; this matches
                            // only when the id attribute equals the profile's document position.
                            string node_id = "[@id='" + profile_id.ToString() + "']";
                            string reso_str = "/StreamInfo/module/profile" + node_id + "/resolution";
                            // Every resolution child of that profile is collected at once, so a
                            // second resolution element re-runs this branch and rebuilds the same
                            // list.
                            XmlNodeList reso_nodes = doc.SelectNodes(reso_str);
                            
                            List<Resolution> reso_list = new List<Resolution>();
                            foreach (XmlNode reso_node in reso_nodes)
                            {
                                Resolution reso;
                                // Resolution must be a value type for this local to be used
                                // without new; zeroing first means a missing height or width stays
                                // 0.
                                reso.height = 0;
                                reso.width = 0;
                                foreach (XmlNode child_node in reso_node.ChildNodes)
                                {
                                    if (child_node.NodeType == XmlNodeType.Element)
                                    {
                                        if (child_node.Name == "height")
                                        {
                                            reso.height = Convert.ToInt32(child_node.InnerText);
                                        }
                                        else if (child_node.Name == "width")
                                        {
                                            reso.width = Convert.ToInt32(child_node.InnerText);
                                        }
                                    }
                                }
                                reso_list.Add(reso);
                            }

                            profile_ctx.reso = reso_list;
                        }
                        else if (node.Name == "use_qual_str")
                        {
                            profile_ctx.use_qual_str = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "qual_str")
                        {
                            char[] charArr = { ':' };
                            // Splits on ':' and drops empty pieces, e.g. "low:mid::high" gives
                            // three entries.
                            string[] strArr = node.InnerText.Split(charArr, StringSplitOptions.RemoveEmptyEntries);
                            profile_ctx.qual_str = new List<string>();
                            foreach (string str in strArr)
                            {
                                profile_ctx.qual_str.Add(str);
                            }

                            // Numeric qualities are parsed only if use_qual_str is 0 when qual_str
                            // is reached, so use_qual_str must come earlier in the reply to take
                            // effect; in that case every piece must be numeric or Convert.ToInt32
                            // throws.
                            if (profile_ctx.use_qual_str == 0)
                            {
                                profile_ctx.qual = new List<int>();
                                foreach (string str in strArr)
                                {
                                    profile_ctx.qual.Add(Convert.ToInt32(str));
                                }
                            }
                        }
                        else if (node.Name == "fps_str")
                        {
                            // Same ':'-separated format as qual_str, e.g. "30:15:5" gives [30, 15,
                            // 5].
                            char[] charArr = { ':' };
                            string[] strArr = node.InnerText.Split(charArr, StringSplitOptions.RemoveEmptyEntries);
                            profile_ctx.fps = new List<int>();
                            foreach (string str in strArr)
                            {
                                profile_ctx.fps.Add(Convert.ToInt32(str));
                            }
                        }
                        else if (node.Name == "bps_str")
                        {
                            char[] charArr = { ':' };
                            string[] strArr = node.InnerText.Split(charArr, StringSplitOptions.RemoveEmptyEntries);
                            profile_ctx.bps = new List<int>();
                            foreach (string str in strArr)
                            {
                                profile_ctx.bps.Add(Convert.ToInt32(str));
                            }
                        }
                        else if (node.Name == "gop")
                        {
                            // The gop element must have both min and max attributes; the element's
                            // text is not read.
                            profile_ctx.gop_min = Convert.ToInt32(node.Attributes["min"].Value);
                            profile_ctx.gop_max = Convert.ToInt32(node.Attributes["max"].Value);
                        }
                        else if (node.Name == "settings")
                        {
                            // A fresh enc_config is stamped with the profile's position; its
                            // fields are filled from whichever child elements are present.
                            profile_ctx.settings = new enc_config();
                            profile_ctx.settings.profile_id = profile_id;
                            foreach (XmlNode settings_node in node.ChildNodes)
                            {
                                if (settings_node.NodeType == XmlNodeType.Element)
                                {
                                    if (settings_node.Name == "codec")
                                    {
                                        profile_ctx.settings.codec = Convert.ToInt32(settings_node.InnerText);
                                        
                                    }
                                    else if (settings_node.Name == "fps")
                                    {
                                        profile_ctx.settings.fps = Convert.ToInt32(settings_node.InnerText);
                                        
                                    }
                                    else if (settings_node.Name == "qual")
                                    {
                                        profile_ctx.settings.qual = Convert.ToInt32(settings_node.InnerText);
                                        
                                    }
                                    else if (settings_node.Name == "bitrate")
                                    {
                                        profile_ctx.settings.bitrate = Convert.ToInt32(settings_node.InnerText);
                                        
                                    }
                                    else if (settings_node.Name == "gop")
                                    {
                                        profile_ctx.settings.gop = Convert.ToInt32(settings_node.InnerText);
                                       
                                    }
                                    else if (settings_node.Name == "reso_width")
                                    {
                                        profile_ctx.settings.reso_width = Convert.ToInt32(settings_node.InnerText);
                                        
                                    }
                                    else if (settings_node.Name == "reso_height")
                                    {
                                        profile_ctx.settings.reso_height = Convert.ToInt32(settings_node.InnerText);
                                        
                                    }
                                    else if (settings_node.Name == "url")
                                    {
                                        profile_ctx.settings.url = settings_node.InnerText;
                                        
                                    }
                                }
                            }
                        }
                    }
                }
                profile_list.Add(profile_ctx);
                
                profile_id++;
            }
            Console.WriteLine("ParseXmlToStreamProfiles: end....");
            
            return 0;
        }

        /// <summary>
        /// Sends action=set with type=encode for the camera; 0 means only that the request
        /// completed and the reply parsed as XML, since no error element in the reply is checked.
        /// </summary>
        public int XmlSetStreamType(DevAttr dev_attr, int cam_id, int stream_type)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("type", "encode");
            set_cgi_param("cam_id", cam_id.ToString());
            set_cgi_param("stream_type", stream_type.ToString());

            Console.WriteLine("XmlSetStreamType : cgi_request = {0}", log_safe(cgi_param));
            if (GetResponse(5) != 0)
                return -1;

            return 0;
        }

        /// <summary>
        /// Reads the camera's stream type; stream_type is left unchanged when the reply has no
        /// /StreamInfo/stream_type element, and the method still returns 0.
        /// </summary>
        public int XmlGetStreamType(DevAttr dev_attr, int cam_id, ref int stream_type)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_stream_type");
            set_cgi_param("cam_id", cam_id.ToString());

            Console.WriteLine("XmlSetStreamType : cgi_request = {0}", log_safe(cgi_param));
            if (GetResponse(5) != 0)
                return -1;

            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            XmlNode strtype_node = doc.SelectSingleNode("/StreamInfo/stream_type");
            if (strtype_node != null)
            {
                stream_type = Convert.ToInt32(strtype_node.InnerText);
            }

            return 0;
        }

        /// <summary>
        /// Fetches current encoder settings and appends one enc_config per stream element, keeping
        /// earlier entries. stream_type is updated only when the reply contains it.
        /// </summary>
        public int ParseXmlToStreamEncInfo(List<enc_config> enc_info, DevAttr dev_attr, int cam_id, ref int stream_type)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            set_cgi_param("type", "encode");
            set_cgi_param("cam_id", cam_id.ToString());
            if (GetResponse(60) != 0)
                return -1;

            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            XmlNodeList stream_nodes = doc.SelectNodes("/StreamInfo/stream");
            if (stream_nodes == null)
                return -1;

            XmlNode strtype_node = doc.SelectSingleNode("/StreamInfo/stream_type");
            if (strtype_node != null)
            {
                stream_type = Convert.ToInt32(strtype_node.InnerText);
            }

            foreach (XmlNode stream_node in stream_nodes)
            {
                enc_config encinfo = new enc_config();
                // -1 marks a stream whose reply has no profile_id element.
                encinfo.profile_id = -1;
                foreach (XmlNode node in stream_node.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "profile_id")
                        {
                            encinfo.profile_id = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "codec")
                        {
                            encinfo.codec = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "fps")
                        {
                            encinfo.fps = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "qual")
                        {
                            encinfo.qual = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "bitrate")
                        {
                            encinfo.bitrate = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "reso_width")
                        {
                            encinfo.reso_width = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "reso_height")
                        {
                            encinfo.reso_height = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "gop")
                        {
                            encinfo.gop = Convert.ToInt32(node.InnerText);
                        }
                    }
                }
                enc_info.Add(encinfo);
            }

            return 0;
        }

        /// <summary>
        /// Fills the caller's img_config with the camera's image settings from /StreamInfo/image;
        /// fields whose elements are absent keep their previous values, and a missing image element
        /// gives -1.
        /// </summary>
        public int ParseXmlToStreamImageInfo(img_config img_info, DevAttr dev_attr, int cam_id)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            set_cgi_param("type", "image");
            set_cgi_param("cam_id", cam_id.ToString());
            if (GetResponse(40) != 0)
                return -1;

            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            XmlNode image_node = doc.SelectSingleNode("/StreamInfo/image");
            if (image_node == null)
                return -1;

            foreach (XmlNode node in image_node.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name == "attr")
                    {
                        img_info.attr = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "bright")
                    {
                        img_info.bright = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "contrast")
                    {
                        img_info.contrast = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "HUE")
                    {
                        img_info.HUE = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "saturation")
                    {
                        img_info.saturation = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "sharp")
                    {
                        img_info.sharp = Convert.ToInt32(node.InnerText);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Fetches one account with only name and passwd, no action key, and copies it into acc,
        /// using the same dev_list rule as the AccInfo branch above.
        /// </summary>
        public int ParseXmlToAccData(AccConfig acc)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            if (GetResponse(5) != 0)
                return -1;
            
            XmlDocument info_doc = xml_doc;
            if (info_doc == null)
                return -1;
                
            // The XPath is relative to the document node, so it matches only a root element named
            // AccInfo.
            XmlNode info = info_doc.SelectSingleNode("AccInfo");
            int dev_list_id = 0;

            foreach (XmlNode node in info.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name == "name")
                    {
                        acc.name = node.InnerText.Trim();
                    }
                    else if (node.Name == "enable")
                    {
                        acc.enable = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "type")
                    {
                        acc.type = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "auth")
                    {
                        acc.auth = Convert.ToInt32(node.InnerText);
                    }
                    else if (node.Name == "max_view_time")
                    {
                        acc.max_view_time = node.InnerText.Trim();
                    }
                    else if (node.Name == "dev_list")
                    {
                        if (dev_list_id == 0)
                        {
                            acc.dev_list_0 = Convert.ToUInt32(node.InnerText);
                        }

                        if (dev_list_id == 1)
                        {
                            acc.dev_list_1 = Convert.ToUInt32(node.InnerText);
                        }

                        dev_list_id++;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Asks the device how many channels the host at ip and port has; cam_num is written only
        /// on success, and a reply without /NVRInfo/cam_num gives -1.
        /// </summary>
        public int query_channel_number(string ip, int port, ref int cam_num)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "query_channel_no");
            set_cgi_param("ip", ip);
            set_cgi_param("port", port.ToString());
            if (GetResponse(5) != 0)
                return -1;

            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            XmlNode camnumNode = doc.SelectSingleNode("/NVRInfo/cam_num");
            if (camnumNode != null )
            {
                cam_num = Convert.ToInt32(camnumNode.InnerText);
           }
            else
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Reads the DTV signal status text for one camera index; a reply without /DtvInfo/stat
        /// still returns 0 and leaves sig_info unchanged.
        /// </summary>
        public int get_dtv_sigal_info(int cam_idx, ref string sig_info)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_dtv_sig_stat");
            set_cgi_param("cam_idx", cam_idx.ToString());
            if (GetResponse(5) != 0)
                return -1;

            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;

            XmlNode stat_node = doc.SelectSingleNode("/DtvInfo/stat");
            if (stat_node != null)
            {
                sig_info = stat_node.InnerText;
            }

            return 0;
        }

        /// <summary>
        /// Sends enable as its integer text; the result reflects only whether the request completed
        /// and the reply parsed as XML.
        /// </summary>
        public int set_motion_enable(int cam_idx, int enable)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_motion");
            set_cgi_param("cam_idx", cam_idx.ToString());
            set_cgi_param("enable", enable.ToString());
            if (GetResponse(5) != 0)
                return -1;

            return 0;
        }
    } // class       
}
