/*
 * Reads and writes directory-server settings and per-user device permissions on a device through
 * CGI requests and XML. Saving writes the server record and the user tree to a local file under an
 * AdUsers root, then posts that file with WebClient. The other request methods refill the shared
 * CGI parameters with clear_cgi_param and set_cgi_param, call GetResponse with a timeout, and read
 * the parsed reply from the shared xml_doc field. Each request overwrites those parameters and the
 * reply, so a caller must finish reading xml_doc before starting the next request. check_adserver
 * and check_flags send nothing and read the reply left by the last request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Xml.XPath;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace SetupHelperDll {
    public partial class CGIRequest {
        /// <summary>
        /// Writes one Server element even when ad_srv is null; it is then empty, so
        /// ParseXmlToAdInfo still finds /AdUsers/Server but sets no fields from it. The element
        /// names match the ones ParseXmlToAdInfo reads back.
        /// </summary>
        private void OutputAdServerXml(XmlTextWriter writer, AdServer ad_srv)
        {
            writer.WriteStartElement("Server");
            if (ad_srv != null) {
                writer.WriteElementString("ip", ad_srv.ip);
                writer.WriteElementString("port", ad_srv.port.ToString());
                writer.WriteElementString("user", ad_srv.user);
                writer.WriteElementString("pass", ad_srv.pass);
                writer.WriteElementString("domain", ad_srv.domain);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one auth element per entry, with the device id as the nvrid attribute and the
        /// three permission values as child elements, as in the sample above.
        /// </summary>
        private void OutputCmsAuthXml(XmlTextWriter writer, List<CmsDevAuth> cms_auth)
        {
            /*
	        <cms_auth>   
		        <auth nvrid="3">
			        <cam_auth>0</cam_auth>
			        <din_auth>0</din_auth>
			        <dout_auth>1</dout_auth>
		        </auth>
            </cms_auth>
            */
            if (cms_auth == null || cms_auth.Count == 0) return;
            // Reached only with at least one entry, because a null or empty list writes nothing,
            // not even an empty cms_auth element.
            writer.WriteStartElement("cms_auth");
            foreach (CmsDevAuth node in cms_auth) { 
                writer.WriteStartElement("auth");
                    writer.WriteAttributeString("nvrid", node.nvrid.ToString());
                    writer.WriteElementString("cam_auth", node.cam_auth.ToString());
                    writer.WriteElementString("din_auth", node.din_auth.ToString());
                    writer.WriteElementString("dout_auth", node.dout_auth.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the user's fields straight into an element the caller has already opened, so
        /// every caller wraps the call in a Node element. Each child gets its own nested Node, so
        /// the recursion depth equals the tree depth.
        /// </summary>
        private void _OutputAdUsrTreeXml(XmlTextWriter writer, AdUsrTree node)
        {
            // A node without a user writes nothing, and its children are skipped along with it.
            if (node == null || node.usr_node == null) return;
            writer.WriteElementString("name", node.usr_node.userPrincipalName);
            writer.WriteElementString("dn", node.usr_node.dnName);
            writer.WriteElementString("user_type", node.usr_node.type.ToString());
            writer.WriteElementString("auth", node.usr_node.auth.ToString());
            writer.WriteElementString("dev_list0", node.usr_node.dev_list0.ToString());
            writer.WriteElementString("dev_list1", node.usr_node.dev_list1.ToString());
            writer.WriteElementString("principal", node.usr_node.is_principal.ToString());
            OutputCmsAuthXml(writer, node.usr_node.cms_auth);
            // Leaves stop here, after their cms_auth block.
            if (node.child == null || node.child.Count == 0) return;
            foreach (AdUsrTree sub_node in node.child) {
                writer.WriteStartElement("Node");
                _OutputAdUsrTreeXml(writer, sub_node);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Only the name and dn of the root user are written; the permission fields are written
        /// only for the nodes below it. Example: a root with two children, one of which has its own
        /// child, gives Domain holding two Node elements, with a third Node inside the first.
        /// </summary>
        private void OutputAdUsrTreeXml(XmlTextWriter writer, AdUsrTree adusr_tree)
        {
            writer.WriteStartElement("Domain");
            if(adusr_tree != null && adusr_tree.usr_node != null) {
                writer.WriteElementString("name", adusr_tree.usr_node.userPrincipalName);
                writer.WriteElementString("dn", adusr_tree.usr_node.dnName);
                if (adusr_tree.child != null) {
			        foreach (AdUsrTree node in adusr_tree.child) {
                        writer.WriteStartElement("Node");
				        _OutputAdUsrTreeXml(writer, node);
                        writer.WriteEndElement();
			        }
		        }
            }
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Creates or overwrites the file named by DEF_AD_CFG_FILE, so SetAdConfigDir must have set
        /// it first. An I/O error is thrown as an exception and does not come back as -1.
        /// </summary>
        private int save_adcfg_to_xml_file(AdServer ad_srv, AdUsrTree adusr_tree)
        {
            XmlTextWriter writer=new XmlTextWriter(DEF_AD_CFG_FILE, null);
            writer.Formatting=Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("AdUsers");

            OutputAdServerXml(writer, ad_srv);
            OutputAdUsrTreeXml(writer, adusr_tree);

	        writer.WriteEndElement();
            writer.WriteEndDocument();
            
            // Closing flushes the writer and releases the file before upload_file_to_server reads
            // it.
            writer.Close();

            return 0;
        }

        /// <summary>
        /// Joins the folder and the file name with a backslash, so the path should not end in a
        /// separator. Example: C:\cfg gives C:\cfg\ad_user.xml.
        /// </summary>
        public void SetAdConfigDir(string path)
        {
            DEF_AD_CFG_FILE = path + "\\ad_user.xml";
        }
        
        /// <summary>
        /// The order matters: the file is written locally first and uploaded second. If the upload
        /// fails, the local file is still the new version.
        /// </summary>
        public int SaveAdConfig(AdServer ad_srv, AdUsrTree adusr_tree)
        {
            if (save_adcfg_to_xml_file(ad_srv, adusr_tree) != 0) return -1;
            if (upload_file_to_server(DEF_AD_CFG_FILE) != 0) return -1;
            return 0;
        }

        public int upload_file_to_server(string fname)
        {
            // Turns off Expect: 100-continue on the ServicePoint for this URL, so the POST body is
            // sent without waiting for an interim reply. The setting stays for later requests to
            // the same point.
            ServicePoint s = ServicePointManager.FindServicePoint(new Uri(URL));
            s.Expect100Continue=false;

            // These values travel in the query string beside the uploaded body. Unlike the other
            // requests, they are fixed here and do not come from the name and passwd fields.
            NameValueCollection parameters=new NameValueCollection();
            parameters.Add("name", "admin");
            parameters.Add("passwd", "___XXX");
            parameters.Add("action", "adcfg");
            parameters.Add("lang", "en-US");

            WebClient client=new WebClient();
            client.QueryString=parameters;

            // The upload waits for the server's reply, so 0 means the server accepted the file.
            try
            {
                // UploadFile sends the file as a multipart/form-data body and blocks until the
                // reply arrives.
                client.UploadFile(new Uri(URL), "POST", fname);
            }
            catch (System.Exception)
            {
                // Every exception becomes -1, so a caller cannot tell a network error from a
                // refused upload.
                return -1;
            }
            return 0;
        }

        // return: 0->success, -1->fail
        public int UpdateAdUserCfg(List<AdUser> usr_list)
        {
            // An empty or null list counts as success and sends no request.
            if (usr_list == null || usr_list.Count == 0) return 0;
            
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "update");
            // Parameters are numbered by user index, and device entries by user and device index.
            // Example: with two users, where the second has three devices, the request carries
            // principal_name0, principal_name1 and ndev1=3, plus nvrid1_0 through nvrid1_2 with
            // the matching cam_auth, din_auth and dout_auth.
            set_cgi_param("nusrs", usr_list.Count.ToString());

            int i=0;
            foreach (AdUser node in usr_list) {
                set_cgi_param("principal_name"+i.ToString(), node.userPrincipalName);
                set_cgi_param("user_type"+i.ToString(), node.type.ToString());
                set_cgi_param("user_auth"+i.ToString(), node.auth.ToString());
                set_cgi_param("dev_list0_"+i.ToString(), node.dev_list0.ToString());
                set_cgi_param("dev_list1_"+i.ToString(), node.dev_list1.ToString());
                // ndev is sent for every user, with 0 when there is no list, so the server always
                // gets a count for each index.
                if (node.cms_auth == null) {
                    set_cgi_param("ndev"+i.ToString(), 0.ToString());
                }
                else {
                    set_cgi_param("ndev" + i.ToString(), node.cms_auth.Count.ToString());                    
                }
                if (node.cms_auth != null) {
                    int j = 0;
                    foreach (CmsDevAuth dev in node.cms_auth) {
                        set_cgi_param("nvrid" + i.ToString() + "_" + j.ToString(), dev.nvrid.ToString());
                        set_cgi_param("cam_auth" + i.ToString() + "_" + j.ToString(), dev.cam_auth.ToString());
                        set_cgi_param("din_auth" + i.ToString() + "_" + j.ToString(), dev.din_auth.ToString());
                        set_cgi_param("dout_auth" + i.ToString() + "_" + j.ToString(), dev.dout_auth.ToString());
                        j++;
                    }
                }
                i++;
            }
            // The timeout grows by 3 per user and never drops below 15. Example: 4 users gives 12,
            // which is raised to 15; 10 users gives 30.
            int timeout=3*usr_list.Count;
            if (timeout < 15) timeout=15;
            if (GetResponse(timeout) != 0) return -1;
            // Success only means a reply was parsed; its content is not checked.
            if (xml_doc == null) return -1;
            
            return 0;
        }

        // return: 0->success, -1->fail
        public int DeleteAdUserCfg(List<AdUser> del_aduser_list)
        {
            // An empty list fails here, whereas UpdateAdUserCfg treats one as success.
            if (del_aduser_list == null || del_aduser_list.Count == 0)
                return -1;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "delete");
            set_cgi_param("nusrs", del_aduser_list.Count.ToString());
            int i=0;
            foreach (AdUser node in del_aduser_list) {
                String attr = "principal_name"+i.ToString();
                // EscapeDataString percent-encodes reserved characters, for example @ becomes %40,
                // before the name is stored as a parameter.
                set_cgi_param(attr, System.Uri.EscapeDataString(node.userPrincipalName));
                i++;
            }
            int timeout=3*del_aduser_list.Count;
            if (timeout < 15) timeout=15;
            if (GetResponse(timeout) != 0) return -1;
            if (xml_doc == null) return -1;
            
            return 0;
        }

        // return: 0->success, -1->fail
        public int ParseXmlToAdInfo(AdServer adsvr, AdUsrTree adusr_tree)
        {
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get");
            // Fetches the whole configuration; GetResponse fills xml_doc with the parsed reply.
            if (GetResponse(5) != 0)
                return -1;
            if (xml_doc == null)
                return -1;
            XmlDocument xdoc = xml_doc;
            if (adsvr != null) {
                XmlNode srv_node = xdoc.SelectSingleNode("/AdUsers/Server"); 
                // When a server record is requested, a missing Server element fails the whole
                // call, even if the tree could have been read.
                if (srv_node == null) return -1;
                foreach (XmlNode node in srv_node.ChildNodes) {
                    if (node.NodeType == XmlNodeType.Element) {
                        if (node.Name == "ip") {
                            adsvr.ip = node.InnerText.Trim();
                        }
                        else if (node.Name == "port") {
                            // Convert.ToInt32 throws on text that is not a number, so a bad port
                            // leaves by an exception, not by -1.
                            adsvr.port = Convert.ToInt32(node.InnerText.Trim());
                        }
                        else if (node.Name == "domain") {
                            adsvr.domain = node.InnerText.Trim();
                        }
                        else if (node.Name == "user") {
                            adsvr.user = node.InnerText.Trim();
                        }
                        else if (node.Name == "pass") {
                            adsvr.pass = node.InnerText.Trim();
                        }
                    }
                }
            }
            if (adusr_tree != null) {
                XmlNode tree_node=xdoc.SelectSingleNode("/AdUsers/Domain");
                // A missing Domain element is not an error; the tree is left exactly as passed.
                if (tree_node == null) return 0;
                // The root user is replaced. Children, however, are added to any list the tree
                // already has, so reading twice into the same tree repeats them.
                adusr_tree.usr_node = new AdUser();
                foreach (XmlNode node in tree_node.ChildNodes) {
                    if (node.NodeType == XmlNodeType.Element) {
                        if (node.Name == "name") {
                            adusr_tree.usr_node.userPrincipalName = node.InnerText.Trim();
                        }
                        else if (node.Name == "dn") {
                            adusr_tree.usr_node.dnName = node.InnerText.Trim();
                        }
                        else if (node.Name == "Node") {
                            AdUsrTree sub_node=new AdUsrTree();
                            build_Ad_Tree(adusr_tree, sub_node, node);
                            // The parent link is set after build_Ad_Tree has filled the sub node
                            // from its XML element.
                            sub_node.parent = adusr_tree;
                            if (adusr_tree.child == null)
                                adusr_tree.child = new List<AdUsrTree>();
                            adusr_tree.child.Add(sub_node);
                        }
                    }
                }
            }
            return 0;
        }



        // return 0 authed, -1=not authed.
        // when auth=-1, admin, 0=user, 1=disable
        public int get_control_auth_test(ref int auth)
        {
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get");
			
			Console.WriteLine("get_control_auth");

            if (GetResponse(5) != 0)
                return -1;
            if (xml_doc == null)
                return -1;
            XmlDocument xdoc = xml_doc;
            XmlNode node = xdoc.SelectSingleNode("/NVRInfo/AccInfo/auth");
            if (node == null) return -1;
            // The value is parsed without Trim; Convert.ToInt32 accepts surrounding white space,
            // but a non-numeric value throws.
            auth = Convert.ToInt32(node.InnerText);
            return 0;
        }

        public int get_control_auth(ref int auth)
        {
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get");
			
			Console.WriteLine("get_control_auth");

            if (GetResponse(5) != 0)
                return -1;
            if (xml_doc == null)
                return -1;
            XmlDocument xdoc = xml_doc;
            XmlNode node = xdoc.SelectSingleNode("/NVRInfo/AccInfo/auth");
            if (node == null) return -1;
            auth=Convert.ToInt32(node.InnerText);
            return 0;
        }

        // return true=enabled, false=not enabled.
        public bool check_adserver()
        {
            if (xml_doc == null) return false;
            XmlDocument xdoc=xml_doc;
            XmlNode node = xdoc.SelectSingleNode("/NVRInfo/adserver");
            if (node == null) return false;
            // Only a value of exactly 1 means enabled. 0 or 2 both give false, and non-numeric
            // text throws.
            if (Convert.ToInt32(node.InnerText.Trim()) == 1) return true;
            else return false;
        }

        // return =0, successed. return=-1, failed.
        public int check_flags(ref bool adserver, ref bool ipbpx)
        {
            if (xml_doc == null) return -1;
            XmlDocument xdoc=xml_doc;
            XmlNode node = xdoc.SelectSingleNode("/NVRInfo/adserver");
            if (node == null)
                adserver = false;
            else {
                if (Convert.ToInt32(node.InnerText.Trim()) == 1) adserver = true;
                else adserver = false;
            }
            node = xdoc.SelectSingleNode("/NVRInfo/ipbpx");
            if (node == null) ipbpx = false;
            else {
                if (Convert.ToInt32(node.InnerText.Trim()) == 1) ipbpx = true;
                else ipbpx = false;
            }
            return 0;
        }

        /// <summary>
        /// Sends only the credentials, with no action parameter.
        /// </summary>
        public int ParseXmlToAccData(AccConfig acc)
        {
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
            if (GetResponse(5) != 0)
                return -1;
            if (xml_doc == null)
                return -1;

            XmlDocument xdoc = xml_doc;
            // The path is relative to the document, so it matches only when the root element
            // itself is AccInfo.
            XmlNode node = xdoc.SelectSingleNode("AccInfo");
			if (node == null) return -1;

            int i=0;
            foreach (XmlNode acc_node in node.ChildNodes) {
				if (acc_node.NodeType == XmlNodeType.Element) {
					if (acc_node.Name == "name") {
                         acc.name = acc_node.InnerText.Trim();
					}
					else if (acc_node.Name == "enable") {
					    acc.enable=Convert.ToInt32(acc_node.InnerText);
					}
					else if (acc_node.Name == "type") {
					    acc.type=Convert.ToInt32(acc_node.InnerText);
					}
					else if (acc_node.Name == "auth") {
					    acc.auth=Convert.ToInt32(acc_node.InnerText);
					}
					else if (acc_node.Name == "max_view_time") {
                        acc.max_view_time = acc_node.InnerText.Trim();
					}
					else if (acc_node.Name == "dev_list") {
					    // dev_list elements are assigned by order: the first goes to dev_list_0
					    // and the second to dev_list_1. Later ones are counted but ignored.
					    if (i == 0) {
						    // Parsing goes through int before the cast to uint, so text above
						    // int.MaxValue throws. In an unchecked context, -1 becomes 4294967295.
						    acc.dev_list_0=(uint)Convert.ToInt32(acc_node.InnerText);
					    }
					    if (i == 1) {
						    acc.dev_list_1=(uint)Convert.ToInt32(acc_node.InnerText);
					    }
					    i++;
					}
				}
			}
            return 0;
        }

        public int ParseXmlToMapList(List<String> map_list)
        {
            if (map_list == null)
                map_list = new List<String>();

			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get");
            if (GetResponse(5) != 0)
                return -1;
            if (xml_doc == null)
                return -1;

            XmlDocument xdoc = xml_doc;
            // Matches only when the root element is Map. Each uuid child is appended, and the list
            // is not cleared first.
            XmlNode node = xdoc.SelectSingleNode("Map");
			if (node == null) return -1;

            foreach (XmlNode map_node in node.ChildNodes) {
			    if (map_node.NodeType == XmlNodeType.Element) {
                    if (map_node.Name == "uuid")
					    map_list.Add(map_node.InnerText.Trim());
				}
			}
            return 0;
        }

        /// <summary>
        /// Asks the device to query the given address, then reads cam_num from the reply. cam_num
        /// changes only when 0 is returned.
        /// </summary>
        public int query_channel_number(string ip, int port, ref int cam_num)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "query_channel_no");
            set_cgi_param("ip", ip);
            set_cgi_param("port", port.ToString());
            if (GetResponse(5) != 0) return -1;
            if (xml_doc == null) return -1;
            XmlDocument xdoc = xml_doc;

            XmlNode node = xdoc.SelectSingleNode("/NVRInfo/cam_num");
            if (node != null) {
                cam_num = Convert.ToInt32(node.InnerText);
            }
            else
                return -1;
            return 0;
        }
        
        public int ParseXmlToCamProbeData(List<CamProbe> devs, int timeout)
        {
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			// dev_type is always 1 here, and the caller chooses the wait through timeout.
			set_cgi_param("dev_type", 1.ToString());
			Console.WriteLine("ParseXmlToCamProbeData: cgi_path={0} timeout={1}", URL, timeout); 
            if (GetResponse(timeout) != 0) {
                return -1;
            }
            if (xml_doc == null) {
                return -1;
            }
            XmlDocument xdoc = xml_doc;

            // When nothing matches, the list is empty, the loop runs zero times, and the call
            // returns 0 with devs unchanged.
            XmlNodeList dev_nodes = xdoc.SelectNodes("/NVRInfo/dev_list/device");
            if (dev_nodes == null) {
                return -1;
            }
            foreach (XmlNode dev_node in dev_nodes) {
                // A device is added even if none of its child elements matched a known name, and
                // then it keeps its default field values.
                CamProbe dev_probe=new CamProbe();
                foreach (XmlNode cam_node in dev_node.ChildNodes) {
                    if (cam_node.NodeType != XmlNodeType.Element) continue;
                    if (cam_node.Name == "IP") {
                        dev_probe.IP = cam_node.InnerText;
                    }
                    else if (cam_node.Name == "web_port") {
                        dev_probe.web_port = Convert.ToInt32(cam_node.InnerText);
                    }
                    else if (cam_node.Name == "location_url") {
                        dev_probe.location_url = cam_node.InnerText;
                    }
                    else if (cam_node.Name == "deviceType") {
                        dev_probe.deviceType = cam_node.InnerText;
                    }
                    else if (cam_node.Name == "manufacturer") {
                        dev_probe.manufacturer = cam_node.InnerText;
					}
                    else if (cam_node.Name == "modelDescription") {
                        dev_probe.modelDescription = cam_node.InnerText;
					}
                    else if (cam_node.Name == "modelName") {
                        dev_probe.modelName = cam_node.InnerText;
					}
                    else if (cam_node.Name == "modelNumber") {
                        dev_probe.modelNumber = cam_node.InnerText;
					}
                    else if (cam_node.Name == "target_url") {
                        // The target_url element fills presentationURL; every other field takes
                        // the element of its own name.
                        dev_probe.presentationURL = cam_node.InnerText;
					}
                }
                devs.Add(dev_probe);
            }
            return 0;
        }

        /// <summary>
        /// Fills the list with failover entries; a null list fails before any request is sent.
        /// </summary>
        public int ParseXmlToConfigData(List<FailoverCfg> failover_cfg)
        {
            if (failover_cfg == null) return -1;

			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get");
			// The type parameter selects the failover part of the configuration.
			set_cgi_param("type", "failover");
			if (GetResponse(5) != 0) {
                return -1;
			}

            XmlDocument xdoc = xml_doc;
            if (xdoc == null) {
				return -1;
			}

            XmlNodeList nodes = xdoc.SelectNodes("/FailoverInfo/nvr");
            if (nodes == null) {
				return -1;
			}
            foreach (XmlNode node in nodes) {
                if (node.NodeType == XmlNodeType.Element) {
                    FailoverCfg cfg = new FailoverCfg();
                    foreach (XmlNode cfg_node in node.ChildNodes) {
                        if (cfg_node.NodeType == XmlNodeType.Element) {
                            if (cfg_node.Name == "ip") {
                                cfg.nvr_ip = cfg_node.InnerText;
                            }
                            else if (cfg_node.Name == "state") {
                                cfg.state = Convert.ToInt32(cfg_node.InnerText);
                            }
                            else if (cfg_node.Name == "failover") {
                                cfg.failover = Convert.ToInt32(cfg_node.InnerText);
                            }
                            else if (cfg_node.Name == "stime") {
                                // stime is parsed as UInt64, so negative or non-numeric text
                                // throws.
                                cfg.stime = Convert.ToUInt64(cfg_node.InnerText);
                            }
                        }
                    }
                    if (cfg.nvr_ip != "")
                        failover_cfg.Add(cfg);
                }
			}
			return 0;
        }

        /// <summary>
        /// This overload is chosen by the element type of the list. Its request carries no type
        /// parameter, and the reply is expected to have a TvWallInfo root.
        /// </summary>
        public int ParseXmlToConfigData(List<TvWallCfg> tvcfg)
        {
            if (tvcfg == null) return -1;

			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get");
			if (GetResponse(5) != 0) {
                return -1;
			}

            XmlDocument xdoc = xml_doc;
            if (xdoc == null) {
				return -1;
			}

            XmlNodeList nodes = xdoc.SelectNodes("/TvWallInfo/TVWall");
            if (nodes == null) {
				return -1;
			}

            /*填充显示墙数据*/
            foreach (XmlNode node in nodes) {
                if (node.NodeType == XmlNodeType.Element) {
                    TvWallCfg cfg = new TvWallCfg();
                    foreach (XmlNode cfg_node in node.ChildNodes) {
                        if (cfg_node.NodeType == XmlNodeType.Element) {
                            if (cfg_node.Name == "name") {
                                cfg.name = cfg_node.InnerText;
                            }
                            else if (cfg_node.Name == "ip") {
                                cfg.ip = cfg_node.InnerText;
                            }
                            else if (cfg_node.Name == "web_port") {
                                // The ports are read as plain integers; non-numeric text throws
                                // before the entry is added.
                                cfg.web_port = Convert.ToInt32(cfg_node.InnerText);
                            }
                            else if (cfg_node.Name == "streaming_port") {
                                cfg.streaming_port = Convert.ToInt32(cfg_node.InnerText);
                            }
                            else if (cfg_node.Name == "mac") {
                                cfg.MAC = cfg_node.InnerText;
                            }
                            else if (cfg_node.Name == "view_group") {
                                // view_group holds nested elements: the group type and two ids,
                                // read into three separate fields.
                                foreach (XmlNode group_node in cfg_node.ChildNodes) {
                                    if (group_node.NodeType == XmlNodeType.Element) {
                                        if (group_node.Name == "type") {
                                            cfg.view_group_type =
                                                Convert.ToInt32(group_node.InnerText);
                                        }
                                        else if (group_node.Name == "id0") {
                                            cfg.view_group_id0 =
                                                Convert.ToInt32(group_node.InnerText);
                                        }
                                        else if (group_node.Name == "id1") {
                                            cfg.view_group_id1 =
                                                Convert.ToInt32(group_node.InnerText);
                                        }
                                    }
                                }
                            }
                            else if (cfg_node.Name == "view_mode") {
                                // view_mode holds the split count and switch_t, and switch_t is
                                // stored as dwell_time.
                                foreach (XmlNode group_node in cfg_node.ChildNodes) {
                                    if (group_node.NodeType == XmlNodeType.Element) {
                                        if (group_node.Name == "split") {
                                            cfg.split = Convert.ToInt32(group_node.InnerText);
                                        }
                                        else if (group_node.Name == "switch_t") {
                                            cfg.dwell_time = Convert.ToInt32(group_node.InnerText);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every TVWall element adds one entry, however many of its fields were
                    // present.
                    tvcfg.Add(cfg);
                }
            }

            return 0;
        }
    }
}
