/*
 * Window code that reads a site list and a registration record from the tl_register.cgi endpoint,
 * shows them for editing, writes the edits back, and sends per-camera insert, modify or delete
 * reports; a static time-zone table with an id lookup follows it. Window_Loaded fills the camera
 * combo boxes, loads siteID_list into cbox_siteID, then loads tl_info and ccs and copies them into
 * the controls. do_set_tl_info goes the other way: it copies the controls into the same tl_info
 * and ccs objects, sends them, and then reloads from the server so the form shows what was stored.
 * Positions in cbox_siteID match positions in siteID_list because both are filled in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace SetupUI
{
    /// <summary>
    /// Win_tl_register.xaml 的互動邏輯
    /// </summary>
    public partial class Win_tl_register : Window
    {


        /// <summary>
        /// Registration record shared by the load, display and save paths; get_tl_info fills it in
        /// place and do_set_tl_info overwrites its fields from the form before sending.
        /// </summary>
        private TLInfo tl_info = new TLInfo();
        /// <summary>
        /// Report settings (target IP, port, interval, HTTPS flag), kept alongside tl_info and
        /// always loaded and sent together with it.
        /// </summary>
        private EventCCS ccs = new EventCCS();


        /// <summary>
        /// Site table filled by get_siteID_TAB; item i of cbox_siteID is built from entry i, so a
        /// combo index doubles as an index into this list.
        /// </summary>
        private System.Collections.Generic.List<siteID_TAB> siteID_list = new List<siteID_TAB>();


        /// <summary>
        /// InitializeComponent creates the named controls; nothing else is loaded until the Loaded
        /// event.
        /// </summary>
        public Win_tl_register()
        {
            InitializeComponent();
        }


        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
          
        }



        /// <summary>
        /// Linear search for the first entry whose siteID equals the argument, compared with
        /// ordinal string equality; returns its zero-based position, or -1 when the list is null or
        /// has no match. For example, with entries "A", "B", a search for "B" returns 1.
        /// </summary>
        private int get_siteID_TAB_index(string siteID)
        {
            if (siteID_list == null) return -1;

            int count = 0;

            foreach (siteID_TAB entry in siteID_list)
            {
                if (entry.siteID == siteID) return count;
                count++;
            }

            return -1;
        }


        /// <summary>
        /// Copies tl_info and ccs into the controls. It reads these shared objects as they are, so
        /// it is only meaningful after a successful get_tl_info.
        /// </summary>
        private void ui_set_tl_info()
        {
            int index = get_siteID_TAB_index(tl_info.siteID);
            // An unknown or empty siteID yields -1, which leaves the site combo box with no
            // selection.
            cbox_siteID.SelectedIndex = index;
            lab_tsosid.Content = tl_info.tsosid;
            tbox_eqMdle.Text = tl_info.EqMdle;
            tbox_activeIP.Text = tl_info.activeIP;
            lab_reg_time.Content = tl_info.atime;

            tbox_irms_ip.Text = ccs.sendto_ip;
            tbox_irms_port.Text = ccs.sendto_port.ToString();
            tbox_irms_interval.Text = ccs.interval.ToString();
            // Only a value of exactly 1 checks the box; 0 or any other number leaves it unchecked.
            chk_irms_use_https.IsChecked = (ccs.use_https == 1) ? true : false;

            tbox_ippbx.Text = tl_info.eq_ippbx;
            tbox_eq_ippbx_server.Text = tl_info.eq_ippbx_server;
            tbox_eq_ippbx_user.Text = tl_info.eq_ippbx_user;
            tbox_eq_ippbx_pass.Password = tl_info.eq_ippbx_pass;
            // The stored id is one-based while the combo is zero-based: id 1 selects "攝影機1" at
            // index 0, and id 0 gives -1, meaning no camera selected.
            cbox_ipbpx_id.SelectedIndex = tl_info.eq_ippbx_id - 1;

            tbox_rfid.Text = tl_info.eq_rfid;
        }


        /// <summary>
        /// Appends one "siteID description" item per site entry, in list order, so the item
        /// positions stay aligned with siteID_list.
        /// </summary>
        private void ui_set_siteID_list()
        {
            if (siteID_list == null) return;

            foreach (siteID_TAB entry in siteID_list)
            {
                cbox_siteID.Items.Add(entry.siteID + " " + entry.desp);
            }
            
        }


        /// <summary>
        /// Builds both camera lists from setupui_globals.cam_num, then loads the site list before
        /// the record, because ui_set_tl_info selects the site by its position in the combo box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbox_cam.Items.Clear();
            // Index 0 is reserved for all cameras, so camera n sits at index n in this combo box;
            // btn_cam_report_Click relies on that offset.
            cbox_cam.Items.Add("全部攝影機");

            for (int i = 0; i < setupui_globals.cam_num; i++)
            {
                cbox_cam.Items.Add("攝影機" + (i + 1).ToString());
            }

            cbox_cam.SelectedIndex = 0;


            for (int i = 0; i < setupui_globals.cam_num; i++)
            {
                // Unlike cbox_cam this list has no all-cameras entry, so camera n sits at index
                // n-1, matching the one-based eq_ippbx_id mapping.
                cbox_ipbpx_id.Items.Add("攝影機" + (i + 1).ToString());
            }

            // Each handler builds its own request object from the same global NVR address, port
            // and login, so changes to setupui_globals apply from the next request onward.
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip, 
                                            setupui_globals.web_port, 
                                            setupui_globals.login_name, 
                                            setupui_globals.login_passwd,
                                            "tl_register.cgi");

            // A return of 0 is treated as success; on any other value the site combo box stays
            // empty and later site selections cannot be resolved.
            if (req.get_siteID_TAB(siteID_list) == 0)
            {
                ui_set_siteID_list();
            }


            // The form is only filled when the load returns 0; otherwise the controls keep their
            // XAML defaults.
            if (req.get_tl_info(tl_info, ccs) == 0)
            {
                ui_set_tl_info();
            }
        }


        /// <summary>
        /// Shared by the Apply and Register buttons: do_register picks between a plain save and a
        /// registration, and decides which results are reported to the user.
        /// </summary>
        private void do_set_tl_info(bool do_register)
        {
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip,
                                            setupui_globals.web_port,
                                            setupui_globals.login_name,
                                            setupui_globals.login_passwd,
                                            "tl_register.cgi");

            int index = cbox_siteID.SelectedIndex;
            int port_ivalue = 0;


            tl_info.EqMdle = tbox_eqMdle.Text;
            // No selection clears the site id; an index outside siteID_list matches neither branch
            // and leaves the previously loaded siteID unchanged.
            if (index == -1)
            {
                tl_info.siteID = "";
            }
            else if ((siteID_list != null) && (index >= 0) && (index < siteID_list.Count))
            {
                tl_info.siteID = siteID_list[index].siteID;
            }
            tl_info.activeIP = tbox_activeIP.Text;

            tl_info.eq_ippbx = tbox_ippbx.Text;
            tl_info.eq_ippbx_server = tbox_eq_ippbx_server.Text;
            tl_info.eq_ippbx_user = tbox_eq_ippbx_user.Text;
            tl_info.eq_ippbx_pass = tbox_eq_ippbx_pass.Password;
            tl_info.eq_rfid = tbox_rfid.Text;


            // Reverses the display mapping: index 0 becomes id 1, and no selection is sent as 0.
            if (cbox_ipbpx_id.SelectedIndex != -1)
            {
                tl_info.eq_ippbx_id = cbox_ipbpx_id.SelectedIndex + 1;
            }
            else
            {
                tl_info.eq_ippbx_id = 0;
            }


            ccs.sendto_ip =tbox_irms_ip.Text;
            
            // A field that does not parse keeps the value already in ccs; for example, typing
            // "abc" as the port leaves the previously loaded port in place. The same scratch
            // variable is reused for the interval.
            if (Int32.TryParse(tbox_irms_port.Text, out port_ivalue))
            {
                ccs.sendto_port = port_ivalue;
            }

            if (Int32.TryParse(tbox_irms_interval.Text, out port_ivalue))
            {
                ccs.interval = port_ivalue;
            }

            // IsChecked is a nullable bool, so the indeterminate state (null) is sent as 0, the
            // same as unchecked.
            ccs.use_https = (chk_irms_use_https.IsChecked == true)? 1:0;


            int log_code,status;
            string desp = "";

            // The out-style results are reset before each call so values from an earlier run
            // cannot leak into the messages below.
            log_code = 0;
            status = 0;
            desp = "";
            int ret= req.set_tl_info(tl_info, ccs, do_register, ref log_code, ref desp, ref status);
            // For a registration that the call reports as done (ret 0), log_code decides the
            // message: non-zero is a failure, shown with the server text when desp is non-empty,
            // and 0 is success. A save reports only failures; a successful save shows no message.
            if ((ret == 0) && (do_register == true))
            {
                if ((log_code != 0) && (desp != ""))
                {
                    MessageBox.Show("註冊失敗,狀態碼 : " + log_code + ", 說明 : " + desp);
                }
                else if (log_code != 0)
                {
                    MessageBox.Show("註冊失敗, 狀態碼=" + log_code);
                }
                else if (log_code == 0)
                {
                     MessageBox.Show("註冊成功");
                }
                else
                {
                    MessageBox.Show("註冊完成,狀態碼 : " + log_code + ", 說明 : " + desp);
                }
            }
            else if((ret != 0) && (do_register == false))
            {
                    MessageBox.Show("儲存失敗");
            }

            // Reloads after every attempt, successful or not, so any edits the server did not
            // store are replaced by the server's current values.
            if (req.get_tl_info(tl_info, ccs) == 0)
            {
                ui_set_tl_info();
            }
        }



        /// <summary>
        /// Save only: sends the form without registering.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            do_set_tl_info(false);   
        }

        /// <summary>
        /// Sends the form and asks the server to register, showing the outcome.
        /// </summary>
        private void btn_register_Click(object sender, RoutedEventArgs e)
        {
            do_set_tl_info(true);    
        }

        /// <summary>
        /// Sends a camera report for one camera or for all of them, with the action taken from
        /// whichever of the three check boxes is ticked.
        /// </summary>
        private void btn_cam_report_Click(object sender, RoutedEventArgs e)
        {
            CGIRequest req = new CGIRequest(setupui_globals.nvr_ip,
                                            setupui_globals.web_port,
                                            setupui_globals.login_name,
                                            setupui_globals.login_passwd,
                                            "tl_register.cgi");

            int index;
            string report_message="";

            if (cbox_cam.SelectedIndex == 0)       //攝影機選項為全部攝影機
            {
                index = -1;
            }
            else
            {
                // Strips the all-cameras entry: the third item, "攝影機3", gives index 2.
                index = cbox_cam.SelectedIndex - 1;
            }


            // When none of the three boxes is ticked, cmd stays a space and the request is still
            // sent with it.
            char cmd = ' ';

            if(chk_cam_insert.IsChecked==true)      //進行新增攝影機動作
            {
                if(index==-1)       //選取全部的攝影機
                {
                    // Only an insert for all cameras asks first; inserting a single camera goes
                    // straight through. Any answer other than Yes, including Cancel or closing the
                    // box, aborts.
                    if(MessageBox.Show("將新增全部攝影機資料到平台, 確定嗎 ?" , "新增攝影機資料", MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                cmd = 'I';
            }
            else if (chk_cam_modify.IsChecked == true)      //進行修改攝影機動作
            {
                cmd = 'M';
            }
            else if (chk_cam_delete.IsChecked == true)      //進行刪除攝影機動作
            {
                // A delete always asks for confirmation, for one camera or for all.
                if (MessageBox.Show("刪除平台攝影機資料, 確定嗎 ?", "刪除攝影機資料", MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
                {
                    return;
                }
                cmd = 'D'; 
            }

            int res=req.tl_cam_report(index, cmd, ref report_message);
            // A failure with no text shows a generic message and a success with text shows that
            // text; a failure that carries text, or a success without text, shows nothing.
            if ((res != 0) && report_message == "")
            {
                MessageBox.Show("回報失敗");
            }
            else if ((res == 0) && (report_message != ""))
            {
                MessageBox.Show(report_message);
            }
        }

        /// <summary>
        /// These three handlers make the check boxes behave as mutually exclusive choices: checking
        /// one clears the other two. Clearing a box raises Unchecked rather than Checked, so the
        /// handlers do not call each other in a loop.
        /// </summary>
        private void chk_cam_insert_Checked(object sender, RoutedEventArgs e)
        {
            if (chk_cam_delete.IsChecked == true) chk_cam_delete.IsChecked = false;
            if (chk_cam_modify.IsChecked == true) chk_cam_modify.IsChecked = false;
        }

        private void chk_cam_modify_Checked(object sender, RoutedEventArgs e)
        {
            if (chk_cam_delete.IsChecked == true) chk_cam_delete.IsChecked = false;
            if (chk_cam_insert.IsChecked == true) chk_cam_insert.IsChecked = false;
        }

        private void chk_cam_delete_Checked(object sender, RoutedEventArgs e)
        {
            if (chk_cam_insert.IsChecked == true) chk_cam_insert.IsChecked = false;
            if (chk_cam_modify.IsChecked == true) chk_cam_modify.IsChecked = false;
        }









    }


    /// <summary>
    /// 下面是補時間轉換模組用的類別及函式
    /// </summary>
    public class ZoneEntry
    {
        
        /// <summary>
        /// Offset from UTC in hours; a double is used so the table can hold fractional zones such
        /// as -4.5 or 5.75.
        /// </summary>
        public double utc_offset { get; set; }


        /// <summary>
        /// Key used by ZoneTab.get_zone_info; the values in the table follow the Windows time-zone
        /// id names.
        /// </summary>
        public string zone_id { get; set; }

        /// <summary>
        /// IANA tz database name paired with the id; several ids share one name, so the mapping
        /// from name back to id is not one-to-one.
        /// </summary>
        public string zone_file { get; set; }


        /// <summary>
        /// Not set by any entry in the ZoneTab table, so it is null there.
        /// </summary>
        public string zone_name { get; set; }
        
        

        public ZoneEntry()
        {
        
        }
    }



    public class ZoneTab
    {
        /// <summary>
        /// Ordered by utc_offset from -12 to 13. The offsets are fixed numbers stored per entry and
        /// are not worked out from the zone_file, so no daylight-saving shift is applied to them.
        /// </summary>
        public static List<ZoneEntry> zonelist = new List<ZoneEntry>() 
            {
                new ZoneEntry() { utc_offset = -12, zone_id = "Dateline Standard Time", zone_file="Etc/GMT+12" },
                new ZoneEntry() { utc_offset = -11, zone_id = "UTC-11", zone_file="Etc/GMT+11" },
                new ZoneEntry() { utc_offset = -10, zone_id = "Hawaiian Standard Time", zone_file="Etc/GMT+10"},
                new ZoneEntry() { utc_offset = -9, zone_id = "Alaskan Standard Time", zone_file="US/Alaska"},
                new ZoneEntry() { utc_offset = -8, zone_id = "Pacific Standard Time (Mexico)", zone_file="America/Santa_Isabel" },
                new ZoneEntry() { utc_offset = -8, zone_id = "Pacific Standard Time", zone_file="US/Pacific"},
                new ZoneEntry() { utc_offset = -7, zone_id = "US Mountain Standard Time", zone_file="US/Phoenix"},
                new ZoneEntry() { utc_offset = -7, zone_id = "Mountain Standard Time", zone_file="US/Arizona"},
                new ZoneEntry() { utc_offset = -7, zone_id = "Mountain Standard Time (Mexico)", zone_file="America/Chihuahua"},
                new ZoneEntry() { utc_offset = -6, zone_id = "Central America Standard Time", zone_file="America/Guatemala"},
                new ZoneEntry() { utc_offset = -6, zone_id = "Central Standard Time", zone_file="America/Chicago"},
                new ZoneEntry() { utc_offset = -6, zone_id = "Central Standard Time (Mexico)", zone_file="America/Mexico_City"},
                new ZoneEntry() { utc_offset = -6, zone_id = "Canada Central Standard Time", zone_file="Canada/Saskatchewan"},
                new ZoneEntry() { utc_offset = -5, zone_id = "US Eastern Standard Time", zone_file="US/East-Indiana"},
                new ZoneEntry() { utc_offset = -5, zone_id = "Eastern Standard Time", zone_file="US/Eastern"},
                new ZoneEntry() { utc_offset = -5, zone_id = "SA Pacific Standard Time", zone_file="America/Bogota"},
                new ZoneEntry() { utc_offset = -4.5, zone_id = "Venezuela Standard Time", zone_file="America/Caracas"},
                new ZoneEntry() { utc_offset = -4, zone_id = "Paraguay Standard Time", zone_file="America/Asuncion"}, 
                new ZoneEntry() { utc_offset = -4, zone_id = "SA Western Standard Time", zone_file="America/La_Paz"},
                new ZoneEntry() { utc_offset = -4, zone_id = "Central Brazilian Standard Time", zone_file="America/Cuiaba"},
                new ZoneEntry() { utc_offset = -4, zone_id = "Atlantic Standard Time", zone_file="America/Halifax"},
                new ZoneEntry() { utc_offset = -4, zone_id = "Pacific SA Standard Time", zone_file="America/Asuncion"},
                new ZoneEntry() { utc_offset = -3.5, zone_id = "Newfoundland Standard Time", zone_file="America/St_Johns"},
                
                new ZoneEntry() { utc_offset = -3, zone_id = "E. South America Standard Time", zone_file="America/Sao_Paulo"},
                new ZoneEntry() { utc_offset = -3, zone_id = "Argentina Standard Time", zone_file="America/Buenos_Aires"},
                new ZoneEntry() { utc_offset = -3, zone_id = "Greenland Standard Time", zone_file="America/Godthab"},
                new ZoneEntry() { utc_offset = -3, zone_id = "Montevideo Standard Time", zone_file="America/Montevideo"},
                new ZoneEntry() { utc_offset = -3, zone_id = "Bahia Standard Time", zone_file="America/Bahia"},
                new ZoneEntry() { utc_offset = -3, zone_id = "SA Eastern Standard Time", zone_file="America/Cayenne"},
                
                new ZoneEntry() { utc_offset = -2, zone_id = "UTC-02", zone_file="America/Noronha" },
                new ZoneEntry() { utc_offset = -2, zone_id = "Mid-Atlantic Standard Time", zone_file="Atlantic/South_Georgia" },
                
                new ZoneEntry() { utc_offset = -1, zone_id = "Azores Standard Time", zone_file="Atlantic/Azores" },
                new ZoneEntry() { utc_offset = -1, zone_id = "Cape Verde Standard Time", zone_file="Atlantic/Cape_Verde"},
                
                new ZoneEntry() { utc_offset = 0, zone_id = "Morocco Standard Time", zone_file="Africa/Casablanca"},
                new ZoneEntry() { utc_offset = 0, zone_id = "UTC", zone_file="Etc/GMT"},
                new ZoneEntry() { utc_offset = 0, zone_id = "Greenwich Standard Time", zone_file="Africa/Monrovia"},
                new ZoneEntry() { utc_offset = 0, zone_id = "GMT Standard Time", zone_file="Europe/London"},
                
                new ZoneEntry() { utc_offset = 1, zone_id = "W. Central Africa Standard Time", zone_file="Africa/Lagos"},
                new ZoneEntry() { utc_offset = 1, zone_id = "Central European Standard Time", zone_file="Europe/Belgrade"},
                new ZoneEntry() { utc_offset = 1, zone_id = "Romance Standard Time", zone_file="Europe/Paris"},
                new ZoneEntry() { utc_offset = 1, zone_id = "Namibia Standard Time", zone_file="Africa/Windhoek"},
                new ZoneEntry() { utc_offset = 1, zone_id = "Central Europe Standard Time", zone_file="Europe/Sarajevo"},
                new ZoneEntry() { utc_offset = 1, zone_id = "W. Europe Standard Time", zone_file="Europe/Amsterdam"},
                
                new ZoneEntry() { utc_offset = 2, zone_id = "Turkey Standard Time", zone_file="Europe/Istanbul"},
                new ZoneEntry() { utc_offset = 2, zone_id = "South Africa Standard Time", zone_file="Africa/Harare"},
                new ZoneEntry() { utc_offset = 2, zone_id = "Syria Standard Time", zone_file="Asia/Damascus"},
                new ZoneEntry() { utc_offset = 2, zone_id = "Jordan Standard Time", zone_file="Asia/Amman"},
                new ZoneEntry() { utc_offset = 2, zone_id = "E. Europe Standard Time", zone_file="Asia/Nicosia"},
                new ZoneEntry() { utc_offset = 2, zone_id = "Israel Standard Time", zone_file="Asia/Jerusalem"},
                new ZoneEntry() { utc_offset = 2, zone_id = "Middle East Standard Time", zone_file="Asia/Beirut"},
                new ZoneEntry() { utc_offset = 2, zone_id = "FLE Standard Time", zone_file="Europe/Helsinki"},
                new ZoneEntry() { utc_offset = 2, zone_id = "Egypt Standard Time", zone_file="Africa/Cairo"},
                new ZoneEntry() { utc_offset = 2, zone_id = "GTB Standard Time", zone_file="Europe/Athens"},
                
                new ZoneEntry() { utc_offset = 3, zone_id = "Kaliningrad Standard Time", zone_file="Europe/Kaliningrad"},
                new ZoneEntry() { utc_offset = 3, zone_id = "E. Africa Standard Time", zone_file="Africa/Nairobi"},
                new ZoneEntry() { utc_offset = 3, zone_id = "Arabic Standard Time", zone_file="Asia/Baghdad"},
                new ZoneEntry() { utc_offset = 3, zone_id = "Arab Standard Time", zone_file="Asia/Kuwait"},
                new ZoneEntry() { utc_offset = 3.5, zone_id = "Iran Standard Time", zone_file="Asia/Tehran"},
                
                new ZoneEntry() { utc_offset = 4, zone_id = "Azerbaijan Standard Time", zone_file="Asia/Baku"},
                new ZoneEntry() { utc_offset = 4, zone_id = "Georgian Standard Time", zone_file="Asia/Tbilisi"},
                new ZoneEntry() { utc_offset = 4, zone_id = "Russian Standard Time", zone_file="Europe/Moscow"},
                new ZoneEntry() { utc_offset = 4, zone_id = "Caucasus Standard Time", zone_file="Asia/Yerevan"},
                new ZoneEntry() { utc_offset = 4, zone_id = "Mauritius Standard Time", zone_file="Asia/Yerevan"},
                new ZoneEntry() { utc_offset = 4, zone_id = "Arabian Standard Time", zone_file="Asia/Dubai"},
                new ZoneEntry() { utc_offset = 4.5, zone_id = "Afghanistan Standard Time", zone_file="Asia/Kabul"},
                
                new ZoneEntry() { utc_offset = 5, zone_id = "Pakistan Standard Time", zone_file="Asia/Karachi"},
                new ZoneEntry() { utc_offset = 5, zone_id = "West Asia Standard Time", zone_file="Asia/Tashkent"},
                new ZoneEntry() { utc_offset = 5.5, zone_id = "Sri Lanka Standard Time", zone_file="Asia/Colombo"},
                new ZoneEntry() { utc_offset = 5.5, zone_id = "India Standard Time", zone_file="Asia/Calcutta"},
                new ZoneEntry() { utc_offset = 5.75, zone_id = "Nepal Standard Time", zone_file="Asia/Katmandu"},
                
                new ZoneEntry() { utc_offset = 6, zone_id = "Ekaterinburg Standard Time", zone_file="Asia/Yekaterinburg"},
                new ZoneEntry() { utc_offset = 6, zone_id = "Bangladesh Standard Time", zone_file="Asia/Dhaka"},
                new ZoneEntry() { utc_offset = 6, zone_id = "Central Asia Standard Time", zone_file="Asia/Almaty"},
                new ZoneEntry() { utc_offset = 6.5, zone_id = "Myanmar Standard Time", zone_file="Asia/Rangoon"},
                
                new ZoneEntry() { utc_offset = 7, zone_id = "SE Asia Standard Time", zone_file="Asia/Bangkok"},
                new ZoneEntry() { utc_offset = 7, zone_id = "N. Central Asia Standard Time", zone_file="Asia/Novosibirsk"},
                
                new ZoneEntry() { utc_offset = 8, zone_id = "W. Australia Standard Time", zone_file="Australia/Perth"},
                new ZoneEntry() { utc_offset = 8, zone_id = "North Asia Standard Time", zone_file="Asia/Irkutsk"},
                new ZoneEntry() { utc_offset = 8, zone_id = "China Standard Time", zone_file="Asia/Shanghai"},
                new ZoneEntry() { utc_offset = 8, zone_id = "Taipei Standard Time", zone_file="Asia/Taipei"},
                new ZoneEntry() { utc_offset = 8, zone_id = "Singapore Standard Time", zone_file="Asia/Singapore"},
                new ZoneEntry() { utc_offset = 8, zone_id = "Ulaanbaatar Standard Time", zone_file="Asia/Ulaanbaatar"},
                
                new ZoneEntry() { utc_offset = 9, zone_id = "North Asia East Standard Time", zone_file="Asia/Irkutsk"},
                new ZoneEntry() { utc_offset = 9, zone_id = "Tokyo Standard Time", zone_file="Asia/Tokyo"},
                new ZoneEntry() { utc_offset = 9, zone_id = "Korea Standard Time", zone_file="Asia/Seoul"},
                new ZoneEntry() { utc_offset = 9.5, zone_id = "Cen. Australia Standard Time", zone_file="Australia/Adelaide"},
                new ZoneEntry() { utc_offset = 9.5, zone_id = "AUS Central Standard Time", zone_file="Australia/Darwin"},

                new ZoneEntry() { utc_offset = 10, zone_id = "Yakutsk Standard Time", zone_file="Asia/Yakutsk"},
                new ZoneEntry() { utc_offset = 10, zone_id = "AUS Eastern Standard Time", zone_file="Australia/Sydney"},
                new ZoneEntry() { utc_offset = 10, zone_id = "E. Australia Standard Time", zone_file="Australia/Brisbane"},
                new ZoneEntry() { utc_offset = 10, zone_id = "West Pacific Standard Time", zone_file="Pacific/Guam"},
                new ZoneEntry() { utc_offset = 10, zone_id = "Tasmania Standard Time", zone_file="Australia/Hobart"},
                
                new ZoneEntry() { utc_offset = 11, zone_id = "Vladivostok Standard Time", zone_file="Asia/Vladivostok"},
                new ZoneEntry() { utc_offset = 11, zone_id = "Central Pacific Standard Time", zone_file="Pacific/Guadalcanal"},
                
                new ZoneEntry() { utc_offset = 12, zone_id = "UTC+12", zone_file="Pacific/Tarawa"},
                new ZoneEntry() { utc_offset = 12, zone_id = "New Zealand Standard Time", zone_file="Pacific/Auckland"},
                new ZoneEntry() { utc_offset = 12, zone_id = "Fiji Standard Time", zone_file="Pacific/Fiji"},
                new ZoneEntry() { utc_offset = 12, zone_id = "Magadan Standard Time", zone_file="Asia/Magadan"},
                
                new ZoneEntry() { utc_offset = 13, zone_id = "Tonga Standard Time", zone_file="Pacific/Tongatapu"},
                new ZoneEntry() { utc_offset = 13, zone_id = "Samoa Standard Time", zone_file="Pacific/Apia"}
        
        };

        /// <summary>
        /// Returns the zero-based position of the first entry whose zone_id equals the argument,
        /// using exact, case-sensitive ordinal comparison, or -1 when none matches; a null argument
        /// also gives -1 because every entry has a zone_id. For example, "UTC" returns its slot in
        /// zonelist, while "utc" returns -1. Callers index zonelist with the result to reach the
        /// entry.
        /// </summary>
        public static int get_zone_info(string zone_id)
        {
            int count = 0;

            foreach (ZoneEntry entry in zonelist)
            {
                if (entry.zone_id == zone_id)
                {
                    return count;
                }
                count++;
            }

            return -1;
        }   

    }
}
