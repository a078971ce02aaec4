/*
 * Manages the list of TV wall display configurations and pushes video layouts to those displays.
 * Configurations come either from a local file through TvWallFile or, when global_vars.CMS_SERVER
 * is set, from the CMS server through tvwall.cgi; they fill tvcfg_list, whose order matches the
 * rows of listView_tv. Editing handlers write changes back to the same store and then refresh
 * through btn_cancel_Click. In local mode they also send page data straight to the TV wall.
 * Entries of view_group_type 3 are mirrored to every device in CmsSetupCtl.dev_list on worker
 * threads. A worker thread collects camera names per device for the remote-control window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SetupHelperDll;
using TalvaTor;

using System.Collections.Specialized;

using System.Net;

namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for TVWall_Page.xaml
    /// </summary>
    public partial class TVWall_Page : Page
    {
        /// <summary>
        /// Maps a CMS view page's PageMode index to the split value sent to a TV wall. It has no 12
        /// entry, so from index 3 on it is shifted against layout_type_value: index 3 here is 16
        /// but 12 there. The two arrays must not be indexed with each other's indices. Example:
        /// PageMode 8 gives -3.
        /// </summary>
        public static int[] cms_layout_type_value = { 1, 4, 9, 16, 25, 36, 49, 64, -3, -4, -6, -8, -13 };
        /// <summary>
        /// Labels shown in cbox_split_mode; each index pairs with the same index of
        /// layout_type_value, so "4x4" at index 4 pairs with 16, the default selection used across
        /// the page.
        /// </summary>
        private string[] layout_type = { "1x1","2x2","3x3","4x3","4x4","5x5","6x6","7x7","8x8","1+2","1+3","1+5","1+7","1+12"};
        /// <summary>
        /// Split values stored in TvWallCfg.split. get_split_mode_value turns a stored value back
        /// into a combo index, e.g. -4 gives 10 ("1+3"). Negative values are sent as is, and their
        /// absolute value is the tile count per page.
        /// </summary>
        private int[] layout_type_value = { 1,4,9,12,16,25,36,49,64,-3,-4,-6,-8,-13 };

        /// <summary>
        /// Reads and writes the local configuration file; it is used only when not running against
        /// a CMS server.
        /// </summary>
        private SetupHelperDll.TvWallFile tvwall = new SetupHelperDll.TvWallFile();

        /// <summary>
        /// Views available for selection, filled from SQLite in local mode or from cms_view.cgi in
        /// server mode. Entries of view_group_type 2 refer to these by Id. May be null before the
        /// page loads.
        /// </summary>
        private List<CMS_View> cms_view_list;
        /// <summary>
        /// TV wall entries. An entry's index is also its row in listView_tv and the index sent to
        /// the server by SaveConfigData and DeleteTvCfg, so the list must not be reordered apart
        /// from the view.
        /// </summary>
        private List<TvWallCfg> tvcfg_list;

        private SolrevexVideoSQLiteHelper sql;

        private List<DevNames> dev_name_list;

        /// <summary>
        /// Set after the camera-name fetch finishes, so Lite_TVWallPage_Loaded starts that fetch
        /// again only while it has not yet succeeded.
        /// </summary>
        private bool name_list_loaded = false;

        /// <summary>
        /// The remote-control dialog while it is open. update_dev_name_list uses it to refresh that
        /// window's tree when names arrive after the dialog was opened.
        /// </summary>
        private TV_RemoteCtl win_tv;

        public TVWall_Page()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces any merged dictionaries with the one for the given language, so that
        /// FindResource calls for prompt texts resolve in that language. The language code forms
        /// part of the resource path under Lang.
        /// </summary>
        private void set_lang_dictionary(String lang)
        {
            ResourceDictionary langRd = null;

            langRd = Application.LoadComponent(new Uri("/CmsSetupUI;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            this.Resources.MergedDictionaries.Add(langRd);
        }

        /// <summary>
        /// Camera names collected for one device, keyed by the device's NvrId in db_id.
        /// update_dev_name_list fills only cam_names.
        /// </summary>
        public class DevNames
        {
            public int db_id;
            public List<string> cam_names;
            public List<string> din_names;
            public List<string> dout_names;
        }

        /// <summary>
        /// Row object bound to listView_tv: no is the 1-based position, view_name is the resolved
        /// view or device name and switch_t is the dwell time.
        /// </summary>
        private class ViewListData
        {
            public int no { get; set; }
            public string name { get; set; }
            public string ip { get; set; }
            public string mac { get; set; }
            public string view_name { get; set; }
            public int switch_t { get; set; }
        }

        /// <summary>
        /// On any nonzero parse result, the partly filled list is cleared. Callers therefore get an
        /// empty but non-null list instead of partial data.
        /// </summary>
        private void load_cms_view_from_server()
        {
            CGIRequest req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "cms_view.cgi", global_vars.use_https);
            cms_view_list = new List<CMS_View>();
            if (req.ParseXmlToCMSViewInfo(cms_view_list) != 0)
            {
                cms_view_list.Clear();
            }
        }

        /// <summary>
        /// Linear search by Id. It returns an empty string when views are not loaded or none
        /// matches, which leaves the list cell blank.
        /// </summary>
        private string view_id_to_view_name(int view_id)
        {
            if (cms_view_list == null)
            {
                return "";
            }
            
            foreach (CMS_View item in cms_view_list)
            {
                if(item.Id == view_id)
                {
                    return item.ViewName;
                }
            }
            return "";
        }

        /// <summary>
        /// Matches the argument against NvrId in the shared device list and returns that device's
        /// Alias, or an empty string.
        /// </summary>
        private string dev_id_to_device_name(int view_id)
        {
            if (CmsSetupCtl.dev_list == null)
            {
                return "";
            }

            foreach (CMS_Device item in CmsSetupCtl.dev_list)
            {
                if (item.NvrId == view_id)
                {
                    return item.Alias;
                }
            }
            return "";
        }

        /// <summary>
        /// Rebuilds every row from tvcfg_list. view_group_type picks where the name comes from: 2
        /// looks up a view, 1 looks up a device, and 3 or any other value leaves it blank. Example:
        /// entry 0 with type 2 and view_group_id0 7 becomes row 1 showing the name of view 7.
        /// </summary>
        private void update_listview_items()
        {
            listView_tv.Items.Clear();

            for(int i=0; i<tvcfg_list.Count; i++)
            {
                string view_group_name = "";

                if (tvcfg_list[i].view_group_type == 2)
                {
                    view_group_name = view_id_to_view_name(tvcfg_list[i].view_group_id0);
                }
                else if (tvcfg_list[i].view_group_type == 1)
                {
                    view_group_name = dev_id_to_device_name(tvcfg_list[i].view_group_id0);
                }
                else if(tvcfg_list[i].view_group_type == 3)
                {
                    view_group_name = "";
                }


                ViewListData t = new ViewListData { no = (i+1), name = tvcfg_list[i].name, ip = tvcfg_list[i].ip, mac = tvcfg_list[i].MAC, view_name = view_group_name, switch_t = tvcfg_list[i].dwell_time };
                listView_tv.Items.Add(t);
            }
        }

        /// <summary>
        /// Runs on a worker thread. For every device it asks camera.cgi for camera names and
        /// records them under the device's NvrId. Devices whose request returns nonzero are left
        /// out. The result is published through the static TV_RemoteCtl.dev_name_list, and the open
        /// remote-control window is then refreshed on the UI thread.
        /// </summary>
        private void update_dev_name_list()
        {
            List<CMS_Device> nvr_list = CmsSetupCtl.dev_list;

            // Returning here leaves name_list_loaded false, so a later local-mode load starts the
            // fetch again.
            if (nvr_list == null || nvr_list.Count == 0) return;

            List<DevNames> name_list = new List<DevNames>();

            foreach (CMS_Device nvr in nvr_list)
            {
                
                SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();

                // In server mode the stored password is passed to ap_decrypt as the value joined
                // to itself with a colon; in local mode it is used as stored.
                string login_pass = global_vars.CMS_SERVER ? crypto.ap_decrypt(nvr.LoginPass + ":" + nvr.LoginPass) : nvr.LoginPass;

                // The device's UseSSL flag selects HTTPS only when it equals 1; any other value
                // uses plain HTTP.
                CGIRequest req = new CGIRequest(nvr.IPAddress, (int)nvr.HttpPort, (int)nvr.HttpsPort, nvr.LoginUser, login_pass, "camera.cgi", nvr.UseSSL == 1 ? true : false);
                List<CamCfg> CamCfgInfo = new List<CamCfg>();

                if (req.GetCamNames(CamCfgInfo) == 0)
                {
                    DevNames node = new DevNames();
                    node.db_id = nvr.NvrId;
                    node.cam_names = new List<string>();

                    foreach(var tmp_item in CamCfgInfo)
                    {
                        node.cam_names.Add(tmp_item.name);
                    }
                    name_list.Add(node);
                    
                    CamCfgInfo = null;                    
                }
            }

            // Published before the flag and before the tree refresh, so the window reads the
            // complete list.
            TV_RemoteCtl.dev_name_list = name_list;
            name_list_loaded = true;

            // Dispatcher.Invoke blocks this worker until the UI thread has run the refresh,
            // because win_tv is a WPF window that may only be touched on its own thread.
            Dispatcher.Invoke(new Action(() =>
            {
                if(win_tv != null)
                {
                    win_tv.update_treeview_node();
                }
                return;
            }));
        }

        /// <summary>
        /// Returns the device whose NvrId matches, or null when the list is not loaded or no device
        /// matches.
        /// </summary>
        private CMS_Device get_dev_from_nvr_list_byId(int devId)
        {
            if (CmsSetupCtl.dev_list == null)
            {
                return null;
            }

            foreach (CMS_Device dev in CmsSetupCtl.dev_list)
            {
                if (dev.NvrId == devId)
                {
                    return dev;
                }
            }

            return null;
        }

        /// <summary>
        /// Splits the device's channel list into pages of |split| channels and sends them to the TV
        /// wall through tvwall.cgi. Each slot is a semicolon-joined record: address, HTTP port,
        /// streaming port, user, password and channel number. Every page uses the entry's split as
        /// its mode.
        /// </summary>
        private void save_device_pages_to_TvWall(CMS_Device nvr, TvWallCfg tvcfg)
        {
            if (nvr == null || nvr.ChannelList == null)
            {
                return;
            }

            List<string>[] pageset = null;
            int[] pagemode = null;
            int total_pages=0;
            int nch = 0;

            CGIRequest tvcgi = new CGIRequest(tvcfg.ip, tvcfg.web_port, "admin", "___XXX", "tvwall.cgi");

            int per_page = Math.Abs(tvcfg.split);
            int pages = nvr.ChannelList.Count / per_page;
            int mod = (((nvr.ChannelList.Count % per_page) == 0) ? 0 : 1);
            // Ceiling division. Example: 10 channels with split 4 gives pages 2 and mod 1, so 3
            // pages holding 4, 4 and 2 channels. With split -6, pages hold 6 channels each and the
            // mode stays -6.
            total_pages = pages + mod;

            pageset = new List<string>[total_pages];
            pagemode = new int[total_pages];

            for (int i = 0; i < total_pages; i++)
            {
                List<string> pagedata = new List<string>();

                // nch carries over from page to page instead of restarting. Each channel is
                // therefore placed once, in order, and only the last page can be short.
                for (int n = 0; n < per_page && nch<nvr.ChannelList.Count; nch++, n++)
                {
                    string d = "";
                    int ch = nvr.ChannelList[nch];
                    d = ((nvr.IPAddress) + ";" + nvr.HttpPort.ToString() + ";" + nvr.StreamingPort.ToString() + ";" + nvr.LoginUser + ";" + nvr.LoginPass + ";" + ch.ToString());
                    pagedata.Add(d);
                }
                pageset[i] = (pagedata);
                pagemode[i] = (tvcfg.split);
            }
            // pageset is always allocated at this point. Count() is 0 only when the channel list
            // is empty, and then nothing is sent.
            if (pageset != null && pageset.Count() > 0)
            {
                tvcgi.SaveTvPageData(pageset, pagemode, total_pages, tvcfg.dwell_time);
            }
        }

        /// <summary>
        /// Sends one page for each view page that has at least one video. Slots use the same record
        /// format as save_device_pages_to_TvWall. A video whose device is unknown, or whose VideoId
        /// is -1, becomes an empty string, so later slots keep their positions on the page.
        /// </summary>
        private void save_view_group_pages_to_TvWall(CMS_View view, TvWallCfg tvcfg)
        {
            if (cms_view_list == null || CmsSetupCtl.dev_list == null)
            {
                return;
            }

            List<string>[] pageset = null;
            int[] pagemode = null;
            int total_pages = 0;
            int pages = 0;

            CGIRequest tvcgi = new CGIRequest(tvcfg.ip, tvcfg.web_port, "admin", "___XXX", "tvwall.cgi");
            // The arrays are sized for all view pages, but pages counts only the non-empty ones.
            // That count is what gets sent, so trailing array slots stay null or 0. Example: 3
            // view pages with the middle one empty fill slots 0 and 1 and send pages = 2.
            total_pages = view.PageList.Count;

            pageset = new List<string>[total_pages];
            pagemode = new int[total_pages];
            foreach (CMS_View_Page view_page in view.PageList)
            {
                if (view_page.VideoList != null && view_page.VideoList.Count != 0)
                {
                    List<string> pagedata = new List<string>();
                    foreach (CMS_View_Video ch in view_page.VideoList)
                    {
                        CMS_Device dev = get_dev_from_nvr_list_byId(ch.DevId);
                        string d = "";
                        if (dev != null && ch.VideoId != -1)
                        {
                            d = (dev.IPAddress + ";" + dev.HttpPort.ToString() + ";" + dev.StreamingPort.ToString() + ";" + dev.LoginUser + ";" + dev.LoginPass + ";" + ch.VideoId.ToString());
                        }
                        else
                        {
                            d = "";
                        }
                        pagedata.Add(d);
                    }
                    int mode = view_page.PageMode;
                    pageset[pages] = (pagedata);
                    // A PageMode outside cms_layout_type_value leaves that page's mode at the
                    // array default of 0.
                    if (mode >= 0 && mode < cms_layout_type_value.Count())
                    {
                        pagemode[pages] = (cms_layout_type_value[mode]);
                    }
                    pages++;
                }
            }

            if (pageset != null && pageset.Count() > 0)
            {
                tvcgi.SaveTvPageData(pageset, pagemode, pages, tvcfg.dwell_time);
            }
        }

        /// <summary>
        /// Builds a camera table for the TV wall through camera.cgi. There is one enabled CamCfg
        /// for each video across all view pages, in page order, numbered from 0. The table is then
        /// padded with disabled entries up to index 63. Example: 10 videos give enabled 0–9 and
        /// disabled 10–63. With more than 64 videos there is no padding. Returns the
        /// SaveTvConfigData result, or 0 when views or devices are not loaded.
        /// </summary>
        private int set_view_group_to_TvWall(CMS_View view, TvWallCfg tvcfg)
        {
            if (cms_view_list == null || CmsSetupCtl.dev_list == null)
            {
                return 0;
            }

            CGIRequest tvcgi = new CGIRequest(tvcfg.ip, tvcfg.web_port, "admin", "___XXX", "camera.cgi");

            List<CamCfg> camlist = new List<CamCfg>();
            List<int> cams = new List<int>();

            int i = 0;
            foreach (CMS_View_Page view_page in view.PageList)
            {
                if (view_page.VideoList != null)
                {
                    foreach (CMS_View_Video ch in view_page.VideoList)
                    {
                       
                        CMS_Device dev = get_dev_from_nvr_list_byId(ch.DevId);

                        CamCfg cfg = new CamCfg();
                        cfg.enable = 1;
                        cfg.device.dev_id = 49152;

                        // A video whose device is unknown still gets an enabled slot, with empty
                        // address and credentials and channel 0, so later camera indices do not
                        // shift.
                        if(dev != null)
                        {
                            cfg.device.addr = dev.IPAddress;
                            cfg.device.port = dev.StreamingPort;
                            cfg.device.user = dev.LoginUser;
                            cfg.device.pass = dev.LoginPass;
                            cfg.device.chan_idx = ch.VideoId;
                        }
                        else
                        {
                            cfg.device.addr = "";
                            cfg.device.port = 0;
                            cfg.device.user = "";
                            cfg.device.pass = "";
                            cfg.device.chan_idx = 0;
                        }
                        cfg.opt = new List<StreamOpt>();
                        cfg.opt.Add(new StreamOpt());
                        cfg.opt.Add(new StreamOpt());
                        // Each camera gets two stream options, both with protocol 2. Their URLs
                        // are the device address followed by ":0" and ":1".
                        cfg.opt[0].protocol = cfg.opt[1].protocol = 2;

                        if(dev != null)
                        {
                            cfg.opt[0].url = dev.IPAddress + ":" + 0;
                            cfg.opt[1].url = dev.IPAddress + ":" + 1;
                        }
                        else
                        {
                            cfg.opt[0].url = cfg.opt[1].url = "";
                        }
                        camlist.Add(cfg);
                        cams.Add(i);
                        i++;
                    }
                }
            }
            // i continues from the last video index, so the padding fills exactly the remaining
            // slots up to 64.
            for(; i < 64; i++)
            {
                CamCfg cfg = new CamCfg();
                cfg.enable = 0;
                camlist.Add(cfg);
                cams.Add(i);
            }
            return tvcgi.SaveTvConfigData(camlist, cams);
        }

        /// <summary>
        /// Builds a camera table from one device's channel list through camera.cgi. The camera
        /// index is the channel's position i, and entries equal to -1 are skipped, so the index
        /// list can have gaps. Example: ChannelNum 4 with list {0, -1, 2} sends cameras 0 and 2 and
        /// then stops when the list runs out. Returns 0 when the device or its channel list is
        /// missing.
        /// </summary>
        private int set_nvrcfg_to_TvWall(int devId, TvWallCfg tvcfg)
        {
            if (CmsSetupCtl.dev_list == null)
            {
                return 0;
            }

            CMS_Device dev = get_dev_from_nvr_list_byId(devId);

            if (dev == null)
            {
                return 0;
            }

            CGIRequest tvcgi = new CGIRequest(tvcfg.ip, tvcfg.web_port, "admin", "___XXX", "camera.cgi");

            List<CamCfg> camlist = new List<CamCfg>();
            List<int> cams = new List<int>();

            if(dev.ChannelList == null)
            {
                return 0;
            }
            // ChannelNum and ChannelList.Count may differ; the loop stops at whichever is smaller.
            for (int i = 0; i < dev.ChannelNum; i++)
            {
                if(i>= dev.ChannelList.Count)
                {
                    break;
                }
                if (dev.ChannelList[i] != -1)
                {
                    CamCfg cfg = new CamCfg();
                    cfg.enable = 1;
                    cfg.device.dev_id = 49152;

                    cfg.device.addr = dev.IPAddress;
                    cfg.device.port = dev.StreamingPort;
                    cfg.device.user = dev.LoginUser;
                    cfg.device.pass = dev.LoginPass;

                    cfg.device.chan_idx = dev.ChannelList[i];
                    cfg.opt = new List<StreamOpt>();
                    cfg.opt.Add(new StreamOpt());
                    cfg.opt.Add(new StreamOpt());
                    cfg.opt[0].protocol = cfg.opt[1].protocol = 2;

                    if (dev.ChannelList[i] != -1)
                    {
                        cfg.opt[0].url = dev.IPAddress + ":" + 0;
                        cfg.opt[1].url = dev.IPAddress + ":" + 1;
                    }
                    else
                    {
                        cfg.opt[0].url = cfg.opt[1].url = "";
                    }
                    camlist.Add(cfg);
                    cams.Add(i);
                }
            }
            return tvcgi.SaveTvConfigData(camlist, cams);
        }

        /// <summary>
        /// Sends page data for one entry according to its type: type 2 looks up the view by Id and
        /// sends its pages, and type 1 sends the device's channels in pages. Type 3 and any other
        /// value send nothing. cms_view_list must be non-null for type 2.
        /// </summary>
        private void set_tvcfg_cfg_to_TvWall(TvWallCfg tvcfg)
        {
            if (tvcfg.view_group_type == 2)
            {
                CMS_View t = null;
                foreach (CMS_View v in cms_view_list)
                {
                    if (tvcfg.view_group_id0 == v.Id)
                    {
                        // A matching view without pages stops the search. Unless an earlier view
                        // with the same Id was already kept in t, nothing is sent.
                        if (v.PageList == null)
                        {
                            break;
                        }
                        t = v;
                    }
                }
                if (t != null)
                {
                    save_view_group_pages_to_TvWall(t, tvcfg);
                }
            }
            else if (tvcfg.view_group_type == 1)
            {
                CMS_Device nvr = get_dev_from_nvr_list_byId(tvcfg.view_group_id0);
                save_device_pages_to_TvWall(nvr, tvcfg);
            }
        }

        /// <summary>
        /// Sends the spot split and dwell time through system.cgi. For a view entry, the split
        /// comes from the first page's PageMode via cms_layout_type_value. For a device entry, it
        /// comes from the current cbox_split_mode selection via layout_type_value. Each failed call
        /// shows its own message box, and the dwell time is sent even after a split failure.
        /// </summary>
        private void set_spot_cfg_to_TvWall(TvWallCfg tvcfg)
        {
            // Starts at 0, so a mode outside the table skips the split call without showing the
            // split error.
            int ret = 0;
            CGIRequest tvcgi = new CGIRequest(tvcfg.ip, tvcfg.web_port, "admin", "___XXX", "system.cgi");
            if (tvcfg.view_group_type == 2)
            {
                foreach (CMS_View v in cms_view_list)
                {
                    if (v.Id == tvcfg.view_group_id0)
                    {
                        if (v.PageList == null)
                        {
                            break;
                        }
                        // A view with zero pages returns before either call, so neither split nor
                        // dwell time is sent for it.
                        if (v.PageList.Count == 0)
                        {
                            return;
                        }
                        int mode = v.PageList[0].PageMode;

                        if (mode >= 0 && mode < cms_layout_type_value.Count())
                        {
                            ret = tvcgi.SaveSpotSplit(cms_layout_type_value[mode]);

                        }
                        if (ret != 0)
                        {
                            System.Windows.MessageBox.Show("Failed to save split config");
                        }

                        if (tvcgi.SaveSpotDwellTime(tvcfg.dwell_time) != 0)
                        {
                            System.Windows.MessageBox.Show("Failed to save dwell time config");
                        }
                    }
                }
            }
            else if (tvcfg.view_group_type == 1)
            {
                int mode = cbox_split_mode.SelectedIndex;
                if(mode >= 0 && mode < layout_type_value.Count())
                {
                    ret = tvcgi.SaveSpotSplit(layout_type_value[mode]);
                }

                if (ret != 0)
                {
                    System.Windows.MessageBox.Show("Failed to save split config");
                }

                if (tvcgi.SaveSpotDwellTime(tvcfg.dwell_time) != 0)
                {
                    System.Windows.MessageBox.Show("Failed to save dwell time config");
                }
            }
        }

        /// <summary>
        /// Local-mode loader. It reuses tvcfg_list when present, reloads it from the file and
        /// rebuilds the list view. On the first successful pass it also starts the camera-name
        /// fetch on a separate thread.
        /// </summary>
        private void Lite_TVWallPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (tvcfg_list == null)
            {
                tvcfg_list = new List<TvWallCfg>();
            }
            else
            {
                tvcfg_list.Clear();
            }
            tvwall.ParseConfig(tvcfg_list);
            listView_tv.Items.Clear();
            update_listview_items();

            if(!name_list_loaded)
            {
                Thread t = new Thread(update_dev_name_list);
                t.Start();
            }
        }

        /// <summary>
        /// Page Loaded handler. Local mode loads views for the current user from SQLite, sets the
        /// combo defaults and hands over to Lite_TVWallPage_Loaded. Server mode reads entries from
        /// tvwall.cgi and views from cms_view.cgi. If the entries fail to parse it returns early,
        /// leaving the combos unfilled and the permission check not applied.
        /// </summary>
        private void TVWallPage_Loaded(object sender, RoutedEventArgs e)
        {

            set_lang_dictionary(global_vars.lang);

            if(!global_vars.CMS_SERVER)
            { 
                sql = new SolrevexVideoSQLiteHelper(global_vars.SQL_DB_PW, global_vars.sql_db_dir);
                cms_view_list = sql.CMS_Lst_View(global_vars.cur_cmsUsr.User);

                cbox_split_mode.ItemsSource = layout_type;
                cbox_split_mode.SelectedIndex = 4;
                // Dwell choices are 0 and then 10 to 300 in steps of 5; the condition drops 5.
                // That makes 60 items: 0, 10, 15, …, 300.
                for (int j = 0; j <= 300; j += 5)
                {
                    if (j <= 0 || j >= 10)
                    {
                        cbox_switch_time.Items.Add(j);
                    }
                }
                cbox_switch_time.SelectedValue = 30;
                // Checking the view radio raises rad_type_view_Checked when the state changes.
                // That fills cbox_type with view names before index 0 is selected.
                rad_type_view.IsChecked = true;
                cbox_type.SelectedIndex = 0;
                Lite_TVWallPage_Loaded(sender, e);
                return;
            }

            CGIRequest tvcfg_req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "tvwall.cgi", global_vars.use_https);
            tvcfg_list = new List<TvWallCfg>();
            if (tvcfg_req.ParseXmlToConfigData(tvcfg_list) != 0)
            {
                return;
            }
            load_cms_view_from_server();

            cbox_split_mode.ItemsSource = layout_type;
            cbox_split_mode.SelectedIndex = 4;
            for (int j = 0; j <= 300; j += 5)
            {
                if (j <= 0 || j >= 10)
                {
                    cbox_switch_time.Items.Add(j);
                }
            }
            cbox_switch_time.SelectedValue = 30;
            rad_type_view.IsChecked = true;
            cbox_type.SelectedIndex = 0;
            update_listview_items();

            // The edit controls and Apply are enabled only if control_auth has bit 9 or bit 10 set
            // (mask 0x600). Local mode returns before this and leaves them as declared.
            stpan_tvwall_ops.IsEnabled = ((CmsSetupCtl.control_auth & (0x1<<9 | 0x1<<10)) != 0) ? true : false;
            btn_apply.IsEnabled = stpan_tvwall_ops.IsEnabled;
        }

        /// <summary>
        /// Switches the editor to view mode. cbox_type lists view names in cms_view_list order,
        /// which the select-by-id and name-to-id helpers depend on. The split combo is hidden
        /// because view pages carry their own PageMode. When no views are loaded, it returns before
        /// changing the split combo's visibility.
        /// </summary>
        private void rad_type_view_Checked(object sender, RoutedEventArgs e)
        {
            cbox_type.IsEnabled = true;
            cbox_split_mode.IsEnabled = true;
            cbox_switch_time.IsEnabled = true;
            cbox_type.Items.Clear();
            if (cms_view_list == null)
            {
                return;
            }
            foreach (CMS_View v in cms_view_list)
            {
                cbox_type.Items.Add(v.ViewName);
            }

            //show & hide split_mode
            lab_split_mode.Visibility = Visibility.Collapsed;
            cbox_split_mode.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Switches the editor to device mode. cbox_type lists device aliases in dev_list order,
        /// and the split combo is shown because device pages use the entry's split value.
        /// </summary>
        private void rad_type_device_Checked(object sender, RoutedEventArgs e)
        {
            cbox_type.IsEnabled = true;
            cbox_split_mode.IsEnabled = true;
            cbox_switch_time.IsEnabled = true;
            cbox_type.Items.Clear();
            foreach (CMS_Device dev in CmsSetupCtl.dev_list)
            {
                cbox_type.Items.Add(dev.Alias);
            }

            //show & hide split_mode
            lab_split_mode.Visibility = Visibility.Visible;
            cbox_split_mode.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Combo positions equal list positions because rad_type_view_Checked adds names in list
        /// order. If no view matches, the selection is unchanged; if several match, the last one
        /// wins.
        /// </summary>
        private void cbox_type_select_value_by_viewid(int id)
        {
            if (cms_view_list == null)
            {
                return;
            }
            int i=0;
            foreach (CMS_View v in cms_view_list)
            {
                if(v.Id == id)
                {
                    cbox_type.SelectedIndex = i;
                }
                i++;
            }
        }

        /// <summary>
        /// Same as the view version, over dev_list positions and NvrId.
        /// </summary>
        private void cbox_type_select_value_by_devid(int id)
        {
            if (CmsSetupCtl.dev_list == null)
            {
                return;
            }
            int i = 0;
            foreach (CMS_Device dev in CmsSetupCtl.dev_list)
            {
                if(dev.NvrId == id)
                {
                    cbox_type.SelectedIndex = i;
                }
                i++;
            }
        }

        /// <summary>
        /// Returns the index of mode in layout_type_value, or -1. Assigning -1 to SelectedIndex
        /// clears the combo.
        /// </summary>
        private int get_split_mode_value(int mode )
        {
            int i = 0;
            foreach(int t in layout_type_value)
            {
                if(t == mode)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Loads the selected entry into the editor. Setting a radio raises its Checked handler,
        /// which refills cbox_type before the id-based selection runs. When the selection is
        /// cleared, for example by btn_add_Click, the box is still enabled and the fields keep
        /// their values.
        /// </summary>
        private void listView_tv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            gbox_info.IsEnabled = true;
            int select = listView_tv.SelectedIndex;

            if (select == -1)
            {
                return;
            }

            TvWallCfg cfg = tvcfg_list[select];

            tbox_name.Text = cfg.name;
            tbox_ip.Text = cfg.ip;
            tbox_web_port.Text = cfg.web_port.ToString();
            tbox_streaming_port.Text = cfg.streaming_port.ToString();

            if (cfg.view_group_type == 2)
            {
                rad_type_view.IsChecked = true;
                cbox_type_select_value_by_viewid(cfg.view_group_id0);
            }
            else if (cfg.view_group_type == 1)
            {
                rad_type_device.IsChecked = true;
                cbox_type_select_value_by_devid(cfg.view_group_id0);
            }
            else if (cfg.view_group_type == 3)
            {
                rad_type_event.IsChecked = true;
                cbox_type.SelectedIndex = -1;
            }
            else
            {
                cbox_type.SelectedIndex = -1;
            }

            cbox_split_mode.SelectedIndex = get_split_mode_value(cfg.split);

            cbox_switch_time.SelectedValue = cfg.dwell_time;
        }

        /// <summary>
        /// Clearing the selection makes btn_apply_Click treat the next apply as a new entry (index
        /// -1). The fields are reset to the defaults: split index 4 (4x4), dwell 30, web port 80
        /// and streaming port 8888.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            listView_tv.SelectedIndex = -1;
            gbox_info.IsEnabled = true;

            cbox_split_mode.ItemsSource = layout_type;
            cbox_split_mode.SelectedIndex=4;
            cbox_switch_time.SelectedValue = 30;
            rad_type_view.IsChecked = true;
            cbox_type.SelectedIndex = 0;

            tbox_name.Text = "";
            tbox_ip.Text = "";
            tbox_web_port.Text = "80";
            tbox_streaming_port.Text = "8888";
        }

        /// <summary>
        /// Also used after every apply, delete and search to refresh the page. In server mode it
        /// reloads entries and views first; if the entries fail to parse it returns before
        /// resetting anything. Otherwise it resets the editor, rebuilds the list and disables the
        /// edit box.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (global_vars.CMS_SERVER)
            {
                CGIRequest tvcfg_req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "tvwall.cgi", global_vars.use_https);
                tvcfg_list = new List<TvWallCfg>();
                if (tvcfg_req.ParseXmlToConfigData(tvcfg_list) != 0)
                {
                    return;
                }
                load_cms_view_from_server();
            }

            btn_add_Click(sender, e);
            update_listview_items();
            gbox_info.IsEnabled = false;
        }

        /// <summary>
        /// Returns the Id of the first view with that name, or 0 for a null or unknown name.
        /// Duplicate view names therefore always resolve to the first one.
        /// </summary>
        private int get_view_id_by_name(string selected_name)
        {
            if (cms_view_list == null)
            {
                return 0;
            }
            foreach(CMS_View v in cms_view_list)
            {
                if(selected_name == v.ViewName)
                {
                    return v.Id;
                }
            }
            return 0;
        }
        /// <summary>
        /// Same as get_view_id_by_name, matching device Alias and returning NvrId, or 0.
        /// </summary>
        private int get_dev_id_by_name(string selected_name)
        {
            if (CmsSetupCtl.dev_list == null)
            {
                return 0;
            }
            foreach(CMS_Device dev in CmsSetupCtl.dev_list)
            {
                if (selected_name == dev.Alias)
                {
                    return dev.NvrId;
                }
            }
            return 0;
        }
        /// <summary>
        /// Index -1 creates a new entry; otherwise the selected entry is edited. Both port boxes
        /// must parse as integers or nothing changes. The saved values go to the server (added or
        /// saved by index) or, in local mode, to the file, followed by a direct push of page data
        /// to the TV wall. The event-type sync and a full refresh follow in both modes.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            int selected_no = listView_tv.SelectedIndex;

            if (tvcfg_list == null || selected_no >= tvcfg_list.Count)
            {
                return;
            }

            TvWallCfg tv;

            if (selected_no == -1)
            {
                tv = new TvWallCfg();
            }
            else
            {
                // tv is the same object held in tvcfg_list, so the edits below change that entry
                // in place. Local mode relies on this when it saves the whole list.
                tv = tvcfg_list[selected_no];
            }
            int web_port, streaming_port;
            if (!int.TryParse(tbox_web_port.Text, out web_port) || !int.TryParse(tbox_streaming_port.Text, out streaming_port))
            {
                return;
            }
            TvWallCfg old_tvcfg = new TvWallCfg();
            // Snapshot taken before the edits, so the sync can see the entry's previous type. For
            // a new entry it is a default TvWallCfg, not null, so the sync takes its update path.
            tv.CopyTo(old_tvcfg);


            tv.enable = 1;
            tv.name = tbox_name.Text;
            tv.ip = tbox_ip.Text;

            tv.web_port = web_port;
            tv.streaming_port = streaming_port;

            if (rad_type_view.IsChecked == true)
            {
                string selected_name = cbox_type.SelectedValue as string;
                tv.view_group_type = 2;
                tv.view_group_id0 = get_view_id_by_name(selected_name);

                // cbox_type1 supplies the second id. A null selection resolves to 0 through the
                // name lookups.
                selected_name = cbox_type1.SelectedValue as string;
                tv.view_group_id1 = get_view_id_by_name(selected_name);

            }
            else if (rad_type_device.IsChecked == true)
            {
                string selected_name = cbox_type.SelectedValue as string;
                tv.view_group_type = 1;
                tv.view_group_id0 = get_dev_id_by_name(selected_name);

                selected_name = cbox_type1.SelectedValue as string;
                tv.view_group_id1 = get_dev_id_by_name(selected_name);
            }
            else if (rad_type_event.IsChecked == true)
            {
                tv.view_group_type = 3;
                tv.view_group_id0 = 0;

                tv.view_group_id1 = 0;
            }
            else
            {
                tv.view_group_type = 0;
            }
            if (cbox_split_mode.SelectedIndex == -1)
            {
                // With no split selected, index 4 is used, which stores 16.
                tv.split = layout_type_value[4];
            }
            else
            {
                tv.split = layout_type_value[cbox_split_mode.SelectedIndex];
            }
            // A null SelectedValue converts to 0, which gives a dwell time of 0.
            int switch_t = Convert.ToInt32(cbox_switch_time.SelectedValue);

            tv.dwell_time = switch_t;

            if (global_vars.CMS_SERVER)
            {
                CGIRequest tvcfg_req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "tvwall.cgi", global_vars.use_https);

                if (selected_no == -1)
                {
                    tvcfg_req.AddTvCfg(tv);
                }
                else
                {
                    tvcfg_req.SaveConfigData(selected_no, tv);
                }
            }
            else
            {
                // The check at the top already rules out indexes past the end, so only new entries
                // are appended here.
                if (selected_no == -1 || selected_no >= tvcfg_list.Count)
                {
                    tvcfg_list.Add(tv);
                }
                tvwall.SaveConfig(tvcfg_list);

                // The wait cursor covers the synchronous network calls made to the TV wall on the
                // UI thread.
                Mouse.OverrideCursor = Cursors.Wait;
                set_tvcfg_cfg_to_TvWall(tv);
                Mouse.OverrideCursor = null;
            }
            sync_event_tvwall_cfg_to_nvr(old_tvcfg, tv);
            btn_cancel_Click(null, null);
        }

        /// <summary>
        /// Mirrors event-type entries to every device through tvwall.cgi, using one worker thread
        /// per device; the threads are not joined and their results are not checked. With both
        /// arguments null it deletes every entry on each device. If the new entry is type 3, it
        /// sends an update when old_tvcfg is non-null and a delete otherwise. If only the old entry
        /// was type 3, it sends a delete. Delete callers pass null as old_tvcfg.
        /// </summary>
        private void sync_event_tvwall_cfg_to_nvr(TvWallCfg old_tvcfg, TvWallCfg tv)
        {
            List<CMS_Device> cms_dev_list;
            cms_dev_list = CmsSetupCtl.dev_list;
            if (cms_dev_list == null || cms_dev_list.Count == 0)
            {
                return;
            }

            if (old_tvcfg == null && tv == null)
            {
                /* delete all */
                foreach (CMS_Device nvr in cms_dev_list)
                {
                    SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();

                    string login_pass = global_vars.CMS_SERVER ? crypto.ap_decrypt(nvr.LoginPass + ":" + nvr.LoginPass) : nvr.LoginPass;

                    CGIRequest tvcgi = new CGIRequest(nvr.IPAddress, (int)nvr.HttpPort, (int)nvr.HttpsPort, nvr.LoginUser, login_pass, "tvwall.cgi", nvr.UseSSL == 1 ? true : false);

                    // tvcgi is declared inside the loop body, so each lambda captures its own
                    // instance and each thread targets its own device.
                    Thread th = new Thread(new ThreadStart(() =>
                    {
                        tvcgi.DeleteAllTvCfg();
                    }));
                    th.Start();

                }
            }

            // When both arguments are null, this and the following branch are both false, so
            // delete-all ends after the loop above.
            if (tv != null && tv.view_group_type == 3)
            {
                /* Event sync to NVR */
                foreach (CMS_Device nvr in cms_dev_list)
                {

                    SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();

                    string login_pass = global_vars.CMS_SERVER ? crypto.ap_decrypt(nvr.LoginPass + ":" + nvr.LoginPass) : nvr.LoginPass;

                    CGIRequest tvcgi = new CGIRequest(nvr.IPAddress, (int)nvr.HttpPort, (int)nvr.HttpsPort, nvr.LoginUser, login_pass, "tvwall.cgi", nvr.UseSSL == 1 ? true : false);

                    System.Threading.Thread th;
                    if(old_tvcfg != null)
                    {
                        th = new Thread(new ThreadStart(() =>
                        {
                            tvcgi.UpdateTvCfg(tv);
                        }));
                    }
                    else
                    {
                        th = new Thread(new ThreadStart(() =>
                        {
                            tvcgi.DeleteTvCfg(tv);
                        }));
                    }
                    
                    th.Start();
                }
            }
            else if(old_tvcfg != null && old_tvcfg.view_group_type == 3)
            {
                /* delete tv */

                foreach (CMS_Device nvr in cms_dev_list)
                {

                    SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();

                    string login_pass = global_vars.CMS_SERVER ? crypto.ap_decrypt(nvr.LoginPass + ":" + nvr.LoginPass) : nvr.LoginPass;

                    CGIRequest tvcgi = new CGIRequest(nvr.IPAddress, (int)nvr.HttpPort, (int)nvr.HttpsPort, nvr.LoginUser, login_pass, "tvwall.cgi", nvr.UseSSL == 1 ? true : false);

                    var th = new Thread(new ThreadStart(() =>
                    {
                        tvcgi.DeleteTvCfg(tv);
                    }));
                    th.Start();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation using localized strings. Server mode deletes by index on the
        /// server and syncs using the entry still held in the local list, which btn_cancel_Click
        /// then reloads. Local mode removes the entry, rewrites the file and syncs. An out-of-range
        /// or empty selection still ends in a refresh.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(FindResource("Delete the selected device, are you sure ?") as string, FindResource("Delete Device") as string, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            int selected_no = listView_tv.SelectedIndex;

            if (global_vars.CMS_SERVER)
            {
                if (selected_no != -1 && selected_no < tvcfg_list.Count)
                {
                    CGIRequest tvcfg_req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "tvwall.cgi", global_vars.use_https);
                    tvcfg_req.DeleteTvCfg(selected_no);
                    TvWallCfg tmp = tvcfg_list[selected_no];
                    sync_event_tvwall_cfg_to_nvr(null, tmp);
                }
            }
            else if (selected_no != -1 && selected_no < tvcfg_list.Count)
            {
                TvWallCfg tv = tvcfg_list[selected_no];

                tvcfg_list.RemoveAt(selected_no);
                tvwall.SaveConfig(tvcfg_list);
                sync_event_tvwall_cfg_to_nvr(null, tv);
            }
            btn_cancel_Click(null, null);
        }

        /// <summary>
        /// After confirmation, removes every entry from the server or the local file, then clears
        /// event entries on all devices before refreshing.
        /// </summary>
        private void btn_deleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(FindResource("Delete all the device, are you sure ?") as string, FindResource("Delete Device") as string, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }


            if (global_vars.CMS_SERVER)
            {
                CGIRequest tvcfg_req = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "tvwall.cgi", global_vars.use_https);
                tvcfg_req.DeleteAllTvCfg();
            }
            else
            {
                tvcfg_list.Clear();
                // Passes null rather than the now-empty list to SaveConfig.
                tvwall.SaveConfig(null);
            }
            sync_event_tvwall_cfg_to_nvr(null, null);

            btn_cancel_Click(null, null);
        }

        /// <summary>
        /// Copies address, web port and MAC from a search result and sets the name. The port text
        /// goes through Convert.ToInt32, which throws on non-numeric text.
        /// </summary>
        private void copy_probe_tv_data(TvWallCfg tv, SetupWizard.NVRList data,  string name)
        {
            tv.ip = data.IP;
            tv.web_port = Convert.ToInt32(data.port);
            tv.MAC = data.MAC;
            tv.name = name;
        }

        /// <summary>
        /// Matches only by IP and returns the first matching index, or -1 when the list is null,
        /// empty or has no match.
        /// </summary>
        private int check_tv_config_existed(SetupWizard.NVRList data)
        {
            if (tvcfg_list == null || tvcfg_list.Count == 0)
            {
                return -1;
            }
            int i = 0;
            foreach (TvWallCfg tv in tvcfg_list)
            {
                if (tv.ip == data.IP)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Opens the search dialog and, on OK, goes through the selected results. A result with a
        /// known IP updates that entry's address, port and MAC, keeping its name or using "TV" plus
        /// its position when the name is blank. An unknown IP creates an entry with dwell 30.
        /// Server mode sends each change at once. Local mode appends new entries together and saves
        /// the file once, including in-place updates.
        /// </summary>
        private void btn_auto_search_Click(object sender, RoutedEventArgs e)
        {
            TVWallAutoSearch win_auto_search_tv = new TVWallAutoSearch();
            bool? iAutoSearchResult = win_auto_search_tv.ShowDialog();
            if (iAutoSearchResult == null)     return;

            if (iAutoSearchResult == true)
            {
                if(SetupWizard.global.tv_list == null || SetupWizard.global.tv_list.Count == 0)
                {
                    return;
                }

                CGIRequest tvcgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "tvwall.cgi", global_vars.use_https);

                int add_num = 0;
                List<TvWallCfg> new_tvs = new List<TvWallCfg>();

                foreach (SetupWizard.NVRList tmp in SetupWizard.global.tv_list)
                {
                    if (tmp.select == true)
                    {
                        int s = check_tv_config_existed(tmp);
                        if (s == -1)
                        {
                            /* No tv config */
                            TvWallCfg tv = new TvWallCfg();
                            add_num++;
                            // add_num is raised before the name is built, so numbering continues
                            // after the existing count. Example: 3 entries plus two new results
                            // give TV4 and TV5. In server mode tvcfg_list does not grow inside the
                            // loop, and add_num alone keeps the names distinct.
                            var name = "TV" + (tvcfg_list.Count + add_num);
                            copy_probe_tv_data(tv, tmp, name);
                            tv.dwell_time = 30;
                            if (global_vars.CMS_SERVER)
                            {
                                tvcgi.AddTvCfg(tv);
                            }
                            else
                            {
                                new_tvs.Add(tv);
                            }
                        }
                        else
                        {
                            /* Modify */
                            TvWallCfg tv = tvcfg_list[s];
                            var name = "";

                            if (tv.name == "")
                            {
                                name = "TV" + (s + 1);
                            }
                            else
                            {
                                name = tv.name;
                            }
                            copy_probe_tv_data(tv, tmp, name);
                            if (global_vars.CMS_SERVER)
                            {
                                // The entry was updated in place by copy_probe_tv_data, so
                                // tvcfg_list[s] already holds the new values.
                                tvcgi.SaveConfigData(s, tvcfg_list[s]);
                            }
                        }
                    }
                }
                if (!global_vars.CMS_SERVER)
                {
                    tvcfg_list.AddRange(new_tvs);
                    tvwall.SaveConfig(tvcfg_list);
                }
                btn_cancel_Click(null, null);
            }

        }

        /// <summary>
        /// Opens the remote-control dialog for the selected entry, passing its view (type 2) or
        /// device (type 1) when one matches. The window is kept in win_tv while the modal dialog
        /// runs, so a camera-name fetch that finishes meanwhile can refresh its tree. A null or
        /// true result clears win_tv.
        /// </summary>
        private void btn_remote_control_Click(object sender, RoutedEventArgs e)
        {
            TV_RemoteCtl win_tv_new = new TV_RemoteCtl();

            int selected = listView_tv.SelectedIndex;
            if(selected == -1)
            {
                return;
            }
            win_tv_new.tv = tvcfg_list[selected];

            if (win_tv_new.tv.view_group_type == 2)
            {
                if (cms_view_list != null)
                {
                    foreach (CMS_View t in cms_view_list)
                    {
                        if (t.Id == win_tv_new.tv.view_group_id0)
                        {
                            win_tv_new.view = t;
                            break;
                        }
                    }
                }
            }
            else if (win_tv_new.tv.view_group_type == 1)
            {
                if(CmsSetupCtl.dev_list != null)
                {
                    foreach (CMS_Device _dev in CmsSetupCtl.dev_list)
                    {
                        if (_dev.NvrId == win_tv_new.tv.view_group_id0)
                        {
                            win_tv_new.nvr = _dev;
                            break;
                        }
                    }
                }
            }

            win_tv = win_tv_new;

            bool? iTVSettingResult = win_tv.ShowDialog();

            if (iTVSettingResult == null)
            {
                win_tv = null;
            }
            else if (iTVSettingResult == true)
            {
                
                win_tv = null;
            }
        }

        /// <summary>
        /// After confirmation, sends a GET to the TV wall's sysmng.cgi with name, password,
        /// action=reboot and the current language as query parameters. Opening and closing the
        /// response stream is enough to send the request, and the body is not read. A WebException
        /// shows its message and skips the success notice; other exceptions are not caught here.
        /// </summary>
        private void btn_reboot_Click(object sender, RoutedEventArgs e)
        {
            int selected = listView_tv.SelectedIndex;

            if (selected == -1)
            {
                return;
            }

            TvWallCfg tvcfg = tvcfg_list[selected];

            if(System.Windows.MessageBox.Show(FindResource("System is going to reboot, are you sure?") as string,
                FindResource("System Reboot") as string,
                System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            WebClient req = new WebClient();

            string strURL = "http://" + tvcfg.ip + ":" + tvcfg.web_port.ToString() + "/cgi-bin/sysmng.cgi";
            NameValueCollection nameValueCollection = new NameValueCollection();
            nameValueCollection.Add("name", "admin");
            nameValueCollection.Add("passwd", "___XXX");
            nameValueCollection.Add("action", "reboot");
            nameValueCollection.Add("lang", global_vars.lang);
            req.QueryString = nameValueCollection;
            try
            {
                using (Stream s = req.OpenRead(strURL))
                {
                    s.Close();
                }
            }
            catch (WebException t)
            {
                HttpWebResponse t2 = (HttpWebResponse)t.Response;
                System.Windows.MessageBox.Show(t.Message);
                return;
            }

            System.Windows.MessageBox.Show(FindResource("System is rebooting now!") as string);
        }

        /// <summary>
        /// Same request as btn_reboot_Click with action=shutdown, including the confirmation, the
        /// error display and the success notice.
        /// </summary>
        private void btn_shutdown_Click(object sender, RoutedEventArgs e)
        {
            int selected = listView_tv.SelectedIndex;

            if (selected == -1)
            {
                return;
            }

            TvWallCfg tvcfg = tvcfg_list[selected];
            if (System.Windows.MessageBox.Show(FindResource("System is going to shutdown, are you sure?") as string,
                FindResource("System Shutdown") as string,
                System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
                {
                return;
            }

            WebClient req = new WebClient();

            string strURL = "http://" + tvcfg.ip + ":" + tvcfg.web_port.ToString() + "/cgi-bin/sysmng.cgi";
            NameValueCollection nameValueCollection = new NameValueCollection();
            nameValueCollection.Add("name", "admin");
            nameValueCollection.Add("passwd", "___XXX");
            nameValueCollection.Add("action", "shutdown");
            nameValueCollection.Add("lang", global_vars.lang);
            req.QueryString = nameValueCollection;
            try
            {
                using (Stream s = req.OpenRead(strURL))
                {
                    s.Close();
                }
            }
            catch (WebException t)
            {
                HttpWebResponse t2 = (HttpWebResponse)t.Response;
                System.Windows.MessageBox.Show(t.Message);
                return;
            }

            System.Windows.MessageBox.Show(FindResource("System is Shutdown now!") as string);
        }

        /// <summary>
        /// Event mode disables the selectors and sets the dwell time to 0. btn_apply_Click still
        /// reads the disabled combos, so an event entry is saved with dwell 0 and the split
        /// currently selected.
        /// </summary>
        private void rad_type_event_Checked(object sender, RoutedEventArgs e)
        {
            cbox_type.IsEnabled = false;
            cbox_type1.IsEnabled = false;
            cbox_split_mode.IsEnabled = false;
            cbox_switch_time.IsEnabled = false;
            cbox_switch_time.SelectedValue = 0;
        }

    }
}
