/*
 * Fills the camera page's WPF controls from configuration objects. It swaps the language resource
 * dictionary, rebuilds the sorted model combo for a vendor, updates one row of either camera list
 * view from a CamCfg, and populates the two stream panels. For each stream, the reset method
 * empties the option combos, the load method refills them from the chosen ProfileCtx and picks a
 * protocol, and the set_enc method then selects the entries that match an enc_config. set_enc
 * selects by position in lists that load added, so load must run first for the same profile. The
 * remaining methods fill the per-channel encode controls and the DTV type and channel/frequency
 * combos from the shared dtv_tab.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SetupHelperDll;

namespace SetupUI
{
    public partial class Camera_Page : Page
    {        
        /// <summary>
        /// Loads the XAML resource dictionary for the given language from the SetupUIDll assembly
        /// and makes it the page's only merged dictionary. Later FindResource calls on the page,
        /// such as the "Local" lookup in ui_update_listview_cam, then return strings in that
        /// language. The lang value becomes the file name, so "en" would load /Lang/en.xaml.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary Resource;
            Resource = Application.LoadComponent(
                    new System.Uri("/SetupUIDll;component/Lang/" + lang + ".xaml", UriKind.Relative)
                    ) as ResourceDictionary;
            // Clearing first keeps a single language dictionary; without it, every language switch
            // would add one more merged dictionary.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(Resource);
        }

        /// <summary>
        /// Rebuilds cbox_model with the model names of the vendor at vendor_idx in
        /// DeviceTable.dev_list, sorted in ascending String.Compare order, and then selects the
        /// entry whose text equals model_list[model_id]. A negative vendor_idx clears both the
        /// vendor selection and the model list. An index past the end of dev_list leaves the model
        /// list empty and selects nothing.
        /// </summary>
        private void reset_combo_model_list(int vendor_idx, int model_id)
        {
            if (vendor_idx < 0)
            {
                cbox_vendor.SelectedIndex = -1;
                cbox_model.Items.Clear();
                return;
            }

            cbox_model.Items.Clear();
            if (vendor_idx >= DeviceTable.dev_list.Count)
            {
                return;
            }

            // Insertion sort: each name goes in before the first existing item that compares
            // greater than it, or at the end if none does. For model_list {"B", "A", "C"}, B is
            // added, A is inserted at index 0, and C is appended, giving A, B, C. Equal names
            // compare as 0, so a duplicate lands after its existing copy and both are kept.
            foreach (string s in DeviceTable.dev_list[vendor_idx].model_list)
            {
                bool inserted = false;

                for (int i = 0; i < cbox_model.Items.Count; i++)
                {
                    string c = cbox_model.Items[i] as string;

                    if (String.Compare(s, c) < 0)
                    {
                        cbox_model.Items.Insert(i, s);
                        inserted = true;
                        break;
                    }
                }

                if (!inserted)
                {
                    cbox_model.Items.Add(s);
                }
            }

            // model_id indexes the unsorted model_list, so the matching combo position has to be
            // found by text below. A model_id past the end returns without setting a selection.
            if (DeviceTable.dev_list[vendor_idx].model_list == null ||
                model_id >= DeviceTable.dev_list[vendor_idx].model_list.Count)
            {
                return;
            }

            // The value stays -1 when no combo text matches, which clears the selection. If a name
            // appears twice, the first sorted position is selected.
            int selected_model = -1;
            for (int i = 0; i < cbox_model.Items.Count; i++)
            {
                if (cbox_model.Items[i] as string ==
                        DeviceTable.dev_list[vendor_idx].model_list[model_id])
                {
                    selected_model = i;
                    break;
                }
            }
            cbox_model.SelectedIndex = selected_model;
        }

        /// <summary>
        /// Copies the CamCfg fields shown in row idx of renralio_listView_cam into that row's
        /// RenralioCamListData object. It then refreshes the view so the columns redraw. An idx of
        /// -1, or an idx past the last row, is ignored.
        /// </summary>
        private void renralio_ui_update_listview_cam(int idx, CamCfg cam)
        {
            if (idx == -1)
            {
                return;
            }

            if (idx >= renralio_listView_cam.Items.Count)
            {
                return;
            }

            RenralioCamListData data = renralio_listView_cam.Items[idx] as RenralioCamListData;

            // audio is an integer flag, and only the value 1 counts as on.
            data.audio = (cam.audio == 1);
            data.name = cam.name;
            data.addr = cam.device.addr;
            // The channel comes from the first parm entry. A config with a null or empty parm list
            // shows channel 0.
            if (cam.parm == null || cam.parm.Count == 0)
            {
                data.chan_idx = 0;
            }
            else
            {
                data.chan_idx = cam.parm[0].dtv_ch;
            }
            data.freq = get_dtv_tab_freq(cam);

            // Refresh regenerates the view from its items, so the fields edited above are redrawn.
            renralio_listView_cam.Items.Refresh();
        }

        /// <summary>
        /// Updates row idx of listView_cam in the same way, through its CamListData object. It also
        /// fills enable, port, channel, vendor and model, deriving vendor and model from dev_id.
        /// When use_cam_desc is set and cam_desc_list has an entry at idx, that entry's vendor and
        /// model replace the derived ones.
        /// </summary>
        private void ui_update_listview_cam(int idx, CamCfg cam)
        {
            if (idx == -1)
            {
                return;
            }

            if (idx >= listView_cam.Items.Count)
            {
                return;
            }

            CamListData data = listView_cam.Items[idx] as CamListData;

            int vendor_idx = DeviceTable.get_vendor_list_index(cam.device.dev_id);

            data.enable = (cam.enable == 1);
            data.name = cam.name;
            // Devices whose vendor ID is CM_VENDOR_ID_LAT show the localized "Local" string
            // instead of an address. The string is looked up through the page resources, which
            // include the dictionary merged by set_lang_dictionary.
            if (DeviceTable.get_vendor_id(cam.device.dev_id) == (int)DeviceTable.ID.CM_VENDOR_ID_LAT)
            {
                data.addr = FindResource("Local") as string;
            }
            else
            {
                data.addr = cam.device.addr;
            }
            // chan_idx is stored zero-based and shown one-based, so a stored 0 is displayed as 1.
            int ch = cam.device.chan_idx + 1;
            data.port = cam.device.port;
            data.chan_idx = ch;
            // An unknown dev_id gives vendor_idx -1, which shows an empty vendor column instead of
            // indexing dev_list.
            if (vendor_idx != -1)
            {
                data.vendor = DeviceTable.dev_list[vendor_idx].vendor_name;
            }
            else
            {
                data.vendor = "";
            }
            data.model = DeviceTable.get_model_string(cam.device.dev_id);

            // The description list is indexed by the same row idx as the list view. The Count >
            // idx test skips rows that the description list does not cover.
            if (setupui_globals.use_cam_desc &&
                cam_desc_list != null &&
                cam_desc_list.Count > idx)
            {
                string new_vendor = cam_desc_list[idx].vendor;
                string new_model = cam_desc_list[idx].model;

                string changed_vendor = "";
                string changed_model = "";

                // A replacement applies only when the call returns true and that output is
                // non-empty. If only the model changes, the description's own vendor is kept.
                if (check_change_vendor_model(new_vendor, new_model, ref changed_vendor, ref changed_model))
                {
                    if (changed_vendor != "")
                    {
                        new_vendor = changed_vendor;
                    }
                    if (changed_model != "")
                    {
                        new_model = changed_model;
                    }
                }
                data.vendor = new_vendor;
                data.model = new_model;
            }

            listView_cam.Items.Refresh();
        }
        /// <summary>
        /// Writes a camera into the row's generated visual tree rather than into the bound data
        /// object. The first CheckBox found gets the enable state, and TextBlocks are filled
        /// according to the order in which they are found.
        /// </summary>
        private void ui_update_listview_cam0(int idx, CamCfg cam)
        {
            ListViewItem item = ui_utility.GetListViewItem(listView_cam, idx);
            int vendor_idx = DeviceTable.get_vendor_list_index(cam.device.dev_id);
            int model_id = DeviceTable.get_model_id(cam.device.dev_id);

            // A null row is only logged; the method still continues.
            if (item == null)
            {
                Console.WriteLine("item == null idx={0}", idx);
            }

            // Without both a vendor index and a model id, the vendor and model texts cannot be
            // looked up. A localized error is shown and nothing in the row is changed, including
            // the checkbox. The resource key is the message text itself.
            if (vendor_idx < 0 || model_id < 0)
            {
                MessageBox.Show(this.FindResource("Couldn't find a matched device model!") as string);
                return;
            }

            int col_cnt = 0;
            foreach (CheckBox childs in ui_utility.FindChildren<CheckBox>(item))
            {
                if (childs != null)
                {
                    childs.IsChecked = cam.enable == 1;
                    break;
                }
            }

            // col_cnt counts TextBlocks in tree order. The first one (col_cnt 0) is left
            // unchanged, and 1 to 6 get name, address, port, one-based channel, vendor and model.
            // The mapping depends on the order of TextBlocks in the row template, so an extra
            // TextBlock placed earlier would shift every column.
            foreach (TextBlock childs in ui_utility.FindChildren<TextBlock>(item))
            {
                if (childs != null)
                {
                    if (col_cnt == 1)
                    {
                        childs.Text = cam.name;
                    }
                    else if (col_cnt == 2)
                    {
                        childs.Text = cam.device.addr;
                    }
                    else if (col_cnt == 3)
                    {
                        childs.Text = cam.device.port.ToString();
                    }
                    else if (col_cnt == 4)
                    {
                        childs.Text = (cam.device.chan_idx + 1).ToString();
                    }
                    else if (col_cnt == 5)
                    {
                        childs.Text = DeviceTable.dev_list[vendor_idx].vendor_name;
                    }
                    else if (col_cnt == 6)
                    {
                        childs.Text = DeviceTable.dev_list[vendor_idx].model_list[model_id];
                    }
                    col_cnt++;
                }
            }
        }

        /// <summary>
        /// Empties stream 1's option combos and clears the protocol, the codec radio buttons and
        /// the RTSP URL, so a following load starts from empty lists. The profile combo is cleared
        /// only when profile_id is -1; otherwise its selection is kept.
        /// </summary>
        private void ui_reset_stream1_ui(int profile_id)
        {
            cbox_stream1_resolution.Items.Clear();
            cbox_stream1_frate.Items.Clear();
            cbox_stream1_brate.Items.Clear();
            cbox_stream1_quality.Items.Clear();
            cbox_stream1_gop.Items.Clear();
            cbox_stream1_protocol.SelectedIndex = -1;

            if (profile_id == -1)
            {
                cbox_stream1_profiles.SelectedIndex = -1;
            }
            rad_stream1_mpeg4.IsChecked = false;
            rad_stream1_h264.IsChecked = false;
            rad_stream1_mjpg.IsChecked = false;

            tblock_rtsp_url1.Text = "";
            tblock_rtsp_url1.ToolTip = "";
        }

        /// <summary>
        /// Does the same for stream 2 and also sets chk_stream2. It is unchecked for -1 and checked
        /// for any non-negative profile_id. Values below -1 leave the check box as it was.
        /// </summary>
        private void ui_reset_stream2_ui(int profile_id)
        {
            cbox_stream2_resolution.Items.Clear();
            cbox_stream2_frate.Items.Clear();
            cbox_stream2_brate.Items.Clear();
            cbox_stream2_quality.Items.Clear();
            cbox_stream2_gop.Items.Clear();
            cbox_stream2_protocol.SelectedIndex = -1;

            if (profile_id == -1)
            {
                cbox_stream2_profiles.SelectedIndex = -1;
                chk_stream2.IsChecked = false;
            }
            else if (profile_id >=0)
            {
                chk_stream2.IsChecked = true;
            }

            rad_stream2_mpeg4.IsChecked = false;
            rad_stream2_h264.IsChecked = false;
            rad_stream2_mjpg.IsChecked = false;

            tblock_rtsp_url2.Text = "";
            tblock_rtsp_url2.ToolTip = "";
        }
        
        /// <summary>
        /// Selects stream 1's controls to match the encoder settings in enc, using the ProfileCtx
        /// at enc.profile_id. On a capture card, a value missing from the profile lists falls back
        /// to a fixed entry. Otherwise the enc value itself is appended to the combo and selected,
        /// so the device's current setting is still shown.
        /// </summary>
        private void ui_stream1_set_enc(enc_config enc)
        {
            int select_prof_id = 0;
            bool reserve_update_protocol_false = false;

            select_prof_id = enc.profile_id;
            // A profile id at or past the end of profile_list, or -1, leaves stream 1 untouched.
            if (select_prof_id >= profile_list.Count) 
            {
                return;
            }

            if (select_prof_id == -1 || profile_list == null)
            {
                return;
            }

            // Assigning a different SelectedIndex raises the combo's SelectionChanged event, so
            // the index is written only when it actually changes.
            if (cbox_stream1_profiles.SelectedIndex != select_prof_id)
            {
                cbox_stream1_profiles.SelectedIndex = select_prof_id;
            } 

            ProfileCtx prof_ctx = profile_list[select_prof_id];

            Console.WriteLine("stream1 codec={0}", enc.codec);

            bool is_capture_card_flag = is_capture_card();

            // On a capture card, an unknown codec falls back to the H264 button and sets
            // reserve_update_protocol_false. That flag later forces the bitrate combo to index 10.
            // H265 uses the shared H264 radio button.
            switch (enc.codec)
            {
                default:
                    if (is_capture_card_flag != false)
                    {
                        rad_stream1_h264.IsChecked = true;
                        reserve_update_protocol_false = true;
                    }
                    break;
                case (byte)CODEC_TYPE.CODEC_H264:
                    rad_stream1_h264.IsChecked = true;
                    if (prof_ctx.h265_h264 == 1)
                    {
                        rad_stream1_h264.Content = "H264/H265";
                    }
                    else
                    {
                        rad_stream1_h264.Content = "H264/H265";
                    }
                    break;
                case (byte)CODEC_TYPE.CODEC_MPEG4:
                    rad_stream1_mpeg4.IsChecked = true;
                    break;
                case (byte)CODEC_TYPE.CODEC_MJPG:
                    rad_stream1_mjpg.IsChecked = true;
                    break;
                case (byte)CODEC_TYPE.CODEC_H265:
                    rad_stream1_h264.IsChecked = true;
                    rad_stream1_h264.Content = "H264/H265";
                    break;
            }
            int idx;
            int combo_idx;
            idx = -1;
            combo_idx = 0;
            // Linear search over the profile's resolutions. There is no break, so the last match
            // wins. The combo index equals the list position because ui_load_stream1_ui added
            // prof_ctx.reso in the same order.
            if (prof_ctx.reso != null)
            {
                foreach (Resolution res in prof_ctx.reso)
                {
                    if (enc.reso_width == res.width &&
                        enc.reso_height == res.height)
                    {
                        idx = combo_idx;
                    }
                    combo_idx++;
                }
            }

            if (idx != -1)
            {
                cbox_stream1_resolution.SelectedIndex = idx;
           }
           else
           {
                // For a resolution the profile lacks, a capture card takes the first entry and
                // sets the fallback flag. Other devices get a new "WxH" item, such as "1280x720"
                // for width 1280 and height 720, which is appended and selected.
                if (is_capture_card_flag != false)
                {
                    cbox_stream1_resolution.SelectedIndex = 0;
                    reserve_update_protocol_false = true;
                }
                else
                {
                    string reso_selected = enc.reso_width.ToString() + "x" + enc.reso_height.ToString();
                    cbox_stream1_resolution.Items.Add(reso_selected);
                    cbox_stream1_resolution.SelectedIndex = cbox_stream1_resolution.Items.Count - 1;
                }
            }
            combo_idx = 0;
            if (prof_ctx.fps != null)
            {
                foreach (int fps in prof_ctx.fps)
                {
                    if (enc.fps == fps)
                    {
                        cbox_stream1_frate.SelectedIndex = combo_idx;
                    }
                    combo_idx++;
                }
            }

            // The frame rate follows the same rule: a capture card takes entry 0, and any other
            // device appends enc.fps and selects it.
            if (is_capture_card_flag != false && cbox_stream1_frate.SelectedIndex == -1)
            {
                cbox_stream1_frate.SelectedIndex = 0;
            }

            if (is_capture_card_flag == false && cbox_stream1_frate.SelectedIndex == -1)
            {
                cbox_stream1_frate.Items.Add(enc.fps);
                cbox_stream1_frate.SelectedIndex = cbox_stream1_frate.Items.Count - 1;
            }

            // Picks the first profile bitrate that is at or above enc.bitrate. With bps {512,
            // 1024, 2048}, a bitrate of 800 first fits 1024, giving index 1. A bitrate of 3000
            // fits nothing, so the last-step test sees it exceed 2048 and takes index 2. A bitrate
            // of 0 fails the bitrate > 0 test, but the combo_idx 0 test selects index 0. A
            // negative bitrate matches nothing and stays -1.
            combo_idx = 0;
            idx = -1;
            if (prof_ctx.bps != null)
            {
                foreach (int bps in prof_ctx.bps)
                {
                    if (idx == -1 && enc.bitrate > 0 && enc.bitrate <= bps)
                    {
                        idx = combo_idx;
                    }
                    if (combo_idx == 0 && enc.bitrate >= 0 && enc.bitrate <= bps)
                    {
                        idx = 0;
                    }
                    combo_idx++;
                    if (combo_idx == prof_ctx.bps.Count() && enc.bitrate > bps)
                    {
                        idx = combo_idx - 1;
                    }
                }
            }

            // On a capture card with no match, or after any earlier fallback in this method, entry
            // 10 of the bitrate combo is selected whatever enc.bitrate is.
            if ((is_capture_card_flag != false && idx == -1) || (reserve_update_protocol_false != false))
            {
                cbox_stream1_brate.SelectedIndex = 10;
            }
            else
            {
                cbox_stream1_brate.SelectedIndex = idx;
            }

            // Only devices that are not capture cards get the unmatched bitrate appended as a new
            // item.
            if (is_capture_card_flag == false && cbox_stream1_brate.SelectedIndex == -1)
            {
                cbox_stream1_brate.Items.Add(enc.bitrate);
                cbox_stream1_brate.SelectedIndex = cbox_stream1_brate.Items.Count - 1;
            }

            combo_idx = 0;
            idx = -1;
            // When use_qual_str is 0, enc.qual is matched by position against the numeric
            // prof_ctx.qual list. Otherwise enc.qual is used directly as the combo index into the
            // qual_str entries that the load method added.
            if (profile_list[enc.profile_id].use_qual_str == 0)
            {
                if (prof_ctx.qual != null)
                {
                    foreach (int qual in prof_ctx.qual)
                    {
                        if (enc.qual == qual)
                        {
                            idx = combo_idx;
                        }
                        combo_idx++;
                    }
                }
                cbox_stream1_quality.SelectedIndex = idx;
            }
            else
            {
                cbox_stream1_quality.SelectedIndex = enc.qual;
            }

            if (is_capture_card_flag != false && cbox_stream1_quality.SelectedIndex == -1)
            {
                cbox_stream1_quality.SelectedIndex = 0;
            }

            if (is_capture_card_flag == false && cbox_stream1_quality.SelectedIndex == -1)
            {
                cbox_stream1_quality.Items.Add(enc.qual);
                cbox_stream1_quality.SelectedIndex = cbox_stream1_quality.Items.Count - 1;
            }

            // Refills the GOP combo with every integer from gop_min to gop_max inclusive, so 1..30
            // gives 30 items, and selects enc.gop by value. A gop outside that range is appended.
            // This step runs only when both bounds are non-zero, whereas the load method hides the
            // combo only when both are 0.
            if (is_capture_card_flag == false && prof_ctx.gop_min != 0 && prof_ctx.gop_max != 0)
            {
                cbox_stream1_gop.Items.Clear();
                for (int i = prof_ctx.gop_min; i <= prof_ctx.gop_max; i++)
                {
                    cbox_stream1_gop.Items.Add(i);
                    if (enc.gop == i)
                    {
                        cbox_stream1_gop.SelectedValue = i;
                    }
                }
                if (cbox_stream1_gop.SelectedValue == null)
                {
                    cbox_stream1_gop.Items.Add(enc.gop);
                    cbox_stream1_gop.SelectedValue = enc.gop;
                }
            }
        }

        /// <summary>
        /// Resets stream 1's panel, then fills its combos with the options of
        /// profile_list[profile_id] and enables each control from the profile's capability bits.
        /// The camera is camcfg_list at listView_cam's selected row, and its first stream option,
        /// opt[0], supplies the URL and protocol. The URL is written before the profile checks, so
        /// it appears even when the profile id is invalid.
        /// </summary>
        private void ui_load_stream1_ui(int profile_id)
        {
            int cam_idx = listView_cam.SelectedIndex;
            CamCfg cam = camcfg_list[cam_idx];

            ui_reset_stream1_ui(profile_id);
            tblock_rtsp_url1.Text = cam.opt[0].url;
            tblock_rtsp_url1.ToolTip = cam.opt[0].url;

            if (profile_id == -1 ||
                profile_list == null ||
                profile_list.Count == 0)
            {
                return;
            }

            if (profile_id >= profile_list.Count)
            {
                return;
            }

            ProfileCtx prof_ctx = profile_list[profile_id];

            if (prof_ctx == null)
            {
                return;
            }

            // Records the profile now shown for stream 1, but only after the profile has been
            // confirmed to exist.
            cur_stream1_profile_select = profile_id;

            // Each codec radio button can be chosen only if its bit is set in the profile's codec
            // flags.
            rad_stream1_h264.IsEnabled = ((prof_ctx.codec & CODEC_SET_FLAGS.CAN_SET_H264) != 0);
            rad_stream1_mpeg4.IsEnabled = ((prof_ctx.codec & CODEC_SET_FLAGS.CAN_SET_MPEG4) != 0);
            rad_stream1_mjpg.IsEnabled = ((prof_ctx.codec & CODEC_SET_FLAGS.CAN_SET_MJPG) != 0);
            // Stream index 0 identifies stream 1 to ui_update_support_h265.
            ui_update_support_h265(0, profile_id);

            // Each option combo is enabled only when the matching VALID bit is set in
            // prof_ctx.capacity. The lists are filled either way, so a disabled combo still shows
            // values.
            cbox_stream1_resolution.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_RESO.VALID) != 0));
            if (prof_ctx.reso != null)
            {
                foreach (Resolution reso in prof_ctx.reso)
                {
                    cbox_stream1_resolution.Items.Add(reso.width + "x" + reso.height);
                }
            }
            cbox_stream1_frate.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_FPS.VALID) != 0));
            if (prof_ctx.fps != null)
            {
                foreach (int fps in prof_ctx.fps)
                {
                    cbox_stream1_frate.Items.Add(fps);
                }
            }

            cbox_stream1_brate.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_BPS.VALID) != 0));
            if (prof_ctx.bps != null)
            {
                foreach (int bps in prof_ctx.bps)
                {
                    cbox_stream1_brate.Items.Add(bps);
                }
            }

            cbox_stream1_quality.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_QUAL.VALID) != 0));
            // Quality entries always come from qual_str, even when use_qual_str is 0 and set_enc
            // matches against the numeric qual list by position.
            if (prof_ctx.qual_str != null)
            {
                foreach (string qual in prof_ctx.qual_str)
                {
                    cbox_stream1_quality.Items.Add(qual);
                }
            }

            // Stored protocol values 1 to 4 map to combo indexes 0 to 3. Any other value picks a
            // default based on the vendor in cbox_vendor: index 0 for either of the first two
            // vendor IDs tested, no selection for the third, and index 1 for every other vendor.
            if (cam.opt[0].protocol == 1)
            {
                cbox_stream1_protocol.SelectedIndex = 0;
            }
            else if (cam.opt[0].protocol == 2)
            {
                cbox_stream1_protocol.SelectedIndex = 1;
            }
            else if (cam.opt[0].protocol == 3)
            {
                cbox_stream1_protocol.SelectedIndex = 2;
            }
            else if (cam.opt[0].protocol == 4)
            {
                cbox_stream1_protocol.SelectedIndex = 3;
            }
            else
            {
                // The vendor here is resolved from the vendor combo's text, not from the camera's
                // dev_id.
                int vendor_idx = DeviceTable.get_vendor_idx_by_vendor_name(cbox_vendor.SelectedValue as string);
                int vendor_id = (int)DeviceTable.dev_list[vendor_idx].vendor_id;

                if (vendor_id == (int)DeviceTable.ID.CM_VENDOR_ID_VIVOTEK ||
                    vendor_id == (int)DeviceTable.ID.CM_VENDOR_ID_VIVOTEK2)
                {
                    cbox_stream1_protocol.SelectedIndex = 0;
                }
                else if (vendor_id == (int)DeviceTable.ID.CM_VENDOR_ID_SHINSEG)
                {
                    cbox_stream1_protocol.SelectedIndex = -1;
                }
                else
                {
                    cbox_stream1_protocol.SelectedIndex = 1;
                }
            }

            // A profile with both GOP bounds at 0 hides the GOP combo and its label. Otherwise the
            // combo is shown and filled with gop_min..gop_max.
            if (prof_ctx.gop_min == 0 && prof_ctx.gop_max == 0)
            {
                cbox_stream1_gop.Visibility = Visibility.Hidden;
                lab_stream1_gop.Visibility = Visibility.Hidden;
            }
            else
            {
                cbox_stream1_gop.Visibility = Visibility.Visible;
                lab_stream1_gop.Visibility = Visibility.Visible;
                cbox_stream1_gop.Items.Clear();
                for (int i = prof_ctx.gop_min; i <= prof_ctx.gop_max; i++)
                {
                    cbox_stream1_gop.Items.Add(i);
                }
            }
        }

        /// <summary>
        /// Stream 2 version of ui_stream1_set_enc, with no capture-card handling. Any value not
        /// found in the profile's lists is appended to its combo and selected. The profile combo
        /// index is assigned every time, even when it already holds that index.
        /// </summary>
        private void ui_stream2_set_enc(enc_config enc)
        {
            int select_prof_id = 0;
            select_prof_id = enc.profile_id;

            if (select_prof_id >= profile_list.Count) 
            {
                return;
            }

            if (select_prof_id == -1 || profile_list == null)
            {
                return;
            }

            cbox_stream2_profiles.SelectedIndex = select_prof_id;

            ProfileCtx prof_ctx = profile_list[select_prof_id];

            // An unknown codec leaves the stream 2 radio buttons as they were.
            switch (enc.codec)
            {
                case (byte)CODEC_TYPE.CODEC_H264:
                    rad_stream2_h264.IsChecked = true;
                    if (prof_ctx.h265_h264 == 1)
                    {
                        rad_stream2_h264.Content = "H264/H265";
                    }
                    else
                    {
                        rad_stream2_h264.Content = "H264/H265";
                    }
                    break;
                case (byte)CODEC_TYPE.CODEC_MPEG4:
                    rad_stream2_mpeg4.IsChecked = true;
                    break;
                case (byte)CODEC_TYPE.CODEC_MJPG:
                    rad_stream2_mjpg.IsChecked = true;
                    break;
                case (byte)CODEC_TYPE.CODEC_H265:
                    rad_stream2_h264.IsChecked = true;
                    rad_stream2_h264.Content = "H264/H265";
                    break;
            }

            int idx = -1;
            int combo_idx = 0;
            if (prof_ctx.reso != null)
            {
                foreach (Resolution res in prof_ctx.reso)
                {
                    if (enc.reso_width == res.width &&
                        enc.reso_height == res.height)
                    {
                        idx = combo_idx;
                    }
                    combo_idx++;
                }
            }

            if (idx != -1)
            {
                cbox_stream2_resolution.SelectedIndex = idx;
            }
            else
            {
                string reso_selected = enc.reso_width.ToString() + "x" + enc.reso_height.ToString();
                cbox_stream2_resolution.Items.Add(reso_selected);
                cbox_stream2_resolution.SelectedIndex = cbox_stream2_resolution.Items.Count - 1;
            }
            // An unmatched frame rate is appended only when the profile has an fps list. With a
            // null list, the combo is left without a selection.
            combo_idx = 0;
            if (prof_ctx.fps != null)
            {
                foreach (int fps in prof_ctx.fps)
                {
                    if (enc.fps == fps)
                    {
                        cbox_stream2_frate.SelectedIndex = combo_idx;
                    }
                    combo_idx++;
                }

                if (cbox_stream2_frate.SelectedIndex == -1)
                {
                    cbox_stream2_frate.Items.Add(enc.fps);
                    cbox_stream2_frate.SelectedIndex = cbox_stream2_frate.Items.Count - 1;
                }
            }

            // Same search as stream 1, except a bitrate of 0 or below also matches the first value
            // at or above it, and the index 0 test is strict. With bps {512, 1024}, a bitrate of
            // 512 takes index 0, 600 takes index 1, 5000 takes index 1 at the last step, and -5
            // takes index 0.
            combo_idx = 0;
            idx = -1;

            if (prof_ctx.bps != null)
            {
                foreach (int bps in prof_ctx.bps)
                {
                    if (idx == -1 && enc.bitrate <= bps)
                    {
                        idx = combo_idx;
                    }
                    if (combo_idx == 0 && enc.bitrate < bps)
                    {
                        idx = 0;
                    }

                    combo_idx++;
                    if (combo_idx == prof_ctx.bps.Count() && enc.bitrate > bps)
                    {
                        idx = combo_idx - 1;
                    }
                }
            }
            cbox_stream2_brate.SelectedIndex = idx;
            if (cbox_stream2_brate.SelectedIndex == -1)
            {
                cbox_stream2_brate.Items.Add(enc.bitrate);
                cbox_stream2_brate.SelectedIndex = cbox_stream2_brate.Items.Count - 1;
            }
            combo_idx = 0;
            idx = -1;
            // When the profile uses numeric qualities but has a null qual list, nothing is
            // selected or appended.
            if (profile_list[enc.profile_id].use_qual_str == 0)
            {
                if (prof_ctx.qual != null)
                {
                    foreach (int qual in prof_ctx.qual)
                    {
                        if (enc.qual == qual)
                        {
                            idx = combo_idx;
                        }
                        combo_idx++;
                    }

                    cbox_stream2_quality.SelectedIndex = idx;
                    if (cbox_stream2_quality.SelectedIndex == -1)
                    {
                        cbox_stream2_quality.Items.Add(enc.qual);
                        cbox_stream2_quality.SelectedIndex = cbox_stream2_quality.Items.Count - 1;
                    }
                }
            }
            else
            {
                cbox_stream2_quality.SelectedIndex = enc.qual;
            }

            // The GOP combo is refilled and matched as for stream 1.
            if (prof_ctx.gop_min != 0 && prof_ctx.gop_max != 0)
            {
                cbox_stream2_gop.Items.Clear();
                for (int i = prof_ctx.gop_min; i <= prof_ctx.gop_max; i++)
                {
                    cbox_stream2_gop.Items.Add(i);
                    if (enc.gop == i)
                    {
                        cbox_stream2_gop.SelectedValue = i;
                    }
                }

                if (cbox_stream2_gop.SelectedValue == null)
                {
                    cbox_stream2_gop.Items.Add(enc.gop);
                    cbox_stream2_gop.SelectedValue = enc.gop;
                }
            }
        }

        /// <summary>
        /// Stream 2 version of ui_load_stream1_ui. It reads the camera's second stream option,
        /// opt[1], and drives chk_stream2. The box is unchecked when profile_id is -1 or there are
        /// no profiles, and checked once the id is in range. An out-of-range id returns after the
        /// reset, which has already checked the box.
        /// </summary>
        private void ui_load_stream2_ui(int profile_id)
        {
 
            int cam_idx = listView_cam.SelectedIndex;            
            CamCfg cam = camcfg_list[cam_idx];

            ui_reset_stream2_ui(profile_id);

            tblock_rtsp_url2.Text = cam.opt[1].url;
            tblock_rtsp_url2.ToolTip = cam.opt[1].url;

            if (profile_id == -1 ||
                profile_list == null ||
                profile_list.Count == 0)
            {
                chk_stream2.IsChecked = false;
                return;
            }

            if (profile_id >= profile_list.Count)
            {
                return;
            }
            chk_stream2.IsChecked = true;

            Console.WriteLine("profile_list Count={0}", profile_list.Count);
            ProfileCtx prof_ctx = profile_list[profile_id];

            if (prof_ctx == null)
            {
                return;
            }
            cur_stream2_profile_select = profile_id;

            rad_stream2_h264.IsEnabled = ((prof_ctx.codec & CODEC_SET_FLAGS.CAN_SET_H264) != 0);
            rad_stream2_mpeg4.IsEnabled = ((prof_ctx.codec & CODEC_SET_FLAGS.CAN_SET_MPEG4) != 0);
            rad_stream2_mjpg.IsEnabled = ((prof_ctx.codec & CODEC_SET_FLAGS.CAN_SET_MJPG) != 0);
            // Stream index 1 identifies stream 2 to ui_update_support_h265.
            ui_update_support_h265(1, profile_id);

            cbox_stream2_resolution.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_RESO.VALID) != 0));
            if (prof_ctx.reso != null)
            {
                foreach (Resolution reso in prof_ctx.reso)
                {
                    cbox_stream2_resolution.Items.Add(reso.width + "x" + reso.height);
                }
            }
            cbox_stream2_frate.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_FPS.VALID) != 0));
            if (prof_ctx.fps != null)
            {
                foreach (int fps in prof_ctx.fps)
                {
                    cbox_stream2_frate.Items.Add(fps);
                }
            }

            cbox_stream2_brate.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_BPS.VALID) != 0));
            if (prof_ctx.bps != null)
            {
                foreach (int bps in prof_ctx.bps)
                {
                    cbox_stream2_brate.Items.Add(bps);
                }
            }

            cbox_stream2_quality.IsEnabled = (((prof_ctx.capacity & (byte)CAN_SET_QUAL.VALID) != 0));
            if (prof_ctx.qual_str != null)
            {
                foreach (string qual in prof_ctx.qual_str)
                {
                    cbox_stream2_quality.Items.Add(qual);
                }
            }

            // Uses the same protocol mapping and vendor defaults as stream 1, applied to opt[1].
            if (cam.opt[1].protocol == 1)
            {
                cbox_stream2_protocol.SelectedIndex = 0;
            }
            else if (cam.opt[1].protocol == 2)
            {
                cbox_stream2_protocol.SelectedIndex = 1;
            }
            else if (cam.opt[1].protocol == 3)
            {
                cbox_stream2_protocol.SelectedIndex = 2;
            }
            else if (cam.opt[1].protocol == 4)
            {
                cbox_stream2_protocol.SelectedIndex = 3;
            }
            else
            {
                int vendor_idx = DeviceTable.get_vendor_idx_by_vendor_name(cbox_vendor.SelectedValue as string);
                int vendor_id = (int)DeviceTable.dev_list[vendor_idx].vendor_id;

                if (vendor_id == (int)DeviceTable.ID.CM_VENDOR_ID_VIVOTEK ||
                    vendor_id == (int)DeviceTable.ID.CM_VENDOR_ID_VIVOTEK2)
                {
                    cbox_stream2_protocol.SelectedIndex = 0;
                }
                else if (vendor_id == (int)DeviceTable.ID.CM_VENDOR_ID_SHINSEG)
                {
                    cbox_stream2_protocol.SelectedIndex = -1;
                }
                else
                {
                    cbox_stream2_protocol.SelectedIndex = 1;
                }
            }            


            if (prof_ctx.gop_min == 0 && prof_ctx.gop_max == 0)
            {
                cbox_stream2_gop.Visibility = Visibility.Hidden;
                lab_stream2_gop.Visibility = Visibility.Hidden;
            }
            else
            {
                cbox_stream2_gop.Visibility = Visibility.Visible;
                lab_stream2_gop.Visibility = Visibility.Visible;
                cbox_stream2_gop.Items.Clear();
                for (int i = prof_ctx.gop_min; i <= prof_ctx.gop_max; i++)
                {
                    cbox_stream2_gop.Items.Add(i);
                }
            }
        }

        /// <summary>
        /// Shows the first parm entry in the channel 0 encode controls. A scale of 4 selects index
        /// 0, 2 selects index 1, and any other scale clears the selection. fps is stored one-based,
        /// so fps 15 selects index 14.
        /// </summary>
        private void ui_load_shinsoft_data0(CamCfg cam)
        {
            switch (cam.parm[0].scale)
            {
                case 2:
                    cbox_encode_scale0.SelectedIndex = 1;
                    break;
                case 4:
                    cbox_encode_scale0.SelectedIndex = 0;
                    break;
                default:
                    cbox_encode_scale0.SelectedIndex = -1;
                    break;
            }
            cbox_encode_fps0.SelectedIndex = cam.parm[0].fps - 1;
            // A qual of 0 selects the last quality entry and also loads the rate-control type,
            // frame type, GOP and bitrate fields. Any other qual selects index qual - 1 and leaves
            // those fields unchanged.
            if (cam.parm[0].qual == 0)
            {
                cbox_encode_quality0.SelectedIndex = cbox_encode_quality0.Items.Count - 1;
                cbox_encode_type0.SelectedIndex = cam.parm[0].encode.rcontrol;
                cbox_encode_frame_type0.SelectedIndex = 0;
                tbox_encode_gop0.Text = cam.parm[0].encode.gop.ToString();
                tbox_encode_bps0.Text = cam.parm[0].encode.bps.ToString();
            }
            else
            {
                cbox_encode_quality0.SelectedIndex = cam.parm[0].qual - 1;
            }
        }

        /// <summary>
        /// Shows the second parm entry in the channel 1 controls, with the same scale, fps and
        /// quality rules as channel 0.
        /// </summary>
        private void ui_load_shinsoft_data1(CamCfg cam)
        {
            switch (cam.parm[1].scale)
            {
                case 2:
                    cbox_encode_scale1.SelectedIndex = 1;
                    break;
                case 4:
                    cbox_encode_scale1.SelectedIndex = 0;
                    break;
                default:
                    cbox_encode_scale1.SelectedIndex = -1;
                    break;
            }
            cbox_encode_fps1.SelectedIndex = cam.parm[1].fps - 1;
            if (cam.parm[1].qual == 0)
            {
                cbox_encode_quality1.SelectedIndex = cbox_encode_quality1.Items.Count - 1;
                cbox_encode_type1.SelectedIndex = cam.parm[1].encode.rcontrol;
                cbox_encode_frame_type1.SelectedIndex = 0;
                tbox_encode_gop1.Text = cam.parm[1].encode.gop.ToString();
                tbox_encode_bps1.Text = cam.parm[1].encode.bps.ToString();
            }
            else
            {
                cbox_encode_quality1.SelectedIndex = cam.parm[1].qual - 1;
            }
        }

        /// <summary>
        /// Both channels are loaded only when parm has exactly two entries. A null list or any
        /// other count leaves all controls unchanged, and this check keeps parm[1] in range for the
        /// channel 1 loader.
        /// </summary>
        private void ui_load_shinsoft_data(CamCfg cam)
        {
            if (cam.parm == null || cam.parm.Count != 2)
            {
                return;
            }

            ui_load_shinsoft_data0(cam);
            ui_load_shinsoft_data1(cam);
        }

        /// <summary>
        /// Fills renralio_cbox_cam_type with the name of every dtv_tab entry. It fills cbox_ch_freq
        /// with the channels of the entry at position model_id, each shown as "index / frequency",
        /// so channel 3 at frequency 521 appears as "3 / 521". The type combo selects position
        /// model_id. The channel combo selects the first parm entry's dtv_ch, or 0 when there are
        /// no parm entries.
        /// </summary>
        private void cbox_load_dtv_values(CamCfg cam)
        {
            int model_id = DeviceTable.get_model_id(cam.device.dev_id);
            // A model id of 0xFF is replaced with the SPC_6000SH table position.
            if (model_id == 0xFF)
            {
                model_id = (int)DeviceTable.DTV_ID.SPC_6000SH;
            }

            renralio_cbox_cam_type.Items.Clear();
            cbox_ch_freq.Items.Clear();

            // Both combos are cleared before this check, so an empty or null table leaves them
            // empty.
            if (dtv_tab == null || dtv_tab.Count == 0)
            {
                return;
            }

            int i = 0;
            foreach (var tab in dtv_tab)
            {
                renralio_cbox_cam_type.Items.Add(tab.name);
                int j = 0;
                // Only the table at position model_id contributes channels. If model_id is past
                // the end of dtv_tab, the channel combo stays empty.
                if (i == model_id)
                {
                    foreach (var ch in tab.tb)
                    {
                        string val = j.ToString() + " / " + ch.freq.ToString();
                        cbox_ch_freq.Items.Add(val);
                        j++;
                    }
                }
                i++;
            }

            renralio_cbox_cam_type.SelectedIndex = model_id;
            if (cam.parm == null || cam.parm.Count == 0)
            {
                cbox_ch_freq.SelectedIndex = 0;
            }
            else
            {
                cbox_ch_freq.SelectedIndex = cam.parm[0].dtv_ch;
            }
        }
    }
}
