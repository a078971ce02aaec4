/*
 * Talks to a device's CGI scripts over HTTP or HTTPS by posting form-encoded parameters and
 * parsing the XML each script returns. A constructor fixes the target URL and the login pair. Each
 * request method then clears the parameter string, appends the credentials and its own fields with
 * set_cgi_param, calls GetResponse, and reads the xml_doc that GetResponse leaves behind. The
 * parsers walk fixed element paths and copy recognised child elements into caller-supplied lists,
 * ref arguments or objects. They return -1 (or null for the login key) when the request fails or
 * the expected root element is absent. Because cgi_param and xml_doc are instance state reused by
 * every call, calls on one instance must not overlap.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml;

namespace SetupHelperDll
{
    public partial class CGIRequest
    {
        /// <summary>
        /// Full script address built by set_cgi_path or https_set_cgi_path; GetResponse posts to
        /// it, so a constructor or one of those methods must run before any request.
        /// </summary>
        public string URL;
        /// <summary>
        /// Form body as name=value pairs joined by '&amp;'; null means no pairs yet, which
        /// set_cgi_param uses to decide whether a separator is needed.
        /// </summary>
        public string cgi_param;
        public string debug_msg;
        /// <summary>
        /// Class-wide HTTPS port read only by the five-argument constructor; zero or less falls
        /// back to 443 in https_set_cgi_path.
        /// </summary>
        public static int https_port;
        /// <summary>
        /// Login pair kept from construction and resent as form fields by every request method
        /// below.
        /// </summary>
        private string name, passwd;
        /// <summary>
        /// Class-wide switch read by the five-argument constructor, so it decides the scheme for
        /// every instance built that way after it is set.
        /// </summary>
        public static Boolean use_https;
        private string DEF_AD_CFG_FILE = "@ad_user.xml";
        /// <summary>
        /// Document parsed from the most recent reply. GetResponse replaces it only once a response
        /// stream is being read, so after an earlier failure it still holds the previous reply.
        /// </summary>
        public XmlDocument xml_doc;

        /// <summary>
        /// Picks the scheme from the static use_https and, for HTTPS, the static https_port, so the
        /// port argument is used only for plain HTTP. With HTTPS it also sets TLS 1.2 for the whole
        /// process through ServicePointManager before building the URL.
        /// </summary>
        public CGIRequest(string ip, int port, string login_name, string login_passwd, string cgi_path)
        {
            if (use_https == true)
            {
                if (!HttpsServerCertificateValidationCallback)
                {
                    ServicePointManager.ServerCertificateValidationCallback = 
                        (o, p, q, r) =>
                        {
                            return true;
                        };

                    HttpsServerCertificateValidationCallback = true;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                https_set_cgi_path(ip, https_port, login_name, login_passwd, cgi_path);
            }            
            else
                set_cgi_path(ip, port, login_name, login_passwd, cgi_path);
        }

        /// <summary>
        /// Same setup as the other constructor, but the caller passes the HTTPS switch and port
        /// directly instead of relying on the static fields, so instances built this way can differ
        /// from each other.
        /// </summary>
        public CGIRequest(string ip, int port, int httpsPort, string login_name, string login_passwd, string cgi_path, Boolean use_ssl)
        {
            if (use_ssl == true)
            {
                if (!HttpsServerCertificateValidationCallback)
                {
                    ServicePointManager.ServerCertificateValidationCallback =
                        (o, p, q, r) =>
                        {
                            return true;
                        };

                    HttpsServerCertificateValidationCallback = true;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                https_set_cgi_path(ip, httpsPort, login_name, login_passwd, cgi_path);
            }
            else            
                set_cgi_path(ip, port, login_name, login_passwd, cgi_path);
        }

        public void https_set_cgi_path(string ip, int https_port, string login_name, string login_passwd, string cgi_path)
        {
            if (https_port <= 0)
                https_port = 443;
            this.URL = "https://" + ip + ":" + https_port + "/cgi-bin/" + cgi_path;
            this.name = login_name;
            this.passwd = login_passwd;
        }
        
        public void set_cgi_path(string ip, int port, string login_name, string login_passwd, string cgi_path)
        {
            if (port <= 0)
                port = 80;
            this.URL = "http://" + ip + ":" + port + "/cgi-bin/" + cgi_path;
            this.name = login_name;
            this.passwd = login_passwd;
        }

        /// <summary>
        /// Resets the body to null; every request method below calls this first so fields from an
        /// earlier request are not sent again.
        /// </summary>
        public void clear_cgi_param()
        {
            this.cgi_param = null;
        }

        /// <summary>
        /// Appends one pair, adding '&amp;' only when something is already there. After clearing,
        /// ("name","a") then ("action","get") yields name=a&amp;action=get. Values go in exactly as
        /// given, and a repeated name is appended again rather than replaced.
        /// </summary>
        public void set_cgi_param(string param_name, string param_value)
        {
            if (this.cgi_param != null)
                this.cgi_param = this.cgi_param + "&";

            this.cgi_param = this.cgi_param + param_name + "=" + param_value;
        }
        
        /// <summary>
        /// Sends a HEAD request and reports true only for status 200. Any exception gives false,
        /// including the WebException that HttpWebRequest raises for error statuses.
        /// </summary>
        public static bool RemoteFileExists(string url)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;                
                return (response.StatusCode == HttpStatusCode.OK);
            }
            catch
            {
                return false;
            }
        }        

        /// <summary>
        /// Posts cgi_param to URL as an HTTP/1.0 form and loads the reply into xml_doc. The timeout
        /// is in seconds and covers both the whole request and each stream read or write, so 5
        /// becomes 5000 ms. Returns -1 when the request cannot be created, the body cannot be sent
        /// or the reply is not valid XML. Returns -1024 when no response is obtained, which with
        /// HttpWebRequest also covers timeouts and error statuses.
        /// </summary>
        public int GetResponse(int timeout)
        {
            // Stays at the success code unless a later step changes it.
            int return_code = (int)Error_Code.SOLREVEX_NO_ERROR;

            HttpWebRequest Req;
            try
            {
                Req = (HttpWebRequest)WebRequest.Create(URL);
            }
            catch (System.Exception)
            {
                // An address that WebRequest.Create rejects, such as a null or malformed URL, ends
                // the call before any network traffic and leaves xml_doc as it was.
                return -1;
            }
            Req.Method = "POST";
            Req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            Req.Timeout = timeout * 1000;
            Req.ReadWriteTimeout = timeout * 1000;
            Req.ProtocolVersion = HttpVersion.Version10;
            Req.UseDefaultCredentials = true;
            Byte[] bt = System.Text.Encoding.ASCII.GetBytes(cgi_param);
            // The declared length is taken from the encoded array, so it matches the bytes written
            // below.
            Req.ContentLength = bt.Length;            
            try
            {
                using (Stream reqstrm = Req.GetRequestStream())
                {
                    try
                    {
                        reqstrm.Write(bt, 0, bt.Length);
                    }
                    catch (System.Exception Ex)
                    {
                        // A write failure is only logged; the method still goes on to request the
                        // response.
                        Console.WriteLine("HttpWebRequest.GetRequestStream:Catch Exception 1 : {0}", Ex);
                    }
                    finally
                    {
                        reqstrm.Close();
                    }
                }
            }
            catch (System.Exception Ex)
            {
                Console.WriteLine("HttpWebRequest.GetRequestStream:Catch Exception 2 : {0} {1}", Ex, URL);                
                // Failure to open the request stream, such as a refused connection, returns -1
                // without touching xml_doc.
                return -1;
            }
            try
            {
                // HttpWebRequest throws here for timeouts and non-success statuses, and those
                // cases land in the -1024 branch below.
                WebResponse Resp = Req.GetResponse();
                using (Resp)
                {
                    StreamReader Strmrd = null;
                    try
                    {
                        Stream Strm = Resp.GetResponseStream();

                        Strmrd = new StreamReader(Strm);

                        // A fresh document is created before loading, so a reply that fails to
                        // parse leaves xml_doc empty rather than holding the previous reply.
                        xml_doc = new XmlDocument();

                        xml_doc.Load(Strmrd);
                    }
                    catch (System.Exception Ex)
                    {
                        return_code = -1;

                        Console.WriteLine("WebResponse.GetResponseStream:Catch Exception 3 : {0}", Ex);
                    }
                    finally
                    {
                        if (Strmrd != null)
                            Strmrd.Close();
                    }
                }
            }
            catch (System.Exception Ex)
            {
                // Separate code for failures in obtaining the response itself; callers that only
                // compare with the success code treat it like -1.
                return_code = -1024;

                Console.WriteLine("WebResponse.GetResponse:Catch Exception 4 : {0}", Ex);                
            }

            return return_code;
        }     

        /// <summary>
        /// Writes an element's name, inner text and attributes on one console line, then recurses
        /// into its children. Non-element nodes such as text or comments produce no output.
        /// </summary>
        private void OutputNode(XmlNode node)
        {
            if (node == null)
                return;

            if (node.NodeType == XmlNodeType.Element)
            {
                Console.Write("node_Name:{0}, node_Value={1}, ", node.Name, node.InnerText);
                XmlAttributeCollection nls = node.Attributes;
                foreach (XmlAttribute attr in nls)
                {
                    Console.Write("{0}={1}, ", attr.Name, attr.Value);
                }
                Console.WriteLine("");
                foreach (XmlNode cn in node)
                {
                    OutputNode(cn);
                }
            }

        }

        /// <summary>
        /// Dumps the children of the document's root element, and their children, to the console
        /// through OutputNode. It needs xml_doc to hold a loaded document with a root element.
        /// </summary>
        public void PrintXmlData()
        {
            XmlDocument doc = this.xml_doc;
            foreach (XmlNode node in doc.DocumentElement)
            {
                OutputNode(node);
                if (node.HasChildNodes)
                {
                    foreach (XmlNode cn in node.ChildNodes)
                    {
                        OutputNode(cn);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the integer inside the first error element under an ErrInfo root, so
        /// &lt;ErrInfo&gt;&lt;error&gt;3&lt;/error&gt;&lt;/ErrInfo&gt; gives 3. Returns -1 when the
        /// root is not ErrInfo or no error element exists.
        /// </summary>
        public int GetXmlErrorCode()
        {
            XmlDocument doc = this.xml_doc;
            XmlNode node = doc.SelectSingleNode("/ErrInfo");

            // The whole reply is printed before the root check, so it is logged even when the root
            // is something else.
            this.PrintXmlData();

            if (node == null)
                return -1;

            foreach (XmlNode cn in node.ChildNodes)
            {
                if (cn.NodeType == XmlNodeType.Element)
                {
                    if (cn.Name == "error")
                    {
                        // Convert.ToInt32 throws on text that is not a whole number, and nothing
                        // here catches it. The same holds for every numeric conversion in the
                        // parsers below.
                        int code = Convert.ToInt32(cn.InnerText);
                        Console.WriteLine("error code={0}", code);
                        return code;
                    }
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Requests the time-sync log with action=get and a 3-second timeout. It appends one
        /// TimeLogsData per log element under the NTPLog root, in document order, keeping entries
        /// already in logs. Returns -1 when the request fails or the root is missing.
        /// </summary>
        public int ParseXmlToNtpLogs(List<TimeLogsData> logs)
        {
            this.clear_cgi_param();
            /*
            **PARAMETERS**
            name: login account
            passwd: login password
            action: get
            **RESPONSE**
            1. Error
            2. success open
                <NTPLog>
                    <log time_str="2011-01-11 16:57:17" protocol="manaual" result="success" offset="-17"/>
                    <log time_str="2011-01-12 16:02:14" protocol="manual" result="success" offset="23"/>
                </NTPLog>
            */

            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");

            if (this.GetResponse(3) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }           

            if (this.xml_doc == null)
                return -1;

            XmlDocument doc = this.xml_doc;
            // A reply with any other root, such as an ErrInfo answer, is reported as -1 before any
            // entry is added.
            XmlNode configNode = doc.SelectSingleNode("/NTPLog");

            if(configNode == null)
                return -1;

            foreach (XmlNode cn in configNode.ChildNodes)
            {
                if (cn.NodeType == XmlNodeType.Element)
                {
                    if (cn.Name == "log")
                    {
                        TimeLogsData data = new TimeLogsData();
                        // The time_str, protocol, result and offset attributes are indexed
                        // directly, so each log element is expected to carry all four.
                        data.time_str = cn.Attributes["time_str"].Value;
                        data.protocol = cn.Attributes["protocol"].Value;
                        data.result = cn.Attributes["result"].Value;
                            
                        // The offset is stored trimmed, so " -17 " becomes "-17"; whitespace-only
                        // offsets become the empty string.
                        if (cn.Attributes["offset"].Value.Trim() != "")
                            data.offset = cn.Attributes["offset"].Value.Trim();
                        else
                            data.offset = "";
                        logs.Add(data);
                    }
                }
            }
            
            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }

        /// <summary>
        /// Queries device capacity with a 5-second timeout and writes cam_num, din_num and dout_num
        /// from the NVRInfo root. Each ref argument changes only when its element is present, so
        /// callers should preset defaults. A repeated element overwrites the earlier value.
        /// </summary>
        public int ParseXmlTo_DevCapacity(ref int cam_num, ref int din_num, ref int dout_num)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");

            if (this.GetResponse(5) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }

            XmlDocument doc = this.xml_doc;

            if (doc == null)
                return -1;

            XmlNode configNode = doc.SelectSingleNode("/NVRInfo");

            if (configNode == null)
                return -1;

            foreach (XmlNode cn in configNode.ChildNodes)
            {
                if (cn.NodeType == XmlNodeType.Element)
                {
                    if (cn.Name == "cam_num")
                    {
                        cam_num = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "din_num")
                    {
                        din_num = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "dout_num")
                    {
                        dout_num = Convert.ToInt32(cn.InnerText);
                    }
                }
            }

            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }

        /// <summary>
        /// Sends one ptz command, passing ptz_cmd as the numeric action together with the camera
        /// and speed, and waits up to 3 seconds. The result is the device's own error element value
        /// from GetXmlErrorCode, or -1 when the request fails or no error element comes back.
        /// </summary>
        public int call_ptz_command(int cam_id, int ptz_cmd, int speed)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", ptz_cmd.ToString());
            this.set_cgi_param("cam_id", cam_id.ToString());
            this.set_cgi_param("speed", speed.ToString());

            Console.WriteLine("ptz_cmd={0}", ptz_cmd);

            if (this.GetResponse(3) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }            

            if (this.xml_doc == null)
                return -1;

            // Besides reading the code, GetXmlErrorCode prints the whole reply to the console.
            return GetXmlErrorCode();
        }

        /// <summary>
        /// Sends ptz_cmd as the action with the camera and the preset number as pos, allowing 5
        /// seconds. Unlike call_ptz_command it does not read an error element: any reply that loads
        /// into xml_doc counts as success.
        /// </summary>
        public int ptz_goto_preset(int cam_id, int ptz_cmd, int preset)
        {
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", ptz_cmd.ToString());
            this.set_cgi_param("cam_id", cam_id.ToString());
            this.set_cgi_param("pos", preset.ToString());

            if (this.GetResponse(5) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }

            if (this.xml_doc == null)
                return -1;

            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }

        /// <summary>
        /// Fetches the NVRInfo reply with a 5-second timeout and copies its fields into
        /// setup_globals rather than into arguments. The http_port element fills web_port. Fields
        /// whose elements are absent keep their earlier values.
        /// </summary>
        public int ParseXmlToSetupui_Globals()
        {
            XmlDocument doc;
            XmlNode configNode;

            int i;

            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");

            if (this.GetResponse(5) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }

            doc = this.xml_doc;

            if (doc == null)
                return -1;

            configNode = doc.SelectSingleNode("/NVRInfo");

            if (configNode == null)
                return -1;

            foreach (XmlNode cn in configNode.ChildNodes)
            {
                if (cn.NodeType == XmlNodeType.Element)
                {
                    if (cn.Name == "cam_num")
                    {
                        setup_globals.cam_num = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "model")
                    {
                        setup_globals.model = cn.InnerText;
                    }
                    else if (cn.Name == "streaming_port")
                    {
                        setup_globals.streaming_port = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "http_port")
                    {
                        setup_globals.web_port = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "din_num")
                    {
                        setup_globals.din_num = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "dout_num")
                    {
                        setup_globals.dout_num = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "osdcfg")
                    {
                        setup_globals.osdcfg = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "AccInfo")
                    {
                        // Counts dev_list elements within this AccInfo block. The first fills
                        // dev_list_0, the second fills dev_list_1, and any further ones are
                        // counted but not stored.
                        i = 0;
                        foreach (XmlNode cc in cn.ChildNodes)
                        {
                            if (cc.NodeType == XmlNodeType.Element)
                            {
                                if (cc.Name == "name")
                                {
                                    // name and max_view_time are kept as trimmed text, while
                                    // enable, type, auth and the dev_list values go through
                                    // numeric conversion.
                                    setup_globals.cur_user.name = cc.InnerText.Trim();
                                }
                                else if (cc.Name == "enable")
                                {
                                    setup_globals.cur_user.enable = Convert.ToInt32(cc.InnerText);
                                } 
                                else if (cc.Name == "type")
                                {
                                    setup_globals.cur_user.type = Convert.ToInt32(cc.InnerText);
                                }
                                else if (cc.Name == "auth")
                                {
                                    setup_globals.cur_user.auth = Convert.ToInt32(cc.InnerText);
                                }
                                else if (cc.Name == "max_view_time")
                                {
                                    setup_globals.cur_user.max_view_time = cc.InnerText.Trim();
                                }
                                else if (cc.Name == "dev_list")
                                {
                                    if (i == 0)
                                        setup_globals.cur_user.dev_list_0 = Convert.ToUInt32(cc.InnerText);
                                    
                                    if (i == 1)
                                        setup_globals.cur_user.dev_list_1 = Convert.ToUInt32(cc.InnerText);
                                    i++;
                                }
                            }
                        }
                    }
                }
            }

            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }

        /// <summary>
        /// Logs in by posting only the login pair, with no action field, and returns the session
        /// key from the LoginInfo reply. The key is returned only when an errno element equal to
        /// the success code and an sskey element are both present. max_view_time is written
        /// whenever its element appears, even if the method then returns null.
        /// </summary>
        public string ParseXmlToSectionKey(ref int max_view_time)
        {
            XmlDocument doc;
            XmlNode configNode; 

            /*
            * Example of login.cgi 
            * result:
            * 1. Error
            * 2. Success
                <LoginInfo>
	                <errno>0</errno>
	                <sskey>0a9b12ee137944aa98a53b15a88abd26</sskey>
	                <max_view_time>120</max_view_time>
                </LoginInfo>
            */
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);

            if (this.GetResponse(5) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return null;
            }

            doc = this.xml_doc;

            if (doc == null)
                return null;

            configNode = doc.SelectSingleNode("/LoginInfo");
            // Starts at -1, the value GetResponse uses for failure, so a reply with no errno
            // element is not taken as a successful login.
            int login_errno=-1;
            string temp_sskey = null;

            if (configNode == null)
                return null;

            foreach (XmlNode cn in configNode.ChildNodes)
            {
                if (cn.NodeType == XmlNodeType.Element)
                {
                    if (cn.Name == "errno")
                    {
                        login_errno = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "sskey")
                    {
                        // Trimmed so surrounding whitespace or line breaks inside the element do
                        // not end up in the key.
                        temp_sskey = cn.InnerText.Trim();
                    }
                    else if (cn.Name == "max_view_time")
                    {
                        max_view_time = Convert.ToInt32(cn.InnerText.Trim());
                    }
                }
            }

            if (login_errno == (int)Error_Code.SOLREVEX_NO_ERROR && temp_sskey != null)
            {
                return temp_sskey;
            }

            return null;
        }

        /// <summary>
        /// Same login exchange as the overload above, but any max_view_time element in the reply is
        /// ignored.
        /// </summary>
        public string ParseXmlToSectionKey()
        {
            XmlDocument doc;
            XmlNode configNode; 

            /*
            * Example of login.cgi 
            * result:
            * 1. Error
            * 2. Success
                <LoginInfo>
	                <errno>0</errno>
	                <sskey>0a9b12ee137944aa98a53b15a88abd26</sskey>
	                <max_view_time>120</max_view_time>
                </LoginInfo>
            */
            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);

            if (this.GetResponse(5) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return null;
            }

            doc = this.xml_doc;

            if (doc == null)
                return null;

            configNode = doc.SelectSingleNode("/LoginInfo");
            int login_errno=-1;
            string temp_sskey = null;

            if (configNode == null)
                return null;

            foreach (XmlNode cn in configNode.ChildNodes)
            {
                if (cn.NodeType == XmlNodeType.Element)
                {
                    if (cn.Name == "errno")
                    {
                        login_errno = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "sskey")
                    {
                        temp_sskey = cn.InnerText.Trim();
                    }
                }
            }

            if (login_errno == (int)Error_Code.SOLREVEX_NO_ERROR && temp_sskey != null)
            {
                return temp_sskey;
            }

            return null;
        }

        /// <summary>
        /// Reads one camera's stream profiles with a 15-second timeout and appends one ProfileCtx
        /// per profile element under StreamInfo/module, in document order. A counter starting at 0
        /// serves both as each profile's settings.profile_id and as the id used to look up its
        /// resolutions. The resolutions of the n-th profile therefore come from whichever profile
        /// carries id="n". Returns -1 when the request fails or StreamInfo/module is absent.
        /// </summary>
        public int ParseXmlToStreamProfiles(List<ProfileCtx> profile_list, DevAttr dev_attr, int cam_id)
        {
            int profile_id;

            XmlDocument doc;
            XmlNode configNode;

            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");
            this.set_cgi_param("cam_id", cam_id.ToString());

            if (this.GetResponse(15) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }

            doc = this.xml_doc;

            if (doc == null)
                return -1;

            configNode = doc.SelectSingleNode("/StreamInfo/module");

            if (configNode == null)
                return -1;

            XmlNodeList nl = doc.SelectNodes("/StreamInfo/module/profile");

            if (nl == null)
                return -1;

            profile_id = 0;
            foreach (XmlNode cn in nl)
            {
                ProfileCtx profile_attr = new ProfileCtx();
                foreach (XmlNode node in cn.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "capacity")
                        {
                            profile_attr.capacity = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "codec")
                        {
                            profile_attr.codec = (CODEC_SET_FLAGS)Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "resolution")
                        {
                            // For the second profile the counter is 1 and the query is
                            // /StreamInfo/module/profile[@id='1']/resolution. It collects every
                            // resolution element of that profile at once, so each resolution child
                            // reaching this branch rebuilds the same list.
                            string xpath_id = "[@id='" + profile_id + "']";
                            string xpath = "/StreamInfo/module/profile" + xpath_id + "/resolution";
                            XmlNodeList nl_reso = doc.SelectNodes(xpath);
                            List<Resolution> resos = new List<Resolution>();

                            foreach (XmlNode cnn in nl_reso)
                            {
                                // width and height are assigned only when a resolution element has
                                // those children.
                                Resolution reso_ctx=new Resolution();
                                foreach (XmlNode cn_res in cnn.ChildNodes)
                                {
                                    if (cn_res.NodeType == XmlNodeType.Element)
                                    {
                                        if (cn_res.Name == "height")
                                        {
                                            reso_ctx.height = Convert.ToInt32(cn_res.InnerText);
                                        }
                                        else if (cn_res.Name == "width")
                                        {
                                            reso_ctx.width = Convert.ToInt32(cn_res.InnerText);
                                        }
                                    }
                                }
                                resos.Add(reso_ctx);
                            }
                            profile_attr.reso = resos;
                        }
                        else if (node.Name == "use_qual_str")
                        {
                            profile_attr.use_qual_str = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "qual_str")
                        {
                            char[] separator = { ':' };
                            // List values are split on ':' with empty pieces dropped, so
                            // "10:20::30" gives 10, 20 and 30.
                            string[] StrArray = node.InnerText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                            profile_attr.qual_str = new List<string>();
                            foreach (string info in StrArray)
                            {
                                profile_attr.qual_str.Add(info);
                            }
                            // The numeric qual list is built only when use_qual_str reads 0 at
                            // this point. The use_qual_str element must therefore precede qual_str
                            // in the reply for its value to decide; otherwise ProfileCtx's
                            // starting value applies.
                            if (profile_attr.use_qual_str == 0)
                            {
                                profile_attr.qual = new List<int>();
                                foreach (string info in StrArray)
                                {
                                    profile_attr.qual.Add(Convert.ToInt32(info));
                                }
                            }
                        }
                        else if (node.Name == "fps_str")
                        {
                            char[] separator = { ':' };
                            string[] StrArray = node.InnerText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                            profile_attr.fps = new List<int>();
                            foreach (string info in StrArray)
                            {
                                profile_attr.fps.Add(Convert.ToInt32(info));
                            }
                        }
                        else if (node.Name == "bps_str")
                        {
                            char[] separator = { ':' };
                            string[] StrArray = node.InnerText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                            profile_attr.bps = new List<int>();
                            foreach (string info in StrArray)
                            {
                                profile_attr.bps.Add(Convert.ToInt32(info));
                            }
                        }
                        else if (node.Name == "settings")
                        {
                            // A new enc_config for each settings element, tagged with the counter
                            // id of the profile it sits in.
                            profile_attr.settings = new enc_config();
                            profile_attr.settings.profile_id = profile_id;
                            foreach (XmlNode cn_setting in node.ChildNodes)
                            {
                                if (cn_setting.NodeType == XmlNodeType.Element)
                                {
                                    if (cn_setting.Name == "codec")
                                    {
                                        profile_attr.settings.codec = Convert.ToInt32(cn_setting.InnerText);
                                    }
                                    else if (cn_setting.Name == "fps")
                                    {
                                        profile_attr.settings.fps = Convert.ToInt32(cn_setting.InnerText);
                                    }
                                    else if (cn_setting.Name == "qual")
                                    {
                                        profile_attr.settings.qual = Convert.ToInt32(cn_setting.InnerText);
                                    }
                                    else if (cn_setting.Name == "bitrate")
                                    {
                                        profile_attr.settings.bitrate = Convert.ToInt32(cn_setting.InnerText);
                                    }
                                    else if (cn_setting.Name == "reso_width")
                                    {
                                        profile_attr.settings.reso_width = Convert.ToInt32(cn_setting.InnerText);
                                    }
                                    else if (cn_setting.Name == "reso_height")
                                    {
                                        profile_attr.settings.reso_height = Convert.ToInt32(cn_setting.InnerText);
                                    }
                                }
                            }
                        }
                    }
                }
                // Added even when some elements were missing, so list positions follow the order
                // of profile elements in the reply.
                profile_list.Add(profile_attr);
                profile_id++;
            }

            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }

        /// <summary>
        /// Reads one camera's current encoder settings (type=encode, 15-second timeout) and appends
        /// one enc_config per StreamInfo/stream element. Returns -1 only when the request or load
        /// fails. A reply without stream elements still returns success and adds nothing.
        /// </summary>
        public int ParseXmlToStreamEncInfo(List<enc_config> enc_info, DevAttr dev_attr, int cam_id)
        {
            XmlDocument doc;

            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");
            this.set_cgi_param("type", "encode");
            this.set_cgi_param("cam_id", cam_id.ToString());

            if (this.GetResponse(15) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }

            doc = this.xml_doc;

            if (doc == null)
                return -1;

            XmlNodeList nl = doc.SelectNodes("/StreamInfo/stream");

            if (nl == null)
                return -1;

            foreach (XmlNode cn in nl)
            {
                enc_config temp_enc = new enc_config();
                // -1 marks a stream whose reply carries no profile_id element.
                temp_enc.profile_id = -1;
                foreach (XmlNode cnn in cn.ChildNodes)
                {
                    if (cnn.NodeType == XmlNodeType.Element)
                    {
                        if (cnn.Name == "profile_id")
                        {
                            temp_enc.profile_id = Convert.ToInt32(cnn.InnerText);
                        }
                        else if (cnn.Name == "codec")
                        {
                            temp_enc.codec = Convert.ToInt32(cnn.InnerText);
                        }
                        else if (cnn.Name == "fps")
                        {
                            temp_enc.fps = Convert.ToInt32(cnn.InnerText);
                        }
                        else if (cnn.Name == "qual")
                        {
                            temp_enc.qual = Convert.ToInt32(cnn.InnerText);
                        }
                        else if (cnn.Name == "bitrate")
                        {
                            temp_enc.bitrate = Convert.ToInt32(cnn.InnerText);
                        }
                        else if (cnn.Name == "reso_width")
                        {
                            temp_enc.reso_width = Convert.ToInt32(cnn.InnerText);
                        }
                        else if (cnn.Name == "reso_height")
                        {
                            temp_enc.reso_height = Convert.ToInt32(cnn.InnerText);
                        }
                    }
                }
                enc_info.Add(temp_enc);
            }
        
            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }

        /// <summary>
        /// Reads image settings (type=image, 5-second timeout) from StreamInfo/image and writes
        /// each recognised value into img_info. Values with no matching element are not assigned.
        /// Element names are compared case-sensitively, so only HUE in capitals is matched.
        /// </summary>
        public int ParseXmlToStreamImageInfo(img_config img_info, DevAttr dev_attr, int cam_id)
        {
            XmlDocument doc;
            XmlNode configNode;

            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "get");
            this.set_cgi_param("type", "image");
            this.set_cgi_param("cam_id", cam_id.ToString());

            if (this.GetResponse(5) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }

            doc = this.xml_doc;

            if (doc == null)
                return -1;

            configNode = doc.SelectSingleNode("/StreamInfo/image");

            if (configNode == null)
                return -1;

            /*
            * Example of /var/www/cgi-bin/streaming.cgi 
            * result:
            * 1. Error, 
            * 2. success
				<StreamInfo>
					<image>
						<attr>1</attr>
						<bright>0</bright>
						<contrast>128</contrast>
						<sharp>0</sharp>
						<HUE>65</HUE>
						<saturation>128</saturation>
					</image>
				</StreamInfo>
            */
            foreach (XmlNode cn in configNode.ChildNodes)
            {
                if (cn.NodeType == XmlNodeType.Element)
                {
                    if (cn.Name == "attr")
                    {
                        img_info.attr = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "bright")
                    {
                        img_info.bright = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "contrast")
                    {
                        img_info.contrast = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "HUE")
                    {
                        img_info.HUE = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "saturation")
                    {
                        img_info.saturation = Convert.ToInt32(cn.InnerText);
                    }
                    else if (cn.Name == "sharp")
                    {
                        img_info.sharp = Convert.ToInt32(cn.InnerText);
                    }
                }
            }
            
            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }


        /// <summary>
        /// Builds one AdUsrTree node from an XML element and, through recursion on nested Node
        /// elements, its whole subtree. Scalar children fill tree_node.usr_node, and cms_auth
        /// entries become CmsDevAuth records. Each Node child becomes a child tree whose parent
        /// link points back at tree_node.
        /// </summary>
        private void build_Ad_Tree(AdUsrTree tree_parent, AdUsrTree tree_node, XmlNode xml_node)
        {
            foreach (XmlNode n in xml_node.ChildNodes)
            {
                if (n.NodeType == XmlNodeType.Element)
                {
                    // usr_node is created on the first element child, so an element with no
                    // element children leaves usr_node null.
                    if (tree_node.usr_node == null)
                    {
                        tree_node.usr_node = new AdUser();
                    }
                    if (n.Name == "name")
                    {
                        tree_node.usr_node.userPrincipalName = n.InnerText.Trim();
                    }
                    else if (n.Name == "dn")
                    {
                        tree_node.usr_node.dnName = n.InnerText.Trim();
                    }
                    else if (n.Name == "user_type")
                    {
                        tree_node.usr_node.type = Convert.ToInt32(n.InnerText);
                    }
                    else if (n.Name == "auth")
                    {
                        tree_node.usr_node.auth = Convert.ToInt32(n.InnerText);
                    }
                    else if(n.Name == "dev_list0")
                    {
                        tree_node.usr_node.dev_list0 = Convert.ToUInt32(n.InnerText);
                    }
                    else if (n.Name == "dev_list1")
                    {
                        tree_node.usr_node.dev_list1 = Convert.ToUInt32(n.InnerText);
                    }
                    else if (n.Name == "principal")
                    {
                        tree_node.usr_node.is_principal = Convert.ToInt32(n.InnerText);
                    }
                    else if (n.Name == "cms_auth")
                    {
                        foreach (XmlNode nn in n.ChildNodes)
                        {
                            if (nn.NodeType == XmlNodeType.Element)
                            {
                                CmsDevAuth cms = new CmsDevAuth();
                                // Each element under cms_auth is expected to carry an nvrid
                                // attribute; its cam_auth, din_auth and dout_auth children are
                                // read as unsigned 64-bit values.
                                cms.nvrid = Convert.ToInt32(nn.Attributes["nvrid"].Value);
                                foreach(XmlNode cn in nn.ChildNodes)
                                {
                                    if (cn.NodeType == XmlNodeType.Element)
                                    {
                                        if (cn.Name == "cam_auth")                                            
                                        {
                                            cms.cam_auth = Convert.ToUInt64(cn.InnerText);
                                        }
                                        else if (cn.Name == "din_auth")
                                        {
                                            cms.din_auth = Convert.ToUInt64(cn.InnerText);
                                        }
                                        else if (cn.Name == "dout_auth")
                                        {
                                            cms.dout_auth = Convert.ToUInt64(cn.InnerText);
                                        }
                                        
                                    }
                                }
                                // The list is created lazily, so a user with no cms_auth entries
                                // keeps a null list.
                                if (tree_node.usr_node.cms_auth == null)
                                {
                                    tree_node.usr_node.cms_auth = new List<CmsDevAuth>();
                                }
                                tree_node.usr_node.cms_auth.Add(cms);
                            }
                        }
                    }
                    else if (n.Name == "Node")
                    {
                        AdUsrTree tree_child = new AdUsrTree();
                        // The child and its own descendants are filled before it joins
                        // tree_node.child, and the recursive call sets the child's parent to
                        // tree_node.
                        build_Ad_Tree(tree_node, tree_child, n);
                        if (tree_node.child == null)
                        {
                            tree_node.child = new List<AdUsrTree>();
                        }
                        tree_node.child.Add(tree_child);
                    }
                }
            }
            // Set after all children are processed; for the top node this is whatever the caller
            // passed as tree_parent.
            tree_node.parent = tree_parent;

        }

        /// <summary>
        /// Asks the device to run action=sync against the server given by ip and port, with the
        /// domain and user credentials, allowing 60 seconds. It appends one AdUser per Usr element
        /// under the SysAdUsr root. Returns -1 when the request fails or the reply holds no Usr
        /// element.
        /// </summary>
        public int ParseXmlToAdUsrList(string ip, string port, string domain, string user, string pass, List<AdUser> adusr_list)
        {
            XmlDocument doc;

            this.clear_cgi_param();
            this.set_cgi_param("name", this.name);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("passwd", this.passwd);
            this.set_cgi_param("action", "sync");
            this.set_cgi_param("ad_ip", ip);
            this.set_cgi_param("ad_port", port);
            this.set_cgi_param("domain", domain);
            this.set_cgi_param("ad_user", user);
            this.set_cgi_param("ad_pass", pass);

            if (this.GetResponse(60) != (int)Error_Code.SOLREVEX_NO_ERROR)
            {
                return -1;
            }


            doc = this.xml_doc;

            if (doc == null)
                return -1;

            XmlNodeList nl = doc.SelectNodes("/SysAdUsr/Usr");

            if (nl == null || nl.Count == 0)
                return -1;

            if (adusr_list == null)
                adusr_list = new List<AdUser>();

            foreach (XmlNode n in nl)
            {
                if (n.NodeType == XmlNodeType.Element)
                {
                    AdUser usr = new AdUser();
                    // Every text field is trimmed before storing or converting, so padded values
                    // such as " 3 " still parse.
                    foreach (XmlNode cn in n.ChildNodes)
                    {
                        if (cn.NodeType == XmlNodeType.Element)
                        {
                            if (cn.Name == "dnName")
                            {
                                usr.dnName = cn.InnerText.Trim();
                            }
                            else if (cn.Name == "userPrincipalName")
                            {
                                usr.userPrincipalName = cn.InnerText.Trim();
                            }
                            else if (cn.Name == "memberOf")
                            {
                                usr.memberOf = cn.InnerText.Trim();
                            }
                            else if (cn.Name == "type")
                            {
                                usr.type = Convert.ToInt32(cn.InnerText.Trim());
                            }
                            else if (cn.Name == "auth")
                            {
                                usr.auth = Convert.ToInt32(cn.InnerText.Trim());
                            }
                            else if (cn.Name == "dev_list0")
                            {
                                usr.dev_list0 = Convert.ToUInt32(cn.InnerText.Trim());
                            }
                            else if (cn.Name == "dev_list1")
                            {
                                usr.dev_list1 = Convert.ToUInt32(cn.InnerText.Trim());
                            }
                        }
                    }
                    // Users whose principal name is exactly the empty string are dropped; every
                    // other user is marked with is_principal = 1 before being added.
                    if (usr.userPrincipalName != "")
                    {
                        usr.is_principal = 1;
                        adusr_list.Add(usr);
                    }
                }
            }
            return (int)Error_Code.SOLREVEX_NO_ERROR;
        }
    }
}
