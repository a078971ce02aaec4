/*
 * Edits the logged-in user's camera views on a recorder. Each view has a name, a dwell time, a
 * public flag and a list of pages, and each page is a grid layout from Layout.view_list whose
 * cells hold cameras. Views are read over view.cgi into viewcfg_list, which holds every user's
 * records. They are filtered into view_list, where each keeps its record index in rec_idx, shown
 * as rows of list_view, and edited through cur_viewcfg, cur_view_page and cur_page_no. The canvas
 * shows the current page as gray rectangles drawn by Layout.draw, with a label over each filled
 * cell; dragging a camera or the whole recorder from the tree, or a label onto another cell,
 * updates the page's area list. Apply writes cur_viewcfg back as one record at its index, delete
 * and delete-all remove records, and cancel rereads everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace SetupUI
{
    /// <summary>
    /// View_Page.xaml 的互動邏輯
    /// </summary>
    public partial class View_Page : System.Windows.Controls.Page
    {
        public static event page_unloaded_Delegate page_unloaded;
        public delegate void page_unloaded_Delegate();

        /// <summary>
        /// Holds the fixed layout table and draws a layout's cells onto a canvas. Layouts are
        /// addressed by their position in view_list, which is the number stored as a page's id and
        /// as a record's split value.
        /// </summary>
        public class Layout
        {
            /// <summary>
            /// Each value equals the position of the same-named layout in view_list and in
            /// layout_type, so the three must keep the same order.
            /// </summary>
            public enum ID
            {
                V1x1 = 0,
                V2x2 = 1,
                V3x3 = 2,
                V4x3 = 3,
                V4x4 = 4,
                V5x5 = 5,
                V6x6 = 6,
                V7x7 = 7,
                V8x8 = 8,
                V1_2 = 9,
                V1_3 = 10,
                V1_5 = 11,
                V1_7 = 12,
                V1_12 = 13,
            }

            /// <summary>
            /// One layout: the canvas is split into x_split columns and y_split rows, and each Rect
            /// in rect gives a cell's column, row, width and height in those grid units.
            /// </summary>
            public class Entry
            {
                public string id { get; set; }
                public int x_split { get; set; }
                public int y_split { get; set; }
                /// <summary>
                /// Order matters: an area's area_idx is a position in this list, and draw adds the
                /// rectangles to the canvas in this order.
                /// </summary>
                public List<Rect> rect { get; set; }
            }

            /// <summary>
            /// Each plain NxM layout lists every cell row by row. The combined layouts mix one
            /// large cell with single cells. For example, "1+12" has a 2x2 cell at column 1, row 1
            /// of a 4x4 grid, surrounded by twelve single cells, so it has thirteen areas, with the
            /// large one at position 5.
            /// </summary>
            public static List<Entry> view_list = new List<Entry>
            {
                new Entry{id="1x1",x_split=1,y_split=1,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),
                }},
                new Entry{id="2x2",x_split=2,y_split=2,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),
                }},
                new Entry{id="3x3",x_split=3,y_split=3,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),new Rect(2*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),new Rect(2*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),
                }},
                new Entry{id="4x3",x_split=4,y_split=3,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),new Rect(2*1,0,1,1),new Rect(3*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),new Rect(2*1,1,1,1),new Rect(3*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),new Rect(3*1,2,1,1),
                }},
                new Entry{id="4x4",x_split=4,y_split=4,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),new Rect(2*1,0,1,1),new Rect(3*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),new Rect(2*1,1,1,1),new Rect(3*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),new Rect(3*1,2,1,1),
                    new Rect(0*1,3,1,1),new Rect(1*1,3,1,1),new Rect(2*1,3,1,1),new Rect(3*1,3,1,1),
                }},
                new Entry{id="5x5",x_split=5,y_split=5,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),new Rect(2*1,0,1,1),new Rect(3*1,0,1,1),new Rect(4*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),new Rect(2*1,1,1,1),new Rect(3*1,1,1,1),new Rect(4*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),new Rect(3*1,2,1,1),new Rect(4*1,2,1,1),
                    new Rect(0*1,3,1,1),new Rect(1*1,3,1,1),new Rect(2*1,3,1,1),new Rect(3*1,3,1,1),new Rect(4*1,3,1,1),
                    new Rect(0*1,4,1,1),new Rect(1*1,4,1,1),new Rect(2*1,4,1,1),new Rect(3*1,4,1,1),new Rect(4*1,4,1,1),
                }},
                new Entry{id="6x6",x_split=6,y_split=6,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),new Rect(2*1,0,1,1),new Rect(3*1,0,1,1),new Rect(4*1,0,1,1),new Rect(5*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),new Rect(2*1,1,1,1),new Rect(3*1,1,1,1),new Rect(4*1,1,1,1),new Rect(5*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),new Rect(3*1,2,1,1),new Rect(4*1,2,1,1),new Rect(5*1,2,1,1),
                    new Rect(0*1,3,1,1),new Rect(1*1,3,1,1),new Rect(2*1,3,1,1),new Rect(3*1,3,1,1),new Rect(4*1,3,1,1),new Rect(5*1,3,1,1),
                    new Rect(0*1,4,1,1),new Rect(1*1,4,1,1),new Rect(2*1,4,1,1),new Rect(3*1,4,1,1),new Rect(4*1,4,1,1),new Rect(5*1,4,1,1),
                    new Rect(0*1,5,1,1),new Rect(1*1,5,1,1),new Rect(2*1,5,1,1),new Rect(3*1,5,1,1),new Rect(4*1,5,1,1),new Rect(5*1,5,1,1),
                }},
                new Entry{id="7x7",x_split=7,y_split=7,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),new Rect(2*1,0,1,1),new Rect(3*1,0,1,1),new Rect(4*1,0,1,1),new Rect(5*1,0,1,1),new Rect(6*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),new Rect(2*1,1,1,1),new Rect(3*1,1,1,1),new Rect(4*1,1,1,1),new Rect(5*1,1,1,1),new Rect(6*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),new Rect(3*1,2,1,1),new Rect(4*1,2,1,1),new Rect(5*1,2,1,1),new Rect(6*1,2,1,1),
                    new Rect(0*1,3,1,1),new Rect(1*1,3,1,1),new Rect(2*1,3,1,1),new Rect(3*1,3,1,1),new Rect(4*1,3,1,1),new Rect(5*1,3,1,1),new Rect(6*1,3,1,1),
                    new Rect(0*1,4,1,1),new Rect(1*1,4,1,1),new Rect(2*1,4,1,1),new Rect(3*1,4,1,1),new Rect(4*1,4,1,1),new Rect(5*1,4,1,1),new Rect(6*1,4,1,1),
                    new Rect(0*1,5,1,1),new Rect(1*1,5,1,1),new Rect(2*1,5,1,1),new Rect(3*1,5,1,1),new Rect(4*1,5,1,1),new Rect(5*1,5,1,1),new Rect(6*1,5,1,1),
                    new Rect(0*1,6,1,1),new Rect(1*1,6,1,1),new Rect(2*1,6,1,1),new Rect(3*1,6,1,1),new Rect(4*1,6,1,1),new Rect(5*1,6,1,1),new Rect(6*1,6,1,1),
                }},
                new Entry{id="8x8",x_split=8,y_split=8,rect=new List<Rect>{
                    new Rect(0*1,0,1,1),new Rect(1*1,0,1,1),new Rect(2*1,0,1,1),new Rect(3*1,0,1,1),new Rect(4*1,0,1,1),new Rect(5*1,0,1,1),new Rect(6*1,0,1,1),new Rect(7*1,0,1,1),
                    new Rect(0*1,1,1,1),new Rect(1*1,1,1,1),new Rect(2*1,1,1,1),new Rect(3*1,1,1,1),new Rect(4*1,1,1,1),new Rect(5*1,1,1,1),new Rect(6*1,1,1,1),new Rect(7*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),new Rect(3*1,2,1,1),new Rect(4*1,2,1,1),new Rect(5*1,2,1,1),new Rect(6*1,2,1,1),new Rect(7*1,2,1,1),
                    new Rect(0*1,3,1,1),new Rect(1*1,3,1,1),new Rect(2*1,3,1,1),new Rect(3*1,3,1,1),new Rect(4*1,3,1,1),new Rect(5*1,3,1,1),new Rect(6*1,3,1,1),new Rect(7*1,3,1,1),
                    new Rect(0*1,4,1,1),new Rect(1*1,4,1,1),new Rect(2*1,4,1,1),new Rect(3*1,4,1,1),new Rect(4*1,4,1,1),new Rect(5*1,4,1,1),new Rect(6*1,4,1,1),new Rect(7*1,4,1,1),
                    new Rect(0*1,5,1,1),new Rect(1*1,5,1,1),new Rect(2*1,5,1,1),new Rect(3*1,5,1,1),new Rect(4*1,5,1,1),new Rect(5*1,5,1,1),new Rect(6*1,5,1,1),new Rect(7*1,5,1,1),
                    new Rect(0*1,6,1,1),new Rect(1*1,6,1,1),new Rect(2*1,6,1,1),new Rect(3*1,6,1,1),new Rect(4*1,6,1,1),new Rect(5*1,6,1,1),new Rect(6*1,6,1,1),new Rect(7*1,6,1,1),
                    new Rect(0*1,7,1,1),new Rect(1*1,7,1,1),new Rect(2*1,7,1,1),new Rect(3*1,7,1,1),new Rect(4*1,7,1,1),new Rect(5*1,7,1,1),new Rect(6*1,7,1,1),new Rect(7*1,7,1,1),
                }},
                new Entry{id="1+2",x_split=2,y_split=3,rect=new List<Rect>{
                    new Rect(0,0,2,2),
                    new Rect(0,2,1,1),new Rect(1,2,1,1),
                }},
                new Entry{id="1+3",x_split=3,y_split=3,rect=new List<Rect>{
                    new Rect(0,0,3,2),
                    new Rect(0,2,1,1),new Rect(1,2,1,1),new Rect(2,2,1,1),
                }},
                new Entry{id="1+5",x_split=3,y_split=3,rect=new List<Rect>{
                    new Rect(0,0,2,2),
                    new Rect(2*1,0,1,1),new Rect(2*1,1,1,1),
                    new Rect(0*1,2,1,1),new Rect(1*1,2,1,1),new Rect(2*1,2,1,1),
                }},
                new Entry{id="1+7",x_split=4,y_split=4,rect=new List<Rect>{
                    new Rect(0,0,3,3),
                    new Rect(3*1,0,1,1),new Rect(3*1,1,1,1),new Rect(3*1,2,1,1),
                    new Rect(0,3,1,1),new Rect(1,3,1,1),new Rect(2,3,1,1),new Rect(3,3,1,1),
                }},
                new Entry{id="1+12",x_split=4,y_split=4,rect=new List<Rect>{
                    new Rect(0*1,0*1,1,1),new Rect(1*1,0*1,1,1),new Rect(2*1,0,1,1),new Rect(3*1,0*1,1,1),
                    new Rect(0*1,1*1,1,1),new Rect(1*1,1*1,2,2),new Rect(3*1,1*1,1,1),
                    new Rect(0*1,2*1,1,1),                       new Rect(3*1,2*1,1,1),
                    new Rect(0*1,3*1,1,1),new Rect(1*1,3*1,1,1),new Rect(2*1,3,1,1),new Rect(3*1,3*1,1,1),
                }},
            };

            /// <summary>
            /// Linear search by id string; returns the position in view_list, or -1 when no entry
            /// matches. For "1+5" it returns 11, the same value as ID.V1_5.
            /// </summary>
            public static int get_layout_idx(string layout_id)
            {
                int cnt = 0;
                foreach (Entry entry in view_list)
                {
                    if (entry.id == layout_id)
                    {
                        return cnt;
                    }
                    cnt++;
                }

                return -1;
            }

            /// <summary>
            /// Redraws the layout at position idx, sizing cells from the canvas's current
            /// ActualWidth and ActualHeight. An idx of -1 draws nothing and leaves the canvas as it
            /// was.
            /// </summary>
            public static void draw(Canvas canvas, int idx)
            {
                if (idx == -1)
                {
                    return;
                }

                Entry entry = view_list[idx];
                double canvas_width = canvas.ActualWidth;
                double canvas_height = canvas.ActualHeight;
                // One grid unit in pixels. With a 400x300 canvas and "1+2" (2 columns, 3 rows) a
                // unit is 200x100. The large cell (0,0,2,2) becomes 400x200 at the top left, and
                // the two small ones become 200x100 at top 200.
                double rect_width = (double)canvas.ActualWidth / (double)entry.x_split;
                double rect_height = (double)canvas.ActualHeight / (double)entry.y_split;
                Brush tile = new SolidColorBrush(Colors.DimGray);

                // Clearing removes the labels as well as the old rectangles. Callers that keep
                // cameras on the page must then rebind each area to the new rectangles and redraw
                // its labels, as ui_load_view_page does.
                canvas.Children.Clear();
                foreach (Rect r in entry.rect)
                {
                    Rectangle rect = new Rectangle();
                    rect.Width = (double)r.Width * (double)rect_width;
                    rect.Height = (double)r.Height * (double)rect_height;
                    rect.Stroke = new SolidColorBrush(Colors.Black);
                    rect.StrokeThickness = 0.5;
                    rect.Fill = new SolidColorBrush(Colors.LightGray);
                    canvas.Children.Add(rect);
                    // The pixel position is the cell's grid origin times the unit size, so cell
                    // (1,2) of the example above lands at left 200, top 200.
                    Canvas.SetLeft(rect, r.X * rect_width);
                    Canvas.SetTop(rect, r.Y * rect_height);
                }
            }
        }

        /// <summary>
        /// A view as edited in this page, one per row of list_view; page holds its pages in display
        /// order.
        /// </summary>
        public class ViewCfg
        {
            public string name;
            /// <summary>
            /// Taken from cbox_dwell_time, whose items run from 5 to 30, or from the record's
            /// dewell value.
            /// </summary>
            public int dwell_time;
            public bool is_public;
            public List<ViewPage> page;
            /// <summary>
            /// Index of this view on the recorder, which counts the views of every user.
            /// </summary>
            public int rec_idx;
        }

        /// <summary>
        /// One page of a view. id is the layout's position in Layout.view_list, and area_list holds
        /// only the filled cells.
        /// </summary>
        public class ViewPage
        {
            ///<cfg ref="1x1,2x2,3x3,4x3,4x4,5x5,6x6,7x7,8x8,1+2,1+3,1+5,1+7,1+12" def="4x4"></cfg>
            public int id;
            /// <summary>
            /// May be null for a page with no cameras. Entries are appended as cells are filled, so
            /// they are not kept sorted by area_idx.
            /// </summary>
            public List<AreaEntry> area_list;

            /// <summary>
            /// One filled cell. area is the canvas rectangle the cell is bound to at the moment and
            /// is replaced on each redraw. area_idx is the cell's position in the layout's rect
            /// list, and camera_id is a camera number, with -1 standing for the whole recorder as
            /// set by a tree drop.
            /// </summary>
            public class AreaEntry
            {
                public Rectangle area;
                public int area_idx;
                /// <summary>
                /// Parsed records set 0 here; drops set it from the dragged NVR_ID data.
                /// </summary>
                public int nvr_id;
                public int camera_id;
            }
        }

        /// <summary>
        /// Endpoint name passed to every CGIRequest that reads, saves or deletes view records.
        /// </summary>
        private const string CONFIG_CGI_URL = "view.cgi";
        /// <summary>
        /// Items of cbox_layout. The combo's SelectedIndex is used directly as a layout position,
        /// so this must list the ids in Layout.view_list order.
        /// </summary>
        private string[] layout_type =new string[] { "1x1", "2x2", "3x3", "4x3", "4x4", "5x5", "6x6", "7x7", "8x8", "1+2", "1+3", "1+5", "1+7", "1+12" };
        private List<int> dwell_time = new List<int>();
        /// <summary>
        /// Set after the first Page_Loaded, so later loads only rebuild the tree and reread the
        /// views.
        /// </summary>
        private bool LOADED = false;
        /// <summary>
        /// This user's views; position i matches row i of list_view.
        /// </summary>
        private List<ViewCfg> view_list;
        /// <summary>
        /// Every view record on the recorder, across all users, in record order; ViewCfg.rec_idx
        /// indexes into it.
        /// </summary>
        private List<View> viewcfg_list;
        private int web_port = 80;
        /// <summary>
        /// Icon file names, resolved as packed resources under images/ by create_treeview_node.
        /// </summary>
        private const string DEVICE_ICON_FILE = "tree_NVR.png";
        private const string CAMERA_ICON_FILE = "tree_cam7.png";

        /// <summary>
        /// The view being edited. After btn_add_Click it is not in view_list until apply adds it.
        /// </summary>
        private ViewCfg cur_viewcfg;
        /// <summary>
        /// The page shown on the canvas, normally cur_viewcfg.page[cur_page_no].
        /// </summary>
        private ViewPage cur_view_page;
        /// <summary>
        /// Zero-based; lab_cur_page shows it plus one.
        /// </summary>
        private int cur_page_no;
        /// <summary>
        /// Set by canvas_Drop to the label that received a label-to-label drop. lab_MouseMove reads
        /// it once the drag returns to decide between swapping and removing.
        /// </summary>
        private Label drag_dest_lab;
        /// <summary>
        /// The target cell's camera before the drop, handed back to the dragged label so the two
        /// cells swap.
        /// </summary>
        private int drag_dest_nvrid;
        private int drag_dest_camid;
        /// <summary>
        /// Recorder id of the last whole-recorder drop, written into each area that
        /// drag_overwrite_areas_data fills.
        /// </summary>
        private int drag_nvrid = 0;
        /// <summary>
        /// Set on a left press on a label and cleared on release or after a drag, so lab_MouseMove
        /// only starts a drag that began on a label.
        /// </summary>
        private bool LAB_DRAG_BEGIN = false;
        /// <summary>
        /// Becomes true after a DragLeave and false again after a DragEnter. If a label drag ends
        /// while it is true, the dragged label is kept rather than removed.
        /// </summary>
        private bool DRAG_CANCEL = false;
        /// <summary>
        /// True only while DoDragDrop from a tree node is running, so canvas_Drop doesn't treat a
        /// tree drop as half of a label swap.
        /// </summary>
        private bool DRAG_FROM_TREE = false;
        /// <summary>
        /// Camera names from camera.cgi, indexed by camera number. Where the list is shorter, names
        /// fall back to "Camera" plus the number plus one.
        /// </summary>
        private List<CamCfg> cams;
        /// <summary>
        /// Loaded on first use by node_GiveFeedback and reused after that.
        /// </summary>
        private Cursor camCursor = null;
        /// <summary>
        /// Built on the first preview request and reused by later ones, which only change its
        /// source.
        /// </summary>
        private Popup win_popup;
        private VideoMediaElementCore.MediaElementCore cam_media;

        public string nvr_ip;
        public string login_name;
        public string login_passwd;
        private int streaming_port = 8888;
        public string lang;
        /// <summary>
        /// Number of camera slots scanned against the user's device bit masks; replaced from the
        /// globals on first load.
        /// </summary>
        private int cam_num = 32;

        public View_Page()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A row shown in list_view. idx is the 1-based row number, and page_num and cam_num are
        /// counts computed when the row is built.
        /// </summary>
        private class ViewListData
        {
            public int idx { get; set; }
            public string name { get; set; }
            public bool is_public { get; set; }
            public int dwell_time { get; set; }
            public int page_num { get; set; }
            public int cam_num { get; set; }
        }

        /// <summary>
        /// Loads the clicked row into the edit panel and shows its first page. Rows and view_list
        /// share positions, so the selected index picks the ViewCfg, and an index outside view_list
        /// is ignored.
        /// </summary>
        private void list_view_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (view_list == null)
            {
                return;
            }

            int idx = list_view.SelectedIndex;

            if ((idx == -1) || (idx >= view_list.Count))
            {
                return;
            }

            gbox_view_info.IsEnabled = true;

            cur_viewcfg = view_list[idx];
            if (cur_viewcfg != null)
            {
                // SelectedValue selects the combo item equal to the stored dwell time, so 10
                // selects the sixth item.
                cbox_dwell_time.SelectedValue = cur_viewcfg.dwell_time;
                tbox_layout_name.Text = cur_viewcfg.name;
                chk_is_public.IsChecked = cur_viewcfg.is_public;
            }

            if ((cur_viewcfg == null) || (cur_viewcfg.page == null))
            {
                ui_view_info_reset_default();
            }
            else
            {
                // A view opens on its first page. When its page list is empty there is no current
                // page, and ui_load_view_page then leaves the canvas as drawn.
                this.cur_page_no = 0;
                if (cur_viewcfg.page.Count > 0)
                {
                    this.cur_view_page = cur_viewcfg.page[0];
                }
                else
                {
                    this.cur_view_page = null;
                }
            }

            lab_page_num.Content = cur_viewcfg.page.Count();
            lab_cur_page.Content = "1";
            // The first page has no previous page.
            btn_prev_page.IsEnabled = false;

            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Total filled cells over all pages, shown as the row's camera count; pages without an
        /// area list add nothing.
        /// </summary>
        private int get_view_page_cam_num(ViewCfg viewcfg)
        {
            int num = 0;

            if ((viewcfg == null) || (viewcfg.page == null))
            {
                return 0;
            }

            foreach (ViewPage page in viewcfg.page)
            {
                if (page.area_list != null)
                {
                    num += page.area_list.Count;
                }
            }

            return num;
        }

        /// <summary>
        /// Returns the edit panel to its idle state: disables it, collapses the tree, drops the
        /// selection and current view, and draws an empty 4x4 layout.
        /// </summary>
        private void ui_view_info_reset_default()
        {
            tbox_layout_name.Text = "";
            lab_cur_page.Content = "1";
            lab_page_num.Content = "0";
            gbox_view_info.IsEnabled = false;

            foreach (TreeViewItem item in tree_cams.Items)
            {
                item.IsExpanded = false;
                item.IsSelected = false;
            }

            list_view.UnselectAll();
            cur_viewcfg = null;
            cur_page_no = 0;
            cur_view_page = null;
            // If the index changes, cbox_layout_SelectionChanged runs, finds cur_view_page already
            // null and returns.
            cbox_layout.SelectedIndex = Layout.get_layout_idx("4x4");
            cbox_dwell_time.SelectedIndex = 0;
            Layout.draw(canvas, cbox_layout.SelectedIndex);
        }

        /// <summary>
        /// Drops pages that hold no cameras. It walks backwards so RemoveAt doesn't shift pages not
        /// yet checked.
        /// </summary>
        private void remove_empty_pages(ViewCfg viewcfg)
        {
            if ((viewcfg == null) || (viewcfg.page == null))
            {
                return;
            }

            for (int i = viewcfg.page.Count - 1; i >= 0; i--)
            {
                ViewPage page = viewcfg.page[i];
                if ((page.area_list == null) || (page.area_list.Count == 0))
                {
                    viewcfg.page.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Drops areas whose area_idx lies beyond the page's current layout, as after a page is
        /// switched to a smaller layout. A 4x4 page with a camera in area 9 that is switched to 2x2
        /// (four cells) loses that camera.
        /// </summary>
        private void remove_extra_cameras(ViewCfg viewcfg)
        {
            int cnt = 0;

            if ((viewcfg == null) || (viewcfg.page == null))
            {
                return;
            }

            foreach (ViewPage page in viewcfg.page)
            {
                if ((page == null) || (page.area_list == null))
                {
                    cnt++;
                    continue;
                }

                // Backwards for the same reason as in remove_empty_pages: a removal only shifts
                // entries already checked.
                for (int i = page.area_list.Count - 1; i >= 0; i--)
                {
                    if (page.area_list[i].area_idx >= Layout.view_list[page.id].rect.Count())
                    {
                        page.area_list.RemoveAt(i);
                    }
                }
                cnt++;
            }
        }

        /// <summary>
        /// Appends a new view as the last row and the last element of view_list, after trimming it
        /// the way apply will save it.
        /// </summary>
        private void ui_view_list_add_data(ViewCfg viewcfg)
        {
            int cnt = 0;

            if (viewcfg == null)
            {
                return;
            }

            if (view_list != null)
            {
                cnt = view_list.Count;
            }
            else
            {
                view_list = new List<ViewCfg>();
            }

            // Cameras are trimmed before empty pages are dropped, so a page whose only cameras lay
            // outside its layout is removed too.
            remove_extra_cameras(viewcfg);
            remove_empty_pages(viewcfg);
            
            ViewListData item = new ViewListData();
            // Row numbers are 1-based: with three views already listed, the new row shows 4.
            item.idx = cnt + 1;
            item.name = viewcfg.name;
            item.is_public = viewcfg.is_public;
            item.dwell_time = viewcfg.dwell_time;
            // The counts are taken after trimming, so they match what apply saves.
            item.page_num = (viewcfg.page == null) ? 0 : viewcfg.page.Count;
            item.cam_num = this.get_view_page_cam_num(viewcfg);

            list_view.Items.Add(item);
            view_list.Add(viewcfg);
        }

        /// <summary>
        /// Rewrites the selected row's fields from viewcfg and refreshes the list; it relies on a
        /// row being selected.
        /// </summary>
        private void ui_view_list_update_data(ViewCfg viewcfg)
        {
            if (viewcfg == null)
            {
                return;
            }

            remove_extra_cameras(viewcfg);
            remove_empty_pages(viewcfg);

            int idx = list_view.SelectedIndex;
            ViewListData item = list_view.Items[idx] as ViewListData;
            item.name = viewcfg.name;
            item.is_public = viewcfg.is_public;
            item.dwell_time = viewcfg.dwell_time;
            item.page_num = (viewcfg.page == null) ? 0 : viewcfg.page.Count;
            item.cam_num = this.get_view_page_cam_num(viewcfg);
            item.is_public = viewcfg.is_public;

            // ViewListData raises no change notifications, so the list must be refreshed to show
            // the new values.
            list_view.Items.Refresh();
        }

        /// <summary>
        /// Starts a new, unsaved view with one empty 4x4 page, and clears the list selection so
        /// apply takes the add path.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            cur_viewcfg = new ViewCfg();
            cur_page_no = 0;
            cur_viewcfg.page = new List<ViewPage>();
            cur_view_page = new ViewPage();
            cur_viewcfg.page.Add(cur_view_page);

            int idx = Layout.get_layout_idx("4x4");
            cur_view_page.id = idx;

            gbox_view_info.IsEnabled = true;
            tbox_layout_name.Text = "";
            lab_cur_page.Content = "1";
            lab_page_num.Content = "0";
            btn_prev_page.IsEnabled = false;
            // If the index changes, cbox_layout_SelectionChanged sets the new page's id to the
            // same 4x4 position and loads it.
            cbox_layout.SelectedIndex = idx;
            list_view.UnselectAll();

            foreach (TreeViewItem item in tree_cams.Items)
            {
                item.IsExpanded = false;
                item.IsSelected = false;
            }

            Layout.draw(canvas, idx);
        }

        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the selected view from the recorder by its record index, then from the local
        /// lists.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_view.SelectedIndex;

            if (idx == -1)
            {
                return;
            }

            if (MessageBox.Show(FindResource("Delete current view, are you sure?") as string,
                FindResource("Delete View") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // The local lists change only if the recorder reports success, which is a return value
            // of zero.
            CGIRequest cgi_req = new CGIRequest( this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, CONFIG_CGI_URL);
            int rec_idx = view_list[idx].rec_idx;
            if (cgi_req.DeleteViewConfig(rec_idx) != 0)
            {
                return;
            }

            // The recorder moves later views down one place, so their kept indices follow.
            viewcfg_list.RemoveAt(rec_idx);
            // For example, deleting record 2 turns kept indices 3 and 5 into 2 and 4, while
            // indices below 2 stay.
            foreach (ViewCfg v in view_list)
            {
                if (v.rec_idx > rec_idx)
                {
                    v.rec_idx--;
                }
            }

            // The row and the view_list entry are removed at the same position, so the two stay
            // aligned.
            list_view.Items.RemoveAt(idx);
            if (idx < view_list.Count)
            {
                view_list.RemoveAt(idx);
            }

            // Also clears the selection, so nothing is left pointing at the removed view.
            ui_view_info_reset_default();
        }

        /// <summary>
        /// Asks the recorder to delete all views, then rereads its record list, empties both local
        /// lists and resets the panel.
        /// </summary>
        private void btn_delete_all_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(FindResource("Delete all the views, are you sure?") as string,
                FindResource("Delete All") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            CGIRequest cgi_req = new CGIRequest(this.nvr_ip, setupui_globals.web_port,
                this.login_name, this.login_passwd, CONFIG_CGI_URL);
            if (cgi_req.DeleteAllViewConfig() != 0)
            {
                return;
            }

            // Other users' views may stay on the recorder, and new views are saved after them.
            viewcfg_list = new List<View>();
            // Rereading gives the record count that apply_cur_viewcfg_to_view_config uses as the
            // index of the next new view.
            cgi_req.GetConfigData(viewcfg_list);

            list_view.Items.Clear();
            if (view_list != null)
            {
                view_list.Clear();
            }

            ui_view_info_reset_default();
        }

        /// <summary>
        /// Validates the name, copies the panel's fields into cur_viewcfg, updates the list, and
        /// saves the view to the recorder.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (tbox_layout_name.Text == "")
            {
                MessageBox.Show(FindResource("View name is empty!") as string);
                return;
            }

            if (setupui_globals.check_valid_input_format(tbox_layout_name.Text, setupui_globals.FIELD_ID.FIELD_NAME) == false)
            {
                MessageBox.Show((FindResource("View name invalid format : ") as string) + tbox_layout_name.Text);
                return;
            }

            cur_viewcfg.name = this.tbox_layout_name.Text;
            // The dwell combo's items run from 5 to 30 in steps of one, so index 0 is 5 and index
            // 25 is 30.
            cur_viewcfg.dwell_time = this.cbox_dwell_time.SelectedIndex + 5;
            cur_viewcfg.is_public = (this.chk_is_public.IsChecked == true);

            // The selection is -1 both after btn_add_Click and after a reset, and
            // apply_cur_viewcfg_to_view_config repeats this test to choose between adding and
            // overwriting.
            if (list_view.SelectedIndex == -1)
            {   /* add new column */
                this.ui_view_list_add_data(cur_viewcfg);
            }
            else
            {
                this.ui_view_list_update_data(cur_viewcfg);
            }

            // Must run before ui_view_info_reset_default, because it reads list_view.SelectedIndex
            // to choose between a new record and the selected view's record.
            this.apply_cur_viewcfg_to_view_config();
            ui_view_info_reset_default();
        }

        /// <summary>
        /// Throws away unsaved edits by rereading all views from the recorder and rebuilding the
        /// list.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // parse_view_config_to_view_list appends to view_list when it exists, so it is set to
            // null first to avoid doubling rows.
            this.view_list = null;
            this.list_view.Items.Clear();
            this.parse_view_config_to_view_list();
            ui_view_info_reset_default();
            this.load_view_list_to_ui();
        }

        /// <summary>
        /// Loads Lang\&lt;lang&gt;.xaml as a resource dictionary and makes it the only merged
        /// dictionary. The FindResource calls in this page look message texts up in it by their
        /// English keys.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary res =
            Application.LoadComponent(new Uri("Lang\\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(res);
        }


        /// <summary>
        /// Copies connection, language and camera-count settings from setupui_globals. Page_Loaded
        /// calls it before anything that uses them.
        /// </summary>
        private void initial_global_variables()
        {
            this.nvr_ip = setupui_globals.nvr_ip;
            this.login_name = setupui_globals.login_name;
            this.login_passwd = setupui_globals.login_passwd;
            this.web_port = setupui_globals.web_port;
            this.cam_num = setupui_globals.cam_num;
            this.streaming_port = setupui_globals.streaming_port;
            this.lang = setupui_globals.lang;
        }

        /// <summary>
        /// Reads views from the recorder and keeps only those owned by the logged-in user; each
        /// keeps its recorder index in rec_idx for save and delete, since the list skips the rest.
        /// </summary>
        private void parse_view_config_to_view_list()
        {
            // A failed read (nonzero result) returns at once and leaves view_list as it was.
            CGIRequest cgi_req = new CGIRequest(nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, CONFIG_CGI_URL);
            viewcfg_list = new List<View>();
            if (cgi_req.GetConfigData(viewcfg_list) != 0)
            {
                return;
            }

            if ((viewcfg_list == null) || (viewcfg_list.Count == 0))
            {
                return;
            }

            foreach (View config in viewcfg_list)
            {
                ViewCfg cfg;

                // Views of other users are skipped, but their records still count in viewcfg_list,
                // so rec_idx below is the position in the full record list.
                if (config.user != this.login_name)
                {
                    continue;
                }

                cfg = new ViewCfg();
                cfg.rec_idx = viewcfg_list.IndexOf(config);
                cfg.name = config.name;
                cfg.dwell_time = config.dewell;
                cfg.is_public = ((config.is_public == 1) ? true : false);

                // A view with no pages isn't added, so it appears in no row, although its record
                // stays on the recorder.
                if (config.pages == null || config.pages.Count == 0)
                {
                    continue;
                }

                cfg.page = new List<ViewPage>();
                foreach (ViewPageCfg page in config.pages)
                {
                    ViewPage Page = new ViewPage();
                    // split is the layout position, the same number as an index into
                    // Layout.view_list.
                    Page.id = page.split;

                    // Pages with no camera list are left out of the view, so the pages after one
                    // move up by one.
                    if (page.camids == null)
                    {   /* Page is empty */
                        continue;
                    }

                    Page.area_list = new List<ViewPage.AreaEntry>();
                    // camids is positional: element i is the camera in cell i, and -1 marks an
                    // empty cell. For [3, -1, 7] the page gets areas 0 and 2 with cameras 3 and 7.
                    for (int i = 0; i < page.camids.Count(); i++)
                    {
                        if (page.camids[i] == -1)
                        {   /* camera is empty */
                            continue;
                        }

                        ViewPage.AreaEntry entry = new ViewPage.AreaEntry();
                        entry.area_idx = i;
                        // Records carry no recorder id per cell, so every parsed area uses 0.
                        entry.nvr_id = 0;
                        entry.camera_id = page.camids[i];

                        Page.area_list.Add(entry);
                    }

                    cfg.page.Add(Page);
                }

                if (view_list == null)
                {
                    view_list = new List<ViewCfg>();
                }
                view_list.Add(cfg);
            }
        }


        /// <summary>
        /// Builds the recorder record from cur_viewcfg. A selected view is saved at its rec_idx; a
        /// new view is saved after all the recorder's views, as viewcfg_list.Count, and keeps that
        /// index.
        /// </summary>
        private void apply_cur_viewcfg_to_view_config()
        {
            int idx = list_view.SelectedIndex;
            View cfg = new View();

            if (idx != -1)
            {
                idx = view_list[idx].rec_idx;
                // If the record index lies outside the list, a fresh record is saved at that index
                // instead.
                if ((viewcfg_list != null) && (idx < viewcfg_list.Count))
                {
                    cfg = viewcfg_list[idx];
                }
            }
            else
            {
                idx = viewcfg_list.Count;
                viewcfg_list.Add(cfg);
                // ui_view_list_add_data has already appended cur_viewcfg to view_list, so setting
                // rec_idx here updates that entry for later saves and deletes.
                cur_viewcfg.rec_idx = idx;
            }

            cfg.name = cur_viewcfg.name;
            cfg.dewell = cur_viewcfg.dwell_time;
            cfg.is_public = cur_viewcfg.is_public ? 1 : 0;
            // The owner is stored so parse_view_config_to_view_list picks the view up again for
            // this user.
            cfg.user = this.login_name;

            if ((cur_viewcfg.page == null) || (cur_viewcfg.page.Count == 0))
            {
                cfg.pages = null;
            }
            else
            {
                cfg.pages = new List<ViewPageCfg>();

                for (int i = 0; i < cur_viewcfg.page.Count; i++)
                {
                    ViewPageCfg page_cfg = new ViewPageCfg();
                    ViewPage page = cur_viewcfg.page[i];
                    page_cfg.split = page.id;

                    // A page with no cameras is saved with no camids list.
                    if ((page.area_list != null) && (page.area_list.Count > 0))
                    {
                        // Builds the positional list in three steps: one -1 per cell of the
                        // layout, each area's camera written at its area_idx, then trailing -1
                        // values cut. A 4x4 page with camera 2 in area 0 and camera 9 in area 2 is
                        // saved as [2, -1, 9].
                        page_cfg.camids = new List<int>();

                        for (int j = 0; j < Layout.view_list[page.id].rect.Count(); j++)
                        {
                            page_cfg.camids.Add(-1);
                        }

                        foreach (ViewPage.AreaEntry e in page.area_list)
                        {
                            // area_idx has to be below the layout's cell count here;
                            // btn_apply_Click runs remove_extra_cameras before this method.
                            page_cfg.camids[e.area_idx] = e.camera_id;
                        }

                        // Only trailing -1 values are removed. The loop stops at the last filled
                        // cell, so gaps before it stay.
                        for (int j = Layout.view_list[page.id].rect.Count() - 1; j >= 0; j--)
                        {
                            if (page_cfg.camids[j] == -1)
                            {
                                page_cfg.camids.RemoveAt(j);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    cfg.pages.Add(page_cfg);
                }
            }

            CGIRequest cgi_req = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, CONFIG_CGI_URL);
            // Saves the record at idx, which is either the selected view's record position or the
            // next position after all records.
            cgi_req.SaveConfigData(cfg, idx);
        }

        /// <summary>
        /// Builds one row per element of view_list, numbered from 1 in list order.
        /// </summary>
        private void load_view_list_to_ui()
        {
            if (view_list == null)
            {
                return;
            }

            for (int i = 0; i < view_list.Count; i++)
            {
                ViewCfg entry = view_list[i];
                ViewListData item = new ViewListData();

                item.idx = i + 1;
                item.name = entry.name;
                item.is_public = entry.is_public;
                item.dwell_time = entry.dwell_time;
                item.page_num = (entry.page == null) ? 0 : entry.page.Count;
                item.cam_num = this.get_view_page_cam_num(entry);

                list_view.Items.Add(item);
            }
        }

        /*  Evt */
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // On a repeat load only the tree is rebuilt and the views are reread through
            // btn_cancel_Click; the one-time setup below is skipped.
            if (LOADED)
            {
                construct_camera_treeview();

                /* back to view config page */
                btn_cancel_Click(sender, e);
                return;
            }

            // The globals must be copied first, because the language and the tree both use the
            // copied values.
            initial_global_variables();
            set_lang_dictionary(this.lang);
            construct_camera_treeview();
            LOADED = true;

            // layout_type becomes the item list, so SelectedValue and get_layout_idx both work on
            // the id strings.
            cbox_layout.ItemsSource = layout_type;
            cbox_layout.SelectedValue = "4x4";

            int idx = Layout.get_layout_idx("4x4");
            Layout.draw(canvas, idx);
            // Dwell choices run from 5 to 30; btn_apply_Click relies on this start value and step
            // when it turns an index into a dwell time.
            for (int i = 5; i <= 30; i++)
            {
                cbox_dwell_time.Items.Add(i);
            }

            cbox_dwell_time.SelectedIndex = 0;
            btn_prev_page.IsEnabled = false;

            this.parse_view_config_to_view_list();
            this.load_view_list_to_ui();

            // The editing buttons are enabled only when the current user's auth value has the bit
            // with value 1024 set.
            btn_apply.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
            btn_delete.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
            btn_delete_all.IsEnabled = ((setupui_globals.cur_user.auth & 1024) != 0);
        }

        /// <summary>
        /// Rebuilds the camera tree: one root for the recorder with tag "0" and, under it, one
        /// child per camera the user may see, tagged with the camera number as a string.
        /// </summary>
        private void construct_camera_treeview()
        {
            CGIRequest cgi_req = new CGIRequest(this.nvr_ip, setupui_globals.web_port, this.login_name, this.login_passwd, "camera.cgi");

            cams = new List<CamCfg>();
            cgi_req.GetCamNames(cams);

            tree_cams.Items.Clear();
            TreeViewItem item = this.create_treeview_node("NVR", "0", false);
            tree_cams.Items.Add(item);

            // Cameras 0 to 31 are bits of dev_list_0, and cameras from 32 on are bits of
            // dev_list_1 at i - 32; camera 35, for example, is bit 3 of dev_list_1.
            for (int i = 0; i < cam_num; i++)
            {
                uint list = (i < 32) ? setupui_globals.cur_user.dev_list_0 : setupui_globals.cur_user.dev_list_1;
                int idx = (i < 32) ? i : (i - 32);


                if ((list & (1 << idx)) != 0)
                {
                    TreeViewItem item2;
                    item2 = (cams != null && i < cams.Count) ? this.create_treeview_node(cams[i].name, i.ToString(), true)
                        : this.create_treeview_node("Camera" + (i + 1).ToString(), i.ToString(), true);
                    item.Items.Add(item2);
                }
            }
        }

        /// <summary>
        /// Builds a tree node with an icon and a text header. Every node, root or camera, can start
        /// a drag through node_MouseMove.
        /// </summary>
        private TreeViewItem create_treeview_node(string header, string tag, bool is_camera)
        {
            TreeViewItem node = new TreeViewItem();

            TextBlock tbl = new TextBlock();
            tbl.Text = header;
            tbl.TextAlignment = TextAlignment.Center;

            StackPanel panel;
            panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            tbl.Margin = new Thickness(5, 0, 0, 0);
            panel.Height = 20;

            Image image = new Image();
            BitmapImage bi = new BitmapImage();
            string fname = "pack://application:,,,/images/" + ((is_camera == true) ? CAMERA_ICON_FILE : DEVICE_ICON_FILE);
            bi.BeginInit();
            bi.UriSource = new Uri(fname);
            bi.EndInit();
            image.Source = bi;
            panel.Children.Add(image);

            panel.Children.Add(tbl);

            node.Header = panel;
            node.Tag = tag;
            node.AllowDrop = true;
            node.MouseMove += new MouseEventHandler(node_MouseMove);
            node.GiveFeedback += new GiveFeedbackEventHandler(node_GiveFeedback);
            return node;
        }

        private void node_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Shows the camera cursor while a copy is allowed, and reuses it after the first load.
            if ((e.Effects & System.Windows.DragDropEffects.Copy) != 0)
            {
                if (camCursor == null)
                {
                    Uri cursor_uri = new Uri("pack://application:,,,/images/camera.cur");
                    camCursor = new Cursor(System.Windows.Application.GetResourceStream(cursor_uri).Stream);
                }
                e.UseDefaultCursors = false;
                Mouse.SetCursor(camCursor);
            }
            else
                e.UseDefaultCursors = true;
            e.Handled = true;
        }

        /// <summary>
        /// Starts a drag from a tree node while the left button is held. The data carries
        /// "DeviceType", "NVR_ID" and "CAMERA_ID" as strings. The root sends camera "-1", which
        /// canvas_Drop treats as a request to fill cells with every permitted camera.
        /// </summary>
        private void node_MouseMove(object sender, MouseEventArgs e)
        {
            TreeViewItem node = sender as TreeViewItem;

            if (node != null && e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject dragData = new DataObject();

                // Only the root's Parent is the tree itself; camera nodes have the root
                // TreeViewItem as their Parent.
                if (node.Parent == tree_cams)
                {
                    dragData.SetData("DeviceType", "NVR");
                    dragData.SetData("NVR_ID", node.Tag);
                    dragData.SetData("CAMERA_ID", "-1");
                }
                else
                {
                    dragData.SetData("DeviceType", "CAMERA");
                    TreeViewItem pNode = node.Parent as TreeViewItem;
                    dragData.SetData("NVR_ID", pNode.Tag);
                    dragData.SetData("CAMERA_ID", node.Tag);
                }
                DRAG_FROM_TREE = true;
                // DoDragDrop blocks until the drop finishes, so DRAG_FROM_TREE stays true through
                // the drop handlers this drag runs.
                DragDrop.DoDragDrop(node, dragData, System.Windows.DragDropEffects.Move | System.Windows.DragDropEffects.Copy);
                DRAG_FROM_TREE = false;
            }
        }

        /// <summary>
        /// Adds a label over each area that has a bound rectangle, shows its camera name, and wires
        /// the label for drops, drags and double-click preview; then selects the page's layout in
        /// the combo.
        /// </summary>
        private void draw_view_entry(ViewPage view_entry)
        {
            if (view_entry == null)
            {
                return;
            }

            if (view_entry.area_list == null)
            {
                return;
            }

            foreach (ViewPage.AreaEntry area_entry in view_entry.area_list)
            {
                Rectangle rect = area_entry.area;
                // Areas whose area_idx has no rectangle in the current layout get no label.
                if (rect == null)
                {
                    continue;
                }

                Label lab = new Label();
                TextBlock tbox = new TextBlock();

                // Out-of-range ids, including -1, fall back to "Camera" plus the id plus one.
                if (cams != null && area_entry.camera_id >= 0 && area_entry.camera_id < cams.Count)
                    tbox.Text = cams[area_entry.camera_id].name;
                else
                    tbox.Text = "Camera" + (area_entry.camera_id + 1).ToString();

                tbox.TextTrimming = TextTrimming.WordEllipsis;
                tbox.ToolTip = tbox.Text;

                lab.Width = rect.Width;
                lab.Height = rect.Height;
                lab.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                lab.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                lab.Content = tbox;
                lab.AllowDrop = true;
                lab.DragEnter += new DragEventHandler(canvas_DragEnter);
                lab.DragLeave += new DragEventHandler(canvas_DragLeave);
                lab.Drop += new DragEventHandler(canvas_Drop);
                lab.DragOver += new DragEventHandler(canvas_DragOver);
                lab.MouseMove += new MouseEventHandler(lab_MouseMove);
                lab.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonDown);
                lab.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonUp);
                lab.GiveFeedback += new GiveFeedbackEventHandler(node_GiveFeedback);

                // The label sits at the rectangle's exact position; get_canvas_rectangle relies on
                // this to find a label's area by comparing Left and Top.
                Canvas.SetLeft(lab, Canvas.GetLeft(rect));
                Canvas.SetTop(lab, Canvas.GetTop(rect));
                canvas.Children.Add(lab);
            }

            // If this changes the combo's index, cbox_layout_SelectionChanged sets
            // cur_view_page.id and reloads cur_view_page.
            cbox_layout.SelectedIndex = view_entry.id;
        }

        /// <summary>
        /// Closes the preview popup and stops its playback.
        /// </summary>
        private void img_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            win_popup.IsOpen = false;
            if (cam_media != null)
            {
                cam_media.stop();
            }
        }

        /// <summary>
        /// On the first call it builds a popup with a 320x240 video element inside a 1-pixel gray
        /// border and a close icon at the top right; later calls reuse the popup and only switch
        /// its stream to camera_id. Either way the popup is opened and playback starts.
        /// </summary>
        private void create_cam_preview_window(int id, int nvr_id, int camera_id, bool is_create)
        {
            if (is_create == true)
            {
                win_popup = new Popup();
                cam_media = new VideoMediaElementCore.MediaElementCore(id);
                // 320 plus the 1-pixel margin on each side of cam_media.
                win_popup.Width = 320 + 2;
                win_popup.Height = 240 + 2;

                Canvas svideo_canvas = new Canvas();
                svideo_canvas.Background = new SolidColorBrush(Colors.Gray);
                win_popup.Child = svideo_canvas;

                svideo_canvas.Children.Add(cam_media);
                cam_media.Margin = new Thickness(1, 1, 1, 1);
                cam_media.set_size(320, 240);

                Image close_img = new Image();
                BitmapImage close_bmpi = new BitmapImage(new Uri("pack://application:,,,/map_images/Close.png", UriKind.RelativeOrAbsolute));
                close_img.Source = close_bmpi;
                svideo_canvas.Children.Add(close_img);
                Canvas.SetRight(close_img, 5);
                Canvas.SetTop(close_img, 5);

                // The popup opens above the canvas.
                win_popup.PlacementTarget = canvas;
                win_popup.Placement = PlacementMode.Top;
                close_img.MouseDown += new MouseButtonEventHandler(img_close_MouseDown);

                cam_media.set_source(id, this.nvr_ip, streaming_port, camera_id, 1, 0, 1);
            }
            else
            {
                cam_media.change_source(id, this.nvr_ip, streaming_port, camera_id, 1, 0, 1);
            }
            win_popup.IsOpen = true;
            cam_media.play();
        }

        /// <summary>
        /// Builds the preview popup on first use and reuses it afterwards.
        /// </summary>
        private void popup_cam_preview_window(int nvr_id, int camera_id)
        {
            if (win_popup == null)
            {
                create_cam_preview_window(129, nvr_id, camera_id, true);
            }
            else
            {
                create_cam_preview_window(129, nvr_id, camera_id, false);
            }
        }

        /// <summary>
        /// A press on a label arms a possible drag; a double click opens a live preview of that
        /// cell's camera.
        /// </summary>
        private void lab_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LAB_DRAG_BEGIN = true;

            // ClickCount 2 is the second press of a double click; the first press has already set
            // LAB_DRAG_BEGIN.
            if (e.ClickCount == 2)
            {
                Label lab = sender as Label;
                int idx = -1;

                // idx receives the position in cur_view_page.area_list of the entry whose
                // rectangle lies under the label.
                if (get_canvas_rectangle(lab, ref idx) == null)
                {
                    return;
                }

                int nvr_id = cur_view_page.area_list[idx].nvr_id;
                int camera_id = cur_view_page.area_list[idx].camera_id;

                popup_cam_preview_window(nvr_id, camera_id);
            }
        }

        private void lab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (LAB_DRAG_BEGIN == true)
            {
                LAB_DRAG_BEGIN = false;
            }
        }

        /// <summary>
        /// Drags a label to another cell. If canvas_Drop recorded a destination label, this label
        /// takes that cell's former camera, so the two cells swap. Otherwise the source cell is
        /// removed, unless the drag ended after leaving a target, which turns a drop on an empty
        /// cell into a move.
        /// </summary>
        private void lab_MouseMove(object sender, MouseEventArgs e)
        {
            Label lab = sender as Label;

            if (LAB_DRAG_BEGIN == false)
            {
                return;
            }

            if (lab != null && e.LeftButton == MouseButtonState.Pressed)
            {
                int idx = -1;
                
                if (get_canvas_rectangle(lab, ref idx) == null)
                {
                    return;
                }

                int nvr_id = cur_view_page.area_list[idx].nvr_id;
                int camera_id = cur_view_page.area_list[idx].camera_id;


                DataObject dragData = new DataObject();
                // DeviceType is set so canvas_DragOver and canvas_Drop accept the data.
                dragData.SetData("DeviceType", "NVR");
                dragData.SetData("NVR_ID", nvr_id.ToString());
                dragData.SetData("CAMERA_ID", camera_id.ToString());

                DragDrop.DoDragDrop(lab, dragData, System.Windows.DragDropEffects.Move | System.Windows.DragDropEffects.Copy);
                if (drag_dest_lab != null)
                {
                    // The dragged cell takes the camera the target had before the drop, completing
                    // the swap begun in canvas_Drop.
                    cur_view_page.area_list[idx].nvr_id = drag_dest_nvrid;
                    cur_view_page.area_list[idx].camera_id = drag_dest_camid;

                    TextBlock txt = lab.Content as TextBlock;
                    if (cams != null && drag_dest_camid >= 0 && drag_dest_camid < cams.Count)
                        txt.Text = cams[drag_dest_camid].name;
                    else
                        txt.Text = "Camera" + (drag_dest_camid + 1).ToString();
                    txt.ToolTip = txt.Text;
                }
                else
                {
                    if (DRAG_CANCEL == false)
                    {
                        // A drop on an empty cell appended its entry at the end of area_list, so
                        // idx still points at the source entry.
                        cur_view_page.area_list.RemoveAt(idx);
                        canvas.Children.Remove(lab);
                    }
                }
                // Cleared so the next drag starts with no destination.
                drag_dest_lab = null;
                LAB_DRAG_BEGIN = false;
            }
        }

        /// <summary>
        /// Applies the chosen layout to the current page and redraws it. Areas beyond the new
        /// layout's cells stay in area_list but get no rectangle or label until apply trims them.
        /// </summary>
        private void cbox_layout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is the id string from layout_type.
            int idx = Layout.get_layout_idx(cbox_layout.SelectedValue as string);
            if (idx == -1)
            {
                return;
            }

            // With no current page, as after a reset, a layout choice only changes the combo.
            if (cur_view_page == null)
            {
                return;
            }

            cur_view_page.id = idx;
            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Draws the page's layout, binds each area to the rectangle at its area_idx, then adds the
        /// labels. The steps must run in this order because draw replaces every rectangle.
        /// </summary>
        private void ui_load_view_page(ViewPage page)
        {
            if (page == null)
            {
                return;
            }

            Layout.draw(canvas, page.id);

            if (page.area_list == null)
            {
                return;
            }

            for (int i = 0; i < page.area_list.Count; i++)
            {
                // The rectangles were just replaced by draw, so each area's reference is renewed;
                // an area_idx beyond the layout gets null.
                page.area_list[i].area = get_canvas_rectangle_by_index(page.area_list[i].area_idx);
            }

            draw_view_entry(page);
        }

        /// <summary>
        /// Position of a rectangle among the canvas's Rectangle children only, skipping labels.
        /// Because draw adds the rectangles in layout order, this equals the cell's position in the
        /// layout; -1 when not found.
        /// </summary>
        private int get_canvas_rectangle_index(Rectangle area)
        {
            int idx = 0;

            foreach (UIElement element in canvas.Children)
            {
                if (element is Rectangle)
                {
                    Rectangle rect_area = element as Rectangle;
                    if (area == rect_area)
                    {
                        return idx;
                    }
                    idx++;
                }
            }

            return -1;
        }

        /// <summary>
        /// The reverse of get_canvas_rectangle_index: returns the index-th Rectangle child, or null
        /// when the layout has fewer cells, as with index 4 on a 2x2 layout.
        /// </summary>
        private Rectangle get_canvas_rectangle_by_index(int index)
        {
            int idx = 0;

            foreach (UIElement element in canvas.Children)
            {
                if (element is Rectangle)
                {
                    Rectangle rect_area = element as Rectangle;
                    if (idx == index)
                    {
                        return rect_area;
                    }
                    idx++;
                }
            }

            return null;
        }

        /// <summary>
        /// Cell sizes come from ActualWidth and ActualHeight, so a resize redraws the layout and
        /// rebinds the areas and labels to the new rectangles.
        /// </summary>
        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int idx = Layout.get_layout_idx(cbox_layout.SelectedValue as string);
            if (idx == -1)
            {
                return;
            }

            Layout.draw(canvas, idx);

            if (cur_view_page == null)
            {
                return;
            }

            if (cur_view_page.area_list == null)
            {
                return;
            }

            for (int i = 0; i < cur_view_page.area_list.Count; i++)
            {
                cur_view_page.area_list[i].area = get_canvas_rectangle_by_index(cur_view_page.area_list[i].area_idx);
            }

            draw_view_entry(cur_view_page);
        }

        /// <summary>
        /// Finds the area whose rectangle shares the label's Left and Top and returns that
        /// rectangle, writing the entry's list position to area_idx. Returns null when nothing
        /// matches or no page is loaded.
        /// </summary>
        private Rectangle get_canvas_rectangle(Label lab, ref int area_idx)
        {
            if (cur_view_page == null)
            {
                return null;
            }

            if (cur_view_page.area_list == null)
            {
                return null;
            }

            if (lab == null)
            {
                return null;
            }

            // cnt counts every entry, including those without a rectangle, so it is the position
            // in area_list.
            int cnt = 0;

            foreach (ViewPage.AreaEntry entry in cur_view_page.area_list)
            {
                if (entry.area == null)
                {
                    cnt++;
                    continue;
                }

                // An exact double comparison matches because labels are placed with the
                // rectangle's own Left and Top values.
                if (Canvas.GetLeft(lab) == Canvas.GetLeft(entry.area) &&
                   Canvas.GetTop(lab) == Canvas.GetTop(entry.area))
                {
                    area_idx = cnt;
                    return entry.area;
                }
                cnt++;
            }

            return null;
        }

        /// <summary>
        /// Returns the first area entry for layout cell rect_idx, or null when that cell is empty
        /// or the page has no area list.
        /// </summary>
        private ViewPage.AreaEntry check_rect_in_page_area_list(ViewPage page, int rect_idx)
        {
            if(page.area_list == null)
            {
                return null;
            }

            foreach (ViewPage.AreaEntry entry in page.area_list)
            {
                if (entry.area_idx == rect_idx)
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills consecutive cells of one page with permitted cameras, starting at cell rect_idx
        /// and at the ch_idx-th permitted camera, and reuses any entry already on a cell. Returns
        /// the next camera position. With a 2x2 page, rect_idx 1, ch_idx 0 and six permitted
        /// cameras, cells 1 to 3 get the first three cameras and 3 is returned.
        /// </summary>
        private int drag_overwrite_areas_data(int rect_idx, int ch_idx, ViewPage page, int nvr_cam_num)
        {
            ViewPage.AreaEntry area;
            int id = rect_idx;
            bool new_entry;

            if (page.area_list == null)
            {
                page.area_list = new List<ViewPage.AreaEntry>();
            }

            // The cell count of this page's own layout, which can differ from the combo's choice
            // on other pages.
            int cnt = Layout.view_list[page.id].rect.Count();
            for (int i = 0; i < cnt; i++)
            {
                area = this.check_rect_in_page_area_list(page, id);
                new_entry = false;

                if (area == null)
                {
                    area = new ViewPage.AreaEntry();
                    new_entry = true;
                }

                // Stops once every permitted camera is placed; an entry created just above is then
                // dropped without being added.
                if (ch_idx >= nvr_cam_num)
                {
                    break;
                }

                area.area_idx = id;
                area.nvr_id = this.drag_nvrid;
                // ch_idx counts permitted cameras; get_nvr_auth_cams_id turns it into a camera
                // number.
                area.camera_id = get_nvr_auth_cams_id(ch_idx);

                if (new_entry == true)
                {
                    page.area_list.Add(area);
                }

                id++;
                ch_idx++;
                // Stops at the page's last cell; the caller continues on the next page from cell
                // 0.
                if (id >= cnt)
                {
                    break;
                }
            }

            return ch_idx;
        }

        /// <summary>
        /// Counts the cameras the current user may see: the set bits among the first cam_num
        /// positions of dev_list_0 and dev_list_1.
        /// </summary>
        private int get_nvr_auth_cams()
        {
            int cam_num = 0;

            for (int i = 0; i < this.cam_num; i++)
            {
                uint list = (i < 32) ? setupui_globals.cur_user.dev_list_0 : setupui_globals.cur_user.dev_list_1;
                int idx = (i < 32) ? i : (i - 32);

                if ((list & (1 << idx)) != 0)
                {
                    cam_num++;
                }
            }

            return cam_num;
        }

        /// <summary>
        /// Camera number of the idx-th permitted camera, counting from 0, or -1 when there are
        /// fewer. If dev_list_0 has bits 0, 2 and 5 set, idx 1 gives 2.
        /// </summary>
        private int get_nvr_auth_cams_id(int idx)
        {
            int cnt = 0;

            for (int i = 0; i < this.cam_num; i++)
            {
                uint list = (i < 32) ? setupui_globals.cur_user.dev_list_0 : setupui_globals.cur_user.dev_list_1;
                int id = (i < 32) ? i : (i - 32);

                if ((list & (1 << id)) != 0)
                {
                    if (cnt == idx)
                    {
                        return i;
                    }
                    cnt++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Expands a whole-recorder drop. From cell rect_idx of the current page onward it fills
        /// cells with every permitted camera in order, moving on to later pages and appending new
        /// pages in the combo's layout when the view runs out.
        /// </summary>
        private void drag_nvr_to_areas(int rect_idx)
        {
            /* overwrite areas with NVR's cameras starting from 'idx' */
            System.Console.WriteLine("drag_nvr_to_areas : rect_idx={0} nvr_id={1}", rect_idx, drag_nvrid);

            // Filling starts on the page being shown, not on the first page.
            int page_id = this.cur_page_no;
            int ch_idx = 0;
            int nvr_cam_num = this.get_nvr_auth_cams();
            ViewPage page = this.cur_view_page;

            // A do-while visits at least one page even when no camera is permitted; with none,
            // drag_overwrite_areas_data returns 0 at once and the loop ends.
            do
            {
                if (page_id >= this.cur_viewcfg.page.Count())
                {   /* Add a new page */
                    page = new ViewPage();
                    page.id = cbox_layout.SelectedIndex;
                    this.cur_viewcfg.page.Add(page);

                    // Only the page count label changes; the canvas stays on the current page.
                    lab_page_num.Content = this.cur_viewcfg.page.Count().ToString();
                }
                else
                {
                    page = this.cur_viewcfg.page[page_id];
                }

                ch_idx = this.drag_overwrite_areas_data(rect_idx, ch_idx, page, nvr_cam_num);

                page_id++;
                // Later pages are filled from their first cell.
                rect_idx = 0;
            } while (ch_idx < nvr_cam_num);
            
            // Only cur_view_page is redrawn with its new cameras; filled later pages show when the
            // user moves to them.
            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Highlights the target cell in red when a drag enters it, whether the event comes from an
        /// empty rectangle or from the text of a label over one, and clears DRAG_CANCEL.
        /// </summary>
        private void canvas_DragEnter(object sender, DragEventArgs e)
        {
            Rectangle obj = e.OriginalSource as Rectangle;

            if (obj != null)
            {
                obj.Stroke = new SolidColorBrush(Colors.Red);
                obj.StrokeThickness = 1;

                if (DRAG_CANCEL == true)
                {
                    DRAG_CANCEL = false;
                }
            }
            else
            {
                TextBlock tbox = e.OriginalSource as TextBlock;
                if (tbox != null)
                {
                    Label lab = tbox.Parent as Label;
                    int idx = -1;

                    Rectangle rect = get_canvas_rectangle(lab, ref idx);
                    if (rect == null)
                    {
                        return;
                    }
                    rect.Stroke = new SolidColorBrush(Colors.Red);
                    rect.StrokeThickness = 1;

                    if (DRAG_CANCEL == true)
                    {
                        DRAG_CANCEL = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a drop on a cell; the body runs only with a Canvas as sender and data carrying
        /// DeviceType. A drop on an empty rectangle creates a label and an area entry, and a drop
        /// on a label's text rewrites that area's camera and records its old camera for a label
        /// swap. A whole-recorder drop (camera -1) then expands through drag_nvr_to_areas from the
        /// target cell.
        /// </summary>
        private void canvas_Drop(object sender, DragEventArgs e)
        {
            if ((sender is Canvas) && (e.Data.GetDataPresent("DeviceType")))
            {
                String nvr_id = e.Data.GetData("NVR_ID") as string;
                String camera_id = e.Data.GetData("CAMERA_ID") as string;
                // The ids travel as strings, set by node_MouseMove and lab_MouseMove.
                int nvr = Convert.ToInt32(nvr_id);
                int camera = Convert.ToInt32(camera_id);

                if (camera == -1)
                {
                    // drag_nvrid must be set before drag_nvr_to_areas runs, because
                    // drag_overwrite_areas_data writes it into each area.
                    drag_nvrid = nvr;
                }

                System.Console.WriteLine("nvr_id={0} camera_id={1}", nvr, camera);

                Rectangle obj = e.OriginalSource as Rectangle;
                int idx = -1;

                if (obj == null)
                {
                    TextBlock tbox = e.OriginalSource as TextBlock;
                    if (tbox != null)
                    {
                        Label lab = tbox.Parent as Label;
                        int area_idx = -1;
                        Rectangle rect = get_canvas_rectangle(lab, ref area_idx);
                        if (rect != null)
                        {
                            rect.Stroke = new SolidColorBrush(Colors.Black);
                            rect.StrokeThickness = 0.5;
                            // idx is the layout cell position and is used as the starting cell for
                            // a whole-recorder drop; area_idx is the entry's position in
                            // area_list.
                            idx = get_canvas_rectangle_index(rect);
                        }

                        if (cams != null && camera != -1 && camera < cams.Count)
                            tbox.Text = cams[camera].name;
                        else
                            tbox.Text = "Camera" + (camera + 1).ToString();
                        tbox.ToolTip = tbox.Text;

                        if (area_idx != -1)
                        {
                            drag_dest_nvrid = cur_view_page.area_list[area_idx].nvr_id;
                            drag_dest_camid = cur_view_page.area_list[area_idx].camera_id;
                            // Only a label-to-label drag sets drag_dest_lab; a tree drop onto a
                            // label just replaces the camera.
                            if (DRAG_FROM_TREE == false)
                            {
                                drag_dest_lab = lab;
                            }
                            if (drag_dest_lab != null) System.Console.WriteLine("===========> drag_dest_lab != null.....");
                            System.Console.WriteLine("======> DRAG_FROM_TREE={0}", DRAG_FROM_TREE);
                            // The target area now holds the dropped camera; for a swap, the
                            // dragged label's area is updated afterwards in lab_MouseMove.
                            cur_view_page.area_list[area_idx].nvr_id = nvr;
                            cur_view_page.area_list[area_idx].camera_id = camera;
                        }
                    }
                }
                else
                {
                    obj.Stroke = new SolidColorBrush(Colors.Black);
                    obj.StrokeThickness = 0.5;
                    Label lab = new Label();
                    lab.Width = obj.Width;
                    lab.Height = obj.Height;
                    lab.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    lab.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    TextBlock tbox = new TextBlock();

                    if (cams != null && camera >= 0 && camera < cams.Count)
                        tbox.Text = cams[camera].name;
                    else
                        tbox.Text = "Camera" + (camera + 1).ToString();
                    tbox.ToolTip = tbox.Text;
                    tbox.TextTrimming = TextTrimming.WordEllipsis;

                    lab.Content = tbox;
                    lab.AllowDrop = true;
                    lab.DragEnter += new DragEventHandler(canvas_DragEnter);
                    lab.DragLeave += new DragEventHandler(canvas_DragLeave);
                    lab.Drop += new DragEventHandler(canvas_Drop);
                    lab.DragOver += new DragEventHandler(canvas_DragOver);
                    lab.MouseMove += new MouseEventHandler(lab_MouseMove);
                    lab.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonDown);
                    lab.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(lab_PreviewMouseLeftButtonUp);
                    lab.GiveFeedback += new GiveFeedbackEventHandler(node_GiveFeedback);

                    Canvas.SetLeft(lab, Canvas.GetLeft(obj));
                    Canvas.SetTop(lab, Canvas.GetTop(obj));
                    canvas.Children.Add(lab);

                    ViewPage.AreaEntry entry = new ViewPage.AreaEntry();
                    entry.area = obj;
                    // The new entry's cell index comes from the rectangle's order among the canvas
                    // rectangles.
                    entry.area_idx = get_canvas_rectangle_index(obj);
                    idx = entry.area_idx;
                    entry.nvr_id = nvr;
                    entry.camera_id = camera;

                    if (cur_view_page.area_list == null)
                    {
                        cur_view_page.area_list = new List<ViewPage.AreaEntry>();
                    }
                    cur_view_page.area_list.Add(entry);
                }

                // A whole-recorder drop fills from the target cell onward; the label just placed
                // is rebuilt by the redraw at the end of drag_nvr_to_areas.
                if ((camera == -1) && (idx >= 0))
                {
                    drag_nvr_to_areas(idx);
                }
            }
        }

        /// <summary>
        /// Restores the normal stroke on the cell being left and sets DRAG_CANCEL; a DragEnter on
        /// another cell clears it again.
        /// </summary>
        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
            Rectangle obj = e.OriginalSource as Rectangle;
            DRAG_CANCEL = true;

            if (obj != null)
            {
                obj.Stroke = new SolidColorBrush(Colors.Black);
                obj.StrokeThickness = 0.5;
            }
            else
            {
                TextBlock tbox = e.OriginalSource as TextBlock;
                if (tbox != null)
                {
                    Label lab = tbox.Parent as Label;
                    int idx = -1;

                    Rectangle rect = get_canvas_rectangle(lab, ref idx);
                    if (rect == null)
                    {
                        return;
                    }
                    rect.Stroke = new SolidColorBrush(Colors.Black);
                    rect.StrokeThickness = 0.5;
                }
            }
        }

        /// <summary>
        /// Drags carrying plain text or the DeviceType format, which drags from the tree and from
        /// labels set, are allowed.
        /// </summary>
        private void canvas_DragOver(object sender, DragEventArgs e)
        {
            // Effects start at None, so drags carrying neither format are refused.
            e.Effects = System.Windows.DragDropEffects.None;
            if (e.Data.GetDataPresent("DeviceType") || e.Data.GetDataPresent(System.Windows.DataFormats.StringFormat))
            {
                string s = e.Data.GetData(System.Windows.DataFormats.StringFormat) as string;
                e.Effects = System.Windows.DragDropEffects.Move | System.Windows.DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Steps back one page, clamped to the first and last pages, loads it and updates both page
        /// labels. The back button is disabled on the first page.
        /// </summary>
        private void btn_prev_page_Click(object sender, RoutedEventArgs e)
        {
            this.cur_page_no--;
            if (cur_page_no < 0)
            {
                cur_page_no = 0;
            }

            if (this.cur_page_no >= this.cur_viewcfg.page.Count())
            {
                this.cur_page_no = this.cur_viewcfg.page.Count() - 1;
            }

            this.cur_view_page = this.cur_viewcfg.page[this.cur_page_no];

            ui_load_view_page(cur_view_page);

            lab_cur_page.Content = (this.cur_page_no + 1).ToString();
            this.lab_page_num.Content = this.cur_viewcfg.page.Count.ToString();
            this.btn_prev_page.IsEnabled = (this.cur_page_no == 0) ? false : true;
        }

        /// <summary>
        /// Steps forward one page. Past the last page it appends a new empty page in the combo's
        /// current layout, so moving forward can grow the view; empty pages are dropped again on
        /// apply.
        /// </summary>
        private void btn_next_page_Click(object sender, RoutedEventArgs e)
        {
            this.btn_prev_page.IsEnabled = true;

            cur_page_no++;

            if (this.cur_page_no < this.cur_viewcfg.page.Count())
            {
                this.cur_view_page = this.cur_viewcfg.page[this.cur_page_no];
            }
            else
            {   /* Add a new page */
                cur_view_page = new ViewPage();
                cur_view_page.id = cbox_layout.SelectedIndex;
                this.cur_viewcfg.page.Add(cur_view_page);
            }
            
            ui_load_view_page(cur_view_page);
            lab_cur_page.Content = (this.cur_page_no + 1).ToString();
            this.lab_page_num.Content = this.cur_viewcfg.page.Count.ToString();
        }

        /// <summary>
        /// Removes every camera from the current page and redraws it; the page itself stays.
        /// </summary>
        private void btn_layout_clear_Click(object sender, RoutedEventArgs e)
        {
            if ((this.cur_view_page == null) || (this.cur_view_page.area_list == null))
            {
                return;
            }

            cur_view_page.area_list.Clear();
            ui_load_view_page(cur_view_page);
        }

        /// <summary>
        /// Removes all pages; btn_add_Click then replaces cur_viewcfg with a fresh single-page 4x4
        /// view and clears the list selection, so a later apply saves it as a new view.
        /// </summary>
        private void btn_layout_clear_all_Click(object sender, RoutedEventArgs e)
        {
            if ((this.cur_view_page == null) || (cur_viewcfg.page == null))
            {
                return;
            }

            cur_viewcfg.page.Clear();
            btn_add_Click(sender, e);
            // btn_add_Click has already drawn the empty layout; this call draws it again for the
            // new cur_view_page.
            ui_load_view_page(cur_view_page);
        }
    }
}
