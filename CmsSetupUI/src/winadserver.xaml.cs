using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Linq;
using TalvaTor;
using SetupHelperDll;
using System.Text;

namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for WinAdServer.xaml
    /// </summary>
    public partial class WinAdServer : Window
    {
        private List<CMS_User> user_list;
        private List<CMS_Device> dev_list;
        private AdUsrTree cur_ad_tree = null;
        private AdUsrTree orig_ad_tree = null;
        private List<AdUser> orig_aduser_list = null;

        public static string DOMAIN = null;

        private TreeViewItem prev_selected_tv = null;

        public static List<AdUser> selected_adusr_list = null;
        public static List<string> del_users = null;

        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary resource_d = Application.LoadComponent(
                new Uri("/CmsSetupUI;component/Lang/" + lang + ".xaml",
                UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(resource_d);
        }

        private void set_ui_server_config(AdServer adsrv)
        {
            tb_server_ip.Text = adsrv.ip;
            tb_port.Text = adsrv.port.ToString();
            tb_domain.Text = adsrv.domain;
            tb_user.Text = adsrv.user;
            pb_passwd.Password = adsrv.pass;
        }

        private void node_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem header = sender as TreeViewItem;
            foreach (object child in header.Items)
            {
                TreeViewItem tvi = (TreeViewItem)child;
                tvi.IsExpanded = true;
            }
        }

        private TreeViewItem find_tree_dev_node_by_checkbox(CheckBox chk)
        {
            foreach (TreeViewItem item in tree_dev_auth.Items)
            {
                // Devices with no cameras, inputs or outputs have no child nodes and are skipped,
                // so their check box cascades nothing.
                if (item.Items == null)
                    continue;

                if (item.Items.Count == 0)
                    continue;

                StackPanel st_panel = item.Header as StackPanel;
                foreach (UIElement child in st_panel.Children)
                {
                    if (child is CheckBox)
                    {
                        CheckBox child_chk = child as CheckBox;
                        if (chk == child_chk)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        private TreeViewItem find_tree_node_by_checkbox(CheckBox chk, string tag)
        {
            foreach (TreeViewItem header in tree_dev_auth.Items)
            {
                if (header.Items == null)
                    continue;

                if (header.Items.Count == 0)
                    continue;

                foreach (TreeViewItem item in header.Items)
                {
                    if (item.Items == null)
                        continue;

                    if (item.Items.Count == 0)
                        continue;

                    if (item.Tag.ToString() != tag)
                        continue;

                    StackPanel st_panel = item.Header as StackPanel;
                    foreach (UIElement child in st_panel.Children)
                    {
                        if (child is CheckBox)
                        {
                            CheckBox child_chk = child as CheckBox;
                            if (chk == child_chk)
                            {
                                return item.Items[0] as TreeViewItem;
                            }
                        }
                    }
                }
            }
            return null;
        }

        private void check_all_dev_elements_by_dev_node_checkbox(TreeViewItem node, bool is_checked)
        {
            foreach (TreeViewItem item in node.Items)
            {
                StackPanel st_panel = item.Header as StackPanel;
                foreach (UIElement child in st_panel.Children)
                {
                    if (child is CheckBox)
                    {
                        (child as CheckBox).IsChecked = is_checked;
                    }
                }
            }
        }

        private void check_ui_dev_checkbox(TreeViewItem node, bool is_checked)
        {
            StackPanel st_panel = node.Header as StackPanel;
            foreach (UIElement child in st_panel.Children)
            {
                if (child is CheckBox)
                {
                    (child as CheckBox).IsChecked = is_checked;
                }
            }
        }

        private void chk_select_all_Checked(object sender, RoutedEventArgs e)
        {
            if (dev_list == null || dev_list.Count == 0)
            {
                return;
            }
            if (tree_dev_auth.Items.Count == 0)
            {
                return;
            }

            foreach (TreeViewItem checkitem in tree_dev_auth.Items)
            {
                check_ui_dev_checkbox(checkitem, true);
            }
        }

        private void chk_select_all_Unchecked(object sender, RoutedEventArgs e)
        {
            if (dev_list == null || dev_list.Count == 0)
            {
                return;
            }
            if (tree_dev_auth.Items.Count == 0)
            {
                return;
            }

            foreach (TreeViewItem checkitem in tree_dev_auth.Items)
            {
                check_ui_dev_checkbox(checkitem, false);
            }
        }

        private void check_ui_dev_element_checkbox(TreeViewItem node, bool is_checked)
        {
            StackPanel st_panel = node.Header as StackPanel;
            foreach (UIElement child in st_panel.Children)
            {
                if (child is StackPanel)
                {
                    StackPanel header_panel = child as StackPanel;
                    foreach (UIElement grand_child in header_panel.Children)
                    {
                        if (grand_child is CheckBox)
                        {
                            (grand_child as CheckBox).IsChecked = is_checked;
                        }
                    }
                }
            }
        }

        private void dev_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_dev_node_by_checkbox(chk);
            if (node != null)
            {
                check_all_dev_elements_by_dev_node_checkbox(node, true);
            }
        }

        private void dev_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_dev_node_by_checkbox(chk);
            if (node != null)
            {
                check_all_dev_elements_by_dev_node_checkbox(node, false);
            }
        }

        private void camera_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(chk, "Camera");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, true);
            }
        }

        private void camera_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(chk, "Camera");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, false);
            }
        }

        private void din_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(chk, "Din");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, true);
            }
        }

        private void din_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(chk, "Din");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, false);
            }
        }

        private void dout_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(chk, "Dout");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, true);
            }
        }

        private void dout_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            TreeViewItem node = find_tree_node_by_checkbox(chk, "Dout");
            if (node != null)
            {
                check_ui_dev_element_checkbox(node, false);
            }
        }

        private void tree_auth_add_device(CMS_Device dev)
        {
            TreeViewItem dev_root = new TreeViewItem();
            dev_root.Expanded += new RoutedEventHandler(node_Expanded);
            dev_root.Header = dev.Alias;
            dev_root.Tag = dev.Id.ToString();

            Console.WriteLine("tree_auth_add_device id={0}", dev_root.Tag);

            StackPanel st_p = new StackPanel();
            st_p.Orientation = Orientation.Horizontal;
            st_p.Height = 20;

            Image front_img = new Image();
            BitmapImage img1 = new BitmapImage();
            string img_path = "pack://application:,,,/images/tree_NVR.png";
            img1.BeginInit();
            img1.UriSource = new Uri(img_path);
            img1.EndInit();

            front_img.Source = img1;
            st_p.Children.Add(front_img);

            CheckBox dev_chk = new CheckBox();
            dev_chk.Content = dev.Alias;
            dev_chk.Checked += new RoutedEventHandler(dev_chk_Checked);
            dev_chk.Unchecked += new RoutedEventHandler(dev_chk_Unchecked);
            dev_chk.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            dev_chk.Margin = new Thickness(5, 0, 0, 0);
            st_p.Children.Add(dev_chk);

            dev_root.Header = st_p;
            tree_dev_auth.Items.Add(dev_root);

            TreeViewItem cam_root = tree_dev_auth_add_node(dev_root, dev, Account_Page.TYPE_DEV_ELEMENT.TYPE_CAMERA, dev_chk);
            TreeViewItem din_root = tree_dev_auth_add_node(dev_root, dev, Account_Page.TYPE_DEV_ELEMENT.TYPE_DIN, dev_chk);
            TreeViewItem dout_root = tree_dev_auth_add_node(dev_root, dev, Account_Page.TYPE_DEV_ELEMENT.TYPE_DOUT, dev_chk);
        }

        private TreeViewItem tree_dev_auth_add_node(TreeViewItem parent, CMS_Device dev, Account_Page.TYPE_DEV_ELEMENT type, CheckBox chk_dev)
        {   
            int num;
            switch (type)
            {
                case Account_Page.TYPE_DEV_ELEMENT.TYPE_CAMERA:
                    num = dev.ChannelNum;
                    break;
                case Account_Page.TYPE_DEV_ELEMENT.TYPE_DIN:
                    num = dev.DinNum;
                    break;
                case Account_Page.TYPE_DEV_ELEMENT.TYPE_DOUT:
                    num = dev.DoutNum;
                    break;
                default:
                    num = 0;
                    break;
            }

            Console.WriteLine("add_node : name={0} dev.DinNum={1} dev.DoutNum={2} num={3}", dev.Alias, dev.DinNum, dev.DoutNum, num);
            if (num == 0)
            {
                return null;
            }

            TreeViewItem new_item = new TreeViewItem();
            new_item.Header = dev.Alias;

            StackPanel st_p = new StackPanel();
            st_p.Orientation = Orientation.Horizontal;
            st_p.Height = 20;

            CheckBox root_chk = new CheckBox();

            Image front_img = new Image();
            BitmapImage img1 = new BitmapImage();
            string img_path = "pack://application:,,,/images/tree_NVR.png";
            switch (type)
            {
                case Account_Page.TYPE_DEV_ELEMENT.TYPE_DEVICE:
                    img_path = "pack://application:,,,/images/tree_NVR.png";
                    root_chk.Content = dev.Alias;
                    break;
                case Account_Page.TYPE_DEV_ELEMENT.TYPE_CAMERA:
                    {
                        img_path = "pack://application:,,,/images/tree_cam7.png";
                        new_item.Tag = "Camera";
                        root_chk.Content = "";

                        root_chk.Checked += new RoutedEventHandler(camera_chk_Checked);
                        root_chk.Unchecked += new RoutedEventHandler(camera_chk_Unchecked);
                        break;
                    }
                case Account_Page.TYPE_DEV_ELEMENT.TYPE_DIN:
                    {
                        img_path = "pack://application:,,,/images/tree_di.png";
                        new_item.Tag = "Din";
                        root_chk.Content = "";

                        root_chk.Checked += new RoutedEventHandler(din_chk_Checked);
                        root_chk.Unchecked += new RoutedEventHandler(din_chk_Unchecked);
                        break;
                    }
                case Account_Page.TYPE_DEV_ELEMENT.TYPE_DOUT:
                    {
                        img_path = "pack://application:,,,/images/tree_dout.png";
                        new_item.Tag = "Dout";
                        root_chk.Content = "";

                        root_chk.Checked += new RoutedEventHandler(dout_chk_Checked);
                        root_chk.Unchecked += new RoutedEventHandler(dout_chk_Unchecked);
                        break;
                    }
            }
            img1.BeginInit();
            img1.UriSource = new Uri(img_path);
            img1.EndInit();

            front_img.Source = img1;
            st_p.Children.Add(front_img);

            root_chk.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            root_chk.Margin = new Thickness(5, 0, 0, 0);
            st_p.Children.Add(root_chk);

            new_item.Header = st_p;
            if (type == Account_Page.TYPE_DEV_ELEMENT.TYPE_DEVICE)
            {
                tree_dev_auth.Items.Add(new_item);
            }
            else
            {
                if (parent != null)
                {
                    parent.Items.Add(new_item);
                    TreeViewItem root = new TreeViewItem();

                    StackPanel st_root = new StackPanel();
                    int j = 0;
                    // Each row of check boxes holds at most 10. For num = 23 this gives rows of
                    // 10, 10 and 3; for num = 20 the last pass has n == 0 and stops, so no empty
                    // third row is made.
                    for (int i = 0; i <= num / 10; i++)
                    {
                        int n = num % 10;
                        if (i == num / 10 && n == 0)
                            break;

                        StackPanel st_p1 = new StackPanel();
                        st_p1.Margin = new Thickness(5, 0, 0, 0);
                        st_p1.Orientation = Orientation.Horizontal;

                        n = (i == (num / 10)) ? n : 10;

                        for (int k = 0; k < n; k++)
                        {
                            CheckBox chk = new CheckBox();
                            chk.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            chk.Margin = new Thickness(5, 0, 0, 0);
                            // Labels are 1-based and zero-padded ("01", "02"...).
                            // check_ui_dev_element_checkboxes parses this text back to a number
                            // and matches it against a 0-based id plus one, so the format and the
                            // offset must stay in step.
                            chk.Content = string.Format("{0:00}", (j + 1));
                            st_p1.Children.Add(chk);
                            j++;
                            if (j == num)
                            {
                                break;
                            }
                        }
                        st_root.Children.Add(st_p1);
                    }
                    root.Header = st_root;

                    new_item.Items.Add(root);
                }
            }
            return new_item;
        }

        private void tree_dev_auth_init()
        {
            tree_dev_auth.Items.Clear();

            user_list = Account_Page.cms_user_list;
            if (user_list == null || user_list.Count == 0)
            {
                return;
            }

            foreach (CMS_User user in user_list)
            {
                if (user.User == "admin"
                    || user.Group == "Admin"
                    || user.Group == "admin")
                {
                    // The device list of the first admin user defines which recorders can be
                    // granted.
                    dev_list = user.Device;
                    break;
                }
            }

            if (dev_list == null)
            {
                return;
            }

            foreach (CMS_Device dev in dev_list)
            {
                tree_auth_add_device(dev);
            }
        }

        private List<CmsDevAuth> get_ui_device_mask()
        {
            List<CmsDevAuth> cms_auth_list = new List<CmsDevAuth>();

            // One CmsDevAuth is made per recorder. A recorder with no camera, input or output
            // ticked is left out. When nothing at all is ticked the method returns null, not an
            // empty list, and callers store that null as "no device rights".
            foreach (TreeViewItem node in tree_dev_auth.Items)
            {
                CmsDevAuth cam_auth = new CmsDevAuth();

                foreach (TreeViewItem child in node.Items)
                {
                    if (child.Tag.ToString() == "Camera")
                    {
                        // Each Camera/Din/Dout node has exactly one child, the grid row built in
                        // tree_dev_auth_add_node, so this loop runs once.
                        foreach (TreeViewItem allocate in child.Items)
                        {
                            cam_auth.cam_auth = get_mask_from_ui_checkboxes(allocate);
                        }
                    }
                    else if (child.Tag.ToString() == "Din")
                    {
                        foreach (TreeViewItem allocate in child.Items)
                        {
                            cam_auth.din_auth = get_mask_from_ui_checkboxes(allocate);
                        }
                    }
                    else if (child.Tag.ToString() == "Dout")
                    {
                        foreach (TreeViewItem allocate in child.Items)
                        {
                            cam_auth.dout_auth = get_mask_from_ui_checkboxes(allocate);
                        }
                    }
                }

                // The device node Tag is dev.Id, set in tree_auth_add_device. update_ui_dev_auth
                // matches it against nvrid and NvrId, so those ids must use the same numbering for
                // a stored mask to find its node again.
                int nvrid = Convert.ToInt32(node.Tag.ToString());

                cam_auth.nvrid = nvrid;
                if (cam_auth.cam_auth != 0 || cam_auth.din_auth != 0 || cam_auth.dout_auth != 0)
                    cms_auth_list.Add(cam_auth);
            }

            if (cms_auth_list.Count > 0)
            {
                return cms_auth_list;
            }
            return null;
        }

        /// <summary>
        /// Builds a bit mask from the grid under one Camera/Din/Dout node. Bit i is the i-th check
        /// box in reading order, row by row, so the first box ("01") is bit 0. A ulong holds 64
        /// bits, and the shift count wraps for a 65th box, so more than 64 elements cannot be told
        /// apart.
        /// </summary>
        private ulong get_mask_from_ui_checkboxes(TreeViewItem node)
        {
            StackPanel header_st_panels = node.Header as StackPanel;
            ulong mask = 0;
            int i = 0;

            foreach (object header_st_p in header_st_panels.Children)
            {
                foreach (UIElement child in (header_st_p as StackPanel).Children)
                {
                    if (child is CheckBox)
                    {
                        if ((child as CheckBox).IsChecked == true)
                        {
                            mask = mask | (ulong)(1UL << i);// Set 1
                        }
                        i++;
                    }
                }
            }
            return mask;
        }
        // ui select auth
        private void update_ui_dev_auth(CmsDevAuth dev_auth)
        {
            if (dev_auth == null)
                return;

            foreach (TreeViewItem node in tree_dev_auth.Items)
            {
                if (node.Tag.ToString() != dev_auth.nvrid.ToString())
                    continue;

                if (dev_auth.cam_auth != 0 || dev_auth.din_auth != 0 || dev_auth.dout_auth != 0)
                {
                    check_ui_dev_checkbox(node, true);
                }
                else
                {
                    check_ui_dev_checkbox(node, false);
                }

                // Camera
                if (dev_auth.cam_auth != 0)
                {
                    List<short> ch_list = new List<short>();
                    // Bit i maps back to element id i. That id is 0-based, and it shows as check
                    // box label i + 1.
                    for (int i = 0; i < 64; i++)
                    {
                        if ((dev_auth.cam_auth & (1UL << i)) != 0)
                        {
                            ch_list.Add((short)i);
                        }
                    }
                    check_ui_dev_element_checkboxes(node, ch_list, "Camera");
                }
                else // Not check camera all
                {
                    check_ui_dev_element_checkbox(node, "Camera", false);
                }
                // Din
                if (dev_auth.din_auth != 0)
                {
                    List<short> din_list = new List<short>();
                    for (int i = 0; i < 64; i++)
                    {
                        if ((dev_auth.din_auth & (1UL << i)) != 0)
                        {
                            din_list.Add((short)i);
                        }
                    }
                    check_ui_dev_element_checkboxes(node, din_list, "Din");
                }
                else // Not check Din all
                {
                    check_ui_dev_element_checkbox(node, "Din", false);
                }
                // Dout
                if (dev_auth.dout_auth != 0)
                {
                    List<short> dout_list = new List<short>();
                    for (int i = 0; i < 64; i++)
                    {
                        if ((dev_auth.dout_auth & (1UL << i)) != 0)
                        {
                            dout_list.Add((short)i);
                        }
                    }
                    check_ui_dev_element_checkboxes(node, dout_list, "Dout");
                }
                else // Not check Dout all
                {
                    check_ui_dev_element_checkbox(node, "Dout", false);
                }
            }
        }

        private void update_ui_dev_auth(CMS_Device dev)
        {
            if (dev == null)
                return;

            foreach (TreeViewItem node in tree_dev_auth.Items)
            {
                if (node.Tag.ToString() != dev.NvrId.ToString())
                    continue;

                if ((dev.ChannelList != null && dev.ChannelList.Count > 0) || (dev.DinList != null && dev.DinList.Count > 0) || (dev.DoutList != null && dev.DoutList.Count > 0))
                {
                    check_ui_dev_checkbox(node, true);
                }

                if (dev.ChannelList != null && dev.ChannelList.Count > 0)
                {
                    check_ui_dev_element_checkboxes(node, dev.ChannelList, "Camera");
                }
                else // Not check camera all
                {
                    check_ui_dev_element_checkbox(node, "Camera", false);
                }

                if (dev.ChannelList != null && dev.DinList.Count > 0)
                {
                    check_ui_dev_element_checkboxes(node, dev.DinList, "Din");
                }
                else // Not check Din all
                {
                    check_ui_dev_element_checkbox(node, "Din", false);
                }

                if (dev.ChannelList != null && dev.DoutList.Count > 0)
                {
                    check_ui_dev_element_checkboxes(node, dev.DoutList, "Dout");
                }
                else // Not check Dout all
                {
                    check_ui_dev_element_checkbox(node, "Dout", false);
                }
            }
        }

        private void check_ui_dev_element_checkbox(TreeViewItem node, string tag, bool is_checked)
        {
            foreach (TreeViewItem child in node.Items)
            {
                if (child.Tag.ToString() == tag)
                {
                    check_ui_dev_checkbox(child, is_checked);
                    return;
                }
            }
        }

        private void check_ui_dev_element_checkboxes(TreeViewItem node, List<short> id_list, string tag)
        {
            foreach (TreeViewItem child in node.Items)
            {
                if (child.Tag.ToString() == tag)
                {
                    check_ui_dev_element_all_checkbox(child, id_list);

                    StackPanel st_panel = (child.Items[0] as TreeViewItem).Header as StackPanel;
                    foreach (UIElement dev_id_panel in st_panel.Children)
                    {
                        if (dev_id_panel is StackPanel)
                        {
                            foreach (UIElement widget in (dev_id_panel as StackPanel).Children)
                            {
                                if (widget is CheckBox)
                                {
                                    CheckBox dev_chk = widget as CheckBox;
                                    dev_chk.IsChecked = false;
                                    foreach (short id in id_list)
                                    {
                                        if (id + 1 == Convert.ToInt16(dev_chk.Content))
                                        {
                                            dev_chk.IsChecked = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void check_ui_dev_element_all_checkbox(TreeViewItem node, List<short> id_list)
        {
            if (id_list == null)
                return;

            StackPanel st_panel = node.Header as StackPanel;
            foreach (UIElement child in st_panel.Children)
            {
                if (child is CheckBox)
                {
                    (child as CheckBox).IsChecked = (id_list.Count > 0) ? true : false;
                }
            }
        }

        private int get_user_type_by_string(string user_group)
        {
            if (user_group == "Admin")
            {
                return 3;
            }
            else if (user_group == "Power")
            {
                return 2;
            }
            else if (user_group == "User")
            {
                return 1;
            }
            else if (user_group == "Guest")
            {
                return 0;
            }
            return 1;
        }

        private List<CmsDevAuth> get_cms_auth_from_Usr_CmsDevice(List<CMS_Device> cms_devs)
        {
            if (cms_devs == null)
                return null;

            List<CmsDevAuth> cms_auth_list = new List<CmsDevAuth>();

            foreach (CMS_Device dev in cms_devs)
            {
                CmsDevAuth cms_auth = new CmsDevAuth();
                cms_auth.nvrid = dev.NvrId;

                foreach (short cam in dev.ChannelList)
                    cms_auth.cam_auth |= (1UL << cam);

                foreach (short din in dev.DinList)
                    cms_auth.din_auth |= (1UL << din);

                foreach (short dout in dev.DoutList)
                    cms_auth.dout_auth |= (1UL << dout);

                cms_auth_list.Add(cms_auth);
            }
            return cms_auth_list;
        }

        private bool check_user_account_existed_auth(AdUser adusr)
        {
            if (user_list == null || user_list.Count == 0)
                return false;

            if (adusr == null)
                return false;

            foreach (CMS_User user in user_list)
            {
                if (user.User == adusr.userPrincipalName)
                {
                    adusr.type = get_user_type_by_string(user.Group);
                    adusr.auth = (int)user.Auth;
                    adusr.cms_auth = get_cms_auth_from_Usr_CmsDevice(user.Device);
                    return true;
                }
            }
            return false;
        }

        private void construct_ui_AD_tree(AdUsrTree adusr_tree, TreeViewItem parent)
        {
            if (adusr_tree == null)
                return;

            TreeViewItem tv = new TreeViewItem();

            if (adusr_tree.usr_node == null)
                return;

            // Add header 
            if (adusr_tree.usr_node.is_principal == 0)
            {
                tv.Header = adusr_tree.usr_node.userPrincipalName;
            }
            else
            {
                string img_path = "pack://application:,,,/images/tree_user.png";
                StackPanel st_p = new StackPanel();
                st_p.Orientation = Orientation.Horizontal;
                st_p.Height = 20;

                CheckBox ad_chk = new CheckBox();
                ad_chk.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                ad_chk.Margin = new Thickness(0, 0, 5, 0);
                st_p.Children.Add(ad_chk);

                // A user already stored in the CMS starts ticked, with its stored type and rights
                // loaded into the tree node.
                adusr_tree.usr_node.is_new_user = !check_user_account_existed_auth(adusr_tree.usr_node);

                if (adusr_tree.usr_node.is_new_user == false)
                {
                    ad_chk.IsChecked = true;
                }

                // Load usr image
                try
                {
                    Image front_img = new Image();
                    BitmapImage img1 = new BitmapImage();
                    img1.BeginInit();
                    img1.UriSource = new Uri(img_path);
                    img1.EndInit();

                    front_img.Source = img1;
                    st_p.Children.Add(front_img);
                }
                catch
                {
                    try
                    {
                        // Fallback that loads the icon from the working folder when the pack
                        // resource cannot be loaded. A failure there leaves the row with no icon.
                        Uri url1 = new Uri(Environment.CurrentDirectory);
                        string base_path = url1 == null ? "" : url1.ToString();
                        base_path = base_path + "/tree_user.png";
                        Uri img_url = new Uri(url1, base_path);                      

                        Image front_img = new Image();
                        BitmapImage img = new BitmapImage();
                        img.BeginInit();
                        img.UriSource = img_url;
                        img.EndInit();

                        front_img.Source = img;
                        st_p.Children.Add(front_img);
                    }
                    catch
                    {
                    }
                }
                TextBlock tb_name = new TextBlock();
                tb_name.Text = adusr_tree.usr_node.userPrincipalName;
                tb_name.Margin = new Thickness(2, 0, 0, 0);
                st_p.Children.Add(tb_name);

                tv.Header = st_p;
            }
            tv.IsExpanded = true;
            if (parent == null)
            {
                tree_aduser.Items.Add(tv);
            }
            else
            {
                parent.Items.Add(tv);
            }
            if (adusr_tree.child == null)
                return;

            for (int i = 0; i < adusr_tree.child.Count; i++)
            {
                construct_ui_AD_tree(adusr_tree.child[i], tv);
            }
        }

        public WinAdServer()
        {
            InitializeComponent();
        }

        private AdServer adsrv;

        /// <summary>
        /// In local mode the settings and tree come from files under sql_db_dir; otherwise they
        /// come from the CMS server's aduser.cgi. orig_aduser_list is taken here as the baseline,
        /// and on apply it is used to find users who have since been removed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            selected_adusr_list = null;
            del_users = null;

            set_lang_dictionary(global_vars.lang);

            tree_dev_auth_init();

            adsrv = new AdServer(global_vars.sql_db_dir);

            AdUsrTree ad_tree = new AdUsrTree();
            int ret = -1;

            if (global_vars.CMS_SERVER == false)
            {
                // Must be set before ParseConfig so the tree is read from this folder.
                AdUsrTree.FILE_ADTREE_CFG = global_vars.sql_db_dir + "\\adtree.xml";
           
                ret = adsrv.ParseConfig();
             
                chk_enable.IsChecked = adsrv.get_domain_enabled();

                ad_tree.ParseConfig(ad_tree);
            }
            else
            {
                CGIRequest cgi = new CGIRequest(global_vars.cms_ip,
                        global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user,
                        global_vars.cms_login_pass,"aduser.cgi",global_vars.use_https);

                ret = cgi.ParseXmlToAdInfo(adsrv, ad_tree);
            }

            if (ret == 0)
            {
                set_ui_server_config(adsrv);
            }

            DOMAIN = adsrv.domain;

            tree_aduser.Items.Clear();

            construct_ui_AD_tree(ad_tree, null);
            cur_ad_tree = ad_tree;
            orig_ad_tree = ad_tree;

            orig_aduser_list = new List<AdUser>();
            if (tree_aduser.Items.Count == 0)
                return;

            TreeViewItem item = tree_aduser.Items[0] as TreeViewItem;
            
            get_selected_aduser_list(item, orig_aduser_list);
        }


        /// <summary>
        /// Searches depth-first below parent, not including parent itself, and returns the first
        /// node whose DN matches.
        /// </summary>
        private AdUsrTree check_node_existed(string dnName, AdUsrTree parent)
        {
            if (parent == null)
            {
                return null;
            }
            if (parent.child == null)
            {
                return null;
            }
            foreach (AdUsrTree node in parent.child)
            {
                if (node.usr_node.dnName == dnName)
                {
                    return node;
                }
                AdUsrTree res = check_node_existed(dnName, node);
                if (res != null)
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the directory tree from the users' distinguished names. The root stands for the
        /// domain; for "a.b" it is "DC=a,DC=b". Users whose DN does not end in that root, or splits
        /// into more than one piece around it, are skipped. The parts of each DN are walked right
        /// to left, so "CN=u,OU=x,DC=a,DC=b" adds node OU=x and then its child u, and existing
        /// nodes are reused by full DN.
        /// </summary>
        private AdUsrTree construct_AdUsrTree(List<AdUser> ad_list, string domain)
        {
            if (ad_list == null || domain == "")
                return null;

            AdUsrTree adusr_tree = new AdUsrTree();

            AdUser domain_usr = new AdUser();
            domain_usr.userPrincipalName = domain;

            string[] domain_cols = domain.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (domain_cols == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            foreach (string str in domain_cols)
            {
                sb.Append("DC=").Append(str).Append(",");
            }
            string root_path = sb.ToString().TrimEnd(new char[] { ',' });
            domain_usr.dnName = root_path;
            adusr_tree.usr_node = domain_usr;

            string[] root_sp = new string[] { root_path };
            foreach (AdUser usr in ad_list)
            {
                string[] usr_dnPath = usr.dnName.Split(root_sp, StringSplitOptions.RemoveEmptyEntries);
                if (usr_dnPath == null)
                    continue;

                if (usr_dnPath.Length != 1)
                    continue;

                string[] path_col = usr_dnPath[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (path_col == null || path_col.Length == 0)
                    continue;

                string rebuilt_path = root_path;
                AdUsrTree parent = adusr_tree;

                for (int i = path_col.Length - 1; i >= 0; i--)
                {
                    AdUsrTree node = new AdUsrTree();
                    AdUser sub_dn = new AdUser();
                    rebuilt_path = path_col[i] + "," + rebuilt_path;

                    AdUsrTree existed = check_node_existed(rebuilt_path, parent);
                    if (existed != null)
                    {
                        parent = existed;
                        continue;
                    }

                    sub_dn.dnName = rebuilt_path;
                    // Containers start with type 1 and auth 511, the same as the "User" preset.
                    sub_dn.auth = 511;
                    sub_dn.type = 1;

                    // Only the left-most DN part is the user itself. It takes the principal name,
                    // type and rights from the directory entry. Containers show the value after
                    // "=".
                    if (i == 0)
                    {
                        sub_dn.is_principal = 1;
                        sub_dn.userPrincipalName = usr.userPrincipalName;
                        sub_dn.type = usr.type;
                        sub_dn.auth = usr.auth;
                    }
                    else
                    {
                        string[] name_col = path_col[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        if (name_col != null && name_col.Length == 2)
                        {
                            sub_dn.userPrincipalName = name_col[1];
                        }
                        else
                        {
                            sub_dn.userPrincipalName = path_col[i];
                        }
                    }

                    node.usr_node = sub_dn;
                    node.parent = parent;
                    if (parent.child == null)
                        parent.child = new List<AdUsrTree>();

                    parent.child.Add(node);
                    parent = node;
                }
            }

            return adusr_tree;
        }

        private AdUsrTree check_node_existed(AdUsrTree tree, string PrincipalName)
        {
            if (tree == null)
                return null;

            if (tree.usr_node != null && tree.usr_node.userPrincipalName == PrincipalName)
            {
                return tree;
            }

            if (tree.child != null)
            {
                foreach (AdUsrTree node in tree.child)
                {
                    AdUsrTree res = check_node_existed(node, PrincipalName);
                    if (res != null)
                        return res;
                }
            }
            return null;
        }
        /// <summary>
        /// Copies device rights from the old tree onto the new one, matched by principal name, so a
        /// re-sync keeps rights already set. The list is copied, so the two trees do not share one
        /// list.
        /// </summary>
        private void sync_current_AdUsrTree(AdUsrTree sync_tree, AdUsrTree old_tree)
        {
            if (sync_tree != null)
            {
                AdUsrTree old_node = check_node_existed(old_tree, sync_tree.usr_node.userPrincipalName);
                if (old_node != null && old_node.usr_node.cms_auth != null)
                {
                    sync_tree.usr_node.cms_auth = old_node.usr_node.cms_auth.ToList();
                }
                if (sync_tree.child != null)
                {
                    foreach (AdUsrTree child in sync_tree.child)
                    {
                        sync_current_AdUsrTree(child, old_tree);
                    }
                }
            }
        }
        //Apply parent group auth to added items 
        private void apply_group_auth_to_added_items(AdUsrTree new_tree, AdUsrTree old_tree)
        {
            if (new_tree != null)
            {
                AdUsrTree old_node;
                if (new_tree.usr_node.is_principal == 1)
                {
                    old_node = check_node_existed(old_tree, new_tree.usr_node.userPrincipalName);
                }
                else
                {
                    old_node = check_node_existed(new_tree.usr_node.dnName, old_tree);
                }
                if (old_node == null)
                {
                    if (new_tree.parent != null && new_tree.parent.usr_node.cms_auth != null)
                    {
                        new_tree.usr_node.cms_auth = new_tree.parent.usr_node.cms_auth;
                    }
                }
                if (new_tree.child != null)
                {
                    foreach (AdUsrTree node in new_tree.child)
                    {
                        apply_group_auth_to_added_items(node, old_tree);
                    }
                }
            }
        }

        private void btn_ad_sync_Click(object sender, RoutedEventArgs e)
        {
            // Shows the wait cursor while the directory query runs. Every return path below must
            // reset it.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            List<AdUser> aduser_list = new List<AdUser>();

            if (global_vars.CMS_SERVER == false)
            {
                if (adsrv != null)
                {
                    adsrv.ip = tb_server_ip.Text;

                    int port;
                    if (int.TryParse(tb_port.Text, out port))
                    {
                        adsrv.port = port;
                    }

                    adsrv.domain = tb_domain.Text;
                    adsrv.user = tb_user.Text;
                    adsrv.pass = pb_passwd.Password;

                    int ret = adsrv.get_Userdn_list(aduser_list);
              
                    if (ret != 0)
                    {
                        MessageBox.Show(adsrv.err_msg);
                    }
                }
            }
            else
            {
                CGIRequest request = new CGIRequest(global_vars.cms_ip,
                        global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user,
                        global_vars.cms_login_pass,"aduser.cgi",global_vars.use_https);
                int ret = request.ParseXmlToAdUsrList(tb_server_ip.Text, tb_port.Text, tb_domain.Text, tb_user.Text, pb_passwd.Password, aduser_list);

                if (ret != 0)
                {
                    Mouse.OverrideCursor = null;
                    if (TryFindResource("Sync Error") != null)
                    {
                        MessageBox.Show(FindResource("Sync Error") as string);
                    }
                    else
                    {
                        MessageBox.Show("Sync Error");
                    }

                    return;
                }
            }

            Mouse.OverrideCursor = null;
            // An empty result leaves the current tree and rights unchanged.
            if (aduser_list.Count == 0)
                return;

            AdUsrTree new_ad_tree = construct_AdUsrTree(aduser_list, tb_domain.Text);

            // Stores the pending panel edits into the current tree before they are copied across
            // to the new tree.
            TreeViewItem cur_selected_tv = (TreeViewItem)tree_aduser.SelectedItem;
            update_treeitem_node_auth(cur_selected_tv, cur_ad_tree);

            //Sync current number of account channel auth from old tree to new_ad_tree 
            sync_current_AdUsrTree(new_ad_tree, cur_ad_tree);

            //Sync group auth (user->power/guest) from old tree to new_ad_tree
            if (new_ad_tree != null && new_ad_tree.child != null && new_ad_tree.child[0] != null)
            {
                apply_group_auth_to_added_items(new_ad_tree.child[0], cur_ad_tree);
            }

            tree_aduser.Items.Clear();
            prev_selected_tv = null;

            construct_ui_AD_tree(new_ad_tree, null);
            cur_ad_tree = new_ad_tree;

            DOMAIN = tb_domain.Text;
        }

        /// <summary>
        /// Overwrites rights on the node and on every node below it, checked or not. All of them
        /// share the same list instance.
        /// </summary>
        private void updateAdUserTreeAuth(AdUsrTree node, List<CmsDevAuth> auth)
        {
            if (node == null)
            {
                return;
            }

            node.usr_node.cms_auth = auth;
            node.usr_node.auth = get_ui_control_auth();

            if (node.child == null)
                return;

            foreach (AdUsrTree child in node.child)
            {
                updateAdUserTreeAuth(child, auth);
            }
        }

        private bool check_node_selected(TreeViewItem tv)
        {
            if (tv == null)
                return false;

            if (tv.Header is string)
            {
                return true;
            }

            StackPanel headers = tv.Header as StackPanel;
            foreach (UIElement child in headers.Children)
            {
                if (child is CheckBox)
                {
                    return (bool)((child as CheckBox).IsChecked == true ? true : false);
                }
            }
            return true;
        }

        /// <summary>
        /// is_principal is set to 1 when tv has a check box, ticked or not. Callers use this to
        /// tell an unticked user from a container.
        /// </summary>
        private bool check_principal_node_selected(TreeViewItem tv, ref int is_principal)
        {
            if (tv == null)
                return false;

            if (tv.Header is string)
            {
                return false;
            }

            StackPanel headers = tv.Header as StackPanel;
            foreach (UIElement child in headers.Children)
            {
                if (child is CheckBox)
                {
                    CheckBox chk = child as CheckBox;
                    is_principal = 1;
                    return (bool)(chk.IsChecked == true ? true : false);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets rights only on ticked descendants. Plain-text headers count as ticked. The node tv
        /// itself is not changed.
        /// </summary>
        private void updateAdUserTreeAuthSelected(TreeViewItem tv, List<CmsDevAuth> cms_auth)
        {
            if (tv == null)
            {
                return;
            }

            foreach (TreeViewItem child in tv.Items)
            {
                if (check_node_selected(child))
                {
                    List<int> tv_path = get_treeitem_index_string(child);
                    AdUsrTree cur_node = get_AdUsrTree_by_path(cur_ad_tree, tv_path);

                    cur_node.usr_node.cms_auth = cms_auth;
                    cur_node.usr_node.auth = get_ui_control_auth();
                }
                updateAdUserTreeAuthSelected(child, cms_auth);
            }
        }

        private void btn_update_group_users_Click(object sender, RoutedEventArgs e)
        {
            List<CmsDevAuth> cms_auth = get_ui_device_mask();// temp auth get from dev select panel

            TreeViewItem tv = (TreeViewItem)tree_aduser.SelectedItem;
            if (tv == null)
                return;

            update_treeitem_node_auth(tv, cur_ad_tree);

            // Cleared so that the next selection change does not write the panel back over the
            // rights just applied to the group.
            prev_selected_tv = null;

            List<int> tv_path = get_treeitem_index_string(tv);
            AdUsrTree tree_node = get_AdUsrTree_by_path(cur_ad_tree, tv_path);

            if (chk_overwrite_all.IsChecked == true)
            {
                updateAdUserTreeAuth(tree_node, cms_auth);
            }
            else
            {
                updateAdUserTreeAuthSelected(tv, cms_auth);
            }
        }

        /// <summary>
        /// Gives the child index at each level below the top tree item down to tv. The top tree
        /// item stands for the AdUsrTree root, from which get_AdUsrTree_by_path replays these
        /// indexes, so the UI tree and the data tree must have the same shape and order, as
        /// construct_ui_AD_tree builds them.
        /// </summary>
        private List<int> get_treeitem_index_string(TreeViewItem tv)
        {
            if (tv == null)
                return null;

            if (tv.Parent == null)
            {
                return null;
            }

            TreeViewItem parent = tv.Parent as TreeViewItem;
            List<int> tv_path = new List<int>();

            // A top-level item stands for the AdUsrTree root itself, so its path is empty.
            if (parent == null)
            {
                int index = tree_aduser.Items.IndexOf(tv);
                if (index == -1)
                {
                    // something wrong
                    return null;
                }

                return tv_path;
            }

            while (parent != null)
            {
                int n = parent.Items.IndexOf(tv);
                if (n == -1)
                {
                    // something wrong
                    return null;
                }
                tv_path.Add(n);
                tv = parent;
                parent = tv.Parent as TreeViewItem;
            }
          
            // The indexes were gathered leaf first; the reverse puts them root first.
            tv_path.Reverse();// reverse the list

            return tv_path;
        }

        private AdUsrTree get_AdUsrTree_by_path(AdUsrTree ad_tree, List<int> path)
        {
            if (ad_tree == null || path == null)
                return null;

            AdUsrTree node = ad_tree;

            for (int i = 0; i < path.Count; i++)
            {
                if (node.child != null && path[i] < node.child.Count)
                {
                    node = node.child[path[i]];
                }
                else
                {
                    return null;
                }
            }
            return node;
        }

        private string get_header_string(TreeViewItem tv)
        {
            if (tv == null)
                return "";

            string name = tv.Header as string;

            if (name == null)
            {
                StackPanel header_panels = tv.Header as StackPanel;
                foreach (UIElement child in header_panels.Children)
                {
                    if (child is TextBlock)
                    {
                        name = (child as TextBlock).Text;
                    }
                }
            }
            return name;
        }

        private void tree_aduser_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tv = (TreeViewItem)tree_aduser.SelectedItem;
            if (tv == null)
                return;

            string name = get_header_string(tv);

            if (name == DOMAIN)
            {
                // Ticking and then clearing "Select All" always fires the Unchecked handler, which
                // clears every device box. Setting false alone would not raise the event when the
                // box was already false.
                chk_select_all.IsChecked = true;
                chk_select_all.IsChecked = false;
                tab_privilege.IsEnabled = false;
                stpan_update_group.IsEnabled = false;
                prev_selected_tv = null;
                return;
            }

            if (name == ("Administrator@" + DOMAIN) || name.Equals("Administrator", StringComparison.OrdinalIgnoreCase) == true)
            {
                // For the built-in Administrator the order is reversed so that the Checked handler
                // always fires and every device is ticked. 262143 sets every operation box, the
                // same value as the Admin radio button.
                chk_select_all.IsChecked = false;
                chk_select_all.IsChecked = true;
                tab_privilege.IsEnabled = false;
                stpan_update_group.IsEnabled = false;
                prev_selected_tv = null;
                check_auth_checkboxes(262143);
                rad_admin.IsChecked = true;
                return;
            }

            tab_privilege.IsEnabled = true;

            //BEGIN sync ui check 
            if (prev_selected_tv != null)
            {
                // The panel on the right is shared by all tree nodes. The previous node's edits
                // are copied back into its AdUsrTree node before the panel is cleared and loaded
                // for the new one, so they are not lost.
                update_treeitem_node_auth(prev_selected_tv, cur_ad_tree);
            }

            // Clears every device box so that only the rights stored for this node show after the
            // update below.
            chk_select_all.IsChecked = true;
            chk_select_all.IsChecked = false;

            List<int> tv_path = get_treeitem_index_string(tv);
            AdUsrTree ad_node = get_AdUsrTree_by_path(cur_ad_tree, tv_path);

            tab_privilege.IsEnabled = true;

            if (ad_node != null)
            {
                if (ad_node.usr_node.cms_auth != null)
                {
                    foreach (CmsDevAuth dev_auth in ad_node.usr_node.cms_auth)
                    {
                        update_ui_dev_auth(dev_auth);
                    }
                }

                if (ad_node.usr_node.is_principal == 1)
                {
                    stpan_update_group.IsEnabled = false;
                }
                else
                {
                    stpan_update_group.IsEnabled = true;
                }
            }
            else
            {
                stpan_update_group.IsEnabled = false;
            }

            //END sync ui check 
            prev_selected_tv = tv;

            // ad_node is used without a null check from here on, so the selected item must map to
            // an AdUsrTree node unless it is a Guest name.
            if (name == ("Guest@" + DOMAIN) || name.Equals("Guest", StringComparison.OrdinalIgnoreCase) == true)
            {
                rad_guest.IsChecked = true;
            }
            else if (ad_node.usr_node.type == 3)
            {
                rad_admin.IsChecked = true;
            }
            else if (ad_node.usr_node.type == 2)
            {
                rad_power.IsChecked = true;
            }
            else if (ad_node.usr_node.type == 1)
            {
                rad_user.IsChecked = true;
            }
            else if (ad_node.usr_node.type == 0)
            {
                rad_guest.IsChecked = true;
            }
            else
            {
                rad_user.IsChecked = true;
            }

            // An auth of 0 leaves the boxes as the radio button handler set them.
            if (ad_node.usr_node.auth != 0)
            {
                check_auth_checkboxes(ad_node.usr_node.auth);
            }
        }
        
        private void rad_Checked(object sender, RoutedEventArgs e)
        {
            // The radio buttons act as presets: Admin is 262143, Power 131071, User 511, Guest
            // 255. Admin also ticks every device through "Select All".
            if (rad_admin.IsChecked == true)
            {
                check_auth_checkboxes(262143);
                chk_select_all.IsChecked = true;

                return;
            }

            if (rad_power.IsChecked == true)
            {
                check_auth_checkboxes(131071);
                return;
            }

            if (rad_user.IsChecked == true)
            {
                check_auth_checkboxes(511);
                return;
            }

            if (rad_guest.IsChecked == true)
            {
                check_auth_checkboxes(255);
                return;
            }
        }

        private void check_auth_checkboxes(bool value)
        {
            foreach (CheckBox sub in SetupUI.ui_utility.FindChildren<CheckBox>(grid_auth))
            {
                if (sub != null)
                {
                    sub.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Shows an auth bit field in the operation boxes. Each box stands for a group of bits, and
        /// any one bit in the group ticks it. The same groups are set by get_ui_control_auth, so
        /// the two methods must change together. The sub-options are set only when some
        /// live-monitor bit (34) is present; otherwise every box in grid_auth is cleared first. The
        /// change-password, e-map and setup boxes are then set on their own.
        /// </summary>
        private void check_auth_checkboxes(int auth)
        {
            if ((auth & 34) != 0)
            {
                chk_live_monitor.IsChecked = true;
                if ((auth & 68) != 0)
                {
                    chk_playback.IsChecked = true;
                }
                else
                {
                    chk_playback.IsChecked = false;
                }
                if ((auth & 6144) != 0)
                {
                    chk_export_backup.IsChecked = true;
                }
                else
                {
                    chk_export_backup.IsChecked = false;
                }
                if ((auth & 1536) != 0)
                {
                    chk_change_config.IsChecked = true;
                }
                else
                {
                    chk_change_config.IsChecked = false;
                }
                if ((auth & 8192) != 0)
                {
                    chk_ptz.IsChecked = true;
                }
                else
                {
                    chk_ptz.IsChecked = false;
                }
                if ((auth & 16384) != 0)
                {
                    chk_dio.IsChecked = true;
                }
                else
                {
                    chk_dio.IsChecked = false;
                }
            }
            else
            {
                check_auth_checkboxes(false);
            }
            if ((auth & 256) != 0)
            {
                chk_change_passwd.IsChecked = true;
            }
            else
            {
                chk_change_passwd.IsChecked = false;
            }
            if ((auth & 32768) != 0)
            {
                chk_emap.IsChecked = true;
            }
            else
            {
                chk_emap.IsChecked = false;
            }
            if ((auth & 136) != 0)
            {
                chk_setup.IsChecked = true;
            }
            else
            {
                chk_setup.IsChecked = false;
            }
        }

        private int get_ui_control_auth()
        {
            // Bits 17 are always set, whatever is ticked. For example, live monitor plus playback
            // gives 17 | 34 | 68 = 119.
            int auth = 17;
            if (chk_live_monitor.IsChecked == true)
            {
                auth |= 34;
            }

            if (chk_playback.IsChecked == true)
            {
                auth |= 68;
            }
            if (chk_export_backup.IsChecked == true)
            {
                auth |= 6144;
            }

            if (chk_change_config.IsChecked == true)
            {
                auth |= 1536;
            }

            if (chk_ptz.IsChecked == true)
            {
                auth |= 8192;
            }

            if (chk_dio.IsChecked == true)
            {
                auth |= 16384;
            }

            if (chk_change_passwd.IsChecked == true)
            {
                auth |= 256;
            }

            if (chk_emap.IsChecked == true)
            {
                auth |= 32768;
            }

            if (chk_setup.IsChecked == true)
            {
                auth |= 136;
            }
            return auth;
        }

        private int get_ui_user_group_type()
        {
            if (rad_admin.IsChecked == true)
            {
                return 3;
            }

            if (rad_power.IsChecked == true)
            {
                return 2;
            }

            if (rad_user.IsChecked == true)
            {
                return 1;
            }

            if (rad_guest.IsChecked == true)
            {
                return 0;
            }

            return 1;
        }

        private void update_treeitem_node_auth(TreeViewItem tv, AdUsrTree ad_tree)
        {
            if (tv == null)
                return;

            List<CmsDevAuth> ui_dev_auth = get_ui_device_mask();
            List<int> tv_path = get_treeitem_index_string(tv);
            AdUsrTree tree_node = get_AdUsrTree_by_path(ad_tree, tv_path);
            if (tree_node != null)
            {
                tree_node.usr_node.cms_auth = ui_dev_auth;
                // Operation rights and type are written back only when there was a previous
                // selection. Otherwise the panel may still hold another node's or a preset's
                // values.
                if (prev_selected_tv != null)
                {
                    tree_node.usr_node.auth = get_ui_control_auth();
                    tree_node.usr_node.type = get_ui_user_group_type();
                }
            }
        }

        /// <summary>
        /// Finds the nearest ancestor that has device rights and returns them along with its
        /// operation rights, so a newly chosen user takes on its group's settings.
        /// </summary>
        private List<CmsDevAuth> update_cms_auth_by_effective_parent_node(AdUsrTree ad_node, ref int ctl_auth)
        {
            for (AdUsrTree tree_node = ad_node.parent; tree_node != null; tree_node = tree_node.parent)
            {
                if (tree_node.usr_node.cms_auth != null && tree_node.usr_node.cms_auth.Count > 0)
                {
                    ctl_auth = tree_node.usr_node.auth;
                    return tree_node.usr_node.cms_auth;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the UI tree and collects every user. Ticked users are marked selected, and new
        /// ones inherit their group's rights. Unticked users are added too but marked not selected,
        /// so the list holds all users, not just ticked ones.
        /// </summary>
        private void get_selected_aduser_list(TreeViewItem node, List<AdUser> aduser_list)
        {
            if (node == null)
                return;

            foreach (TreeViewItem child in node.Items)
            {
                int flag = 0;
                if (check_principal_node_selected(child, ref flag))
                {
                    List<int> tv_path = get_treeitem_index_string(child);
                    AdUsrTree tree_node = get_AdUsrTree_by_path(cur_ad_tree, tv_path);
                    if (tree_node != null)
                    {
                        if (tree_node.usr_node != null)
                        {
                            tree_node.usr_node.is_selected = true;
                            if (tree_node.usr_node.is_new_user == true)
                            {
                                int flagauth = 0;
                                tree_node.usr_node.cms_auth = update_cms_auth_by_effective_parent_node(tree_node, ref flagauth);

                                if (flagauth != 0)
                                {
                                    tree_node.usr_node.auth = flagauth;
                                }
                            }
                            aduser_list.Add(tree_node.usr_node);
                        }
                    }
                }
                else
                {
                    if (flag == 1)
                    {
                        List<int> tv_path = get_treeitem_index_string(child);
                        AdUsrTree tree_node = get_AdUsrTree_by_path(cur_ad_tree, tv_path);
                        if (tree_node != null)
                        {
                            if (tree_node.usr_node != null)
                            {
                                tree_node.usr_node.is_selected = false;
                                aduser_list.Add(tree_node.usr_node);
                            }
                        }
                    }
                }
                get_selected_aduser_list(child, aduser_list);
            }
        }

        private bool check_AdUsr_existed(AdUser usr, List<AdUser> aduser_list)
        {
            foreach (AdUser order in aduser_list)
            {
                if (usr.userPrincipalName == order.userPrincipalName)
                {
                    return true;
                }
            }
            return false;
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (adsrv != null)
            {
                adsrv.ip = tb_server_ip.Text;

                int port;
                if (int.TryParse(tb_port.Text, out port))
                {
                    adsrv.port = port;
                }

                adsrv.domain = tb_domain.Text;
                adsrv.user = tb_user.Text;
                adsrv.pass = pb_passwd.Password;
            }

            CGIRequest request = new CGIRequest(global_vars.cms_ip,
                        global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user,
                        global_vars.cms_login_pass, "sysmng.cgi", global_vars.use_https);


            TreeViewItem tv = (TreeViewItem)tree_aduser.SelectedItem;
            if (tv != null)
            {
                update_treeitem_node_auth(tv, cur_ad_tree);

                List<int> tv_path = get_treeitem_index_string(tv);
                AdUsrTree tree_node = get_AdUsrTree_by_path(cur_ad_tree, tv_path);

                // tree_node is not checked for null here. A selected item that does not map to the
                // data tree would throw.
                tree_node.usr_node.auth = get_ui_control_auth();
            }


            // to save tree xml
            if (global_vars.CMS_SERVER == true)
            {
                request.SetAdConfigDir(global_vars.sql_db_dir);
                if (request.SaveAdConfig(adsrv,cur_ad_tree) != 0)
                {
                    MessageBox.Show(FindResource("Save Configuration Fail") as string);
                    return;
                }
            }
            else
            {
                adsrv.SaveConfig(chk_enable.IsChecked == true ? true : false);
                cur_ad_tree.SaveConfig();
            }

            if (tree_aduser.Items.Count == 0)
            {
                DialogResult = true;
                return;
            }
          
            List<AdUser> aduser_list = new List<AdUser>();
            TreeViewItem item = tree_aduser.Items[0] as TreeViewItem;
            get_selected_aduser_list(item, aduser_list);
            if (aduser_list.Count == 0)
            {
                DialogResult = true;
                return;
            }

            if (user_list != null)
            {
                // Marks for deletion any stored domain user (Domain not empty) who is no longer in
                // the collected list. Local users are never listed.
                foreach (CMS_User orig_usr in user_list)
                {
                    bool orig_usr_existed = false;
                    foreach (AdUser new_usr in aduser_list)
                    {
                        if (new_usr.userPrincipalName == orig_usr.User)
                        {
                            orig_usr_existed = true;
                        }
                    }
                    if (orig_usr_existed == false && orig_usr.Domain != "")
                    {
                        if (del_users == null)
                        {
                            del_users = new List<string>();
                        }
                        del_users.Add(orig_usr.User);
                    }
                }
            }
            if (del_users != null && del_users.Count > 0)
            {
                string str = FindResource("The following users are no longer existed :") as string;
                str = str + "\n\n";
                foreach (string usr in del_users)
                {
                    str = str + usr + ",\n";
                }
                str = str + "\n" + FindResource("Do you want to delete the user?") as string;

                if (MessageBox.Show(str, FindResource("Delete User") as string, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    // Answering No keeps every user by emptying the list. The list is static, so
                    // the caller reads it after the window closes.
                    del_users.Clear();
                }
            }

            List<AdUser> new_aduser_list = new List<AdUser>();
            // Only users who are ticked and not yet stored are sent as new. Existing users are
            // updated through the tree configuration instead.
            foreach (AdUser node in aduser_list)
            {
                if (node.is_selected == true && node.is_new_user == true)
                {
                    new_aduser_list.Add(node);
                }
            }

            if (global_vars.CMS_SERVER == false)
            {
                selected_adusr_list = new_aduser_list;
                DialogResult = true;
            }
            else
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                request = new CGIRequest(global_vars.cms_ip,
                        global_vars.cms_webport, global_vars.https_port, global_vars.cms_login_user,
                        global_vars.cms_login_pass, "aduser.cgi", global_vars.use_https);
                if (new_aduser_list.Count > 0)
                {
                    request.UpdateAdUserCfg(new_aduser_list);
                }

                List<AdUser> del_aduser_list = new List<AdUser>();

                if (orig_aduser_list != null && orig_aduser_list.Count > 0)
                {
                    foreach (AdUser order in orig_aduser_list)
                    {
                        if (check_AdUsr_existed(order, aduser_list) == false)
                        {
                            del_aduser_list.Add(order);
                        }
                    }
                }

                if (del_aduser_list != null && del_aduser_list.Count > 0)
                {
                    request.DeleteAdUserCfg(del_aduser_list);
                }

                Mouse.OverrideCursor = null;
                DialogResult = true;
            }
        }

        private void change_control_stack_pannel_height()
        {
            // A height of NaN lets the panel size to its content, and 0 collapses it. Sub-options
            // are hidden while their parent box is clear, but their checked state is kept.
            control_stack_change_config.Height = (chk_setup.IsChecked == true ? Double.NaN : 0);
            control_stack_export_backup.Height = (chk_live_monitor.IsChecked == true && chk_playback.IsChecked == true ? Double.NaN : 0);
            control_stack_playback.Height = (chk_live_monitor.IsChecked == true ? Double.NaN : 0);
            control_stack_ptz.Height = (chk_live_monitor.IsChecked == true ? Double.NaN : 0);
        }

        private void control_Checked(object sender, RoutedEventArgs e)
        {
            change_control_stack_pannel_height();
        }
    }
}
