/*
 * Turns XML replies held in xml_doc into network, digital I/O, storage, event log, login log,
 * local time and plate list objects, and builds the parameter sets that the save methods send back
 * through set_cgi_param and GetResponse. Each parser walks the element children of a root such as
 * /NetInfo or /StorageInfo and matches them by name, so elements with unknown names are skipped,
 * while text that is not a number makes Convert.ToInt32 throw. The parsers read xml_doc as it
 * stands, and most of them return -1 when it is null. Each save path first queues name, passwd and
 * an action, then the fields, then calls GetResponse and maps any nonzero result to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using SetupHelperDll;

namespace SetupUI
{
    partial class CGIRequest
    {
        /// <summary>
        /// Appends one NetConfig for each /NetInfo element and returns 0, or -1 only when xml_doc
        /// is null. An XML document has a single root element, so the list gains at most one entry,
        /// and a document with another root adds nothing yet still returns 0. Existing entries are
        /// kept, so an earlier entry stays at index 0, which is the one SaveConfigData sends.
        /// </summary>
        public int ParseXmlToConfigData(List<NetConfig> netcfg_list)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            XmlNodeList netinfo_node_list = xml_doc.SelectNodes("/NetInfo");
            foreach (System.Xml.XmlNode node in netinfo_node_list)
            {
                NetConfig netcfg = new NetConfig();
                foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                {
                    // Text, comment and whitespace children are skipped and only elements are
                    // matched by name. An element whose name matches no branch leaves its field at
                    // whatever NetConfig's constructor set.
                    if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        #region - hostname -
                        if (childNode.Name == "hostname")
                        {
                            netcfg.hostname = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - http_port -
                        else if (childNode.Name == "http_port")
                        {
                            // Convert.ToInt32 throws FormatException on empty or non-numeric text
                            // and OverflowException beyond the int range. It accepts leading and
                            // trailing whitespace, so the integer fields need no Trim. A throw
                            // ends the whole parse before netcfg is added to the list.
                            netcfg.http_port = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - https_port -
                        else if (childNode.Name == "https_port")
                        {
                            netcfg.https_port = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - streaming_port -
                        else if (childNode.Name == "streaming_port")
                        {
                            netcfg.streaming_port = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - bonding -
                        else if (childNode.Name == "bonding")
                        {
                            netcfg.bonding = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - max_out_kbps -
                        else if (childNode.Name == "max_out_kbps")
                        {
                            netcfg.max_out_kbps = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - upnp -
                        else if (childNode.Name == "upnp")
                        {
                            netcfg.upnp = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - enable_ssh -
                        else if (childNode.Name == "enable_ssh")
                        {
                            netcfg.enable_ssh = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - enable_samba -
                        else if (childNode.Name == "enable_samba")
                        {
                            netcfg.enable_samba = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - multicast_enable -
                        else if (childNode.Name == "multicast_enable")
                        {
                            netcfg.multicast_enable = Convert.ToInt32(childNode.InnerText);

                            // The ip attribute is read only inside multicast_enable, so
                            // multicast_ip keeps its default when the attribute is absent.
                            // set_cgi_param_list later sends it only when it differs from the
                            // empty string.
                            if (childNode.Attributes != null)
                            {
                                System.Xml.XmlAttribute attr = childNode.Attributes["ip"];
                                if (attr != null)
                                {
                                    netcfg.multicast_ip = attr.Value;
                                }
                            }
                        }
                        #endregion
                        #region - ddns -
                        else if (childNode.Name == "ddns")
                        {
                            // This branch queries from the document root instead of using
                            // childNode. It therefore visits every /NetInfo/ddns element each time
                            // any ddns element is met, and when there are several, the fields of
                            // the last one win.
                            XmlNodeList ddns_node_list = xml_doc.SelectNodes("/NetInfo/ddns");
                            foreach (System.Xml.XmlNode ddns_node in ddns_node_list)
                            {
                                foreach (System.Xml.XmlNode ddns_childnode in ddns_node.ChildNodes)
                                {
                                    if (ddns_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (ddns_childnode.Name == "enable")
                                        {
                                            netcfg.ddns.enable = Convert.ToInt32(ddns_childnode.InnerText);
                                        }
                                        else if (ddns_childnode.Name == "nic_idx")
                                        {
                                            netcfg.ddns.nic_idx = Convert.ToInt32(ddns_childnode.InnerText);
                                        }
                                        else if (ddns_childnode.Name == "provider")
                                        {
                                            // provider, user, pass and domain_name are stored
                                            // trimmed, while enable, nic_idx and update_period
                                            // must hold integer text.
                                            netcfg.ddns.provider = ddns_childnode.InnerText.Trim();
                                        }
                                        else if (ddns_childnode.Name == "user")
                                        {
                                            netcfg.ddns.user = ddns_childnode.InnerText.Trim();
                                        }
                                        else if (ddns_childnode.Name == "pass")
                                        {
                                            netcfg.ddns.pass = ddns_childnode.InnerText.Trim();
                                        }
                                        else if (ddns_childnode.Name == "domain_name")
                                        {
                                            netcfg.ddns.domain_name = ddns_childnode.InnerText.Trim();
                                        }
                                        else if (ddns_childnode.Name == "update_period")
                                        {
                                            netcfg.ddns.update_period = Convert.ToInt32(ddns_childnode.InnerText);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        #region - smtp -
                        else if (childNode.Name == "smtp")
                        {
                            // As with ddns, all /NetInfo/smtp elements are rescanned from the root
                            // on each visit, and later values overwrite earlier ones.
                            XmlNodeList smtp_node_list = xml_doc.SelectNodes("/NetInfo/smtp");
                            foreach (System.Xml.XmlNode smtp_node in smtp_node_list)
                            {
                                foreach (System.Xml.XmlNode smtp_childnode in smtp_node.ChildNodes)
                                {
                                    if (smtp_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (smtp_childnode.Name == "server")
                                        {
                                            netcfg.smtp.server = smtp_childnode.InnerText.Trim();
                                        }
                                        else if (smtp_childnode.Name == "user")
                                        {
                                            netcfg.smtp.user = smtp_childnode.InnerText.Trim();
                                        }
                                        else if (smtp_childnode.Name == "pass")
                                        {
                                            netcfg.smtp.pass = smtp_childnode.InnerText.Trim();
                                        }
                                        else if (smtp_childnode.Name == "from")
                                        {
                                            netcfg.smtp.from = smtp_childnode.InnerText.Trim();
                                        }
                                        else if (smtp_childnode.Name == "port")
                                        {
                                            netcfg.smtp.port = Convert.ToInt32(smtp_childnode.InnerText);
                                        }
                                        else if (smtp_childnode.Name == "tls")
                                        {
                                            netcfg.smtp.tls = Convert.ToInt32(smtp_childnode.InnerText.Trim());
                                        }
                                        else if (smtp_childnode.Name == "auth")
                                        {
                                            netcfg.smtp.auth = Convert.ToInt32(smtp_childnode.InnerText.Trim());
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        #region - nic -
                        else if (childNode.Name == "nic")
                        {
                            // The NIC list is rebuilt from all /NetInfo/nic elements whenever a
                            // nic element is met, and the new list replaces the old one. With two
                            // nic elements this runs twice, and netcfg.nic ends as a two-entry
                            // list, not four. Entry order follows document order, which fixes the
                            // nic0 and nic1 indices used by set_cgi_param_list.
                            XmlNodeList nic_node_list = xml_doc.SelectNodes("/NetInfo/nic");

                            List<NICConfig> nic_list = new List<NICConfig>();

                            foreach (System.Xml.XmlNode nic_node in nic_node_list)
                            {
                                NICConfig nic = new NICConfig();

                                foreach (System.Xml.XmlNode nic_childnode in nic_node.ChildNodes)
                                {
                                    if (nic_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (nic_childnode.Name == "mode")
                                        {
                                            nic.mode = Convert.ToInt32(nic_childnode.InnerText);
                                        }
                                        else if (nic_childnode.Name == "addr")
                                        {
                                            nic.addr = nic_childnode.InnerText.Trim();
                                        }
                                        else if (nic_childnode.Name == "netmask")
                                        {
                                            nic.netmask = nic_childnode.InnerText.Trim();
                                        }
                                        else if (nic_childnode.Name == "gateway")
                                        {
                                            nic.gateway = nic_childnode.InnerText.Trim();
                                        }
                                        else if (nic_childnode.Name == "pri_dns")
                                        {
                                            nic.pri_dns = nic_childnode.InnerText.Trim();
                                        }
                                        else if (nic_childnode.Name == "sec_dns")
                                        {
                                            nic.sec_dns = nic_childnode.InnerText.Trim();
                                        }
                                        else if (nic_childnode.Name == "ppp")
                                        {
                                            // ppp is looked up relative to the current nic
                                            // element, unlike the root-level queries above, so
                                            // each NIC gets only its own ppp children. If one NIC
                                            // has several ppp elements, the last value of each
                                            // field wins.
                                            XmlNodeList ppp_node_list = nic_node.SelectNodes("ppp");
                                            foreach (System.Xml.XmlNode ppp_node in ppp_node_list)
                                            {
                                                foreach (System.Xml.XmlNode ppp_childnode in ppp_node.ChildNodes)
                                                {
                                                    if (ppp_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                                    {
                                                        if (ppp_childnode.Name == "addr")
                                                        {
                                                            nic.ppp.addr = ppp_childnode.InnerText.Trim();
                                                        }
                                                        else if (ppp_childnode.Name == "user")
                                                        {
                                                            nic.ppp.user = ppp_childnode.InnerText.Trim();
                                                        }
                                                        else if (ppp_childnode.Name == "pass")
                                                        {
                                                            nic.ppp.pass = ppp_childnode.InnerText.Trim();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Each nic element adds one NICConfig even when none of its
                                // children matched, which keeps list positions aligned with the
                                // XML.
                                nic_list.Add(nic);
                            }

                            netcfg.nic = nic_list;
                        }
                        #endregion
                    }
                }
                // netcfg is added only after all its children were read, so a conversion error
                // above leaves netcfg_list unchanged.
                netcfg_list.Add(netcfg);
            }

            return 0;
        }

        /// <summary>
        /// Queues every network field of netcfg as a named parameter with action set. It does not
        /// call clear_cgi_param, so anything queued earlier stays alongside these.
        /// Uri.EscapeDataString throws ArgumentNullException on null, so hostname, ddns.user and
        /// smtp.user must be non-null, while the password fields fall back to an empty string
        /// through ??.
        /// </summary>
        void set_cgi_param_list(NetConfig netcfg)
        {
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            // Only hostname, ddns_user, smtp_user and the passwords are percent-escaped here. The
            // other strings, such as addresses, are passed to set_cgi_param unchanged.
            set_cgi_param("hostname", Uri.EscapeDataString(netcfg.hostname));
            set_cgi_param("http_port", netcfg.http_port.ToString());
            // https_port is left out entirely when it is zero or negative, so the request then
            // carries no https_port parameter rather than a 0.
            if (netcfg.https_port > 0)
            {
                set_cgi_param("https_port", netcfg.https_port.ToString());
            }
            set_cgi_param("streaming_port", netcfg.streaming_port.ToString());
            set_cgi_param("bonding", netcfg.bonding.ToString());
            set_cgi_param("max_out_kbps", netcfg.max_out_kbps.ToString());
            set_cgi_param("upnp", netcfg.upnp.ToString());
            set_cgi_param("enable_ssh", netcfg.enable_ssh.ToString());
            set_cgi_param("enable_samba", netcfg.enable_samba.ToString());

            #region - DDNS -
            set_cgi_param("ddns_enable", netcfg.ddns.enable.ToString());
            set_cgi_param("ddns_nic_idx", netcfg.ddns.nic_idx.ToString());
            set_cgi_param("ddns_provider", netcfg.ddns.provider);
            set_cgi_param("ddns_user", Uri.EscapeDataString(netcfg.ddns.user));
            // A null password becomes an empty string before escaping, so ddns_pass is always
            // sent, possibly empty; smtp_pass and each nic ppp_pass follow the same rule.
            set_cgi_param("ddns_pass", Uri.EscapeDataString(netcfg.ddns.pass ?? ""));
            set_cgi_param("ddns_domain_name", netcfg.ddns.domain_name);
            set_cgi_param("ddns_update_period", netcfg.ddns.update_period.ToString());
            #endregion

            #region - SMTP -
            set_cgi_param("smtp_server", netcfg.smtp.server);
            set_cgi_param("smtp_user", Uri.EscapeDataString(netcfg.smtp.user));
            set_cgi_param("smtp_pass", Uri.EscapeDataString(netcfg.smtp.pass ?? ""));
            set_cgi_param("smtp_from", netcfg.smtp.from);
            set_cgi_param("smtp_port", netcfg.smtp.port.ToString());
            set_cgi_param("smtp_tls", netcfg.smtp.tls.ToString());
            set_cgi_param("smtp_auth", netcfg.smtp.auth.ToString());
            #endregion

            #region - Multicast IP -
            // A multicast_enable of -1 suppresses both multicast parameters. A value of 0 sends
            // only the flag. A value of 1 also sends multicast_ip, unless that equals the empty
            // string.
            if (netcfg.multicast_enable != -1)
            {
                set_cgi_param("multicast_enable", netcfg.multicast_enable.ToString());

                if (netcfg.multicast_enable == 1)
                {
                    if (netcfg.multicast_ip != "")
                    {
                        set_cgi_param("multicast_ip", netcfg.multicast_ip);
                    }
                }
            }
            #endregion

            #region - IP Configuration -
            // One parameter group is sent per NIC, with the index in the name: two entries give
            // nic0_mode through nic0_ppp_pass, then nic1_mode through nic1_ppp_pass. ppp.addr is
            // not sent, and of the NIC strings only ppp.pass is escaped. netcfg.nic must be
            // non-null, or reading Count throws.
            for (int i = 0; i < netcfg.nic.Count; i++)
            {
                string var = String.Format("nic{0}_mode", i);
                set_cgi_param(var, netcfg.nic[i].mode.ToString());
                var = String.Format("nic{0}_addr", i);
                set_cgi_param(var, netcfg.nic[i].addr);
                var = String.Format("nic{0}_netmask", i);
                set_cgi_param(var, netcfg.nic[i].netmask);
                var = String.Format("nic{0}_gateway", i);
                set_cgi_param(var, netcfg.nic[i].gateway);
                var = String.Format("nic{0}_pri_dns", i);
                set_cgi_param(var, netcfg.nic[i].pri_dns);
                var = String.Format("nic{0}_sec_dns", i);
                set_cgi_param(var, netcfg.nic[i].sec_dns);
                var = String.Format("nic{0}_ppp_user", i);
                set_cgi_param(var, netcfg.nic[i].ppp.user);
                var = String.Format("nic{0}_ppp_pass", i);
                set_cgi_param(var, Uri.EscapeDataString(netcfg.nic[i].ppp.pass ?? ""));
            }
            #endregion
        }

        /// <summary>
        /// Sends only the first NetConfig in the list, and an empty list throws
        /// ArgumentOutOfRangeException before anything is queued. Returns -1 when GetResponse
        /// reports a nonzero result, otherwise 0.
        /// </summary>
        public int SaveConfigData(List<NetConfig> netcfg_list)
        {
            set_cgi_param_list(netcfg_list[0]);

            if (GetResponse(5) != 0)
            {
                return -1;
            }
            return 0;
        }

        #region DioConfig

        /// <summary>
        /// Builds at most one DioConfig from the /DioInfo root. It fills integer lists from
        /// comma-separated text and nested device and name lists from child elements. Returns -1
        /// only for a null xml_doc and 0 otherwise, even when nothing matched.
        /// </summary>
        public int ParseXmlToConfigData(List<DioConfig> diocfg_list)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            XmlNodeList dioinfo_node_list = xml_doc.SelectNodes("/DioInfo");
            foreach (System.Xml.XmlNode node in dioinfo_node_list)
            {
                DioConfig diocfg = new DioConfig();

                foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        #region - din_is_NC -
                        if (childNode.Name == "din_is_NC")
                        {
                            // Comma lists are split with empty entries dropped, so text such as
                            // 1,0,,1 yields [1, 0, 1] and empty text yields an empty list. Spaces
                            // around numbers are tolerated by Convert.ToInt32, but any other
                            // non-numeric token throws.
                            char[] delimiterChars = { ',' };
                            string[] words = childNode.InnerText.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            List<int> list = new List<int>();
                            foreach (string s in words)
                            {
                                list.Add(Convert.ToInt32(s));
                            }
                            diocfg.din_is_nc = list;
                        }
                        #endregion
                        #region - din_state -
                        else if (childNode.Name == "din_state")
                        {
                            char[] delimiterChars = { ',' };
                            string[] words = childNode.InnerText.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            List<int> list = new List<int>();
                            foreach (string s in words)
                            {
                                list.Add(Convert.ToInt32(s));
                            }
                            diocfg.din_stats = list;
                        }
                        #endregion
                        #region - dout_stat -
                        else if (childNode.Name == "dout_stat")
                        {
                            char[] delimiterChars = { ',' };
                            string[] words = childNode.InnerText.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            List<int> list = new List<int>();
                            foreach (string s in words)
                            {
                                list.Add(Convert.ToInt32(s));
                            }
                            diocfg.dout_stats = list;
                        }
                        #endregion
                        #region - devs -
                        else if (childNode.Name == "devs")
                        {
                            // All /DioInfo/devs/dev elements are read from the root into a fresh
                            // list each time a devs element is met. Each dev adds one DevConfig in
                            // document order, even when none of its children matched.
                            XmlNodeList devs_node_list = xml_doc.SelectNodes("/DioInfo/devs/dev");
                            List<DevConfig> dev_list = new List<DevConfig>();

                            foreach (System.Xml.XmlNode dev_node in devs_node_list)
                            {
                                DevConfig dev = new DevConfig();

                                foreach (System.Xml.XmlNode dev_childnode in dev_node.ChildNodes)
                                {
                                    if (dev_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (dev_childnode.Name == "type")
                                        {
                                            dev.type = Convert.ToInt32(dev_childnode.InnerText);
                                        }
                                        else if (dev_childnode.Name == "ipaddr")
                                        {
                                            dev.ipaddr = dev_childnode.InnerText.Trim();
                                        }
                                        else if (dev_childnode.Name == "port_di")
                                        {
                                            dev.port_di = dev_childnode.InnerText.Trim();
                                        }
                                        else if (dev_childnode.Name == "port_do")
                                        {
                                            dev.port_do = dev_childnode.InnerText.Trim();
                                        }
                                        else if (dev_childnode.Name == "num_di")
                                        {
                                            dev.num_di = Convert.ToInt32(dev_childnode.InnerText);
                                        }
                                        else if (dev_childnode.Name == "num_do")
                                        {
                                            dev.num_do = Convert.ToInt32(dev_childnode.InnerText);
                                        }
                                        else if (dev_childnode.Name == "user")
                                        {
                                            dev.user = dev_childnode.InnerText.Trim();
                                        }
                                        else if (dev_childnode.Name == "pass")
                                        {
                                            dev.pass = dev_childnode.InnerText.Trim();
                                        }
                                        else if (dev_childnode.Name == "di_rs485_id")
                                        {
                                            dev.di_rs485_id = Convert.ToInt32(dev_childnode.InnerText);
                                        }
                                        else if (dev_childnode.Name == "do_rs485_id")
                                        {
                                            dev.do_rs485_id = Convert.ToInt32(dev_childnode.InnerText);
                                        }
                                        else if (dev_childnode.Name == "din_mac")
                                        {
                                            if (dev_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                            {
                                                // A new list replaces din_mac for each din_mac
                                                // element, so when a dev has more than one, only the
                                                // mac children of the last remain. Children whose
                                                // name is not mac are skipped.
                                                dev.din_mac = new List<string>();
                                                foreach (System.Xml.XmlNode mac_node in dev_childnode.ChildNodes)
                                                {
                                                    if ((dev_childnode.NodeType == System.Xml.XmlNodeType.Element) &&
                                                        (mac_node.Name == "mac"))
                                                    {
                                                        dev.din_mac.Add(mac_node.InnerText.Trim());
                                                    }
                                                }
                                            }
                                        }
                                        else if (dev_childnode.Name == "dout_mac")
                                        {
                                            if (dev_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                            {
                                                // The same rule holds for dout_mac: the last
                                                // dout_mac element of a dev supplies the list.
                                                dev.dout_mac = new List<string>();
                                                foreach (System.Xml.XmlNode mac_node in dev_childnode.ChildNodes)
                                                {
                                                    if ((dev_childnode.NodeType == System.Xml.XmlNodeType.Element) &&
                                                        (mac_node.Name == "mac"))
                                                    {
                                                        dev.dout_mac.Add(mac_node.InnerText.Trim());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                dev_list.Add(dev);
                            }

                            diocfg.dev = dev_list;
                        }
                        #endregion
                        #region - din_names -
                        else if (childNode.Name == "din_names")
                        {
                            // Every element child of each din_names element adds one entry. A name
                            // child adds its trimmed text, and any other element repeats the last
                            // name read in that din_names element, or the empty string if none has
                            // been read yet. For the children name A, other, name B the list
                            // becomes A, A, B.
                            XmlNodeList din_node_list = xml_doc.SelectNodes("/DioInfo/din_names");
                            List<string> din_list = new List<string>();

                            foreach (System.Xml.XmlNode din_node in din_node_list)
                            {
                                string name = "";

                                foreach (System.Xml.XmlNode childnode in din_node.ChildNodes)
                                {
                                    if (childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (childnode.Name == "name")
                                        {
                                            name = childnode.InnerText.Trim();
                                        }

                                        din_list.Add(name);
                                    }
                                }
                            }

                            diocfg.din_name = din_list;
                        }
                        #endregion
                        #region - dout_names -
                        else if (childNode.Name == "dout_names")
                        {
                            // Follows the same pattern as din_names, including the repeat of the
                            // last name for elements not named name, and produces dout_name.
                            XmlNodeList dout_node_list = xml_doc.SelectNodes("/DioInfo/dout_names");
                            List<string> dout_list = new List<string>();

                            foreach (System.Xml.XmlNode dout_node in dout_node_list)
                            {
                                string name = "";

                                foreach (System.Xml.XmlNode childnode in dout_node.ChildNodes)
                                {
                                    if (childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (childnode.Name == "name")
                                        {
                                            name = childnode.InnerText.Trim();
                                        }

                                        dout_list.Add(name);
                                    }
                                }
                            }

                            diocfg.dout_name = dout_list;
                        }
                        #endregion
                    }
                }

                // diocfg is added after the loop, so fields whose elements are absent keep
                // whatever DioConfig's constructor set, and a conversion error leaves diocfg_list
                // unchanged.
                diocfg_list.Add(diocfg);
            }


            return 0;
        }

        #endregion 

        #region StorConfig
        /// <summary>
        /// Returns the trimmed text of /StorageInfo/target. It returns an empty string when xml_doc
        /// is null and null when the document has no such element, so callers must handle both
        /// empty and null.
        /// </summary>
        public string ParseXmlToISCSITarget()
        {
            if (xml_doc == null)
            {
                return "";
            }

            System.Xml.XmlNode childNode = xml_doc.SelectSingleNode("/StorageInfo/target");
            if (childNode == null)
            {
                return null;
            }
            return childNode.InnerText.Trim();

        }

        /// <summary>
        /// Succeeds only when /StorageInfo holds an error element, whose text is not read, plus
        /// ret_raid_level and ret_disk_num. The ref arguments are written as each value is found,
        /// so when ret_disk_num is missing, raid_level has already been changed by the time -1
        /// comes back.
        /// </summary>
        public int ParseXmlToRaidStatus(ref int raid_level, ref int disk_num)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            System.Xml.XmlNode childNode = xml_doc.SelectSingleNode("/StorageInfo/error");
            if (childNode == null)
            {
                return -1;
            }

            childNode = xml_doc.SelectSingleNode("/StorageInfo/ret_raid_level");
            if (childNode == null)
            {
                return -1;
            }
            raid_level = Convert.ToInt32(childNode.InnerText.Trim());

            childNode = xml_doc.SelectSingleNode("/StorageInfo/ret_disk_num");
            if (childNode == null)
            {
                return -1;
            }
            disk_num = Convert.ToInt32(childNode.InnerText.Trim());

            return 0;
        }

        /// <summary>
        /// Builds at most one StorConfig from /StorageInfo. Several integer fields turn blank text
        /// into 0 instead of throwing, and size fields become formatted GB strings. Disk, iSCSI and
        /// SMART data come from root-level queries. Returns -1 only for a null xml_doc.
        /// </summary>
        public int ParseXmlToConfigData(List<StorConfig> storcfg_list)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            XmlNodeList storinfo_node_list = xml_doc.SelectNodes("/StorageInfo");
            foreach (System.Xml.XmlNode node in storinfo_node_list)
            {
                StorConfig storcfg = new StorConfig();

                foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        #region - disk_mode -
                        if (childNode.Name == "disk_mode")
                        {
                            // Blank or whitespace-only text gives 0 here, but other non-numeric
                            // text still throws. The untrimmed text is converted, which works
                            // because Convert.ToInt32 allows surrounding whitespace.
                            if (childNode.InnerText.Trim() != "")
                            {
                                storcfg.disk_mode = Convert.ToInt32(childNode.InnerText);
                            }
                            else
                            {
                                storcfg.disk_mode = 0;
                            }
                        }
                        #endregion
                        #region - auto_format -
                        else if (childNode.Name == "auto_format")
                        {
                            if (childNode.InnerText.Trim() != "")
                            {
                                storcfg.auto_format = Convert.ToInt32(childNode.InnerText);
                            }
                            else
                            {
                                storcfg.auto_format = 0;
                            }
                        }
                        #endregion
                        #region - recd_recycle -
                        else if (childNode.Name == "recd_recycle")
                        {
                            if (childNode.InnerText.Trim() != "")
                            {
                                storcfg.recd_recycle = Convert.ToInt32(childNode.InnerText);
                            }
                            else
                            {
                                storcfg.recd_recycle = 0;
                            }
                        }
                        #endregion
                        #region - raid_level -
                        else if (childNode.Name == "raid_level")
                        {
                            storcfg.raid_level = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - raid_level_no -
                        else if (childNode.Name == "raid_level_no")
                        {
                            // Unlike disk_mode and disk_num, raid_level_no and raid_model have no
                            // blank guard, so an empty element throws FormatException.
                            storcfg.raid_level_no = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - ret_raid_status -
                        else if (childNode.Name == "ret_raid_status")
                        {
                            // Only the raid_level and raid_disk_num children are read, into
                            // ret_raid_level and ret_raid_disk_num. Other children, text nodes
                            // included, match neither name and are skipped.
                            foreach (System.Xml.XmlNode chdnd in childNode.ChildNodes)
                            {
                                if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    if (chdnd.Name == "raid_level")
                                    {
                                        storcfg.ret_raid_level = Convert.ToInt32(chdnd.InnerText);
                                    }
                                    else if (chdnd.Name == "raid_disk_num")
                                    {
                                        storcfg.ret_raid_disk_num = Convert.ToInt32(chdnd.InnerText);
                                    }
                                }
                            }
                        }
                        #endregion
                        #region - raid_model -
                        else if (childNode.Name == "raid_model")
                        {
                            storcfg.raid_model = Convert.ToInt32(childNode.InnerText);
                        }
                        #endregion
                        #region - disk_num -
                        else if (childNode.Name == "disk_num")
                        {
                            if (childNode.InnerText.Trim() != "")
                            {
                                storcfg.disk_num = Convert.ToInt32(childNode.InnerText);
                            }
                            else
                            {
                                storcfg.disk_num = 0;
                            }
                        }
                        #endregion
                        #region - all_total_100MB -
                        else if (childNode.Name == "all_total_100MB")
                        {
                            if (childNode.InnerText.Trim() != "")
                            {
                                string temp = string.Empty;
                                temp = String.Format("{0:#,0.##}", Convert.ToDouble(childNode.InnerText) / 1000.0 * 100.0);
                                storcfg.all_total_100MB = temp + " GB";
                            }
                            else
                            {
                                storcfg.all_total_100MB = "0 GB";
                            }
                        }
                        #endregion
                        #region - raid_status -
                        else if (childNode.Name == "raid_status")
                        {
                            storcfg.raid_status = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - rebuild_progress -
                        else if (childNode.Name == "rebuild_progress")
                        {
                            storcfg.rebuild_progress = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - disk -
                        else if (childNode.Name == "disk")
                        {
                            // Every /StorageInfo/disk element is re-read from the root whenever a
                            // disk element is met, building a fresh list each time. The final list
                            // therefore holds each disk once, in document order.
                            XmlNodeList disk_node_list = xml_doc.SelectNodes("/StorageInfo/disk");

                            List<DISKConfig> disk_list = new List<DISKConfig>();

                            foreach (System.Xml.XmlNode disk_node in disk_node_list)
                            {
                                DISKConfig disk = new DISKConfig();

                                if (childNode.Attributes != null)
                                {
                                    // disk_id is taken from the id attribute when present. A
                                    // missing id leaves the default, and a non-numeric id throws.
                                    System.Xml.XmlAttribute attr = disk_node.Attributes["id"];
                                    if (attr != null)
                                    {
                                        disk.disk_id = Convert.ToInt32(attr.Value);
                                    }
                                }

                                foreach (System.Xml.XmlNode disk_node_childnode in disk_node.ChildNodes)
                                {
                                    if (disk_node_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (disk_node_childnode.Name == "status")
                                        {
                                            disk.status = disk_node_childnode.InnerText.Trim();
                                        }
                                        else if (disk_node_childnode.Name == "total_100MB")
                                        {
                                            string temp = string.Empty;
                                            // total_100MB and free_100MB use the same division by
                                            // 10 as all_total_100MB but have no blank guard, so
                                            // empty text throws FormatException.
                                            temp = String.Format("{0:#,0.##}", Convert.ToDouble(disk_node_childnode.InnerText) / 1000.0 * 100.0);
                                            disk.total_100MB = temp + " GB";
                                        }
                                        else if (disk_node_childnode.Name == "free_100MB")
                                        {
                                            string temp = string.Empty;
                                            temp = String.Format("{0:#,0.##}", Convert.ToDouble(disk_node_childnode.InnerText) / 1000.0 * 100.0);
                                            disk.free_100MB = temp + " GB";
                                        }
                                    }
                                }

                                disk_list.Add(disk);
                            }

                            storcfg.disk = disk_list;
                        }
                        #endregion
                        #region - iSCSI -
                        else if (childNode.Name == "iSCSI")
                        {
                            // The first /StorageInfo/iSCSI element supplies ip, port, auth,
                            // target, user and pass. ip is trimmed, while target, user and pass
                            // keep their text exactly, whitespace included.
                            XmlNode authnode = xml_doc.SelectSingleNode("/StorageInfo/iSCSI");
                            foreach (System.Xml.XmlNode authchildnode in authnode.ChildNodes)
                            {
                                if (authchildnode.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    if (authchildnode.Name == "ip")
                                    {
                                        storcfg.iscsi_ip = authchildnode.InnerText.Trim();
                                    }
                                    else if (authchildnode.Name == "port")
                                    {
                                        storcfg.iscsi_port = Convert.ToInt32(authchildnode.InnerText);
                                    }
                                    else if (authchildnode.Name == "auth")
                                    {
                                        storcfg.iscsi_auth = Convert.ToInt32(authchildnode.InnerText);
                                    }
                                    else if (authchildnode.Name == "target")
                                    {
                                        storcfg.iscsi_target = authchildnode.InnerText;
                                    }
                                    else if (authchildnode.Name == "user")
                                    {
                                        storcfg.iscsi_user = authchildnode.InnerText;
                                    }
                                    else if (authchildnode.Name == "pass")
                                    {
                                        storcfg.iscsi_pass = authchildnode.InnerText;
                                    }
                                }
                            }
                        }
                        #endregion
                        #region - smart_info -
                        else if (childNode.Name == "smart_info")
                        {
                            // Each /StorageInfo/smart_info/disk element becomes one SMARTConfig.
                            // Its id attribute is required: without it, Attributes["id"] is null
                            // and reading InnerText throws NullReferenceException.
                            XmlNodeList smart_node_list = xml_doc.SelectNodes("/StorageInfo/smart_info/disk");

                            List<SMARTConfig> smart_list = new List<SMARTConfig>();

                            foreach (System.Xml.XmlNode smart_node in smart_node_list)
                            {
                                SMARTConfig smart = new SMARTConfig();

                                smart.disk_id = Convert.ToInt32(smart_node.Attributes["id"].InnerText.Trim());

                                foreach (System.Xml.XmlNode smart_childnode in smart_node.ChildNodes)
                                {
                                    if (smart_childnode.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (smart_childnode.Name == "dev_name")
                                        {
                                            smart.dev_name = smart_childnode.InnerText.Trim();
                                        }
                                        else if (smart_childnode.Name == "model")
                                        {
                                            smart.model = smart_childnode.InnerText.Trim();
                                        }
                                        else if (smart_childnode.Name == "serial_no")
                                        {
                                            smart.serial_no = smart_childnode.InnerText.Trim();
                                        }
                                        else if (smart_childnode.Name == "user_capacity")
                                        {
                                            smart.user_capacity = smart_childnode.InnerText.Trim();
                                        }
                                        else if (smart_childnode.Name == "health")
                                        {
                                            smart.health = smart_childnode.InnerText.Trim();
                                        }
                                        else if (smart_childnode.Name == "attribute")
                                        {
                                            // Each attribute element adds one DISK_Attribute, with
                                            // the name attribute as its name and the trimmed
                                            // element text as its value. As with id above, the
                                            // name attribute must exist.
                                            DISK_Attribute attrib = new DISK_Attribute();
                                            attrib.name = smart_childnode.Attributes["name"].InnerText.Trim();
                                            attrib.value = smart_childnode.InnerText.Trim();
                                            smart.attribute.Add(attrib);
                                        }
                                    }
                                }

                                smart_list.Add(smart);
                            }

                            storcfg.smart_info = smart_list;
                        }
                        #endregion
                    }
                }
                // storcfg is appended after all children were read, so an exception in any branch
                // leaves storcfg_list unchanged.
                storcfg_list.Add(storcfg);
            }

            return 0;
        }

        /// <summary>
        /// Queues the storage settings with action set. Only disk_mode, auto_format, recd_recycle
        /// and the iSCSI fields are sent, and the iSCSI strings are passed unescaped. The iSCSI
        /// user and password go out only when iscsi_auth equals 1.
        /// </summary>
        void set_cgi_param_list(StorConfig storcfg)
        {
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("disk_mode", storcfg.disk_mode.ToString());
            set_cgi_param("auto_format", storcfg.auto_format.ToString());
            set_cgi_param("recd_recycle", storcfg.recd_recycle.ToString());
            set_cgi_param("iscsi_ip", storcfg.iscsi_ip);
            set_cgi_param("iscsi_port", storcfg.iscsi_port.ToString());
            set_cgi_param("iscsi_target", storcfg.iscsi_target);
            set_cgi_param("iscsi_auth", storcfg.iscsi_auth.ToString());
            if (storcfg.iscsi_auth == 1)
            {
                set_cgi_param("iscsi_user", storcfg.iscsi_user);
                set_cgi_param("iscsi_pass", storcfg.iscsi_pass);
            }
        }

        /// <summary>
        /// As with the network save, only storcfg_list[0] is sent, an empty list throws, and a
        /// nonzero GetResponse result gives -1.
        /// </summary>
        public int SaveConfigData(List<StorConfig> storcfg_list)
        {
            set_cgi_param_list(storcfg_list[0]);

            if (GetResponse(5) != 0)
            {
                return -1;
            }
            return 0;
        }
        #endregion

        #region EventLog
        /// <summary>
        /// Fills eventlog_list from the /EventLog/log elements, sets logcfg.total_num from
        /// nlog_all, then returns the nlog_event count. A missing nlog_event or nlog_all returns 0
        /// without adding entries or touching total_num. Only a null xml_doc gives -1, so a result
        /// of 0 can mean either no events or an incomplete reply.
        /// </summary>
        public virtual int ParseXmlToConfigData(List<EventLog> eventlog_list, EvelogConfig logcfg)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            XmlNode nlog_event_node = xml_doc.SelectSingleNode("/EventLog/nlog_event");
            XmlNode nlog_all_node = xml_doc.SelectSingleNode("/EventLog/nlog_all");
            XmlNodeList eventlog_node_list = xml_doc.SelectNodes("/EventLog/log");

            if ((nlog_event_node == null) || (nlog_all_node == null) || (eventlog_node_list == null))
            {
                return 0;
            }

            // total_num is zeroed first and then overwritten. If the nlog_all text is not numeric,
            // the conversion throws after the zeroing, leaving total_num at 0.
            logcfg.total_num = 0;

            logcfg.total_num = Convert.ToInt32(nlog_all_node.InnerText);

            foreach (System.Xml.XmlNode node in eventlog_node_list)
            {
                EventLog eventlog = new EventLog();

                foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        #region - event -
                        // The element text goes to Event. The id and arg attributes are optional,
                        // but when present they must hold integer text.
                        if (childNode.Name == "event")
                        {
                            eventlog.Event = childNode.InnerText.Trim();
                            if ((childNode.Attributes != null) && (childNode.Attributes["id"] != null))
                            {
                                eventlog.event_id = Convert.ToInt32(childNode.Attributes["id"].Value);
                            }
                            if ((childNode.Attributes != null) && (childNode.Attributes["arg"] != null))
                            {
                                eventlog.arg = Convert.ToInt32(childNode.Attributes["arg"].Value);
                            }
                        }
                        #endregion
                        #region - stime -
                        else if (childNode.Name == "stime")
                        {
                            eventlog.stime = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - etime -
                        else if (childNode.Name == "etime")
                        {
                            eventlog.etime = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - acts_str -
                        else if (childNode.Name == "acts_str")
                        {
                            eventlog.acts_str = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - remark -
                        else if (childNode.Name == "remark")
                        {
                            eventlog.remark = childNode.InnerText.Trim();
                        }
                        #endregion
                        #region - jpgfname -
                        else if (childNode.Name == "jpgfname")
                        {
                            eventlog.jpgfname = childNode.InnerText.Trim();
                        }
                        #endregion
                    }
                }

                // Entries are appended in document order, and fields absent from a log element
                // keep EventLog's defaults.
                eventlog_list.Add(eventlog);
            }

            // nlog_event text is converted only when it is not exactly empty; whitespace-only text
            // passes this test and then throws. For <nlog_event>25</nlog_event> the method returns
            // 25.
            int retval = 0;
            if (nlog_event_node.InnerText != "")
            {
                retval = Convert.ToInt32(nlog_event_node.InnerText);
            }

            return retval;
        }

        #endregion

        #region LoginLog

        /// <summary>
        /// Adds one LoginLog per log element directly under /LoginLog and returns 0. A null list
        /// returns at once. xml_doc must hold a document with a LoginLog root, or the
        /// SelectSingleNode result is null and reading ChildNodes throws NullReferenceException.
        /// </summary>
        public int ParseXmlToConfigData(List<LoginLog> loginlog_list, ELogCondition cond)
        {
            if (loginlog_list == null)
            {
                return 0;
            }

            foreach (System.Xml.XmlNode loginlog_node in xml_doc.SelectSingleNode("/LoginLog").ChildNodes)
            {
                // Only element children named log produce entries; any other children of LoginLog
                // are ignored.
                if ((loginlog_node.NodeType == System.Xml.XmlNodeType.Element) &&
                    (loginlog_node.Name == "log"))
                {
                    LoginLog loginlog = new LoginLog();

                    foreach (System.Xml.XmlNode childNode in loginlog_node.ChildNodes)
                    {
                        if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            #region - name -
                            if (childNode.Name == "name")
                            {
                                loginlog.name = childNode.InnerText.Trim();
                            }
                            #endregion
                            #region - is_remote -
                            else if (childNode.Name == "is_remote")
                            {
                                loginlog.is_remote = Convert.ToInt32(childNode.InnerText);
                            }
                            #endregion
                            #region - login_time -
                            else if (childNode.Name == "login_time")
                            {
                                // Time text that contains the substring 1970 anywhere is stored as
                                // an empty string, and other text is stored trimmed. The test runs
                                // on untrimmed text, which does not change whether the substring
                                // is found.
                                if (childNode.InnerText.IndexOf("1970") >= 0)
                                {
                                    loginlog.login_time = "";
                                }
                                else
                                {
                                    loginlog.login_time = childNode.InnerText.Trim();
                                }
                            }
                            #endregion
                            #region - logout_time -
                            else if (childNode.Name == "logout_time")
                            {
                                if (childNode.InnerText.IndexOf("1970") >= 0)
                                {
                                    loginlog.logout_time = "";
                                }
                                else
                                {
                                    loginlog.logout_time = childNode.InnerText.Trim();
                                }
                            }
                            #endregion
                            #region - remark -
                            else if (childNode.Name == "remark")
                            {
                                loginlog.remark = childNode.InnerText.Trim();
                            }
                            #endregion
                        }
                    }

                    loginlog_list.Add(loginlog);
                }
            }

            return 0;
        }

        /// <summary>
        /// Queues a query with action get. It carries the time and line ranges from elogcdtn, an
        /// optional remark, a fixed decending flag of 1 and the language. The events and arg arrays
        /// must each hold at least n_events entries, or indexing throws.
        /// </summary>
        void set_cgi_param_list(ELogCondition elogcdtn, string lang)
        {
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");

            set_cgi_param("from_t", elogcdtn.from_t.ToString());
            set_cgi_param("to_t", elogcdtn.to_t.ToString());
            set_cgi_param("from_ln", elogcdtn.from_ln.ToString());
            set_cgi_param("to_ln", elogcdtn.to_ln.ToString());
            // remark is left out when it is null or empty. When present it is percent-escaped, so
            // a space becomes %20.
            if (elogcdtn.remark != null && elogcdtn.remark != "")
            {
                set_cgi_param("remark", Uri.EscapeDataString(elogcdtn.remark));
            }
            set_cgi_param("decending", "1");
            set_cgi_param("lang", lang);

            // The first n_events slots of events and arg go out in pairs. The elogcdtn null test
            // comes after elogcdtn has already been dereferenced above.
            for (int i = 0; elogcdtn != null && i < elogcdtn.n_events; i++)
            {
                set_cgi_param(String.Format("event{0}", i), elogcdtn.events[i]);
                set_cgi_param(String.Format("arg{0}", i), elogcdtn.arg[i]);
                Console.WriteLine("{0} {1}", elogcdtn.events[i], elogcdtn.arg[i]);
            }
        }

        /// <summary>
        /// Runs the log query built above, passing 20 to GetResponse where the configuration saves
        /// pass 5. Any nonzero result maps to -1.
        /// </summary>
        public int SaveConfigData(ELogCondition elogcdtn, string lang)
        {
            set_cgi_param_list(elogcdtn, lang);

            if (GetResponse(20) != 0)
            {
                return -1;
            }
            return 0;
        }
        #endregion

        #region local time
        /// <summary>
        /// Copies the text of SysInfo/timeinfo/local_time into syscfg.local_time. The path is
        /// relative, but it is evaluated from the document node, so it matches the same element as
        /// the absolute form. With several matches the last wins, with none the field is untouched,
        /// and 0 is returned either way. xml_doc must be non-null.
        /// </summary>
        public int get_local_time(SysConfig syscfg)
        {
            XmlNodeList xml_node_list = xml_doc.SelectNodes("SysInfo/timeinfo/local_time");
            foreach (System.Xml.XmlNode node in xml_node_list)
            {
                if (node.Name == "local_time")
                {
                    syscfg.local_time = node.InnerText.Trim();
                }
            }

            return 0;
        }
        #endregion

        #region LPR
        /// <summary>
        /// Unlike the other save paths, this one calls clear_cgi_param before queuing. It then
        /// sends type lpr, the plate count as nlpr, an optional black flag and one escaped lpr_noN
        /// per plate. Three plates give nlpr 3 and lpr_no0, lpr_no1, lpr_no2, while a null list
        /// sends nlpr 0 and no plates.
        /// </summary>
        public int SaveLprConfig(List<string> lpr_list, bool is_black)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set");
            set_cgi_param("type", "lpr");
            set_cgi_param("nlpr", lpr_list == null ? "0" : lpr_list.Count.ToString());
            // black is added only when is_black is true; for false no black parameter is sent at
            // all, rather than black=0.
            if (is_black)
            {
                set_cgi_param("black", "1");
            }

            for (int i = 0; lpr_list != null && i < lpr_list.Count; i++)
            {
                set_cgi_param("lpr_no" + i.ToString(), Uri.EscapeDataString(lpr_list[i]));
            }

            if (GetResponse(3) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Appends the license_no values from /SysInfo/white_list and /SysInfo/black_list to the
        /// given lists without clearing them, so repeated calls with the same lists accumulate
        /// repeated entries. A null list or a missing section is skipped on its own. 0 is returned
        /// even when neither section exists.
        /// </summary>
        public int ParseLprConfig(List<string> white_list, List<string> black_list)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            XmlNode node = xml_doc.SelectSingleNode("/SysInfo/white_list");
            if (node != null && white_list != null)
            {
                foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (childNode.Name == "license_no")
                        {
                            // Each license_no is stored trimmed, and elements with other names
                            // inside the section are ignored.
                            white_list.Add(childNode.InnerText.Trim());
                        }
                    }
                }
            }

            node = xml_doc.SelectSingleNode("/SysInfo/black_list");
            if (node != null && black_list != null)
            {
                foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (childNode.Name == "license_no")
                        {
                            black_list.Add(childNode.InnerText.Trim());
                        }
                    }
                }
            }

            return 0;
        }
        #endregion
    }
}
