using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

namespace SetupHelperDll
{
    public class AdServer
    {
        private string FILE_AD_CFG = "C:\\ProgramData\\PridaTro\\CMS\\adserver.cfg";
        private string FILE_CMS_CFG = "C:\\ProgramData\\PridaTro\\CMS\\cms_config.ini";
        private string cfg_domain;

        public string ip;
        public int port;
        public string domain;
        public string user;
        public string pass;
        public string err_msg;

        public enum ERROR_NO
        {
            ERR_SUCCESS = 0,
            ERR_LOGIN_FAIL,
            ERROR_CONNECT_FAIL,
        }
        public AdServer(string DIR_CFG)
        {
            FILE_AD_CFG = DIR_CFG + @"\adserver.cfg";
            FILE_CMS_CFG = DIR_CFG + @"\cms_config.ini";
        }

        private int Bind()
        {
            err_msg = "";
            LdapConnection conn = new LdapConnection(this.ip + ":" + this.port.ToString());
            conn.Timeout = new TimeSpan(0, 0, 3);
            try
            {
                conn.Bind(new NetworkCredential(this.user, this.pass));
                return (int)ERROR_NO.ERR_SUCCESS;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ADServer.Bind : {0}", ex.Message);
                err_msg = ex.Message;

                if (ex is LdapException && ex.StackTrace.Contains("System.DirectoryServices.Protocols.LdapConnection.Connect()"))
                    return (int)ERROR_NO.ERROR_CONNECT_FAIL;

                Console.WriteLine("ADServer.ad_login_check : {0}, login_name={1}", ex.Message, this.user);
                return (int)ERROR_NO.ERR_LOGIN_FAIL;
            }
        }
        public bool login_check(string adlogin_name, string passwd)
        {
            err_msg = "";
            if (string.IsNullOrEmpty(passwd))
                return false;
            if (this.ParseConfig() != 0)
                return false;

            LdapConnection conn = new LdapConnection(this.ip + ":" + this.port.ToString());
            conn.Timeout = new TimeSpan(0, 0, 3);

            int start_at = -1;
            try
            {
                start_at = adlogin_name.IndexOf("@");
                if (start_at > 0 && string.Compare(this.domain, adlogin_name.Substring(start_at + 1), true) != 0)
                    return false;

                if (adlogin_name.Length > 0 && start_at > 0)
                    conn.Bind(new NetworkCredential(adlogin_name.Substring(0, start_at), passwd));
                else
                    conn.Bind(new NetworkCredential(adlogin_name, passwd));
                return true;
            }
            catch (Exception ex)
            {
                err_msg = ex.Message;
                Console.WriteLine("ADServer.ad_login_check : {0}, login_name={1}", 
                    ex.Message, adlogin_name.Length > 0 && start_at > 0 ? adlogin_name.Substring(0, start_at):adlogin_name);
                return false;
            }
        }

        public int get_Userdn_list(List<AdUser> user_list)
        {
            SearchResultCollection results = null;

            int ret = this.Bind();
            if (ret != (int)ERROR_NO.ERR_SUCCESS)
                return ret;

            try
            {
                DirectoryEntry root = new DirectoryEntry("LDAP://" + this.ip, this.user, this.pass);
                DirectorySearcher s = new DirectorySearcher(root);
                s.ClientTimeout = new TimeSpan(0, 0, 5);
                //Bit1:AccountDisable, Bit9:AccountNormal, And with Bit9, get enabled users only.
                s.Filter = "(&(objectClass=user)(userAccountControl:1.2.840.113556.1.4.803:=512)(!(userAccountControl:1.2.840.113556.1.4.803:=2)))";
                results = s.FindAll();

                using (SearchResultCollection results1 = s.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        AdUser usr = null;
                        ResultPropertyCollection rpc = result.Properties;
                        foreach (string pn in rpc.PropertyNames)
                        {
                            ResultPropertyValueCollection outs = result.Properties[pn];
                            foreach (Object terItem in outs)
                            {
                                if (pn.Equals("distinguishedname", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (usr == null)
                                        usr = new AdUser();
                                    usr.dnName = terItem.ToString();

                                    char[] c = { ',', '=' };
                                    string[] t = usr.dnName.Split(c, System.StringSplitOptions.RemoveEmptyEntries);
                                    if (t != null && t.Count<string>() > 1)
                                    {
                                        usr.userPrincipalName = t[1];
                                        usr.is_principal = 1;
                                        if(usr.userPrincipalName.Equals("Administrator", StringComparison.OrdinalIgnoreCase))
                                        {
                                            usr.type = 3;
                                            usr.auth = ACC_AUTH.AUTH_ADMIN_USER;
                                        }
                                        else if(usr.userPrincipalName.Equals("Guest", StringComparison.OrdinalIgnoreCase))
                                        {
                                            usr.type = 0;
                                            usr.auth = ACC_AUTH.AUTH_GUEST_USER;
                                        }
                                        else
                                        {
                                            usr.type = 1;
                                            usr.auth = ACC_AUTH.AUTH_NORMAL_USER;
                                        }
                                    }
                                }
                                else if (pn.Equals("userPrincipalName", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (usr != null && usr.is_principal == 1)
                                    {
                                        char[] c = { '@' };
                                        string terItem_str = terItem.ToString();
                                        string[] t = terItem_str.Split(c, System.StringSplitOptions.RemoveEmptyEntries);

                                        if (t != null && t.Count<string>() > 1)
                                        {
                                            usr.userPrincipalName = t[0];
                                        }
                                    }
                                }
                            }
                        }
                        if (usr != null && usr.dnName != "")
                            user_list.Add(usr);
                    }
                }
                root.Dispose();
                s.Dispose();
            }
            catch (SystemException ex)
            {
                Console.WriteLine("{0} error_no={1}", ex.Message, ex.ToString());
                return (int)ERROR_NO.ERR_LOGIN_FAIL;
            }
            finally
            {
                if (results != null)
                {
                    results.Dispose();
                    results = null;
                }
            }
            return ret;
        }

        private void set_cfg_access_control(string cfg_fname)
        {
            try
            {
                System.Security.AccessControl.FileSecurity fSecurity = System.IO.File.GetAccessControl(cfg_fname);
                SecurityIdentifier everyOne = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                fSecurity.AddAccessRule(new FileSystemAccessRule(everyOne, FileSystemRights.FullControl, AccessControlType.Allow));
                System.IO.File.SetAccessControl(cfg_fname, fSecurity);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SetAccessControl : {0} get exception : {1}", cfg_fname, ex.Message);
            }
        }

        public int ParseConfig()
        {
            try
            {
                using (TextReader tr = File.OpenText(FILE_AD_CFG))
                {
                    char[] chars = { '\n', '=', '\r', '\t' };
                    string str = tr.ReadLine();
                    while (str != null && str != "")
                    {
                        string[] t = str.Split(chars, System.StringSplitOptions.RemoveEmptyEntries);
                        if (t != null && t.Count<string>() > 1 && t[0][0] != '#')
                        {
                            string key = t[0].Trim();
                            if (key == "ip")
                                this.ip = t[1].Trim();
                            else if (key == "port")
                                Int32.TryParse(t[1].Trim(), out this.port);
                            else if (key == "domain")
                                this.domain = t[1].Trim();
                            else if (key == "user")
                                this.user = t[1].Trim();
                            else if (key == "pass")
                                this.pass = str.IndexOf('=') >= 0 ? str.Substring(str.IndexOf('=') + 1).Trim() : t[1].Trim();
                        }
                        str = tr.ReadLine();
                    }
                    tr.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ADServer:ParseConfig : get exception = {0}", ex.Message);
                return -1;
            }

            return 0;
        }

        private int parse_cms_cfg_domain()
        {
            try
            {
                using (TextReader tr = File.OpenText(FILE_CMS_CFG))
                {
                    char[] chars = { '\n', '=', '\r', '\t', '@' };
                    string str = tr.ReadLine();
                    while (str != null)
                    {
                        string[] t = str.Split(chars, System.StringSplitOptions.RemoveEmptyEntries);
                        if (t != null && t.Count<string>() > 1 && t[0][0] != '#')
                        {
                            string key = t[0].Trim();
                            if (key == "addomain")
                            {
                                this.cfg_domain = t[1].Trim();
                                break;
                            }
                        }
                        str = tr.ReadLine();
                    }
                    tr.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("parse_cms_cfg_domain : get exception = {0}", ex.Message);
                return -1;
            }
            return 0;
        }

        private int save_cms_cfg_domain(string domain_to_save)
        {
            string output_str = "";
            string cfg_domain_value = "";
            string str;
            try
            {
                using (TextReader tr = File.OpenText(FILE_CMS_CFG))
                {
                    char[] chars = { '\n', '=', '\r', '\t', '@' };
                    str = tr.ReadLine();
                    while (str != null)
                    {
                        string[] t = str.Split(chars, System.StringSplitOptions.RemoveEmptyEntries);
                        if (t != null && t.Count<string>() > 1)
                        {
                            string key = t[0].Trim();
                            if (key == "addomain")
                            {
                                cfg_domain_value = t[1].Trim();

                                // if domain_to_save is empty, remove config of addomain only
                                if (domain_to_save == "")
                                {
                                    str = tr.ReadLine();
                                    continue;
                                }

                                // if Value of addomain in memory equals to the in file, return without modifying the file
                                if (cfg_domain_value == domain_to_save)
                                    break;

                                // if config of addomain in file is no equal to memory cfg_domain or config of addomain is null in file, 
                                // modify str to new key value and write into output_str 
                                str = "addomain=" + domain_to_save;
                            }
                        }

                        output_str += str;
                        output_str += Environment.NewLine;
                        str = tr.ReadLine();
                    }
                    tr.Close();
                }
                // do nothing
                if (cfg_domain_value == domain_to_save)
                    return 0;

                // need to add config into file
                if (cfg_domain_value == "" && domain_to_save != "")
                    output_str += "addomain=" + domain_to_save + Environment.NewLine;

                File.WriteAllText(FILE_CMS_CFG, output_str);
                this.set_cfg_access_control(FILE_CMS_CFG);
            }
            catch (Exception ex)
            {
                Console.WriteLine("save_cms_cfg_domain : get exception = {0}", ex.Message);
                return -1;
            }

            return 0;
        }
        public bool get_domain_enabled()
        {
            // load config of addomain in cms_config.ini
            if (this.parse_cms_cfg_domain() != 0)
                return false;

            // No config of addomain in file, means this feature is disable.
            if (string.IsNullOrEmpty(this.cfg_domain))
                return false;

            // it won't call ParseConfig during login process, beacuse the admin may switch off by cms_config
            // without updating ADServer.cfg.
            if(string.IsNullOrEmpty(this.domain))
                this.ParseConfig();

            if (this.cfg_domain == this.domain)
                return true;
            return false;
        }

        public int SaveConfig(bool enable_domain)
        {
            try
            {
                using (TextWriter tr = File.CreateText(FILE_AD_CFG))
                {
                    tr.WriteLine("ip = {0}", this.ip);
                    tr.WriteLine("port = {0}", this.port.ToString());
                    tr.WriteLine("domain = {0}", this.domain);
                    tr.WriteLine("user = {0}", this.user);
                    tr.WriteLine("pass = {0}", this.pass);
                    tr.Close();
                }
                this.save_cms_cfg_domain(enable_domain == true ? this.domain : "");
                this.set_cfg_access_control(FILE_AD_CFG);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ADServer:SaveConfig : get exception = {0}", ex.Message);
                return -1;
            }

            return 0;
        }
    }

 



    public class AdUser
    {
        public string dnName;
        public string userPrincipalName;
        public string memberOf;

        public int type;
        public int auth;
        public uint dev_list0;
        public uint dev_list1;
        public List<CmsDevAuth> cms_auth;
        public Int32 is_principal;
        public bool is_selected;
        public bool is_new_user;
    }

    public class AdUsrTree
    {
        public AdUser usr_node;
        public AdUsrTree parent;
        public List<AdUsrTree> child;
        public static string FILE_ADTREE_CFG = "C:\\ProgramData\\PridaTro\\CMS\\adtree.xml";

        public List<AdUser> get_adusr_list(AdUsrTree adtree)
        {
            if (adtree == null)
                return null;

            List<AdUser> adusr_list = new List<AdUser>();

            if (adtree.usr_node != null && adtree.usr_node.is_principal == 1)
                adusr_list.Add(adtree.usr_node);

            if (adtree.child == null)
            {
                if(adusr_list.Count != 0)
                    return adusr_list;
                return null;
            }

            foreach (AdUsrTree leaf in adtree.child)
            {
                construct_adusr_list(leaf, adusr_list);
            }
            if (adusr_list.Count == 0)
                return null;
            return adusr_list;
        }

        private void construct_adusr_list(AdUsrTree tree_node, List<AdUser> adusr_list)
        {
            if (tree_node == null)
                return;

            if (tree_node.usr_node != null && tree_node.usr_node.is_principal == 1)
                adusr_list.Add(tree_node.usr_node);

            if (tree_node.child == null)
                return;

            foreach (AdUsrTree leaf in tree_node.child)
            {
                construct_adusr_list(leaf, adusr_list);
            }
        }

        public int ParseConfig(AdUsrTree adtree)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(FILE_ADTREE_CFG);
            }
            catch (Exception ex)
            {
                Console.WriteLine("AdUsrTree.ParseConfig : get Exception {0}", ex.Message);
                return -1;
            }

            XmlNode domain_node = doc.SelectSingleNode("/AdUsers/Domain");

            if (domain_node == null)
                return -1;

            if (adtree.usr_node == null)
                adtree.usr_node = new AdUser();

            foreach (XmlNode node in domain_node.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                if (node.Name == "dn")
                    adtree.usr_node.dnName = node.InnerText;
                else if (node.Name == "name")
                    adtree.usr_node.userPrincipalName = node.InnerText;
                else if (node.Name == "Node")
                {
                    AdUsrTree t = ParseXmlToAdUsrTree(node);
                    if (t != null)
                    {
                        if (adtree.child == null)
                            adtree.child = new List<AdUsrTree>();
                        t.parent = adtree;
                        adtree.child.Add(t);
                    }
                }
                else
                    continue;
            }

            return 0;
        }

        private void set_cfg_access_control(string cfg_fname)
        {
            try
            {
                System.Security.AccessControl.FileSecurity fSecurity = System.IO.File.GetAccessControl(cfg_fname);
                SecurityIdentifier everyOne = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                fSecurity.AddAccessRule(new FileSystemAccessRule(everyOne, FileSystemRights.FullControl, AccessControlType.Allow));
                System.IO.File.SetAccessControl(cfg_fname, fSecurity);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SetAccessControl : {0} get exception : {1}", cfg_fname, ex.Message);
            }
        }
        public int SaveConfig()
        {
            try
            {
                XmlTextWriter writer = new XmlTextWriter(FILE_ADTREE_CFG, null);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("AdUsers");

                writer.WriteStartElement("Domain");
                OutputDomainXml(writer, this);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
#if !__MonoCS__
                this.set_cfg_access_control(FILE_ADTREE_CFG);
#endif
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("AdUsrTree.SaveConfig : get Exception {0}", ex.Message);
                return -1;
            }
        }

        private void OutputDomainXml(XmlTextWriter writer, AdUsrTree root)
        {
            if (root == null || root.usr_node == null)
                return;

            writer.WriteElementString("name", root.usr_node.userPrincipalName);
            writer.WriteElementString("dn", root.usr_node.dnName);
            OutputUserNodesXml(writer, root.child);
        }

        private void OutputUserNodesXml(XmlTextWriter writer, List<AdUsrTree> nodes)
        {
            if (nodes == null)
                return;

            foreach (AdUsrTree child in nodes)
            {
                OutputUserNodeXml(writer, child);
            }
        }

        private void OutputUserNodeXml(XmlTextWriter writer, AdUsrTree node)
        {
            if (node == null)
                return;
            if (node.usr_node == null)
                return;

            writer.WriteStartElement("Node");
            AdUser child = node.usr_node;
            writer.WriteElementString("name", child.userPrincipalName);
            writer.WriteElementString("dn", child.dnName);
            writer.WriteElementString("user_type", child.type.ToString());
            writer.WriteElementString("auth", (child.auth).ToString());
            writer.WriteElementString("dev_list0", child.dev_list0.ToString());
            writer.WriteElementString("dev_list1", child.dev_list1.ToString());
            writer.WriteElementString("principal", child.is_principal.ToString());
            
            if(child.cms_auth != null)
            {
                writer.WriteStartElement("cms_auth");
                foreach (CmsDevAuth dev_auth in child.cms_auth)
                {
                    writer.WriteStartElement("auth");
                    writer.WriteAttributeString("nvrid", dev_auth.nvrid.ToString());
                    writer.WriteElementString("cam_auth", dev_auth.cam_auth.ToString());
                    writer.WriteElementString("din_auth", dev_auth.din_auth.ToString());
                    writer.WriteElementString("dout_auth", dev_auth.dout_auth.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            if (node.child != null)
                OutputUserNodesXml(writer, node.child);
            writer.WriteEndElement();
        }

        private AdUsrTree ParseXmlToAdUsrTree(XmlNode usr_node)
        {
            if (usr_node == null)
                return null;

            AdUsrTree adtree = new AdUsrTree();
            adtree.usr_node = new AdUser();
            foreach (XmlNode child in usr_node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                    continue;

                if (child.Name == "dn")
                    adtree.usr_node.dnName = child.InnerText;
                else if (child.Name == "name")
                    adtree.usr_node.userPrincipalName = child.InnerText;
                else if (child.Name == "user_type")
                    Int32.TryParse(child.InnerText, out adtree.usr_node.type);
                else if (child.Name == "auth")
                    Int32.TryParse(child.InnerText, out adtree.usr_node.auth);
                else if (child.Name == "dev_list0")
                    UInt32.TryParse(child.InnerText, out adtree.usr_node.dev_list0);
                else if (child.Name == "dev_list1")
                    UInt32.TryParse(child.InnerText, out adtree.usr_node.dev_list1);
                else if (child.Name == "principal")
                    Int32.TryParse(child.InnerText, out adtree.usr_node.is_principal);
                else if (child.Name == "cms_auth")
                {
                    foreach (XmlNode cms_Auth in child.ChildNodes)
                    {
                        if (cms_Auth.NodeType == XmlNodeType.Element && cms_Auth.Name == "auth")
                        {
                            CmsDevAuth dev_auth = new CmsDevAuth();
                            Int32.TryParse(cms_Auth.Attributes["nvrid"].Value, out dev_auth.nvrid);
                            foreach (XmlNode value in cms_Auth.ChildNodes)
                            {
                                if (value.NodeType != XmlNodeType.Element)
                                    continue;

                                if (value.Name == "cam_auth")
                                    UInt64.TryParse(value.InnerText, out dev_auth.cam_auth);
                                else if (value.Name == "din_auth")
                                    UInt64.TryParse(value.InnerText, out dev_auth.din_auth);
                                else if (value.Name == "dout_auth")
                                    UInt64.TryParse(value.InnerText, out dev_auth.dout_auth);
                            }

                            if (dev_auth.nvrid != 0)
                            {
                                if (adtree.usr_node.cms_auth == null)
                                    adtree.usr_node.cms_auth = new List<CmsDevAuth>();
                                adtree.usr_node.cms_auth.Add(dev_auth);
                            }
                        }
                    }
                }
                else if (child.Name == "Node")
                {
                    AdUsrTree t = ParseXmlToAdUsrTree(child);
                    if (t != null)
                    {
                        if (adtree.child == null)
                            adtree.child = new List<AdUsrTree>();
                        t.parent = adtree;
                        adtree.child.Add(t);
                    }
                }
                else
                    continue;
            }

            if (adtree.usr_node.dnName == "")
                return null;
            return adtree;
        }

    }
}
