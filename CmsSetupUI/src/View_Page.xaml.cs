/*
 * Edits saved camera views, where each view is a named, owned list of pages and each page picks a
 * grid layout from Layout and assigns a device id and camera id to some of its cells. On load,
 * users and views come either from a remote server through CGIRequest calls or from a local SQLite
 * helper, depending on global_vars.CMS_SERVER. Views are filtered by the logged-in user and shown
 * in list_view. Selecting one copies it into cur_viewcfg and cur_view_page, which the canvas
 * handlers then edit by drag and drop from a device/camera tree or between cells. Apply converts
 * the ViewCfg back to a CMS_View, stores it and raises view_config_changed. Cells are found by
 * counting Rectangle children of the canvas in drawing order, so every redraw must be followed by
 * rebinding each AreaEntry.area.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Net.Sockets;
using TalvaTor;
using VideoMediaElementCore;
using SetupHelperDll;


namespace CmsSetupUI
{
    /// <summary>
    /// Interaction logic for View_Page.xaml
    /// </summary>
    public partial class View_Page : Page
    {
        /// <summary>
        /// Page_Loaded does the full setup only while this is false; later loads of the page only
        /// refresh the user combo and the device tree.
        /// </summary>
        private bool LOADED = false;
        /// <summary>
        /// Kept in the same order as Layout.view_list, so cbox_layout.SelectedIndex and
        /// Layout.get_layout_idx of the selected string give the same layout index.
        /// </summary>
        private string[] layout_type = new string[] { 
            "1x1", "2x2", "3x3", "4x4", "5x5", "6x6", "7x7", "8x8", 
            "1+2", "1+3", "1+5", "1+7", "1+12"
        };

        /// <summary>
        /// Created in Page_Loaded only when CMS_SERVER is false, so it stays null in server mode
        /// and every sql call sits behind the CMS_SERVER check.
        /// </summary>
        SolrevexVideoSQLiteHelper sql;
        /// <summary>
        /// Accounts loaded by init_cbox_view_user; each CMS_User also carries the devices that
        /// construct_camera_treeview shows.
        /// </summary>
        List<CMS_User> user_list = null;
        /// <summary>
        /// Devices of the user whose tree is shown. get_dev_list_idx, the label texts and the
        /// preview all index into this list, and construct_camera_treeview replaces it.
        /// </summary>
        List<CMS_Device> dev_list = null;
        /// <summary>
        /// Kept parallel to list_view.Items, so a list index selects both the row and its ViewCfg.
        /// ui_view_list_add_data appends to both lists together.
        /// </summary>
        List<ViewCfg> view_list = null;
        /// <summary>
        /// Raw views as returned by the server or the database, before the ownership filter;
        /// list_view_SelectionChanged rebuilds view_list entries from it.
        /// </summary>
        List<CMS_View> cms_view_list = null;

        List<int> dwell_time = new List<int>();

        private const string DEVICE_ICON_FILE = @"tree_NVR.png";
        private const string CAMERA_ICON_FILE = @"tree_cam7.png";

        /// <summary>
        /// The view being edited. When a list row is selected, this is the same object as the
        /// matching view_list entry, so edits change that entry until it is stored or reloaded.
        /// </summary>
        private ViewCfg cur_viewcfg = null;
        private ViewPage cur_view_page = null;
        /// <summary>
        /// Zero-based index of cur_view_page in cur_viewcfg.page; lab_cur_page shows this value
        /// plus one.
        /// </summary>
        private int cur_page_no = 0;
        /// <summary>
        /// Set by canvas_Drop only when a cell label is dropped on another label. lab_MouseMove
        /// then uses it to swap the two cells' cameras.
        /// </summary>
        private Label drag_dest_lab = null;
        /// <summary>
        /// Camera that the destination cell held before a drop replaced it; handed back to the
        /// source cell when cells swap.
        /// </summary>
        private int drag_dest_nvrid = -1;
        private int drag_dest_camid = -1;
        /// <summary>
        /// Device id of the last whole-device drop, read by drag_nvr_to_areas and
        /// drag_overwrite_areas_data.
        /// </summary>
        private int drag_nvrid = -1;
        /// <summary>
        /// Set when a left button press lands on a cell label, so lab_MouseMove starts a drag only
        /// after that press.
        /// </summary>
        private bool LAB_DRAG_BEGIN = false;
        /// <summary>
        /// Set by DragLeave and cleared by DragEnter. After a label drag, a true value means the
        /// drag ended outside any cell, so the source cell is kept.
        /// </summary>
        private bool DRAG_CANCEL = false;
        /// <summary>
        /// True only while DoDragDrop runs for a tree node, letting canvas_Drop tell tree drops
        /// from cell-to-cell moves.
        /// </summary>
        private bool DRAG_FROM_TREE = false;
        private Rectangle focus_area = null;
        /// <summary>
        /// Index into cur_view_page.area_list of the clicked cell, used by the delete camera
        /// button.
        /// </summary>
        private int focus_area_idx = -1;
        private Cursor camCursor;
        private Popup win_popup;
        /// <summary>
        /// Created with the popup on the first preview and reused afterwards, with only its source
        /// changed.
        /// </summary>
        private MediaElementCore cam_media;

        /// <summary>
        /// Camera names fetched from devices on a worker thread. It is replaced as a whole list,
        /// and using_dev_name_list turns true once it is ready.
        /// </summary>
        private List<DevNames> dev_name_list = null;
        private bool using_dev_name_list = false;
        private List<TvWallCfg> tvcfg_list = null;

        /// <summary>
        /// Names reported by one device, keyed by its NvrId. Only cam_names is filled.
        /// </summary>
        private class DevNames
        {
            public int db_id;
            public List<String> cam_names;
            public List<String> din_names;
            public List<String> dout_names;
        }

        // For view_page copy to combobox user
        public class COMBO_USER_DATA
        {
            public bool select { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Row object bound to list_view; idx is the one-based row number shown to the user.
        /// </summary>
        class ViewListData
        {

            public int idx { get; set; }
            public string name { get; set; }
            public string owner { get; set; }
            public bool is_public { get; set; }
            public int dwell_time { get; set; }
            public int page_num { get; set; }
            public int cam_num { get; set; }
        }
 
        public class ViewPage
        {
            /// <summary>
            /// A cell of a page that has a camera. area is the canvas Rectangle it is currently
            /// bound to, rebound after every redraw, and area_idx is its position in the layout's
            /// rect list.
            /// </summary>
            public class AreaEntry
            {
                public Rectangle area;
                public int area_idx;
                public int nvr_id;    // device id recorded in database
                public int camera_id; // 0, 1, ...
            }

            public string page_name;
            /// <summary>
            /// Used as an index into Layout.view_list and as cbox_layout.SelectedIndex, and stored
            /// as the page's PageMode.
            /// </summary>
            public int id; // layout id
            public List<AreaEntry> area_list;
        }

        public class ViewCfg
        {
            public string name;
            public string owner;
            public bool is_public;
            public int dwell_time;
            public int view_id;  // the id in the database ( for reference of modification )
            public List<ViewPage> page;
        }

        public delegate void view_config_changed_Delegate();

        /// <summary>
        /// Static, so every subscriber hears of applies, deletes and copies made on any instance of
        /// this page.
        /// </summary>
        public static event view_config_changed_Delegate view_config_changed;

        /// <summary>
        /// Grid layouts measured in cell units: x_split columns by y_split rows, with each Rect
        /// giving a cell's column, row, width and height in those units.
        /// </summary>
        public class Layout
        {
            public class Entry
            {
                public string id { get; set; }
                public int x_split { get; set; }
                public int y_split { get; set; }
                public List<Rect> rect { get; set; }
            }

            /// <summary>
            /// The index of an entry is what pages store as their layout, so the order must not
            /// change. It matches layout_type and the ID enum.
            /// </summary>
            public static List<Entry> view_list = new List<Entry>()
                {
                    new Entry()
                    {
                        // For example, "1+5" uses a 3 by 3 grid whose first cell is Rect(0,0,2,2),
                        // two columns by two rows at the top left, followed by five single cells.
                        id = "1x1",
                        x_split = 1,
                        y_split = 1,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "2x2",
                        x_split = 2,
                        y_split = 2,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "3x3",
                        x_split = 3,
                        y_split = 3,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(2, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 1, 1),
                            new Rect(2, 1, 1, 1),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "4x4",
                        x_split = 4,
                        y_split = 4,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(2, 0, 1, 1),
                            new Rect(3, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 1, 1),
                            new Rect(2, 1, 1, 1),
                            new Rect(3, 1, 1, 1),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                            new Rect(3, 2, 1, 1),
                            new Rect(0, 3, 1, 1),
                            new Rect(1, 3, 1, 1),
                            new Rect(2, 3, 1, 1),
                            new Rect(3, 3, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "5x5",
                        x_split = 5,
                        y_split = 5,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(2, 0, 1, 1),
                            new Rect(3, 0, 1, 1),
                            new Rect(4, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 1, 1),
                            new Rect(2, 1, 1, 1),
                            new Rect(3, 1, 1, 1),
                            new Rect(4, 1, 1, 1),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                            new Rect(3, 2, 1, 1),
                            new Rect(4, 2, 1, 1),
                            new Rect(0, 3, 1, 1),
                            new Rect(1, 3, 1, 1),
                            new Rect(2, 3, 1, 1),
                            new Rect(3, 3, 1, 1),
                            new Rect(4, 3, 1, 1),
                            new Rect(0, 4, 1, 1),
                            new Rect(1, 4, 1, 1),
                            new Rect(2, 4, 1, 1),
                            new Rect(3, 4, 1, 1),
                            new Rect(4, 4, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "6x6",
                        x_split = 6,
                        y_split = 6,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(2, 0, 1, 1),
                            new Rect(3, 0, 1, 1),
                            new Rect(4, 0, 1, 1),
                            new Rect(5, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 1, 1),
                            new Rect(2, 1, 1, 1),
                            new Rect(3, 1, 1, 1),
                            new Rect(4, 1, 1, 1),
                            new Rect(5, 1, 1, 1),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                            new Rect(3, 2, 1, 1),
                            new Rect(4, 2, 1, 1),
                            new Rect(5, 2, 1, 1),
                            new Rect(0, 3, 1, 1),
                            new Rect(1, 3, 1, 1),
                            new Rect(2, 3, 1, 1),
                            new Rect(3, 3, 1, 1),
                            new Rect(4, 3, 1, 1),
                            new Rect(5, 3, 1, 1),
                            new Rect(0, 4, 1, 1),
                            new Rect(1, 4, 1, 1),
                            new Rect(2, 4, 1, 1),
                            new Rect(3, 4, 1, 1),
                            new Rect(4, 4, 1, 1),
                            new Rect(5, 4, 1, 1),
                            new Rect(0, 5, 1, 1),
                            new Rect(1, 5, 1, 1),
                            new Rect(2, 5, 1, 1),
                            new Rect(3, 5, 1, 1),
                            new Rect(4, 5, 1, 1),
                            new Rect(5, 5, 1, 1),

                        }
                    },
                    new Entry()
                    {
                        id = "7x7",
                        x_split = 7,
                        y_split = 7,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(2, 0, 1, 1),
                            new Rect(3, 0, 1, 1),
                            new Rect(4, 0, 1, 1),
                            new Rect(5, 0, 1, 1),
                            new Rect(6, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 1, 1),
                            new Rect(2, 1, 1, 1),
                            new Rect(3, 1, 1, 1),
                            new Rect(4, 1, 1, 1),
                            new Rect(5, 1, 1, 1),
                            new Rect(6, 1, 1, 1),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                            new Rect(3, 2, 1, 1),
                            new Rect(4, 2, 1, 1),
                            new Rect(5, 2, 1, 1),
                            new Rect(6, 2, 1, 1),
                            new Rect(0, 3, 1, 1),
                            new Rect(1, 3, 1, 1),
                            new Rect(2, 3, 1, 1),
                            new Rect(3, 3, 1, 1),
                            new Rect(4, 3, 1, 1),
                            new Rect(5, 3, 1, 1),
                            new Rect(6, 3, 1, 1),
                            new Rect(0, 4, 1, 1),
                            new Rect(1, 4, 1, 1),
                            new Rect(2, 4, 1, 1),
                            new Rect(3, 4, 1, 1),
                            new Rect(4, 4, 1, 1),
                            new Rect(5, 4, 1, 1),
                            new Rect(6, 4, 1, 1),
                            new Rect(0, 5, 1, 1),
                            new Rect(1, 5, 1, 1),
                            new Rect(2, 5, 1, 1),
                            new Rect(3, 5, 1, 1),
                            new Rect(4, 5, 1, 1),
                            new Rect(5, 5, 1, 1),
                            new Rect(6, 5, 1, 1),
                            new Rect(0, 6, 1, 1),
                            new Rect(1, 6, 1, 1),
                            new Rect(2, 6, 1, 1),
                            new Rect(3, 6, 1, 1),
                            new Rect(4, 6, 1, 1),
                            new Rect(5, 6, 1, 1),
                            new Rect(6, 6, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "8x8",
                        x_split = 8,
                        y_split = 8,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(2, 0, 1, 1),
                            new Rect(3, 0, 1, 1),
                            new Rect(4, 0, 1, 1),
                            new Rect(5, 0, 1, 1),
                            new Rect(6, 0, 1, 1),
                            new Rect(7, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 1, 1),
                            new Rect(2, 1, 1, 1),
                            new Rect(3, 1, 1, 1),
                            new Rect(4, 1, 1, 1),
                            new Rect(5, 1, 1, 1),
                            new Rect(6, 1, 1, 1),
                            new Rect(7, 1, 1, 1),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                            new Rect(3, 2, 1, 1),
                            new Rect(4, 2, 1, 1),
                            new Rect(5, 2, 1, 1),
                            new Rect(6, 2, 1, 1),
                            new Rect(7, 2, 1, 1),
                            new Rect(0, 3, 1, 1),
                            new Rect(1, 3, 1, 1),
                            new Rect(2, 3, 1, 1),
                            new Rect(3, 3, 1, 1),
                            new Rect(4, 3, 1, 1),
                            new Rect(5, 3, 1, 1),
                            new Rect(6, 3, 1, 1),
                            new Rect(7, 3, 1, 1),
                            new Rect(0, 4, 1, 1),
                            new Rect(1, 4, 1, 1),
                            new Rect(2, 4, 1, 1),
                            new Rect(3, 4, 1, 1),
                            new Rect(4, 4, 1, 1),
                            new Rect(5, 4, 1, 1),
                            new Rect(6, 4, 1, 1),
                            new Rect(7, 4, 1, 1),
                            new Rect(0, 5, 1, 1),
                            new Rect(1, 5, 1, 1),
                            new Rect(2, 5, 1, 1),
                            new Rect(3, 5, 1, 1),
                            new Rect(4, 5, 1, 1),
                            new Rect(5, 5, 1, 1),
                            new Rect(6, 5, 1, 1),
                            new Rect(7, 5, 1, 1),
                            new Rect(0, 6, 1, 1),
                            new Rect(1, 6, 1, 1),
                            new Rect(2, 6, 1, 1),
                            new Rect(3, 6, 1, 1),
                            new Rect(4, 6, 1, 1),
                            new Rect(5, 6, 1, 1),
                            new Rect(6, 6, 1, 1),
                            new Rect(7, 6, 1, 1),
                            new Rect(0, 7, 1, 1),
                            new Rect(1, 7, 1, 1),
                            new Rect(2, 7, 1, 1),
                            new Rect(3, 7, 1, 1),
                            new Rect(4, 7, 1, 1),
                            new Rect(5, 7, 1, 1),
                            new Rect(6, 7, 1, 1),
                            new Rect(7, 7, 1, 1),

                        }
                    },
                    new Entry()
                    {
                        id = "1+2",
                        x_split = 2,
                        y_split = 3,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 2, 2),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "1+3",
                        x_split = 3,
                        y_split = 3,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 3, 2),
                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "1+5",
                        x_split = 3,
                        y_split = 3,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 2, 2),
                            new Rect(2, 0, 1, 1),
                            new Rect(2, 1, 1, 1),

                            new Rect(0, 2, 1, 1),
                            new Rect(1, 2, 1, 1),
                            new Rect(2, 2, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "1+7",
                        x_split = 4,
                        y_split = 4,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 3, 3),
                            new Rect(3, 0, 1, 1),
                            new Rect(3, 1, 1, 1),
                            new Rect(3, 2, 1, 1),

                            new Rect(0, 3, 1, 1),
                            new Rect(1, 3, 1, 1),
                            new Rect(2, 3, 1, 1),
                            new Rect(3, 3, 1, 1),
                        }
                    },
                    new Entry()
                    {
                        id = "1+12",
                        x_split = 4,
                        y_split = 4,
                        rect = new List<Rect>()
                        {
                            new Rect(0, 0, 1, 1),
                            new Rect(1, 0, 1, 1),
                            new Rect(2, 0, 1, 1),
                            new Rect(3, 0, 1, 1),
                            new Rect(0, 1, 1, 1),
                            new Rect(1, 1, 2, 2),
                            new Rect(3, 1, 1, 1),
                            new Rect(0, 2, 1, 1),
                            new Rect(3, 2, 1, 1),
                            new Rect(0, 3, 1, 1),
                            new Rect(1, 3, 1, 1),
                            new Rect(2, 3, 1, 1),
                            new Rect(3, 3, 1, 1),
                        }
                    },
                };

            // layout_id.  layout_index (1x1, 2x2, 3x3, 4x4 ...)
            public enum ID
            {
                /// <summary>
                /// Values follow declaration order, so V1_5, V1_7 and V1_12 are 10, 11 and 12, the
                /// positions of those entries in view_list.
                /// </summary>
                V1x1, // 0
                V2x2, // 1
                V3x3, // 2
                V4x4, // 3
                V5x5, // 4
                V6x6, // 5
                V7x7, // 6
                V8x8, // 7
                V1_2, // 8
                V1_3, // 9
                V1_5,
                V1_7,
                V1_12  // 12
            }

            /// <summary>
            /// Linear search by id string. It returns -1 for an unknown or null id, and callers
            /// treat -1 as "leave the canvas as it is".
            /// </summary>
            public static  int get_layout_idx(string layout_id)
            {
                int idx = 0;
                foreach (Entry layout in view_list)
                {
                    if (layout.id == layout_id)
                        return idx;

                    idx++;
                }
                return -1;
            }

            /// <summary>
            /// Converts cell units to pixels from the canvas's current size. For example, a 400 by
            /// 300 canvas with "1+5" gives 133.3 by 100 pixel cells, so Rect(0,0,2,2) becomes 266.7
            /// by 200 at (0,0) and Rect(2,1,1,1) sits at (266.7,100). Rectangles are added in rect
            /// order, which is the order that get_canvas_rectangle_by_index counts.
            /// </summary>
            public static void draw(Canvas canvas, int idx)
            {
                if (idx == -1)
                    return;

                Layout.Entry layout = Layout.view_list[idx];
                double canvas_width = canvas.ActualWidth;
                double canvas_height = canvas.ActualHeight;
                double width = (canvas.ActualWidth) / (layout.x_split);
                double height = (canvas.ActualHeight) / (layout.y_split);
                SolidColorBrush fillBrush = new SolidColorBrush(Colors.DimGray);

                // This also removes every camera label, so callers that show cameras follow a draw
                // with draw_view_entry.
                canvas.Children.Clear();
                foreach (Rect r in layout.rect)
                {
                    Rectangle rect = new Rectangle();
                    rect.Width = r.Width * width;
                    rect.Height = r.Height * height;

                    rect.Stroke = new SolidColorBrush(Colors.Black);
                    rect.StrokeThickness = 0.5;
                    rect.Fill = new SolidColorBrush(Colors.WhiteSmoke);

                    canvas.Children.Add(rect);

                    Canvas.SetLeft(rect, r.X * width);
                    Canvas.SetTop(rect, r.Y * height);
                }
            }
        }

        public View_Page()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Also fires when code sets SelectedValue or SelectedIndex, so selecting a view or
        /// pressing Add rebuilds the tree for that owner.
        /// </summary>
        private void cbox_view_user_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string user_name = cbox_view_user.SelectedValue as string;
            construct_camera_treeview(user_name);
        }

        /// <summary>
        /// Counts assigned cells over all pages; pages with a null area_list count as zero.
        /// </summary>
        private int get_view_page_cam_num(ViewCfg viewcfg)
        {
            int cam_num = 0;
            if (viewcfg == null || viewcfg.page == null)
                return 0;

            foreach (ViewPage page in viewcfg.page)
            {
                if (page.area_list != null)
                    cam_num += page.area_list.Count;
            }
            return cam_num;
        }

        /// <summary>
        /// Before showing the chosen view, rebuilds every shown ViewCfg from cms_view_list.
        /// Unapplied edits to any view are thrown away and the editor always starts from stored
        /// data.
        /// </summary>
        private void list_view_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (view_list == null)
                return;

            int sel_idx = list_view.SelectedIndex;

            if (sel_idx == -1 || sel_idx >= view_list.Count)
                return;

            cur_page_no = 0;
            btn_copy_to.IsEnabled = true;
            btn_copy_to.IsChecked = false;
            gbox_copy.Visibility = Visibility.Collapsed;

            // The layout of the view from the database is changed when the user select/deselect the checkbox of a view.
            // The UI should be updated to reflect the layout in the database.

            // Change all ui view layout to view db layout.
            for (int i = 0, j = 0; cms_view_list != null && i < cms_view_list.Count; i++)
            {
                // view_list holds only the entries of cms_view_list that pass the ownership filter,
                // so j advances only for those entries.
                if (view_list != null && j < view_list.Count)
                {
                    // This filter must match the one in ui_view_list_load_data exactly, or j would
                    // pair a stored view with the wrong list entry.
                    if (global_vars.cur_cmsUsr == null || 
                        string.Compare(global_vars.cur_cmsUsr.Group, "Admin", true) == 0 ||
                        global_vars.cur_cmsUsr.Id == cms_view_list[i].OwnerId)
                        cms_view_to_viewcfg(cms_view_list[i], view_list[j++]);
                }
            }

            gbox_view_info.IsEnabled = true;
            // This is the list entry itself, not a copy, so editing then cancelling relies on the
            // rebuild above or on btn_cancel_Click to restore it.
            cur_viewcfg = view_list[sel_idx];
            if (cur_viewcfg != null)
            {
                tbox_layout_name.Text = cur_viewcfg.name;
                cbox_view_user.SelectedValue = cur_viewcfg.owner;
                // An existing view's owner cannot be changed here; only a new view from
                // btn_add_Click enables the combo.
                cbox_view_user.IsEnabled = false;
                chk_public.IsChecked = cur_viewcfg.is_public;
                // Copy to other users is offered only for views that are not public.
                btn_copy_to.IsEnabled = !(bool)chk_public.IsChecked;
            }

            // The reset leaves cur_viewcfg null, so the block below builds a fresh ViewCfg holding
            // one empty 4x4 page.
            if (cur_viewcfg == null || cur_viewcfg.page == null)
            {
                ui_view_info_reset_default();
            }

            lab_page_num.Content = cur_viewcfg == null ? 0 : cur_viewcfg.page.Count();
            lab_cur_page.Content = "1";
            btn_prev_page.IsEnabled = false;
            cur_view_page = cur_viewcfg == null || cur_viewcfg.page == null || cur_viewcfg.page.Count == 0
                            ? null : cur_viewcfg.page[0];
            // Makes sure the canvas handlers always have a page to write into, even for a view
            // stored without pages.
            if (cur_view_page == null)
            {
                if (cur_viewcfg == null)
                    cur_viewcfg = new ViewCfg();

                cur_viewcfg.page = new List<ViewPage>();
                cur_view_page = new ViewPage();
                int idx = Layout.get_layout_idx("4x4");
                cur_view_page.id = idx;
                cur_viewcfg.page.Add(cur_view_page);
            }

            construct_camera_treeview(cur_viewcfg.owner);
            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Clears the editor. cur_view_page is set to null before cbox_layout changes, so the
        /// combo's handler only redraws an empty 4x4 grid and does not change the layout of the
        /// page that was shown.
        /// </summary>
        private void ui_view_info_reset_default()
        {
            tbox_layout_name.Text = "";
            lab_cur_page.Content = "1";
            lab_page_num.Content = "0";

            tbox_page_name.Text = "";

            gbox_view_info.IsEnabled = false;

            btn_copy_to.IsEnabled = false;
            btn_copy_to.IsChecked = false;
            gbox_copy.Visibility = Visibility.Collapsed;

            foreach (TreeViewItem nvr_item in tree_cams.Items)
            {
                nvr_item.IsExpanded = false;
                nvr_item.IsSelected = false;
            }

            // Raises list_view_SelectionChanged with index -1, which returns at once.
            list_view.UnselectAll();

            cur_viewcfg = null;

            cur_page_no = 0;
            cur_view_page = null;

            cbox_layout.SelectedIndex = Layout.get_layout_idx("4x4");
            chk_public.IsChecked = false;
            Layout.draw(canvas, cbox_layout.SelectedIndex);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift pages that have not been checked yet.
        /// </summary>
        private void remove_empty_pages(ViewCfg viewcfg)
        {
            if (viewcfg == null || viewcfg.page == null)
                return;

            for ( int i = viewcfg.page.Count-1; i >= 0; i-- )
            {
                ViewPage page = viewcfg.page[i];
                if (page.area_list == null || page.area_list.Count == 0)
                    viewcfg.page.RemoveAt(i);
            }
        }

        /// <summary>
        /// Drops cells that lie beyond the page's current layout. For example, a page switched from
        /// 4x4 (16 cells) to 2x2 (4 cells) loses any entries with area_idx 4 to 15. Such entries
        /// stay hidden on the canvas until this prunes them.
        /// </summary>
        private void remove_extra_cameras(ViewCfg viewcfg)
        {
            if (viewcfg == null || viewcfg.page == null)
                return;

            int i = 0;
            foreach (ViewPage page in viewcfg.page)
            {
                if (page == null || page.area_list == null)
                {
                    i++;
                    continue;
                }

                for (int j = page.area_list.Count - 1; j >= 0; j--)
                {
                    if (page.area_list[j].area_idx >= Layout.view_list[page.id].rect.Count())
                        page.area_list.RemoveAt(j);
                }
                i++;
            }
        }

        /// <summary>
        /// Prunes the view, then appends a row and the ViewCfg together so that list_view and
        /// view_list stay index-aligned.
        /// </summary>
        private void ui_view_list_add_data(ViewCfg viewcfg)
        {
            int idx = 0;

            if (viewcfg == null)
                return;

            if (view_list != null)
            {
                idx = view_list.Count;
            }
            else
            {
                view_list = new List<ViewCfg>();
            }

            // Pruning cells before pages matters: a page whose only cells lay outside its layout
            // becomes empty and is then removed.
            remove_extra_cameras(viewcfg);
            remove_empty_pages(viewcfg);

            ViewListData data = new ViewListData()
            {
                idx = idx + 1,
                name = viewcfg.name,
                owner = viewcfg.owner,
                is_public = viewcfg.is_public,
                dwell_time = viewcfg.dwell_time,
                page_num = viewcfg.page == null ? 0 : viewcfg.page.Count,
                cam_num = get_view_page_cam_num(viewcfg)
            };
            list_view.Items.Add(data);
            view_list.Add(viewcfg);
        }

        // find the corresponding user name from the user list
        private string get_user_name_by_id(int id)
        {
            if (user_list == null)
                return "";

            foreach (CMS_User cms_user in user_list)
            {
                if (cms_user.Id == id)
                    return cms_user.User;
            }
            return "";
        }

        /// <summary>
        /// Returns -1 when the list is not loaded or no account has that name.
        /// </summary>
        private int get_user_id_by_name(string name)
        {
            if (user_list == null)
                return -1;

            foreach (CMS_User cms_user in user_list)
            {
                if (cms_user.User == name)
                    return cms_user.Id;
            }

            return -1;
        }

        /// <summary>
        /// area_idx is the video's position in VideoList, counting the -1 slots, so empty cells
        /// keep their place. For example, videos (dev 3, cam 0), (-1, -1), (dev 3, cam 2) give
        /// cells 0 and 2.
        /// </summary>
        private void cms_view_to_viewcfg(CMS_View cms_view, ViewCfg viewcfg)
        {
            viewcfg.name = cms_view.ViewName;

            // Owner id 0 always loads as a public view owned by "admin", whatever isPublic holds.
            if (cms_view.OwnerId == 0)
            {
                viewcfg.is_public = true;
                viewcfg.owner = "admin";
            }
            else
            {
                viewcfg.is_public = cms_view.isPublic == 1 ? true : false;
                viewcfg.owner = get_user_name_by_id(cms_view.OwnerId);
            }

            viewcfg.view_id = cms_view.Id;
            viewcfg.page = new List<ViewPage>();

            int i = 0;
            // go through each page in cms_view
            foreach (CMS_View_Page cms_view_page in cms_view.PageList)
            {
                ViewPage view_page = new ViewPage();
                view_page.area_list = new List<ViewPage.AreaEntry>();

                // go through each video in the page
                int j = 0;
                foreach (CMS_View_Video video in cms_view_page.VideoList)
                {
                    if (video.VideoId != -1 && video.DevId != -1)
                    {
                        ViewPage.AreaEntry area = new ViewPage.AreaEntry()
                        {
                            nvr_id = video.DevId,
                            camera_id = video.VideoId,
                            area_idx = j
                        };
                        view_page.area_list.Add(area);
                    }
                    j++;
                }

                // PageMode is read straight back as an index into Layout.view_list.
                view_page.id = cms_view_page.PageMode;
                view_page.page_name = cms_view_page.PageName;
                viewcfg.page.Add(view_page);
                i++;
            }
        }

        /// <summary>
        /// Rebuilds list_view and view_list from scratch. A view is shown when nobody is logged in,
        /// the current user's group is "Admin" in any letter case, or the user owns it.
        /// </summary>
        private void ui_view_list_load_data(List<CMS_View> cms_view_list)
        {
            list_view.Items.Clear();

            if (view_list != null)
                view_list.Clear();

            if (cms_view_list == null)
                return;

            view_list = new List<ViewCfg>();

            // creat a new viewcfg for each CMS_View
            foreach (CMS_View cms_view in cms_view_list)
            {
                if (global_vars.cur_cmsUsr == null ||
                    string.Compare(global_vars.cur_cmsUsr.Group, "Admin", true) == 0 ||
                    global_vars.cur_cmsUsr.Id == cms_view.OwnerId)
                {
                    ViewCfg viewcfg = new ViewCfg();
                    cms_view_to_viewcfg(cms_view, viewcfg);

                    // create new entry in the data and list
                    ui_view_list_add_data(viewcfg);
                }
            }
        }

        /// <summary>
        /// Updates the row at list_view.SelectedIndex in place, so a row must be selected. The
        /// owner column is not touched.
        /// </summary>
        private void ui_view_list_update_data(ViewCfg viewcfg)
        {
            if (viewcfg == null)
                return;

            remove_extra_cameras(viewcfg);
            remove_empty_pages(viewcfg);

            // replace the cms_view in the list with viewcfg
            int idx = list_view.SelectedIndex;
            ViewListData data = list_view.Items[idx] as ViewListData;
            data.name = viewcfg.name;
            data.dwell_time = viewcfg.dwell_time;
            data.page_num = viewcfg.page == null ?0 : viewcfg.page.Count;
            data.cam_num = get_view_page_cam_num(viewcfg);
            data.is_public = viewcfg.is_public;
            list_view.Items.Refresh();
        }

        /// <summary>
        /// Starts a new, unsaved view. list_view is left with no selection, which makes
        /// btn_apply_Click add rather than update.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            cur_viewcfg = new ViewCfg();

            cur_viewcfg.page = new List<ViewPage>();
            cur_view_page = new ViewPage();
            cur_viewcfg.page.Add(cur_view_page);

            int idx = Layout.get_layout_idx("4x4");
            cur_view_page.id = idx;

            // Selecting the first account also rebuilds the device tree for that account through
            // cbox_view_user_SelectionChanged.
            cbox_view_user.SelectedIndex = 0;
            cbox_view_user.IsEnabled = true;
            gbox_view_info.IsEnabled = true;
            tbox_layout_name.Text = "";
            lab_cur_page.Content = "1";
            lab_page_num.Content = "0";

            btn_prev_page.IsEnabled = false;
            // cur_view_page is already set, so the combo handler stores this layout in the new
            // page and loads it.
            cbox_layout.SelectedIndex = idx;

            tbox_page_name.Text = (FindResource("Page") as string) + " 1";
            chk_public.IsChecked = false;

            list_view.UnselectAll();
            foreach (TreeViewItem nvr_item in tree_cams.Items)
            {
                nvr_item.IsExpanded = false;
                nvr_item.IsSelected = false;
            }

            Layout.draw(canvas, idx);
        }

        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes the row, deletes the stored view by its view_id, then reloads and rebuilds the
        /// whole list, so row numbers and view_list positions are recomputed.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            string tmp = FindResource("Delete current view, are you sure?") as string;
            string caption = FindResource("Delete View") as string;
            if (MessageBox.Show(tmp, caption, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            int sel_idx = list_view.SelectedIndex;
            int cms_view_id = -1;
            
            if (sel_idx == -1)
                return;

            list_view.Items.RemoveAt(sel_idx);
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            if (sel_idx < view_list.Count)
            {
                cms_view_id = view_list[sel_idx].view_id;
                if (global_vars.CMS_SERVER)
                {
                    CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                        global_vars.cms_login_user, global_vars.cms_login_pass, @"cms_view.cgi", global_vars.use_https);
                    request.deleteCmsView(cms_view_id);
                    load_cms_view_from_server();
                }
                else
                {
                    sql.CMS_Del_View(cms_view_id);
                    // The local listing is asked for with the id of the account named "admin", or
                    // -1 if that account is absent; every local reload in this class uses the same
                    // argument.
                    cms_view_list = sql.CMS_Lst_View(get_cur_user_id("admin"));
                }
                view_list.Clear();
                if (cms_view_list != null)
                    ui_view_list_load_data(cms_view_list);
            }

            if (view_config_changed != null)
                view_config_changed();

            ui_view_info_reset_default();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// On a server every view is deleted with one request. Locally only the views in view_list
        /// are deleted, which are those passing the ownership filter.
        /// </summary>
        private void btn_delete_all_Click(object sender, RoutedEventArgs e)
        {
            string tmp = FindResource("Delete all the views, are you sure?") as string;
            string caption = FindResource("Delete All") as string;
            if (MessageBox.Show(tmp, caption, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            if (global_vars.CMS_SERVER)
            {
                CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                    global_vars.cms_login_user, global_vars.cms_login_pass, @"cms_view.cgi", global_vars.use_https);
                request.deleteAllCmsView();
                load_cms_view_from_server();
                ui_view_list_load_data(cms_view_list);
            }
            else if (view_list != null)
            {
                foreach (ViewCfg view in view_list)
                {
                    sql.CMS_Del_View(view.view_id);
                }
                view_list.Clear();
                cms_view_list = sql.CMS_Lst_View(get_cur_user_id("admin"));
                ui_view_list_load_data(cms_view_list);
            }
            if (view_config_changed != null)
                view_config_changed();

            list_view.Items.Clear();
            ui_view_info_reset_default();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Turns a ViewCfg into a CMS_View. For each page with cameras it builds two arrays, one
        /// slot per layout cell, filled with -1 and then set at each area_idx. For example, a 2x2
        /// page with cell 1 holding nvr 5 and camera 2 gives id_list [-1,5,-1,-1] and dev_list
        /// [-1,2,-1,-1].
        /// </summary>
        private void update_viewcfg_to_db( ViewCfg view, bool is_add )
        {
            if (view == null)
                return;

            if (view.page == null)
                return;

            // Owner names that match no account give -1 as the owner id.
            int uid = get_cur_user_id(view.owner);
            CMS_View cms_view = new CMS_View(view.view_id, uid, view.name);
            cms_view.isPublic = view.is_public ? 1 : 0;
            int k = 0;
            foreach (ViewPage page in view.page)
            {
                // Pages without cameras are not stored at all, so stored page order differs from
                // the editor's order when empty pages sit in between.
                if ( page == null || page.area_list == null || page.area_list.Count == 0 )
                    continue;

                // This local dev_list hides the dev_list field inside this loop.
                int[] id_list = new int[Layout.view_list[page.id].rect.Count()];
                int[] dev_list = new int[Layout.view_list[page.id].rect.Count()];

                for (int i = 0; i < Layout.view_list[page.id].rect.Count(); i++)
                {
                    id_list[i] = -1;
                    dev_list[i] = -1;
                }

                // shall use an array to store the nvr_id.  
                foreach (ViewPage.AreaEntry area in page.area_list)
                {
                    // area_idx must be below the cell count. btn_apply_Click prunes the view
                    // before it calls here, which keeps this within bounds.
                    id_list[area.area_idx] = area.nvr_id;
                    dev_list[area.area_idx] = area.camera_id;
                }
                k++;
                // k counts only the stored pages, so the third stored page gets "Page 3" even if
                // an empty page came before it. The name is written back into the ViewCfg.
                if ( page.page_name == "" || page.page_name == null )
                    page.page_name = (FindResource("Page") as string) + " " + k.ToString();
                cms_view.add_page(0, page.id, page.page_name, id_list.ToArray(), id_list.ToArray(), dev_list.ToArray());
            }
            update_cms_view_to_db(cms_view, is_add);
        }

        /// <summary>
        /// Searches the shared CmsSetupCtl.dev_list, not this page's per-user dev_list.
        /// </summary>
        private CMS_Device get_dev_from_nvr_list_byId(int devId)
        {
            if (CmsSetupCtl.dev_list == null)
                return null;

            foreach (CMS_Device device in CmsSetupCtl.dev_list)
            {
                if (device.NvrId == devId)
                {
                    return device;
                }
            }
            return null;
        }

        /// <summary>
        /// After a local modify, pushes the view to each TV wall entry whose view_group_type is 2
        /// and whose view_group_id0 equals this view's id. Each video becomes one string "ip;http
        /// port;streaming port;user;password;video id", or "" for an empty slot, and each page's
        /// PageMode is mapped through TVWall_Page.cms_layout_type_value.
        /// </summary>
        private void check_update_tvwall_cfg(CMS_View view)
        {
            TvWallFile tv = new TvWallFile();

            if (tvcfg_list == null)
                tvcfg_list = new List<TvWallCfg>();
            else
                tvcfg_list.Clear();
            tv.ParseConfig(tvcfg_list);
            if (tvcfg_list == null && tvcfg_list.Count == 0)
                return;

            foreach (TvWallCfg cfg in tvcfg_list)
            {
                if (cfg.view_group_type != 2)
                    continue;

                if (cfg.view_group_id0 != view.Id)
                    continue;

                CGIRequest tvcgi_request = new CGIRequest(cfg.ip, cfg.web_port, "admin", "1234", @"tvwall.cgi");
                int[] split_list = null;
                int page_num = 0;
                List<string>[] page_list = null;

                int nPage_idx = 0;

                // Arrays are sized by all pages, but only the first nPage_idx slots are filled,
                // and that count is sent with them.
                page_num = view.PageList.Count;
                page_list = new List<string>[page_num];
                split_list = new int[page_num];

                foreach (CMS_View_Page cur_pg in view.PageList)
                {
                    List<string> entry_list;
                    CMS_Device device;
                    int split_idx;
                    // Pages with no videos are skipped, so only the first nPage_idx slots of
                    // page_list and split_list are filled, and only those are sent.
                    if (cur_pg.VideoList == null || cur_pg.VideoList.Count  == 0)
                        continue;
                    entry_list = new List<string>();
                    foreach (CMS_View_Video video in cur_pg.VideoList)
                    {
                        device = get_dev_from_nvr_list_byId(video.DevId);
                        string entry = "";
                        if (device != null && video.VideoId != -1)
                        {
                            entry = device.IPAddress + ";" + device.HttpPort.ToString() + ";"
                            + device.StreamingPort.ToString() + ";" + device.LoginUser
                            + ";" + device.LoginPass + ";" + video.VideoId.ToString();
                        }
                        entry_list.Add(entry);
                    }
                    split_idx = cur_pg.PageMode;
                    page_list[nPage_idx] = entry_list;
                    // PageMode values outside the map leave the split slot at its default of 0.
                    if (split_idx >= 0 && split_idx < TVWall_Page.cms_layout_type_value.Count())
                        split_list[nPage_idx] = TVWall_Page.cms_layout_type_value[split_idx];
                    nPage_idx++;
                }
                if (page_list == null || page_list.Count() <= 0)
                    continue;
                // Each TV wall gets its own thread and its own captured arrays and counter,
                // declared inside this loop, so the UI thread does not wait on the requests.
                Thread thread = new Thread(() => {
                    tvcgi_request.SaveTvPageData(page_list, split_list, nPage_idx, cfg.dwell_time);
                });
                thread.Start();
            }
        }

        /// <summary>
        /// Copies the editor's fields into cur_viewcfg, then adds it when no list row is selected
        /// or updates the selected row, stores it, notifies listeners and resets the editor.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (tbox_layout_name.Text == "")
            {
                MessageBox.Show(FindResource("View name is empty!") as string);
                return;
            }

            // copy the updated values of page name and layout from ui to viewcfg
            cur_view_page.page_name = tbox_page_name.Text;
            cur_viewcfg.name = tbox_layout_name.Text;

            // If the view owner!= "admin", the is_public of the view can not be changed.
            if ( !chk_public.IsEnabled )
                cur_viewcfg.is_public = false;
            else
                cur_viewcfg.is_public = (bool)chk_public.IsChecked;

            cur_viewcfg.owner = cbox_view_user.SelectedValue as string;

            // The list row is updated before the store because both list helpers prune empty pages
            // and out-of-layout cells, which update_viewcfg_to_db needs.
            if (list_view.SelectedIndex == -1)
            {
                ui_view_list_add_data(cur_viewcfg);
                update_viewcfg_to_db(cur_viewcfg, true);
            }
            else
            {
                ui_view_list_update_data(cur_viewcfg);
                update_viewcfg_to_db(cur_viewcfg, false);
            }

            if (view_config_changed != null)
            {
                Console.WriteLine("========================> call view_config_changed................");
                view_config_changed();
            }
            ui_view_info_reset_default();
        }

        /// <summary>
        /// Discards edits by reloading the views from the server or the database and rebuilding the
        /// list and editor.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (global_vars.CMS_SERVER)
            {
                load_cms_view_from_server();
            }
            else
            {
                cms_view_list = sql.CMS_Lst_View(get_cur_user_id("admin"));
            }
            ui_view_list_load_data(cms_view_list);
            ui_view_info_reset_default();
        }

        /// <summary>
        /// Replaces the page's merged dictionaries with /Lang/&lt;lang&gt;.xaml. Every FindResource
        /// call for captions and messages in this class depends on it having run.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri("/CmsSetupUI;component/Lang/"
                    + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Fills the owner combo with every account and the copy-to combo with every account except
        /// "admin". In local mode it returns early, leaving the combos untouched, when sql is not
        /// yet created.
        /// </summary>
        private void init_cbox_view_user()
        {
            if (global_vars.CMS_SERVER)
            {
                // reload the account info from the server
                CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                    global_vars.cms_login_user, global_vars.cms_login_pass, @"cms_account.cgi", global_vars.use_https);

                if (user_list == null)
                    user_list = new List<CMS_User>();

                user_list.Clear();
                request.ParseXmlToCMSAccInfo(user_list);
                // In server mode the accounts are given device data from the shared device list,
                // and dev_list is pointed at that shared list.
                Account_Page.update_user_list_devinfo(user_list, CmsSetupCtl.dev_list);
                dev_list = CmsSetupCtl.dev_list;
            }
            else
            {
                if (sql == null)
                    return;

                user_list = sql.CMS_Lst_User();
            }

            cbox_view_user.Items.Clear();
            cbox_account.Items.Clear();
            ObservableCollection<COMBO_USER_DATA> copy_account_list = new ObservableCollection<COMBO_USER_DATA>();

            if (user_list != null)
            {
                foreach (CMS_User cms_user in user_list)
                {
                    cbox_view_user.Items.Add(cms_user.User);
                    // "admin" shall not be added to the list because the owner of the view cann't be resigned.
                    if (cms_user.User != "admin")
                        cbox_account.Items.Add(new COMBO_USER_DATA() { select = false, name = cms_user.User });
                }

                // Setting SelectedIndex rebuilds the device tree for the first account through the
                // selection handler.
                cbox_view_user.SelectedIndex = 0;
                cbox_account.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Replaces cms_view_list with the server's views. A non-zero parse result empties the
        /// list, so a partial result is never shown.
        /// </summary>
        private void load_cms_view_from_server()
        {
            CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                global_vars.cms_login_user, global_vars.cms_login_pass, @"cms_view.cgi", global_vars.use_https);

            cms_view_list = new List<CMS_View>();
            // load view list from remote server
            if (request.ParseXmlToCMSViewInfo(cms_view_list) != 0)
                cms_view_list.Clear();
        }

        /// <summary>
        /// Runs every time the page is loaded. On the first load the steps run in order: language
        /// dictionary before any resource lookup, the SQLite helper before accounts are read,
        /// accounts before the tree, then layouts, permissions and views. A worker thread then
        /// fetches camera names.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (LOADED == true)
            {
                init_cbox_view_user();
                construct_camera_treeview(global_vars.cms_login_user);
                return;
            }

            set_lang_dictionary(global_vars.lang);

            if (!global_vars.CMS_SERVER)
                sql = new SolrevexVideoSQLiteHelper(global_vars.SQL_DB_PW, global_vars.sql_db_dir);

            // The resource is not found in the Account_Page
            string temp = TryFindResource("Delete Camera") as string;
            if (temp != null)
                btn_layout_del_cam.Content = temp;

            init_cbox_view_user();
            
            construct_camera_treeview(global_vars.cms_login_user);

            LOADED = true;
            cbox_layout.ItemsSource = layout_type;
            cbox_layout.SelectedValue = "4x4";
            int idx = Layout.get_layout_idx("4x4");
            Layout.draw(canvas, idx);
            btn_prev_page.IsEnabled = false;

            if (global_vars.CMS_SERVER)
            {
                load_cms_view_from_server();
                // The editing panels and Apply are enabled only when control_auth shares a bit
                // with the mask 1536.
                stpan_view_ops.IsEnabled = (CmsSetupCtl.control_auth & 1536) != 0;
                stpan_page_ops.IsEnabled = stpan_view_ops.IsEnabled;
                btn_apply.IsEnabled = stpan_view_ops.IsEnabled;
            }
            else
            {
                // Locally the permission mask is applied only when someone is logged in and
                // control is not OFF; otherwise the panels keep their XAML state.
                if (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != (int)_AUTH_NVR.OFF )
                {
                    stpan_view_ops.IsEnabled = (CmsSetupCtl.cms_control_auth & 1536) != 0;
                    stpan_page_ops.IsEnabled = stpan_view_ops.IsEnabled;
                    btn_apply.IsEnabled = stpan_view_ops.IsEnabled;
                }
                cms_view_list = sql.CMS_Lst_View(get_cur_user_id("admin"));
            }

            if (cms_view_list != null)
            {
                ui_view_list_load_data(cms_view_list);
                Console.WriteLine("cms_view_list.Cousnt={0}", cms_view_list.Count);
            }

            // Camera names come from each device over the network, so they are fetched off the UI
            // thread and the tree is relabelled when they arrive.
            Thread wait_dev_name_list = new Thread(update_dev_name_list);
            wait_dev_name_list.Start();
        }

        /// <summary>
        /// The camera id is used as a position in the device's reported name list. For example,
        /// camera 2 of a device that reported four names gets the third name. An unknown device or
        /// an out-of-range position gives "".
        /// </summary>
        private string get_dev_name_list(int db_id, int source_index)
        {
            if (dev_name_list == null || dev_name_list.Count == 0)
                return "";

            foreach (DevNames entry in dev_name_list)
            {
                if (entry.db_id != db_id)
                    continue;

                for (int i = 0; entry.cam_names != null && i < entry.cam_names.Count; i++)
                {
                    if (i == source_index)
                        return entry.cam_names[i];
                }
            }
            return "";
        }

        /// <summary>
        /// Runs on a worker thread. For each device it requests camera names from camera.cgi,
        /// skipping devices whose request returns non-zero. It then swaps in the new list as a
        /// whole and relabels the tree through Dispatcher.Invoke, since tree items belong to the UI
        /// thread.
        /// </summary>
        private void update_dev_name_list()
        {
            if (dev_list == null || dev_list.Count == 0)
                return;

            List<DevNames> cam_name_list = new List<DevNames>();

            foreach (CMS_Device device in dev_list)
            {
                SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();
                // In server mode the stored password goes through ap_decrypt before use; locally
                // it is used as stored.
                string passwd = global_vars.CMS_SERVER ? crypto.ap_decrypt(device.LoginPass + ":" + device.LoginPass)
                    : device.LoginPass;

                CGIRequest request = new CGIRequest(device.IPAddress, (int)device.HttpPort, (int)device.HttpsPort, device.LoginUser,  passwd, 
                    @"camera.cgi", device.UseSSL == 1 ? true : false);

                List<CamCfg> ret_list = new List<CamCfg>();

                if (request.GetCamNames(ret_list) != 0)
                    continue;

                DevNames entry = new DevNames();
                entry.db_id = device.NvrId;
                entry.cam_names = new List<string>();
                foreach (CamCfg cfg in ret_list)
                {
                    entry.cam_names.Add(cfg.name);
                }
                cam_name_list.Add(entry);
                ret_list = null;
            }

            dev_name_list = cam_name_list;
            using_dev_name_list = true;
            this.Dispatcher.Invoke(() =>
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                update_nvr_camera_treeview();
                Mouse.OverrideCursor = null;
            });
        }

        /// <summary>
        /// Same lookup as get_user_id_by_name: -1 when accounts are not loaded or the name is not
        /// found.
        /// </summary>
        private int get_cur_user_id(string user_name)
        {
            if (user_list == null)
                return -1;

            foreach (CMS_User cms_user in user_list)
            {
                if (cms_user.User == user_name)
                    return cms_user.Id;
            }

            return -1;
        }

        /// <summary>
        /// Relabels camera nodes in place, using the string ids that create_treeview_node put in
        /// each Tag. Only the first TextBlock of a header is changed, and nodes with no fetched
        /// name keep "CameraN".
        /// </summary>
        private void update_nvr_camera_treeview()
        {
            if (tree_cams.Items == null)
            {
                return;
            }

            foreach (TreeViewItem nvr_item in tree_cams.Items)
            {
                if (nvr_item.Items == null)
                    continue;

                int nvr_id = int.Parse(nvr_item.Tag as string);
                foreach (TreeViewItem cam_item in nvr_item.Items)
                {
                    int cam_id = int.Parse(cam_item.Tag as string);
                    string name = get_dev_name_list(nvr_id, cam_id);
                    if (name == "" || name == null)
                        continue;

                    StackPanel panel = cam_item.Header as StackPanel;
                    if (panel == null)
                        continue;

                    foreach (UIElement e in panel.Children)
                    {
                        if (e is TextBlock)
                        {
                            TextBlock txtblock = e as TextBlock;
                            if (txtblock.Text == name)
                                break;

                            txtblock.Text = name;
                            break;
                        }
                    }
                }
            }
        }

        // construct treeview base on the selected user
        private void construct_camera_treeview(string user_name)
        {
            tree_cams.Items.Clear();

            if (user_list == null)
                return;

            foreach( CMS_User usr in user_list )
            {
                if (usr.User == user_name)
                {
                    dev_list = usr.Device;
                }
            }

            if (dev_list == null)
                return;

            int i = 0;

            foreach (CMS_Device device in dev_list)
            {
                TreeViewItem nvr_node = create_treeview_node(device.Alias, device.NvrId.ToString(), false);
                tree_cams.Items.Add(nvr_node);
                i++;
                // Camera nodes without a fetched name get a one-based label, so channel 0 shows as
                // "Camera1" while its Tag stays "0".
                foreach ( Int16 ch in device.ChannelList )
                {
                    TreeViewItem cam_node;
                    string name = using_dev_name_list ? get_dev_name_list(device.NvrId, ch) : "";
                    if ( using_dev_name_list && name != "")
                        cam_node = create_treeview_node(name, ch.ToString(),  true);
                    else
                        cam_node = create_treeview_node("Camera" + (ch+1).ToString(), ch.ToString(),  true);
                    nvr_node.Items.Add(cam_node);
                }
            }
        }

        /// <summary>
        /// True when the program runs inside PresentationHost, the host process for WPF browser
        /// applications.
        /// </summary>
        private bool is_source_from_web()
        {
            string[] cmd_args = Environment.GetCommandLineArgs();
            bool is_from_web = false;
            if (cmd_args[0].Contains("PresentationHost"))
            {
                is_from_web = true;
            }
            return is_from_web;
        }

        /// <summary>
        /// In browser mode with a server, returns the image URL on the server if it exists;
        /// otherwise returns the file path beside this assembly if it exists. If neither exists it
        /// returns default_path.
        /// </summary>
        private string getBitmapUriString(string img_path, string default_path )
        {
            string tmp_str = "";

            if ( is_source_from_web() && global_vars.CMS_SERVER ) // DCMS UI
            {
                tmp_str = (global_vars.use_https ? "https://" : "http://") + global_vars.cms_ip 
                        + ":" + ( global_vars.use_https ? global_vars.https_port.ToString() : global_vars.cms_webport.ToString()) + img_path;

                if (CGIRequest.RemoteFileExists(tmp_str))
                {
                    return tmp_str;
                }
            }
            else
            {
                tmp_str = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + img_path;

                if (File.Exists(tmp_str))
                {
                    return tmp_str;
                }
            }
            return default_path;
        }

        /// <summary>
        /// Same lookup as getBitmapUriString, but it returns a loaded BitmapImage built from
        /// default_uri when the image is not found.
        /// </summary>
        private BitmapImage getBitmapImage(string img_path, Uri default_uri)
        {
            string tmp_str = "";

            if (is_source_from_web() && global_vars.CMS_SERVER) // DCMS UI
            {
                tmp_str = (global_vars.use_https ? "https://" : "http://") + global_vars.cms_ip
                        + ":" +  ( global_vars.use_https ? global_vars.https_port.ToString() : global_vars.cms_webport.ToString()) + img_path;
                if (CGIRequest.RemoteFileExists(tmp_str))
                {
                    return new BitmapImage(new Uri(tmp_str));
                }
                return new BitmapImage(default_uri);
            }

            tmp_str = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + img_path;

            if (File.Exists(tmp_str))
            {
                return new BitmapImage(new Uri(tmp_str, UriKind.Absolute));
            }
            return new BitmapImage(default_uri);
        }

        /// <summary>
        /// Builds a tree node with an icon and a TextBlock header. The Tag holds the id as a
        /// string, which int.Parse reads back later, and MouseMove starts a drag from the node.
        /// </summary>
        private TreeViewItem create_treeview_node(string header, string tag, bool is_camera)
        {
            TreeViewItem item = new TreeViewItem();
            TextBlock text = new TextBlock();
            text.Text = header;
            text.TextAlignment = TextAlignment.Center;
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            text.Margin = new Thickness(5, 0, 0, 0);
            panel.Height = 20;

            Image img = new Image();
            BitmapImage bitmap = new BitmapImage();
            string image_path = "pack://application:,,,/CmsSetupUI;component/images/" + (is_camera ? CAMERA_ICON_FILE : DEVICE_ICON_FILE);
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(image_path);
            bitmap.EndInit();
            img.Source = bitmap;
            panel.Children.Add(img);
            panel.Children.Add(text);
            item.Header = panel;

            item.Tag = tag;
            item.AllowDrop = true;
            item.MouseMove += node_MouseMove;
            item.GiveFeedback += node_GiveFeedback; //Set Mouse Cursor when drag and drop.
            return item;
        }

        /// <summary>
        /// Loads the camera cursor from the application's resources on first use and keeps it for
        /// later drags.
        /// </summary>
        private void node_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if ((e.Effects | DragDropEffects.Copy) != 0)
            {
                if( camCursor == null )
                {
                    Stream cursorStream = Application.GetResourceStream(new Uri(@"pack://application:,,,/images/camera.cur")).Stream;
                    camCursor = new Cursor(cursorStream);
                }
                e.UseDefaultCursors = false;
                Mouse.SetCursor(camCursor);
            }
            else
                e.UseDefaultCursors = true;
            e.Handled = true;
        }

        /// <summary>
        /// Position in dev_list of the device with this NvrId, or -1 when it is not there.
        /// </summary>
        private int get_dev_list_idx(int id)
        {
            int idx = 0;
            foreach ( CMS_Device device in dev_list )
            {
                if (device.NvrId == id)
                    return idx;
                idx++;
            }
            return -1;
        }

        /// <summary>
        /// Starts a drag from the tree. A device node sends CAMERA_ID "-1", which canvas_Drop reads
        /// as "every camera of this device"; a camera node sends its parent device's id and its own
        /// channel.
        /// </summary>
        private void node_MouseMove(object sender, MouseEventArgs e)
        {
            TreeViewItem drag_node = sender as TreeViewItem;

            if (drag_node != null && e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject data = new DataObject();

                if (drag_node.Parent == tree_cams)
                {// is nvr
                    data.SetData("DeviceType", "NVR");
                    data.SetData("NVR_ID", drag_node.Tag);
                    data.SetData("CAMERA_ID", "-1");
                }
                else
                {
                    data.SetData("DeviceType", "CAMERA");
                    TreeViewItem parent = drag_node.Parent as TreeViewItem;
                    data.SetData("NVR_ID", parent.Tag);
                    data.SetData("CAMERA_ID", drag_node.Tag);
                }
                // DoDragDrop blocks until the drop ends, so the flag is true exactly while
                // canvas_Drop can run for this drag.
                DRAG_FROM_TREE = true;
                DragDrop.DoDragDrop(drag_node, data, DragDropEffects.Copy | DragDropEffects.Move);
                DRAG_FROM_TREE = false;
            }
        }

        /// <summary>
        /// Adds one Label per bound cell, placed over its Rectangle, with the device alias and
        /// camera name. Each label gets the same drop handlers as the cells and can itself be
        /// dragged or clicked.
        /// </summary>
        private void draw_view_entry( ViewPage view_entry )
        {
            if (view_entry == null)
                return;

            if (view_entry.area_list == null)
                return;

            foreach (ViewPage.AreaEntry area in view_entry.area_list)
            {
                Rectangle rect = area.area;
                // area is null for cells beyond the current layout; those cameras stay hidden but
                // remain in area_list.
                if (rect != null)
                {
                    Label new_lab = new Label();
                    TextBlock text = new TextBlock();
                    int list_idx = get_dev_list_idx(area.nvr_id);

                    // A device missing from dev_list leaves the label blank, but the cell is still
                    // drawn.
                    if (list_idx >= 0)
                    {
                        string name = using_dev_name_list ? get_dev_name_list(dev_list[list_idx].NvrId, area.camera_id) : "";
                        text.Text = dev_list[list_idx].Alias + "\n" + ( using_dev_name_list && name != "" ? name
                                    : "Camera" + (area.camera_id + 1).ToString());
                    }
                    text.TextTrimming = TextTrimming.WordEllipsis;
                    text.ToolTip = text.Text;
                    new_lab.Width = rect.Width;
                    new_lab.Height = rect.Height;
                    new_lab.VerticalContentAlignment = VerticalAlignment.Center;
                    new_lab.HorizontalContentAlignment = HorizontalAlignment.Center;
                    new_lab.Content = text;
                    new_lab.AllowDrop = true;
                    new_lab.DragEnter += new DragEventHandler(canvas_DragEnter);
                    new_lab.DragLeave += new DragEventHandler(canvas_DragLeave);
                    new_lab.Drop += new DragEventHandler(canvas_Drop);
                    new_lab.DragOver += new DragEventHandler(canvas_DragOver);
                    new_lab.MouseMove += new MouseEventHandler(lab_MouseMove);
                    new_lab.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonDown);
                    new_lab.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonUp);
                    new_lab.GiveFeedback += node_GiveFeedback;

                    Canvas.SetLeft(new_lab, Canvas.GetLeft(rect));
                    Canvas.SetTop(new_lab, Canvas.GetTop(rect));
                    canvas.Children.Add(new_lab);
                }
            }
            // Keeps the layout combo in step with the page. If the value differs, the combo's
            // handler stores it in cur_view_page and reloads that page.
            cbox_layout.SelectedIndex = view_entry.id;
        }

        /// <summary>
        /// Closing the preview hides the popup and stops the stream, but both are kept for the next
        /// preview.
        /// </summary>
        void img_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            win_popup.IsOpen = false;
            if (cam_media != null)
            {
                cam_media.stop();
            }
        }

        /// <summary>
        /// Asks the device's sysvars.cgi for its settings and returns setup_globals.streaming_port
        /// when parsing succeeds, or the stored StreamingPort when it fails. It returns -1 for an
        /// index outside dev_list.
        /// </summary>
        private int dev_get_streaming_port(int idx)
        {
            if (idx < 0 || dev_list == null || idx >= dev_list.Count)
                return -1;

            CMS_Device device = dev_list[idx];

            if (global_vars.CMS_SERVER)
            {
                SolrevexVideoCrypto crypto = new SolrevexVideoCrypto();
                string passwd = crypto.ap_decrypt(device.LoginPass + ":" + device.LoginPass);
                CGIRequest request = new CGIRequest(device.IPAddress, (int)device.HttpPort, (int)device.HttpsPort, 
                    device.LoginUser, passwd, @"sysvars.cgi", device.UseSSL == 1 ? true : false);

                if (request.ParseXmlToSetupui_Globals() != 0)
                    return device.StreamingPort;
                return setup_globals.streaming_port;
            }

            CGIRequest dev_request = new CGIRequest(device.IPAddress, (int)device.HttpPort, (int)device.HttpsPort,
                device.LoginUser, device.LoginPass, @"sysvars.cgi", device.UseSSL == 1 ? true : false);

            if (dev_request.ParseXmlToSetupui_Globals() != 0)
                return device.StreamingPort;
            return setup_globals.streaming_port;
        }

        /// <summary>
        /// The first call builds a 322 by 242 popup holding a 320 by 240 player with a 1 pixel
        /// margin and a close image, and sets its source. Later calls reuse both and only change
        /// the source. Either way the popup opens above the canvas and playback starts.
        /// </summary>
        private void create_cam_preview_window(int id, int nvr_id, int camera_id, bool is_create)
        {
            if (is_create == true)
            {
                win_popup = new Popup();
                cam_media = new MediaElementCore(id);
                win_popup.Width = 322;
                win_popup.Height = 242;

                Canvas panel = new System.Windows.Controls.Canvas();
                panel.Background = new SolidColorBrush(Colors.Gray);
                win_popup.Child = panel;

                panel.Children.Add(cam_media);
                cam_media.Margin = new Thickness(1, 1, 1, 1);
                cam_media.set_size(320, 240);

                System.Windows.Controls.Image img_close = new System.Windows.Controls.Image();

                BitmapImage bp = getBitmapImage("/map_images/Close.png", new Uri("/MapCtl;component/map_images/Close.png", UriKind.Relative));
                img_close.Source = bp;
                panel.Children.Add(img_close);
                Canvas.SetRight(img_close, 5);
                Canvas.SetTop(img_close, 5);

                win_popup.PlacementTarget = this.canvas;
                win_popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;

                img_close.MouseDown += new MouseButtonEventHandler(img_close_MouseDown);
                int idx = get_dev_list_idx(nvr_id);
                int port = dev_get_streaming_port(idx);
                // The source is set on creation only for a positive port, while the change branch
                // passes the port unchecked.
                if (port > 0 && dev_list != null && idx >= 0 && idx < dev_list.Count)
                {
                    cam_media.set_source((int)StreamUsage.HTTP_STREAMING, dev_list[idx].IPAddress,
                                port, camera_id, 1, 0, 1);
                }
            }
            else
            {
                int idx = get_dev_list_idx(nvr_id);
                int port = dev_get_streaming_port(idx);
                if (dev_list != null && idx >= 0 && idx < dev_list.Count)
                {
                    cam_media.change_source((int)StreamUsage.HTTP_STREAMING, dev_list[idx].IPAddress,
                                    port, camera_id, 1, 0, 1);
                }
            }
            win_popup.IsOpen = true;
            cam_media.play();
            return;
        }

        /// <summary>
        /// Previews are allowed under the same permission test as editing. Only the first preview
        /// creates the popup.
        /// </summary>
        private void popup_cam_preview_window(int nvr_id, int camera_id)
        {
            if (global_vars.CMS_SERVER)
            {
                if ((CmsSetupCtl.control_auth & 1536) == 0)
                    return;
            }
            else
            {
                if (global_vars.cms_login_user != null && CmsSetupCtl.cms_control_auth != (int)_AUTH_NVR.OFF
                    && (CmsSetupCtl.cms_control_auth & 1536) == 0)
                    return;
            }

            if (win_popup == null)
            {
                create_cam_preview_window(129, nvr_id, camera_id, true);
                return;
            }
            create_cam_preview_window(129, nvr_id, camera_id, false);
        }

        /// <summary>
        /// Moves the red focus outline to the clicked cell and records its area_list position for
        /// the delete camera button. A double-click opens a live preview of that cell's camera.
        /// </summary>
        private void lab_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (focus_area != null)
            {
                focus_area.Stroke = new SolidColorBrush(Colors.DimGray);
            }

            LAB_DRAG_BEGIN = true;
            Label lab = sender as Label;
            int area_idx = -1;
            Rectangle area = get_canvas_rectangle(lab, ref area_idx);
            area.Stroke = new SolidColorBrush(Colors.Red);
            area.StrokeThickness = 1;
            focus_area = area;
            focus_area_idx = area_idx;
            if (e.ClickCount == 2)
            {
                if (area == null)
                    return;

                int nvr_id = cur_view_page.area_list[area_idx].nvr_id;
                int camera_id = cur_view_page.area_list[area_idx].camera_id;
                popup_cam_preview_window(nvr_id, camera_id);
            }
        }

        /// <summary>
        /// Ends the drag-ready state when the button is released without a drag having begun.
        /// </summary>
        private void lab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (LAB_DRAG_BEGIN)
            {
                LAB_DRAG_BEGIN = false;
            }
        }

        /// <summary>
        /// Drags an assigned cell. When DoDragDrop returns, a drop on another label means
        /// canvas_Drop stored that label's old camera in drag_dest_*, and this cell takes it, so
        /// the two cells swap. A drop on an empty cell, with DRAG_CANCEL false, moves the camera
        /// and removes this cell's entry.
        /// </summary>
        private void lab_MouseMove(object sender, MouseEventArgs e)
        {
            Label drag_node = sender as Label;

            if ( !LAB_DRAG_BEGIN )
                return;

            if (drag_node != null && e.LeftButton == MouseButtonState.Pressed)
            {
                int tmp_idx = -1;
                Rectangle rect = get_canvas_rectangle(drag_node, ref tmp_idx);
                if (rect == null)
                    return;

                int nvr_id = cur_view_page.area_list[tmp_idx].nvr_id;
                int camera_id = cur_view_page.area_list[tmp_idx].camera_id;

                DataObject data = new DataObject();

                // Unlike a tree drag, CAMERA_ID here is always a real channel, so the drop is
                // never read as a whole-device drop.
                data.SetData("DeviceType", "NVR");
                data.SetData("NVR_ID", nvr_id.ToString());
                data.SetData("CAMERA_ID", camera_id.ToString());

                DragDrop.DoDragDrop(drag_node, data, DragDropEffects.Copy | DragDropEffects.Move);

                if (drag_dest_lab != null)
                {
                    cur_view_page.area_list[tmp_idx].nvr_id = drag_dest_nvrid;
                    cur_view_page.area_list[tmp_idx].camera_id = drag_dest_camid;
                    TextBlock text = drag_node.Content as TextBlock;
                    int list_idx = get_dev_list_idx(drag_dest_nvrid);
                    if (list_idx >= 0)
                    {
                        string name = using_dev_name_list ? get_dev_name_list(dev_list[list_idx].NvrId, drag_dest_camid) : "";
                        if ( using_dev_name_list && name != "" )
                            text.Text = dev_list[list_idx].Alias + "\n" + name;
                        else
                            text.Text = dev_list[list_idx].Alias + "\nCamera" + (drag_dest_camid + 1).ToString();
                    }
                    text.ToolTip = text.Text;
                }
                else
                {
                    // A drag that ends outside any cell leaves DRAG_CANCEL set by the last
                    // DragLeave, so the source cell keeps its camera.
                    if (!DRAG_CANCEL)
                    {
                        cur_view_page.area_list.RemoveAt(tmp_idx);
                        canvas.Children.Remove(drag_node);
                    }
                }
                drag_dest_lab = null;
                LAB_DRAG_BEGIN = false;
            }
        }

        /// <summary>
        /// Changes the current page's layout and redraws it. Cells beyond the new cell count stay
        /// in area_list but are not drawn. For example, a camera in cell 10 disappears when
        /// switching from 4x4 to 2x2, comes back when switching back to 4x4, and is pruned if the
        /// view is applied as 2x2.
        /// </summary>
        private void cbox_layout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int temp = Layout.get_layout_idx(cbox_layout.SelectedValue as string);

            if (temp == -1)
                return;

            if (cur_view_page == null)
            {
                Layout.draw(canvas, temp);
                return;
            }

            cur_view_page.id = temp;
            ui_load_view_page(cur_view_page);
        }

        // load view page to the UI
        private void ui_load_view_page(ViewPage page)
        {
            if (focus_area != null)
            {
                focus_area = null;
            }

            if (page == null)
            {
                int def_idx = Layout.get_layout_idx("4x4");
                Layout.draw(canvas, def_idx);
                cbox_layout.SelectedIndex = def_idx;
                tbox_page_name.Text = ( FindResource("Page") as string ) + " 1";
                return;
            }

            // re-draw layout
            Layout.draw(canvas, page.id);
            // update page_name
            tbox_page_name.Text = (page.page_name == "" || page.page_name == null) ? ( FindResource("Page") as string ) + " " + lab_cur_page.Content
                                : page.page_name;


            if (page.area_list == null)
                return;

            // update the "Rectangle" Data for each area.
            for (int i = 0; i < page.area_list.Count; i++)
            {
                page.area_list[i].area = get_canvas_rectangle_by_index(page.area_list[i].area_idx);
            }

            // update UI
            draw_view_entry(page);
        }

        /// <summary>
        /// Counts only Rectangle children, so labels mixed into the canvas do not shift the index.
        /// Returns -1 when the rectangle is not on the canvas.
        /// </summary>
        private int get_canvas_rectangle_index(Rectangle area)
        {
            int cur_idx = 0;
            foreach (System.Windows.UIElement ele in canvas.Children)
            {
                if (ele is System.Windows.Shapes.Rectangle)
                {
                    System.Windows.Shapes.Rectangle chk_area = ele as System.Windows.Shapes.Rectangle;
                    if (area == chk_area)
                        return cur_idx;
                    cur_idx++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index-th Rectangle in drawing order, or null when the layout has fewer
        /// cells.
        /// </summary>
        private Rectangle get_canvas_rectangle_by_index(int index)
        {
            int cur_idx = 0;
            foreach (System.Windows.UIElement ele in canvas.Children)
            {
                if (ele is System.Windows.Shapes.Rectangle)
                {
                    System.Windows.Shapes.Rectangle chk_area = ele as System.Windows.Shapes.Rectangle;
                    if (cur_idx == index)
                        return chk_area;
                    cur_idx++;
                }
            }
            return null;
        }

        // if canvas size changed, all the rectangle objects are destroyed.
        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // redraw the canvas layout
            int temp = Layout.get_layout_idx(cbox_layout.SelectedValue as string);
            // The new size changes every cell's pixel size, so the grid is redrawn, cells are
            // rebound and labels are added again.
            if (temp == -1)
                return;

            Layout.draw(canvas, temp);

            // update the area item in the view.
            if (cur_view_page == null)
                return;

            if (cur_view_page.area_list == null)
                return;

            for (int i = 0; i < cur_view_page.area_list.Count; i++)
            {
                cur_view_page.area_list[i].area = get_canvas_rectangle_by_index(cur_view_page.area_list[i].area_idx);
            }

            draw_view_entry(cur_view_page);
        }

        /// <summary>
        /// Matches a label to its cell by identical left and top positions, since labels are placed
        /// exactly at their Rectangle's corner. area_idx receives a counter that advances only over
        /// entries that have a Rectangle. Returns null when no cell matches.
        /// </summary>
        private Rectangle get_canvas_rectangle(Label lab, ref int area_idx)
        {
            if (cur_view_page == null)
                return null;

            if (cur_view_page.area_list == null)
                return null;


            if (lab == null)
                return null;

            int idx = 0;

            foreach (ViewPage.AreaEntry area_entry in cur_view_page.area_list)
            {
                if (area_entry.area == null)
                    continue;

                if (Canvas.GetLeft(lab) == Canvas.GetLeft(area_entry.area) &&
                    Canvas.GetTop(lab) == Canvas.GetTop(area_entry.area))
                {
                    area_idx = idx;
                    return area_entry.area;
                }

                idx++;
            }

            return null;
        }

        // return null if the rect_idx cannot be found
        private ViewPage.AreaEntry check_rect_in_page_area_list(ViewPage page, int rect_idx)
        {
            if (page.area_list == null)
                return null;

            foreach (ViewPage.AreaEntry area in page.area_list)
            {
                if (area.area_idx == rect_idx)
                    return area;
            }

            return null;
        }

        /// <summary>
        /// Writes successive channels of drag_nvrid into cells from rect_idx to the end of the
        /// page, overwriting cells that are already filled. It stops when channels or cells run out
        /// and returns the next channel to place. For example, a 2x2 page, rect_idx 2, ch_idx 0 and
        /// five channels give cells 2 and 3 channels ChannelList[0] and [1], returning 2.
        /// </summary>
        private int drag_overwrite_areas_data(int rect_idx, int ch_idx, ViewPage page, int nvr_cam_num)
        {
            if (page.area_list == null)
                page.area_list = new List<ViewPage.AreaEntry>();

            int area_idx = rect_idx;
            int area_num = Layout.view_list[page.id].rect.Count();

            for (int k = 0; k < area_num; k++)
            {
                ViewPage.AreaEntry area = check_rect_in_page_area_list(page, area_idx);
                bool is_new = false;

                if (area == null)
                {
                    area = new ViewPage.AreaEntry();
                    is_new = true;
                }

                // Checked after the lookup, so an entry created on the last pass without a channel
                // is dropped, never added.
                if (ch_idx >= nvr_cam_num)
                    break;

                area.area_idx = area_idx;
                area.nvr_id = drag_nvrid;

                int list_idx = get_dev_list_idx(drag_nvrid);
                if (list_idx >= 0)
                {
                    area.camera_id = dev_list[list_idx].ChannelList[ch_idx];
                }

                if (is_new)
                    page.area_list.Add(area);

                area_idx++;
                ch_idx++;

                if (area_idx >= area_num)
                    break;
            }

            return ch_idx;
        }

        /// <summary>
        /// Spreads every channel of the dropped device over pages: the current page from rect_idx
        /// on, then further pages from cell 0. New pages are inserted right after, so existing
        /// later pages move back rather than being overwritten. For example, a drop at cell 14 of a
        /// 4x4 page with 20 channels fills cells 14 and 15, adds one page with 16 channels and then
        /// another page with the last 2.
        /// </summary>
        private void drag_nvr_to_areas(int rect_idx)
        {
            Console.WriteLine("drag_nvr_to_areas : rect_idx={0} nvr_id={1}", rect_idx, drag_nvrid);
            int page_idx = cur_page_no;
            int ch_idx = 0;
            int list_idx = get_dev_list_idx(drag_nvrid);
            int nvr_cam_num = 0;
            if (list_idx >= 0 )
            {
                nvr_cam_num = dev_list[list_idx].ChannelList.Count;
            }
            ViewPage page = cur_view_page;
            bool is_the_first = true;
            // Runs at least once, so a device with no channels still makes one call, which places
            // nothing.
            do
            {
                if (page_idx >= cur_viewcfg.page.Count())
                {
                    page = new ViewPage();
                    // Added pages take the layout currently chosen in the combo.
                    page.id = cbox_layout.SelectedIndex;
                    cur_viewcfg.page.Add(page);
                    lab_page_num.Content = cur_viewcfg.page.Count().ToString();
                }
                else if (is_the_first)
                {
                    page = cur_viewcfg.page[page_idx];
                    is_the_first = false;
                }
                else
                {
                    page = new ViewPage();
                    page.id = cbox_layout.SelectedIndex;
                    cur_viewcfg.page.Insert(page_idx, page);
                    lab_page_num.Content = cur_viewcfg.page.Count().ToString();
                }

                ch_idx = drag_overwrite_areas_data(rect_idx, ch_idx, page, nvr_cam_num);

                page_idx++;
                rect_idx = 0;
            } while (ch_idx < nvr_cam_num);

            // After spreading, the editor goes back to the page where the drop happened and
            // redraws it, which also rebinds the new cells.
            cur_view_page = cur_viewcfg.page[cur_page_no];
            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Outlines the cell under the drag in red and clears DRAG_CANCEL, so a drop here is
        /// treated as landing on a cell.
        /// </summary>
        private void canvas_DragEnter(object sender, DragEventArgs e)
        {
            System.Windows.Shapes.Rectangle rect = e.OriginalSource as System.Windows.Shapes.Rectangle;

            if (rect != null)
            {
                rect.Stroke = new SolidColorBrush(Colors.Red);
                rect.StrokeThickness = 1.0;

                if (DRAG_CANCEL)
                {
                    DRAG_CANCEL = false;
                    return;
                }
            }
            else
            {
                TextBlock text = e.OriginalSource as TextBlock;
                if (text != null)
                {
                    Label lab = text.Parent as Label;
                    int tmp_idx = -1;
                    Rectangle area = get_canvas_rectangle(lab, ref tmp_idx);
                    if (area == null)
                        return;
                    area.Stroke = new SolidColorBrush(Colors.Red);
                    area.StrokeThickness = 1.0;
                    if (DRAG_CANCEL)
                    {
                        DRAG_CANCEL = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles drops whose sender is a Canvas and whose data carries DeviceType. A drop on a
        /// label replaces that cell's camera; a drop on an empty Rectangle creates a label and an
        /// area entry. A whole-device drop (camera -1) then spreads all channels from that cell.
        /// </summary>
        private void canvas_Drop(object sender, DragEventArgs e)
        {
            if (sender is Canvas && e.Data.GetDataPresent("DeviceType"))
            {
                string nvr_id_str = (string)e.Data.GetData("NVR_ID");
                string camera_id_str = (string)e.Data.GetData("CAMERA_ID");
                int nvr_id = Convert.ToInt32(nvr_id_str);
                int camera_id = Convert.ToInt32(camera_id_str);

                if (camera_id == -1)
                    drag_nvrid = nvr_id;

                Console.WriteLine("nvr_id={0} camera_id={1}", nvr_id, camera_id);
                System.Windows.Shapes.Rectangle rect = e.OriginalSource as System.Windows.Shapes.Rectangle;
                int rect_idx = -1;
                if (rect == null)
                {
                    TextBlock text = e.OriginalSource as TextBlock;

                    // e.OriginalSource is the label's TextBlock, so its parent Label identifies
                    // the cell.
                    if (text != null)
                    {
                        Label lab = text.Parent as Label;
                        int tmp_idx = -1;
                        Rectangle area = get_canvas_rectangle(lab, ref tmp_idx);
                        if (area != null)
                        {
                            area.Stroke = new SolidColorBrush(Colors.Black);
                            area.StrokeThickness = 0.5;
                            rect_idx = get_canvas_rectangle_index(area);
                        }

                        int idx = get_dev_list_idx(nvr_id);

                        if (idx >= 0)
                        {
                            string name = using_dev_name_list ? get_dev_name_list(dev_list[idx].NvrId, camera_id) : "";
                            if ( using_dev_name_list && name != "" )
                                text.Text = dev_list[idx].Alias + "\n" + name;
                            else
                                text.Text = dev_list[idx].Alias + "\nCamera" + (camera_id + 1).ToString();
                        }
                        text.ToolTip = text.Text;
                        // Before the cell is overwritten, its old camera is saved. For a drag from
                        // another label, drag_dest_lab is also set so that lab_MouseMove hands the
                        // saved camera to the source cell.
                        if (tmp_idx != -1)
                        {
                            drag_dest_nvrid = cur_view_page.area_list[tmp_idx].nvr_id;
                            drag_dest_camid = cur_view_page.area_list[tmp_idx].camera_id;
                            if (!DRAG_FROM_TREE)
                            {
                                drag_dest_lab = lab;
                            }

                            if (drag_dest_lab != null)
                            {
                                Console.WriteLine("===========> drag_dest_lab != null.....");
                            }
                            Console.WriteLine("======> DRAG_FROM_TREE={0}", DRAG_FROM_TREE);
                            cur_view_page.area_list[tmp_idx].nvr_id = nvr_id;
                            cur_view_page.area_list[tmp_idx].camera_id = camera_id;
                        }
                    }
                }
                else
                {
                    // Dropping on an empty cell creates its entry. For a whole-device drop the
                    // entry briefly holds camera -1 until drag_nvr_to_areas overwrites it below.
                    rect.Stroke = new SolidColorBrush(Colors.Black);
                    rect.StrokeThickness = 0.5;

                    Label lab = new Label();
                    lab.Width = rect.Width;
                    lab.Height = rect.Height;
                    lab.VerticalContentAlignment = VerticalAlignment.Center;
                    lab.HorizontalContentAlignment = HorizontalAlignment.Center;

                    TextBlock text = new TextBlock();
                    int idx = get_dev_list_idx(nvr_id);
                    if (idx >= 0)
                    {
                        string name = using_dev_name_list ? get_dev_name_list(dev_list[idx].NvrId, camera_id) : "";
                        if ( using_dev_name_list && name != "" )
                            text.Text = dev_list[idx].Alias + "\n" + name;
                        else
                            text.Text = dev_list[idx].Alias + "\nCamera" + (camera_id + 1).ToString();
                    }
                    text.ToolTip = text.Text;
                    text.TextTrimming = TextTrimming.WordEllipsis;
                    lab.Content = text;
                    lab.AllowDrop = true;
                    lab.DragEnter += new DragEventHandler(canvas_DragEnter);
                    lab.DragLeave += new DragEventHandler(canvas_DragLeave);
                    lab.Drop += new DragEventHandler(canvas_Drop);
                    lab.DragOver += new DragEventHandler(canvas_DragOver);
                    lab.MouseMove += new MouseEventHandler(lab_MouseMove);
                    lab.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonDown);
                    lab.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonUp);
                    lab.GiveFeedback += node_GiveFeedback;

                    Canvas.SetLeft(lab, Canvas.GetLeft(rect));
                    Canvas.SetTop(lab, Canvas.GetTop(rect));
                    canvas.Children.Add(lab);
                    ViewPage.AreaEntry area = new ViewPage.AreaEntry();
                    area.area = rect;
                    // The cell's index is its position among canvas Rectangles, which matches its
                    // position in the layout's rect list.
                    area.area_idx = get_canvas_rectangle_index(rect);
                    rect_idx = area.area_idx;
                    area.nvr_id = nvr_id;
                    area.camera_id = camera_id;

                    if (cur_view_page == null)
                        cur_view_page = new ViewPage();

                    if (cur_view_page.area_list == null)
                        cur_view_page.area_list = new List<ViewPage.AreaEntry>();

                    cur_view_page.area_list.Add(area);
                }

                // rect_idx stays -1 for a drop on a label whose cell is not found, so nothing is
                // spread.
                if (camera_id == -1 && rect_idx >= 0)
                {
                    drag_nvr_to_areas(rect_idx);
                }
            }
        }

        /// <summary>
        /// Marks the drag as having left a cell and restores that cell's black border. If no
        /// DragEnter follows, a label drag ends without moving or deleting anything.
        /// </summary>
        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
            System.Windows.Shapes.Rectangle rect = e.OriginalSource as System.Windows.Shapes.Rectangle;

            DRAG_CANCEL = true;
            if (rect != null)
            {
                rect.Stroke = new SolidColorBrush(Colors.Black);
                rect.StrokeThickness = 0.5;
                return;
            }

            TextBlock text = e.OriginalSource as TextBlock;
            if (text != null)
            {
                Label lab = text.Parent as Label;
                int tmp_idx = -1;
                Rectangle area = get_canvas_rectangle(lab, ref tmp_idx);
                if (area == null)
                    return;

                area.Stroke = new SolidColorBrush(Colors.Black);
                area.StrokeThickness = 0.5;
            }
        }

        /// <summary>
        /// Copy or Move is allowed only when the data has a string-format entry; otherwise the
        /// effect stays None.
        /// </summary>
        private void canvas_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string dataString = (string)e.Data.GetData(DataFormats.StringFormat);

                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
        }

        // PAGE key and buttons of groupbox:  view page of views
        private void btn_prev_page_Click(object sender, RoutedEventArgs e)
        {
            if (focus_area != null)
            {
                focus_area = null;
            }
            if (cur_view_page == null)
                return;

            if (cur_page_no - 1 < 0)
                return;

            cur_view_page.page_name = tbox_page_name.Text;
            cur_page_no--;

            if (cur_viewcfg == null)
                return;

            if (cur_viewcfg.page == null || cur_viewcfg.page.Count() == 0)
                return;

            if (cur_page_no >= cur_viewcfg.page.Count)
                return;

            cur_view_page = cur_viewcfg.page[cur_page_no];
            lab_cur_page.Content = (cur_page_no + 1).ToString();
            lab_page_num.Content = cur_viewcfg.page.Count.ToString();
            ui_load_view_page(cur_view_page);
            btn_prev_page.IsEnabled = (cur_page_no == 0) ? false : true;
        }

        /// <summary>
        /// Does nothing on the last page. Otherwise it saves the typed name and shows the next
        /// page; no page is created here.
        /// </summary>
        private void btn_next_page_Click(object sender, RoutedEventArgs e)
        {
            if (focus_area != null)
            {
                focus_area = null;
            }

            if (cur_viewcfg == null || cur_viewcfg.page == null || cur_page_no + 1 >= cur_viewcfg.page.Count())
                return;

            cur_view_page.page_name = tbox_page_name.Text;
            btn_prev_page.IsEnabled = true;
            cur_page_no ++;
            cur_view_page = cur_viewcfg.page[cur_page_no];
            lab_cur_page.Content = (cur_page_no + 1).ToString();
            lab_page_num.Content = cur_viewcfg.page.Count.ToString();
            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Removes the area_list entry recorded by the last cell click, then redraws, which also
        /// clears the focus.
        /// </summary>
        private void btn_layout_del_cam_Click(object sender, RoutedEventArgs e)
        {
            if (focus_area == null || focus_area_idx == -1)
                return;

            if (cur_view_page == null || cur_view_page.area_list == null)
                return;

            cur_view_page.area_list.RemoveAt(focus_area_idx);
            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Adds an empty page after the current one, refusing when the current page has no cameras.
        /// Later pages that still have default names are renumbered. For example, with pages "Page
        /// 1" to "Page 3" and page 1 shown, "Page 2" becomes "Page 3", "Page 3" becomes "Page 4"
        /// and the new page sits second.
        /// </summary>
        private void btn_layout_add_Click(object sender, RoutedEventArgs e)
        {
            if (cur_viewcfg == null || cur_viewcfg.page == null || cur_viewcfg.page.Count == 0)
                return;

            if (cur_view_page != null)
            {
                if (cur_view_page.area_list == null || cur_view_page.area_list.Count == 0)
                    return;
            }

            bool is_match = false;
            int idx = 0;
            foreach (ViewPage page_entry in cur_viewcfg.page)
            {
                idx++;
                if (page_entry == cur_view_page)
                {
                    is_match = true;
                    continue;
                }
                else if (is_match)
                {
                    if (page_entry.page_name == ( FindResource("Page") as string) + " " + idx.ToString())
                        page_entry.page_name = (FindResource("Page") as string) + " " + ( idx + 1 ).ToString();
                }

            }
            cur_view_page = new ViewPage();
            // A new page takes the layout chosen in the combo.
            cur_view_page.id = Layout.get_layout_idx(cbox_layout.SelectedValue as string);

            cur_page_no++;
            cur_viewcfg.page.Insert(cur_page_no, cur_view_page);
            lab_page_num.Content = cur_viewcfg.page.Count;
            lab_cur_page.Content = (cur_page_no + 1).ToString();
            if (btn_prev_page.IsEnabled == false)
                btn_prev_page.IsEnabled = true;

            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Deletes the current page and shows the next one, or the previous one if it was last;
        /// deleting the only page leaves one empty page. Default names are renumbered. For example,
        /// deleting page 2 of four renames "Page 3" to "Page 2" and "Page 4" to "Page 3", and
        /// cur_page_no stays 1, which then points at the former page 3.
        /// </summary>
        private void btn_layout_delete_Click(object sender, RoutedEventArgs e)
        {
            if (cur_view_page == null || cur_view_page.area_list == null)
                return;

            ViewPage sel_page = null;
            bool sel_page_is_first = false;

            for (int i = 0; cur_viewcfg != null && i < cur_viewcfg.page.Count; i ++)
            {
                if (cur_view_page == cur_viewcfg.page[i])
                {
                    if (i == cur_viewcfg.page.Count - 1)
                    {
                        if (i > 0)
                        {
                            sel_page = cur_viewcfg.page[i - 1];
                            sel_page_is_first = true;
                        }
                    }
                    else
                    {
                        sel_page = cur_viewcfg.page[i + 1];
                    }
                }
            }

            if (sel_page == null)
            {
                cur_viewcfg.page.Remove(cur_view_page);
                cur_view_page = new ViewPage();
                cur_view_page.id = Layout.get_layout_idx(cbox_layout.SelectedValue as string);
                cur_viewcfg.page.Add(cur_view_page);
            }
            else
            {
                bool begin_adjust_name = false;
                int j = 0;
                int k = 0;
                foreach (ViewPage page in cur_viewcfg.page)
                {
                    j++;
                    if (page == sel_page)
                    {
                        begin_adjust_name = true;
                        // When the deleted page was last, the previous page keeps its number and
                        // becomes the current page. The renaming that follows touches only the
                        // page being removed.
                        if (sel_page_is_first)
                        {
                            k = j;
                            lab_cur_page.Content = k.ToString();
                            cur_page_no = (k - 1 < 0) ? 0 : k - 1;
                        }
                        else
                        {
                            k = j-1;
                        }


                        if (page.page_name == ( FindResource("Page") as string) + " " + j.ToString())
                            page.page_name = (FindResource("Page") as string) + " " + k.ToString();
                    }
                    else if (begin_adjust_name)
                    {
                        k++;
                        if (page.page_name == (FindResource("Page") as string) + " " + j.ToString())
                            page.page_name = (FindResource("Page") as string) + " " + k.ToString();
                    }
                }

                cur_viewcfg.page.Remove(cur_view_page);
                cur_view_page = sel_page;
            }

            ui_load_view_page(cur_view_page);
            lab_page_num.Content = cur_viewcfg == null || cur_viewcfg.page == null ? 0 : cur_viewcfg.page.Count;
        }

        /// <summary>
        /// Replaces all pages with one empty page in the combo's layout, and the shown page
        /// counters go back to 1 of 1.
        /// </summary>
        private void btn_layout_delete_all_Click(object sender, RoutedEventArgs e)
        {
            if (cur_view_page == null || cur_viewcfg.page == null)
                return;

            cur_viewcfg.page.Clear();
            cur_view_page.area_list.Clear();
            lab_cur_page.Content = "1";
            lab_page_num.Content = "1";

            cur_view_page = new ViewPage();
            cur_viewcfg.page.Add(cur_view_page);
            cur_view_page.id = Layout.get_layout_idx(cbox_layout.SelectedValue as string);
            cur_page_no = 0;

            ui_load_view_page(cur_view_page);
            Layout.draw(canvas, cbox_layout.SelectedIndex);
        }
        // With CMS Server
        private void btn_copy_to_Click(object sender, RoutedEventArgs e)
        {
            gbox_copy.Visibility = btn_copy_to.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

            int sel_idx = list_view.SelectedIndex;
            if ((Visibility)gbox_copy.Visibility == Visibility.Visible)
            {
                // uncheck all users
                for (int i = 0; i < cbox_account.Items.Count; i++)
                {
                    COMBO_USER_DATA data = cbox_account.Items[i] as COMBO_USER_DATA;
                    if (data.select == true)
                        data.select = false;
                }
                cbox_account.Items.Refresh();
                cbox_account.SelectedIndex = -1;
                cbox_account.SelectedIndex = 0;
            }
        }

         /// <summary>
         /// In server mode, posts the view. On failure the list is rebuilt from the cached
         /// cms_view_list; on success the views are fetched again first. Locally, it adds or
         /// modifies the view and, on success, reloads cms_view_list. A modified view is also sent
         /// to matching TV walls.
         /// </summary>
         private void update_cms_view_to_db(CMS_View cms_view, bool is_add)
        {
            if (global_vars.CMS_SERVER)
            {
                // post the cms view data to DCMS server
                CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport, global_vars.https_port,
                    global_vars.cms_login_user, global_vars.cms_login_pass, @"cms_view.cgi", global_vars.use_https);
                int err = request.updateCmsView(cms_view, is_add);
                if (err != 0)
                {
                    ui_view_list_load_data(cms_view_list);
                }
                else
                {
                    load_cms_view_from_server();
                    ui_view_list_load_data(cms_view_list);
                }
            }
            else
            {
                int err;

                if (is_add)
                    err = sql.CMS_Add_View(cms_view);
                else
                    err = sql.CMS_Mod_View(cms_view);

                if (err == 0)
                    cms_view_list = sql.CMS_Lst_View(get_cur_user_id("admin"));

                if ( err == 0 && !is_add )
                    check_update_tvwall_cfg(cms_view);
            }
        }


        /// <summary>
        /// Adds a copy of the selected view for each ticked account other than its owner. The
        /// stored CMS_View is given the target account as owner for the add, then restored. Public
        /// views owned by "admin" are never copied. After any successful copy, listeners are
        /// notified and the list and editor are reloaded.
        /// </summary>
        private void btn_copy_apply_Click(object sender, RoutedEventArgs e)
        {
            int sel_idx = list_view.SelectedIndex;

            if (sel_idx == -1)
                return;

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            ViewListData data = list_view.Items[sel_idx] as ViewListData;
            int sel_view_id = view_list[sel_idx].view_id;
            bool is_ok = false;
            for (int i = 0; i < cbox_account.Items.Count; i++)
            {
                COMBO_USER_DATA user_data = cbox_account.Items[i] as COMBO_USER_DATA;
                if (user_data.select == false)
                {
                    continue;
                }

                if (user_data.name == data.owner)
                    continue;

                if (data.owner == "admin" && data.is_public == true)
                    continue;

                // The selected view is looked up in cms_view_list by its id. Its owner is set to
                // the target user for the add and then restored.
                CMS_View cms_view = cms_view_list == null ? null : cms_view_list.Find(v => v.Id == sel_view_id);
                if (cms_view == null)
                    continue;
                int orig_owner_id = cms_view.OwnerId;
                cms_view.OwnerId = get_user_id_by_name(user_data.name);
                // Accounts that no longer exist are skipped, and the owner is restored at once.
                if (cms_view.OwnerId == -1)
                {
                    cms_view.OwnerId = orig_owner_id;
                    continue;
                }
                
                update_cms_view_to_db(cms_view, true);
                cms_view.OwnerId = orig_owner_id;
                is_ok = true;
            }

            if (is_ok)
            {
                if (view_config_changed != null)
                    view_config_changed();

                btn_cancel_Click(sender, e);
            }

            Mouse.OverrideCursor = null;
        }
   }


}
