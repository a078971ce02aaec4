/*
 * Hosts a map control and a map tree in a window, forwarding device lists, server connection
 * settings and alarm triggers straight to the map control. The tree is created when the window
 * loads, linked to the map control and resized along with its panel. Closing only hides the
 * window, so the same instance is shown again through show_map_window. Every reshow after the
 * first calls restore_mapdb on the map control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Resources;
using TalvaTor;
using System.IO;

namespace MapCtl
{
    /// <summary>
    /// MapWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MapWindow : Window
    {
        /// <summary>
        /// Static and separate from mapctl.DEF_DIR_MAP_FILE, which set_cms_source assigns, so
        /// map_popup only sees a directory if this field is set directly.
        /// </summary>
        public static string DEF_DIR_MAP_FILE;
        
        public MapWindow()
        {
            InitializeComponent();
        }

        public static Boolean map_popup()
        {
            try
            {
                // True only when a file named map_popup exists in that directory; any exception
                // also yields false.
                if (File.Exists(DEF_DIR_MAP_FILE + @"\map_popup"))
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        public void show_map_window()
        {
            // A window hidden while minimized would otherwise come back still minimized.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            this.Show();
        }

        CMapCtl mapctl = new CMapCtl();

        public void set_cms_server_source(List<CMS_Device> dev_list, String ip, int port, String name, String pass, String lang)
        {
            mapctl.set_cms_source(ip, port, name, pass, lang);
            mapctl.set_source(dev_list);
        }

        public void set_cms_source(List<CMS_Device> dev_list, String dir_map_file, String lang)
        {
            mapctl.set_lang(lang);
            mapctl.DEF_DIR_MAP_FILE = dir_map_file;
            mapctl.set_source(dev_list);
        }

        public void set_source(String ip, int port, String name, String passwd, String language)
        {
            mapctl.set_source(ip, port, name, passwd, language);
        }

        public void TriggerAlarmByUUID(String device_uuid, int index, int type, int active)
        {
            mapctl.TriggerAlarmByUUID(device_uuid, index, type, active);
        }

        public void TriggerAlarm(int db_id, int index, int type, int is_active)
        {
            mapctl.TriggerAlarm(db_id, index, type, is_active);
        }

        public void TriggerAlarm(String ip, int index, int type, int is_active)
        {
            mapctl.TriggerAlarm(ip, index, type, is_active);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The tree exists only from here on, so maptree stays null until Loaded and
            // Window_SizeChanged must check for that.
            grid_map.Children.Add(mapctl);
            maptree = new CMapTree();
            stpan_map_tree.Children.Add(maptree);
            mapctl.set_map_tree_control(maptree);
            // Uses the panel's laid-out size; Window_SizeChanged repeats this whenever the window
            // is resized.
            maptree.SetSize((int)stpan_map_tree.ActualWidth, (int)stpan_map_tree.ActualHeight);
        }

        CMapTree maptree;

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (maptree != null)
            {
                maptree.SetSize((int)stpan_map_tree.ActualWidth, (int)stpan_map_tree.ActualHeight);
            }
        }

        private void win_map_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {            
            // Cancelling the close keeps the window and its controls alive for the next
            // show_map_window.
            Hide();
            e.Cancel = true;
        }

        private void win_map_StateChanged(object sender, EventArgs e)
        {
            // The map control is hidden while the window is minimized and shown again on any other
            // state.
            if (win_map.WindowState == System.Windows.WindowState.Minimized)
                mapctl.Visibility = System.Windows.Visibility.Hidden;
            else
                mapctl.Visibility = System.Windows.Visibility.Visible;
        }

        Boolean first_show = true;

        private void win_map_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (win_map.Visibility == System.Windows.Visibility.Visible)
            {
                // The first time the window becomes visible skips restore_mapdb; each later
                // reappearance calls it.
                if (!first_show)
                {
                    mapctl.restore_mapdb();
                }
                first_show = false;
            }
        }
    }
}
