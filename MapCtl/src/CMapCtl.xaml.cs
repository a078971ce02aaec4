/*
 * Loads and unloads the map view and keeps the map tree (map.xml) and per-map image files in step
 * between a local map directory and a remote server. restore_mapdb either asks the server for
 * map.xml or loads the local copy. After a download, download_xml_file_completed lists the images
 * whose MD5 no longer matches and fetches them one at a time. upload_mapdb saves and sends
 * map.xml, and upload_xml_completed then sends the image files the server asks for through
 * upload_map_file_completed. Both chains share map_file_list and cur_transfer_map_idx as the queue
 * and cursor, so no other step should rebuild that list while a transfer runs. The remaining
 * handlers create a map from a picked image, show a map's image at its decoded DPI, and rename
 * maps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Linq;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Reflection;

using SetupHelperDll;

namespace MapCtl {
    public partial class CMapCtl : UserControl
    {

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is removed from the
        /// tree and added back. is_loaded splits this into two paths. The first load does the
        /// one-time setup below. Later loads only restart the background refreshes, reload the map
        /// database in remote mode, set the property button's visibility and return early.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (is_loaded == true)
            {
                if (true == REMOTE_SERVER )
                {
                    // Reset before the background fetch starts, so a value left from an earlier
                    // load does not carry over into this one.
                    get_nvrcfg_ready = false;
                    Thread thread2 = new Thread(new ThreadStart(get_nvr_configurations));
                    thread2.Start();

                    restore_mapdb();
                    update_event_info();
                }
                else
                {
                    Thread thread2 = new Thread(new ThreadStart(update_dev_name_list));
                    thread2.Start();

                    if (true == IS_CMS_SERVER)
                    {
                        Thread thread1 = new Thread(new ThreadStart(get_ipbpx_list));
                        thread1.Start();

                    }
                }

                if (true == EDITABLE)
                {
                    btn_property.Visibility = Visibility.Visible;
                }
                else
                {
                    btn_property.Visibility = Visibility.Collapsed;
                }
                return;
            }

            // In server or CMS-server mode this bitmap is loaded before the language and style are
            // applied.
            if (true == REMOTE_SERVER || IS_CMS_SERVER == true )
            {
                loadActuralBitmap();
            }
                
            set_lang_dictionary(lang);
            set_ui_new_style();

            // Declared outside the try block so the catch below can still log the path that
            // failed.
            String path = "";
            try
            {
                // A failure to create the map directory is only logged. The marker-file checks
                // that follow still run and simply find nothing.
                if (!Directory.Exists(DEF_DIR_MAP_FILE))
                {
                    Directory.CreateDirectory(DEF_DIR_MAP_FILE);
                }
            }
            catch (Exception exc)
            {
                WriteDebugMsg("UserControl_Loaded", "Directory.CreateDirectory(DEF_DIR_MAP_FILE):" + exc.Message);
            }
            try
            {
                // Only the presence of the marker file is checked, never its contents. An existing
                // show_attach_name file under the per-user AppData\map folder turns attachment
                // labels on.
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\map";
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        WriteDebugMsg("UserControl_Loaded", "Directory.CreateDirectory(path):" + ex.Message + ",path=" + path);
                    }
                }

                if (File.Exists(path + "\\show_attach_name") == true)
                {
                    chk_label_enable.IsChecked = true;
                }
                else
                {
                    chk_label_enable.IsChecked = false;
                }

                // The map_popup marker in MapWindow's map directory chooses window mode over
                // embedded mode. In window mode, a show_attach_name marker there can also turn
                // labels on. Nothing in this branch turns them off, so either marker is enough to
                // enable them.
                if (File.Exists(MapWindow.DEF_DIR_MAP_FILE + "\\map_popup") == true)
                {
                    rad_window.IsChecked = true;
                    if (File.Exists(MapWindow.DEF_DIR_MAP_FILE + "\\show_attach_name") == true)
                    {
                        chk_label_enable.IsChecked = true;
                    }
                    Console.WriteLine("!!!!!! ====> rad_window.IsChecked = true");
                }
                else
                {
                    rad_embeded.IsChecked = true;
                    Console.WriteLine("!!!!!! ====> rad_embeded.IsChecked = true" );
                }

                Console.WriteLine("======== > show_attach_name : patch={0} existed={1}", path + "\\show_attach_name", File.Exists(path + "\\show_attach_name"));
            }
            catch(Exception exc)
            {
                Console.WriteLine("check map properties : {0} !!!  path={1} DEF_DIR_MAP_FILE={2}", exc.Message, path, DEF_DIR_MAP_FILE);
                WriteDebugMsg("UserControl_Loaded", exc.Message);
                WriteDebugMsg("UserControl_Loaded", "Exception: !!! show_attach_name=" + path + "\\show_attach_name" + ",DEF_DIR_MAP_FILE=" + DEF_DIR_MAP_FILE + ",MapWindow.DEF_DIR_MAP_FILE=" + MapWindow.DEF_DIR_MAP_FILE);
            }

            if (true == EDITABLE)
            {
                btn_property.Visibility = Visibility.Visible;
            }
            else
            {
                btn_property.Visibility = Visibility.Collapsed;
            }
            
            popup_icon_property.PlacementTarget = btn_property;

            // Index i holds the text for i*10 percent, so eleven entries run from "0 %" to "100
            // %". For example, index 5 is "50 %".
            cbox_icon_scale.Items.Clear();
            for (int i = 0; i < 11; i++)
            {
                cbox_icon_scale.Items.Add((i * 10).ToString() + " %");
            }

            // The stored icon properties must be read before the UI is updated to show them.
            get_icon_property();

            update_ui_icon_property();
            if (REMOTE_SERVER )
            {
                Thread thread1 = new Thread(new ThreadStart(get_nvr_configurations));
                thread1.Start();
            }


            // Set at this point so every later Loaded event takes the early-return path above.
            is_loaded = true;

            root_canvas_set_size(image_root);

            if( true == IS_CMS_SERVER || true == REMOTE_SERVER )
            {
                restore_mapdb();
            }

            if (false == REMOTE_SERVER)
            {
                Thread thread2 = new Thread(new ThreadStart(update_dev_name_list));
                thread2.Start();
            }


            if (true == IS_CMS_SERVER )
            {
                Thread thread1 = new Thread(new ThreadStart(get_ipbpx_list));
                thread1.Start();
            }

            // cms_lite is set before ParseSndConfig so the flag is already in place when the
            // settings are parsed. It is set only for a CMS client that is not itself the CMS
            // server.
            cs = new SetupHelperDll.ClientSettings();
            if (true == IS_CMS && false == IS_CMS_SERVER)
            {
                cs.cms_lite = true;
            }
            cs.ParseSndConfig();
            initial_popup_add_object_dlg();

            change_root_menu(false);

            // Read-only views lose the canvas context menu, so no editing commands can be reached
            // from it.
            if (false == EDITABLE)
            {
                canvas_root.ContextMenu = null;
            }

            // after load map complete
            remove_extra_maps();
        }

        /// <summary>
        /// unload_map may ask whether to save and start an upload. A wait cursor still set when the
        /// control leaves is then cleared so it does not stay over the rest of the application.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            unload_map();

            if (Mouse.OverrideCursor == Cursors.Wait)
            {
                // cancle wait cursor
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Dispatcher.Invoke runs the update synchronously on the UI thread, so a worker thread can
        /// report progress. The bar is set only when its value changes, but the label is always
        /// rewritten; 42.5 becomes "42.5%".
        /// </summary>
        public void update_percentage(double percent)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (progress.Value != percent)
                {
                    progress.Value = percent;
                }
                lab_percentage.Content = percent.ToString() + "%";

            }));
        }

        /// <summary>
        /// Runs once map.xml has been sent. map_file_list is replaced with the files the server
        /// reports, and uploading starts at index 0. An empty list just closes the progress popup.
        /// </summary>
        public void upload_xml_completed()
        {
            Console.WriteLine("enter upload_xml_complete....");
            construct_upload_map_file_list();

            Console.WriteLine("enter upload_xml_complete....map count={0}", map_file_list.Count );

            if (map_file_list.Count() > 0)
            {
                cur_transfer_map_idx = 0;
                // The counter is 1-based for display. Index 0 of 3 files reads "…1/3".
                text_info.Text = (this.FindResource("Transferring Files...") as string) + (cur_transfer_map_idx + 1).ToString() + "/" +
                    map_file_list.Count.ToString();
                popup_upload.IsOpen = true;
                xml_data_upload_map_file();
            }
            else
            {
                popup_upload.IsOpen = false;
            }
        }

        /// <summary>
        /// A linear search of map_file_list. In CMS mode a "~" prefix is also accepted: if the list
        /// holds "abc", the name "~abc" counts as present as well.
        /// </summary>
        private bool check_file_exist(String fname)
        {
            foreach (String fil in map_file_list)
            {
                if (fil == fname)
                {
                    return true;
                }
                if (IS_CMS == true && fname == "~" + fil)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds map_file_list with every map uuid in the tree, without MD5 filtering. It then
        /// deletes every file in the map directory that is neither listed nor one of the four fixed
        /// control files. Because it overwrites map_file_list, call it only after a transfer chain
        /// has finished.
        /// </summary>
        private void remove_extra_maps()
        {
            map_file_list.Clear();
            construct_map_file_list(map_tree, false);

            if (map_file_list == null) return;

            // With no maps in the tree the list is empty. Returning here keeps the whole directory
            // from being deleted.
            if (map_file_list.Count == 0) return;

            DirectoryInfo dir_info = new DirectoryInfo(DEF_DIR_MAP_FILE);

            foreach (FileInfo fi in dir_info.GetFiles())
            {
                if (fi.Name == "map.xml" ||
                    fi.Name == "show_attach_name" ||
                    fi.Name == "icon_property.txt" ||
                    fi.Name == "map_popup")
                {
                    continue;
                }

                bool found = check_file_exist(fi.Name);

                if (false == found)
                {
                    try
                    {
                        // A file that cannot be deleted, for example because it is locked, is
                        // logged and skipped, and the loop continues with the rest.
                        fi.Delete();
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine("remove_extra_maps : got Exception !!!! {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Advances the upload chain after each file. xml_data_upload_map_file also calls it when
        /// the files it skipped reach the end of the list. When the cursor is on the last entry,
        /// the upload is finished: the popup closes, orphaned files are pruned, and the tree and
        /// image objects are rebuilt from the local files.
        /// </summary>
        public void upload_map_file_completed()
        {
            Console.WriteLine("upload_map_file_completed : enter cur_transfer_map_idx={0}", this.cur_transfer_map_idx);

            text_info.Text = (this.FindResource("Transferring Files...") as string) + (cur_transfer_map_idx + 1).ToString() + "/" +
                    map_file_list.Count.ToString();

            // With three files, a completion at index 2 ends the chain, while completions at
            // indexes 0 and 1 move on to the next file.
            if (map_file_list.Count() > 0 && cur_transfer_map_idx == (map_file_list.Count() - 1))
            {
                popup_upload.IsOpen = false;
                remove_extra_maps();
                MessageBox.Show(this.FindResource("Map files have been saved!") as string);

                if (mTreeCntl != null)
                {
                    mTreeCntl.DeleteRootNode();
                }

                delete_map_image_objects();

                load_map_from_local();

            }
            else 
            {
                // Reached when the cursor is not on the last entry. If the cursor was already past
                // the end (index 3 of 3 after the missing files were skipped), it becomes 4. That
                // fails the bounds test but passes the >= 2 test, so the chain ends without the
                // tree rebuild done in the branch above.
                cur_transfer_map_idx++;
                if (cur_transfer_map_idx < map_file_list.Count())
                {
                    text_info.Text = (this.FindResource("Transferring Files...") as string) + (cur_transfer_map_idx + 1).ToString() + "/" +
                        map_file_list.Count.ToString();
                    xml_data_upload_map_file();
                }
                else
                {
                    if (cur_transfer_map_idx >= (map_file_list.Count() - 1))
                    {
                        popup_upload.IsOpen = false;
                        remove_extra_maps();
                        MessageBox.Show(this.FindResource("Map files have been saved!") as string);
                    }
                }

            }
        }

        /// <summary>
        /// A successful transfer clears the retry counter that xml_file_transfer_fail uses. The map
        /// is then shown from the files already on disk.
        /// </summary>
        public void download_map_file_completed()
        {
            if (download_fail_retry > 0)
            {
                download_fail_retry = 0;
            }

            popup_upload.IsOpen = false;

            load_map_from_local();
        }

        /// <summary>
        /// A per-file form of the completion. On the last index it loads the map; otherwise it
        /// advances the cursor and requests the next file. The counter text is written afterwards,
        /// so with two files it ends as "…2/2".
        /// </summary>
        public void download_map_file_completed0()
        {
            if (download_fail_retry > 0)
            {
                download_fail_retry = 0;
            }

            if (map_file_list.Count() > 0 && cur_transfer_map_idx == (map_file_list.Count() - 1))
            {
                popup_upload.IsOpen = false;

                load_map_from_local();

            }
            else
            {
                cur_transfer_map_idx++;
                xml_data_download_map_file(); 
            }

            text_info.Text = (this.FindResource("Transferring Files...") as string) + (cur_transfer_map_idx + 1).ToString() + "/" +
                    map_file_list.Count.ToString();
        }

        /// <summary>
        /// Sends action=clean with the user's credentials to map_clean.cgi. When SSL is wanted but
        /// CGIRequest is not already using HTTPS, the request is rebuilt with the HTTPS port. The
        /// response is not examined.
        /// </summary>
        private void clear_server_map_files()
        {
            CGIRequest cgi_req = new CGIRequest(remote_ip, web_port,
                user_name, user_pass, "map_clean.cgi");
            if (CGIRequest.use_https == false && true == use_ssl)
            {
                cgi_req = new CGIRequest(remote_ip, web_port, HttpsPort,
                  user_name, user_pass, "map_clean.cgi", true);
            }
            cgi_req.set_cgi_param("name", user_name);
            cgi_req.set_cgi_param("passwd", user_pass);
            cgi_req.set_cgi_param("action", "clean");

            cgi_req.GetResponse(5);
        }

        /// <summary>
        /// Checks the name, the source address and the map file name, in that order. It stops at
        /// the first invalid field, so only one error message is shown at a time.
        /// </summary>
        private bool check_valid_input_format()
        {
            String errmsg = "";
            if (check_valid_input_format(tbox_object_name.Text, FIELD_ID.FIELD_NAME) == false)
            {
                errmsg = (this.FindResource("Invalid format : ") as string) + tbox_object_name.Text;
                lab_msg.Text = errmsg;
                lab_msg.Visibility = Visibility.Visible;
                return false;
            }
            else if (check_valid_input_format(tbox_source_ip.Text, FIELD_ID.FIELD_DNS) == false)
            {
                errmsg = (this.FindResource("Invalid format : ") as string) + tbox_source_ip.Text;
                lab_msg.Text = errmsg;
                lab_msg.Visibility = Visibility.Visible;
                return false;
            }
            else if (check_valid_input_format(tbox_map_fname.Text, FIELD_ID.FIELD_NAME) == false)
            {
                errmsg = (this.FindResource("Invalid format : ") as string) + tbox_map_fname.Text;
                lab_msg.Text = errmsg;
                lab_msg.Visibility = Visibility.Visible;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the tree to ~map.xml first. Only if that trial write succeeds is map.xml itself
        /// overwritten, so a tree that fails to serialize leaves the existing map.xml untouched and
        /// returns -1. The method returns 0 once the local write is done, whatever later happens to
        /// the upload.
        /// </summary>
        public int upload_mapdb()
        {
            String tmp_mapdb_path = DEF_DIR_MAP_FILE + "\\~map.xml";
            String mapdb_fname = DEF_DIR_MAP_FILE + "\\map.xml";

            MapXml xml_info = new MapXml(this);

            System.Console.WriteLine("upload_mapdb : DEF_DIR_MAP_FILE={0} mapdb_fname={1} IS_CMS_SERVER={2}",
                DEF_DIR_MAP_FILE, mapdb_fname, IS_CMS_SERVER);
            if (xml_info.save_file(tmp_mapdb_path, map_tree) != 0)
            {
                MessageBox.Show(this.FindResource("Save Configuration Fail") as string + ": " + mapdb_fname);
                return -1;
            }

            xml_info.save_file(mapdb_fname, map_tree);

            try
            {
                File.Delete(tmp_mapdb_path);
            }
            catch
            {
            }

            // Cleared before the upload is attempted, so unload_map will not prompt to save again
            // even if the transfer later fails.
            is_modified = false;

            if (true == REMOTE_SERVER || true == IS_CMS_SERVER )
            {
                xml_info.set_server_source(remote_ip, web_port, user_name, user_pass);
                xml_info.set_map_control(this);

                popup_upload.IsOpen = true;

                // The second argument is 0 here, while map images are sent with 1 in
                // xml_data_upload_map_file.
                xml_info.upload_file_to_server(mapdb_fname, 0);

                System.Console.WriteLine("===================> after xml_data.upload_file_to_server...");
            }

            if( true == IS_CMS && false == IS_CMS_SERVER )
            {
                backup_map_files();
            }


            return 0;

        }

        /// <summary>
        /// Each request uses a new MapXml configured with the server. An index of -1 means no
        /// transfer is in progress. An index past the end requests nothing and triggers no
        /// completion, so the chain stops there.
        /// </summary>
        private void xml_data_download_map_file()
        {

            MapXml xml_info = new MapXml(this);

            xml_info.set_map_control(this);
            xml_info.set_server_source(remote_ip, web_port, user_name, user_pass);

            if (cur_transfer_map_idx == -1)
            {
                return;
            }

            if (cur_transfer_map_idx < map_file_list.Count)
            {
                xml_info.download_map_file_from_server(map_file_list[cur_transfer_map_idx]);
            }

        }

        /// <summary>
        /// Sends the file at cur_transfer_map_idx. A file missing on disk is skipped by advancing
        /// the cursor and recursing, once per consecutive missing file. When the skips run past the
        /// end, upload_map_file_completed is called directly so the chain still ends.
        /// </summary>
        private void xml_data_upload_map_file()
        {
            MapXml xml_info = new MapXml(this);
            xml_info.set_server_source(remote_ip, web_port, user_name, user_pass);
            xml_info.set_map_control(this);

            System.Console.WriteLine("xml_data_upload_map_file: enter cur_transfer_map_idx={0}", cur_transfer_map_idx);

            if (cur_transfer_map_idx == -1)
            {
                return;
            }

            if (cur_transfer_map_idx < map_file_list.Count())
            {
                String map_fname = DEF_DIR_MAP_FILE + "\\" + map_file_list[cur_transfer_map_idx];

                System.Console.WriteLine("xml_data_upload_map_file: map_fname={0}", map_fname);

                if (File.Exists(map_fname))
                {
                    System.Console.WriteLine("xml_data_upload_map_file: map_fname={0} before load..", map_fname);
                    xml_info.upload_file_to_server(map_fname, 1);
                    System.Console.WriteLine("xml_data_upload_map_file: map_fname={0} after load..", map_fname);
                }
                else
                {
                    System.Console.WriteLine("xml_data_upload_map_file: map_fname={0} not existed, ++", map_fname);
                    cur_transfer_map_idx++;

                    if (cur_transfer_map_idx < map_file_list.Count)
                    {
                        xml_data_upload_map_file();
                    }
                    else
                    {
                        upload_map_file_completed();
                    }
                }
            }
        }

        /// <summary>
        /// Retries the map.xml download. download_fail_retry goes 0→1→2→3, so three retries are
        /// attempted; the fourth failure closes the popup. Both download-completed handlers reset
        /// the counter.
        /// </summary>
        public void xml_file_transfer_fail()
        {
            if (download_fail_retry < 3)
            {
                MapXml xml_info = new MapXml(this);
                xml_info.set_server_source(remote_ip, web_port, user_name, user_pass);
                download_fail_retry++;
                xml_info.download_map_xml_from_server();
            }
            else
            {
                popup_upload.IsOpen = false;
            }
        }

        /// <summary>
        /// Any map-file transfer failure closes the popup and shows whatever map files are already
        /// on disk.
        /// </summary>
        public void map_file_transfer_fail(String err_msg)
        {
            popup_upload.IsOpen = false;
            load_map_from_local();
        }

        /// <summary>
        /// Same fallback as the overload above, for callers without a message.
        /// </summary>
        public void map_file_transfer_fail()
        {
            popup_upload.IsOpen = false;
            load_map_from_local();
        }

        /// <summary>
        /// Hashes DEF_DIR_MAP_FILE\fileName. BitConverter produces uppercase hex pairs joined by
        /// hyphens, 47 characters for MD5's 16 bytes. A missing file or a read error gives an empty
        /// string. FileShare.ReadWrite lets the file be hashed while another handle has it open for
        /// writing.
        /// </summary>
        string GetMD5HashFromFile(string fileName)
        {
            string fname = DEF_DIR_MAP_FILE + "\\" + fileName;
            if (!File.Exists(fname))
            {
                return "";
            }

            try
            {
                using (FileStream file = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    file.Close();

                    file.Dispose();
                    md5.Dispose();

                    return BitConverter.ToString(retVal);
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Ordinal string equality. A stored checksum must therefore be in the same hyphenated
        /// uppercase form to match. A missing file hashes to an empty string, so it counts as
        /// changed whenever a checksum is stored.
        /// </summary>
        private bool check_file_md5(MapInfo mapinfo)
        {
            string checksum;
            checksum = GetMD5HashFromFile(mapinfo.uuid.ToString());

            if (mapinfo.checksum == checksum)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pre-order walk from the given node, following OBJ_MAP objects into child maps. Each
        /// map's file is named by its uuid. With make_md5 only maps whose files fail the checksum
        /// are listed, so a root with two child maps where one changed yields one entry. Without
        /// it, every map is listed.
        /// </summary>
        private void construct_map_file_list(MapInfo mapinfo, bool make_md5)
        {
            if (mapinfo == null)
            {
                return;
            }

            if (make_md5)
            {
                if (!check_file_md5(mapinfo))
                {
                    map_file_list.Add(mapinfo.uuid.ToString());
                }
            }
            else
            {
                map_file_list.Add(mapinfo.uuid.ToString());
            }

            if (mapinfo.obj_list == null)
            {
                return;
            }

            foreach (MapObj tmp_obj in mapinfo.obj_list)
            {
                if(tmp_obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
                {
                    construct_map_file_list(tmp_obj.mapinfo, make_md5);
                }
            }
        }

        /// <summary>
        /// The server's check_map.cgi reply decides which files get uploaded. map_file_list is
        /// cleared first, so it holds only what the reply lists.
        /// </summary>
        private void construct_upload_map_file_list()
        {
            CGIRequest cgi_req = new CGIRequest(remote_ip, web_port, user_name, user_pass, "check_map.cgi");
            if (SetupHelperDll.CGIRequest.use_https == false && true == use_ssl)
            {
                cgi_req = new CGIRequest(remote_ip, web_port, HttpsPort, user_name, user_pass, "check_map.cgi", true);
            }

            map_file_list.Clear();
            cgi_req.ParseXmlToMapList(map_file_list);

            System.Console.WriteLine("construct_upload_map_file_list={0}", map_file_list.Count());
        }


        /// <summary>
        /// map_tree is replaced by the downloaded map.xml before its images are fetched. Only maps
        /// whose local files fail the checksum are queued. With none, the image objects are cleared
        /// and the map is drawn straight from disk.
        /// </summary>
        public void download_xml_file_completed(MapXml xml_data)
        {
            String mapdb_fname = DEF_DIR_MAP_FILE + "\\map.xml";
            System.Console.WriteLine("enter download_xml_file_completed....mapdb_fname={0}", mapdb_fname );
            map_tree = xml_data.load_map_xml(mapdb_fname);

            map_file_list.Clear();
            construct_map_file_list(map_tree, true);

            System.Console.WriteLine("mapdb_fname={0} map_file_list.Count={1}", mapdb_fname , map_file_list.Count() );

            if (map_file_list.Count() > 0)
            {
                popup_upload.IsOpen = true;
                cur_transfer_map_idx = 0;
                text_info.Text = (this.FindResource("Transferring Files...") as string) + (cur_transfer_map_idx + 1).ToString() + "/" +
                    map_file_list.Count.ToString();
                // The progress bar is reset so the new batch does not start from the previous
                // transfer's value.
                lab_percentage.Content = "0";
                progress.Value = 0;
                xml_data_download_map_file();
            }
            else
            {
                delete_map_image_objects();

                load_map_from_local();
                popup_upload.IsOpen = false;
            }

        }

        /// <summary>
        /// Discards unsaved edits. It clears the modified flag, rereads the icon properties, points
        /// cur_map at the root, deletes the displayed map and, for a CMS client, restores the map
        /// files. Server modes then request map.xml again and return -1 if that request fails.
        /// Local mode reloads from disk, and CMS backs the files up.
        /// </summary>
        public int restore_mapdb()
        {
            is_modified = false;

            get_icon_property();

            if (map_tree != null)
            {
                cur_map = map_tree;
                delete_current_map();


                if (IS_CMS == true && IS_CMS_SERVER == false)
                {
                    restore_map_files();
                }
            }

            if (REMOTE_SERVER == true || IS_CMS_SERVER == true)
            {
                MapXml xml_info = new MapXml(this);
                xml_info.set_map_control(this);
                xml_info.set_server_source(remote_ip, web_port, user_name, user_pass);
                System.Console.WriteLine("MapCtrl : ============> set_server_source = {0} {1} {2} {3}",
                    remote_ip, web_port, user_name, "******");
                if (xml_info.download_map_xml_from_server() != 0)
                {
                    return -1;
                }
            }
            else
            {
                System.Console.WriteLine("restore_mapdb : before load_map_from_local.....");
                load_map_from_local();
                // in PC Local, do backup:
                if (IS_CMS == true)
                {
                    backup_map_files();
                }
            }

            return 0;
        }

        /// <summary>
        /// Prompts only for an editable view with unsaved changes. "Yes" saves and uploads. "No"
        /// calls restore_mapdb, which in server modes starts a fresh download. The CMS backups and
        /// the camera media list are then cleared.
        /// </summary>
        public void unload_map()
        {

            if (true == is_modified && EDITABLE )
            {

                if (MessageBox.Show(this.FindResource("Data has been changed, do you want to save it ?") as string,
                    this.FindResource("Save Data") as string, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    upload_mapdb();
                }
                else
                {
                    restore_mapdb();
                }
            }

            if (true == IS_CMS)
            {
                remove_backup_map_files();
            }

            clear_cam_media_list();
            is_modified = false;
        }

        /// <summary>
        /// The first node ever created becomes the root, with layer 0 and the name "Map0". Any
        /// later node is parented under cur_map, one layer deeper; if cur_map is at layer 2, the
        /// child is at layer 3. The node is not added to any obj_list here, so the caller must
        /// attach it.
        /// </summary>
        private MapInfo construct_map_tree()
        {
            MapInfo child = new MapInfo();
            if (map_tree == null)
            {
                map_tree = child;
                child.layer = 0;
                child.map_name = "Map0";
            }
            else
            {
                child.parent = cur_map;
                if (cur_map == null)
                {
                    child.layer = 0;
                }
                else
                {
                    child.layer = (cur_map.layer + 1);
                }
            }

            child.uuid = Guid.NewGuid();

            Console.WriteLine("===> construct_map_tree...uuid={0}", child.uuid);

            return child;
        }

        /// <summary>
        /// Returns the input unchanged when conversion is off or the DPI is within 1 of 96 (96.4
        /// passes, 72 does not). Otherwise it copies the pixels into a new source stamped with a
        /// near-96 DPI. The out parameter code is 0 on success. It is -1 or -2 when memory ran out,
        /// and then the original is returned. Any other failure returns null.
        /// </summary>
        private BitmapSource ConvertBitmapTo96DPI(BitmapImage bitmapImage, MapInfo map, ref int code)
        {

            code = 0;
            if (CONVERT_96DPI == false)
            {
                return bitmapImage;
            }

            if (Math.Abs(bitmapImage.DpiX - 96.0) < 1.0 &&
                Math.Abs(bitmapImage.DpiY - 96.0) < 1.0)
            {
                return bitmapImage;
            }

            // Read-only views reuse a source already converted for the same map uuid instead of
            // copying the pixels again.
            if (EDITABLE == false)
            {
                if (map_image_source_list != null)
                {
                    foreach (MapImageSource img_src in map_image_source_list)
                    {
                        if (map != null && img_src.uuid == map.uuid.ToString())
                        {
                            return (BitmapSource)img_src.image_source;
                        }
                    }
                }
            }

            // |95.987 − 96| = 0.013, which is under 1, so a converted image passes the 96-DPI test
            // above if it comes through again.
            Double dpi = 95.987;
            int width = bitmapImage.PixelWidth;
            int height = bitmapImage.PixelHeight;
            int stride;
            byte[] pixelData;
            BitmapSource src = null;
            try
            {
                // The stride here is width times bits per pixel. A 1000-pixel-wide 32-bpp image
                // gets a stride of 32000 and a buffer of 32000 × height bytes.
                stride = (width * bitmapImage.Format.BitsPerPixel);
                pixelData = new byte[stride * height];
                bitmapImage.CopyPixels(pixelData, stride, 0);

                src = BitmapSource.Create(width, height, dpi, dpi, bitmapImage.Format, null, pixelData, stride);
            }
            catch (Exception e)
            {
                Console.WriteLine("ConvertBitmapTo96DPI : catch Exception => {0}", e.Message );
                WriteDebugMsg("ConvertBitmapTo96DPI", e.Message);
                WriteDebugMsg("ConvertBitmapTo96DPI", "Bitmap=" + width.ToString() + "x" + height.ToString() + " (DpiX, DpiY)=" +
                    bitmapImage.DpiX.ToString() + "," + bitmapImage.DpiY.ToString());
                WriteDebugMsg("ConvertBitmapTo96DPI", "BitsPerPixel=" + bitmapImage.Format.BitsPerPixel.ToString() +",stride="+
                    ((int)(width * bitmapImage.Format.BitsPerPixel)).ToString());


                // The message text is checked before the exception type. Both cases show the same
                // box and differ only in the code returned.
                if (e.Message.Contains("Insufficient memory"))
                {
                    MessageBox.Show("Failed to Convert the image to 96dpi!");
                    code = -1;
                    return bitmapImage;
                }
                if (e is OutOfMemoryException || e is InsufficientMemoryException)
                {
                    MessageBox.Show("Failed to Convert the image to 96dpi!");
                    code = -2;
                    return bitmapImage;
                }
                return null;
            }

            // Converted sources are cached only in read-only views, matching the lookup above.
            // Entries are keyed by map uuid and appended without removing older ones.
            if (EDITABLE == false)
            {
                if (map != null)
                {
                    if (map_image_source_list == null)
                    {
                        map_image_source_list = new System.Collections.Generic.List<MapImageSource>();
                    }
                    MapImageSource img_src = new MapImageSource();
                    img_src.uuid = map.uuid.ToString();
                    img_src.image_source = src;
                    map_image_source_list.Add(img_src);
                }
            }

            return src;
        }

        public BitmapSource BitmapImageFromFile(String filepath)
        {

            //do not load map retain file locker in MapWindow Loaded event. use FileStream + StreamSource instead.
            var bitmap = new BitmapImage();
            //https://stackoverflow.com/questions/2133146/the-best-way-to-load-an-image-from-file-when-im-not-the-only-one-using-it?noredirect=1&lq=1
            // stream file locker will close after sream release.
            using (FileStream fs = new FileStream(filepath, FileMode.Open))
            {
                bitmap.BeginInit();
                bitmap.StreamSource = fs;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }

            // Frozen so it can be used from another thread. OnLoad above decoded it before the
            // stream closed, so it no longer depends on the closed stream.
            bitmap.Freeze();

            // No map is passed, so the result is never cached and the status code is discarded. A
            // null return is still possible if the conversion throws.
            int code = 0;
            return ConvertBitmapTo96DPI(bitmap, null, ref code);
        }



        /// <summary>
        /// Shows the image of the given map, whose file name is its uuid. A missing or empty file
        /// is fetched synchronously, blocking the caller. Returns 0 when shown, -1 for a null map
        /// or a file that never arrived, and -3 when decoding throws.
        /// </summary>
        private int change_map(MapInfo map)
        {
            if (map == null)
            {
                return -1;
            }


            try
            {
                // Resolving against the executable's location means a relative DEF_DIR_MAP_FILE is
                // read from beside the program; an absolute one is used as is.
                Uri baseUri = new Uri(Assembly.GetEntryAssembly().Location);

                String map_path = DEF_DIR_MAP_FILE + "\\" + map.uuid.ToString();
                FileInfo fi = new FileInfo(map_path);

                WriteDebugMsg("change_map", "map_path=" + map_path);

                if (!File.Exists(map_path) || fi.Length == 0)
                {
                    int times = 0;
                    bool exist = false;

                    // times runs from 0 to 5, so there are up to six download attempts with an 800
                    // ms pause after each, about 4.8 seconds in all.
                    while (times <= 5)
                    {
                        MapXml xml_info = new MapXml(this);
                        xml_info.set_server_source(remote_ip, web_port, user_name, user_pass);
                        xml_info.download_map_file_from_server_sync(map.uuid.ToString());

                        Thread.Sleep(800);
                        // FileInfo caches its state once read, so Refresh is needed for Length to
                        // reflect the newly downloaded file.
                        fi.Refresh();

                        if (!File.Exists(map_path) || fi.Length == 0)
                        {
                            times = times + 1;
                        }
                        else
                        {
                            exist = true;
                            break;
                        }

                    }

                    if (!exist)
                    {
                        // When the localized string resource is absent, the English text is shown
                        // instead.
                        if (this.TryFindResource("This map file is corrupted!") != null)
                        {
                            MessageBox.Show(this.FindResource("This map file is corrupted!") as string + map_path);
                        }
                        else
                        {
                            MessageBox.Show("This map file is corrupted!" + map_path);
                        }
                        load_default_corrupted_map();

                        return -1;
                    }
                }

                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                // IgnoreImageCache makes WPF read the file again instead of returning a cached
                // image for the same URI, so a replaced map file is actually shown.
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                Uri src = new Uri(baseUri, map_path);
                bmp.UriSource = src;
                bmp.EndInit();

                bmp.Freeze();

                // The first decode only supplies the DPI. At 192 dpi the scale is 2, so a 1000×800
                // image is decoded again at 2000×1600.
                double scale = bmp.DpiX / 96.0;

                BitmapImage bmp2 = new BitmapImage();
                bmp2.BeginInit();
                bmp2.DecodePixelWidth = (int)(bmp.PixelWidth * scale);
                bmp2.DecodePixelHeight = (int)(bmp.PixelHeight * scale);
                bmp2.CacheOption = BitmapCacheOption.OnLoad;
                bmp2.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp2.UriSource = src;
                bmp2.EndInit();
                bmp2.Freeze();

                ImageSource imsrc = bmp2;

                WriteDebugMsg("change_map", "End init : dpiX :" + bmp2.DpiX.ToString() + ",dpiY :" + bmp2.DpiY.ToString() + "," + scale.ToString());
                WriteDebugMsg("change_map", bmp2.DecodePixelWidth.ToString() + "x" + bmp2.DecodePixelHeight.ToString() + "," + bmp2.Width.ToString());

                if (imsrc != null)
                {
                    image_root.Source = imsrc;
                }
                else
                {
                    System.Console.WriteLine("change_map : ImageSource is null !!! (map_path={0}", map_path);
                    WriteDebugMsg("change_map : imsrc == null, basUri=", Assembly.GetEntryAssembly().Location);
                    WriteDebugMsg("change_map : imsrc == null, map_path=", map_path);
                    System.Console.WriteLine("=========================> dpiX={0} dpiY={1} return -2", bmp2.DpiX, bmp2.DpiY);
                    return -2;
                }

                WriteDebugMsg("change_map", "dpiX :" + bmp2.DpiX.ToString() + ",dpiY :" + bmp2.DpiY.ToString());
            }
            catch (Exception exc)
            {
                MessageBox.Show(this.FindResource("Invalid Map File!") as string + exc.Message);
                System.Console.WriteLine("change_map Exception={0}", exc.Message);
                return -3;
            }

            return 0;
        }

        /// <summary>
        /// Copies the picked image into the map directory under the map's uuid, overwriting any
        /// existing file. It makes up to 20 immediate attempts. It returns 0 on success, -1 for an
        /// empty name and 20 when every attempt failed; callers treat any nonzero value as failure.
        /// </summary>
        private int copy_new_map_file(String map_fname, MapInfo mapinfo)
        {
            String copy_path = DEF_DIR_MAP_FILE + "\\" + mapinfo.uuid.ToString();

            int retrys = 0;
            if (map_fname == "") return -1;

            while (retrys < 20)
            {
                try
                {
                    File.Copy(map_fname, copy_path, true);
                    return 0;
                }
                catch(Exception e)
                {
                    System.Console.WriteLine("copy_new_map_file : {0} ", e.Message);
                    retrys++;
                }
            }

            return retrys;
        }


        /// <summary>
        /// With no map yet, a root node is created and announced to the tree control, to
        /// map_node_added subscribers and to the trail before the image is copied. Otherwise the
        /// picked image replaces cur_map's file. Cancelling the dialog changes nothing. A copy or
        /// display failure returns before the root menu is updated.
        /// </summary>
        private void on_NewMap_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter =
                "Images files(*.JPG;*.GIF;*.PNG;*.TIF;*.TIFF;*.BMP)|*.JPG;*.GIF;*.PNG;*.TIF;*.TIFF;*.BMP|All files (*.*)|*.*";
            dlg.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            if (true == no_map)
            {
                dlg.Title = this.FindResource("New Map") as string;
            }
            else
            {
                dlg.Title = this.FindResource("Change Map") as string;
            }
            if (dlg.ShowDialog() == true)
            {
                if (dlg.FileName != null)
                {
                    // no_map is cleared as soon as the node exists. If the copy then fails, the
                    // node stays, and the next pick goes through the change-map path.
                    if (no_map == true)
                    {
                        cur_map = construct_map_tree();
                        if (mTreeCntl != null)
                        {
                            mTreeCntl.AddMap(cur_map);
                        }

                        if (map_node_added != null)
                        {
                            map_node_added(IconTab.OBJ_TYPE.OBJ_MAP,
                               0, 0, cur_map.map_name, cur_map.uuid.ToString(), null);
                        }
                        trail_list_append(cur_map);
                        no_map = false;
                    }

                    int ret = copy_new_map_file(dlg.FileName, cur_map);
                    if (ret != 0)
                    {
                        MessageBox.Show("copy_new_map_file got exception!!" + ret.ToString());
                        return;
                    }

                    ret = change_map(cur_map);
                    if (ret != 0)
                    {
                        MessageBox.Show("change_map got exception!!" + ret.ToString());
                        return;
                    }
                    is_modified = true;
                }

                change_root_menu(false);
            }
        }
        /// <summary>
        /// Fills the path from the leaf upward. path[parent layer + 1] is the map's index in its
        /// parent's obj_list, counting every object, not only maps, and path[0] is 0 for the root.
        /// With root objects [camera, mapA], mapA gives {0, 1}. Returns false if the map is not
        /// found in its parent or the array is too short.
        /// </summary>
        private bool get_mapnode_tree_path(MapInfo map, int[] path)
        {
            MapInfo pmap = map.parent;
            int list_idx = 0;
            if (pmap == null)
            {
                path[0] = 0;
                return true;
            }

            foreach (MapObj obj in pmap.obj_list)
            {
                if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP && obj.mapinfo == map &&
                    ((pmap.layer + 1) < path.Count()))
                {
                    path[pmap.layer + 1] = list_idx;
                    return get_mapnode_tree_path(pmap, path);
                }
                list_idx++;
            }

            return false;

        }


        /// <summary>
        /// A submap's displayed name is stored on the parent's OBJ_MAP object that points to it,
        /// not on its MapInfo. Only the root uses map_name.
        /// </summary>
        private void popup_change_map_name_Opened(object sender, EventArgs e)
        {
            if (cur_map == null)
            {
                tbox_change_map_name.Text = "";
                return;
            }

            if (cur_map == map_tree)
            {
                tbox_change_map_name.Text = cur_map.map_name;
                return;
            }

            MapInfo pmap = cur_map.parent;

            if (pmap != null)
            {
                foreach (MapObj obj in pmap.obj_list)
                {
                    if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP && obj.mapinfo == cur_map)
                    {
                        tbox_change_map_name.Text = obj.name;
                        break;
                    }
                }
            }
        }

        private void on_ChangeMapName_Click(object sender, RoutedEventArgs e)
        {
            if (cur_map == null)
            {
                return;
            }

            // The text box is filled by popup_change_map_name_Opened when the popup opens.
            popup_change_map_name.IsOpen = true;

        }

        private void on_change_map_name_cancel_Click(object sender, RoutedEventArgs e)
        {
            popup_change_map_name.IsOpen = false;
        }

        /// <summary>
        /// Mirrors the lookup in popup_change_map_name_Opened. The root renames map_name and is
        /// redrawn by its map uuid. A submap renames its parent's object and is redrawn by that
        /// object's uuid. The data is marked modified even if no matching object was found.
        /// </summary>
        private void on_change_map_name_apply_Click(object sender, RoutedEventArgs e)
        {
            if (cur_map == null)
            {
                return;
            }

            if (cur_map == map_tree)
            {
                cur_map.map_name = tbox_change_map_name.Text;
                if (mTreeCntl != null)
                {
                    mTreeCntl.tree_map_name_redraw(tbox_change_map_name.Text, cur_map.uuid.ToString());
                }
            }
            else
            {
                MapInfo pmap = cur_map.parent;
                if (pmap != null)
                {
                    foreach (MapObj obj in pmap.obj_list)
                    {
                        if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP && obj.mapinfo == cur_map)
                        {
                            obj.name = tbox_change_map_name.Text;
                            if (mTreeCntl != null)
                            {
                                mTreeCntl.tree_map_name_redraw(obj.name, obj.uuid.ToString());
                            }
                            break;
                        }
                    }
                }
            }
            is_modified = true;

            popup_change_map_name.IsOpen = false;
        }
    }
}
