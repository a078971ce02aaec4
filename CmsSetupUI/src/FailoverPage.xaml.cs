/*
 * Manages failover for the CMS devices: it loads the failover server's address and login from a
 * config file under the common application data folder, asks that server which NVRs it covers, and
 * lists every device from CmsSetupCtl.dev_list with its failover state. Page_Loaded fills the
 * connection fields, failover_list and the list view, and refresh_list_failover builds rows from
 * dev_list and failover_list. Apply first writes the text-box values to the file and fields, then
 * sends the enabled devices' IPs to the server. Both Apply and Cancel finish by calling
 * Page_Loaded again, so the page always reloads from the file and the server.
 */
using SetupHelperDll;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Windows.Controls.Primitives;
using TalvaTor;

using System.Windows.Media.Effects;



namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for FailoverPage.xaml
    /// </summary>
    public partial class FailoverPage : Page
    {
        /// <summary>
        /// One row of list_failover. idx is the 1-based position in dev_list, and enable and status
        /// come from the device's matching entry in failover_list.
        /// </summary>
        class ListData
        {
            public int idx { get; set; }
            public bool enable { get; set; }
            public string name { get; set; }
            public string ip { get; set; }
            public string mac { get; set; }
            public string model { get; set; }
            public int cam_num { get; set; }
            public string status { get; set; }
        }

        public FailoverPage()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// Loads Lang\&lt;lang&gt;.xaml and puts it in place of any merged dictionaries, so only
        /// one language is active. The TryFindResource lookups for status and message text below
        /// resolve against it.
        /// </summary>
        private void set_lang_dictionary(String lang)
        {
            Uri ru = new Uri(@"Lang\" + lang + ".xaml", UriKind.Relative);

            ResourceDictionary dic = Application.LoadComponent(ru) as ResourceDictionary;


            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            this.Resources.MergedDictionaries.Add(dic);
        }

        /// <summary>
        /// Failover server connection settings. Page_Loaded fills them from the config file, and
        /// save_client_failover_cfg overwrites them from the text boxes.
        /// </summary>
        String failover_ip=null;
        String failover_name=null;
        String failover_pass=null;
        String cfg_file = null;
        int failover_port = 0;
        List<CMS_Device> dev_list = null;
        /// <summary>
        /// Entries returned by the failover server. It is null until the first successful read of
        /// the config file.
        /// </summary>
        List<FailoverCfg> failover_list = null;
        /// <summary>
        /// Linear search by exact string match on nvr_ip. Returns the first match, or null when
        /// nothing matches or the list was never created.
        /// </summary>
        private FailoverCfg check_failover_enable(string ip)
        {
            if (failover_list == null)
                return null;

            foreach (FailoverCfg cfg in failover_list)
            {
                if (cfg.nvr_ip == ip)
                    return cfg;
            }
            return null;
        }

        private void refresh_list_failover()
        {
            
            if (list_failover.Items == null)
                return;

            // The list is rebuilt from scratch each time, so rows always mirror dev_list order.
            list_failover.Items.Clear();
            
            if(dev_list == null)
                return;

            for (int i = 0; i < dev_list.Count(); i++)
            {

                FailoverCfg cfg = check_failover_enable(dev_list[i].IPAddress);
                bool enable = (cfg != null);
                // A single matched device checks the master box. It is never unchecked here,
                // because Page_Loaded resets it to false beforehand.
                if (enable)
                {
                    if (chk_failover_enable.IsChecked == false)
                        chk_failover_enable.IsChecked = true;
                }

                String stat = "";
                if (cfg != null)
                {
                    // With a cfg, failover == F_FAILOVER_RECORDING and running gives "Failover
                    // Recording", any other running state gives "Failure", and everything else
                    // gives "Standby". Devices without a cfg keep an empty status.
                    if (cfg.failover == (int)FailoverCfg.FailoverStat.F_FAILOVER_RECORDING && cfg.state==(int)FailoverCfg.State.STATE_RUNNING) //failover recording stat
                        stat = "Failover Recording";
                    else if (cfg.state == (int)FailoverCfg.State.STATE_RUNNING) //failure stat
                        stat = "Failure";
                    else
                        stat = "Standby";

                    // The English text doubles as the resource key and is replaced by the
                    // localized string when the dictionary has one.
                    if (TryFindResource(stat) != null)
                    {
                        stat = (FindResource(stat) as string);
                    }
                }
                // For example, the third device in dev_list becomes idx 3.
                ListData data = new ListData
                {
                    idx = i + 1,
                    name = dev_list[i].Alias,
                    ip = dev_list[i].IPAddress,
                    cam_num= dev_list[i].ChannelNum,
                    enable = enable,
                    status = stat
                };

                list_failover.Items.Add(data);
            }
        }

        private void save_client_failover_cfg()
        {
            failover_ip = tbox_server_ip.Text;
            // A non-numeric port leaves failover_port at 0, which makes btn_apply_Click stop
            // before sending.
            if (Int32.TryParse(tbox_server_port.Text, out failover_port))
            {
                failover_port = Convert.ToInt32(tbox_server_port.Text);
            }
            else
            {
                failover_port = 0;
            }

            failover_name = tbox_server_name.Text;
            failover_pass = tbox_server_pass.Password;

            //save to file
            System.IO.StreamWriter sw;
            // Overwrites the file. Page_Loaded reads it back by splitting on spaces into ip, port,
            // name and password, in that order.
            sw = new System.IO.StreamWriter(cfg_file);
            string write_data = tbox_server_ip.Text + " " + tbox_server_port.Text + " " +tbox_server_name.Text + " " + tbox_server_pass.Password;
            sw.WriteLine(write_data);
            sw.Close();
        }

        /// <summary>
        /// Also called by Cancel and Apply to reload everything.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            set_lang_dictionary(global_vars.lang);

            dev_list = CmsSetupCtl.dev_list;

            // Starts unchecked, so only a device matched in refresh_list_failover can check it.
            chk_failover_enable.IsChecked = false;

            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            cfg_file = path + "\\" + "AplusVideo\\CMS\\" + "failover.cfg";

            if (System.IO.File.Exists(cfg_file))
            {
                try
                {
                    System.IO.StreamReader of = new System.IO.StreamReader(cfg_file);

                    string line;
                    // Every path that reaches the split ends in break, so only the first line with
                    // content is used.
                    while ((line = of.ReadLine()) != null)
                    {
                        line = line.Trim();
                        line = line.TrimEnd(new char[] { '\r', '\n' });
                        if (line == null || line[0] == 0)
                            continue;

                        char[] delimiters = new char[] { ' ' };
                        String[] data = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                        if (data == null || data.Length == 0)
                        {
                            break; //should not be happen
                        }

                        if (data.Length >= 1)
                            failover_ip = data[0];

                        int port;
                        // A non-numeric port keeps the value the field already had.
                        if (data.Length >= 2 && Int32.TryParse(data[1], out port))
                        {
                            failover_port = Convert.ToInt32(data[1]);
                        }

                        if (data.Length >= 3)
                            failover_name = data[2];

                        // With fewer than four fields, the password keeps its previous value.
                        if (data.Length < 4)
                            break;

                        failover_pass = data[3];

                        break;
                    }

                    of.Close();

                }
                catch
                {

                }

                if (failover_ip!=null && failover_ip != "" && failover_port > 0)
                {
                    tbox_server_ip.Text = failover_ip;
                    tbox_server_port.Text = failover_port.ToString();
                    tbox_server_name.Text = failover_name;
                    tbox_server_pass.Password = failover_pass;

                    CGIRequest req = new CGIRequest(failover_ip, failover_port, failover_name, failover_pass, "system.cgi");
                    
                    Mouse.OverrideCursor = Cursors.Wait;
                    
                    if (failover_list == null)
                    {
                        failover_list = new List<FailoverCfg>();
                    }
                    // Cleared so that entries from an earlier load do not carry into this one.
                    failover_list.Clear();
                    // A non-zero return means failure. The localized message is shown, falling
                    // back to the English text.
                    if (req.ParseXmlToConfigData(failover_list) != 0)
                    {
                        if (TryFindResource("Get Configuration Fail") != null)
                        {
                            System.Windows.MessageBox.Show(FindResource("Get Configuration Fail") as string);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Get Configuration Fail");
                        }
                        
                        chk_failover_enable.IsChecked = false;       
                    }

                    Mouse.OverrideCursor = null;
                   
                }
                else
                {
                    chk_failover_enable.IsChecked = false;
                }

            }
            else
            {
                chk_failover_enable.IsChecked = false;
            }

            // Runs on every path, including when no file exists.
            refresh_list_failover();

            // On a client, btn_apply is only changed when a user is logged in and cms_control_auth
            // is non-zero. Otherwise it keeps its current state. In both modes either the
            // ManageStorage or the SetBasicConfig bit enables it.
            if (global_vars.CMS_SERVER == false)
            {
                if (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != 0)
                {
                    btn_apply.IsEnabled = (CmsSetupCtl.cms_control_auth & ((long)CMS_Main.CMS_AUTH.ManageStorage | (long)CMS_Main.CMS_AUTH.SetBasicConfig)) != 0;
                }
            }
            else
            {
                btn_apply.IsEnabled = (CmsSetupCtl.control_auth & ((uint)CMS_Main.CMS_AUTH.ManageStorage | (uint)CMS_Main.CMS_AUTH.SetBasicConfig)) != 0;
            }
            
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Discards unsaved edits by reloading from the file and the server.
            Page_Loaded(sender, e);
        }


        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            save_client_failover_cfg();

            // The file has already been written at this point. An empty ip or a port of 0 then
            // stops before anything is sent.
            if (failover_ip == "" || failover_port == 0)
                return;

            CGIRequest req = new CGIRequest(failover_ip, failover_port, failover_name, failover_pass, "system.cgi");

            List<string> send_list = new List<string>();

            // With the master box unchecked, an empty list is sent.
            if (chk_failover_enable.IsChecked == true)
            {
                for (int i = 0; i < list_failover.Items.Count; i++)
                {
                    ListData item = list_failover.Items[i] as ListData;
                    if (item.enable == true)
                    {
                        send_list.Add(item.ip);
                    }
                }
            }
            Mouse.OverrideCursor = Cursors.Wait;
            if (req.SaveFailOverConfigData(send_list) != 0)
            {
                if (TryFindResource("Save Configuration Fail") != null)
                {
                    System.Windows.MessageBox.Show(FindResource("Save Configuration Fail") as string);
                }
                else
                {
                    System.Windows.MessageBox.Show("Save Configuration Fail");
                }
            }
            Mouse.OverrideCursor = null;

            // Reloads so the list shows what the server now holds.
            Page_Loaded(sender, e);

        }

        private void chk_enable_all_Click(object sender, RoutedEventArgs e)
        {
            bool enable_all = (chk_enable_all.IsChecked == true);
            // Sets every row's enable flag. ListData raises no change notifications, so
            // Items.Refresh is what redraws the checkboxes.
            for (int i = 0; i < list_failover.Items.Count; i++)
            {
                (list_failover.Items[i] as ListData).enable = enable_all;
            }
            list_failover.Items.Refresh();
        }


    }
}
