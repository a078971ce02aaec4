/*
 * A WPF user control for one video view. It exposes size, status-panel, border, focus and sync
 * settings, and holds the state used by decoding, audio, snapshot, tag-overlay and zoom-rectangle
 * work. The constructor runs in a fixed order. First it chooses the status-panel setup from the
 * view index and the source type. Then it fills the seven status images held by the shared
 * ResourceGlobal.Instance, trying an HTTP server, then the executable's folder, then pack
 * resources. Only after that does it call InitializeComponent, create the video decoder, allocate
 * the encoded-frame buffers and bind the overlay labels and border brush to m_caminfo. Sync
 * settings are held locally and also pushed to client whenever client is non-null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Shapes;
using System.Collections;
using System.Windows.Markup;
using System.Windows.Data;
using System.Reflection;
using System.Collections.Generic;

namespace VideoMediaElementCore
{
    public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Public backing fields for MyWidth and MyHeight. Writing these fields directly skips both
        /// the change notification and the set_size call that the properties make.
        /// </summary>
        public int myWidth;
        public int myHeight;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it passes this control as the
        /// sender.
        /// </summary>
        void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Acts only when the value actually changes, so assigning the same width twice fires no
        /// notification and no resize. set_size always receives both stored dimensions, so a width
        /// change reuses the current myHeight.
        /// </summary>
        public int MyWidth
        {
            get { return myWidth; }
            set
            {
                if (myWidth != value)
                {
                    myWidth = value;
                    RaisePropertyChanged("MyWidth");
                    set_size(myWidth, myHeight);
                }
            }
        }

        /// <summary>
        /// Mirror of MyWidth. A height change is passed to set_size together with the current
        /// myWidth.
        /// </summary>
        public int MyHeight
        {
            get { return myHeight; }
            set
            {
                if (myHeight != value)
                {
                    myHeight = value;
                    RaisePropertyChanged("MyHeight");
                    set_size(myWidth, myHeight);
                }
            }
        }

        /// <summary>
        /// Kept in the WPF property system rather than in a field. It is registered without
        /// metadata, so it reads 0 until the constructor sets it to 1.
        /// </summary>
        public int myVideoStatusPanelMode
        {
            get { return (int)GetValue(myVideoStatusPanelModeProperty); }
            set { SetValue(myVideoStatusPanelModeProperty, value); }
        }

        public static readonly DependencyProperty myVideoStatusPanelModeProperty =
            DependencyProperty.Register("myVideoStatusPanelMode", typeof(int), typeof(MediaElementCore));

        /// <summary>
        /// The constructor sets this mask to setupPanelStat (15) only when index is 0 or at least
        /// 129. For other indexes it keeps the registered default of 0.
        /// </summary>
        public int myVideoStatusPanelMask {
            get { return (int)GetValue(myVideoStatusPanelMaskProperty); }
            set { SetValue(myVideoStatusPanelMaskProperty, value); }
        }

        public static readonly DependencyProperty myVideoStatusPanelMaskProperty =
            DependencyProperty.Register("myVideoStatusPanelMask", typeof(int), typeof(MediaElementCore));
        
        /// <summary>
        /// Written by set_border. It reads 0 until set, because no default is registered.
        /// </summary>
        public int myBorderThickness
        {
            get { return (int)GetValue(myBorderThicknessProperty); }
            set { SetValue(myBorderThicknessProperty, value); }
        }

        public static readonly DependencyProperty myBorderThicknessProperty =
            DependencyProperty.Register("myBorderThickness", typeof(int), typeof(MediaElementCore));

        /// <summary>
        /// This is the second input of the MultiBinding on border_root.BorderBrush. Setting it
        /// makes BorderBrushConverter run again.
        /// </summary>
        public int myIsFocus
        {
            get { return (int)GetValue(myIsFocusProperty); }
            set { SetValue(myIsFocusProperty, value); }
        }

        public static readonly DependencyProperty myIsFocusProperty =
            DependencyProperty.Register("myIsFocus", typeof(int), typeof(MediaElementCore));

        public event MouseUpEventHandler MouseUpHandler;

        /// <summary>
        /// Ignores writes of the current value. Setting the mode to 0 also resets PlaySyncTime
        /// through its property, so a connected client receives SyncBaseTime 0 before SyncMode 0.
        /// Both this property and SyncMode write client.SyncMode, so whichever is set last is the
        /// value the client holds.
        /// </summary>
        public int PlaySyncMode
        {
            get { return playSyncMode; }
            set
            {
                if (playSyncMode != value)
                {
                    playSyncMode = value;

                    if (playSyncMode == 0)
                        PlaySyncTime = 0;

                    if (client != null)
                        client.SyncMode = value;
                }
            }
        }

        /// <summary>
        /// Updates the local value whether or not client exists. It forwards to client.SyncBaseTime
        /// only when client is non-null, so a value set before connection stays only in the field
        /// here.
        /// </summary>
        public long PlaySyncTime
        {
            get { return playSyncTime; }
            set
            {
                if (playSyncTime != value)
                {
                    playSyncTime = value;

                    if (client != null)
                        client.SyncBaseTime = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as PlaySyncMode, but with its own backing fields. Setting it to 0 clears
        /// SyncTime, which pushes 0 to a connected client's SyncBaseTime.
        /// </summary>
        public int SyncMode
        {
            get { return syncMode; }
            set
            {
                if (syncMode != value)
                {
                    syncMode = value;

                    if (value == 0)
                        SyncTime = 0;

                    if (client != null)
                        client.SyncMode = value;
                }
            }
        }

        /// <summary>
        /// Change-only setter. It writes the same client.SyncBaseTime that PlaySyncTime writes.
        /// </summary>
        public long SyncTime
        {
            get { return syncTime; }
            set
            {
                if (syncTime != value)
                {
                    syncTime = value;

                    if (client != null)
                        client.SyncBaseTime = value;
                }
            }
        }

        /// <summary>
        /// A plain field wrapper with no change check and no notification.
        /// </summary>
        public int ReportTime
        {
            get { return reportTime; }
            set { reportTime = value; }
        }

        /// <summary>
        /// Writes the myBorderThickness dependency property. The private border field is left
        /// unchanged.
        /// </summary>
        public void set_border(int border)
        {
            myBorderThickness = border;
        }

        /// <summary>
        /// Integer flags that start at 0.
        /// </summary>
        int receive_only = 0;

        int decode_only = 0;

#region dewarp
        /// <summary>
        /// Dewarp settings. The view angle starts at 360 and the scale starts at the maximum of
        /// 1.0.
        /// </summary>
        int dewarp_type = 0;

        int dewarp_mode = 0;

        int dewarp_degree = 360;

        int dewarp_skip = 1;

        int dewarp_pos = 0;

        int dewarp_base_pos = 0;

        int dewarp_base_y = 0;

        /// <summary>
        /// With these constants, going from 1.0 down to 0.1 takes 18 steps of 0.05.
        /// </summary>
        const float dewarp_scale_max = 1.0f;

        const float dewarp_scale_min = (float)0.1;

        const float dewarp_scale_step = (float)0.05;

        float dewarp_scale = 1.0f;
#endregion

        int do_deinterlace = 0;

        /// <summary>
        /// Holds -1 until the constructor copies in the index argument. That argument is 0 when the
        /// parameterless constructor is used.
        /// </summary>
        int index = -1;

        int print_msg = 1;

        bool force_gc_collect = false;

        SourceType srcType;

        StreamInfo sinfo;

        byte playuse2ndstream = 0;

        /// <summary>
        /// Unix epoch reference. AddSeconds(0d) leaves the value unchanged.
        /// </summary>
        DateTime tbase = new DateTime(1970, 1, 1).AddSeconds(0d);

        /// <summary>
        /// A second fixed reference time, kept separately from tbase.
        /// </summary>
        DateTime timeBase = new DateTime(2012, 1, 1);
        private DateTime timeCur;

        long lastLeftUpTicks = 0;
        long lastRightUpTicks = 0;
        int leftClick = 0;
        int rightClick = 0;
        int leftDown = 0;

        /// <summary>
        /// These three values are the possible starting choices for statDpStat. The field defaults
        /// to livePanelStat until the constructor picks one.
        /// </summary>
        const int playbackPanelStat = 9;

        const int setupPanelStat = 15;
        const int livePanelStat = 63;
        int statDpStat = livePanelStat;

        bool m_appQuit = false;

        /// <summary>
        /// Default element size of 320 by 240.
        /// </summary>
        int eleWidth = 320;
        int eleHeight = 240;

        bool m_Loaded = false;

        int isFocus = 0;

        int sizeChg1 = 0;
        int sizeChg2 = 0;

        int border = 0;

        /// <summary>
        /// Starts true and is not changed before the constructor checks it. So statDpStat always
        /// ends up as setupPanelStat after construction.
        /// </summary>
        bool isDemo = true;

        bool m_isVisible = false;

        bool m_VideoSourceIsSetToNull = false;

        int keepAspectRatio = 0;
        /// <summary>
        /// Starts at 1, unlike keepAspectRatio, which starts at 0.
        /// </summary>
        int keepAspectRatonChg = 1;

        int freezeVideo = 0;

        /// <summary>
        /// Snapshot settings. The extension defaults to ".jpg", and the path and filename start
        /// empty.
        /// </summary>
        int snapShotReq = 0;
        int snapShotSize = 0;

        string snapShotPath = string.Empty;
        string snapShotExt = ".jpg";
        string snapShotFilename = string.Empty;

        int snapShotWidth = 0;
        int snapShotHeight = 0;
        int snapShotObjPos = 0;
        int snapShotKeepRatio = 0;
        int snapShotOpenDlg = 0;

        private WriteableBitmap snapBmp;

        /// <summary>
        /// Image paths beginning with "/". They are appended to an HTTP host:port prefix or to the
        /// assembly folder, so no extra separator is needed.
        /// </summary>
        const string nosignalImgFile = "/images/nosignal.png";
        const string connectingImgFile = "/images/connecting.png";
        const string noVideoImgFile = "/images/novideo.png";
        const string noUseImgFile = "/images/nouse.png";
        const string recoffImgFile = "/images/rec_off.png";
        const string recingImgFile = "/images/rec_ing.png";
        const string motingImgFile = "/images/mot_ing.png";

        string customVendor = string.Empty;

        /// <summary>
        /// The image element used for video, created when the field is initialised.
        /// </summary>
        System.Windows.Controls.Image videoImage = new System.Windows.Controls.Image();

        WriteableBitmap videoBmp;

        Border tagBgBorder = new Border();
        ScalableTextBlock tagSTBlock = new ScalableTextBlock();

        /// <summary>
        /// Tag overlay settings. tagLineNumber and tagScrollInterval start from the Default and Def
        /// constants, so they can be reset to them later.
        /// </summary>
        const string tagFont = "PMingLiU";

        const int DefaultTagLineNumber = 12;
        int tagLineNumber = DefaultTagLineNumber;

        const int tagScrollIntervalDef = 300;

        int tagScrollInterval = tagScrollIntervalDef;
        const double tagHeightScale = 1.0;

        const int DefaultTagHeightDiv = 20;
        int tagHeightDiv = DefaultTagHeightDiv;

        private Thread tagMultiLineThr;

        #region rectangle
        /// <summary>
        /// Rectangle and zoom state. The canvas, image, rectangles, transform and clip geometry are
        /// all created once per control at field initialisation.
        /// </summary>
        bool rectDrawing = false;
        System.Windows.Point startPoint;
        System.Windows.Point endPoint;

        Canvas clipCanvas = new Canvas();
        Image clipImage = new Image();

        Rectangle ptzRect = new Rectangle();
        Rectangle minPtzRect = new Rectangle();

        Size maincvPreSize;
        Point centerP;

        ScaleTransform ScaleTr = new ScaleTransform();

        /// <summary>
        /// Starts at 1, meaning no scaling until it is changed.
        /// </summary>
        double scaleFactor = 1;

        RectangleGeometry ClipRctGeo = new RectangleGeometry();
        System.Windows.Shapes.Path ClipPath = new System.Windows.Shapes.Path();
        #endregion

        /// <summary>
        /// Stays null until assigned outside the constructor. The four sync setters check for null
        /// before forwarding to it.
        /// </summary>
        SolrevexVideoSourceReader client;
        apfParser parser;
        apfParser.ApfInfo apfinfo;
        FileStreamInfo fileinfo;

        /// <summary>
        /// vDecoder is created and initialised in the constructor. aDecoder is not set there.
        /// </summary>
        DecoderLib vDecoder;
        DecoderLib aDecoder;

        const int ticksBound = 40;

        /// <summary>
        /// The constructor allocates both buffers at 1024 * 1024 = 1,048,576 bytes each.
        /// </summary>
        byte[] video_enc_data;
        byte[] p_video_enc_data;
        /// <summary>
        /// 32 * 1024 = 32,768 bytes, allocated at field initialisation.
        /// </summary>
        byte[] audio_enc_data = new byte[32 * 1024];

        int audioRecvd = 0;

        /// <summary>
        /// 512 * 1024 = 524,288 bytes. This size is used for audio_raw_data, which audioReadHead
        /// and audioWriteHead index.
        /// </summary>
        const int audioBufferSize = (512 * 1024);

        ReadMode readMode = ReadMode.STREAM;

        int lastFrameN = 0;
        int lastDecFrameN = 0;
        DateTime lastFrameT = DateTime.Now;

        /// <summary>
        /// Integer stop and running flags, one pair per worker thread, all starting at 0.
        /// </summary>
        int videoThrStop = 0;
        int videoThrRunning = 0;

        int updateThrStop = 0;
        int updateThrRunning = 0;

        int playAudio = 0;
        int audioThrStop = 0;
        int audioThrRunning = 0;

        int audioPlayThrStop = 0;
        int audioPlayThrRunning = 0;

        byte[] audio_raw_data = new byte[audioBufferSize];
        int audioReadHead = 0;
        int audioWriteHead = 0;

        byte[] audioPlayBuffer = null;


        int mainThrRunning = 0;
        int mainThrStop = 0;
        int playThrRunning = 0;
        int stopThrRunning = 0;
        Thread playThr = null;
        Thread stopThr = null;
        Thread videoWorkerThr;
        Thread audioDecoderThr; 
        Thread audioPlayerThr;

        Thread updateWorkerThr;

        string aesKey = "1234567890123456";
        string extraInfo = string.Empty;
        int playState = 0;
        /// <summary>
        /// Starts at 1. The constructor sets it to 0 for REMOTE_FILE and LOCAL_FILE sources that
        /// take the non-setup index branch.
        /// </summary>
        int playSpeed = 1;
        int playcmd = 0;

        /// <summary>
        /// Backing fields for PlaySyncMode and PlaySyncTime. Writing them directly skips the push
        /// to client.
        /// </summary>
        int playSyncMode = 0;
        long playSyncTime = 0;

        int syncMode = 0;
        long syncTime = 0;

        int reportTime = 0;

        int decodeSpeedLevel = 1;
        int decodeMode = 1;

        #region Tag
        long tagstarttime = 0;
        long tagendtime = 0;
        string tagtext = string.Empty;
        /// <summary>
        /// Tag text keyed by a 64-bit value. The tag worker thread fields follow.
        /// </summary>
        Dictionary<Int64, String> tagdic = new Dictionary<Int64, String>();
        bool tagisshow = false;
        Thread checkTagWorkerThr;
        int checkTagThrStop = 0;
        int checkTagThrRunning = 0;
        #endregion

        /// <summary>
        /// Created once, when the field is initialised. The constructor's bindings hold this exact
        /// instance as their Source, so assigning a new CameraInfo to this field later would not
        /// redirect them.
        /// </summary>
        CameraInfo m_caminfo = new CameraInfo();

        

        /// <summary>
        /// Public callback fields that the host can assign directly. They are null until set.
        /// </summary>
        public MediaElementCore.ScaleCallBack lscalecb;
        public MediaElementCore.ScaleCallBack rscalecb;
        public MediaElementCore.AlarmStyleCallBack almstylecb;

        public MediaElementCore.UpdatePlayTimeCB updateplaytimecb;

        public MediaElementCore.ControlPTZCB controlptzcb;
        public MediaElementCore.SnapShotViewCB snapshotcb;

        /// <summary>
        /// Snapshot events. They have no subscribers until the host attaches handlers.
        /// </summary>
        public event SnapShotCB2 snapshotcb2;

        public event SnapShotCB3 snapshotcb3;

        bool new_imple = false;

        StreamAttr m_StreamAttr = new StreamAttr();

        /// <summary>
        /// Threads for the live receive, decode, render and tag stages, each paired with an integer
        /// status field.
        /// </summary>
        Thread m_ThrRecvLive = null;
        Thread m_ThrDecLive = null;
        Thread m_ThrRenderLive = null;
        Thread m_ThrTagLive = null;

        int m_ThrRecvLiveStat = 0;
        int m_ThrDecLiveStat = 0;
        int m_ThrRenderLiveStat = 0;
        int m_ThrTagLiveStat = 0;

        Thread m_MainPlayThr = null;
        int m_MainPlayThrStat = 0;

        /// <summary>
        /// Frame counters for received, received I, decoded and rendered frames. All start at 0.
        /// </summary>
        int m_VFrameRecv = 0;
        int m_VIFrameRecv = 0;
        int m_VFrameDec = 0;
        int m_VFrameRender = 0;

        Queue<VideoFrame> m_EncVideoQ = new Queue<VideoFrame>();

        /// <summary>
        /// Uses index 0, source type 0 and an empty vendor. Index 0 always takes the setup-mask
        /// branch of the main constructor.
        /// </summary>
        public MediaElementCore(int index = 0) : this(index, 0, string.Empty)
        {
        }

        /// <summary>
        /// Same as the three-argument constructor with an empty vendor string. With an empty vendor
        /// the vendor-specific image steps never match.
        /// </summary>
        public MediaElementCore(int index, int srcType) : this(index, srcType, string.Empty)
        {
        }

        /// <summary>
        /// The int source type is cast to SourceType without a range check. The vendor string is
        /// used only to choose vendor-specific image resources.
        /// </summary>
        public MediaElementCore(int index, int srcType, string customvendor)
        {
            this.index = index;
            this.srcType = (SourceType)srcType;
            this.customVendor = customvendor;

            this.myVideoStatusPanelMode = 1;

            // Example: index 0 or index 200 sets myVideoStatusPanelMask to 15 and leaves
            // statDpStat alone. Index 5 with LOCAL_FILE sets statDpStat to 9 and playSpeed to 0.
            // Index 5 with any other source sets statDpStat to 63.
            if (index == 0 || index >= 129)
            {
                this.myVideoStatusPanelMask = setupPanelStat;

            }
            else
            {
                if ((this.srcType == SourceType.REMOTE_FILE) ||
                    (this.srcType == SourceType.LOCAL_FILE))
                {
                    this.statDpStat = playbackPanelStat;
                    this.playSpeed = 0;
                }
                else
                {
                    this.statDpStat = livePanelStat;
                }
            }

            // One string variable is reused for all seven HTTP image URLs.
            string nosigfileaddr = string.Empty;

            // Each shared image is fetched only while its ResourceGlobal slot is null, so the
            // first control created in a process fills it and later ones skip this work. The HTTP
            // attempt runs only when HttpPort is non-zero and RemoteFileExists returns true. Any
            // load exception is swallowed and the slot stays null.
            if ((ResourceGlobal.Instance.HttpPort != 0) &&
                (ResourceGlobal.Instance.MyNosig == null))
            {
                nosigfileaddr = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort.ToString() + nosignalImgFile;

                if (ResourceGlobal.RemoteFileExists(nosigfileaddr))
                {
                    Uri uriSource = new Uri(nosigfileaddr);

                    try
                    {
                        ResourceGlobal.Instance.MyNosig = new BitmapImage(uriSource);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            // Second source: the file under the folder of the executing assembly. GetDirectoryName
            // returns no trailing separator, and the constant supplies the leading "/".
            if (ResourceGlobal.Instance.MyNosig == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyNosig = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + nosignalImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri nosigloaduri = null;

                    // The vendor-specific pack image "nosignal__" plus the vendor plus ".png" is
                    // tried only for that one vendor value. For any other vendor, or if this
                    // fails, the generic pack image below is used.
                    if (customVendor == "norraren")
                    {
                        try
                        {
                            nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/" + "nosignal__" + customVendor + ".png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNosig = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }

                    // Last fallback, the image from the Window_Main_Control assembly's resources.
                    // If this also throws, MyNosig stays null.
                    if (ResourceGlobal.Instance.MyNosig == null)
                    {
                        try
                        {
                            nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/nosignal.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNosig = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The connecting image uses the same three-stage chain as the no-signal image, writing
            // to MyConn.
            if ((ResourceGlobal.Instance.HttpPort != 0) &&
                (ResourceGlobal.Instance.MyConn == null))
            {
                nosigfileaddr = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort.ToString() + connectingImgFile;

                if (ResourceGlobal.RemoteFileExists(nosigfileaddr))
                {
                    Uri uriSource = new Uri(nosigfileaddr);

                    try
                    {
                        ResourceGlobal.Instance.MyConn = new BitmapImage(uriSource);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.MyConn == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyConn = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + connectingImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri nosigloaduri = null;

                    if (customVendor == "norraren")
                    {
                        try
                        {
                            nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/" + "connecting__" + customVendor + ".png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyConn = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }

                    if (ResourceGlobal.Instance.MyConn == null)
                    {
                        try
                        {
                            nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/connecting.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyConn = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The no-video image follows the same chain into MyNoVideo.
            if ((ResourceGlobal.Instance.HttpPort != 0) &&
                (ResourceGlobal.Instance.MyNoVideo == null))
            {
                nosigfileaddr = "http://" +
                                ResourceGlobal.Instance.ServerAddr + ":" +
                                ResourceGlobal.Instance.HttpPort.ToString() + noVideoImgFile;

                if (ResourceGlobal.RemoteFileExists(nosigfileaddr))
                {
                    Uri uriSource = new Uri(nosigfileaddr);

                    try
                    {
                        ResourceGlobal.Instance.MyNoVideo = new BitmapImage(uriSource);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.MyNoVideo == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyNoVideo = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + noVideoImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri nosigloaduri = null;

                    // Unlike the pack URIs used for the other images, the vendor image here is a
                    // relative Uri. It is built before the try, so only the BitmapImage
                    // construction is guarded.
                    if (customVendor == "norraren")
                    {
                        nosigloaduri = new Uri("/images/" + "novideo__" + customVendor + ".png", UriKind.Relative);

                        try
                        {
                            ResourceGlobal.Instance.MyNoVideo = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }

                    if (ResourceGlobal.Instance.MyNoVideo == null)
                    {
                        try
                        {
                            nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/novideo.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNoVideo = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The not-in-use image goes into MyNoUse. Its vendor step uses the same relative-Uri
            // form as the no-video image.
            if ((ResourceGlobal.Instance.HttpPort != 0) &&
                (ResourceGlobal.Instance.MyNoUse == null))
            {
                nosigfileaddr = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort.ToString() + noUseImgFile;

                if (ResourceGlobal.RemoteFileExists(nosigfileaddr))
                {
                    Uri uriSource = new Uri(nosigfileaddr);

                    try
                    {
                        ResourceGlobal.Instance.MyNoUse = new BitmapImage(uriSource);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.MyNoUse == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyNoUse = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + noUseImgFile, UriKind.Absolute));
                }
                catch
                {
                    Uri nosigloaduri = null;

                    if (customVendor == "norraren")
                    {
                        nosigloaduri = new Uri("/images/" + "nouse__" + customVendor + ".png", UriKind.Relative);

                        try
                        {
                            ResourceGlobal.Instance.MyNoUse = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }

                    if (ResourceGlobal.Instance.MyNoUse == null)
                    {
                        try
                        {
                            nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/nouse.png", UriKind.RelativeOrAbsolute);
                            ResourceGlobal.Instance.MyNoUse = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            
            // The recording-off image has no vendor-specific step. After the assembly-folder
            // attempt it goes straight to the generic pack resource.
            if ((ResourceGlobal.Instance.HttpPort != 0) &&
                (ResourceGlobal.Instance.MyRecOff == null))
            {
                nosigfileaddr = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort.ToString() + recoffImgFile;

                if (ResourceGlobal.RemoteFileExists(nosigfileaddr))
                {
                    Uri uriSource = new Uri(nosigfileaddr);

                    try
                    {
                        ResourceGlobal.Instance.MyRecOff = new BitmapImage(uriSource);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.MyRecOff == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyRecOff = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + recoffImgFile, UriKind.Absolute));
                }
                catch
                {
                    try
                    {
                        Uri nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/rec_off.png", UriKind.RelativeOrAbsolute);
                        ResourceGlobal.Instance.MyRecOff = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                    }
                    catch
                    {
                    }
                }
            }

            // The recording-in-progress image goes into MyRecIng, using the same vendor-free chain
            // as MyRecOff.
            if ((ResourceGlobal.Instance.HttpPort != 0) &&
                (ResourceGlobal.Instance.MyRecIng == null))
            {
                nosigfileaddr = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort.ToString() + recingImgFile;

                if (ResourceGlobal.RemoteFileExists(nosigfileaddr))
                {
                    Uri uriSource = new Uri(nosigfileaddr);

                    try
                    {
                        ResourceGlobal.Instance.MyRecIng = new BitmapImage(uriSource);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.MyRecIng == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyRecIng = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + recingImgFile, UriKind.Absolute));
                }
                catch
                {
                    try
                    {
                        Uri nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/rec_ing.png", UriKind.RelativeOrAbsolute);
                        ResourceGlobal.Instance.MyRecIng = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                    }
                    catch
                    {
                    }
                }
            }

            // The motion image goes into MyMotIng, using the same vendor-free chain.
            if ((ResourceGlobal.Instance.HttpPort != 0) &&
                (ResourceGlobal.Instance.MyMotIng == null))
            {
                nosigfileaddr = "http://" + ResourceGlobal.Instance.ServerAddr + ":" + ResourceGlobal.Instance.HttpPort.ToString() + motingImgFile;

                if (ResourceGlobal.RemoteFileExists(nosigfileaddr))
                {
                    Uri uriSource = new Uri(nosigfileaddr);

                    try
                    {
                        ResourceGlobal.Instance.MyMotIng = new BitmapImage(uriSource);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ResourceGlobal.Instance.MyMotIng == null)
            {
                try
                {
                    ResourceGlobal.Instance.MyMotIng = new BitmapImage(
                        new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + motingImgFile, UriKind.Absolute));
                }
                catch
                {
                    try
                    {
                        Uri nosigloaduri = new Uri("pack://application:,,,/Window_Main_Control;component/images/mot_ing.png", UriKind.RelativeOrAbsolute);
                        ResourceGlobal.Instance.MyMotIng = new System.Windows.Media.Imaging.BitmapImage(nosigloaduri);
                    }
                    catch
                    {
                    }
                }
            }

            // Runs after the index-based choice, so it overrides any playback or live value with
            // setupPanelStat.
            if (isDemo)
                this.statDpStat = setupPanelStat;


            // Loads the markup that assigns the named labels and border_root. Everything below
            // that refers to them has to come after this call.
            InitializeComponent();

            InitializeElement();

            // Numbered console markers trace how far construction got, from 1 up to 5.
            Console.WriteLine(String.Format("MediaElementCore {0} - 1", index));

            reset_info();

            // The decoder is created and globally initialised once for each control instance.
            vDecoder = new DecoderLib();
            vDecoder.decoder_global_init(513);

            video_enc_data = new byte[1024 * 1024];
            p_video_enc_data = new byte[1024 * 1024];

            // These DataContext assignments do not decide what the labels show. Every binding
            // below sets an explicit Source, which takes precedence over DataContext.
            label_name_1.DataContext = m_caminfo;
            label_name_2.DataContext = m_caminfo;
            label_recstat_1.DataContext = m_caminfo;
            label_recstat_2.DataContext = m_caminfo;

            Console.WriteLine(String.Format("MediaElementCore {0} - 2", index));


            // Both copies of each label, _1 and _2, share one Binding object, so the pair always
            // shows the same CameraInfo value.
            Binding b = new Binding();
            b.Source = m_caminfo;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            b.Path = new PropertyPath("MyName");
            label_name_1.SetBinding(ContentControl.ContentProperty, b);
            label_name_2.SetBinding(ContentControl.ContentProperty, b);

            // MyRecordStat is passed through RecordStatIconConverter before it becomes the label
            // content.
            b = new Binding();
            b.Source = m_caminfo;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            b.Path = new System.Windows.PropertyPath("MyRecordStat");
            b.Converter = new RecordStatIconConverter();
            label_recstat_1.SetBinding(ContentControl.ContentProperty, b);
            label_recstat_2.SetBinding(ContentControl.ContentProperty, b);

            // The time labels show the MyVideoTimeStampStr text without a converter.
            b = new Binding();
            b.Source = m_caminfo;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            b.Path = new PropertyPath("MyVideoTimeStampStr");
            label_time_1.SetBinding(ContentControl.ContentProperty, b);
            label_time_2.SetBinding(ContentControl.ContentProperty, b);

            Console.WriteLine(String.Format("MediaElementCore {0} - 3", index));

            // MyMotionStat is passed through MotionStatIconConverter for both motion labels.
            b = new Binding();
            b.Source = m_caminfo;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            b.Path = new System.Windows.PropertyPath("MyMotionStat");
            b.Converter = new MotionStatIconConverter();
            label_motstat_1.SetBinding(ContentControl.ContentProperty, b);
            label_motstat_2.SetBinding(ContentControl.ContentProperty, b);

            Console.WriteLine(String.Format("MediaElementCore {0} - 4", index));

            // Guarded so that a failure in the border binding is logged and construction still
            // reaches the end.
            try
            {
                Console.WriteLine(String.Format("MediaElementCore {0} - 4.1", index));

                MultiBinding mb1 = new MultiBinding();

                Console.WriteLine(String.Format("MediaElementCore {0} - 4.2", index));

                mb1.Converter = new BorderBrushConverter();

                Console.WriteLine(String.Format("MediaElementCore {0} - 4.3", index));

                // A binding with no Path passes the control itself as the converter's first value.
                // The converter gets the values in order: the control, myIsFocus and MyMotionStat.
                mb1.Bindings.Add(new Binding { Source = this });

                Console.WriteLine(String.Format("MediaElementCore {0} - 4.4", index));

                mb1.Bindings.Add(new Binding("myIsFocus") { Source = this });

                Console.WriteLine(String.Format("MediaElementCore {0} - 4.5", index));

                // This input re-evaluates the brush only if m_caminfo reports a MyMotionStat
                // change.
                mb1.Bindings.Add(new Binding("MyMotionStat") { Source = m_caminfo });

                Console.WriteLine(String.Format("MediaElementCore {0} - 4.6", index));

                mb1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // Only logs. If border_root is null, the SetBinding call below throws, and the
                // catch leaves the border without this binding.
                if (border_root == null)
                {
                    Console.WriteLine(String.Format("MediaElementCore {0} - 4.7 border_root is null", index));
                }
                else
                {
                    Console.WriteLine(String.Format("MediaElementCore {0} - 4.7 border_root is not null", index));
                }

                border_root.SetBinding(Border.BorderBrushProperty, mb1);

                Console.WriteLine(String.Format("MediaElementCore {0} - 4.8", index));
            }
            catch (System.Exception ex)
            {
                // Prints only the message text. The control keeps whatever border brush the markup
                // gives it.
                Console.WriteLine(ex.Message);
            }

            Console.WriteLine(String.Format("MediaElementCore {0} - 5", index));
        }
    }
}
