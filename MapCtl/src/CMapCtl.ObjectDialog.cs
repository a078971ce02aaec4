/*
 * Drives the map control's add/edit-object popup and its map navigation history. When the popup
 * opens it either fills its fields with defaults or loads a selected map object's type, source
 * device, source index, icon and name. The source-device and source-index selection handlers then
 * rebuild the index combo box and work out the object name from one of three places: the device
 * list, CMS digital I/O entries listed after the devices, or a dio.cgi query to the device.
 * Navigation buttons move through trail_list, with cur_trail_idx as the cursor; each move reloads
 * cur_map, syncs the tree control and raises goto_map. Input-format checks and a size-capped debug
 * log support the rest.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices; // DllImport
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Microsoft.Win32;
using System.Xml.Serialization;

using TalvaTor;
using SetupHelperDll;
#endregion

namespace MapCtl
{
    /// <summary>
    /// Interaction logic for CMapCtl.xaml
    /// </summary>
    public partial class CMapCtl : UserControl
    {
        /// <summary>
        /// Appends a timestamped line to a debug log, choosing the server or client directory by
        /// IS_CMS_SERVER. Once the log passes 50,000,000 bytes it is moved to the second file name,
        /// and the next call recreates the first file. Any exception is swallowed, so a logging
        /// failure never reaches the caller.
        /// </summary>
        void WriteDebugMsg(string func, string str)
        {
            // too much debug msg, in field
            try
            {  
                string fpath_name = IS_CMS_SERVER ? @"c:\ProgramData\PridaTro\CMSP\MapDebug.txt" :@"c:\ProgramData\PridaTro\CMS\MapDebug.txt";
                string fpath_name1 = IS_CMS_SERVER ? @"c:\ProgramData\PridaTro\CMSP\MapDebug1.txt" : @"c:\ProgramData\PridaTro\CMS\MapDebug1.txt";
                // A newly created log gets a "Debug begin" header line before its first entry.
                if (!File.Exists(fpath_name))
                {
                    using (StreamWriter sw = File.CreateText(fpath_name))
                    {
                        sw.WriteLine("{0} : Debug begin...", DateTime.Now);
                    }
                }
                using (StreamWriter sw = File.AppendText(fpath_name))
                {
                    sw.WriteLine("{0} {1} : {2}",  DateTime.Now, func, str);
                    // The writer is closed here, before the size check, so the file is no longer
                    // held open when it is moved below.
                    sw.Close();
                    FileInfo inf = new FileInfo(fpath_name);
                    if (inf.Length > 50 * 1000 * 1000)
                    {
                        File.Move(fpath_name, fpath_name1);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Recomputes the object name whenever the source index changes. While the index combo box
        /// is disabled, changes are ignored.
        /// </summary>
        private void cbox_sourc_index_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if( cbox_sourc_index.IsEnabled == false)
                return;
            
            if( REMOTE_SERVER == true)
            {
                // On a remote server, name and IP come from setup_obj_source_ip_and_name with the
                // 0-based selected index.
                setup_obj_source_ip_and_name((IconTab.OBJ_TYPE)(cbox_object_type.SelectedIndex + 1), cbox_sourc_index.SelectedIndex);
            }
            else
            {
                if (dev_list == null)
                    return;
                
                // Index items hold 1-based numbers, so a selected value of 3 gives i = 2; no
                // selection gives -1.
                int i = ((cbox_sourc_index.SelectedValue == null) ? -1 : (int)cbox_sourc_index.SelectedValue - 1);

                if (cbox_source_device.SelectedIndex == -1)
                    return;

                // Type combo positions are 0-based while OBJ_TYPE values start at 1, hence the +1.
                // IP-BPX names come from ext_list and skip device lookup.
                if( cbox_object_type.SelectedIndex != -1 && (cbox_object_type.SelectedIndex+1) == (int)IconTab.OBJ_TYPE.OBJ_IPBPX)
                {
                    if (i != -1 && i < ext_list.Count)
                        tbox_object_name.Text = ext_list[i].name;
                    return;
                }

                // Positions at or past dev_list.Count are CMS DIO entries placed after the
                // devices. With 4 devices, position 5 is CMS DIO entry 1.
                if (cbox_source_device.SelectedIndex >= dev_list.Count)
                {
                    int obj_type = cbox_object_type.SelectedIndex + 1;
                    int source_device = cbox_source_device.SelectedIndex - dev_list.Count;
                    if (obj_type == (int)IconTab.OBJ_TYPE.OBJ_DIN)
                    {
                        tbox_object_name.Text = query_cms_dio_object_name(true, source_device, cbox_sourc_index.SelectedIndex);
                    }
                    else if (obj_type == (int)IconTab.OBJ_TYPE.OBJ_DOUT)
                    {
                        tbox_object_name.Text = query_cms_dio_object_name(false, source_device, cbox_sourc_index.SelectedIndex);
                    }
                    else
                    {
                        tbox_object_name.Text = "";
                    }
                    return;
                }

                // A regular device is queried for the name of the chosen object type at index i.
                tbox_object_name.Text = query_object_name(dev_list[cbox_source_device.SelectedIndex],
                    (IconTab.OBJ_TYPE)(cbox_object_type.SelectedIndex + 1), i);
            }
        }
        /// <summary>
        /// Closes the popup while the file dialog is shown. HIDE_POPUP_DLG = 1 makes
        /// popup_add_object_Opened skip its field reset when the popup reopens.
        /// </summary>
        private void btn_load_map_Click(object sender, RoutedEventArgs e)
        {
            popup_add_object.IsOpen = false;

            HIDE_POPUP_DLG = 1;

            OpenFileDialog dlg = new OpenFileDialog();
            
            dlg.Filter = "Images files(*.JPG;*.GIF;*.PNG;*.TIF;*.TIFF;*.BMP)|*.JPG;*.GIF;*.PNG;*.TIF;*.TIFF;*.BMP|All files (*.*)|*.*";
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.Title = FindResource("Choose a Map") as string;
            
            bool? r = dlg.ShowDialog();
            // On cancel, the preview image and file name keep their previous values.
            if (r == true && dlg.FileName != null )
            {
                // The chosen path becomes both the preview image source and the text of
                // tbox_map_fname.
                Uri uri = new Uri(dlg.FileName, UriKind.RelativeOrAbsolute);

                BitmapImage b = new BitmapImage(uri);
                img_map_preview.Source = b;

                tbox_map_fname.Text = dlg.FileName;
            }
                        
            // The popup reopens while the flag is still 1, so the Opened handler returns early and
            // keeps the user's entries and the new preview. The flag is cleared only afterward.
            popup_add_object.IsOpen = true;

            HIDE_POPUP_DLG = 0;
        }

        /// <summary>
        /// Counts only OBJ_MAP objects directly in this map's list; nested maps are not descended
        /// into. A null map or list gives 0.
        /// </summary>
        int get_map_obj_count(MapInfo map)
        {
            int map_count = 0;
            if (map == null || map.obj_list == null)
                return 0;
            foreach (MapObj o in map.obj_list)
            {
                if (o.type == IconTab.OBJ_TYPE.OBJ_MAP)
                    map_count++;
            }
            return map_count;
        }

        /// <summary>
        /// Prepares the popup for a new object by selecting the first entry of every combo box.
        /// </summary>
        private void reset_popup_add_object()
        {
            cbox_object_type.SelectedIndex = 0;
            cbox_sourc_index.SelectedIndex = 0;
            cbox_source_device.SelectedIndex = 0;
            cbox_obj_icon.SelectedIndex = 0;

            int i = 0;
            // Converts the 1-based item value to a 0-based channel index; with no value, i stays
            // 0.
            if (cbox_sourc_index.SelectedValue != null)
                i = (int)cbox_sourc_index.SelectedValue - 1;

            // In CMS mode with devices, the default name is the first device's camera name, or
            // "Camera01" if the query returns empty. The source IP is that device's address.
            if (IS_CMS && dev_list != null && dev_list.Count > 0)
            {
                tbox_object_name.Text = query_object_name(dev_list[0], IconTab.OBJ_TYPE.OBJ_CAM, i);
                if (tbox_object_name.Text == "")
                    tbox_object_name.Text = "Camera01";

                tbox_source_ip.Text = dev_list[0].IPAddress;
            }
            else
            {
                // show default device/object name
                setup_obj_source_ip_and_name((IconTab.OBJ_TYPE)(cbox_object_type.SelectedIndex + 1), i);
            }

            // A new object starts with no map file and no preview.
            tbox_map_fname.Text = "";
            img_map_preview.Source = null;
        }

        /// <summary>
        /// Maps a stored object id to its position in cbox_source_device. When CMS DIO data exists,
        /// ids of -100 or below encode DIO entries: -100 is entry 0 and -103 is entry 3. The entry
        /// is offset by dev_list.Count, so with 4 devices id -102 gives position 6. Other ids are
        /// matched against NvrId; -1 means not found or no list.
        /// </summary>
        int search_dev_list_idx_by_Id(int id)
        {
            if (has_cms_dio_data && id <= -100)
            {
                int idx = ((id + 100) * -1);
                if (idx < 0)
                    return (-1);
                if (dev_list == null)
                    return idx;
                return idx + dev_list.Count;
            }
                
            if (dev_list == null)
                return (-1);
            int i = 0;
            foreach (CMS_Device dev in dev_list)
            {
                if (dev.NvrId == id)
                    return i;
                i += 1;
            }
            return (-1);
        }

        
        // obj_index start from 0
        string query_object_name(CMS_Device dev, IconTab.OBJ_TYPE obj_type, int obj_index)
        {
            // Builds the display name for one object of a device, with obj_index 0-based. For
            // cameras and DIO it also disables the name box. A null device gives "".
            if (dev == null)
                return "";

            // On the server the stored LoginPass is decrypted before use; elsewhere it is used as
            // stored.
            string lpass = dev.LoginPass; // CMS
            if( IS_CMS_SERVER)
            {
              SolrevexVideoCrypto avc = new SolrevexVideoCrypto();
              lpass = avc.ap_decrypt(dev.LoginPass+":" + dev.LoginPass);
            }
            
            switch (obj_type)
            {
                case IconTab.OBJ_TYPE.OBJ_CAM:
                    tbox_object_name.IsEnabled = false;
                    // A camera takes its cached name first; otherwise the alias plus a two-digit
                    // 1-based channel, so alias "NVR1" with index 4 gives "NVR1-CH05".
                    string cam_name_list = get_dev_name_list(dev.NvrId, obj_index, IconTab.OBJ_TYPE.OBJ_CAM);
                    if( cam_name_list != "")
                        return cam_name_list;
                    return dev.Alias + "-CH" + (obj_index + 1).ToString("00");

                case IconTab.OBJ_TYPE.OBJ_DIN:
                case IconTab.OBJ_TYPE.OBJ_DOUT:
                    tbox_object_name.IsEnabled = false;

                    // With an updated name list, DIO names come from the cache without a network
                    // request. The fallback is the alias with an unnumbered "-DI" or "-DO".
                    if (dev_name_list_updated)
                    {
                        string dio_name = get_dev_name_list(dev.NvrId, obj_index, obj_type);
                        if (dio_name != "")
                            return dio_name;
                        if( obj_type == IconTab.OBJ_TYPE.OBJ_DIN)
                            return dev.Alias + "-DI";
                        else if(obj_type == IconTab.OBJ_TYPE.OBJ_DOUT)
                            return dev.Alias + "-DO";
                        return "";
                    }

                    // Otherwise the device's dio.cgi is queried, using the HTTPS constructor when
                    // UseSSL is 1.
                    CGIRequest cgi_dio = new CGIRequest(dev.IPAddress, dev.HttpPort, dev.LoginUser, lpass, "dio.cgi");
                    if (dev.UseSSL == 1)
                        cgi_dio = new CGIRequest(dev.IPAddress, dev.HttpPort, dev.HttpsPort, dev.LoginUser, lpass, "dio.cgi", true);

                    // diocfg_list is a shared field refilled by every query.
                    // set_dio_cbox_source_index and the source-device handler read it afterwards.
                    if (diocfg_list == null)
                        diocfg_list = new List<DioConfig>();
                    else
                        diocfg_list.Clear();

                    cgi_dio.set_cgi_param("name", dev.LoginUser);
                    cgi_dio.set_cgi_param("passwd", lpass);
                    cgi_dio.set_cgi_param("action", "get");

                    // A non-zero GetResponse result is treated as failure and gives the alias,
                    // "-DI" and obj_index + 1 without parsing.
                    if (cgi_dio.GetResponse(3) != 0)
                    {
                        return dev.Alias + "-DI" + (obj_index + 1).ToString();
                    }
                    else
                    {
                        // A parse failure gives ""; an empty config list or a negative index gives
                        // the alias with "-DI".
                        if (cgi_dio.ParseXmlToConfigData(diocfg_list) != 0)
                            return "";

                        if (diocfg_list.Count < 1 || obj_index < 0)
                            return dev.Alias + "-DI";

                        if (obj_type == IconTab.OBJ_TYPE.OBJ_DIN)
                        {
                            // Past the configured names, numbering restarts after the list. With 4
                            // names, obj_index 5 gives "-DI2"; with no name list, obj_index 5
                            // gives "-DI6".
                            if (diocfg_list[0].din_name == null || obj_index >= diocfg_list[0].din_name.Count)
                                return dev.Alias + "-DI" + ((obj_index - (diocfg_list[0].din_name == null ? 0 : diocfg_list[0].din_name.Count)) + 1).ToString();
                            else
                            {
                                if (obj_index < diocfg_list[0].din_name.Count)
                                {
                                    // An empty configured name falls back to the alias and a
                                    // 1-based number, so index 0 gives "-DI1".
                                    if (diocfg_list[0].din_name[obj_index] == "")
                                        return dev.Alias + "-DI" + (obj_index + 1).ToString();
                                    return diocfg_list[0].din_name[obj_index];
                                }
                                else
                                    return dev.Alias + "-DI"; // unexpected index
                            }
                        }
                        else
                        {
                            // Outputs follow the same rules as inputs, using dout_name and "-DO".
                            if (diocfg_list[0].dout_name == null || obj_index >= diocfg_list[0].dout_name.Count)
                                return dev.Alias + "-DO" + ((obj_index - (diocfg_list[0].dout_name == null ? 0 : diocfg_list[0].dout_name.Count)) + 1).ToString();
                            else
                            {
                                if (obj_index < diocfg_list[0].dout_name.Count)
                                {
                                    if (diocfg_list[0].dout_name[obj_index] == "")
                                        return dev.Alias + "-DO" + (obj_index + 1).ToString();
                                    return diocfg_list[0].dout_name[obj_index];
                                }
                                else
                                    return dev.Alias + "-DO"; // unexpected index
                            }
                        }
                    }
                case IconTab.OBJ_TYPE.OBJ_NVR:
                    return dev.Alias;

                // IO devices add a 1-based suffix only for obj_index 0 or more: index 2 gives
                // "IO-Device3" and -1 gives "IO-Device". On a remote server the alias prefix is
                // left off.
                case IconTab.OBJ_TYPE.OBJ_DEVICE:
                    if( REMOTE_SERVER == true)
                        return "IO-Device" + ((obj_index >= 0) ? (obj_index+1).ToString() : "");
                    return dev.Alias + "-IO-Device" + ((obj_index >= 0) ? (obj_index+1).ToString() : "");
            }
            return "";

            
        }

        /// <summary>
        /// Loads an existing map object into the popup. The type position is type - 1, and the
        /// index combo box is selected by value source_index + 1 because its items are 1-based
        /// numbers.
        /// </summary>
        private void reset_popup_add_object(MapObj obj)
        {
            cbox_object_type.SelectedIndex = (int)obj.type - 1; // map obj type from 1
            cbox_sourc_index.SelectedValue = obj.source_index + 1; // index
            cbox_obj_icon.SelectedIndex = IconTab.get_icon_idx(obj.type, obj.icon_id);

            if (obj.type == IconTab.OBJ_TYPE.OBJ_DEVICE || obj.type == IconTab.OBJ_TYPE.OBJ_DIN
                || obj.type == IconTab.OBJ_TYPE.OBJ_DOUT)
            {
                // Device, input and output objects select their source device by the stored IP,
                // which is the combo box's value.
                cbox_source_device.SelectedValue = obj.source_ip;// device

                // IO-Device do not have cbox_sourc_index. Skip it!!
                 if( obj.type != IconTab.OBJ_TYPE.OBJ_DEVICE)
                 {
                      if( REMOTE_SERVER == true)
                      {
                           cbox_sourc_index.SelectedIndex = obj.source_index;
                      }
                      else
                      {
                            // A CMS DIO object (db_id -100 or below) has its index list rebuilt by
                            // set_cms_dio_cbox_source_index. It then returns, skipping the name
                            // lookup and preview steps below.
                            if(has_cms_dio_data && obj.db_id <=-100)
                            {
                                set_cms_dio_cbox_source_index(obj);
                                return;
                            }
                            cbox_sourc_index.SelectedValue = obj.source_index + 1;
                      }
                 }
            }
            // The bpx existed on the map will has bpx name already, and no precondition to get bpx name as others
            else if( obj.type == IconTab.OBJ_TYPE.OBJ_IPBPX)
            {
                // IP-BPX uses the stored 0-based index directly and keeps its stored name.
                cbox_sourc_index.SelectedIndex = obj.source_index;
                tbox_object_name.Text = obj.name;
                return;
            }

            // The name box is editable only when not on a remote server; query_object_name may
            // disable it again.
            tbox_object_name.IsEnabled = REMOTE_SERVER ? false : true;
            if (IS_CMS)
            {
                // When the device is not found, the object's own source_ip is cleared and its
                // stored name is shown.
                int idx = search_dev_list_idx_by_Id(obj.db_id);
                cbox_source_device.SelectedIndex = idx;
                if (idx == -1) // not found, do not set db_id and source_ip, follow map
                {
                    obj.source_ip = ""; // clear ip
                    tbox_object_name.Text = obj.name;
                }
                else
                {
                    // refresh db_id and source_ip from the device list
                    if (!has_cms_dio_data && obj.db_id >= 0)
                    {
                        // The refresh from the device list happens only without CMS DIO data and
                        // for non-negative ids.
                        obj.db_id = dev_list[idx].NvrId;
                        obj.source_ip = dev_list[idx].IPAddress;
                    }

                    // IO devices keep their stored name. NVR objects show the combo box value and
                    // lock the name box.
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_DEVICE)
                    {
                        tbox_object_name.Text = obj.name;
                    }
                    else if (obj.type == IconTab.OBJ_TYPE.OBJ_NVR)
                    {
                        tbox_object_name.Text = cbox_source_device.SelectedValue as string;
                        if (tbox_object_name.IsEnabled == true)
                            tbox_object_name.IsEnabled = false;
                    }
                    else if (has_cms_dio_data && idx >= dev_list.Count)
                    {
                        // Positions past dev_list.Count name a CMS DIO input or output through
                        // query_cms_dio_object_name, using the DIO entry number and the 0-based
                        // selected index.
                        if (cbox_source_device.SelectedIndex >= dev_list.Count)
                        {
                            int obj_type = cbox_object_type.SelectedIndex + 1;
                            int source_device = cbox_source_device.SelectedIndex - dev_list.Count;
                            if (obj_type == (int)IconTab.OBJ_TYPE.OBJ_DIN)
                            {
                                tbox_object_name.Text = query_cms_dio_object_name(true, source_device, cbox_sourc_index.SelectedIndex);
                            }
                            else if (obj_type == (int)IconTab.OBJ_TYPE.OBJ_DOUT)
                            {
                                tbox_object_name.Text = query_cms_dio_object_name(false, source_device, cbox_sourc_index.SelectedIndex);
                            }
                            else
                            {
                                tbox_object_name.Text = "";
                            }
                        }
                        else
                        {
                            tbox_object_name.Text = query_object_name(dev_list[cbox_source_device.SelectedIndex],
                                (IconTab.OBJ_TYPE)(cbox_object_type.SelectedIndex + 1), cbox_sourc_index.SelectedIndex);
                        }
                    }
                    else
                    {
                        // Other types query the device with the object's stored 0-based
                        // source_index.
                        tbox_object_name.Text = query_object_name(dev_list[idx], obj.type, obj.source_index);
                    }
                }
            }
            else
            {
                // Outside CMS the stored IP and name are shown unchanged.
                tbox_source_ip.Text = obj.source_ip; // device ip
                tbox_object_name.Text = obj.name;
            }

            tbox_map_fname.Text = "";
            if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
            {
                // A map object previews its image file DEF_DIR_MAP_FILE/uuid, resolved against the
                // entry assembly's location. If that path fails, the current preview is left as it
                // was.
                MapInfo map = obj.mapinfo;
                Uri baseUri = new Uri(Assembly.GetEntryAssembly().Location);
                string map_path = DEF_DIR_MAP_FILE + "/" + map.uuid.ToString();
                Uri theUri = new Uri(baseUri, map_path);


                BitmapImage biSrc = new BitmapImage();
                try
                {
                    biSrc.BeginInit();
                    biSrc.UriSource = theUri;
                    // OnLoad reads the whole image at EndInit, and IgnoreImageCache rereads the
                    // file instead of reusing a cached bitmap for the same URI. A replaced map
                    // file therefore shows its current content.
                    biSrc.CacheOption = BitmapCacheOption.OnLoad;
                    biSrc.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    biSrc.EndInit();
                }
                catch (Exception ee)
                {
                     // On failure, both paths and the error message are logged and the preview is
                     // not changed.
                     WriteDebugMsg("reset_popup_add_object:baseUri=", Assembly.GetEntryAssembly().Location);
                     WriteDebugMsg("reset_popup_add_object:map_path=", map_path);
                     WriteDebugMsg("reset_popup_add_object", ee.Message);
                     return;
                }
                img_map_preview.Source = biSrc;
            }
        }
        private void popup_add_object_Opened(object sender, EventArgs e)
        {
            // Skipped while the file dialog has the popup hidden, so the user's entries survive
            // the reopen.
            if (HIDE_POPUP_DLG == 1)
            {
                return;
            }

            // cur_select_obj_idx of -1 means a new object is being added; otherwise that object of
            // cur_map is edited.
            if (cur_select_obj_idx == -1)
            {
                reset_popup_add_object();
                return;
            }

            reset_popup_add_object(cur_map.obj_list[cur_select_obj_idx]);
        }

        private void set_cms_dio_cbox_source_index(MapObj obj)
        {
            // Decodes the DIO entry number with the same rule as search_dev_list_idx_by_Id: db_id
            // -101 gives entry 1 and combo position dev_list.Count + 1.
            int source_device = (obj.db_id + 100) * -1; // 100=切換臨界值
            if (source_device < 0)
                return;

            // use object ID to find combo box index
            cbox_source_device.SelectedIndex = (source_device + ((dev_list != null) ? dev_list.Count : 0));
            // The input or output count of the chosen DIO device.
            int iconut_count = ((obj.type == IconTab.OBJ_TYPE.OBJ_DIN) ? cms_diocfg_list[0].dev[source_device].num_di : cms_diocfg_list[0].dev[source_device].num_do);
            // The index list is rebuilt as 1..num_di for inputs or 1..num_do for outputs from the
            // first cms_diocfg_list entry. The stored 0-based index is then selected by position.
            cbox_sourc_index.Items.Clear();
            for (int i = 0; i < iconut_count; i++)
            {
                cbox_sourc_index.Items.Add(i + 1);
            }
            cbox_sourc_index.SelectedIndex = obj.source_index;
        }

        /// <summary>
        /// Outside CMS, appends 1-based numbers up to num_di or num_do of the selected device from
        /// diocfg_list[0]. It does not clear the list; the caller clears it first. It returns
        /// without change when there is no config or the device position is outside its dev list.
        /// </summary>
        private void set_dio_cbox_source_index(IconTab.OBJ_TYPE type)
        {
            if (diocfg_list == null || diocfg_list.Count == 0)
                return;

            int dev_index = cbox_source_device.SelectedIndex;
            if (dev_index == -1 || dev_index >= diocfg_list[0].dev.Count)
                return;

            int io_count = type == IconTab.OBJ_TYPE.OBJ_DIN ? 
                diocfg_list[0].dev[dev_index].num_di : diocfg_list[0].dev[dev_index].num_do;
            for (int i = 0; i < io_count; i++)
            {
                cbox_sourc_index.Items.Add(i + 1);
            }
        }

        private void cbox_source_device_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows a wait cursor while lists are rebuilt; every return path below clears it
            // again.
            Mouse.OverrideCursor = Cursors.Wait;

            if( REMOTE_SERVER == true)
            {
               // On a remote server, name and IP are reset for index 0 and only DIO types rebuild
               // the index list from diocfg_list. The first index is then selected.
               int type = cbox_object_type.SelectedIndex + 1;
               setup_obj_source_ip_and_name((IconTab.OBJ_TYPE)type, 0);
               
               int device = cbox_source_device.SelectedIndex;
               if( device == -1 || diocfg_list == null || diocfg_list.Count <= 0 )
               {
                   Mouse.OverrideCursor = null;
                   return;
               }

               switch(type)
               {
                case (int) IconTab.OBJ_TYPE.OBJ_DIN:
                    cbox_sourc_index.Items.Clear();
                    if (diocfg_list[0].dev == null || device >= diocfg_list[0].dev.Count)
                       break;
                    for (int i = 0; i < diocfg_list[0].dev[device].num_di; i++)
                    {
                       cbox_sourc_index.Items.Add(i + 1);
                    }
                    break;
                case (int) IconTab.OBJ_TYPE.OBJ_DOUT:
                    cbox_sourc_index.Items.Clear();
                    if (diocfg_list[0].dev == null || device >= diocfg_list[0].dev.Count)
                       break;
                    for (int i = 0; i < diocfg_list[0].dev[device].num_do; i++)
                    {
                       cbox_sourc_index.Items.Add(i + 1);
                    }
                    break;
                }

                cbox_sourc_index.SelectedIndex = 0;
                Mouse.OverrideCursor = null;
                return;
            }
            
            if (dev_list == null)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            int dev_index = cbox_source_device.SelectedIndex;
            if (dev_index == -1)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            int obj_type = cbox_object_type.SelectedIndex + 1;
            bool is_cms_dio = false;
            // Positions at or past dev_list.Count are CMS DIO entries, whose IP comes from
            // get_cms_dio_source_ip with the offset removed.
            if (dev_index >= dev_list.Count)
            {
                tbox_source_ip.Text = get_cms_dio_source_ip(dev_index - dev_list.Count);
                is_cms_dio = true;
            }
            else
            {
                tbox_source_ip.Text = dev_list[dev_index].IPAddress; // device ip
            }

            // For an NVR object the name is the selected device's combo value.
            if (obj_type == (int)IconTab.OBJ_TYPE.OBJ_NVR)
            {
                tbox_object_name.Text = cbox_source_device.SelectedValue as string;
            }

            cbox_sourc_index.Items.Clear();
            switch (obj_type)
            {
                // Camera items are ChannelList entries plus one, so gaps carry through: channels
                // {0, 2} list as 1 and 3. A CMS DIO entry has no cameras, so the list stays empty.
                case (int) IconTab.OBJ_TYPE.OBJ_CAM:
                    {
                        if (dev_index >= dev_list.Count)
                        {
                            Mouse.OverrideCursor = null;
                            return;
                        }

                        foreach (Int16 ch in dev_list[dev_index].ChannelList)
                        {
                            int ch_int;
                            ch_int = ch;
                            cbox_sourc_index.Items.Add(ch_int + 1);
                        }

                        break;
                    }

                case (int) IconTab.OBJ_TYPE.OBJ_DIN:
                    // In CMS, regular devices list DinList entries plus one, while CMS DIO entries
                    // list 1..di_num. Outside CMS the config from the last dio.cgi query is used.
                    if (IS_CMS)
                    {
                        if( is_cms_dio == false && dev_index >= dev_list.Count)
                        {
                            Mouse.OverrideCursor = null;
                            return;
                        }

                        int di_num = is_cms_dio ? get_cms_dio_num(true, dev_index - dev_list.Count) : dev_list[dev_index].DinNum;

                        if( is_cms_dio == false)
                        {
                            if (dev_list != null && dev_index < dev_list.Count)
                            {
                                foreach (Int16 ch in dev_list[dev_index].DinList)
                                {
                                    int ch_int;
                                    ch_int = ch;
                                    cbox_sourc_index.Items.Add(ch_int + 1);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < di_num; i++)
                            {
                                cbox_sourc_index.Items.Add(i + 1);
                            }
                        }
                    }
                    else
                        set_dio_cbox_source_index(IconTab.OBJ_TYPE.OBJ_DIN);
                    break;

                case (int) IconTab.OBJ_TYPE.OBJ_DOUT:
                    // Outputs follow the same pattern using DoutList, DoutNum and the CMS DIO
                    // output count.
                    if (IS_CMS)
                    {
                        if ( is_cms_dio == false && dev_index >= dev_list.Count)
                        {
                            Mouse.OverrideCursor = null;
                            return;
                        }

                        int do_num = is_cms_dio==true? get_cms_dio_num(false, dev_index - dev_list.Count) : dev_list[dev_index].DoutNum;

                        if (is_cms_dio == false)
                        {
                            if (dev_list != null && dev_index < dev_list.Count)
                            {
                                foreach (Int16 ch in dev_list[dev_index].DoutList)
                                {
                                    int ch_int;
                                    ch_int = ch;
                                    cbox_sourc_index.Items.Add(ch_int + 1);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < do_num; i++)
                            {
                                cbox_sourc_index.Items.Add(i + 1);
                            }
                        }

                    }
                    else
                        set_dio_cbox_source_index(IconTab.OBJ_TYPE.OBJ_DOUT);
                    break;
            } // end switch

            // set obj default source index and icon, if user select device, will change it earlier.
            if (cur_select_obj_idx == -1 || cur_select_obj_idx >= cur_map.obj_list.Count())
            {
                // A new object selects the first index. An edited object reselects its stored
                // index by 1-based value and shows its icon.
                cbox_sourc_index.SelectedIndex = 0;
            }
            else
            {
                MapObj temp_obj = cur_map.obj_list[cur_select_obj_idx];
                cbox_sourc_index.SelectedValue = temp_obj.source_index + 1;
                // show the object's icon in popup dlg
                cbox_obj_icon.SelectedIndex = IconTab.get_icon_idx(temp_obj.type, temp_obj.icon_id);
            }

            // set object name in popup dlg
            if (cbox_source_device.SelectedIndex >= dev_list.Count)
            {
                // A CMS DIO entry is named through query_cms_dio_object_name with the 0-based
                // selected index, and the name box is locked.
                int obj_type3 = cbox_object_type.SelectedIndex + 1;
                int source_device3 = cbox_source_device.SelectedIndex - dev_list.Count;
                if (obj_type3 == (int)IconTab.OBJ_TYPE.OBJ_DIN)
                {
                    tbox_object_name.Text = query_cms_dio_object_name(true, source_device3, cbox_sourc_index.SelectedIndex);
                }
                else if (obj_type3 == (int)IconTab.OBJ_TYPE.OBJ_DOUT)
                {
                    tbox_object_name.Text = query_cms_dio_object_name(false, source_device3, cbox_sourc_index.SelectedIndex);
                }
                else
                {
                    tbox_object_name.Text = "";
                }
                tbox_object_name.IsEnabled = false;
            }
            else
            {
                // i is the 0-based index taken from the 1-based item value, or -1 with no
                // selection.
                int i = ((cbox_sourc_index.SelectedValue == null) ? -1 : (int)cbox_sourc_index.SelectedValue - 1);
                // boundary check is necessary, otherwise will crash!!
                if (cbox_source_device.SelectedIndex >= 0 && cbox_source_device.SelectedIndex < dev_list.Count()) // already check dev_list not null yet
                {
                    tbox_object_name.Text = query_object_name(dev_list[cbox_source_device.SelectedIndex],
                        (IconTab.OBJ_TYPE)(cbox_object_type.SelectedIndex + 1), i);
                }
            }
            Mouse.OverrideCursor = null;
        }

        public static bool is_valid_ip(string ip)
        {
            string[] ip_str = ip.Split('.');
            if( ip_str.Length < 4)
                return false;
            foreach(string str in ip_str)
            {
                int x = 0;
                if( int.TryParse(str,out x) != true)
                    return false;
            }
            return true;
        }
        public static bool check_valid_input_format(string str, FIELD_ID field)
        {
            // Null or empty input passes for every field.
            if (str == null || str == "")
                return true;
            switch (field)
            {
                case FIELD_ID.FIELD_NAME:
                case FIELD_ID.FIELD_PASSWD:
                    // Names and passwords reject '&', '<', '>' and any control or Unicode symbol
                    // character, such as '+', '=' or '$'.
                    if ((str.IndexOf("&") >= 0) || (str.IndexOf("<") >= 0) || (str.IndexOf(">") >= 0))
                    {
                        return false;
                    }
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (char.IsControl(str[i]) || char.IsSymbol(str[i]))
                        {
                            return false;
                        }
                    }
                    break;

                case FIELD_ID.FIELD_DNS:
                    // Host names may hold only letters, digits, '-' and '.'. A leading hyphen is
                    // rejected.
                    if (str.IndexOf("-")==0 || str.IndexOf("-") == (str.Length - 1))
                    {
                        return false; 
                    }
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (!char.IsLetterOrDigit(str[i]) && str[i] != '-' && str[i] != '.')
                        {
                            return false; 
                        }
                    }
                    break;

                case FIELD_ID.FIELD_NUM: // int 
                    // Numbers allow only digit characters, so a sign is rejected: "-5" fails.
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (!char.IsDigit(str[i]))
                        {
                            return false;
                        }
                    }
                    break;

                case FIELD_ID.FIELD_IP:
                    if (is_valid_ip(str) == false)
                    {
                        return false;
                    }

                    break;

                //  For server si number
                case FIELD_ID.FIELD_SERNO:
                     // Serial numbers allow only letters and digits. Fields with no case here
                     // pass.
                     for (int i = 0; i < str.Length; i++)
                     {
                         if (!char.IsLetterOrDigit(str[i]))
                         {
                             return false;
                         }
                     }
                    break;
            }

            return true;
        }
        private void btn_go_root_Click(object sender, RoutedEventArgs e)
        {
            // Already at the root does nothing. Otherwise the root is reloaded, made current,
            // selected in the tree, appended to the history, and announced through goto_map.
            if (cur_map == map_tree)
                return;

            map_reload(map_tree);
            cur_map = map_tree;

            if (mTreeCntl != null)
            {
                mTreeCntl.set_tree_root_node_selected();
            }
            
            trail_list_append(cur_map);

            // inform event listener
            if (goto_map != null)
                goto_map(map_tree.uuid.ToString());
        }

        private void btn_go_parent_Click(object sender, RoutedEventArgs e)
        {
            // At the root, only the tree selection and goto_map notice are repeated, without a
            // reload or history entry.
            if (cur_map == map_tree)
            {
                if (mTreeCntl != null)
                {
                    mTreeCntl.set_tree_root_node_selected();
                }

                // inform event listener
                if (goto_map != null)
                    goto_map(map_tree.uuid.ToString());
                return;
            }
            if (cur_map == null || cur_map.parent == null)
                return;
            // cur_map moves to its parent before the reload, history append and notice, so all
            // three see the parent.
            cur_map = cur_map.parent;
            map_reload(cur_map);

            if (mTreeCntl != null)
            {
                mTreeCntl.set_tree_parent_node_selected();
            }

            trail_list_append(cur_map);
           
            // inform event listener
            if (goto_map != null)
                goto_map(get_mapinfo_uuid(cur_map));
        }

        /// <summary>
        /// Syncs the tree with cur_map. A map without a parent selects the root node. Otherwise the
        /// parent's object whose mapinfo uuid matches cur_map is found, and its node is selected by
        /// the object's uuid.
        /// </summary>
        private void set_tree_node_selected()
        {
            if (cur_map == null || cur_map.parent == null)
            {
                if (mTreeCntl != null)
                {
                    mTreeCntl.set_tree_root_node_selected();
                }
                return;
            }

            MapObj obj = null;
            foreach (MapObj o in cur_map.parent.obj_list)
            {
                if(o.mapinfo != null && o.mapinfo.uuid == cur_map.uuid)
                {
                    obj = o;
                    break;
                }
            }
            // When the parent has no object for this map, the parent node is unselected instead.
            if (obj == null)
            {
                if (mTreeCntl != null)
                {
                    mTreeCntl.set_tree_parent_node_unselected();
                }

                return;
            }

            if (mTreeCntl != null)
            {
                mTreeCntl.set_tree_node_skip_selected(obj.uuid.ToString());
            }  
        }


        private void btn_go_prev_Click(object sender, RoutedEventArgs e)
        {
            // Moves the history cursor back one map, then reloads it, syncs the tree and notifies
            // listeners. At the start of the history nothing changes.
            MapInfo node = trail_list_previous();
            if (node == null)
                return;
            cur_map = node;

            map_reload(cur_map);

            set_tree_node_selected();

            // inform event listener
            if (goto_map != null)
                goto_map(get_mapinfo_uuid(cur_map));
            
        }

        private void btn_go_next_Click(object sender, RoutedEventArgs e)
        {
            // Moves the history cursor forward one map and updates the view the same way as going
            // back.
            MapInfo node = trail_list_next();
            if (node == null)
                return;
            cur_map = node;

            map_reload(cur_map);

            set_tree_node_selected();
            
            // inform event listener
            if (goto_map != null)
                goto_map(get_mapinfo_uuid(cur_map));
        }

        /// <summary>
        /// Records a visited map in a history like a web browser's.
        /// </summary>
        private void trail_list_append(MapInfo node)
        {
            if (node == null)
                return;

            if (trail_list == null)
                trail_list = new List<MapInfo>();
            
            // same node, ignore.
            if( (trail_list.Count - 1) > 0 && node == trail_list[trail_list.Count-1])
                return;

            // remove all nodes after cur_idx
            for (int i = trail_list.Count - 1; i > cur_trail_idx; i--)
                trail_list.RemoveAt(i);

            trail_list.Add(node);
            cur_trail_idx = trail_list.Count - 1;

            // for closing button sensitivity
            if (stpan_menu.Visibility == Visibility.Collapsed ||
                stpan_menu.Visibility == Visibility.Hidden)
                stpan_menu.Visibility = Visibility.Visible;

            set_menu_button_sensitive();
        }

        private void set_menu_button_bitmap(Button btn, bool sensitive)
        {
            // Changes a navigation button's enabled state and image only when the state actually
            // changes. The next button uses the AP images and the others the PP images, with _0
            // when enabled and _1 when disabled.
            if (btn.IsEnabled == sensitive)
                return;

            btn.IsEnabled = sensitive;
            Image img = btn.Content as Image;

            BitmapImage b = new BitmapImage();
            try
            {
                b.BeginInit();

                // locate images resource correctly
                if (btn == btn_go_next)
                {
                    // getBitmapUriString receives both a relative path and a pack URI for the same
                    // image.
                    b.UriSource = sensitive == true ? new Uri(getBitmapUriString("/map_images/function-map-AP_0.png", "pack://application:,,,/MapCtl;component/map_images/function-map-AP_0.png"))
                        : new Uri(getBitmapUriString("/map_images/function-map-AP_1.png", "pack://application:,,,/MapCtl;component/map_images/function-map-AP_1.png"));
                }
                else
                {
                    b.UriSource = sensitive == true ?  new Uri(getBitmapUriString("/map_images/function-map-PP_0.png", "pack://application:,,,/MapCtl;component/map_images/function-map-PP_0.png"))
                        :  new Uri(getBitmapUriString("/map_images/function-map-PP_1.png", "pack://application:,,,/MapCtl;component/map_images/function-map-PP_1.png"));
                }
                b.EndInit();
                img.Source = b;
            }
            catch (System.Exception ex) { Console.WriteLine("set_menu_button_bitmap : {0}", ex.Message); }

        }

        /// <summary>
        /// Button states follow the cursor. With fewer than two entries both are off. With 3
        /// entries, cursor 1 turns both on, and cursor 2 turns next off and prev on.
        /// </summary>
        private void set_menu_button_sensitive()
        {
            if (trail_list == null ) 
                return;
            if (trail_list.Count <= 1)
            {
                set_menu_button_bitmap(btn_go_prev, false);
                set_menu_button_bitmap(btn_go_next, false);
                return;
            }
            // enable has_next
            if (cur_trail_idx < (trail_list.Count - 1))
            {
                set_menu_button_bitmap(btn_go_next, true);
            }
            else if (cur_trail_idx == (trail_list.Count - 1))
            {
                set_menu_button_bitmap(btn_go_next, false);
            }

            // enable has_prev
            if (cur_trail_idx > 0)
            {
                set_menu_button_bitmap(btn_go_prev, true);
            }
            else if (cur_trail_idx <= 0)
            {
                set_menu_button_bitmap(btn_go_prev, false);
            }
        }

        /// <summary>
        /// Moves the cursor back one entry and returns that map, or returns null when already at
        /// the first entry. The buttons are refreshed either way, so cursor 2 returns entry 1.
        /// </summary>
        private MapInfo trail_list_previous()
        {
            if (trail_list == null ) 
            {
               set_menu_button_sensitive();
               return null;
           }
            // determine idx
            if ((cur_trail_idx - 1) < 0 || cur_trail_idx - 1 >= trail_list.Count)
            {
                set_menu_button_sensitive();
                return null;
            }
            cur_trail_idx--;

            set_menu_button_sensitive();

            // return node
            return trail_list[cur_trail_idx];
        }

        /// <summary>
        /// Moves the cursor forward one entry and returns that map, or returns null at the last
        /// entry. The buttons are refreshed either way.
        /// </summary>
        private MapInfo trail_list_next()
        {
             if (trail_list == null ) 
             {
                set_menu_button_sensitive();
                return null;
            }
           // determine idx
            if ((cur_trail_idx + 1) >= trail_list.Count)
            {
                set_menu_button_sensitive();
                return null;
            }
            cur_trail_idx += 1;

            set_menu_button_sensitive();

            // return node
            return trail_list[cur_trail_idx];
        }

        // recursive
        void trail_list_map_tree_remove(MapInfo mapinfo)
        {
            // Removes a map and, depth-first, every submap reached through its OBJ_MAP objects
            // from the history, children before the map itself. List.Remove drops only the first
            // matching entry for each map, and cur_trail_idx is not changed here.
            if( mapinfo == null)
                return;
            if( trail_list == null)
                return;
            if( mapinfo.obj_list != null)
            {
                foreach(MapObj obj in mapinfo.obj_list)
                {
                   if( obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                      trail_list_map_tree_remove(obj.mapinfo);
                }
            }
            trail_list.Remove(mapinfo);       
        }
        /// <summary>
        /// Points the cursor at a map's position in the history. A map not in the list gives -1,
        /// after which trail_list_next moves to entry 0 and trail_list_previous returns null.
        /// </summary>
        void trail_list_set_cur_idx(MapInfo mapinfo)
        {
             if( trail_list == null)
                return;
             cur_trail_idx = trail_list.IndexOf(mapinfo);
        }
    }
}
