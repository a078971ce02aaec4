/*
 * Drives a WPF page for managing accounts: it lists users, edits a selected or new user's group,
 * feature permissions and per-device access, and writes the result through cms_account.cgi
 * requests when global_vars.CMS_SERVER is set or to a local SQLite store otherwise. User rows live
 * in user_list, and list_user, cbox_account and the edit handlers all index that same list by
 * position, so its order must stay in step with those controls. Device access is a tree of device,
 * category (Camera, Din, Dout) and numbered element checkboxes whose Checked handlers cascade
 * downward, and saving walks that tree back into per-device bitmasks. Feature permissions are an
 * integer bitmask mapped to checkboxes in both directions. Page_Loaded does one-time setup, then
 * rebuilds the list and tree on every load.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Linq;
using SetupHelperDll;
using TalvaTor;
using System.IO;
using System.Reflection;

namespace CmsSetupUI
{
    /// <summary>
    /// Account_Page.xaml 的互動邏輯
    /// </summary>
    public partial class Account_Page : Page
    {
        /// <summary>
        /// Row model added to list_user; idx is the 1-based display number, and the count fields
        /// are totals of selected elements taken from the user's device lists, not device
        /// capacities.
        /// </summary>
        private class UserListData
        {
            public int idx { get; set; }
            public string name { get; set; }
            public string user_type { get; set; }
            public int dev_num { get; set; }
            public int cam_num { get; set; }
            public int di_num { get; set; }
            public int do_num { get; set; }
            public string domain { get; set; }
        }

        private class ChkDataBinding
        {
            public bool select { get; set; }
        }

        /// <summary>
        /// Icon file names appended to a pack URI under the component's images folder when tree
        /// nodes are built.
        /// </summary>
        public const string DEVICE_ICON_FILE = "tree_NVR.png";
        public const string CAMERA_ICON_FILE = "tree_cam7.png";
        public const string DIN_ICON_FILE = "tree_di.png";
        public const string DOUT_ICON_FILE = "tree_dout.png";
        /// <summary>
        /// Selects which element count, list or icon a tree or mask helper works on.
        /// </summary>
        public enum TYPE_DEV_ELEMENT
        {
            TYPE_DEVICE,
            TYPE_CAMERA,
            TYPE_DIN,
            TYPE_DOUT
        }

        private enum MODE_ACTION
        {
            ACTION_ADD,
            ACTION_MODIFY
        }
        /// <summary>
        /// Set to ACTION_ADD by the add button and to ACTION_MODIFY by selecting a user or pressing
        /// modify; btn_user_apply_Click reads it to choose between creating and updating.
        /// </summary>
        private MODE_ACTION action;

        /// <summary>
        /// Guards the one-time setup in Page_Loaded, because a page's Loaded event can fire again
        /// each time it re-enters the visual tree.
        /// </summary>
        private bool PAGE_LOADED = false;
        /// <summary>
        /// Created only in local mode (CMS_SERVER false); the server-mode paths never touch it.
        /// </summary>
        private SolrevexVideoSQLiteHelper sql;
        /// <summary>
        /// Current users in display order; list_user and cbox_account are filled from it in the
        /// same order, so their SelectedIndex values index it directly. refresh_ui_list_user
        /// removes entries from this very list.
        /// </summary>
        private List<CMS_User> user_list;
        /// <summary>
        /// Devices used to build the authorization tree; the select-all handlers do nothing while
        /// it is null or empty.
        /// </summary>
        private List<CMS_Device> dev_list;
        private string pbox_pass_old;

        /// <summary>
        /// Holds the same list object as user_list after each load, so filtering or refilling
        /// user_list is seen through it too.
        /// </summary>
        public static List<CMS_User> cms_user_list = null;

        public Account_Page()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears name and password, falls back to the User group and clears every device checkbox
        /// through reset_ui_auth.
        /// </summary>
        private void ui_reset_user_info()
        {
            tbox_user_name.Text = "";
            pbox_user_passwd.Password = "";
            rad_user.IsChecked = true;
            reset_ui_auth();
        }

        private void set_lang_dictionary(string lang)
        {
            // Every key passed to FindResource on this page, such as the message texts, must exist
            // in the loaded file; a lang of "en" would load /CmsSetupUI;component/Lang/en.xaml.
            ResourceDictionary dict = System.Windows.Application.LoadComponent(new Uri("/CmsSetupUI;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            // Clearing first means the page holds one language dictionary at a time, so strings
            // from an earlier language cannot linger.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Sets the checkbox in a node's header panel; on a device or category node this fires its
        /// Checked or Unchecked handler, which cascades to the children, but WPF raises those
        /// events only when the state really changes.
        /// </summary>
        private void check_ui_dev_checkbox(TreeViewItem node, bool is_checked)
        {
            StackPanel sp = node.Header as StackPanel;
            foreach (UIElement ele in sp.Children)
            {
                if (ele is CheckBox)
                {
                    CheckBox chk = ele as CheckBox;
                    chk.IsChecked = is_checked;
                }
            }
        }

        /// <summary>
        /// Takes a grid node (the single child under a category), whose header is a panel of row
        /// panels, and sets every numbered checkbox in every row.
        /// </summary>
        private void check_ui_dev_element_checkbox(TreeViewItem node, bool is_checked)
        {
            StackPanel sp = node.Header as StackPanel;
            foreach (UIElement ele in sp.Children)
            {
                if (ele is StackPanel)
                {
                    StackPanel sp_ele = ele as StackPanel;
                    
                    foreach (UIElement cb_ele in sp_ele.Children)
                    {
                        if (cb_ele is CheckBox)
                        {
                            CheckBox cb = cb_ele as CheckBox;
                            cb.IsChecked = is_checked;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ticks a category's own checkbox when the id list has entries and unticks it when the
        /// list is empty; a null list leaves it alone.
        /// </summary>
        private void check_ui_dev_element_all_checkbox(TreeViewItem node, List<Int16> id_list)
        {
            if (id_list == null) return;
            StackPanel sp = node.Header as StackPanel;
            foreach (UIElement ele in sp.Children)
            {
                if (ele is CheckBox)
                {
                    CheckBox chk = ele as CheckBox;
                    chk.IsChecked = id_list.Count > 0;
                }
            }
        }

        /// <summary>
        /// Finds the category child of a device node whose Tag equals tag (Camera, Din or Dout) and
        /// sets its checkbox, which cascades to its numbered boxes; a device without that category
        /// is left unchanged.
        /// </summary>
        private void check_ui_dev_element_checkbox(TreeViewItem node, string tag, bool is_checked)
        {
            foreach (TreeViewItem item in node.Items)
            {
                if (item.Tag.ToString() == tag)
                {
                    check_ui_dev_checkbox(item, is_checked);
                    return;
                }
                
            }

        }

        /// <summary>
        /// Restores one category to a saved id list. The category checkbox is set first, which, if
        /// it was unticked, ticks every numbered box through its Checked handler; the loop then
        /// unticks each box and re-ticks only the listed ids, so these two steps must run in this
        /// order.
        /// </summary>
        private void check_ui_dev_element_checkboxes(TreeViewItem node, List<Int16> id_list, string tag)
        {
            foreach (TreeViewItem item in node.Items)
            {
                if (item.Tag.ToString() == tag)
                {
                    check_ui_dev_element_all_checkbox(item, id_list);
                    // The grid node is always the first and only child of a category node, as
                    // tree_dev_auth_add_node builds it.
                    TreeViewItem sub_item = item.Items[0] as TreeViewItem;
                    StackPanel sp = sub_item.Header as StackPanel;
                    foreach (UIElement ele in sp.Children)
                    {
                        if (ele is StackPanel)
                        {
                            StackPanel sp_ele = ele as StackPanel;
                            foreach (UIElement chk in sp_ele.Children)
                            {
                                if (chk is CheckBox)
                                {
                                    CheckBox ch = chk as CheckBox;
                                    ch.IsChecked = false;
                                    foreach (Int16 id in id_list)
                                    {
                                        // Ids are zero-based while labels are one-based two-digit
                                        // strings: id 4 matches the box labelled 05, since
                                        // Convert.ToInt16 parses "05" as 5.
                                        if ((id + 1) == Convert.ToInt16(ch.Content))
                                        {
                                            ch.IsChecked = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Collapses every category node and empties its grid rows while keeping the category and
        /// grid nodes; node_item_add_checkboxes only refills a grid whose panel is empty, such as
        /// one cleared here.
        /// </summary>
        private void remove_ui_dev_auth_checkboxes()
        {
            foreach (TreeViewItem item in tree_dev_auth.Items)
            {
                if (item.Items == null || item.Items.Count == 0) continue;
                foreach (TreeViewItem tvi in item.Items)
                {
                    if (tvi.IsExpanded) tvi.IsExpanded = false;
                    if (tvi.Items == null || tvi.Items.Count == 0) continue;
                    TreeViewItem tvi_item = tvi.Items[0] as TreeViewItem;
                    StackPanel sp = tvi_item.Header as StackPanel;
                    if (sp == null) continue; ;
                    sp.Children.Clear();
                }
            }

        }

        // 將設備的授權由CMS_Device傳入
        private void update_ui_dev_auth(CMS_Device dev)
        {
            if (dev == null) return;

            foreach (TreeViewItem node in tree_dev_auth.Items)
            {
                // Tree nodes are tagged with the NvrId string, so matching is by text; a saved
                // device with no matching node changes nothing.
                if (node.Tag.ToString() != dev.NvrId.ToString()) continue;
                // Ticking the device checkbox first fires dev_chk_Checked, which ticks every
                // category and so every element; the three category steps below then narrow each
                // category to its saved ids or clear it.
                if ((dev.ChannelList != null && dev.ChannelList.Count > 0)
                    || (dev.DinList != null && dev.DinList.Count > 0)
                    || (dev.DoutList != null && dev.DoutList.Count > 0))
                    check_ui_dev_checkbox(node, true);

                // CH
                if (dev.ChannelList != null && dev.ChannelList.Count > 0)
                    check_ui_dev_element_checkboxes(node, dev.ChannelList, "Camera");
                else check_ui_dev_element_checkbox(node, "Camera", false);
                // DIN
                if (dev.DinList != null && dev.DinList.Count > 0)
                    check_ui_dev_element_checkboxes(node, dev.DinList, "Din");
                else check_ui_dev_element_checkbox(node, "Din", false);
                // DOUT
                if (dev.DoutList != null && dev.DoutList.Count > 0)
                    check_ui_dev_element_checkboxes(node, dev.DoutList, "Dout");
                else check_ui_dev_element_checkbox(node, "Dout", false);
            }
        }

        /// <summary>
        /// Clears the whole tree first so devices missing from the list end up unticked, then
        /// applies each device in turn. Here dev_list is the parameter, a user's own device list,
        /// not the field.
        /// </summary>
        private void update_ui_auth(List<CMS_Device> dev_list)
        {
            reset_ui_auth();

            if (dev_list == null || dev_list.Count == 0) return;

            foreach (var dev in dev_list)
            {
                update_ui_dev_auth(dev);
            }
        }

        /// <summary>
        /// Two paths lead to the same unticked tree: if select-all is ticked, unticking it fires
        /// chk_select_all_Unchecked, which unticks every device; otherwise the devices are unticked
        /// directly. Unticking a device cascades to its categories and elements.
        /// </summary>
        private void reset_ui_auth()
        {
            // check select_all
            if (chk_select_all.IsChecked == true)
            {
                chk_select_all.IsChecked = false;
            }
            else
            {
                foreach (TreeViewItem node in tree_dev_auth.Items)
                {
                    check_ui_dev_checkbox(node, false);
                }
            }
            // foldup all

            if (tree_dev_auth.Items == null || tree_dev_auth.Items.Count == 0) return;
            // Collapses only the top-level device nodes; category nodes keep their own expanded
            // state.
            foreach (TreeViewItem node in tree_dev_auth.Items)
            {
                node.IsExpanded = false;
            }

        }

        /// <summary>
        /// An out-of-range index, including -1 from a cleared selection, leaves the fields
        /// unchanged.
        /// </summary>
        private void update_ui_user_info(int idx)
        {
            if (idx < 0 || idx >= user_list.Count()) return;
            var u = user_list[idx];

            tbox_user_name.Text = u.User;
            // The stored password goes into the box unchanged, so an untouched box sends the same
            // value back on apply.
            pbox_user_passwd.Password = u.Password;
            pbox_pass_old = u.Password; // for comparing if cms_login_pass has changed
            update_ui_auth(u.Device);
        }

        /// <summary>
        /// Known group names are tried first, with three spellings accepted for admin; only a group
        /// outside these falls back to the name prefix, where a name starting with Administrator@
        /// or Guest@ picks admin or guest, and anything else becomes User.
        /// </summary>
        private void set_ui_user_group_rad(CMS_User user)
        {
            if ((user.Group == "Admin") || (user.Group == "admin") || (user.Group == "Administrator"))
            {
                rad_admin.IsChecked = true;
                return;
            }

            if (user.Group == "Power")
            {
                rad_power.IsChecked = true;
                return;
            }

            if (user.Group == "User")
            {
                rad_user.IsChecked = true;
                return;
            }

            if (user.Group == "Guest")
            {
                rad_guest.IsChecked = true;
                return;
            }

            // FOR AD
            if (user.User.IndexOf("Administrator@") == 0)
            {
                rad_admin.IsChecked = true;
                return;
            }
            if (user.User.IndexOf("Guest@") == 0)
            {
                rad_guest.IsChecked = true;
                return;
            }
            rad_user.IsChecked = true;
        }

        /// <summary>
        /// Sets every CheckBox that SetupUI.ui_utility.FindChildren returns for grid_auth;
        /// check_auth_checkboxes(int) uses this to clear them all at once.
        /// </summary>
        private void check_auth_checkboxes(bool value)
        {
            foreach (var control in SetupUI.ui_utility.FindChildren<CheckBox>(grid_auth))
            {
                if (control != null)
                    control.IsChecked = value;
            }
        }

        /// <summary>
        /// Enables each permission checkbox only when the chosen group's ceiling mask has its bit.
        /// The masks grow by group: guest 255 (bits 0-7), user 511 (bits 0-8), power 131071 (bits
        /// 0-16) and admin 0x3FFFF (bits 0-17). For user, 511 contains 32, 64, 128 and 256, so live
        /// monitor, playback, setup and change password stay enabled while export backup (2048),
        /// change config (1024), PTZ, DIO and emap are disabled.
        /// </summary>
        private void enable_default_auth_checkboxes()
        {
            int auth = 0x3FFFF; // admin
            if (rad_power.IsChecked == true)
                auth = (1 << 17) - 1;
            else if (rad_user.IsChecked == true)
                auth = (1 << 9) - 1;
            else if (rad_guest.IsChecked == true)
                auth = (1 << 8) - 1;
            chk_live_monitor.IsEnabled = (auth & 32) == 0 ? false : true;
            chk_playback.IsEnabled = (auth & 64) == 0 ? false : true;
            chk_export_backup.IsEnabled = (auth & 2048) == 0 ? false : true;
            chk_ptz.IsEnabled = (auth & 8192) == 0 ? false : true;
            chk_dio.IsEnabled = (auth & 16384) == 0 ? false : true;
            chk_change_passwd.IsEnabled = (auth & 256) == 0 ? false : true;
            chk_emap.IsEnabled = (auth & 32768) == 0 ? false : true;
            chk_setup.IsEnabled = (auth & 128) == 0 ? false : true;
            chk_change_config.IsEnabled = (auth & 1024) == 0 ? false : true;
        }

        /// <summary>
        /// Maps a stored mask onto the checkboxes. Several tests use two-bit masks, and either bit
        /// is enough: 34 is 2+32, 68 is 4+64, 6144 is 2048+4096, 1536 is 512+1024 and 136 is 8+128.
        /// The five features in the first block are read only when a live-monitor bit is set;
        /// otherwise every checkbox is cleared and just change password, emap and setup are set
        /// again.
        /// </summary>
        private void check_auth_checkboxes(int auth)
        {
            // Example with guest 255: 34, 68 and 136 match, so live monitor, playback and setup
            // are ticked, while export backup, change config, PTZ, DIO, change password and emap
            // are not.
            if ((auth & 34) != 0)
            {
                chk_live_monitor.IsChecked = true;
                if ((auth & 68) != 0) chk_playback.IsChecked = true; else chk_playback.IsChecked = false;
                if ((auth & 6144) != 0) chk_export_backup.IsChecked = true; else chk_export_backup.IsChecked = false;
                if ((auth & 1536) != 0) chk_change_config.IsChecked = true; else chk_change_config.IsChecked = false;
                if ((auth & 8192) != 0) chk_ptz.IsChecked = true; else chk_ptz.IsChecked = false;
                if ((auth & 16384) != 0) chk_dio.IsChecked = true; else chk_dio.IsChecked = false;
            }
            else
            {
                check_auth_checkboxes(false);
            }

            if ((auth & 256) != 0) chk_change_passwd.IsChecked = true; else chk_change_passwd.IsChecked = false;
            if ((auth & 32768) != 0) chk_emap.IsChecked = true; else chk_emap.IsChecked = false;
            if ((auth & 136) != 0) chk_setup.IsChecked = true; else chk_setup.IsChecked = false;
        }

        /// <summary>
        /// Loads the selected user into the editor and decides what the logged-in account may
        /// change. The copy-from toggle is reset first so a copy source picked for one user is not
        /// carried over to another.
        /// </summary>
        private void list_user_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btn_copy_from.IsChecked = false;
            cbox_account.Visibility = System.Windows.Visibility.Collapsed;

            int idx = list_user.SelectedIndex;
            if (idx == -1) return;
            // The first row can never be deleted.
            if (idx == 0) btn_user_delete.IsEnabled = false;
            else btn_user_delete.IsEnabled = true;

            action = MODE_ACTION.ACTION_MODIFY;
            gbox_user_info.IsEnabled = true;

            // Fills name, password and device tree before the group and permission controls below
            // are set.
            update_ui_user_info(idx);

            if (idx < 0 || idx >= user_list.Count()) return;

            CMS_User user = user_list[idx];

            // for AD login
            if (user.User.IndexOf("@") > 0) btn_user_apply.IsEnabled = false;
            else
            {
                // Apply is allowed when the logged-in account's control mask has bit 256 or the
                // account-operations panel was enabled at load; in local mode this is only
                // evaluated when an account is logged in with a nonzero cms_control_auth,
                // otherwise the button keeps its current state.
                if (global_vars.CMS_SERVER)
                {
                    btn_user_apply.IsEnabled = (CmsSetupCtl.control_auth & 256) != 0;
                    btn_user_apply.IsEnabled = btn_user_apply.IsEnabled || stpan_acc_ops.IsEnabled;
                }
                else if (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != 0)
                { 
                    btn_user_apply.IsEnabled = (CmsSetupCtl.cms_control_auth & 256) != 0;
                    btn_user_apply.IsEnabled = btn_user_apply.IsEnabled || stpan_acc_ops.IsEnabled;
                }
            }
            

            // no copy from if editing admin user
            if (user.User == "admin")
            {
                // The admin account's name, group, permissions and device access are locked
                // against pointer input, and its group is forced to admin.
                btn_copy_from.IsEnabled = false;
                stackPanel_rad.IsHitTestVisible = false;
                rad_admin.IsChecked = true;
                grid_device_auth.IsHitTestVisible = false;
                grid_auth.IsHitTestVisible = false;
                tbox_user_name.IsHitTestVisible = false;
            }
            // control (copy from record & dev auth & cam auth)
            else if (global_vars.CMS_SERVER ||
                (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != 0))
            {
                // no_has_auth is true when bit 512 or 1024 is set, and a nonzero cms_control_auth
                // replaces the control_auth result. Without those bits the editors become
                // read-only and every device is expanded so its access can still be viewed.
                bool no_has_auth = (CmsSetupCtl.control_auth & 1536) != 0;
                if (CmsSetupCtl.cms_control_auth != 0) no_has_auth = (CmsSetupCtl.cms_control_auth & 1536) != 0;
                btn_copy_from.IsEnabled = no_has_auth;
                rad_admin.IsChecked = false;
                stackPanel_rad.IsHitTestVisible = no_has_auth;
                grid_device_auth.IsHitTestVisible = no_has_auth;
                grid_auth.IsHitTestVisible = no_has_auth;
                // AD names, with an @ after the first character, keep the name box read-only
                // whatever the permission bits say.
                tbox_user_name.IsHitTestVisible = user.User.IndexOf("@") > 0 ? false : no_has_auth;

                if (!no_has_auth)
                {
                    foreach (TreeViewItem node in tree_dev_auth.Items)
                    {
                        node.IsExpanded = true;
                    }
                }
            }
            else
            {
                btn_copy_from.IsEnabled = true;
                stackPanel_rad.IsHitTestVisible = true;
                grid_device_auth.IsHitTestVisible = true;
                grid_auth.IsHitTestVisible = true;
                tbox_user_name.IsHitTestVisible = true;
            }

            // The group radio is set before the stored permissions, so the mask from user.Auth is
            // applied last and wins over any defaults a group change puts on the checkboxes.
            set_ui_user_group_rad(user);
            check_auth_checkboxes((int)user.Auth);
            
        }

        /// <summary>
        /// Asks for confirmation, then deletes by the user's Id. Both paths re-read the user list
        /// before the result is checked; a nonzero result shows an error and skips the list and
        /// editor refresh.
        /// </summary>
        private void btn_user_delete_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_user.SelectedIndex;
            if (idx == -1) return;
            int id = user_list[idx].Id;
            if (MessageBox.Show(this.FindResource("Do you want to delete the user?") as string, this.FindResource("Delete User") as string, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                int ret = 0;
                if (global_vars.CMS_SERVER)
                {
                    CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "cms_account.cgi", global_vars.use_https);
                    ret = cgi.deleteCmsUser(id);
                    load_user_list_from_cms_server();
                }
                else
                {
                    ret = sql.CMS_Del_User(id);
                    cms_user_list = user_list = sql.CMS_Lst_User();
                }
                
                if (ret != 0)
                {
                    MessageBox.Show(this.FindResource("User deleted with some errors!") as string);
                    return;
                }
                ui_user_list_reload();
            }
        }

        /// <summary>
        /// Collects each device's Id in list order; a null list gives null and an empty list an
        /// empty array.
        /// </summary>
        private int[] get_device_devs(List<CMS_Device> udev_list)
        {
            if (udev_list == null) return null;

            int dev_num = udev_list.Count;
            int[] dev_array = new int[dev_num];

            for (int i = 0; i < dev_num; i++)
            {
                dev_array[i] = udev_list[i].Id;
            }

            return dev_array;
        }

        // UI check mask for channel, din and dout
        private ulong[] get_device_mask(List<CMS_Device> udev_list, Account_Page.TYPE_DEV_ELEMENT type)
        {
            if (udev_list == null) return null;

            // One mask per device, in list order; each listed id sets bit id, so a DinList of {0,
            // 2} gives 1 | 4 = 5.
            ulong[] dev_mask_array = new ulong[udev_list.Count];
            int cnt = 0;
            foreach (CMS_Device dev in udev_list)
            {
                ulong dev_mask_value = 0;
                List<Int16> list;
                if (type == TYPE_DEV_ELEMENT.TYPE_DIN)
                    list = dev.DinList;
                else if (type == TYPE_DEV_ELEMENT.TYPE_CAMERA)
                    list = dev.ChannelList;
                else list = dev.DoutList;

                foreach (Int16 ch in list)
                {
                    dev_mask_value |= (UInt16)(1 << ch);
                }
                dev_mask_array[cnt] = dev_mask_value;
                cnt++;
            }


            return dev_mask_array;
        }

        // 將checkbox的check結果設定成mask
        private ulong get_mask_from_ui_checkboxes(TreeViewItem node)
        {
            // node is a grid node whose header holds row panels of up to 16 boxes, and each child
            // is cast to StackPanel to match those rows. idx keeps counting across rows, so box n
            // (label n+1) sets bit n: with boxes 01 and 03 ticked the mask is 1 | 4 = 5, and the
            // first box of the second row sets bit 16.
            StackPanel sp = node.Header as StackPanel;
            ulong mask = 0;
            int idx;
            idx = 0;
            foreach (var item1 in sp.Children)
            {
                StackPanel sp1 = (StackPanel)item1;
                foreach (UIElement ele in sp1.Children)
                {
                    if (ele is CheckBox)
                    {
                        CheckBox chk = ele as CheckBox;
                        if (chk.IsChecked == true)
                        {
                            mask |= (Convert.ToUInt64(1) << idx);
                        }
                        idx++;
                    }
                }
            }
            return mask;
        }

        // 將ui checkbox的結果轉換成mask
        private void get_ui_device_mask(ref int[] dev_array, ref ulong[] cam_array, ref ulong[] din_array, ref ulong[] dout_array)
        {
            // Walks every device node in tree order and builds four parallel arrays: the device id
            // from its Tag and one mask each for camera, DIN and DOUT. A category the device lacks
            // contributes 0, so position i of every array describes the same device.
            List<int> dev_arr = new List<int>();
            List<ulong> cam_arr = new List<ulong>();
            List<ulong> din_arr = new List<ulong>();
            List<ulong> dout_arr = new List<ulong>();

            // check devices
            foreach (TreeViewItem item in tree_dev_auth.Items)
            {
                bool ch_cond = false;
                bool din_cond = false;
                bool dout_cond = false;

                foreach (var sub_item in item.Items)
                {
                    
                    TreeViewItem sp = sub_item as TreeViewItem;
                    if (sp.Tag.ToString() == "Camera")
                    {
                        foreach (TreeViewItem subtree in sp.Items)
                        {

                            UInt64 mask = get_mask_from_ui_checkboxes(subtree);
                            cam_arr.Add(mask);
                            ch_cond = true;
                        }
                    }
                    else if (sp.Tag.ToString() == "Din")
                    {
                        foreach (TreeViewItem subtree in sp.Items)
                        {
                            UInt64 mask = get_mask_from_ui_checkboxes(subtree);
                            din_arr.Add(mask);
                            din_cond = true;
                        }
                    }
                    else if (sp.Tag.ToString() == "Dout")
                    {
                        foreach (TreeViewItem subtree in sp.Items)
                        {
                            UInt64 mask = get_mask_from_ui_checkboxes(subtree);
                            dout_arr.Add(mask);
                            dout_cond = true;
                        }
                    }
                }
                if (!ch_cond) cam_arr.Add(0);
                if (!din_cond) din_arr.Add(0);
                if (!dout_cond) dout_arr.Add(0);
                // The Tag holds the NvrId string set in tree_auth_add_device, so the ids saved
                // here are NvrIds.
                int dev_id = Convert.ToInt32(item.Tag.ToString());
                dev_arr.Add(dev_id);
            }
            if (dev_arr != null && dev_arr.Count > 0)
            {
                int s = dev_arr.Count;
                dev_array = new int[s];
                for (int i = 0; i < s; i++)
                {
                    dev_array[i] = dev_arr[i];
                }
            }
            else dev_array = new int[0];

            cam_array = cam_arr.ToArray();
            din_array = din_arr.ToArray();
            dout_array = dout_arr.ToArray();
        }

        /// <summary>
        /// Returns the group of the first ticked radio, with User as the fallback when none is
        /// ticked.
        /// </summary>
        private string get_ui_user_group_string()
        {
            if (rad_admin.IsChecked == true)
                return "Admin";
            if (rad_power.IsChecked == true)
                return "Power";
            if (rad_user.IsChecked == true)
                return "User";
            if (rad_guest.IsChecked == true)
                return "Guest";

            return "User";
        }

        /// <summary>
        /// Builds the permission mask from the checkboxes, always starting with bits 0 and 4 (17).
        /// Bits are set in pairs: ticking only live monitor and change password gives 17 | 34 | 256
        /// = 307. check_auth_checkboxes(int) reads the same pairs back.
        /// </summary>
        private int get_ui_control_auth()
        {
            int auth = 0;
            auth = 17;
            if (chk_live_monitor.IsChecked == true)
                auth |= 34;
            if (chk_playback.IsChecked == true)
                auth |= 68;
            if (chk_export_backup.IsChecked == true)
                auth |= 6144;
            if (chk_change_config.IsChecked == true)
                auth |= 1536;
            if (chk_ptz.IsChecked == true)
                auth |= 8192;
            if (chk_dio.IsChecked == true)
                auth |= 16384;
            if (chk_change_passwd.IsChecked == true)
                auth |= 256;
            if (chk_emap.IsChecked == true)
                auth |= 32768;
            if (chk_setup.IsChecked == true)
                auth |= 136;
            return auth;
        }

        /// <summary>
        /// Validates the name, builds the group and permission mask, then creates or updates
        /// according to action, through cms_account.cgi in server mode or the SQLite helper
        /// otherwise. A nonzero result shows a message and returns early, leaving the editor open;
        /// success reloads the list and disables the editor.
        /// </summary>
        private void btn_user_apply_Click(object sender, RoutedEventArgs e)
        {
            if (tbox_user_name.Text == "")
            {
                MessageBox.Show(this.FindResource("User name is empty!") as string);
                return;
            }

            int ret;
            string group_str = get_ui_user_group_string();
            int control_auth = get_ui_control_auth();
            if (global_vars.CMS_SERVER)
            {
                switch (action)
                {
                    case MODE_ACTION.ACTION_ADD:
                        {
                            int[] dev_array = null;
                            ulong[] cam_array = null;
                            ulong[] din_array = null;
                            ulong[] dout_array = null;

                            // exclude device that cam & din & dout are unchecked (mask=0)
                            List<int> dev_arr = new List<int>();
                            List<ulong> cam_arr = new List<ulong>();
                            List<ulong> din_arr = new List<ulong>();
                            List<ulong> dout_arr = new List<ulong>();
                            // Reads the whole tree, then keeps only devices with at least one
                            // nonzero mask, advancing cnt for every device so the four arrays stay
                            // aligned. Example: masks (0,0,0) for device 3 and (5,0,0) for device
                            // 7 leave just device 7 with camera mask 5.
                            get_ui_device_mask(ref dev_array, ref cam_array, ref din_array, ref dout_array);
                            int cnt = 0;
                            foreach (int id in dev_array)
                            {
                                if (cam_array[cnt] == 0 && din_array[cnt] == 0 && dout_array[cnt] == 0)
                                {
                                    cnt++;
                                    continue;
                                }
                                dev_arr.Add(id);
                                cam_arr.Add(cam_array[cnt]);
                                din_arr.Add(din_array[cnt]);
                                dout_arr.Add(dout_array[cnt]);
                                cnt++;
                            }
                            dev_array = dev_arr.ToArray();
                            cam_array = cam_arr.ToArray();
                            din_array = din_arr.ToArray();
                            dout_array = dout_arr.ToArray();

                            CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "cms_account.cgi", global_vars.use_https);
                            // Id 0 is passed for a new user.
                            ret = cgi.updateCmsUser(0, tbox_user_name.Text, pbox_user_passwd.Password, group_str,
                                control_auth, dev_array, cam_array, din_array, dout_array);
                            if (ret == 0)
                            {
                                load_user_list_from_cms_server();
                            }

                            if (ret != 0)
                            {
                                MessageBox.Show(this.FindResource("User added with some errors!") as string);
                                return;
                            }
                        }
                        break;
                    case MODE_ACTION.ACTION_MODIFY:
                        {
                            int idx = list_user.SelectedIndex;
                            if (idx == -1) return;
                            // list_user rows line up with user_list, so the selected index picks
                            // the user being edited.
                            CMS_User u = user_list[idx];
                            int id = u.Id;
                            int[] dev_array = null;
                            ulong[] cam_array = null;
                            ulong[] din_array = null;
                            ulong[] dout_array = null;

                            // exclude device that cam & din & dout are unchecked (mask=0)
                            List<int> dev_arr = new List<int>();
                            List<ulong> cam_arr = new List<ulong>();
                            List<ulong> din_arr = new List<ulong>();
                            List<ulong> dout_arr = new List<ulong>();
                            get_ui_device_mask(ref dev_array, ref cam_array, ref din_array, ref dout_array);
                            int cnt = 0;
                            foreach (int dev_id in dev_array)
                            {
                                if (cam_array[cnt] == 0 && din_array[cnt] == 0 && dout_array[cnt] == 0)
                                {
                                    cnt++;
                                    continue;
                                }
                                dev_arr.Add(dev_id);
                                cam_arr.Add(cam_array[cnt]);
                                din_arr.Add(din_array[cnt]);
                                dout_arr.Add(dout_array[cnt]);
                                cnt++;
                            }
                            dev_array = dev_arr.ToArray();
                            cam_array = cam_arr.ToArray();
                            din_array = din_arr.ToArray();
                            dout_array = dout_arr.ToArray();

                            CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "cms_account.cgi", global_vars.use_https);
                            ret = cgi.updateCmsUser(id, tbox_user_name.Text, pbox_user_passwd.Password, group_str,
                                control_auth, dev_array, cam_array, din_array, dout_array);
                            if (ret == 0)
                            {
                                // When the logged-in account changes its own password,
                                // global_vars.cms_login_pass is replaced so later requests built
                                // from it carry the new password.
                                if (global_vars.cms_login_user == tbox_user_name.Text)
                                {
                                    if (pbox_user_passwd.Password != pbox_pass_old) global_vars.cms_login_pass = pbox_user_passwd.Password;
                                }

                                load_user_list_from_cms_server();
                            }
                            
                        }
                        if (ret != 0)
                        {
                            MessageBox.Show(this.FindResource("User modified with some errors!") as string);
                            return;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (action)
                {
                    case MODE_ACTION.ACTION_ADD:
                        {
                            int[] dev_array = null;
                            ulong[] cam_array = null;
                            ulong[] din_array = null;
                            ulong[] dout_array = null;

                            // exclude device that cam & din & dout are unchecked (mask=0)
                            List<int> dev_arr = new List<int>();
                            List<ulong> cam_arr = new List<ulong>();
                            List<ulong> din_arr = new List<ulong>();
                            List<ulong> dout_arr = new List<ulong>();
                            // Same filtering as on the server path; the local add takes no id.
                            get_ui_device_mask(ref dev_array, ref cam_array, ref din_array, ref dout_array);
                            int cnt = 0;
                            foreach (int id in dev_array)
                            {
                                if (cam_array[cnt] == 0 && din_array[cnt] == 0 && dout_array[cnt] == 0)
                                {
                                    cnt++;
                                    continue;
                                }
                                dev_arr.Add(id);
                                cam_arr.Add(cam_array[cnt]);
                                din_arr.Add(din_array[cnt]);
                                dout_arr.Add(dout_array[cnt]);
                                cnt++;
                            }
                            dev_array = dev_arr.ToArray();
                            cam_array = cam_arr.ToArray();
                            din_array = din_arr.ToArray();
                            dout_array = dout_arr.ToArray();


                            ret = sql.CMS_Add_User(tbox_user_name.Text, pbox_user_passwd.Password, group_str,
                                control_auth, dev_array, cam_array, din_array, dout_array);
                        }
                        if (ret != 0)
                        {
                            MessageBox.Show(this.FindResource("User added with some errors!") as string);
                            return;
                        }
                        break;
                    case MODE_ACTION.ACTION_MODIFY:
                        {
                            int idx = list_user.SelectedIndex;
                            if (idx == -1) return;
                            CMS_User u = user_list[idx];
                            int id = u.Id;
                            int[] dev_array = null;
                            ulong[] cam_array = null;
                            ulong[] din_array = null;
                            ulong[] dout_array = null;

                            // exclude device that cam & din & dout are unchecked (mask=0)
                            List<int> dev_arr = new List<int>();
                            List<ulong> cam_arr = new List<ulong>();
                            List<ulong> din_arr = new List<ulong>();
                            List<ulong> dout_arr = new List<ulong>();
                            get_ui_device_mask(ref dev_array, ref cam_array, ref din_array, ref dout_array);
                            int cnt = 0;
                            foreach (int dev_id in dev_array)
                            {
                                if (cam_array[cnt] == 0 && din_array[cnt] == 0 && dout_array[cnt] == 0)
                                {
                                    cnt++;
                                    continue;
                                }
                                dev_arr.Add(dev_id);
                                cam_arr.Add(cam_array[cnt]);
                                din_arr.Add(din_array[cnt]);
                                dout_arr.Add(dout_array[cnt]);
                                cnt++;
                            }
                            dev_array = dev_arr.ToArray();
                            cam_array = cam_arr.ToArray();
                            din_array = din_arr.ToArray();
                            dout_array = dout_arr.ToArray();

                            // The local update keeps the user's existing Domain and is not given
                            // the name, so the name box only takes effect when adding.
                            ret = sql.CMS_Mod_User(id, pbox_user_passwd.Password, group_str,
                                control_auth, u.Domain, dev_array, cam_array, din_array, dout_array);
                        }
                        if (ret != 0)
                        {
                            MessageBox.Show(this.FindResource("User modified with some errors!") as string);
                            return;
                        }
                        break;
                    default:
                        break;
                }
                // Re-reads the list from the store so ids and device lists reflect what was
                // written.
                cms_user_list = user_list = sql.CMS_Lst_User();
            }
            ui_user_list_reload();
            gbox_user_info.IsEnabled = false;
        }

        /// <summary>
        /// Discards edits by re-reading users from the server or the local store rather than
        /// reusing the in-memory list, then resets the editor and returns to the first tab.
        /// </summary>
        private void btn_user_cancel_Click(object sender, RoutedEventArgs e)
        {
            // load from db instead of global variable
            if (global_vars.CMS_SERVER)
            {
                load_user_list_from_cms_server();
            }
            else
                cms_user_list = user_list = sql.CMS_Lst_User();
            refresh_ui_list_user();
            ui_reset_user_info();
            gbox_user_info.IsEnabled = false;
            tab_privilege.SelectedIndex = 0;
        }

        /// <summary>
        /// Switches to add mode; clearing the list selection raises SelectionChanged, which hides
        /// the copy-from picker and stops at index -1. The permission boxes start from 511, the
        /// same defaults as the User group.
        /// </summary>
        private void btn_user_add_Click(object sender, RoutedEventArgs e)
        {
            action = MODE_ACTION.ACTION_ADD;
            gbox_user_info.IsEnabled = true;
            list_user.SelectedIndex = -1;
            cbox_account.SelectedIndex = -1;

            if (global_vars.CMS_SERVER)
            {
                btn_user_apply.IsEnabled = (CmsSetupCtl.control_auth & 256) != 0;
                btn_user_apply.IsEnabled = btn_user_apply.IsEnabled || stpan_acc_ops.IsEnabled;
            }
            else if (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != 0)
            {
                btn_user_apply.IsEnabled = (CmsSetupCtl.cms_control_auth & 256) != 0;
                btn_user_apply.IsEnabled = btn_user_apply.IsEnabled || stpan_acc_ops.IsEnabled;
            }

            ui_reset_user_info();
            check_auth_checkboxes(511);
        }

        /// <summary>
        /// Only switches mode and enables the editor; the fields keep what
        /// list_user_SelectionChanged loaded.
        /// </summary>
        private void btn_user_modify_Click(object sender, RoutedEventArgs e)
        {
            action = MODE_ACTION.ACTION_MODIFY;
            gbox_user_info.IsEnabled = true;
        }

        /// <summary>
        /// Counts selected cameras across all devices from list lengths, not ChannelNum; a null
        /// device list gives 0.
        /// </summary>
        private int get_device_cam_num(List<CMS_Device> devs)
        {
            if (devs == null) return 0;
            int cnt = 0;
            foreach (var d in devs)
            {
                cnt += d.ChannelList.Count;
            }
            return cnt;
        }

        /// <summary>
        /// Same count for DIN entries.
        /// </summary>
        private int get_device_din_num(List<CMS_Device> devs)
        {
            if (devs == null) return 0;
            int cnt = 0;
            foreach (var d in devs)
            {
                cnt += d.DinList.Count;
            }
            return cnt;
        }

        /// <summary>
        /// Same count for DOUT entries.
        /// </summary>
        private int get_device_dout_num(List<CMS_Device> devs)
        {
            if (devs == null) return 0;
            int cnt = 0;
            foreach (var d in devs)
            {
                cnt += d.DoutList.Count;
            }
            return cnt;
        }

        /// <summary>
        /// Rebuilds list_user from user_list after removing users the logged-in account may not
        /// see. Rows are added in list order so list index and user_list index stay equal, and
        /// cbox_account is refilled from the same filtered list.
        /// </summary>
        private void refresh_ui_list_user()
        {
            list_user.Items.Clear();
            if (user_list == null) return;

            // remove display user by login user
            bool user_is_admin = is_Admin_user();
            if (global_vars.cms_login_user != null && global_vars.cms_login_user != "admin")
            {
                // Iterates backwards so RemoveAt does not shift entries not yet visited. The
                // logged-in user always stays; a non-admin login removes everyone else, and an
                // admin-type login removes only other users whose group is admin in any letter
                // case. Logging in as admin, or with no login user, skips filtering. Removal
                // changes user_list itself, and cms_user_list with it when they share the object.
                for (int i = user_list.Count() - 1; i >= 0; i--)
                {
                    if (global_vars.cms_login_user == user_list[i].User) continue;
                    // a non 'admin' login user only sees itself, an 'admin' type login user doesn't see other admins
                    if (!user_is_admin || string.Compare(user_list[i].Group, "admin", true) == 0) user_list.RemoveAt(i);
                }
            }
            
            for (int i = 0, cnt=0; i < user_list.Count(); i++)
            {
                UserListData data = new UserListData()
                {   
                    idx = ++cnt,
                    name = user_list[i].User,
                    user_type = user_list[i].Group,
                    dev_num = user_list[i].Device == null ? 0 : user_list[i].Device.Count,
                    cam_num = this.get_device_cam_num(user_list[i].Device),
                    di_num = this.get_device_din_num(user_list[i].Device),
                    do_num = this.get_device_dout_num(user_list[i].Device),
                    domain = user_list[i].Domain
                };

                list_user.Items.Add(data);
            }
            initial_cbox_account();
        }

        /// <summary>
        /// Does nothing while user_list is null, so the list and editor keep their content until
        /// users are loaded.
        /// </summary>
        private void ui_user_list_reload()
        {
            if (user_list == null) return;

            refresh_ui_list_user();
            ui_reset_user_info();
        }

        /// <summary>
        /// Builds a category node (camera, DIN or DOUT) with its icon, a category checkbox wired to
        /// the matching Checked and Unchecked handlers, and a single grid child holding one
        /// numbered checkbox per element. Only the three element types produce a node; with
        /// TYPE_DEVICE num stays 0 and null is returned.
        /// </summary>
        private TreeViewItem tree_dev_auth_add_node(TreeViewItem parent, CMS_Device dev, TYPE_DEV_ELEMENT type, CheckBox chk_dev)
        {
            int num = 0;
            switch (type)
            {
                case TYPE_DEV_ELEMENT.TYPE_CAMERA:
                    num = dev.ChannelNum;
                    break;
                case TYPE_DEV_ELEMENT.TYPE_DIN:
                    num = dev.DinNum;
                    break;
                case TYPE_DEV_ELEMENT.TYPE_DOUT:
                    num = dev.DoutNum;
                    break;
            }
            System.Console.WriteLine("add_node : name={0} dev.DinNum={1} dev.DoutNum={2} num={3}",
                dev.Alias, dev.DinNum, dev.DoutNum, num);
            // A device with no elements of this kind gets no category node, so later lookups by
            // that Tag find nothing.
            if (num == 0) return null;
                TreeViewItem node = new TreeViewItem();
            node.Header=dev.Alias;
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Height = 20;
            CheckBox chk_node = new CheckBox();
            Image img = new Image();
            BitmapImage bitmap = new BitmapImage();
            string img_file = "pack://application:,,,/CmsSetupUI;component/images/" + DEVICE_ICON_FILE;
            switch (type)
            {
                case TYPE_DEV_ELEMENT.TYPE_CAMERA:
                    img_file = "pack://application:,,,/CmsSetupUI;component/images/" + CAMERA_ICON_FILE;
                    node.Tag = "Camera";
                    chk_node.Content = "";
                    chk_node.Checked += new RoutedEventHandler(camera_chk_Checked);
                    chk_node.Unchecked += new RoutedEventHandler(camera_chk_Unchecked);
                    break;
                case TYPE_DEV_ELEMENT.TYPE_DIN:
                    img_file = "pack://application:,,,/CmsSetupUI;component/images/" + DIN_ICON_FILE;
                    node.Tag = "Din";
                    chk_node.Content = "";
                    chk_node.Checked += new RoutedEventHandler(din_chk_Checked);
                    chk_node.Unchecked += new RoutedEventHandler(din_chk_Unchecked);
                    break;
                case TYPE_DEV_ELEMENT.TYPE_DOUT:
                    img_file = "pack://application:,,,/CmsSetupUI;component/images/" + DOUT_ICON_FILE;
                    node.Tag = "Dout";
                    chk_node.Content = "";
                    chk_node.Checked += new RoutedEventHandler(dout_chk_Checked);
                    chk_node.Unchecked += new RoutedEventHandler(dout_chk_Unchecked);
                    break;
                default:
                    img_file = "pack://application:,,,/CmsSetupUI;component/images/" + DEVICE_ICON_FILE;
                    chk_node.Content = dev.Alias;
                    break;
            }
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(img_file);
            bitmap.EndInit();
            img.Source = bitmap;
            sp.Children.Add(img);
            chk_node.VerticalAlignment = VerticalAlignment.Center;
            chk_node.Margin = new Thickness(5, 0, 0, 0);
            sp.Children.Add(chk_node);
            node.Header = sp;

            // Element nodes go under parent together with their grid node; with a null parent the
            // node is still returned but not attached.
            if (type == TYPE_DEV_ELEMENT.TYPE_DEVICE) tree_dev_auth.Items.Add(node);
            else if(parent!=null)
            {
                parent.Items.Add(node);
                TreeViewItem node_checkbox = new TreeViewItem();
                StackPanel sp_dev_auth = new StackPanel();
                int chk_id = 0;
                // Rows of 16: num 20 gives one row of 16 and one of 4; num 32 gives two full rows,
                // and the third pass stops because the remainder is 0. Labels run 01, 02 and on
                // across rows.
                for (int i = 0; i <= (num / 16); i++)
                {
                    int rest = num % 16;
                    if (i == (num / 16) && rest == 0) break;
                    StackPanel sp_dev_auth_sub = new StackPanel();
                    sp_dev_auth_sub.Margin = new Thickness(5, 0, 0, 0);
                    sp_dev_auth_sub.Orientation = Orientation.Horizontal;
                    rest = (i < (num / 16)) ? 16 : rest;
                    for (int j = 0; j < rest; j++)
                    {
                        CheckBox chk_tmp = new CheckBox();
                        chk_tmp.VerticalAlignment = VerticalAlignment.Center;
                        chk_tmp.Margin = new Thickness(5, 0, 0, 0);
                        // Labels are parsed back with Convert.ToInt16 in
                        // check_ui_dev_element_checkboxes, so they must stay numeric.
                        chk_tmp.Content = string.Format("{0:00}", chk_id+1);
                        sp_dev_auth_sub.Children.Add(chk_tmp);
                        chk_id++;
                        // Stops once num boxes exist; with the row sizes above this is reached
                        // only on the last box.
                        if (chk_id == num) break;
                    }
                    sp_dev_auth.Children.Add(sp_dev_auth_sub);
                }
                node_checkbox.Header = sp_dev_auth;
                node.Items.Add(node_checkbox);
            }
            return node;
        }

        /// <summary>
        /// Maps a category checkbox back to its grid node by scanning every device's categories
        /// with the given Tag and comparing checkbox references; returns null when none matches.
        /// </summary>
        private TreeViewItem find_tree_node_by_checkbox(CheckBox chk, string tag)
        {
            foreach (TreeViewItem item in tree_dev_auth.Items)
            {
                if (item.Items == null || item.Items.Count == 0) continue;
                foreach (TreeViewItem sub_item in item.Items)
                {
                    if (sub_item.Items == null || sub_item.Items.Count == 0) continue;
                    if (sub_item.Tag.ToString() != tag) continue;

                    StackPanel sp_ch = sub_item.Header as StackPanel;
                    foreach (UIElement ele in sp_ch.Children)
                    {
                        if (ele is CheckBox)
                        {
                            CheckBox cb = ele as CheckBox;
                            if (chk == cb)
                            {
                                TreeViewItem tree_ch = sub_item.Items[0] as TreeViewItem;
                                return tree_ch;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the device node whose header checkbox is chk; devices without any category
        /// children are skipped, so ticking such a device cascades nowhere.
        /// </summary>
        private TreeViewItem find_tree_dev_node_by_checkbox(CheckBox chk)
        {
            foreach (TreeViewItem item in tree_dev_auth.Items)
            {
                if (item.Items == null || item.Items.Count == 0) continue;

                StackPanel sp_ch = item.Header as StackPanel;
                foreach (UIElement ele in sp_ch.Children)
                {
                    if (ele is CheckBox)
                    {
                        CheckBox cb = ele as CheckBox;
                        if (chk == cb)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the header checkbox of each category under a device node, which fires the category
        /// handlers that set every numbered box.
        /// </summary>
        private void check_all_dev_elements_by_dev_node_checkbox(TreeViewItem node, bool is_checked)
        {
            foreach (TreeViewItem item in node.Items)
            {
                StackPanel sp_ch = item.Header as StackPanel;

                foreach (UIElement ele in sp_ch.Children)
                {
                    if (ele is CheckBox)
                    {
                        CheckBox cb = ele as CheckBox;
                        cb.IsChecked = is_checked;
                    }
                }
            }
        }

        /// <summary>
        /// Ticking a device ticks all its categories and, through them, all their elements.
        /// </summary>
        private void dev_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_dev_node_by_checkbox(cb); 
            if (node != null)
            {
                check_all_dev_elements_by_dev_node_checkbox(node, true);
            }
        }

        /// <summary>
        /// Unticking a device clears all its categories and elements the same way.
        /// </summary>
        private void dev_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_dev_node_by_checkbox(cb);
            if (node != null)
            {
                check_all_dev_elements_by_dev_node_checkbox(node, false);
            }
        }

        /// <summary>
        /// Ticking a category ticks every numbered box in its grid; the Din and Dout handlers below
        /// differ only in the Tag they search.
        /// </summary>
        private void camera_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(cb, "Camera");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, true);
            }
        }

        /// <summary>
        /// Unticking a camera category clears every numbered box in its grid.
        /// </summary>
        private void camera_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(cb, "Camera");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, false);
            }
        }

        private void din_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(cb, "Din");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, true);
            }
        }

        private void din_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(cb, "Din");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, false);
            }
        }

        private void dout_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(cb, "Dout");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, true);
            }
        }

        private void dout_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(cb, "Dout");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, false);
            }
        }

        /// <summary>
        /// True when the process's first command-line argument, its executable path, contains
        /// PresentationHost, the host used for browser-hosted WPF applications.
        /// </summary>
        bool is_source_from_web()
        {
            string[] cargs = System.Environment.GetCommandLineArgs();
            bool is_web = false;
            if (cargs[0].Contains("PresentationHost")) is_web = true;
            return is_web;
        }

        string getBitmapUriString(string img_path, string default_path)
        {
            string uri_path = "";
            if (this.is_source_from_web() && global_vars.CMS_SERVER)
            {
                uri_path = (CGIRequest.use_https == true ? "https://" : "http://") + global_vars.cms_ip + ":" + (CGIRequest.use_https == true ? CGIRequest.https_port.ToString() : global_vars.cms_webport.ToString()) + img_path;
                if (CGIRequest.RemoteFileExists(uri_path)) return uri_path; ;
            }
            else
            {
                uri_path = (System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + img_path;
                if (System.IO.File.Exists(uri_path)) return uri_path;
            }
            return default_path;
        }

        /// <summary>
        /// Same lookup as getBitmapUriString but returns a BitmapImage, built from default_uri when
        /// the file is missing.
        /// </summary>
        BitmapImage getBitmapImage(string img_path, Uri default_uri)
        {
            string uri_path = "";
            if (this.is_source_from_web() && global_vars.CMS_SERVER)
            {
                uri_path = (CGIRequest.use_https == true ? "https://" : "http://") + global_vars.cms_ip + ":" + (CGIRequest.use_https == true ? CGIRequest.https_port.ToString() : global_vars.cms_webport.ToString()) + img_path;
                if (CGIRequest.RemoteFileExists(uri_path))
                    return new BitmapImage(new Uri(uri_path));
                else
                    return new BitmapImage(default_uri);
            }
            else
            {
                uri_path = (System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + img_path;
                if (System.IO.File.Exists(uri_path))
                    return new BitmapImage(new Uri(uri_path, UriKind.Absolute));
                else
                    return new BitmapImage(default_uri);
            }
        }

        /// <summary>
        /// Adds a device node tagged with its NvrId string, with the device icon and a checkbox
        /// wired to the cascade handlers, then adds its camera, DIN and DOUT categories, leaving
        /// out any with zero elements. The Expanded handler captures dev for node_Expanded.
        /// </summary>
        private void tree_auth_add_device(CMS_Device dev)
        {
            TreeViewItem node = new TreeViewItem();
            node.Expanded += (sender, e) => node_Expanded(sender,e,dev);
            node.Header = dev.Alias;
            node.Tag = dev.NvrId.ToString();
            System.Console.WriteLine("tree_auth_add_device id={0}", node.Tag);

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal; //StackPanel橫式的意思
            sp.Height = 20;
            // stackpanel treenode icon
            Image img = new Image();
            BitmapImage bitmap = new BitmapImage();
            string img_file = "pack://application:,,,/CmsSetupUI;component/images/" + DEVICE_ICON_FILE;
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(img_file);
            bitmap.EndInit();
            img.Source = bitmap;
            sp.Children.Add(img);
            // stackpanel treenode title
            CheckBox chk_node = new CheckBox();
            chk_node.Content = dev.Alias;
            chk_node.Checked += new RoutedEventHandler(dev_chk_Checked);
            chk_node.Unchecked += new RoutedEventHandler(dev_chk_Unchecked);
            chk_node.VerticalAlignment = VerticalAlignment.Center;
            chk_node.Margin = new Thickness(5, 0, 0, 0);
            sp.Children.Add(chk_node);
            node.Header = sp;

            tree_dev_auth.Items.Add(node);

            // tv 加上 sub_device items
            tree_dev_auth_add_node(node, dev, TYPE_DEV_ELEMENT.TYPE_CAMERA, chk_node);
            tree_dev_auth_add_node(node, dev, TYPE_DEV_ELEMENT.TYPE_DIN, chk_node);
            tree_dev_auth_add_node(node, dev, TYPE_DEV_ELEMENT.TYPE_DOUT, chk_node);
        }

        // Camera DIN DOUT node add checkboxes by device
        private void node_item_add_checkboxes(TreeViewItem node, int node_type, CMS_Device dev, bool has_auth )
        {
            // Fills a category's grid only if it is still empty and the device has elements;
            // node_type 1, 2 or 3 must match the node's Tag (Camera, Din, Dout), or nothing
            // happens. Boxes whose zero-based id is in the device's list take has_auth; the rest
            // stay unticked.
            if (node.Items == null || node.Items.Count == 0) return;
            int num;
            if (node_type == 1 && node.Tag.ToString() == "Camera") 
            {
                num = dev.ChannelNum;
            }
            else if (node_type == 2 && node.Tag.ToString() == "Din")
            {
                num = dev.DinNum;
            }
            else if (node_type == 3 && node.Tag.ToString() == "Dout")
            {
                num = dev.DoutNum;
            }
            else return;

            node = node.Items[0] as TreeViewItem;
            StackPanel sp_dev_auth = node.Header as StackPanel;
            if (sp_dev_auth.Children.Count == 0 && num>0)
            {
                int chk_id = 0;
                for (int i = 0; i <= (num / 16); i++)
                {
                    int rest = num % 16;
                    if (i == (num / 16) && rest == 0) break;
                    StackPanel sp = new StackPanel();
                    sp.Margin = new Thickness(5, 0, 0, 0);
                    sp.Orientation = Orientation.Horizontal;
                    rest = (i < (num / 16)) ? 16 : rest;
                    for (int j = 0; j < rest; j++)
                    {
                        CheckBox chk = new CheckBox();
                        chk.VerticalAlignment = VerticalAlignment.Center;
                        chk.Margin = new Thickness(5, 0, 0, 0);
                        chk.Content = string.Format("{0:00}", chk_id+1);
                        sp.Children.Add(chk);
                        if (node_type == 1)
                        {
                            // chk_id 0 matches id 0, which is the box labelled 01.
                            if (dev.ChannelList.IndexOf((Int16)chk_id) >= 0)
                                chk.IsChecked = has_auth;
                        }
                        else if (node_type == 2)
                        {
                            if (dev.DinList.IndexOf((Int16)chk_id) >= 0)
                                chk.IsChecked = has_auth;
                        }
                        else if (node_type == 3)
                        {
                            if (dev.DoutList.IndexOf((Int16)chk_id) >= 0)
                                chk.IsChecked = has_auth;
                        }
                        chk_id++;
                        if (chk_id == num) break;
                    }
                    sp_dev_auth.Children.Add(sp);
                }  
            }
            
        }

        /// <summary>
        /// Expanding a device also expands each of its category nodes, so the numbered grids show
        /// at once.
        /// </summary>
        private void node_Expanded(object sender, RoutedEventArgs e, CMS_Device dev)
        {
            foreach (var item in (sender as TreeViewItem).Items)
            {
                TreeViewItem tv_camera = item as TreeViewItem;
                tv_camera.IsExpanded = true;
            }
        }

        /// <summary>
        /// 從設備檔建立tree
        /// </summary>
        private void ui_tree_auth_init()
        {
            // Rebuilt on every page load; both modes take devices from CmsSetupCtl.dev_list, and a
            // null list leaves the tree empty.
            tree_dev_auth.Items.Clear();

            if (global_vars.CMS_SERVER)
            {
                dev_list = CmsSetupCtl.dev_list;
            }
            else
            {
                dev_list = CmsSetupCtl.dev_list;
            }
            if (dev_list == null) return;

            // 加上設備的頭, 其下有三個類別 CH DIN DOUT
            foreach (var dev in dev_list)
            {
                tree_auth_add_device(dev);
            }
        }

        /// <summary>
        /// Ticks every device checkbox, which cascades down the tree; skipped while there are no
        /// devices or no tree nodes.
        /// </summary>
        private void chk_select_all_Checked(object sender, RoutedEventArgs e)
        {
            // 沒有設備 或 設備為空 return
            if (dev_list == null || dev_list.Count == 0) return;
            if (tree_dev_auth.Items.Count == 0) return;
            foreach (TreeViewItem node in tree_dev_auth.Items)
            {
                check_ui_dev_checkbox(node, true);
            }
        }

        /// <summary>
        /// Unticks every device checkbox and so clears the whole tree, under the same guards.
        /// </summary>
        private void chk_select_all_Unchecked(object sender, RoutedEventArgs e)
        {
            // 沒有設備 或 設備為空 return
            if (dev_list == null || dev_list.Count == 0) return;
            if (tree_dev_auth.Items.Count == 0) return;
            foreach (TreeViewItem node in tree_dev_auth.Items)
            {
                check_ui_dev_checkbox(node, false);
            }
        }

        /// <summary>
        /// Refreshes each user's device entries from the master device list, matching on Id and
        /// copying alias, ports, address, login credentials, NvrId and owner into the user's own
        /// objects. With no list passed, CmsSetupCtl.dev_list is used; with neither, nothing
        /// changes. The first device with a matching Id wins.
        /// </summary>
        public static void update_user_list_devinfo(List<CMS_User> user_list, List<CMS_Device> dev_list)
        {
            if (user_list == null) return;
            if (dev_list == null) dev_list = CmsSetupCtl.dev_list;
            if (dev_list == null) return;

            // find all devices in dev_list of each user to update ip, port, username, password
            foreach (var user in user_list)
            {
                if (user.Device == null) continue;

                foreach (var ud in user.Device)
                {
                    // 尋找dev_list內的設備id.相同就複製
                    int dev_index = -1;
                    for (int i = 0; i < dev_list.Count; i++)
                    {
                        if (ud.Id == dev_list[i].Id)
                        {
                            dev_index = i;
                            break;
                        }
                    }
                    // A device not found in dev_list is skipped; the user's other devices are still updated.
                    if (dev_index == -1) continue;

                    CMS_Device d = dev_list[dev_index];
                    ud.Alias = d.Alias;
                    ud.HttpPort = d.HttpPort;
                    ud.Id = d.Id;
                    ud.IPAddress = d.IPAddress;
                    ud.LoginUser = d.LoginUser;
                    ud.LoginPass = d.LoginPass;
                    ud.NvrId = d.NvrId;
                    ud.OwnerId = d.OwnerId;
                    ud.StreamingPort = d.StreamingPort;
                }
            }
        }

        /// <summary>
        /// Clears and refills the existing list object instead of replacing it, so other holders of
        /// the reference see the new users, then points cms_user_list at it.
        /// </summary>
        private void load_user_list_from_cms_server()
        {
            CGIRequest cgi = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass, "cms_account.cgi", global_vars.use_https);
            if (user_list == null) user_list = new List<CMS_User>(); ;
            user_list.Clear();
            cgi.ParseXmlToCMSAccInfo(user_list);
            cms_user_list = user_list;
        }

        /// <summary>
        /// Filled in user_list order so cbox_account.SelectedIndex indexes user_list.
        /// </summary>
        private void initial_cbox_account()
        {
            cbox_account.Items.Clear();
            foreach (var u in user_list)
            {
                cbox_account.Items.Add(u.User);
            }
        }

        /// <summary>
        /// The login name admin always counts; otherwise the logged-in user must be in group Admin
        /// or admin and have bit 512 or 1024 set in control_auth or cms_control_auth.
        /// </summary>
        private bool is_Admin_user()
        {
            if (global_vars.cms_login_user == "admin") return true;

            // also check cms login user has 'Admin' type
            foreach (var u in user_list)
            {
                if (global_vars.cms_login_user != u.User) continue;
                if (u.Group == "Admin" || u.Group == "admin")
                {
                    if ((CmsSetupCtl.control_auth & 1536) != 0
                        || (CmsSetupCtl.cms_control_auth & 1536) != 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One-time part: load the language, open the local store or query the server, and enable
        /// controls from the logged-in account's mask. Local mode restricts controls only when
        /// someone is logged in with a nonzero cms_control_auth. Server mode allows full account
        /// operations when bit 8 or 128 is set, a password-only view when just bit 256 is set, and
        /// disables the whole account grid otherwise.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // use global var value, instead of parsing from url
            if (!PAGE_LOADED)
            {
                set_lang_dictionary(global_vars.lang);
                if (!global_vars.CMS_SERVER)
                {
                    sql = new SolrevexVideoSQLiteHelper(global_vars.SQL_DB_PW, global_vars.sql_db_dir);
                    cms_user_list = user_list = sql.CMS_Lst_User();
                    // if login by sql and control auth is enabled, disable ui user function
                    if (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != 0)
                    {
                        stackPanel_rad.IsEnabled = (global_vars.cms_login_user == "admin");
                        stpan_acc_ops.IsEnabled = (CmsSetupCtl.cms_control_auth & 1536) != 0;
                        btn_ad_server.IsEnabled = is_Admin_user();
                        pbox_user_passwd.IsEnabled = (CmsSetupCtl.cms_control_auth & 256) != 0;
                    }
                }
                else
                {
                    // The AD button shows only when global_vars.adserver is set.
                    btn_ad_server.Visibility = global_vars.adserver ? Visibility.Visible : Visibility.Collapsed;
                    load_user_list_from_cms_server();
                    stackPanel_rad.IsEnabled = (global_vars.cms_login_user == "admin");
                    if ((CmsSetupCtl.control_auth & 136) != 0)
                    {
                        stpan_acc_ops.IsEnabled = (CmsSetupCtl.control_auth & 1536) != 0;
                        btn_ad_server.IsEnabled = is_Admin_user();
                        pbox_user_passwd.IsEnabled = (CmsSetupCtl.control_auth & 256) != 0;
                    }
                    else if ((CmsSetupCtl.control_auth & 256) != 0)
                    {
                        pbox_user_passwd.IsEnabled = true;
                        stpan_acc_ops.IsEnabled = false;
                        tab_privilege.IsEnabled = false;
                        stackPanel_rad.IsEnabled = false;
                        btn_ad_server.IsEnabled = false;
                        btn_copy_from.IsEnabled = false;
                    }
                    else
                    {
                        grid_account.IsEnabled = false;
                    }
                }

                PAGE_LOADED = true;
            }
            
            // Repeated on every load: rebuild the user list, clear the editor, rebuild the device
            // tree and keep the editor disabled until a user is picked or Add is pressed.
            ui_user_list_reload();
            ui_reset_user_info();
            ui_tree_auth_init();
            initial_cbox_account();
            gbox_user_info.IsEnabled = false;
        }

        /// <summary>
        /// Shows the account picker while the toggle is on and preselects the user being edited, so
        /// copying starts from that user's own settings.
        /// </summary>
        private void btn_copy_from_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_user.SelectedIndex;
            cbox_account.Visibility = (btn_copy_from.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed; 
            if (btn_copy_from.IsChecked == true && idx != -1)
            {
                cbox_account.SelectedValue = user_list[idx].User;
            }
        }

        /// <summary>
        /// Copies only device access from the picked user into the tree; group, permissions and
        /// name stay as they are. The combo index indexes user_list because both are filled in the
        /// same order.
        /// </summary>
        private void cbox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idx = cbox_account.SelectedIndex;
            if (idx == -1) return;

            CMS_User u = user_list[idx];
            update_ui_auth(u.Device); // it will perform reset_ui_auth() first
            cbox_account.SelectedValue = user_list[idx].User;
        }

        /// <summary>
        /// Exact, case-sensitive match on User; returns the first matching user or null.
        /// </summary>
        private CMS_User check_user_existed(string adusr_name)
        {
            if (user_list == null) return null;

            foreach (var user in user_list)
            {
                string local_user = adusr_name;
                if (user.User == local_user) return user;
            }

            return null;
        }
        /// <summary>
        /// Writes each user chosen in WinAdServer to the local store. The AD type maps 3 to Admin,
        /// 2 to Power, 1 to User and 0 to Guest, with User for other values. Admin-type users get
        /// every device in the store; others take per-device masks from cms_auth. Users found by
        /// principal name are modified with their current password; new ones are added with an
        /// empty password and WinAdServer.DOMAIN.
        /// </summary>
        private void Add_aduser_to_cms_user()
        {
            // The wait cursor covers the whole loop and is cleared at the end.
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (var aduser in WinAdServer.selected_adusr_list)
            {
                // add the new account from ad 
                string aduser_type = "User";
                if (aduser.type == 3) { aduser_type = "Admin"; }
                else if (aduser.type == 2) { aduser_type = "Power"; }
                else if (aduser.type == 1) { aduser_type = "User"; }
                else if (aduser.type == 0) { aduser_type = "Guest"; }

                int cnt = aduser.cms_auth==null?0:aduser.cms_auth.Count;
                int[] dev_array = null;
                ulong[] cam_array = null;
                ulong[] din_array = null;
                ulong[] dout_array = null;
                if (aduser.type == 3)
                {
                    List<CMS_Device> dev_list = sql.CMS_Lst_Device();
                    if (dev_list != null)
                    {
                        cnt = dev_list.Count;
                        dev_array = new int[cnt];
                        cam_array = new ulong[cnt];
                        din_array = new ulong[cnt];
                        dout_array = new ulong[cnt];
                        for (int i = 0; i < cnt; i++)
                        {
                            // Devices are identified by NvrId here, as in the tree.
                            dev_array[i] = dev_list[i].NvrId;
                        }
                        // Admin masks set one bit per list entry from bit 0, not one per element
                        // id: a ChannelList of three entries gives 0b111 = 7.
                        for (int i = 0; i < cnt; i++)
                        {
                            ulong mask = 0;
                            for (int j = 0; dev_list[i].ChannelList != null && j < dev_list[i].ChannelList.Count; j++)
                            {
                                mask |= (1ul << j);
                            }
                            cam_array[i] = mask;
                            mask = 0;
                            for (int j = 0; dev_list[i].DinList != null && j < dev_list[i].DinList.Count; j++)
                            {
                                mask |= (1ul << j);
                            }
                            din_array[i] = mask;
                            mask = 0;
                            for (int j = 0; dev_list[i].DoutList != null && j < dev_list[i].DoutList.Count; j++)
                            {
                                mask |= (1ul << j);
                            }
                            dout_array[i] = mask;
                        }
                    }
                }
                else if (aduser.cms_auth != null && aduser.cms_auth.Count > 0)
                {
                    dev_array = new int[cnt];
                    cam_array = new ulong[cnt];
                    din_array = new ulong[cnt];
                    dout_array = new ulong[cnt];
                    for (int i = 0; i < cnt; i++)
                    {
                        dev_array[i] = aduser.cms_auth[i].nvrid;
                        cam_array[i] = aduser.cms_auth[i].cam_auth;
                        din_array[i] = aduser.cms_auth[i].din_auth;
                        dout_array[i] = aduser.cms_auth[i].dout_auth;
                    }
                }

                // 檢查user list內是否存在aduser, 如果存在 modify, 否則 add
                CMS_User u = check_user_existed(aduser.userPrincipalName);
                // The update reuses u.Password, so the stored password stays as it was.
                if (u == null) sql.CMS_Add_User(aduser.userPrincipalName, "", aduser_type, aduser.auth, WinAdServer.DOMAIN, dev_array, cam_array, din_array, dout_array);
                else sql.CMS_Mod_User(u.Id, u.Password, aduser_type, aduser.auth, dev_array, cam_array, din_array, dout_array);
            }
            Mouse.OverrideCursor = null;
        }


        /// <summary>
        /// Runs the AD dialog; on OK in local mode, selected users are added or updated and removed
        /// users are deleted by name, then the list is re-read, while server mode just reloads the
        /// list. Finally btn_user_cancel_Click resets the editor and reloads once more.
        /// </summary>
        private void btn_ad_server_Click(object sender, RoutedEventArgs e)
        {
            WinAdServer window = new WinAdServer();
            var result = window.ShowDialog();
            // A dialog closed with no result, or with a false result, changes nothing.
            if (!result.HasValue) return;
            if (result == true)
            {
                if (!global_vars.CMS_SERVER)
                {
                    if (WinAdServer.selected_adusr_list != null && WinAdServer.selected_adusr_list.Count > 0)
                    {
                        Add_aduser_to_cms_user();
                        sql.CMS_Lst_User();
                        cms_user_list = user_list = sql.CMS_Lst_User();
                    }
                    if (WinAdServer.del_users != null && WinAdServer.del_users.Count > 0)
                    {
                        foreach (string u in WinAdServer.del_users)
                        {
                            CMS_User del_usr = check_user_existed(u);
                            if (del_usr != null)
                                sql.CMS_Del_User(del_usr.Id);
                        }
                        cms_user_list = user_list = sql.CMS_Lst_User();
                    }
                }
                else
                {
                    load_user_list_from_cms_server();
                }

                ui_user_list_reload();
                // Called with null arguments; the cancel handler does not read them.
                btn_user_cancel_Click(null, null);
            }
        }

        /// <summary>
        /// Applies a group's default permissions: admin bits 0-17 plus select-all devices, power
        /// bits 0-16, user bits 0-8 (511) and guest bits 0-7 (255). The first ticked radio wins.
        /// </summary>
        private void rad_Checked(object sender, RoutedEventArgs e)
        {
            if (rad_admin.IsChecked == true)
            {
                check_auth_checkboxes((1 << 18) - 1);
                chk_select_all.IsChecked = true;
                return;
            }
            if (rad_power.IsChecked == true)
            {
                check_auth_checkboxes((1 << 17) - 1);
                return;
            }
            if (rad_user.IsChecked == true)
            {
                check_auth_checkboxes((1 << 9) - 1);
                return;
            }
            if (rad_guest.IsChecked == true)
            {
                check_auth_checkboxes((1 << 8) - 1);
                return;
            }
        }

        /// <summary>
        /// Height NaN lets a panel size to its content and 0 hides it: config options follow setup,
        /// playback and PTZ follow live monitor, and export backup needs both live monitor and
        /// playback.
        /// </summary>
        private void change_control_stack_pannel_height()
        {
            control_stack_change_config.Height = chk_setup.IsChecked == true ? System.Double.NaN : 0;
            control_stack_export_backup.Height = chk_live_monitor.IsChecked == true && chk_playback.IsChecked == true ? System.Double.NaN : 0;
            control_stack_playback.Height = chk_live_monitor.IsChecked == true ? System.Double.NaN : 0;
            control_stack_ptz.Height = chk_live_monitor.IsChecked == true ? System.Double.NaN : 0;
        }

        /// <summary>
        /// Shared handler that re-evaluates which option panels show after a permission checkbox
        /// changes.
        /// </summary>
        private void control_Checked(object sender, RoutedEventArgs e)
        {
            change_control_stack_pannel_height();
        }
    }
}
