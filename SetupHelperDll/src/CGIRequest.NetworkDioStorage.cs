/*
 * Moves device settings between this client and a CGI endpoint. Request methods load parameters
 * through set_cgi_param and then call GetResponse. Parse methods read the shared xml_doc field
 * into objects the caller supplies. Only the network overload of ParseXmlToConfigData sends its
 * own "get" request before parsing. The status, DIO, storage and event-log parsers read whatever
 * xml_doc already holds, so a request must come before them. Results are 0 for success and -1 for
 * failure, except the event-log parser, which returns an event count.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

namespace SetupHelperDll
{
    public partial class CGIRequest
    {

        /// <summary>
        /// ネットワーク関連情報を取得してXMLからパース。全NICの情報が入る。
        /// 引数に取得した情報が入る。
        /// </summary>
        /// <param name="netcfg_list"></param>
        /// <returns></returns>
        public int ParseXmlToConfigData(List<NetConfig> netcfg_list)
        {
            // Clearing first keeps parameters from an earlier request out of this "get" call; the
            // three set below are the only ones added after the clear.
            clear_cgi_param();
            set_cgi_param("name", name);           // 認証用username
            set_cgi_param("passwd", passwd);       // 認証用password
            set_cgi_param("action", "get");        // 取得

            // A nonzero GetResponse result ends the method with -1 before anything is added to
            // netcfg_list; the xml_doc test below covers the case where xml_doc is still null
            // after the call.
            if (GetResponse(5) != 0)
            {
                return -1;
            }
            if (xml_doc == null)
            {
                return -1;
            }

            XmlDocument doc = xml_doc;

            // Selecting from the root matches only a document element named NetInfo, so the loop
            // runs once or not at all. For a different root, SelectNodes gives an empty list
            // rather than null, so the method returns 0 and leaves netcfg_list unchanged.
            XmlNodeList netinfo_nodes = doc.SelectNodes("/NetInfo");
            if (netinfo_nodes == null)
            {
                return -1;
            }

            foreach (XmlNode netinfo_node in netinfo_nodes)
            {

                // One NetConfig is built per NetInfo root and added only after all its children
                // are read. Child elements with other names are ignored, and any that are missing
                // leave the NetConfig defaults in place.
                NetConfig conf = new NetConfig();
                
                foreach (XmlNode node in netinfo_node.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "hostname")
                        {
                            // Text fields are trimmed so that whitespace around the element
                            // content does not end up in the stored value.
                            conf.hostname = node.InnerText.Trim();
                        }
                        else if (node.Name == "http_port")
                        {
                            // Convert.ToInt32 accepts surrounding whitespace, so the integer
                            // fields need no Trim. Empty text throws FormatException, which leaves
                            // this method as an exception rather than as -1.
                            conf.http_port = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "https_port")
                        {
                            conf.https_port = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "streaming_port")
                        {
                            conf.streaming_port = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "bonding")
                        {
                            conf.bonding = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "max_out_kbps")
                        {
                            conf.max_out_kbps = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "upnp")
                        {
                            conf.upnp = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "enable_ssh")
                        {
                            conf.enable_ssh = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == ("ddns"))
                        {
                            // This is an absolute path from the document root, not from netinfo_node.
                            // Every NetInfo entry therefore reads the same ddns block, and if there are
                            // several ddns elements, later ones overwrite earlier fields.
                            XmlNodeList ddns_nodes = doc.SelectNodes("/NetInfo/ddns");
                            foreach (XmlNode ddns_node in ddns_nodes)
                            {
                                foreach (XmlNode ddns_field in ddns_node.ChildNodes)
                                {
                                    if (ddns_field.NodeType == XmlNodeType.Element)
                                    {
                                        if (ddns_field.Name == "enable")
                                        {
                                            // conf.ddns is written field by field and never
                                            // replaced here, so it must already be an object when
                                            // the NetConfig is created. Fields absent from the
                                            // ddns element keep their earlier values.
                                            conf.ddns.enable = Convert.ToInt32(ddns_field.InnerText);
                                        }
                                        else if (ddns_field.Name == "nic_idx")
                                        {
                                            conf.ddns.nic_idx = Convert.ToInt32(ddns_field.InnerText);
                                        }
                                        else if (ddns_field.Name == "provider")
                                        {
                                            conf.ddns.provider = ddns_field.InnerText.Trim();
                                        }
                                        else if (ddns_field.Name == "user")
                                        {
                                            conf.ddns.user = ddns_field.InnerText.Trim();
                                        }
                                        else if (ddns_field.Name == "pass")
                                        {
                                            conf.ddns.pass = ddns_field.InnerText.Trim();
                                        }
                                        else if (ddns_field.Name == "domain_name")
                                        {
                                            conf.ddns.domain_name = ddns_field.InnerText.Trim();
                                        }
                                        else if (ddns_field.Name == "update_period")
                                        {
                                            conf.ddns.update_period = Convert.ToInt32(ddns_field.InnerText);
                                        }
                                    }
                                }
                            }
                        }
                        else if (node.Name == ("smtp"))
                        {
                            // As with ddns, this absolute path reads every smtp element under the
                            // root, whichever smtp child led here. Fields from later blocks
                            // overwrite earlier ones in the same conf.smtp object.
                            XmlNodeList smtp_nodes = doc.SelectNodes("/NetInfo/smtp");
                            foreach (XmlNode smtp_node in smtp_nodes)
                            {
                            
                                foreach (XmlNode smtp_field in smtp_node.ChildNodes)
                                {
                                    if (smtp_field.NodeType == XmlNodeType.Element)
                                    {
                                        if (smtp_field.Name == "server")
                                        {
                                            conf.smtp.server = smtp_field.InnerText.Trim();
                                        }
                                        else if (smtp_field.Name == "user")
                                        {
                                            conf.smtp.user = smtp_field.InnerText.Trim();
                                        }
                                        else if (smtp_field.Name == "pass")
                                        {
                                            conf.smtp.pass = smtp_field.InnerText.Trim();
                                        }
                                        else if (smtp_field.Name == "from")
                                        {
                                            conf.smtp.from = smtp_field.InnerText.Trim();
                                        }
                                    }
                                }
                            }
                        }
                        else if (node.Name == ("nic"))
                        {
                            // The nic list is rebuilt from all /NetInfo/nic elements each time a
                            // nic child is met, then assigned whole. With two nic elements this
                            // block runs twice and each pass collects both, so conf.nic ends with
                            // 2 entries, not 4, in document order. The list position is the NIC
                            // number later sent as nic{i}_*.
                            XmlNodeList nic_nodes = doc.SelectNodes("/NetInfo/nic");
                            List<NICConfig> nic_list = new List<NICConfig>();
                            foreach (XmlNode nic_node in nic_nodes)
                                {

                                // Each NIC gets a fresh NICConfig, so fields missing from its
                                // element keep that new object's defaults rather than another
                                // NIC's values.
                                NICConfig nic = new NICConfig();
                            
                                foreach (XmlNode nic_field in nic_node.ChildNodes)
                                {
                                    if (nic_field.NodeType == XmlNodeType.Element)
                                    {
                                        if (nic_field.Name == "mode")
                                        {
                                            nic.mode = Convert.ToInt32(nic_field.InnerText);
                                        }
                                        else if (nic_field.Name == "addr")
                                        {
                                            nic.addr = nic_field.InnerText.Trim();
                                        }
                                        else if (nic_field.Name == "netmask")
                                        {
                                            nic.netmask = nic_field.InnerText.Trim();
                                        }
                                        else if (nic_field.Name == "gateway")
                                        {
                                            nic.gateway = nic_field.InnerText.Trim();
                                        }
                                        else if (nic_field.Name == "pri_dns")
                                        {
                                            nic.pri_dns = nic_field.InnerText.Trim();
                                        }
                                        else if (nic_field.Name == "sec_dns")
                                        {
                                            nic.sec_dns = nic_field.InnerText.Trim();
                                        }
                                        else if (nic_field.Name == "ppp")
                                        {
                                            // Unlike the nic and ddns lookups, this path is
                                            // relative to nic_node, so each NIC reads only its own
                                            // ppp element. Values go into the existing nic.ppp
                                            // object. If a NIC has several ppp children, the scan
                                            // repeats for each and the last value for a field
                                            // wins.
                                            XmlNodeList ppp_nodes = nic_node.SelectNodes("ppp");
                                            foreach (XmlNode ppp_node in ppp_nodes)
                                            {
                                                foreach (XmlNode ppp_field in ppp_node.ChildNodes)
                                                {
                                                    if (ppp_field.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (ppp_field.Name == "user")
                                                        {
                                                            nic.ppp.user = ppp_field.InnerText.Trim();
                                                        }
                                                        else if (ppp_field.Name == "pass")
                                                        {
                                                            nic.ppp.pass = ppp_field.InnerText.Trim();
                                                        }
                                                        else if (ppp_field.Name == "addr")
                                                        {
                                                            nic.ppp.addr = ppp_field.InnerText.Trim();
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                nic_list.Add(nic);
                            }
                            conf.nic = nic_list;
                        }
                    }
                }

                // conf is added even if NetInfo had none of the known children, so one NetInfo
                // root yields exactly one entry.
                netcfg_list.Add(conf);

            }
            return 0;
        }


        /// <summary>
        /// cgi用パラメータ編集
        /// </summary>
        /// <param name="netcfg"></param>
        void set_cgi_param_list(NetConfig netcfg)
        {
            // Builds the "set" request from a single NetConfig. Neither this method nor
            // SaveConfigData calls clear_cgi_param; SaveConfigData sends what is set here through
            // GetResponse.
            set_cgi_param("name", name);           // 認証用username
            set_cgi_param("passwd", passwd);       // 認証用password
            set_cgi_param("action", "set");        // 設定
            // Only hostname, ddns_user and smtp_user pass through Uri.EscapeDataString, which
            // turns a space into %20, for example. It throws ArgumentNullException on null, so
            // these three must be non-null. The other text fields go to set_cgi_param as they are.
            set_cgi_param("hostname", Uri.EscapeDataString(netcfg.hostname));
            set_cgi_param("http_port", netcfg.http_port.ToString());
            // https_port is sent only when it is positive, so 0 or a negative value leaves it out
            // of the request. http_port and streaming_port are always sent.
            if(netcfg.https_port > 0)
                set_cgi_param("https_port", netcfg.https_port.ToString());
            set_cgi_param("streaming_port", netcfg.streaming_port.ToString());
            set_cgi_param("bonding", netcfg.bonding.ToString());
            set_cgi_param("max_out_kbps", netcfg.max_out_kbps.ToString());
            set_cgi_param("upnp", netcfg.upnp.ToString());
            set_cgi_param("enable_ssh", netcfg.enable_ssh.ToString());
            set_cgi_param("ddns_enable", netcfg.ddns.enable.ToString());
            set_cgi_param("ddns_nic_idx", netcfg.ddns.nic_idx.ToString());
            set_cgi_param("ddns_provider", netcfg.ddns.provider);
            set_cgi_param("ddns_user", Uri.EscapeDataString(netcfg.ddns.user));
            set_cgi_param("ddns_pass", netcfg.ddns.pass);
            set_cgi_param("ddns_domain_name", netcfg.ddns.domain_name);
            set_cgi_param("ddns_update_period", netcfg.ddns.update_period.ToString());
            set_cgi_param("smtp_server", netcfg.smtp.server);
            set_cgi_param("smtp_user", Uri.EscapeDataString(netcfg.smtp.user));
            set_cgi_param("smtp_pass", netcfg.smtp.pass);
            set_cgi_param("smtp_from", netcfg.smtp.from);
            // NIC parameters are numbered from 0 in list order. With two NICs the request carries
            // nic0_mode through nic0_ppp_pass, then nic1_mode through nic1_ppp_pass. An empty nic
            // list adds no NIC parameters.
            for (int i = 0; i < netcfg.nic.Count; ++i)
            {
                string param_name = string.Format("nic{0}_mode", i);
                set_cgi_param(param_name, netcfg.nic[i].mode.ToString());
                param_name = string.Format("nic{0}_addr", i);
                set_cgi_param(param_name, netcfg.nic[i].addr);
                param_name = string.Format("nic{0}_netmask", i);
                set_cgi_param(param_name, netcfg.nic[i].netmask);
                param_name = string.Format("nic{0}_gateway", i);
                set_cgi_param(param_name, netcfg.nic[i].gateway);
                param_name = string.Format("nic{0}_pri_dns", i);
                set_cgi_param(param_name, netcfg.nic[i].pri_dns);
                param_name = string.Format("nic{0}_sec_dns", i);
                set_cgi_param(param_name, netcfg.nic[i].sec_dns);
                param_name = string.Format("nic{0}_ppp_user", i);
                set_cgi_param(param_name, netcfg.nic[i].ppp.user);
                param_name = string.Format("nic{0}_ppp_pass", i);
                set_cgi_param(param_name, netcfg.nic[i].ppp.pass);
            }
        }


        /// <summary>
        /// ネットワーク関連情報を保存。リストの先頭の設定を送信する。
        /// </summary>
        /// <param name="netcfg_list"></param>
        /// <returns></returns>
        public int SaveConfigData(List<NetConfig> netcfg_list)
        {
            // Only the first list element is sent and any further entries are ignored. An empty
            // list throws ArgumentOutOfRangeException before any parameter is set.
            set_cgi_param_list(netcfg_list[0]);


            // Any nonzero GetResponse result collapses to -1; the response content is not examined
            // here.
            if (GetResponse(5) != 0)
            {

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// カメラ入力状態、DI、DOをXMLからパース。
        /// 引数に必要な情報が入る。
        /// </summary>
        /// <param name="evinfo"></param>
        /// <returns></returns>
        public int ParseXmlToEventInfo(EventInfo evinfo)
        {
            // Sends nothing and reads xml_doc as it stands, so the status response must already be
            // loaded before this is called.
            XmlDocument doc = xml_doc;

            // SelectSingleNode returns null when the root is not StatusInfo, which gives -1 with
            // evinfo untouched.
            XmlNode status_node = doc.SelectSingleNode("/StatusInfo");

            if (status_node == null)
            {
                return -1;
            }


            // Lists on evinfo are created only when null and are otherwise appended to. Calling
            // this twice on the same EventInfo therefore doubles the entries; to hold only the
            // current status, pass a fresh object or empty lists.
            foreach (XmlNode node in status_node.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name == "camera")
                    {
                        char[] sep = { ',' };
                        // RemoveEmptyEntries drops empty pieces, so "1,,0" gives two items and
                        // empty text gives none.
                        string[] items = node.InnerText.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        if (evinfo.cams == null)
                            evinfo.cams = new List<int>();

                        foreach (string item in items)
                        {
                            // Camera states are reduced to 0 or 1, and only the exact text "0"
                            // maps to 0. For example, "0,3,1" becomes [0, 1, 1]. The pieces are
                            // not trimmed, so " 0" counts as 1.
                            evinfo.cams.Add(item == "0" ? (int)0 : (int)1);
                        }
                    }
                    else if (node.Name == "din")
                    {
                        char[] sep = { ',' };
                        string[] items = node.InnerText.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        if (evinfo.dins == null)
                            evinfo.dins = new List<int>();
                        foreach (string item in items)
                        {
                            // Input states keep their numeric value instead of being reduced to 0
                            // or 1. A piece that is not an integer throws FormatException and
                            // leaves evinfo partly filled.
                            evinfo.dins.Add(Convert.ToInt32(item));
                        }
                    }
                    else if (node.Name == "dout")
                    {
                        char[] sep = { ',' };
                        string[] items = node.InnerText.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        if (evinfo.douts == null)
                            evinfo.douts = new List<int>();
                        foreach (string item in items)
                        {
                            // Outputs follow the same rule as inputs: each non-empty
                            // comma-separated piece is converted with Convert.ToInt32 and appended
                            // to douts in order.
                            evinfo.douts.Add(Convert.ToInt32(item));
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// デバイス設定（DIO/Wiegand)をXMLからパース
        /// 引数に必要な情報が入る。
        /// </summary>
        /// <param name="diocfg_list"></param>
        /// <returns></returns>
        public int ParseXmlToConfigData(List<DioConfig> diocfg_list)
        {
            // Like the status parser, this sends no request and reads xml_doc as loaded, but it
            // returns -1 when no document is present.
            XmlDocument doc = xml_doc;
            if (doc == null)
                return -1;
            // No null check is done on dioinfo_nodes. SelectNodes on an XmlDocument returns an empty
            // list, not null, when nothing matches, so this loop may run zero times.
            XmlNodeList dioinfo_nodes = doc.SelectNodes("/DioInfo");
            
            foreach (XmlNode dioinfo_node in dioinfo_nodes)
            {
                // A DioConfig is created per DioInfo root and added after its children are read.
                // The extra brace block around the child loop only scopes variables and adds no
                // logic.
                DioConfig conf = new DioConfig();
                {
                    foreach (XmlNode node in dioinfo_node.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            if (node.Name == "din_is_NC")
                            {
                                char[] sep = { ',' };
                                // The three comma-separated lists are each built fresh and
                                // assigned whole, so a repeated element replaces the earlier list
                                // rather than extending it. For example, "1,0,1" becomes [1, 0,
                                // 1].
                                string[] items = node.InnerText.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                                List<int> list = new List<int>();

                                foreach (string item in items)
                                {
                                    list.Add(Convert.ToInt32(item));
                                }
                                conf.din_is_nc = list;
                            }
                            else if (node.Name == "din_state")
                            {
                                char[] sep = { ',' };
                                string[] items = node.InnerText.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                                List<int> list = new List<int>();

                                foreach (string item in items)
                                {
                                    list.Add(Convert.ToInt32(item));
                                }
                                conf.din_stats = list;
                            }
                            else if (node.Name == "dout_stat")
                            {

                                char[] sep = { ',' };
                                string[] items = node.InnerText.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                                List<int> list = new List<int>();

                                foreach (string item in items)
                                {
                                    list.Add(Convert.ToInt32(item));
                                }
                                conf.dout_stats = list;
                            }
                            else if (node.Name == ("devs"))
                            {
                                // The dev lookup uses the absolute path /DioInfo/devs/dev, so
                                // every dev under any devs element is gathered. The list is
                                // rebuilt and reassigned each time a devs child is met. With one
                                // devs element holding three dev entries, conf.dev gets 3 entries
                                // in document order.
                                XmlNodeList dev_nodes = doc.SelectNodes("/DioInfo/devs/dev");
                                List<DevConfig> devcfg_list = new List<DevConfig>();
                                foreach (XmlNode dev_node in dev_nodes)
                                {
                                
                                    DevConfig dev = new DevConfig();
                                    foreach (XmlNode dev_field in dev_node.ChildNodes)
                                    {
                                        if (dev_field.NodeType == XmlNodeType.Element)
                                        {
                                            if (dev_field.Name == "type")
                                            {
                                                // The numeric dev fields (type, num_di, num_do and
                                                // both rs485 ids) use Convert.ToInt32 with no
                                                // empty-text guard, so an empty element throws
                                                // FormatException. The text fields are trimmed.
                                                dev.type = Convert.ToInt32(dev_field.InnerText);
                                            }
                                            else if (dev_field.Name == "ipaddr")
                                            {
                                                dev.ipaddr = dev_field.InnerText.Trim();
                                            }
                                            else if (dev_field.Name == "port_di")
                                            {
                                                dev.port_di = dev_field.InnerText.Trim();
                                            }
                                            else if (dev_field.Name == "port_do")
                                            {
                                                dev.port_do = dev_field.InnerText.Trim();
                                            }
                                            else if (dev_field.Name == "num_di")
                                            {
                                                dev.num_di = Convert.ToInt32(dev_field.InnerText);
                                            }
                                            else if (dev_field.Name == "num_do")
                                            {
                                                dev.num_do = Convert.ToInt32(dev_field.InnerText);
                                            }
                                            else if (dev_field.Name == "user")
                                            {
                                                dev.user = dev_field.InnerText.Trim();
                                            }
                                            else if (dev_field.Name == "pass")
                                            {
                                                dev.pass = dev_field.InnerText.Trim();
                                            }
                                            else if (dev_field.Name == "di_rs485_id")
                                            {
                                                dev.di_rs485_id = Convert.ToInt32(dev_field.InnerText);
                                            }
                                            else if (dev_field.Name == "do_rs485_id")
                                            {
                                                dev.do_rs485_id = Convert.ToInt32(dev_field.InnerText);
                                            }
                                            else if (dev_field.Name == "din_mac")
                                            {
                                                if (dev_field.NodeType == XmlNodeType.Element)
                                                {
                                                    // A new list is made for each din_mac element, so if
                                                    // a dev holds two din_mac elements, only the
                                                    // addresses from the last one remain.
                                                    dev.din_mac = new List<string>();
                                                    foreach (XmlNode mac_child in dev_field.ChildNodes)
                                                    {
                                                        // The check tests dev_field (the din_mac element), not
                                                        // mac_child. Any child named "mac" counts, and text or
                                                        // comment nodes are skipped only because their Name
                                                        // never equals "mac".
                                                        if ((dev_field.NodeType == XmlNodeType.Element) && (mac_child.Name == "mac"))
                                                        {
                                                            dev.din_mac.Add(mac_child.InnerText.Trim());
                                                        }
                                                    }
                                                }
                                            }
                                            else if (dev_field.Name == "dout_mac")
                                            {

                                                if (dev_field.NodeType == XmlNodeType.Element)
                                                {
                                                    // dout_mac follows the same pattern as din_mac: a
                                                    // fresh list per element, filled in order with the
                                                    // trimmed text of each child named mac.
                                                    dev.dout_mac = new List<string>();
                                                    foreach (XmlNode mac_child in dev_field.ChildNodes)
                                                    {
                                                        if ((dev_field.NodeType == XmlNodeType.Element) && (mac_child.Name == "mac"))
                                                        {
                                                            dev.dout_mac.Add(mac_child.InnerText.Trim());
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    devcfg_list.Add(dev);
                                }
                                conf.dev = devcfg_list;
                            }
                            else if (node.Name == ("din_names"))
                            {
                                // Names are gathered from every din_names element under the root
                                // into one flat list, so positions continue across blocks.
                                // <name>A</name><name>B</name> gives ["A", "B"].
                                XmlNodeList din_names_nodes = doc.SelectNodes("/DioInfo/din_names");
                                List<string> din_name = new List<string>();
                                foreach (XmlNode din_names_node in din_names_nodes)
                                    {
                                    // cur_name is reset once per din_names block, not once per child.
                                    // An element that is not "name" adds the last name seen again,
                                    // or "" if no name came before it.
                                    string cur_name = "";
                                    foreach (XmlNode name_node in din_names_node.ChildNodes)
                                    {
                                        if (name_node.NodeType == XmlNodeType.Element)
                                        {
                                            if (name_node.Name == "name")
                                            {
                                                cur_name = name_node.InnerText.Trim();
                                            }

                                            din_name.Add(cur_name);
                                        }
                                    }
                                }
                                conf.din_name = din_name;
                            }
                            else if (node.Name == ("dout_names"))
                            {
                                XmlNodeList dout_names_nodes = doc.SelectNodes("/DioInfo/dout_names");
                                List<string> dout_name = new List<string>();
                                foreach (XmlNode dout_names_node in dout_names_nodes)
                                {
                                    // dout_names uses the same rule as din_names. cur_name starts
                                    // empty for each block and every element child adds one entry,
                                    // so the entry count equals the number of element children.
                                    string cur_name = "";
                                    foreach (XmlNode name_node in dout_names_node.ChildNodes)
                                    {
                                        if (name_node.NodeType == XmlNodeType.Element)
                                        {
                                            if (name_node.Name == "name")
                                            {
                                                cur_name = name_node.InnerText.Trim();
                                            }

                                            dout_name.Add(cur_name);
                                        }
                                    }
                                }
                                conf.dout_name = dout_name;
                            }
                        }
                    }
                }
                // conf is added once per DioInfo root even when none of the known children were
                // found. The method returns 0 whether or not any root matched.
                diocfg_list.Add(conf);
            }
            return 0;
        }

        /// <summary>
        /// ストレージ情報をXMLからパース。
        /// 引数に必要な情報が入る。
        /// </summary>
        /// <param name="storcfg_list"></param>
        /// <returns></returns>
        public int ParseXmlToConfigData(List<StorConfig> storcfg_list)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            XmlDocument doc = xml_doc;

            // The null test below does not catch a root with another name, because SelectNodes
            // returns an empty list. In that case the loop is skipped and 0 is returned with
            // storcfg_list unchanged.
            XmlNodeList storage_nodes = doc.SelectNodes("/StorageInfo");
            if (storage_nodes == null)
            {
                return -1;
            }

            foreach (XmlNode storage_node in storage_nodes)
            {

                StorConfig conf = new StorConfig();
                
                foreach (XmlNode node in storage_node.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "disk_mode")
                        {
                            // disk_mode, auto_format, recd_recycle and disk_num turn empty or
                            // whitespace-only text into 0. raid_model has no such guard and throws
                            // FormatException on empty text.
                            if(node.InnerText.Trim() != "")
                                conf.disk_mode = Convert.ToInt32(node.InnerText);
                            else
                                conf.disk_mode = 0;
                        }
                        else if (node.Name == "auto_format")
                        {
                            if (node.InnerText.Trim() != "")
                                conf.auto_format =  Convert.ToInt32(node.InnerText);
                            else
                                conf.auto_format = 0;
                        }
                        else if (node.Name == "recd_recycle")
                        {
                            if(node.InnerText.Trim() != "")
                                conf.recd_recycle =  Convert.ToInt32(node.InnerText);
                            else
                                conf.recd_recycle = 0;
                        }
                        else if (node.Name == "raid_level")
                        {
                            // raid_level, raid_status and rebuild_progress are kept as trimmed
                            // strings, not converted, so any text the device sends passes through
                            // unchanged.
                            conf.raid_level = node.InnerText.Trim();
                        }
                        else if (node.Name == "raid_model")
                        {
                            conf.raid_model = Convert.ToInt32(node.InnerText);
                        }
                        else if (node.Name == "disk_num")
                        {
                            if(node.InnerText.Trim() != "")
                                conf.disk_num = Convert.ToInt32(node.InnerText);
                            else
                                conf.disk_num = 0;
                        }
                        else if (node.Name == "all_total_100MB")
                        {
                            if (node.InnerText.Trim() != "")
                            {
                                string size_text = string.Empty;
                                // The number is scaled by 100/1024 and kept as display text with "
                                // GB" appended. For example, 10240 gives 1000 and "1,000 GB", and
                                // 5 gives 0.48828125 and "0.49 GB". The #,0.## format groups
                                // thousands, rounds to at most two decimals and uses the current
                                // culture's separators.
                                size_text = String.Format("{0:#,0.##}", (Convert.ToDouble(node.InnerText) / 1024.0 * 100.0));
                                conf.all_total_100MB = size_text + " GB";
                            }
                            else
                            {
                                // Empty or whitespace-only text shows as "0 GB" rather than
                                // throwing.
                                conf.all_total_100MB = "0 GB";
                            }

                        }
                        else if (node.Name == "raid_status")
                        {
                            conf.raid_status = node.InnerText.Trim();
                        }
                        else if (node.Name == "rebuild_progress")
                        {
                            conf.rebuild_progress = node.InnerText.Trim();
                        }
                        else if (node.Name == "disk")
                        {
                            // Disks are read from every /StorageInfo/disk element, and the list is
                            // rebuilt and reassigned for each disk child met. With two disk
                            // elements, conf.disk still ends with 2 entries, one per element, in
                            // document order.
                            XmlNodeList disk_nodes = doc.SelectNodes("/StorageInfo/disk");
                            List<DISKConfig> disk_list = new List<DISKConfig>();
                            foreach (XmlNode disk_node in disk_nodes)
                                {
                                
                                DISKConfig disk = new DISKConfig();
                                foreach (XmlNode disk_field in disk_node.ChildNodes)
                                    {
                                    if (disk_field.NodeType == XmlNodeType.Element)
                                    {
                                        if (disk_field.Name == "status")
                                        {
                                            disk.status = disk_field.InnerText.Trim();
                                        }
                                        else if (disk_field.Name == "total_100MB")
                                        {
                                            string size_text = string.Empty;
                                            size_text = String.Format("{0:#,0.##}", (Convert.ToDouble(disk_field.InnerText) / 1024.0 * 100.0));
                                            disk.total_100MB = size_text + " GB";
                                        }
                                        else if (disk_field.Name == "free_100MB")
                                        {
                                            string size_text = string.Empty;
                                            size_text = String.Format("{0:#,0.##}", (Convert.ToDouble(disk_field.InnerText) / 1024.0 * 100.0));
                                            disk.free_100MB = size_text + " GB";
                                        }
                                    }
                                }
                                disk_list.Add(disk);
                            }
                            conf.disk = disk_list;
                        }
                        else if(node.Name == "smart_info")
                        {
                            // SMART data comes from disk elements nested under smart_info, a
                            // different path from the /StorageInfo/disk list above. This code does
                            // not pair the two lists, and they may differ in length.
                            XmlNodeList smart_disk_nodes = doc.SelectNodes("/StorageInfo/smart_info/disk");
                            List<SMARTConfig> smart_list = new List<SMARTConfig>();
                            foreach (XmlNode smart_disk_node in smart_disk_nodes)
                                
                            {
                            
                                SMARTConfig smart = new SMARTConfig();
                                foreach (XmlNode smart_field in smart_disk_node.ChildNodes)
                                {
                                    if (smart_field.NodeType == XmlNodeType.Element)
                                    {
                                        // These are separate if tests rather than else-if. The
                                        // result is the same, because each field element has only
                                        // one name.
                                        if (smart_field.Name == "dev_name")
                                        {
                                            smart.dev_name = smart_field.InnerText.Trim();
                                        }
                                        if (smart_field.Name == "model")
                                        {
                                            smart.model = smart_field.InnerText.Trim();
                                        }
                                        if (smart_field.Name == "serial_no")
                                        {
                                            smart.serial_no = smart_field.InnerText.Trim();
                                        }
                                        if (smart_field.Name == "user_capacity")
                                        {
                                            smart.user_capacity = smart_field.InnerText.Trim();
                                        }
                                        if (smart_field.Name == "health")
                                        {
                                            smart.health = smart_field.InnerText.Trim();
                                        }
                                        if (smart_field.Name == "attribute")
                                        {
                                            DISK_Attribute attr = new DISK_Attribute();
                                            // attribute is the only field that reads an XML
                                            // attribute: its label comes from the name attribute
                                            // and its value from the element text. Without a name
                                            // attribute, the indexer returns null and reading
                                            // InnerText throws NullReferenceException. Each
                                            // attribute element is appended, so order and repeats
                                            // are kept.
                                            attr.name  = smart_field.Attributes[ "name" ].InnerText.Trim();
                                            attr.value = smart_field.InnerText.Trim();
                                            smart.attribute.Add(attr);
                                        }
                                    }
                                }
                                smart_list.Add(smart);
                            }
                            conf.smart_info = smart_list;
                        }
                    }
                }

                storcfg_list.Add(conf);

            }
            return 0;
        }

        /// <summary>
        /// cgi用パラメータ編集
        /// </summary>
        /// <param name="storcfg"></param>
        void set_cgi_param_list(StorConfig storcfg)
        {
            // Only disk_mode, auto_format and recd_recycle are set. The RAID, disk and SMART
            // fields of StorConfig are not part of this request.
            set_cgi_param("name", name);           // 認証用username
            set_cgi_param("passwd", passwd);       // 認証用password
            set_cgi_param("action", "set");        // 設定
            set_cgi_param("disk_mode", storcfg.disk_mode.ToString());
            set_cgi_param("auto_format", storcfg.auto_format.ToString());
            set_cgi_param("recd_recycle", storcfg.recd_recycle.ToString());
        }

        /// <summary>
        /// フェイルオーバ設定を保存。
        /// 引数にフェイルオーバ先のIPアドレス一覧を渡す。
        /// </summary>
        /// <param name="ip_list"></param>
        /// <returns></returns>
        public int SaveFailOverConfigData(List<string> ip_list)
        {
            // A null list returns -1 before any parameter is set. An empty list still sends a
            // request, with nvr_num 0 and no address entries.
            if (ip_list == null)
                return -1;
            set_cgi_param("name", name);           // 認証用username
            set_cgi_param("passwd", passwd);       // 認証用password
            set_cgi_param("action", "set");        // 設定
            set_cgi_param("type", "failover");     // フェイルオーバ設定
            // nvr_num carries the count, and the addresses follow as nvr_ip0, nvr_ip1 and so on,
            // so three entries give nvr_num=3 plus nvr_ip0 to nvr_ip2. The strings are passed
            // without Uri escaping.
            set_cgi_param("nvr_num", ip_list.Count.ToString());
            for (int i = 0; i < ip_list.Count; i++)
            {
                set_cgi_param("nvr_ip" + i.ToString(), ip_list[i]);
            }

            if (GetResponse(5) != 0)
            {
                return -1;
            }
            return 0;
        }
        public int SaveConfigData(List<StorConfig> storcfg_list)
        {
            // As in the network save, only storcfg_list[0] is sent, and an empty list throws
            // ArgumentOutOfRangeException. No clear_cgi_param call comes before these parameters.
            set_cgi_param_list(storcfg_list[0]);


            if (GetResponse(5) != 0)
            {

                return -1;
            }

            return 0;

        }

        /// <summary>
        /// イベントログをXMLからパース。
        /// 返り値はイベント件数。
        /// </summary>
        /// <param name="eventlog_list"></param>
        /// <param name="logcfg"></param>
        /// <returns></returns>
        public int ParseXmlToConfigData(List<EventLog> eventlog_list, EvelogConfig logcfg)
        {
            if (xml_doc == null)
            {
                return -1;
            }

            XmlDocument doc = xml_doc;

            // All three lookups run before any check. nlog_event is required, nlog_all is
            // optional, and there may be no log elements.
            XmlNode nlog_event = doc.SelectSingleNode("/EventLog/nlog_event");
            XmlNode nlog_all = doc.SelectSingleNode("/EventLog/nlog_all");
            XmlNodeList log_nodes = doc.SelectNodes("/EventLog/log");

            if (nlog_event == null)
            {
                return -1;
            }
            // total_num is written before eventlog_list is checked, so a caller passing a null
            // list still gets the total. It is zeroed first, so if the conversion throws,
            // total_num reads 0 rather than an older value.
            if (logcfg != null && nlog_all != null)
            {
                logcfg.total_num = 0;
                logcfg.total_num = Convert.ToInt32(nlog_all.InnerText);
            }
            if (eventlog_list == null)
            {
                return -1;
            }
            // SelectNodes does not return null for a missing path, so with no log elements the
            // loop is skipped and only the count is returned.
            if (log_nodes == null)
            {
                return -1;
            }
            foreach (XmlNode log_node in log_nodes)
            {
                // Each log element becomes one EventLog with trimmed text fields. Unknown children
                // are ignored and missing ones keep their defaults. Entries are appended, so
                // anything already in eventlog_list stays.
                EventLog event_log = new EventLog();
                foreach (XmlNode node in log_node.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "event")
                        {
                            event_log.Event = node.InnerText.Trim();
                        }
                        else if (node.Name == "stime")
                        {
                            event_log.stime = node.InnerText.Trim();
                        }
                        else if (node.Name == "etime")
                        {
                            event_log.etime = node.InnerText.Trim();
                        }
                        else if (node.Name == "acts_str")
                        {
                            event_log.acts_str = node.InnerText.Trim();
                        }
                        else if (node.Name == "remark")
                        {
                            event_log.remark = node.InnerText.Trim();
                        }
                        else if (node.Name == "jpgfname")
                        {
                            event_log.jpgfname = node.InnerText.Trim();
                        }
                    }
                }
                eventlog_list.Add(event_log);
            }
            {
                // The return value is the count in nlog_event, not the number of log elements
                // parsed. With nlog_event 25 and 10 log elements, 25 is returned and 10 entries
                // are added. Empty nlog_event text gives 0, and a non-numeric value throws
                // FormatException.
                int event_count = 0;
                if (nlog_event.InnerText != "")
                {
                    event_count = Convert.ToInt32(nlog_event.InnerText);
                }
                return event_count;
            }
        }
    }
}
