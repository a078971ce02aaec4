/*
 * Shows a page of video tiles in a WPF grid. Each tile is a Canvas holding one MediaElementCore;
 * init_core_elements creates them once, at the page maximum, and init_grid_view adds them to
 * topgrid, which the constructors do in that order after loading the shared status images. The
 * set_view overloads choose a layout (a square or 4x3 grid, or a 1+N layout with one large tile),
 * position and show the page canvases, and point each core at a live or recorded source;
 * set_grid_view can first put empty placeholder canvases into slots whose camera is -1. Playback,
 * seek, audio, focus and display settings fan out from here to the cores. The cores call back for
 * zoom clicks, alarms, play time, snapshots and mouse-up, and some of these calls are passed to
 * the UI thread through the Dispatcher before reaching the host's delegates. A background thread
 * started by the plain-grid multi-server live view re-sends every tile's source once per
 * reconn_time, until check_alive_id changes or Quit is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Data;
using VideoMediaElementCore;

namespace LanriVik
{
    public sealed partial class MediaElement : UserControl
    {
        /// <summary>
        /// Called with the latest positive play time a core reported; set_update_playtime_cb
        /// installs it, and top_update_play_info_cb invokes it on the UI thread.
        /// </summary>
        public delegate void UpdatePlayInfoCB(long time);
        public delegate void ControlPTZCB(int camId, int direction);
        /// <summary>
        /// Receives the snapshot fields exactly as the core reported them; core_snapshot_cb moves
        /// the call onto the UI thread before top_snapshot_cb invokes it.
        /// </summary>
        public delegate void SnapShotCB(int camId, string label, string time, byte[] img_data, int size, int ww, int hh, int fmt);
        /// <summary>
        /// Called with no arguments when a right-scale click leaves full-screen mode;
        /// core_rscale_cb resets fullscrMode and fullscrModeViewChg before calling it.
        /// </summary>
        public delegate void NormalResolutionCB();
        /// <summary>
        /// Length of core, canvass, cvpage and cvnull, fixed by the constructor. The per-tile loops
        /// run to this bound, and only slots below viewMode are made visible.
        /// </summary>
        private int maxCamsPerPage = 16;
        private bool isLoad = false;
        private bool isQuit = false;
        /// <summary>
        /// 1 after set_fullscr; 0 after set_normalscr or after core_rscale_cb leaves full screen.
        /// </summary>
        private int fullscrMode = 0;
        /// <summary>
        /// Net count of enlarge steps taken while fullscrMode is 1. core_lscale_cb adds one for
        /// each enlarge and subtracts one for each return to the plain grid, and core_rscale_cb
        /// subtracts one for each shrink. core_rscale_cb leaves full screen when a right click
        /// arrives while this is zero or below.
        /// </summary>
        private int fullscrModeViewChg = 0;
        private VideoMode videoMode;
        /// <summary>
        /// Either a tile count for a plain grid (4, 9, 12, 16, 25, 36, 49, 64) or a code for a 1+N
        /// layout: 21, 31, 51, 71 and 121 show 3, 4, 6, 8 and 13 tiles. seek_stream and play_stream
        /// turn those codes back into tile counts.
        /// </summary>
        private int viewMode = 1;
        /// <summary>
        /// Only entry 0 is read, by the single-server set_view overloads and set_view_old;
        /// set_server fills it.
        /// </summary>
        private ServerInfo[] server = new ServerInfo[1];
        /// <summary>
        /// Pixels subtracted from each side of a canvas in canvas_size_changed; set_border also
        /// passes the value to every core.
        /// </summary>
        private int border = 2;
        private int dropFrame = 0;
        private int sourceType = 0;
        /// <summary>
        /// Last value given to set_deinterlace_mode; play_stream sends it to each core again right
        /// after play().
        /// </summary>
        private int do_deinterlace = 0;
        /// <summary>
        /// Audio mode given by set_audio. Only the cores of the focused canvas play with it;
        /// cv_left_mouse_up and set_focus pass it to the newly selected tile, and every other core
        /// gets 0.
        /// </summary>
        private int playAudio = 0;
        private Color unUseCC = Colors.Black;
        private Color normalCC = Colors.Silver;
        private Color focusCC = Colors.LimeGreen;
        private Color alarmCC = Colors.Red;

        /// <summary>
        /// core[i] is the only child of canvass[i]. The 1+N swap in core_lscale_cb exchanges the
        /// entries of core, cvpage and canvass together, so that this pairing still holds
        /// afterwards.
        /// </summary>
        private MediaElementCore[] core;
        private Canvas[] canvass;
        /// <summary>
        /// cvpage[i] is the canvas shown in page slot i: normally canvass[i], or a cvnull
        /// placeholder after set_grid_view. Entries past viewMode keep whatever they were last
        /// given, which stop_unuse_stream relies on.
        /// </summary>
        private Canvas[] cvpage;
        /// <summary>
        /// One empty, black, non-hit-testable canvas per page slot, used where a camlist entry is
        /// -1; none of them ever holds a core.
        /// </summary>
        private Canvas[] cvnull;
        /// <summary>
        /// Position in topgrid.Children of the selected canvas, not an index into core or canvass.
        /// cv_left_mouse_up and set_focus write it; focused_canvas, core_alarm_style_cb and
        /// top_left_mouse_up read it.
        /// </summary>
        private int focusIdx = 0;

        /// <summary>
        /// Relative paths. load_core_bitmaps appends each one both to the server's HTTP address and
        /// to the directory of the executing assembly.
        /// </summary>
        private string nosignalImgFile = "/images/nosignal.png";
        private string connectingImgFile = "/images/connecting.png";
        private string noVideoImgFile = "/images/novideo.png";
        private string noUseImgFile = "/images/nouse.png";
        private string recoffImgFile = "/images/rec_off.png";
        private string recingImgFile = "/images/rec_ing.png";
        private string motingImgFile = "/images/mot_ing.png";

        /// <summary>
        /// Playback state and speed last given to set_playback_cmd; they are stored here and
        /// forwarded to every core.
        /// </summary>
        private int playState = 0;
        private int playSpeed = 0;
        private double playSpeedD = 0;
        /// <summary>
        /// Latest positive time seen by core_update_playtime_cb.
        /// </summary>
        private long playTime = 0;
        /// <summary>
        /// Stream choice used by the playback set_view and set_source overloads; set_use_2nd_stream
        /// and set_playback_stream set it.
        /// </summary>
        private int playUse2ndStream = 0;
        public UpdatePlayInfoCB updatePlayinfoCb;
        public ControlPTZCB controlPTZCb;
        public SnapShotCB snapshotcb;
        public NormalResolutionCB normalResolutionCb;

        /// <summary>
        /// Raised through cv_mouse_up with the address and camera id a core reports on mouse-up.
        /// </summary>
        public event MouseUpEventHandler MouseUpHandler;
        public delegate void MouseUpEventHandler(string addr, int camid);
        private string customVendor = string.Empty;
        private string serverAddr = string.Empty;
        private int httpPort = 0;
        /// <summary>
        /// Seconds between forced reconnects in the multi-server live view: 3600, so once an hour.
        /// </summary>
        private int reconn_time = 3600;
        /// <summary>
        /// Generation counter for the reconnect thread. Every set_view overload except set_view_old
        /// increments it, and a running reconnect loop exits once the counter differs from the
        /// value the loop captured.
        /// </summary>
        private int check_alive_id = 0;

        /// <summary>
        /// The order matters: load_core_bitmaps reads ResourceGlobal; init_core_elements creates
        /// the cores and canvases that init_grid_view adds to topgrid; assign_grid_view then sizes
        /// the grid for viewMode, which starts at 1, so all canvases first share one cell. This
        /// overload leaves ResourceGlobal's server address and port unchanged, so the images come
        /// from any server an earlier instance set.
        /// </summary>
        public MediaElement(int maxCamsPerPage, int sourceType)
        {
            this.maxCamsPerPage = maxCamsPerPage;
            this.sourceType = sourceType;
            InitializeComponent();
            load_core_bitmaps();
            init_core_elements();
            init_grid_view();
            // Removing the handler before adding it leaves exactly one subscription. The same
            // -=/+= pair is used for every handler in this class, so repeated layout calls never
            // stack handlers.
            Unloaded -= new RoutedEventHandler(unload);
            Unloaded += new RoutedEventHandler(unload);
            assign_grid_view();
        }

        /// <summary>
        /// Sets the shared ResourceGlobal address and port before load_core_bitmaps runs, so when
        /// httpPort is not 0 the status images are looked up on this server first.
        /// </summary>
        public MediaElement(int maxCamsPerPage, int sourceType, string customvendor, string serverAddr, int httpPort)
        {
            this.maxCamsPerPage = maxCamsPerPage;
            this.sourceType = sourceType;
            customVendor = customvendor;
            this.serverAddr = serverAddr;
            this.httpPort = httpPort;
            ResourceGlobal.Instance.ServerAddr = this.serverAddr;
            ResourceGlobal.Instance.HttpPort = this.httpPort;
            InitializeComponent();
            load_core_bitmaps();
            init_core_elements();
            init_grid_view();
            Unloaded -= new RoutedEventHandler(unload);
            Unloaded += new RoutedEventHandler(unload);
            assign_grid_view();
        }

        /// <summary>
        /// Frees every core's resources, then rebuilds only the row and column definitions for
        /// mode. The canvases keep their old positions until a set_view call places them.
        /// </summary>
        public void set_view_mode(int mode)
        {
            // Every core is freed, including those of slots hidden in the current view.
            foreach (MediaElementCore core in this.core)
            {
                core.free_resource();
            }

            this.viewMode = mode;
            assign_grid_view();
        }

        /// <summary>
        /// Points every page slot back at its own video canvas and hides all placeholders, undoing
        /// a set_grid_view substitution. init_core_elements must already have filled the arrays.
        /// </summary>
        public void init_view()
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                cvpage[i] = canvass[i];
                cvnull[i].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Single-server live layout for plain grids; each core gets server[0]'s address and port,
        /// which set_server fills. camlist needs at least min(view, maxCamsPerPage) entries.
        /// Example: view 12 gives 4 columns by 3 rows, and tile 7 lands in column 7 % 4 = 3, row 7
        /// / 4 = 1.
        /// </summary>
        public void set_view(int view, int[] camlist, string ip, int port)
        {
            Console.WriteLine("Element set_view single live mode view = {0}", view);
            // Ends any reconnect loop started by an earlier multi-server live view.
            check_alive_id++;
            sourceType = 0;
            int i = 0, ncol = 1, nrow = 1;
            byte use_2nd_stream = 0;
            viewMode = view;
            // Views of 9 tiles or more ask for the second stream; 4 and any unlisted view keep 0.
            // An unlisted view such as 1 leaves ncol and nrow at 1, so a single cell holds the
            // tile.
            switch (viewMode)
            {
                case 64:
                    nrow = ncol = 8;
                    use_2nd_stream = 1;
                    break;
                case 16:
                    nrow = ncol = 4;
                    use_2nd_stream = 1;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    use_2nd_stream = 1;
                    break;
                case 9:
                    nrow = ncol = 3;
                    use_2nd_stream = 1;
                    break;
                case 4:
                    nrow = ncol = 2;
                    break;
            }

            // Every core is first given camera -1 on the server before the layout changes; the
            // loop below then gives the visible tiles their real cameras from camlist.
            for (i = 0; i < maxCamsPerPage; i++)
            {
                core[i].change_source(sourceType, server[0].addr, server[0].port, -1, 0, use_2nd_stream, 1);
            }

            // Equal star rows and columns split topgrid evenly. The page canvases stay children of
            // topgrid and are only moved, shown or hidden.
            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();

            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }

            for (i = 0; i < maxCamsPerPage; i++)
            {
                // Slots below viewMode are placed row by row and shown. The rest are hidden and
                // given camera -1 again, so they carry no stream while out of view.
                if (i < viewMode)
                {
                    Grid.SetColumn(cvpage[i], i % ncol);
                    Grid.SetRow(cvpage[i], i / ncol);
                    cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[i].Visibility = Visibility.Visible;
                    // Both mouse buttons go to cv_left_mouse_up, so a right click also selects the
                    // tile before the core handles its own scale click.
                    cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    core[i].change_source(sourceType, server[0].addr, server[0].port, camlist[i], 1, use_2nd_stream, 2);
                }
                else
                {
                    // A hidden slot still gets a change_source call, with camera -1.
                    cvpage[i].Visibility = Visibility.Hidden;
                    core[i].change_source(sourceType, server[0].addr, server[0].port, -1, 0, use_2nd_stream, 2);
                }
            }
        }

        /// <summary>
        /// Each slot i uses its own ip[i] and port[i], so camlist, ip and port need an entry for
        /// every slot shown: v_num entries for a 1+N code, viewMode entries for a plain grid.
        /// Unlike the single-server form, no core is reset with camera -1 first.
        /// </summary>
        public void set_view(int view, int[] camlist, string[] ip, int [] port)
        {
            Console.WriteLine("Element set_view multiple live mode view = {0}", view);
            sourceType = 0;
            int i = 0, ncol = 1, nrow = 1;
            int v_num = 0;
            byte use_2nd_stream = 0;
            viewMode = view;
            // v_num is how many tiles the layout shows: the view number itself for plain grids,
            // and 3, 4, 6, 8 or 13 for the codes 21, 31, 51, 71 and 121. An unlisted view keeps a
            // 1x1 grid and v_num 0.
            switch (viewMode)
            {
                case 64:
                    nrow = ncol = 8;
                    use_2nd_stream = 1;
                    v_num = 64;
                    break;
                case 49:
                    nrow = ncol = 7;
                    use_2nd_stream = 1;
                    v_num = 49;
                    break;
                case 36:
                    nrow = ncol = 6;
                    use_2nd_stream = 1;
                    v_num = 36;
                    break;
                case 25:
                    nrow = ncol = 5;
                    use_2nd_stream = 1;
                    v_num = 25;
                    break;
                case 16:
                    nrow = ncol = 4;
                    use_2nd_stream = 1;
                    v_num = 16;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    use_2nd_stream = 1;
                    v_num = 12;
                    break;
                case 9:
                    nrow = ncol = 3;
                    use_2nd_stream = 1;
                    v_num = 9;
                    break;
                case 4:
                    nrow = ncol = 2;
                    v_num = 4;
                    break;
                // 1+2 uses two columns by three rows: tile 0 covers the top 2x2 block and tiles 1
                // and 2 share the bottom row.
                case 21:
                    ncol = 2;
                    nrow = 3;
                    v_num = 3;
                    break;
                // 1+3 uses a 3x3 grid: tile 0 spans all three columns of the top two rows and
                // tiles 1 to 3 fill the bottom row.
                case 31:
                    nrow = ncol = 3;
                    v_num = 4;
                    break;
                // 1+5 uses a 3x3 grid: tile 0 covers the top-left 2x2 block, tiles 1 and 2 the
                // right column beside it, and tiles 3 to 5 the bottom row.
                case 51:
                    nrow = ncol = 3;
                    v_num = 6;
                    break;
                // 1+7 uses a 4x4 grid: tile 0 covers the top-left 3x3 block, tiles 1 to 3 the
                // right column and tiles 4 to 7 the bottom row.
                case 71:
                    nrow = ncol = 4;
                    use_2nd_stream = 1;
                    v_num = 8;
                    break;
                // 1+12 uses a 4x4 grid with tile 0 in the centre 2x2 block and twelve tiles in the
                // ring around it.
                case 121:
                    nrow = ncol = 4;
                    use_2nd_stream = 1;
                    v_num = 13;
                    break;
            }

            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();

            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }

            // The 1+N layouts place their tiles by hand, return early and start no reconnect
            // thread, so their sources are never re-sent on a timer.
            if (viewMode == 51 ||
                viewMode == 71 ||
                viewMode == 21 ||
                viewMode == 31 ||
                viewMode == 121)
            {
                // Ends any reconnect loop started by an earlier plain grid view.
                check_alive_id++;
                if (viewMode == 51)
                {
                    for (i = 0; i < maxCamsPerPage; i++)
                    {
                        if (i < v_num)
                        {
                            if (i == 0)
                            {
                                // Tile 0 always takes the large slot; core_lscale_cb later keeps
                                // index 0 pointing at whichever tile occupies it.
                                Grid.SetColumn(cvpage[i], 0 );
                                Grid.SetRow(cvpage[i], 0);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 2);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 2);
                            }
                            else if(i == 1 || i == 2)
                            {
                                Grid.SetColumn(cvpage[i], 2);
                                // Tiles 1 and 2 get rows (1-1)%2 = 0 and (2-1)%2 = 1 in column 2.
                                Grid.SetRow(cvpage[i], (i - 1) % 2);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            else
                            {
                                // Tiles 3, 4 and 5 get columns 3%3 = 0, 1 and 2 on the last row.
                                Grid.SetColumn(cvpage[i], (i % ncol));
                                Grid.SetRow(cvpage[i], nrow - 1);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            cvpage[i].Visibility = Visibility.Visible;
                            cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            // Spans are written on every visible tile, so a span left by an
                            // earlier zoom or layout does not carry over.
                            core[i].change_source(sourceType, ip[i], port[i], camlist[i], 1, use_2nd_stream, 2);
                        }
                        else
                        {
                            // Slots past v_num are hidden without any change_source call.
                            cvpage[i].Visibility = Visibility.Hidden;
                        }
                    }
                    
                    return;
                }
                else if (viewMode == 71)
                {
                    for (i = 0; i < maxCamsPerPage; i++)
                    {
                        if (i < v_num)
                        {
                            if (i == 0)
                            {
                                Grid.SetColumn(cvpage[i], 0);
                                Grid.SetRow(cvpage[i], 0);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 3);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 3);
                            }
                            else if (i == 1 || i == 2 || i == 3)
                            {
                                Grid.SetColumn(cvpage[i], 3);
                                // Tiles 1 to 3 get rows 0, 1 and 2 of column 3; the else branch
                                // sends tiles 4 to 7 to columns 4%4 = 0 through 3 on row 3.
                                Grid.SetRow(cvpage[i], (i - 1) % 3);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            else
                            {
                                Grid.SetColumn(cvpage[i], (i % ncol));
                                Grid.SetRow(cvpage[i], nrow - 1);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            cvpage[i].Visibility = Visibility.Visible;
                            cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            core[i].change_source(sourceType, ip[i], port[i], camlist[i], 1, use_2nd_stream, 2);
                        }
                        else
                        {
                            cvpage[i].Visibility = Visibility.Hidden;
                        }
                    }

                    return;
                }
                else if (viewMode == 21)
                {
                    for (i = 0; i < maxCamsPerPage; i++)
                    {
                        if (i < v_num)
                        {
                            if (i == 0)
                            {
                                Grid.SetColumn(cvpage[i], 0);
                                Grid.SetRow(cvpage[i], 0);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 2);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 2);
                            }
                            else
                            {
                                // Tiles 1 and 2 get columns (1-1)%2 = 0 and 1 of row 2.
                                Grid.SetColumn(cvpage[i], (i - 1) % 2 );
                                Grid.SetRow(cvpage[i], 2);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            } 
                            cvpage[i].Visibility = Visibility.Visible;
                            cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            core[i].change_source(sourceType, ip[i], port[i], camlist[i], 1, use_2nd_stream, 2);
                        }
                        else
                        {
                            cvpage[i].Visibility = Visibility.Hidden;
                        }
                    }

                    return;
                }
                else if (viewMode == 31)
                {
                    for (i = 0; i < maxCamsPerPage; i++)
                    {
                        if (i < v_num)
                        {
                            if (i == 0)
                            {
                                Grid.SetColumn(cvpage[i], 0);
                                Grid.SetRow(cvpage[i], 0);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 3);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 2);
                            }
                            else
                            {
                                // Tiles 1 to 3 get columns 0, 1 and 2 of row 2, under the large
                                // tile that spans three columns.
                                Grid.SetColumn(cvpage[i], (i - 1) % 3);
                                Grid.SetRow(cvpage[i], 2);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            cvpage[i].Visibility = Visibility.Visible;
                            cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            core[i].change_source(sourceType, ip[i], port[i], camlist[i], 1, use_2nd_stream, 2);
                        }
                        else
                        {
                            cvpage[i].Visibility = Visibility.Hidden;
                        }
                    }

                    return;
                }
                else
                {
                    for (i = 0; i < maxCamsPerPage; i++)
                    {
                        if (i < v_num)
                        {
                            if (i == 0)
                            {
                                // The large tile sits at row 1, column 1 and spans two cells each
                                // way, leaving a ring of twelve cells around it.
                                Grid.SetColumn(cvpage[i], 1);
                                Grid.SetRow(cvpage[i], 1);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 2);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 2);
                            }
                            else if (i < 5)
                            {
                                // Tiles 1 to 4 fill the top row at columns 0 to 3.
                                Grid.SetColumn(cvpage[i], (i - 1) % 4);
                                Grid.SetRow(cvpage[i], 0);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            else if (i < 9)
                            {
                                // Tiles 5 to 8 alternate between the outer columns: 5 goes to
                                // column 0 row 1, 6 to column 3 row 1, 7 to column 0 row 2 and 8
                                // to column 3 row 2.
                                Grid.SetColumn(cvpage[i], ((i - 1) % 2) * 3);
                                Grid.SetRow(cvpage[i], (i - 3) / 2);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            else
                            {
                                // Tiles 9 to 12 fill the bottom row at columns (9-1)%4 = 0 to 3.
                                Grid.SetColumn(cvpage[i], (i - 1) % 4);
                                Grid.SetRow(cvpage[i], nrow - 1);
                                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                            }
                            cvpage[i].Visibility = Visibility.Visible;
                            cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                            cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                            core[i].change_source(sourceType, ip[i], port[i], camlist[i], 1, use_2nd_stream, 2);
                        }
                        else
                        {
                            cvpage[i].Visibility = Visibility.Hidden;
                        }
                    }

                    return;
                }
            }

            // Plain grids place slot i at column i % ncol and row i / ncol. Slots at or past
            // viewMode are only hidden, without a change_source call.
            for (i = 0; i < maxCamsPerPage; i++)
            {
                if (i < viewMode)
                {
                    Grid.SetColumn(cvpage[i], (i % ncol));
                    Grid.SetRow(cvpage[i], (i / ncol));
                    cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[i].Visibility = Visibility.Visible;
                    cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    core[i].change_source(sourceType, ip[i], port[i], camlist[i], 1, use_2nd_stream, 2);
                    Console.WriteLine("set_view i = {0} ip = {1} port = {2} camlist = {3}", i, ip[i], port[i], camlist[i]);
                }
                else
                {
                    cvpage[i].Visibility = Visibility.Hidden;
                }
            }

            // The loop polls every 5 seconds and, once reconn_time has passed, re-sends each of
            // the first v_num sources. For a view that left v_num at 0 nothing is re-sent, but the
            // thread still runs until the generation changes or isQuit is set. IsBackground lets
            // the process exit without waiting for it.
            new System.Threading.Thread(() =>
            {

                // The generation number captured here identifies this loop. A later call to this
                // method or to another set_view overload increments check_alive_id, and this loop
                // then exits at its next check, so only the latest view keeps reconnecting.
                int cid = check_alive_id;
                // The source settings and the three arrays are copied, so later changes to the
                // fields or to the caller's arrays do not alter what this loop re-sends.
                int tsourcetype = sourceType;
                byte tuse2ndstream = use_2nd_stream;

                int[] tcamlist = (int[])camlist.Clone();
                string[] tip = (string[])ip.Clone();
                int[] tport = (int[])port.Clone();


                Console.WriteLine(String.Format("checkalive force reconnect {0} - {1} vnum {2}", cid, check_alive_id, v_num));

                // The first forced reconnect comes one reconn_time after the view was set, not at
                // once.
                DateTime nexttime = DateTime.Now.AddSeconds(reconn_time);
                do
                {
                    if (isQuit)
                        break;

                    // nexttime moves forward after each round, so reconnects come about every
                    // reconn_time seconds, plus up to one 5-second poll.
                    if (DateTime.Now > nexttime)
                    {
                        for (int n = 0; n < v_num; n++)
                        {
                            // A separate copy per pass is needed because all iterations share the
                            // for variable n; the queued lambdas run later and would otherwise all
                            // read its final value, v_num, past the last tile.
                            int ii = n;
                            // change_source is queued to the UI thread with BeginInvoke because
                            // the cores are WPF elements owned by that thread; this thread does
                            // not wait for the call to finish.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                core[ii].change_source(tsourcetype, tip[ii], tport[ii], tcamlist[ii], 1, tuse2ndstream, 2);
                            }));
                        }

                        nexttime = DateTime.Now.AddSeconds(reconn_time);
                    }

                    System.Threading.Thread.Sleep(5000);
                } while (cid == check_alive_id);

                Console.WriteLine(String.Format("checkalive force reconnect {0} - {1} quit.", cid, check_alive_id));

            })
            {
                IsBackground = true
            }.Start(); 

            check_alive_id++;
            
        }

        /// <summary>
        /// Unlike set_view, this clears topgrid.Children and re-adds only the first viewMode page
        /// canvases. The others and any placeholders leave the grid, and later walks over
        /// topgrid.Children see only the re-added ones. The last change_source argument is 1 here
        /// for both passes.
        /// </summary>
        public void set_view_old(int view, int[] camlist, string ip, int port)
        {
            Console.WriteLine("Element set_view_old live mode");
            sourceType = 0;
            int i = 0, ncol = 1, nrow = 1;
            byte use_2nd_stream = 0;
            viewMode = view;
            switch (viewMode)
            {
                case 64:
                    nrow = ncol = 8;
                    use_2nd_stream = 1;
                    break;
                case 16:
                    nrow = ncol = 4;
                    use_2nd_stream = 1;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    use_2nd_stream = 1;
                    break;
                case 9:
                    nrow = ncol = 3;
                    use_2nd_stream = 1;
                    break;
                case 4:
                    nrow = ncol = 2;
                    break;
            }

            // Every core is reset to camera -1 on server[0] before the grid is rebuilt, as in the
            // single-server set_view.
            for (i = 0; i < maxCamsPerPage; i++)
            {
                core[i].change_source(sourceType, server[0].addr, server[0].port, -1, 0, use_2nd_stream, 1);
            }

            // Removing all children here detaches any placeholders that set_grid_view had added.
            topgrid.Children.Clear();
            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();

            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }

            // camlist needs viewMode entries, and viewMode must not exceed maxCamsPerPage, since
            // the loop indexes cvpage and core up to viewMode - 1.
            for (i = 0; i < viewMode; i++)
            {
                Grid.SetColumn(cvpage[i], (i % ncol));
                Grid.SetRow(cvpage[i], (i / ncol));
                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                cvpage[i].Visibility = Visibility.Visible;
                topgrid.Children.Add(cvpage[i]);
                cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                core[i].change_source(sourceType, server[0].addr, server[0].port, camlist[i], 1, use_2nd_stream, 1);
            }

            // topgrid's own mouse-up handler is subscribed again because the children were
            // rebuilt.
            topgrid.MouseLeftButtonUp -= new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseLeftButtonUp += new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseRightButtonUp -= new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseRightButtonUp += new MouseButtonEventHandler(top_left_mouse_up);
        }

        /// <summary>
        /// Recorded-playback layout from server[0]: sourceType becomes 1, every core is reset to
        /// camera -1 with time 0, and then the visible slots get their camera and seek_time. The
        /// stored playUse2ndStream, set earlier through set_use_2nd_stream or set_playback_stream,
        /// is sent with every tile. Only the plain grid views are sized here.
        /// </summary>
        public void set_view(int view, int[] camlist, string ip, int port, long seek_time)
        {
            sourceType = 1;
            // Playback retires any live reconnect loop, as the live set_view overloads do.
            check_alive_id++;
            int i = 0, ncol = 1, nrow = 1;

            viewMode = view;
            switch (viewMode)
            {
                case 64:
                    nrow = ncol = 8;
                    break;
                case 16:
                    nrow = ncol = 4;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    break;
                case 9:
                    nrow = ncol = 3;
                    break;
                case 4:
                    nrow = ncol = 2;
                    break;
            }

            for (i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_source_l(sourceType, server[0].addr, server[0].port, -1, 0, 0, (byte)playUse2ndStream);
            }

            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();

            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }

            // Slots at or past viewMode are hidden and given camera -1 again.
            for (i = 0; i < maxCamsPerPage; i++)
            {
                if (i < viewMode)
                {
                    Grid.SetColumn(cvpage[i], (i % ncol));
                    Grid.SetRow(cvpage[i], (i / ncol));
                    cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[i].Visibility = Visibility.Visible;
                    cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    core[i].set_source_l(sourceType, server[0].addr, server[0].port, camlist[i], 0, seek_time, (byte)playUse2ndStream);
                }
                else
                {
                    cvpage[i].Visibility = Visibility.Hidden;
                    core[i].set_source_l(sourceType, server[0].addr, server[0].port, -1, 0, 0, (byte)playUse2ndStream);
                }
            }
        }

        /// <summary>
        /// Multi-server playback: slot i uses ip[i] and port[i], so the arrays need viewMode
        /// entries. Unlike the single-server form, no core is reset before the layout changes, and
        /// hidden slots are only hidden.
        /// </summary>
        public void set_view(int view, int[] camlist, string[] ip, int[] port, long seek_time)
        {
            Console.WriteLine("Element set_view play mode view {0}",view);
            check_alive_id++;
            sourceType = 1;
            int i = 0, ncol = 1, nrow = 1;

            viewMode = view;
            switch (viewMode)
            {
                case 64:
                    nrow = ncol = 8;
                    break;
                case 16:
                    nrow = ncol = 4;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    break;
                case 9:
                    nrow = ncol = 3;
                    break;
                case 4:
                    nrow = ncol = 2;
                    break;
            }

            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();
            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }

            for (i = 0; i < maxCamsPerPage; i++)
            {
                if (i < viewMode)
                {
                    Grid.SetColumn(cvpage[i], (i % ncol));
                    Grid.SetRow(cvpage[i], (i / ncol));
                    cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[i].Visibility = Visibility.Visible;
                    cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                    cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                    core[i].set_source_l(sourceType, ip[i], port[i], camlist[i], 0, seek_time, (byte)playUse2ndStream);
                }
                else
                {
                    cvpage[i].Visibility = Visibility.Hidden;
                }
            }
        }
        
        /// <summary>
        /// Sets topgrid's fixed size in device-independent units; the canvases then share it
        /// through the star rows and columns.
        /// </summary>
        public void set_size(int ww, int hh)
        {
            topgrid.Width = ww;
            topgrid.Height = hh;
        }

        /// <summary>
        /// A camlist entry of -1 gets an empty placeholder canvas in place of a video tile. Real
        /// cameras take core tiles in order of appearance. For example, the list {5, -1, 7} maps
        /// slot 0 to core tile 0, slot 1 to placeholder 0 and slot 2 to core tile 1. Slots are
        /// placed by a later set_view call; this method adds the placeholders to the grid, hides
        /// the tiles it leaves unused and rebuilds the row and column definitions.
        /// </summary>
        public void set_grid_view(int view, int[] camlist)
        {
            // Logs the view and its camlist; camlist must have at least view entries.
            Console.WriteLine("Element set_grid_view view={0}", view);
            foreach (int i in camlist)
            {
                Console.Write("{0} ",i);
            }
            Console.WriteLine();

            viewMode = view;
            int idx_null = 0, idx_core = 0;
            // The placeholder index and the video index advance separately. view must not exceed
            // maxCamsPerPage, since both cvpage and cvnull have that many entries.
            for (int i = 0; i < viewMode; i++)
            {
                if (camlist[i] == -1)
                {
                    cvpage[i] = cvnull[idx_null++];
                    // A placeholder reused by a later call is already in topgrid; adding it again
                    // would throw, because a WPF element can have only one parent panel.
                    if (!topgrid.Children.Contains(cvpage[i]))
                    {
                        topgrid.Children.Add(cvpage[i]);
                    }
                }
                else
                {
                    cvpage[i] = canvass[idx_core++];
                }
            }

            // Video canvases from idx_core up to view are hidden. With {5, -1, 7} and view 3,
            // idx_core ends at 2, so canvass[2] is hidden. Canvases at index view and beyond are
            // left as they were.
            for (int i = idx_core; i < viewMode; i++)
            {
                canvass[i].Visibility = Visibility.Hidden;
            }
            // Placeholders not used by this call are hidden; the used ones become visible when
            // set_view shows the slots.
            for (int i = idx_null; i < cvnull.Length; i++)
            {
                cvnull[i].Visibility = Visibility.Hidden;
            }

            // Only the row and column definitions are rebuilt here; the positions come from the
            // next set_view.
            assign_grid_view();
        }

        /// <summary>
        /// Frees every core, then fills all maxCamsPerPage slots: a slot below view with a real
        /// camera takes the next video canvas, any other slot takes the next placeholder. Nothing
        /// is added to topgrid.
        /// </summary>
        public void set_grid_view_deprecated(int view, int[] camlist)
        {
            foreach (MediaElementCore core in this.core)
            {
                core.free_resource();
            }

            viewMode = view;
            int idx_null = 0, idx_core = 0;
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                if (i < view && camlist[i] != -1)
                {
                    cvpage[i] = canvass[idx_core++];
                }
                else
                {
                    cvpage[i] = cvnull[idx_null++];
                }
            }

            assign_grid_view();
        }

        /// <summary>
        /// Same mapping as set_grid_view(view, camlist), but each real slot's core is also pointed
        /// at camlist[i] on ip and port as a live source (type 0).
        /// </summary>
        public void set_grid_view(int view, int[] camlist, string ip, int port)
        {
            viewMode = view;
            int idx_null = 0, idx_core = 0;
            for (int i = 0; i < viewMode; i++)
            {
                if (camlist[i] == -1)
                {
                    cvpage[i] = cvnull[idx_null++];
                    if (!topgrid.Children.Contains(cvpage[i]))
                    {
                        topgrid.Children.Add(cvpage[i]);
                    }
                }
                else
                {
                    cvpage[i] = canvass[idx_core++];
                    // Iterating the canvas's children reaches the single core it holds;
                    // placeholder slots take the other branch and get no source.
                    foreach (MediaElementCore child in cvpage[i].Children)
                    {
                        child.change_source(0, ip, port, camlist[i], 1, 0, 1);
                    }
                }
            }

            for (int i = idx_core; i < viewMode; i++)
            {
                canvass[i].Visibility = Visibility.Hidden;
            }
            for (int i = idx_null; i < cvnull.Length; i++)
            {
                cvnull[i].Visibility = Visibility.Hidden;
            }

            assign_grid_view();
        }

        /// <summary>
        /// Frees every core, maps slot i to canvass[i] below view and to cvnull[i] otherwise, and
        /// points core[i] at camlist[i] for every one of the maxCamsPerPage slots, so camlist needs
        /// that many entries.
        /// </summary>
        public void set_grid_view_deprecated(int view, int[] camlist, string ip, int port)
        {
            foreach (MediaElementCore core in this.core)
            {
                core.free_resource();
            }

            viewMode = view;
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                if (i < view)
                {
                    cvpage[i] = canvass[i];
                }
                else
                {
                    cvpage[i] = cvnull[i];
                }

                core[i].change_source(0, ip, port, camlist[i], 1, 0, 1);

            }

            assign_grid_view();
        }

        /// <summary>
        /// Fills server[0], which the single-server set_view overloads and set_view_old read.
        /// </summary>
        public void set_server(string addr, int port, string user, string pass)
        {
            server[0].addr = addr;
            server[0].port = port;
            server[0].user = user;
            server[0].pass = pass;
        }

        /// <summary>
        /// The key goes to every core, hidden or not.
        /// </summary>
        public void set_sskey(string sskey)
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_sskey(sskey);
            }
        }

        /// <summary>
        /// idx is a page slot from 0 to viewMode - 1. When cvpage[idx] is a placeholder, its
        /// Children is empty and nothing is sent.
        /// </summary>
        public void set_source(int type, int idx, string ip, int port, int camid, byte audio, byte qual, byte dropframe)
        {
            if (idx >= 0 && idx < viewMode && cvpage[idx] != null)
            {
                foreach (MediaElementCore child in cvpage[idx].Children)
                {
                    child.set_source(type, ip, port, camid, audio, qual, dropframe);
                }
            }
        }

        /// <summary>
        /// Works on core[idx] directly, so a slot shown as a placeholder still reaches its video
        /// core; only type 0 is handled.
        /// </summary>
        public void set_source_deprecated(int type, int idx, string ip, int port, int camid, byte audio, byte qual, byte dropFrame)
        {
            if (idx >= 0 && idx < maxCamsPerPage && type == 0)
            {
                core[idx].set_source(type, ip, port, camid, audio, qual, dropFrame);
            }
        }

        /// <summary>
        /// Seeks, in topgrid.Children order, the first maxChk cores with seek_stream_l; a 1+N code
        /// becomes its tile count, so 51 gives 6. Placeholders hold no core and are not counted.
        /// The break leaves only the inner loop, but every later canvas reaches it at once, so no
        /// core past the count is seeked.
        /// </summary>
        public void seek_stream(long seek_time)
        {
            int maxChk = viewMode;
            if (maxChk == 21)
            {
                maxChk = 3;
            }
            else if (maxChk == 31)
            {
                maxChk = 4;
            }
            else if (maxChk == 51)
            {
                maxChk = 6;
            }
            else if (maxChk == 71)
            {
                maxChk = 8;
            }
            else if ( maxChk == 121 )
            {
                maxChk = 13;
            }


            Console.WriteLine("Element seek_stream localtime seek_time={0} viewMode {1} num {2}.", seek_time, viewMode, maxChk);

            int i = 0;
            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    if (i >= maxChk)
                    {
                        break;
                    }

                   (childcore as MediaElementCore).seek_stream_l(seek_time);
                   i++;
                }

            } 
        }

        /// <summary>
        /// Seeks every core in topgrid, hidden tiles included, with seek_stream rather than
        /// seek_stream_l.
        /// </summary>
        public void seek_stream_u(long seek_time)
        {
            Console.WriteLine("Element seek_stream gmttime seek_time={0}.", seek_time);

            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).seek_stream(seek_time);
                }
            }
        }

        /// <summary>
        /// The same base time goes to every core in topgrid through set_sync_base_time_l.
        /// </summary>
        public void set_sync_base_time(long seek_time)
        {
            Console.WriteLine("Element set_sync_base_time={0}.", seek_time);

            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).set_sync_base_time_l(seek_time);
                }
            }
        }

        public void sync_mode_seek_stream_l(long seek_time)
        {
            Console.WriteLine("Element sync_mode_seek_stream seek_time = {0}", seek_time);

            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).sync_mode_seek_stream_l(seek_time);
                }
            }
        }

        /// <summary>
        /// Every core in topgrid gets the mode, whether its tile is shown or not.
        /// </summary>
        public void set_playback_sync_mode(int mode)
        {
            Console.WriteLine("Element set_playback_sync_mode sync_mode = {0}", mode);

            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).set_playback_sync_mode(mode);
                }
            }
        }

        /// <summary>
        /// Sets SyncMode and SyncTime on each core directly, instead of calling the core's
        /// set_playback_sync_mode.
        /// </summary>
        public void set_playback_sync_mode(int mode, long time)
        {
            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    MediaElementCore core = (childcore as MediaElementCore);
                    core.SyncMode = mode;
                    core.SyncTime = time;
                }
            }
        }

        /// <summary>
        /// seek_time goes unchanged to seek_stream_l on every core in topgrid.
        /// </summary>
        public void seek_stream(long seek_time, int zone_offset)
        {
            Console.WriteLine("Element seek_stream seek_time={0}, zone_offset={1}.", seek_time, zone_offset);

            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).seek_stream_l(seek_time);
                }
            }
        }

        /// <summary>
        /// Playback variant: the stream choice sent to the core comes from playUse2ndStream, not
        /// from the caller. A placeholder slot sends nothing.
        /// </summary>
        public void set_source(int type, int idx, string ip, int port, int camid, byte audio, long stime)
        {
            if (idx >= 0 && idx < viewMode && cvpage[idx] != null)
            {
                foreach (MediaElementCore child in cvpage[idx].Children)
                {
                    child.set_source(type, ip, port, camid, audio, stime, (byte)playUse2ndStream);
                }
            }
        }

        /// <summary>
        /// Only type 1 is handled, on core[idx] directly, bypassing the cvpage mapping.
        /// </summary>
        public void set_source_deprecated(int type, int idx, string ip, int port, int camid, byte audio, long stime)
        {
            if (idx >= 0 && idx < maxCamsPerPage && type == 1)
            {
                core[idx].set_source(type, ip, port, camid, audio, stime, (byte)playUse2ndStream);
            }
        }

        /// <summary>
        /// Changes a live slot's source. As with set_source, a placeholder slot or an idx outside 0
        /// to viewMode - 1 sends nothing.
        /// </summary>
        public void change_camera_source(int type, int idx, string ip, int port, int camid, byte audio, byte qual, byte dropFrame)
        {
            if (idx >= 0 && idx < viewMode && cvpage[idx] != null)
            {
                foreach (MediaElementCore child in cvpage[idx].Children)
                {
                    child.change_source(type, ip, port, camid, audio, qual, dropFrame);
                }
            }
        }

        /// <summary>
        /// camid -1 stops core[idx] instead of changing its source; only type 0 is handled.
        /// </summary>
        public void change_camera_source_deprecated(int type, int idx, string ip, int port, int camid, byte audio, byte qual, byte dropFrame)
        {
            if (idx >= 0 && idx < maxCamsPerPage && type == 0)
            {
                if (camid == -1)
                {
                    core[idx].stop();
                }
                else
                {
                    core[idx].change_source(type, ip, port, camid, audio, qual, dropFrame);
                }
            }
        }

        /// <summary>
        /// Applied to every core, including those in hidden slots.
        /// </summary>
        public void set_read_mode(int mode)
        {
            Console.WriteLine("MediaElement set_read_mode {0}", mode);
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_read_mode(mode);
            }
        }

        /// <summary>
        /// Stores the mode for later playback set_view and set_source calls, and sends it to every
        /// core at once.
        /// </summary>
        public void set_use_2nd_stream(int mode)
        {
            Console.Out.WriteLine(String.Format("MediaElement set_use_2nd_stream {0}", mode));
            playUse2ndStream = mode;
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_use_2nd_stream((byte)playUse2ndStream);
            }
        }

        /// <summary>
        /// Stores mode as playUse2ndStream, then sends mode and playtime to every core's
        /// set_playback_stream_l.
        /// </summary>
        public void set_playback_stream(int mode, long playtime, long playtimeu)
        {
            
            Console.Out.WriteLine(String.Format("MediaElement set_playback_stream {0} {1} {2}", mode, playtime, playtimeu));
            playUse2ndStream = mode;

            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_playback_stream_l(mode, playtime);
            }
            
        }

        /// <summary>
        /// Counts cores in topgrid order and calls play on them until maxChk is reached, with 1+N
        /// codes turned into tile counts as in seek_stream. The check is made per canvas, and each
        /// canvas holds one core, so the run stops exactly at the count; placeholders are skipped
        /// without counting.
        /// </summary>
        public void play_stream()
        {
            int i = 0;
            int maxChk = viewMode;
            if (maxChk == 21)
                maxChk = 3;
            else if (maxChk == 31)
                maxChk = 4;
            else if (maxChk == 51)
                maxChk = 6;
            else if (maxChk == 71)
                maxChk = 8;
            else if (maxChk == 121)
                maxChk = 13;

            Console.WriteLine("Element play_stream viewmode {0} {1}", viewMode, maxChk);

            foreach (Canvas child in topgrid.Children)
            {
                Canvas child1 = child as Canvas;
                if (i < maxChk)
                {
                    foreach (UIElement childcore in child1.Children)
                    {
                        MediaElementCore core = (childcore as MediaElementCore);
                        core.play();
                        // The stored deinterlace mode is sent after play, on every core started
                        // here.
                        core.set_deinterlace_mode(do_deinterlace);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Walks canvass rather than topgrid, so every video core stops whether shown or not;
        /// placeholders are never touched.
        /// </summary>
        public void stop_stream()
        {
            Console.WriteLine("Element stop_stream");
            foreach (Canvas child in canvass)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).stop();
                }
            }
        }

        /// <summary>
        /// Forwards quit to each core. It is separate from Quit, which only ends the reconnect
        /// thread.
        /// </summary>
        public void quit()
        {
            Console.WriteLine("Element quit");
            foreach (Canvas child in canvass)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).quit();
                }
            }
        }

        /// <summary>
        /// Sends mode to every video core's set_freeze_video; the set_freeze_video method below
        /// does the same for the cores found in topgrid.
        /// </summary>
        public void set_freeze_stream(int mode)
        {
            Console.WriteLine("Element freeze_stream");
            foreach (Canvas child in canvass)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).set_freeze_video(mode);
                }
            }
        }

        /// <summary>
        /// Stops a video canvas's core only when that canvas appears nowhere in cvpage. The search
        /// runs over the whole array, so entries past viewMode count as in use. Example: with four
        /// slots after set_grid_view(3, {5, -1, 7}), cvpage holds canvass[0], cvnull[0], canvass[1]
        /// and canvass[3]; only canvass[2] is found nowhere and is stopped.
        /// </summary>
        public void stop_unuse_stream()
        {
            int i = 0;
            foreach (Canvas child in canvass)
            {
                i = 0;
                int idx = 0;
                foreach (Canvas child_ in this.cvpage)
                {
                    if(child == child_)
                    {
                        idx = i;
                        break;
                    }
                    ++i;
                }

                Console.WriteLine("Element stop_unuse_stream try to stop core={0} find {1} page {2}", i, idx, this.cvpage);

                // i reaches cvpage.Length only when the search found no match; idx is only logged.
                if (i == this.cvpage.Length)
                {
                    Console.WriteLine("Element stop_unuse_stream try to stop core={0}", i);
                    foreach (UIElement childcore in child.Children)
                    {
                        (childcore as MediaElementCore).stop();
                    }
                }
            }

            Console.WriteLine("Element stop_unuse_stream finish");
        }

        /// <summary>
        /// Sent to every video core, whether its tile is shown or not.
        /// </summary>
        public void set_keep_aspect_ratio(int keep)
        {
            foreach (Canvas child in canvass)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).set_keep_aspect_ratio(keep);
                }
            }
            
        }

        public void set_transcode_mode(int transcode)
        {
            foreach (Canvas child in canvass)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).set_transcode_mode(transcode);
                }
            }
        }

        /// <summary>
        /// Stored so that play_stream can send it again, then sent to every core.
        /// </summary>
        public void set_deinterlace_mode(int deinterlace)
        {
            do_deinterlace = deinterlace;
            
            foreach (Canvas child in canvass)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).set_deinterlace_mode(do_deinterlace);
                }
            }
        }

        public void set_freeze_video(int freeze)
        {
            foreach (Canvas child in topgrid.Children)
            {
                foreach (UIElement childcore in child.Children)
                {
                    (childcore as MediaElementCore).set_freeze_video(freeze);
                }
            }
        }

        /// <summary>
        /// idx is a position in topgrid.Children. The chosen canvas's cores get the focus type and
        /// the current audio mode; every other canvas gets the normal brush (placeholders the black
        /// border brush) and its cores lose focus and audio. The chosen canvas's own background is
        /// not changed here.
        /// </summary>
        public void set_focus(int idx, int type)
        {
            int i = 0;
            foreach (Canvas child in topgrid.Children)
            {
                if(i == idx)
                {
                    foreach (UIElement childcore in child.Children)
                    {
                        MediaElementCore core = (childcore as MediaElementCore);
                        core.set_focus(type);
                        core.play_audio(this.playAudio);
                    }
                }
                else
                {
                    child.Background = TryFindResource("style_GlobalNormalColor") as Brush;
                    foreach (UIElement childcore in child.Children)
                    {
                        MediaElementCore core = (childcore as MediaElementCore);
                        core.set_focus(0);
                        core.play_audio(0);
                    }
                    // A placeholder is recognised by reference and given the black border brush,
                    // replacing the normal brush set just above.
                    foreach (Canvas cv in this.cvnull)
                    {
                        if (cv == child)
                        {
                            child.Background = TryFindResource("style_GlobalBlackBorderBrush") as Brush;
                            break;
                        }
                    }
                }
                i++;
            }

            focusIdx = idx;
        }

        public void get_focus(out int focus)
        {
            focus = focusIdx;
        }

        public void set_update_playtime_cb(UpdatePlayInfoCB cb)
        {
            updatePlayinfoCb = cb;
        }

        public void set_control_ptz_cb(ControlPTZCB cb)
        {
            controlPTZCb = cb;
        }

        /// <summary>
        /// Stores state and speed and forwards them to each existing core; null entries are
        /// skipped.
        /// </summary>
        public void set_playback_cmd(int state, int speed)
        {
            playState = state;
            playSpeed = speed;

            for (int i = 0; i < maxCamsPerPage; i++)
            {
                if (core[i] != null)
                {
                    core[i].set_playback_cmd(playState, playSpeed);
                }
            }
        }

        /// <summary>
        /// The double speed is stored in playSpeedD; the cores receive its whole part.
        /// </summary>
        public void set_playback_cmd(int state, double speed)
        {
            playState = state;
            playSpeedD = speed;
            // The cast truncates toward zero: 1.5 becomes 1 and -0.5 becomes 0.
            playSpeed = (int)speed;

            for (int i = 0; i < maxCamsPerPage; i++)
            {
                if (core[i] != null)
                {
                    core[i].set_playback_cmd(playState, playSpeed);
                }
            }
        }

        /// <summary>
        /// Sends direction to every core's set_single_frame_cmd, hidden tiles included.
        /// </summary>
        public void set_playback_single_step(int direction)
        {
            Console.WriteLine("Element set_playback_single_step direction = {0}.", direction);

            for (int i = 0; i < maxCamsPerPage; i++)
            {
                if (core[i] != null)
                {
                    core[i].set_single_frame_cmd(direction);
                }
            }
        }

        /// <summary>
        /// Only positive levels are applied, and each core first receives 65536 and then level, in
        /// that order. Zero or a negative level changes nothing.
        /// </summary>
        public void set_decode_speed_level(int level)
        {
            if (level > 0)
            {
                for (int i = 0; i < maxCamsPerPage; i++)
                {
                    core[i].set_decode_speed_level(65536);
                    core[i].set_decode_speed_level(level);
                }
            }
        }

        /// <summary>
        /// The snapshot is taken from the core in the canvas at position focusIdx in
        /// topgrid.Children, which is the selected tile. The image arrives later through
        /// core_snapshot_cb.
        /// </summary>
        public void do_snapshot()
        {
            Console.WriteLine("Element do_snapshot focusIdx = {0}.", focusIdx);
            Canvas cv = focused_canvas();
            if (cv != null)
            {
                foreach (MediaElementCore child in cv.Children)
                {
                    child.set_snap_shot();
                }
            }
        }

        /// <summary>
        /// Returns null when focusIdx is negative, not below viewMode, or past the number of
        /// children, so callers must check. The canvas is chosen by position in topgrid.Children.
        /// </summary>
        private Canvas focused_canvas()
        {
            if (focusIdx >= 0 && focusIdx < this.viewMode && focusIdx < topgrid.Children.Count)
            {
                return topgrid.Children[focusIdx] as Canvas;
            }
            return null;
        }

        public void set_snapshot_cb(SnapShotCB cb)
        {
            snapshotcb = cb;
        }

        /// <summary>
        /// Starts counting enlarge steps from zero; core_rscale_cb leaves full screen when the
        /// count is back at zero or below.
        /// </summary>
        public void set_fullscr()
        {
            fullscrMode = 1;
            fullscrModeViewChg = 0;
        }

        public void set_normalscr()
        {
            fullscrMode = 0;
            fullscrModeViewChg = 0;
        }

        /// <summary>
        /// A null cb is ignored, so this call cannot clear an installed callback.
        /// </summary>
        public void set_normal_resoluton_cb(NormalResolutionCB cb)
        {
            if (cb != null)
            {
                normalResolutionCb = cb;
            }
        }

        /// <summary>
        /// Mutes every core whose parent is not the focused canvas, then sends mode to the focused
        /// canvas's cores. With no focused canvas, every core is muted.
        /// </summary>
        public void set_audio(int mode)
        {
            playAudio = mode;
            Canvas cv = focused_canvas();

            for (int i = 0; i < maxCamsPerPage; i++)
            {
                if (cv == null || core[i].Parent != cv)
                {
                    core[i].play_audio(0);
                }
            }

            if (cv != null) 
            {
                foreach (MediaElementCore child in cv.Children)
                {
                    child.play_audio(mode);
                }
            }
        }

        public void set_border(int border)
        {
            Console.WriteLine("Element set_border border = {0}", border);
            this.border = border;
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_border(border);
            }
        }

        /// <summary>
        /// Each core is passed its own mask, so call set_panel_mask first if a new mask should
        /// apply here.
        /// </summary>
        public void set_panel(int mode)
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_panel(mode, core[i].myVideoStatusPanelMask);
            }
        }

        /// <summary>
        /// Only stores the value on each core; it takes effect at the next set_panel call.
        /// </summary>
        public void set_panel_mask(int val)
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].myVideoStatusPanelMask = val;
            }
        }

        public void playback_jump(long jump_time)
        {
            Console.WriteLine("Element playback_jump jump_time={0}.", jump_time);
        }

        /// <summary>
        /// Tag settings here and in the three methods below are forwarded to every core in array
        /// order, visible or not.
        /// </summary>
        public void set_tag_attr(int level, byte r, byte g, byte b)
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_tag_attr(level, r, g, b);
            }
        }

        public void set_tag_background(double opacity, byte r, byte g, byte b)
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_tag_background(opacity, r, g, b);
            }
        }

        public void set_tag_linenum(int num)
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_tag_linenum(num);
            }
        }

        public void set_tag_scrolling(int scroll)
        {
            for (int i = 0; i < maxCamsPerPage; i++)
            {
                core[i].set_tag_scrolling(scroll);
            }
        }

        /// <summary>
        /// Sets isQuit, which the reconnect thread checks before each poll. The cores are not
        /// touched, unlike quit.
        /// </summary>
        public void Quit()
        {
            isQuit = true;
        }

        #region private function
        /// <summary>
        /// Finds the canvas in topgrid that holds the sender; jj counts the canvases before it,
        /// giving its position. An alarm sets the alarm brush; clearing it restores the focus brush
        /// when that position equals focusIdx and the normal brush otherwise. A sender found in no
        /// canvas changes nothing.
        /// </summary>
        private void core_alarm_style_cb(object sender, int isalarm)
        {
            MediaElementCore core = (sender as MediaElementCore);
            Canvas cc;
            int ii = 0, jj = 0;
            foreach (Canvas child in topgrid.Children)
            {
                cc = child as Canvas;
                foreach (MediaElementCore childcore in cc.Children)
                {
                    if (childcore == core)
                    {
                        ii = 1;
                        break;
                    }
                }
                if (ii == 1)
                {
                    Brush nowb;
                    if (isalarm == 1)
                    {
                        nowb = TryFindResource("style_GlobalAlarmColor") as Brush;
                    }
                    else
                    {
                        if (jj == this.focusIdx)
                        {
                            nowb = TryFindResource("style_GlobalFocusedColorDefault") as Brush;
                        }
                        else
                        {
                            nowb = TryFindResource("style_GlobalNormalColor") as Brush;
                        }
                    }
                    cc.Background = nowb;
                    break;
                }
                jj++;
            }

        }

        /// <summary>
        /// Non-positive times are dropped. BeginInvoke queues the host callback on the UI thread
        /// without making the core wait.
        /// </summary>
        private void core_update_playtime_cb(object sender, long time)
        {
            if (time > 0)
            {
                playTime = time;
                this.Dispatcher.BeginInvoke(new UpdatePlayInfoCB(top_update_play_info_cb), time);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the core's calling thread until the host's snapshot callback
        /// has returned on the UI thread; img_data is passed on as the same array reference.
        /// </summary>
        private void core_snapshot_cb(int camId, string label, string time, byte[] img_data, int size, int ww, int hh, int fmt)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                top_snapshot_cb(camId, label, time, img_data, size, ww, hh, fmt);
            }));
        }

        private void top_update_play_info_cb(long time)
        {
            if (updatePlayinfoCb != null)
            {
                updatePlayinfoCb(time);
            }
        }

        private void top_snapshot_cb(int camId, string label, string time, byte[] img_data, int size, int ww, int hh, int fmt)
        {
            if (snapshotcb != null)
            {
                snapshotcb(camId, label, time, img_data, size, ww, hh, fmt);
            }
        }

        /// <summary>
        /// Forwarded straight to the host, without going through the Dispatcher.
        /// </summary>
        private void core_control_ptz_cb(int camId, int direction)
        {
            if (controlPTZCb != null)
            {
                controlPTZCb(camId, direction);
            }
        }

        /// <summary>
        /// Left-scale handler: enlarges the sender's tile one step, or returns it to the plain grid
        /// from its largest step; the current step is read from the canvas's ColumnSpan. Hidden
        /// tiles get decode level 0 and tiles restored to the plain grid 65536; the enlarged tile
        /// gets -1 except in the two partial 8x8 steps. The 4-tile and 1+N branches never switch
        /// streams.
        /// </summary>
        private void core_lscale_cb(object sender)
        {
            Console.WriteLine("Element core_lscale_cb viewMode={0}",viewMode);
            MediaElementCore core = (sender as MediaElementCore);
            int ii, idx = 0, find = 0, ncols = 1;

            // The sender is looked up in core among the first viewMode entries, and the index
            // found is then used for core, canvass and cvpage alike.
            for (ii = 0; ii < viewMode; ii++)
            {
                if (core == this.core[ii])
                {
                    find = 1;
                    idx = ii;
                    ncols = (int)canvass[ii].GetValue(Grid.ColumnSpanProperty);
                    break;
                }
            }

            // A core not found in the array is ignored after logging.
            if (find != 1)
            {
                Console.WriteLine("Element core_lscale_cb cannot find match core.");
                return;
            }
            
            // 2x2 has two steps: span 1 grows over the whole grid and span 2 returns. Example:
            // tile 3 returns to row 3/2 = 1, column 3%2 = 1.
            if (this.viewMode == 4) // 2x2
            {
                if (ncols == 2)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 2);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 2);
                            this.core[ii].set_decode_speed_level(65536);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    // Returning to the plain grid undoes one counted enlarge step.
                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 2);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 2);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
            }
            else if (this.viewMode == 9) // 3x3
            {
                // 3x3 cycles 1 -> 2 -> 3 -> 1. From span 1 the tile grows into the 2x2 block
                // holding it: tiles 0, 1, 3 and 4 choose the top-left block, 2 and 5 the
                // top-right, 6 and 7 the bottom-left, 8 the bottom-right.
                if (ncols == 1)
                {
                    int[] hidempts = { -1, -1, -1, -1 };
                    int idx_xx = 0;
                    int idx_yy = 0;
                    if (idx <= 5)
                    {
                        if (idx % 3 != 2) // 左側
                        {
                            hidempts[0] = 0;
                            hidempts[1] = 1;
                            hidempts[2] = 3;
                            hidempts[3] = 4;

                        }
                        else
                        {
                            hidempts[0] = 1;
                            hidempts[1] = 2;
                            hidempts[2] = 4;
                            hidempts[3] = 5;
                            idx_xx = 1;
                        }

                    }
                    else if (idx == 8)
                    {
                        hidempts[0] = 4;
                        hidempts[1] = 5;
                        hidempts[2] = 7;
                        hidempts[3] = 8;

                        idx_xx = 1;
                        idx_yy = 1;
                    }
                    else
                    {
                        hidempts[0] = 3;
                        hidempts[1] = 4;
                        hidempts[2] = 6;
                        hidempts[3] = 7;

                        idx_yy = 1;
                    }

                    // Example: idx 5 gives idx_xx 1 and idx_yy 0, so the tile covers rows 0-1 and
                    // columns 1-2, and tiles 1, 2 and 4 are hidden.
                    canvass[idx].SetValue(Grid.ColumnSpanProperty, 2);
                    canvass[idx].SetValue(Grid.RowSpanProperty, 2);
                    canvass[idx].SetValue(Grid.RowProperty, idx_yy);
                    canvass[idx].SetValue(Grid.ColumnProperty, idx_xx);
                    this.core[idx].set_decode_speed_level(-1);
                    this.core[idx].set_use_2nd_stream(0);

                    // Tiles outside the block are reset to span 1 at their home cell, so anything
                    // an earlier step had moved is put back.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii != idx)
                        {
                            int ishide = 0;
                            for (int jj = 0; jj < 4; jj++)
                            {
                                if (hidempts[jj] == ii)
                                {
                                    ishide = 1;
                                    break;
                                }
                            }
                            Console.WriteLine("Element {0} hidden {1}", ii, ishide);
                            if (ishide == 1)
                            {
                                canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                                canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                                canvass[ii].SetValue(Grid.RowProperty, ii / 3);
                                canvass[ii].SetValue(Grid.ColumnProperty, ii % 3); ;
                                canvass[ii].Visibility = Visibility.Hidden;
                                this.core[ii].set_decode_speed_level(0);
                            }
                            else
                            {
                                canvass[ii].Visibility = Visibility.Visible;
                                canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                                canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                                canvass[ii].SetValue(Grid.RowProperty, ii / 3);
                                canvass[ii].SetValue(Grid.ColumnProperty, ii % 3); ;
                                this.core[ii].set_decode_speed_level(65536);
                                this.core[ii].set_use_2nd_stream(1);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
                else if (ncols == 2)
                {
                    // From span 2 the tile fills the whole 3x3 grid and every other tile is
                    // hidden.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
                else if (ncols == 3)
                {
                    // From full size the 3x3 view goes back to the plain grid: every tile is shown
                    // at its home cell and asked for the second stream.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        canvass[ii].Visibility = Visibility.Visible;
                        canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                        canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                        canvass[ii].SetValue(Grid.RowProperty, ii / 3);
                        canvass[ii].SetValue(Grid.ColumnProperty, ii % 3);
                        this.core[ii].set_decode_speed_level(65536);
                        this.core[ii].set_use_2nd_stream(1);
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }

            }
            else if (viewMode == 12) // 4x3
            {
                // 4x3 has two steps: span 4 returns to span 1, and any other span grows over the
                // whole 4 by 3 area.
                if (ncols == 4)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 4);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 4);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);

                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }
                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }

            }
            else if (viewMode == 16) // 4x4
            {
                // 4x4 cycles 1 -> 2 -> 4 -> 1.
                if (ncols == 4)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 4);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 4);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 2)
                {
                    // From span 2 the tile fills all sixteen cells and every other tile is hidden.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
                else
                {
                    // From span 1 the tile fills its 2x2 quadrant, with hidecol = (idx/2)%2 and
                    // hiderow = idx/8. Example: idx 6 gives hidecol 1 and hiderow 0, so it moves
                    // to row 0, column 2, and tiles 2, 3 and 7 are hidden.
                    int hidecol = (idx / 2) % 2;
                    int hiderow = idx / 8;

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 2);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 2);
                            canvass[ii].SetValue(Grid.RowProperty, hiderow * 2);
                            canvass[ii].SetValue(Grid.ColumnProperty, hidecol * 2);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            int hcol = (ii / 2) % 2;
                            int hrow = ii / 8;

                            if (hcol == hidecol && hrow == hiderow)
                            {
                                canvass[ii].Visibility = Visibility.Hidden;
                                this.core[ii].set_decode_speed_level(0);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
            }
            else if (viewMode == 64) // 8x8
            {
                // 8x8 cycles 1 -> 2 -> 4 -> 8 -> 1.
                if (ncols == 8)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 8);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 8);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);

                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 4)
                {
                    // From span 4 the tile fills all 64 cells and every other tile is hidden.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 8);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 8);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
                else if (ncols == 2)
                {
                    // From span 2 the tile grows into its 4x4 quarter, with hidecol = (idx%8)/4
                    // and hiderow = idx/32. Example: idx 13 gives hidecol 1 and hiderow 0, so it
                    // moves to row 0, column 4, and the other tiles among 4-7, 12-15, 20-23 and
                    // 28-31 are hidden.
                    int hidecol = ((idx % 8) / 4);
                    int hiderow = (idx / 32);
                    int colno = 0;
                    int rowno = 0;

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowProperty, hiderow * 4);
                            canvass[ii].SetValue(Grid.ColumnProperty, hidecol * 4);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            colno = (ii % 8) / 4;
                            rowno = ii / 32;
                            if (colno == hidecol && rowno == hiderow)
                            {
                                canvass[ii].Visibility = Visibility.Hidden;
                                this.core[ii].set_decode_speed_level(0);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
                else
                {
                    // From span 1 the tile grows into its 2x2 block, with hidecol = (idx%8)/2 from
                    // 0 to 3 and hiderow = idx/16. Example: idx 13 gives hidecol 2 and hiderow 0,
                    // so it moves to row 0, column 4, and tiles 4, 5 and 12 are hidden.
                    int hidecol = ((idx % 8) / 2);
                    int hiderow = (idx / 16);
                    int colno = 0;
                    int rowno = 0;

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 2);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 2);
                            canvass[ii].SetValue(Grid.RowProperty, hiderow * 2);
                            canvass[ii].SetValue(Grid.ColumnProperty, hidecol * 2);
                        }
                        else
                        {
                            colno = (ii % 8) / 2;
                            rowno = ii / 16;
                            if (colno == hidecol && rowno == hiderow)
                            {
                                canvass[ii].Visibility = Visibility.Hidden;
                                this.core[ii].set_decode_speed_level(0);
                            }
                        }
                    }
                    
                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }

            }
            else if (viewMode == 36) // 6x6
            {
                // 6x6 cycles 1 -> 3 -> 6 -> 1.
                if (ncols == 6)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 6);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 6);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 3)
                {
                    // From span 3 the tile fills all 36 cells and every other tile is hidden.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 6);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 6);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
                else
                {
                    // From span 1 the tile fills its 3x3 quarter, with hidecol = (idx%6)/3 and
                    // hiderow = idx/18. Example: idx 10 gives hidecol 1 and hiderow 0, so it moves
                    // to row 0, column 3, and tiles 3, 4, 5, 9, 11, 15, 16 and 17 are hidden.
                    int hidecol = ((idx % 6) / 3);
                    int hiderow = (idx / 18);

                    int colno = 0;
                    int rowno = 0;
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowProperty, hiderow * 3);
                            canvass[ii].SetValue(Grid.ColumnProperty, hidecol * 3);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            colno = (ii % 6) / 3;
                            rowno = ii / 18;
                            if (colno == hidecol && rowno == hiderow)
                            {
                                canvass[ii].Visibility = Visibility.Hidden;
                                this.core[ii].set_decode_speed_level(0);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
            }
            else if (viewMode == 25) // 5x5
            {
                // 5x5 has two steps: span 1 grows over the whole grid and span 5 returns.
                if (ncols == 5)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 5);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 5);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 5);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 5);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
            }
            else if (viewMode == 49) // 7x7
            {
                // 7x7 works like 5x5: span 1 grows over all 49 cells and span 7 returns.
                if (ncols == 7)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 7);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 7);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 7);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 7);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                            this.core[ii].set_use_2nd_stream(0);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }
            }
            else if (viewMode == 21) // 1+2
            {
                Console.WriteLine("Element core_lscale_cb 1+2 id: {0}", idx);
                // A small tile clicked in 1+2 trades places with tile 0: tile 0 takes the small
                // tile's cell at span 1, and the clicked tile takes the 2x2 block. The core,
                // cvpage and canvass entries at 0 and idx are then swapped, so index 0 again names
                // the large tile; positions in topgrid.Children do not change. A swap does not
                // change the full-screen count.
                if (ncols == 1) // down => 1+2
                {
                    int rown = (int)cvpage[idx].GetValue(Grid.RowProperty);
                    int coln = (int)cvpage[idx].GetValue(Grid.ColumnProperty);
                    cvpage[0].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[0].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[0].SetValue(Grid.RowProperty, rown);
                    cvpage[0].SetValue(Grid.ColumnProperty, coln);
                    cvpage[idx].SetValue(Grid.RowSpanProperty, 2);
                    cvpage[idx].SetValue(Grid.ColumnSpanProperty, 2);
                    cvpage[idx].SetValue(Grid.RowProperty, 0);
                    cvpage[idx].SetValue(Grid.ColumnProperty, 0);

                    MediaElementCore tmpcore;
                    tmpcore = this.core[0];
                    this.core[0] = this.core[idx];
                    this.core[idx] = tmpcore;

                    Canvas tmpcvpage = this.cvpage[0];
                    this.cvpage[0] = this.cvpage[idx];
                    this.cvpage[idx] = tmpcvpage;

                    tmpcvpage = this.canvass[0];
                    this.canvass[0] = this.canvass[idx];
                    this.canvass[idx] = tmpcvpage;
                }
                else // up => full
                {
                    // The large tile, at span 2, fills the whole two-by-three grid, and tiles 1
                    // and 2 are hidden.
                    for (ii = 0; ii < 3; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 2);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }

            }
            else if (viewMode == 31) // 1+3
            {
                Console.WriteLine("Element core_lscale_cb 1+3 id: {0}", idx);
                // Same swap as 1+2, with the large slot spanning three columns and two rows.
                if (ncols == 1) // down => 1+3
                {
                    int rown = (int)cvpage[idx].GetValue(Grid.RowProperty);
                    int coln = (int)cvpage[idx].GetValue(Grid.ColumnProperty);
                    cvpage[0].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[0].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[0].SetValue(Grid.RowProperty, rown);
                    cvpage[0].SetValue(Grid.ColumnProperty, coln);
                    cvpage[idx].SetValue(Grid.RowSpanProperty, 2);
                    cvpage[idx].SetValue(Grid.ColumnSpanProperty, 3);
                    cvpage[idx].SetValue(Grid.RowProperty, 0);
                    cvpage[idx].SetValue(Grid.ColumnProperty, 0);

                    MediaElementCore tmpcore;
                    tmpcore = this.core[0];
                    this.core[0] = this.core[idx];
                    this.core[idx] = tmpcore;

                    Canvas tmpcvpage = this.cvpage[0];
                    this.cvpage[0] = this.cvpage[idx];
                    this.cvpage[idx] = tmpcvpage;

                    tmpcvpage = this.canvass[0];
                    this.canvass[0] = this.canvass[idx];
                    this.canvass[idx] = tmpcvpage;
                }
                else // up => full
                {
                    // Full size covers the 3x3 grid, and the other tiles of the layout are hidden.
                    for (ii = 0; ii < 4; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }

            }
            else if (viewMode == 51) // 1+5
            {
                Console.WriteLine("Element core_lscale_cb 1+5 id: {0}", idx);
                // Same swap for 1+5, with the large slot a 2x2 block at the top left.
                if (ncols == 1) // down => 1+5
                {
                    int rown = (int)cvpage[idx].GetValue(Grid.RowProperty);
                    int coln = (int)cvpage[idx].GetValue(Grid.ColumnProperty);
                    cvpage[0].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[0].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[0].SetValue(Grid.RowProperty, rown);
                    cvpage[0].SetValue(Grid.ColumnProperty, coln);
                    cvpage[idx].SetValue(Grid.RowSpanProperty, 2);
                    cvpage[idx].SetValue(Grid.ColumnSpanProperty, 2);
                    cvpage[idx].SetValue(Grid.RowProperty, 0);
                    cvpage[idx].SetValue(Grid.ColumnProperty, 0);

                    MediaElementCore tmpcore;
                    tmpcore = this.core[0];
                    this.core[0] = this.core[idx];
                    this.core[idx] = tmpcore;

                    Canvas tmpcvpage = this.cvpage[0];
                    this.cvpage[0] = this.cvpage[idx];
                    this.cvpage[idx] = tmpcvpage;

                    tmpcvpage = this.canvass[0];
                    this.canvass[0] = this.canvass[idx];
                    this.canvass[idx] = tmpcvpage;
                }
                else // up => full
                {
                    // Full size covers the 3x3 grid, and the other tiles of the layout are hidden.
                    for (ii = 0; ii < 7; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 3);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }

            }
            else if (viewMode == 71) // 1+7
            {
                Console.WriteLine("Element core_lscale_cb 1+7 id: {0}", idx);
                // Same swap for 1+7, with the large slot a 3x3 block at the top left.
                if (ncols == 1) // down => 1+7
                {
                    int rown = (int)cvpage[idx].GetValue(Grid.RowProperty);
                    int coln = (int)cvpage[idx].GetValue(Grid.ColumnProperty);
                    cvpage[0].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[0].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[0].SetValue(Grid.RowProperty, rown);
                    cvpage[0].SetValue(Grid.ColumnProperty, coln);
                    cvpage[idx].SetValue(Grid.RowSpanProperty, 3);
                    cvpage[idx].SetValue(Grid.ColumnSpanProperty, 3);
                    cvpage[idx].SetValue(Grid.RowProperty, 0);
                    cvpage[idx].SetValue(Grid.ColumnProperty, 0);

                    MediaElementCore tmpcore;
                    tmpcore = this.core[0];
                    this.core[0] = this.core[idx];
                    this.core[idx] = tmpcore;

                    Canvas tmpcvpage = this.cvpage[0];
                    this.cvpage[0] = this.cvpage[idx];
                    this.cvpage[idx] = tmpcvpage;

                    tmpcvpage = this.canvass[0];
                    this.canvass[0] = this.canvass[idx];
                    this.canvass[idx] = tmpcvpage;
                }
                else // up => full
                {
                    // Full size covers the 4x4 grid, and the other tiles of the layout are hidden.
                    for (ii = 0; ii < 8; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }

            }
            else if (viewMode == 121) // 1+12
            {
                Console.WriteLine("Element core_lscale_cb 1+12 id: {0}", idx);
                // Same swap for 1+12, but the large slot sits at row 1, column 1, the centre of
                // the 4x4 grid.
                if (ncols == 1) // down => 1+12
                {
                    int rown = (int)cvpage[idx].GetValue(Grid.RowProperty);
                    int coln = (int)cvpage[idx].GetValue(Grid.ColumnProperty);
                    cvpage[0].SetValue(Grid.RowSpanProperty, 1);
                    cvpage[0].SetValue(Grid.ColumnSpanProperty, 1);
                    cvpage[0].SetValue(Grid.RowProperty, rown);
                    cvpage[0].SetValue(Grid.ColumnProperty, coln);
                    cvpage[idx].SetValue(Grid.RowSpanProperty, 2);
                    cvpage[idx].SetValue(Grid.ColumnSpanProperty, 2);
                    cvpage[idx].SetValue(Grid.RowProperty, 1);
                    cvpage[idx].SetValue(Grid.ColumnProperty, 1);

                    MediaElementCore tmpcore;
                    tmpcore = this.core[0];
                    this.core[0] = this.core[idx];
                    this.core[idx] = tmpcore;

                    Canvas tmpcvpage = this.cvpage[0];
                    this.cvpage[0] = this.cvpage[idx];
                    this.cvpage[idx] = tmpcvpage;

                    tmpcvpage = this.canvass[0];
                    this.canvass[0] = this.canvass[idx];
                    this.canvass[idx] = tmpcvpage;
                }
                else // up => full
                {
                    // Full size covers the 4x4 grid from its top-left corner, and the other twelve
                    // tiles are hidden.
                    for (ii = 0; ii < 13; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 4);
                            canvass[ii].SetValue(Grid.RowProperty, 0);
                            canvass[ii].SetValue(Grid.ColumnProperty, 0);
                            this.core[ii].set_decode_speed_level(-1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg++;
                    }
                }

            }
        }

        /// <summary>
        /// Right-scale handler: undoes one enlarge step of the sender's tile, or leaves full
        /// screen. A right click in full-screen mode with no counted enlarge steps resets the mode
        /// and calls normalResolutionCb before any tile is looked up.
        /// </summary>
        private void core_rscale_cb(object sender)
        {
            Console.WriteLine("Element core_rscale_cb");
            if (fullscrMode == 1 && fullscrModeViewChg <= 0)
            {
                this.fullscrMode = 0;
                this.fullscrModeViewChg = 0;

                if (normalResolutionCb != null)
                {
                    normalResolutionCb();
                }

                return;
            }

            MediaElementCore core = (sender as MediaElementCore);
            int ii, idx = 0, find = 0, ncols = 1;

            // The sender is found the same way as in core_lscale_cb, and its ColumnSpan tells
            // which step to undo.
            for (ii = 0; ii < viewMode; ii++)
            {
                if (core == this.core[ii])
                {
                    find = 1;
                    idx = ii;
                    ncols = (int)canvass[ii].GetValue(Grid.ColumnSpanProperty);
                    break;
                }
            }

            if (find != 1 )
            {
                Console.WriteLine("Element core_rscale_cb cannot find match core.");
                return;
            }
            
            // A single-tile view has nothing to shrink, so a right click only leaves full screen.
            if (viewMode == 1)
            {
                if (fullscrMode == 1)
                {
                    fullscrMode = 0;
                    fullscrModeViewChg = 0;

                    if (normalResolutionCb != null)
                    {
                        normalResolutionCb();
                    }
                }
            }
            else if (this.viewMode == 4) // 2x2
            {
                // 2x2 from full size goes back to the plain grid, and every tile is shown again.
                if (ncols == 2)
                {
                    Console.WriteLine("element core_rscale_cb span=2 coreid = {0}", idx);

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 2);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 2);
                            this.core[ii].set_decode_speed_level(65536);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    // A tile already at span 1 cannot shrink; in full-screen mode the click leaves
                    // full screen instead. The same fallback ends the branches for the other grid
                    // sizes below.
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }

            }
            else if (viewMode == 9) // 3x3
            {
                // 3x3 from full size (span 3) goes straight back to the plain grid, not to the 2x2
                // step.
                if (ncols == 3)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        canvass[ii].Visibility = Visibility.Visible;
                        canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                        canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                        canvass[ii].SetValue(Grid.RowProperty, ii / 3);
                        canvass[ii].SetValue(Grid.ColumnProperty, ii % 3);
                        this.core[ii].set_decode_speed_level(65536);
                        this.core[ii].set_use_2nd_stream(1);
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 2)
                { 
                    // From span 2 the tile returns to its home cell; dispall is the same 2x2 block
                    // choice as in core_lscale_cb, and its other three tiles are shown again.
                    // Example: idx 8 picks the block 4, 5, 7, 8, so tiles 4, 5 and 7 reappear.
                    int[] dispall = { -1, -1, -1, -1 };

                    if (idx <= 5)
                    {
                        if (idx % 3 != 2) // 左側
                        {
                            dispall[0] = 0;
                            dispall[1] = 1;
                            dispall[2] = 3;
                            dispall[3] = 4;
                        }
                        else
                        {
                            dispall[0] = 1;
                            dispall[1] = 2;
                            dispall[2] = 4;
                            dispall[3] = 5;
                        }
                    }
                    else if (idx == 8)
                    {
                        dispall[0] = 4;
                        dispall[1] = 5;
                        dispall[2] = 7;
                        dispall[3] = 8;
                    }
                    else
                    {
                        dispall[0] = 3;
                        dispall[1] = 4;
                        dispall[2] = 6;
                        dispall[3] = 7;
                    }

                    canvass[idx].SetValue(Grid.ColumnSpanProperty, 1);
                    canvass[idx].SetValue(Grid.RowSpanProperty, 1);
                    canvass[idx].SetValue(Grid.RowProperty, idx / 3);
                    canvass[idx].SetValue(Grid.ColumnProperty, idx % 3);
                    this.core[idx].set_decode_speed_level(65536);
                    this.core[idx].set_use_2nd_stream(1);

                    for (ii = 0; ii < 4; ii++)
                    {
                        if (dispall[ii] != idx)
                        {
                            canvass[dispall[ii]].Visibility = Visibility.Visible;
                            this.core[dispall[ii]].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }

            }
            else if (viewMode == 12) // 4x3
            {
                if (ncols == 4)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 4);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 4);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }

            }
            else if (viewMode == 16) // 4x4
            {
                // 4x4 from full size shrinks to the tile's 2x2 quadrant. Every tile then at span
                // 2, the clicked one included, is placed at its own quadrant, and span-1 tiles are
                // shown unless one of those quadrants covers them. Example: idx 9 gives hidecol 0
                // and hiderow 1, so it lands at row 2, column 0, and tiles 8, 12 and 13 stay
                // hidden.
                if (ncols == 4)
                {
                    int hidecol = (idx / 2) % 2;
                    int hiderow = idx / 8;
                    int idxcol = 0, idxrow = 0;
                    // Each row of dispplist holds the column and row of one quadrant found;
                    // entries left at -1 match no tile.
                    int[,] dispplist = { { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 } };
                    int cnt = 0;
                    canvass[idx].SetValue(Grid.ColumnSpanProperty, 2);
                    canvass[idx].SetValue(Grid.RowSpanProperty, 2);
                    canvass[idx].SetValue(Grid.RowProperty, hiderow * 2);
                    canvass[idx].SetValue(Grid.ColumnProperty, hidecol * 2);
                    this.core[idx].set_decode_speed_level(-1);

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if ((int)canvass[ii].GetValue(Grid.ColumnSpanProperty) == 2)
                        {
                            dispplist[cnt, 0] = (ii / 2) % 2;
                            dispplist[cnt, 1] = ii / 8;

                            canvass[ii].SetValue(Grid.RowProperty, dispplist[cnt, 1] * 2);
                            canvass[ii].SetValue(Grid.ColumnProperty, dispplist[cnt, 0] * 2);

                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(-1);
                            cnt++;
                        }
                    }


                    // The second pass runs after every quadrant is known, so a span-1 tile is
                    // hidden whichever span-2 tile covers it.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if ((int)canvass[ii].GetValue(Grid.ColumnSpanProperty) == 1)
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);

                            idxcol = (ii / 2) % 2;
                            idxrow = ii / 8;
                            for (int jj = 0; jj < 4; jj++)
                            {
                                if (idxcol == dispplist[jj, 0] && idxrow == dispplist[jj, 1])
                                {
                                    canvass[ii].Visibility = Visibility.Hidden;
                                    this.core[ii].set_decode_speed_level(0);
                                    break;
                                }
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 2)
                {
                    // From span 2 the tile returns to span 1 at its home cell, and the rest of its
                    // quadrant is shown again.
                    int hidecol = (idx / 2) % 2;
                    int hiderow = idx / 8;
                    int idxcol = 0, idxrow = 0;

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 4);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 4);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            idxcol = (ii / 2) % 2;
                            idxrow = ii / 8;
                            if (idxcol == hidecol && idxrow == hiderow)
                            {
                                canvass[ii].Visibility = Visibility.Visible;
                                this.core[ii].set_decode_speed_level(65536);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }

            }
            else if (viewMode == 64) // 8x8
            {
                // 8x8 from full size shrinks to the tile's 4x4 quarter. dispplist collects the
                // quarters held by span-4 tiles and disppsublist the 2x2 blocks held by span-2
                // tiles; span-1 tiles are then shown only where neither covers them.
                if (ncols == 8)
                {
                    int hidecol = ((idx % 8) / 4);
                    int hiderow = (idx / 32);

                    int idxcol = 0, idxrow = 0;
                    int[,] dispplist = { { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 } };
                    int[,] disppsublist = { { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 } };
                    int plistcnt = 0;
                    int ncols2 = 0;

                    // First pass: places the clicked tile, hides the rest of its quarter, and
                    // records the quarters of other span-4 tiles.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[idx].SetValue(Grid.ColumnSpanProperty, 4);
                            canvass[idx].SetValue(Grid.RowSpanProperty, 4);
                            canvass[idx].SetValue(Grid.RowProperty, hiderow * 4);
                            canvass[idx].SetValue(Grid.ColumnProperty, hidecol * 4);
                            this.core[idx].set_decode_speed_level(-1);

                            dispplist[plistcnt, 0] = (ii % 8) / 4;
                            dispplist[plistcnt, 1] = ii / 32;
                            plistcnt++;
                            continue;
                        }

                        idxcol = (ii % 8) / 4;
                        idxrow = ii / 32;
                        if (idxcol == hidecol && idxrow == hiderow)
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                            continue;
                        }

                        ncols2 = (int)canvass[ii].GetValue(Grid.ColumnSpanProperty);
                        if (ncols2 == 4)
                        {
                            dispplist[plistcnt, 0] = (ii % 8) / 4;
                            dispplist[plistcnt, 1] = ii / 32;

                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(-1);
                            plistcnt++;
                        }

                    }

                    // Second pass: span-2 tiles outside any recorded quarter are shown and their
                    // 2x2 blocks recorded; plistcnt restarts to index disppsublist.
                    plistcnt = 0;
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii != idx)
                        {
                            ncols2 = (int)canvass[ii].GetValue(Grid.ColumnSpanProperty);
                            if (ncols2 != 4)
                            {
                                int ishide = 0;
                                idxcol = (ii % 8) / 4;
                                idxrow = ii / 32;
                                for (int jj = 0; jj < 4; jj++)
                                {
                                    if (idxcol == dispplist[jj, 0] && idxrow == dispplist[jj, 1])
                                    {
                                        ishide = 1;
                                        break;
                                    }
                                }
                                if (ishide == 1)
                                {
                                    canvass[ii].Visibility = Visibility.Hidden;
                                    this.core[ii].set_decode_speed_level(0);
                                }
                                else if (ncols2 == 2)
                                {
                                    canvass[ii].Visibility = Visibility.Visible;
                                    this.core[ii].set_decode_speed_level(65536);
                                    this.core[ii].set_use_2nd_stream(1);

                                    disppsublist[plistcnt, 0] = (ii % 8) / 2;
                                    disppsublist[plistcnt, 1] = ii / 16;
                                    plistcnt++;
                                }
                            }
                        }
                    }

                    // Third pass: span-1 tiles are shown unless a recorded quarter or 2x2 block
                    // covers them.
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii != idx)
                        {
                            ncols2 = (int)canvass[ii].GetValue(Grid.ColumnSpanProperty);
                            if (ncols2 == 1)
                            {
                                int ishide = 0;

                                idxcol = (ii % 8) / 4;
                                idxrow = ii / 32;
                                for (int jj = 0; jj < 4; jj++)
                                {
                                    if (idxcol == dispplist[jj, 0] && idxrow == dispplist[jj, 1])
                                    {
                                        ishide = 1;
                                        break;
                                    }
                                }

                                idxcol = (ii % 8) / 2;
                                idxrow = ii / 16;
                                if (ishide == 0)
                                {
                                    for (int jj = 0; jj < 16; jj++)
                                    {
                                        if (idxcol == disppsublist[jj, 0] && idxrow == disppsublist[jj, 1])
                                        {
                                            ishide = 1;
                                            break;
                                        }
                                    }
                                }

                                if (ishide == 0)
                                {
                                    canvass[ii].Visibility = Visibility.Visible;
                                    this.core[ii].set_decode_speed_level(65536);
                                    this.core[idx].set_use_2nd_stream(1);
                                }
                                else
                                {
                                    canvass[ii].Visibility = Visibility.Hidden;
                                    this.core[ii].set_decode_speed_level(0);
                                }
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 4)
                {
                    // From span 4 the tile shrinks to its 2x2 block at column ((idx%8)/2)*2 and
                    // row (idx/16)*2; example: idx 13 gives column 4, row 0. Only tiles in the
                    // same 4x4 quarter are revisited: span-2 ones are placed again and recorded,
                    // span-1 ones shown unless a recorded block covers them.
                    int hidecol = ((idx % 8) / 4);
                    int hiderow = (idx / 32);

                    int colcol = ((idx % 8) / 2) * 2;
                    int rowrow = (idx / 16) * 2;

                    int idxcol = 0, idxrow = 0;
                    int[,] disppsublist = { { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 } };
                    int plistcnt = 0;

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[idx].SetValue(Grid.ColumnSpanProperty, 2);
                            canvass[idx].SetValue(Grid.RowSpanProperty, 2);
                            canvass[idx].SetValue(Grid.RowProperty, rowrow);
                            canvass[idx].SetValue(Grid.ColumnProperty, colcol);
                            this.core[idx].set_decode_speed_level(65536);
                            this.core[idx].set_use_2nd_stream(1);

                            disppsublist[plistcnt, 0] = (ii % 8) / 2;
                            disppsublist[plistcnt, 1] = ii / 16;
                            plistcnt++;
                            continue;
                        }

                        idxcol = (ii % 8) / 4;
                        idxrow = ii / 32;
                        // Other span-2 tiles in the quarter keep their own 2x2 blocks and are
                        // recorded so that the span-1 pass leaves those blocks alone.
                        if (idxcol == hidecol && idxrow == hiderow && (int)canvass[ii].GetValue(Grid.ColumnSpanProperty) == 2)
                        {
                            disppsublist[plistcnt, 0] = (ii % 8) / 2;
                            disppsublist[plistcnt, 1] = ii / 16;
                            canvass[ii].SetValue(Grid.RowProperty, disppsublist[plistcnt, 1] * 2);
                            canvass[ii].SetValue(Grid.ColumnProperty, disppsublist[plistcnt, 0] * 2);
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                            plistcnt++;
                        }

                    }

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        idxcol = (ii % 8) / 4;
                        idxrow = ii / 32;
                        if (idxcol == hidecol && idxrow == hiderow && (int)canvass[ii].GetValue(Grid.ColumnSpanProperty) == 1)
                        {
                            int ishide = 0;
                            idxcol = (ii % 8) / 2;
                            idxrow = ii / 16;
                            for (int jj = 0; jj < 4; jj++)
                            {
                                if (idxcol == disppsublist[jj, 0] && idxrow == disppsublist[jj, 1])
                                {
                                    ishide = 1;
                                    break;
                                }
                            }

                            if (ishide == 0)
                            {
                                canvass[ii].Visibility = Visibility.Visible;
                                this.core[ii].set_decode_speed_level(65536);
                                this.core[ii].set_use_2nd_stream(1);
                            }
                            else
                            {
                                canvass[ii].Visibility = Visibility.Hidden;
                                this.core[ii].set_decode_speed_level(0);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 2)
                {
                    // From span 2 the tile returns to span 1 at row idx/8, column idx%8, and the
                    // other tiles of its 2x2 block are shown again.
                    int idxcol = (idx % 8) / 2;
                    int idxrow = idx / 16;
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 8);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 8);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            int hcol = (ii % 8) / 2;
                            int hrow = ii / 16;

                            if (hcol == idxcol && hrow == idxrow)
                            {
                                canvass[ii].Visibility = Visibility.Visible;
                                this.core[ii].set_decode_speed_level(65536);
                                this.core[idx].set_use_2nd_stream(1);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }
            }
            else if (viewMode == 36) // 6x6
            {
                // 6x6 from full size shrinks to the tile's 3x3 quarter; other tiles still at span
                // 3 keep theirs, and span-1 tiles outside all such quarters are shown with the
                // second stream.
                if (ncols == 6)
                {
                    int hidecol = ((idx % 6) / 3);
                    int hiderow = (idx / 18);

                    int idxcol = 0, idxrow = 0;
                    int[,] dispplist = { { -1, -1 }, { -1, -1 }, { -1, -1 }, { -1, -1 } };
                    int plistcnt = 0;

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[idx].SetValue(Grid.ColumnSpanProperty, 3);
                            canvass[idx].SetValue(Grid.RowSpanProperty, 3);
                            canvass[idx].SetValue(Grid.RowProperty, hiderow * 3);
                            canvass[idx].SetValue(Grid.ColumnProperty, hidecol * 3);
                            this.core[idx].set_decode_speed_level(65536);
                            this.core[idx].set_use_2nd_stream(0);

                            dispplist[plistcnt, 0] = (ii % 6) / 3;
                            dispplist[plistcnt, 1] = ii / 18;
                            plistcnt++;
                            continue;
                        }

                        idxcol = (ii % 6) / 3;
                        idxrow = ii / 18;
                        if (idxcol == hidecol && idxrow == hiderow)
                        {
                            canvass[ii].Visibility = Visibility.Hidden;
                            this.core[ii].set_decode_speed_level(0);
                        }
                        else if ((int)canvass[ii].GetValue(Grid.ColumnSpanProperty) == 3)
                        {
                            dispplist[plistcnt, 0] = (ii % 6) / 3;
                            dispplist[plistcnt, 1] = ii / 18;
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(0);
                            plistcnt++;
                        }
                    }

                    // Second pass: span-1 tiles are hidden when a recorded quarter covers them and
                    // shown otherwise.
                    plistcnt = 0;
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii != idx && (int)canvass[ii].GetValue(Grid.ColumnSpanProperty) != 3)
                        {
                            int ishide = 0;
                            idxcol = (ii % 6) / 3;
                            idxrow = ii / 18;
                            for (int jj = 0; jj < 4; jj++)
                            {
                                if (idxcol == dispplist[jj, 0] && idxrow == dispplist[jj, 1])
                                {
                                    ishide = 1;
                                    break;
                                }
                            }
                            if (ishide == 1)
                            {
                                canvass[ii].Visibility = Visibility.Hidden;
                                this.core[ii].set_decode_speed_level(0);
                            }
                            else
                            {
                                canvass[ii].Visibility = Visibility.Visible;
                                this.core[ii].set_decode_speed_level(65536);
                                this.core[ii].set_use_2nd_stream(1);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else if (ncols == 3)  
                {
                    // From span 3 the tile returns to its home cell, and the rest of its quarter
                    // is shown again.
                    int hidecol = ((idx % 6) / 3);
                    int hiderow = (idx / 18);

                    int idxcol = 0, idxrow = 0;

                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 6);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 6);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            idxcol = (ii % 6) / 3;
                            idxrow = ii / 18;
                            if (idxcol == hidecol && idxrow == hiderow)
                            {
                                canvass[ii].Visibility = Visibility.Visible;
                                this.core[ii].set_decode_speed_level(65536);
                                this.core[idx].set_use_2nd_stream(1);
                            }
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }

            }
            else if (viewMode == 25) // 5x5
            {
                // 5x5: span 5 returns to the plain grid; span 1 leaves full screen when in
                // full-screen mode.
                if (ncols == 5)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 5);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 5);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }

            }
            else if (viewMode == 49) // 7x7
            {
                // 7x7 follows the 5x5 rule, with span 7 as full size.
                if (ncols == 7)
                {
                    for (ii = 0; ii < viewMode; ii++)
                    {
                        if (ii == idx)
                        {
                            canvass[ii].SetValue(Grid.ColumnSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowSpanProperty, 1);
                            canvass[ii].SetValue(Grid.RowProperty, idx / 7);
                            canvass[ii].SetValue(Grid.ColumnProperty, idx % 7);
                            this.core[ii].set_decode_speed_level(65536);
                            this.core[ii].set_use_2nd_stream(1);
                        }
                        else
                        {
                            canvass[ii].Visibility = Visibility.Visible;
                            this.core[ii].set_decode_speed_level(65536);
                        }
                    }

                    if (this.fullscrMode == 1)
                    {
                        this.fullscrModeViewChg--;
                    }
                }
                else
                {
                    if (fullscrMode == 1)
                    {
                        this.fullscrMode = 0;
                        this.fullscrModeViewChg = 0;

                        if (normalResolutionCb != null)
                        {
                            normalResolutionCb();
                        }
                    }
                }

            }
            else if (viewMode == 21) // 1+2 up->up
            {
                // 1+2: canvass[0], the large tile after any swap, goes back to its 2x2 slot
                // whichever tile was clicked, and tiles 1 and 2 are shown. The branches for 1+3,
                // 1+5, 1+7 and 1+12 below follow the same pattern, each with its own large-slot
                // span.
                canvass[0].SetValue(Grid.ColumnSpanProperty, 2);
                canvass[0].SetValue(Grid.RowSpanProperty, 2);
                canvass[0].SetValue(Grid.RowProperty, 0);
                canvass[0].SetValue(Grid.ColumnProperty, 0);
                for (ii = 1; ii < 3; ii++)
                {
                    canvass[ii].Visibility = Visibility.Visible;
                    this.core[ii].set_decode_speed_level(65536);
                }


                if (this.fullscrMode == 1)
                {
                    this.fullscrModeViewChg--;
                }
            }
            else if (viewMode == 31) // 1+3 up->up
            {
                canvass[0].SetValue(Grid.ColumnSpanProperty, 3);
                canvass[0].SetValue(Grid.RowSpanProperty, 2);
                canvass[0].SetValue(Grid.RowProperty, 0);
                canvass[0].SetValue(Grid.ColumnProperty, 0);
                for (ii = 1; ii < 4; ii++)
                {
                    canvass[ii].Visibility = Visibility.Visible;
                    this.core[ii].set_decode_speed_level(65536);
                }

                if (this.fullscrMode == 1)
                {
                    this.fullscrModeViewChg--;
                }
            }
            else if (viewMode == 51) // 1+5 up->up
            {
                canvass[0].SetValue(Grid.ColumnSpanProperty, 2);
                canvass[0].SetValue(Grid.RowSpanProperty, 2);
                canvass[0].SetValue(Grid.RowProperty, 0);
                canvass[0].SetValue(Grid.ColumnProperty, 0);
                for (ii = 1; ii < 6; ii++)
                {
                    canvass[ii].Visibility = Visibility.Visible;
                    this.core[ii].set_decode_speed_level(65536);
                }

                if (this.fullscrMode == 1)
                {
                    this.fullscrModeViewChg--;
                }
            }
            else if (viewMode == 71) // 1+7 up->up
            {
                canvass[0].SetValue(Grid.ColumnSpanProperty, 3);
                canvass[0].SetValue(Grid.RowSpanProperty, 3);
                canvass[0].SetValue(Grid.RowProperty, 0);
                canvass[0].SetValue(Grid.ColumnProperty, 0);
                for (ii = 1; ii < 8; ii++)
                {
                    canvass[ii].Visibility = Visibility.Visible;
                    this.core[ii].set_decode_speed_level(65536);
                }

                if (this.fullscrMode == 1)
                {
                    this.fullscrModeViewChg--;
                }
            }
            else if (viewMode == 121) // 1+12 up->up
            {
                // The 1+12 large slot returns to the centre, at row 1, column 1.
                canvass[0].SetValue(Grid.ColumnSpanProperty, 2);
                canvass[0].SetValue(Grid.RowSpanProperty, 2);
                canvass[0].SetValue(Grid.RowProperty, 1);
                canvass[0].SetValue(Grid.ColumnProperty, 1);
                for (ii = 1; ii < 13; ii++)
                {
                    canvass[ii].Visibility = Visibility.Visible;
                    this.core[ii].set_decode_speed_level(65536);
                }

                if (this.fullscrMode == 1)
                {
                    this.fullscrModeViewChg--;
                }
            }
            
        }

        /// <summary>
        /// Fills seven shared status images in ResourceGlobal.Instance. For each image, when an
        /// HTTP port is set and the server has the file, it is loaded from the server address, port
        /// and relative path, replacing any earlier image. While the slot is still null, a file at
        /// that relative path beside the executing assembly is tried, and when that throws, images
        /// packaged with the application are tried. Every failure is swallowed, so a slot can stay
        /// null.
        /// </summary>
        private void load_core_bitmaps()
        {
            string httpFile = default(string);

            if (ResourceGlobal.Instance.HttpPort != 0)
            {
                httpFile = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort + this.nosignalImgFile;
                if (ResourceGlobal.RemoteFileExists(httpFile))
                {
                    Uri uri = new Uri(httpFile);
                    try
                    {
                        ResourceGlobal.Instance.MyNosig = new BitmapImage(uri);
                    }
                    catch (Exception ex) { }
                }
            }

            // The local and packaged fallbacks run only while the shared slot is null, so a later
            // instance reuses what an earlier one loaded.
            if (ResourceGlobal.Instance.MyNosig == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyNosig = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + this.nosignalImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri uri1 = default(Uri);
                    // A matching custom vendor string first tries a vendor-specific packaged
                    // image; the generic packaged image is the last fallback.
                    if (customVendor == "norraren")
                    {
                        try
                        {
                            uri1 = new Uri("pack://application:,,,/Window_Main_Control;component/images/nosignal__" + customVendor + ".png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNosig = new BitmapImage(uri1);
                        }
                        catch
                        {
                        }
                    }

                    if (ResourceGlobal.Instance.MyNosig == null)
                    {
                        try
                        {
                            uri1 = new Uri("pack://application:,,,/Window_Main_Control;component/images/nosignal.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNosig = new BitmapImage(uri1);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The connecting, no-video and not-in-use images below follow the same order as the
            // no-signal image.
            if (ResourceGlobal.Instance.HttpPort != 0)
            {
                httpFile = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort + this.connectingImgFile;
                if (ResourceGlobal.RemoteFileExists(httpFile))
                {
                    Uri uri = new Uri(httpFile);
                    try
                    {
                        ResourceGlobal.Instance.MyConn = new BitmapImage(uri);
                    }
                    catch (Exception ex) { }
                }
            }

            if (ResourceGlobal.Instance.MyConn == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyConn = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + this.connectingImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri uri2 = default(Uri);
                    if (customVendor == "norraren")
                    {
                        try
                        {
                            uri2 = new Uri("pack://application:,,,/Window_Main_Control;component/images/connecting__" + customVendor + ".png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyConn = new BitmapImage(uri2);
                        }
                        catch
                        {
                        }
                    }

                    if (ResourceGlobal.Instance.MyConn == null)
                    {
                        try
                        {
                            uri2 = new Uri("pack://application:,,,/Window_Main_Control;component/images/connecting.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyConn = new BitmapImage(uri2);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            if (ResourceGlobal.Instance.HttpPort != 0)
            {
                httpFile = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort + this.noVideoImgFile;
                if (ResourceGlobal.RemoteFileExists(httpFile))
                {
                    Uri uri = new Uri(httpFile);
                    try
                    {
                        ResourceGlobal.Instance.MyNoVideo = new BitmapImage(uri);
                    }
                    catch (Exception ex) { }
                }
            }

            if (ResourceGlobal.Instance.MyNoVideo == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyNoVideo = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + this.noVideoImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri uri3 = default(Uri);
                    if (customVendor == "norraren")
                    {
                        // This vendor image uses a relative URI rather than a pack URI.
                        uri3 = new Uri("/images/novideo__" + customVendor + ".png", UriKind.Relative);
                        try
                        {
                            ResourceGlobal.Instance.MyNoVideo = new BitmapImage(uri3);
                        }
                        catch
                        {
                        }
                    }

                    if (ResourceGlobal.Instance.MyNoVideo == null)
                    {
                        try
                        {
                            uri3 = new Uri("pack://application:,,,/Window_Main_Control;component/images/novideo.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNoVideo = new BitmapImage(uri3);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            if (ResourceGlobal.Instance.HttpPort != 0)
            {
                httpFile = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort + this.noUseImgFile;
                if (ResourceGlobal.RemoteFileExists(httpFile))
                {
                    Uri uri = new Uri(httpFile);
                    try
                    {
                        ResourceGlobal.Instance.MyNoUse = new BitmapImage(uri);
                    }
                    catch (Exception ex) { }
                }
            }

            if (ResourceGlobal.Instance.MyNoUse == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyNoUse = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + this.noUseImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri uri4 = default(Uri);
                    if (customVendor == "norraren")
                    {
                        uri4 = new Uri("/images/nouse__" + customVendor + ".png", UriKind.Relative);
                        try
                        {
                            // The returned stream is not kept; if the call throws, MyNoUse stays
                            // null and the generic image below is tried.
                            Application.GetResourceStream(uri4);
                            ResourceGlobal.Instance.MyNoUse = new BitmapImage(uri4);
                        }
                        catch
                        {
                        }
                    }

                    if (ResourceGlobal.Instance.MyNoUse == null)
                    {
                        try
                        {
                            uri4 = new Uri("pack://application:,,,/Window_Main_Control;component/images/nouse.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNoUse = new BitmapImage(uri4);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The recording and motion images below have no vendor-specific variant: server, then
            // local file, then the packaged image.
            if (ResourceGlobal.Instance.HttpPort != 0)
            {
                httpFile = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort + this.recoffImgFile;
                if (ResourceGlobal.RemoteFileExists(httpFile))
                {
                    Uri uri = new Uri(httpFile);
                    try
                    {
                        ResourceGlobal.Instance.MyRecOff = new BitmapImage(uri);
                    }
                    catch (Exception ex) { }
                }
            }

            if (ResourceGlobal.Instance.MyRecOff == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyRecOff = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + this.recoffImgFile, UriKind.Absolute));
                }
                catch
                {
                    try
                    {
                        Uri uri10 = new Uri("pack://application:,,,/Window_Main_Control;component/images/rec_off.png", UriKind.RelativeOrAbsolute);
                        ResourceGlobal.Instance.MyRecOff = new BitmapImage(uri10);
                    }
                    catch
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.HttpPort != 0)
            {
                httpFile = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort + this.recingImgFile;
                if (ResourceGlobal.RemoteFileExists(httpFile))
                {
                    Uri uri = new Uri(httpFile);
                    try
                    {
                        ResourceGlobal.Instance.MyRecIng = new BitmapImage(uri);
                    }
                    catch (Exception ex) { }
                }
            }

            if (ResourceGlobal.Instance.MyRecIng == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyRecIng = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + this.recingImgFile, UriKind.Absolute));
                }
                catch
                {
                    try
                    {
                        Uri uri10 = new Uri("pack://application:,,,/Window_Main_Control;component/images/rec_ing.png", UriKind.RelativeOrAbsolute);
                        ResourceGlobal.Instance.MyRecIng = new BitmapImage(uri10);
                    }
                    catch
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.HttpPort != 0)
            {
                httpFile = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort + this.motingImgFile;
                if (ResourceGlobal.RemoteFileExists(httpFile))
                {
                    Uri uri = new Uri(httpFile);
                    try
                    {
                        ResourceGlobal.Instance.MyMotIng = new BitmapImage(uri);
                    }
                    catch (Exception ex) { }
                }
            }

            if (ResourceGlobal.Instance.MyMotIng == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyMotIng = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + this.motingImgFile, UriKind.Absolute));
                }
                catch
                {
                    try
                    {
                        Uri uri10 = new Uri("pack://application:,,,/Window_Main_Control;component/images/mot_ing.png", UriKind.RelativeOrAbsolute);
                        ResourceGlobal.Instance.MyMotIng = new BitmapImage(uri10);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per instance, guarded by isLoad. Creates maxCamsPerPage cores, each alone in
        /// its own canvas, and the same number of placeholders; cvpage starts as the identity
        /// mapping to canvass.
        /// </summary>
        private void init_core_elements()
        {
            if (isLoad == true)
            {
                return;
            }

            int i;
            // Core ids start at 1 for live sources and at 65 for any other sourceType: with 16
            // tiles, live ids are 1-16 and playback ids 65-80.
            int base_ = 1;

            core = new MediaElementCore[maxCamsPerPage];
            canvass = new Canvas[maxCamsPerPage];
            cvpage = new Canvas[maxCamsPerPage];
            cvnull = new Canvas[maxCamsPerPage];

            if (sourceType != 0)
            {
                base_ = base_ + 64;
            }

            for (i = 0; i < maxCamsPerPage; i++)
            {
                core[i] = new MediaElementCore(base_ + i, sourceType, customVendor);
                core[i].set_lscale_cb(new MediaElementCore.ScaleCallBack(core_lscale_cb));
                core[i].set_rscale_cb(new MediaElementCore.ScaleCallBack(core_rscale_cb));

                // The core's own mouse-up event is forwarded to this control's MouseUpHandler by
                // cv_mouse_up.
                core[i].MouseUpHandler -= new VideoMediaElementCore.MediaElementCore.MouseUpEventHandler(cv_mouse_up);
                core[i].MouseUpHandler += new VideoMediaElementCore.MediaElementCore.MouseUpEventHandler(cv_mouse_up);
                
                // Live cores report alarms and PTZ, and other cores report play time. Every core
                // reports snapshots, scale clicks and mouse-up.
                if (sourceType == 0)
                {
                    core[i].set_alarm_style_cb(new MediaElementCore.AlarmStyleCallBack(core_alarm_style_cb));
                    core[i].set_control_ptz_cb(new MediaElementCore.ControlPTZCB(core_control_ptz_cb));
                }
                else
                {
                    core[i].set_update_playtime_cb(new MediaElementCore.UpdatePlayTimeCB(core_update_playtime_cb));
                }

                core[i].set_snap_shot_cb(new MediaElementCore.SnapShotViewCB(core_snapshot_cb));

                canvass[i] = new Canvas();
                canvass[i].Children.Add(core[i]);
                // The core's Width and Height are bound to the canvas's actual size, so the core
                // follows its canvas as grid cells change.
                Binding myBinding = new Binding();
                myBinding.Source = canvass[i];
                myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                myBinding.Path = new PropertyPath("ActualWidth");
                core[i].SetBinding(Canvas.WidthProperty, myBinding);

                myBinding = new Binding();
                myBinding.Source = canvass[i];
                myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                myBinding.Path = new PropertyPath("ActualHeight");
                core[i].SetBinding(Canvas.HeightProperty, myBinding);

                cvpage[i] = canvass[i];
            }

            // Placeholders ignore hit testing, so clicks on them reach topgrid's top_left_mouse_up
            // rather than cv_left_mouse_up.
            for (i = 0; i < cvnull.Length; i++)
            {
                cvnull[i] = new Canvas();
                cvnull[i].Background = TryFindResource("style_GlobalBlackBorderBrush") as Brush;
                cvnull[i].IsHitTestVisible = false;
            }

            isLoad = true;
        }

        /// <summary>
        /// Adds every page canvas to topgrid once, at the page maximum. Later layouts only move and
        /// hide these children; only set_grid_view appends placeholder canvases after them, and
        /// none are removed. Every walk over topgrid.Children depends on that fixed order.
        /// </summary>
        private void init_grid_view()
        {
            int i, ncol = 1, nrow = 1;

            // A maximum outside this switch keeps one row and one column, and WPF then clamps
            // every canvas's row into that single cell.
            switch ( maxCamsPerPage )
            {
                case 64:
                    nrow = ncol = 8;
                    break;
                case 16:
                    nrow = ncol = 4;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    break;
                case 9:
                    nrow = ncol = 3;
                    break;
                case 4:
                    nrow = ncol = 2;
                    break;
            }

            topgrid.Children.Clear();
            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();
           
            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }

            // Each canvas is added once here; the layout methods later move it with Grid.SetRow
            // and Grid.SetColumn instead of re-adding it.
            for (i = 0; i < maxCamsPerPage; i++)
            {
                Grid.SetColumn(cvpage[i], (i % ncol));
                Grid.SetRow(cvpage[i], (i / ncol));
                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                cvpage[i].Visibility = Visibility.Visible;
                topgrid.Children.Add(cvpage[i]);
                cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
            }

            // topgrid's own handler runs after a canvas handler, because mouse-up bubbles from the
            // canvas to the grid.
            topgrid.MouseLeftButtonUp -= new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseLeftButtonUp += new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseRightButtonUp -= new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseRightButtonUp += new MouseButtonEventHandler(top_left_mouse_up);
        }

        /// <summary>
        /// Rebuilds only the rows and columns for viewMode; children are neither moved nor shown.
        /// Views outside the switch, including 25, 36, 49 and the 1+N codes, get a 1x1 grid here;
        /// set_view builds their real grid.
        /// </summary>
        private void assign_grid_view()
        {
            int i, ncol = 1, nrow = 1;

            switch(viewMode)
            {
                case 64:
                    nrow = ncol = 8;
                    break;
                case 16:
                    nrow = ncol = 4;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    break;
                case 9:
                    nrow = ncol = 3;
                    break;
                case 4:
                    nrow = ncol = 2;
                    break;
            }

            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();
            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }
        }

        /// <summary>
        /// Clears topgrid and adds back only the first viewMode page canvases before rebuilding the
        /// rows and columns, subscribing both the canvas and the grid handlers.
        /// </summary>
        private void assign_grid_view_old()
        {
            int i, ncol = 1, nrow = 1;

            switch (viewMode)
            {
                case 64:
                    nrow = ncol = 8;
                    break;
                case 16:
                    nrow = ncol = 4;
                    break;
                case 12:
                    ncol = 4;
                    nrow = 3;
                    break;
                case 9:
                    nrow = ncol = 3;
                    break;
                case 4:
                    nrow = ncol = 2;
                    break;
            }

            topgrid.Children.Clear();
            topgrid.RowDefinitions.Clear();
            topgrid.ColumnDefinitions.Clear();
            for (i = 0; i < nrow; i++)
            {
                RowDefinition r1 = new System.Windows.Controls.RowDefinition();
                r1.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.RowDefinitions.Add(r1);
            }
            for (i = 0; i < ncol; i++)
            {
                ColumnDefinition c1 = new System.Windows.Controls.ColumnDefinition();
                c1.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                topgrid.ColumnDefinitions.Add(c1);
            }

            for (i = 0; i < viewMode; i++)
            {
                Grid.SetColumn(cvpage[i], (i % ncol));
                Grid.SetRow(cvpage[i], (i / nrow));
                cvpage[i].SetValue(Grid.ColumnSpanProperty, 1);
                cvpage[i].SetValue(Grid.RowSpanProperty, 1);
                cvpage[i].Visibility = Visibility.Visible;
                topgrid.Children.Add(cvpage[i]);
                cvpage[i].MouseLeftButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseLeftButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseRightButtonUp -= new MouseButtonEventHandler(cv_left_mouse_up);
                cvpage[i].MouseRightButtonUp += new MouseButtonEventHandler(cv_left_mouse_up);
            }

            topgrid.MouseLeftButtonUp -= new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseLeftButtonUp += new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseRightButtonUp -= new MouseButtonEventHandler(top_left_mouse_up);
            topgrid.MouseRightButtonUp += new MouseButtonEventHandler(top_left_mouse_up);
        }

        /// <summary>
        /// Sizes every core in the canvas to the canvas's actual size minus border on each side;
        /// with border 2, a 320x240 canvas gives a 316x236 core.
        /// </summary>
        private void canvas_size_changed(object sender, SizeChangedEventArgs e)
        {
            Console.WriteLine("element canvas_size_changed");
            Canvas cv = (sender as Canvas);
            // Actual sizes are truncated to whole pixels before the border is subtracted.
            int ww = (int)cv.ActualWidth;
            int hh = (int)cv.ActualHeight;

            Console.WriteLine("Element canvas_size_changed {0} {1} {2}", ww, hh, cv.Children.Count);

            foreach (MediaElementCore core in cv.Children)
            {
                core.set_size(ww - border * 2, hh - border * 2);
            }
        }

        /// <summary>
        /// Selects the clicked canvas: it gets the focus brush, and its cores get focus 1 and the
        /// current audio mode. Other canvases in topgrid turn silver and placeholders black, and
        /// focusIdx becomes the clicked canvas's position. The event then bubbles to
        /// top_left_mouse_up, which takes focus and audio from every other core.
        /// </summary>
        private void cv_left_mouse_up(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Element cv_left_mouse_up");
            Canvas cv = (sender as Canvas);
            Brush nowb = TryFindResource("style_GlobalFocusedColorDefault") as Brush;
            cv.Background = nowb; 
            foreach (MediaElementCore core in cv.Children)
            {
                core.set_focus(1);
                core.play_audio(this.playAudio);
            }

            
            int ii = 0;
            // The position counted here is the value that focused_canvas and the alarm styling
            // compare against.
            foreach (Canvas child in topgrid.Children)
            {
                if (child != cv)
                {
                    child.Background = new SolidColorBrush(Colors.Silver);

                    foreach (Canvas cb in cvnull)
                    {
                        if (cb == child)
                        {
                            child.Background = new SolidColorBrush(Colors.Black);
                            break;
                        }
                    }
                }
                else
                {
                    focusIdx = ii;
                }
                ii++;
            }
        }

        /// <summary>
        /// Drops focus and audio on the cores of every canvas except the one at focusIdx, then
        /// marks the event handled so it goes no further.
        /// </summary>
        private void top_left_mouse_up(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Element top_left_mouse_up");
            int ii = 0;
            foreach (Canvas child in topgrid.Children)
            {
                foreach (MediaElementCore child2 in child.Children)
                {
                    if (ii != this.focusIdx)
                    {
                        child2.set_focus(0);
                        child2.play_audio(0);
                    }
                }
                ii++;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Exceptions from the host's handler are caught and dropped, so they do not reach the core
        /// that raised the mouse-up.
        /// </summary>
        private void cv_mouse_up(string addr, int camid)
        {
            if (MouseUpHandler != null)
            {
                try
                {
                    MouseUpHandler(addr, camid);
                }
                catch (Exception ex)
                {
                }

            }
        }

        /// <summary>
        /// Stops every video core when the control is unloaded; it does not set isQuit, so a
        /// reconnect thread keeps polling until its generation changes.
        /// </summary>
        private void unload(object sender, RoutedEventArgs e)
        {
            stop_stream();
        }

        #endregion
    }
}
