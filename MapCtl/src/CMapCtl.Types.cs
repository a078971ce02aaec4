/*
 * Holds the nested helper types and two private redraw helpers for the map control. These are a
 * synchronous repaint call into User32, small enums and plain data holders for devices, popup
 * media views and map images, and the delegate signatures for map and node notifications. The
 * label helper repaints the current map, then the tree when one is attached. The reload helper
 * re-reads the current map only when one is set.
 */
using TalvaTor;
using SetupHelperDll;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MapCtl
{
    public partial class CMapCtl : UserControl
    {
        public static class WindowsApi
        {
            /* 标准的Windows API */
            const int WmPaint = 0x000F;

            [DllImport("User32.dll")]
            public static extern Int64 SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// SendMessage is synchronous, so the window procedure handles WM_PAINT before this
            /// returns; its result is discarded.
            /// </summary>
            public static void ForcePaint(IntPtr hWnd)
            {
                SendMessage(hWnd, WmPaint, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Values are implicit and count from 0 in declared order, so FIELD_NAME is 0 and
        /// FIELD_SERNO is 5; inserting or reordering members renumbers every later one.
        /// </summary>
        public enum FIELD_ID
        {
            FIELD_NAME,
            FIELD_PASSWD,
            FIELD_DNS,
            FIELD_NUM,
            FIELD_IP,
            FIELD_SERNO
        }

        /// <summary>
        /// Source kinds returned by EventTypeStrTbl.get_source_type.
        /// </summary>
        private static class NVRIcon
        {
            public const int TYPE_CAMERA = 1;
            public const int TYPE_DIN = 2;
        }

        /// <summary>
        /// PTZ permission bit of control_auth (the account's PTZ right).
        /// </summary>
        private enum RIGHT_PTZ_CONTROL
        {
            /// <summary>
            /// 8192 is 0x2000, a single bit, so it can be tested against control_auth with a
            /// bitwise AND.
            /// </summary>
            RPC_PRESET_CAMERA = 8192,
        }

        internal enum VideoFmt
        {
            VIDEO_RGB565,
            VIDEO_BGR565,
            VIDEO_RGB24
        }

        private class DevNames
        {
            /// <summary>
            /// Database id of the device whose camera, digital input and digital output names are
            /// listed below.
            /// </summary>
            public int db_id;
            public List<string> cam_names;
            public List<string> din_names;
            public List<string> dout_names;
        };

        private class MediaDisplay
        {
            /// <summary>
            /// Popup hosting one camera view together with its playback, PTZ and slider controls
            /// held in the other fields.
            /// </summary>
            public Popup pop_win;
            public VideoMediaElementCore.MediaElementCore cam_media;
            public int id;
            public int speed;
            public int playback_mode;
            public bool is_ptz_mode;
            public int ptz_speed;
            public int ptz_preset;
            public StackPanel stpan_ptz;
            public DateTime dp;
            public Button btn_forward;
            public Button btn_backward;
            public MapObj cam;
            public Image img_close;
            public Slider pb_slider;
            public Label lab_pb_slider_time;
            public StackPanel pb_stpan;
        };

        private class MapImageSource
        {
            public string uuid;
            public ImageSource image_source;
        };

        /// <summary>
        /// Callback signatures the control uses to report navigation and map node changes to its
        /// host.
        /// </summary>
        public delegate void goto_map_Delegate(string map_uuid);
        public delegate void map_applied_Delegate();
        public delegate void map_node_added_Delegate(IconTab.OBJ_TYPE obj_type, int db_id, int index, string obj_name, string node_uuid, string parent_uuid);
        public delegate void map_node_deleted_Delegate(string node_uuid, IconTab.OBJ_TYPE obj_type);
        public delegate void map_node_modified_Delegate(IconTab.OBJ_TYPE obj_type, int db_id, int index, string node_uuid);
        public delegate void map_node_selected_Delegate(string node_uuid);
        public delegate void map_restored_Delegate();

        private void redraw_all_labels()
        {
            // The wait cursor covers both the map and tree label redraws and is cleared once they
            // finish.
            Mouse.OverrideCursor = Cursors.Wait;

            map_redraw_lables(cur_map);

            // The tree redraw is skipped when no tree control or no tree is attached.
            if ((mTreeCntl != null) && (map_tree != null))
            {
                mTreeCntl.tree_label_redraw(map_tree);
            }

            Mouse.OverrideCursor = null;
        }


        private void reload_current_map()
        {
            // With no current map this does nothing.
            if (cur_map != null)
            {
                map_reload(cur_map);
            }
        }
    }
}
