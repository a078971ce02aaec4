/*
 * A page hosts a timeline search control. Assigning TimelineControl hands that control and the app
 * locale to the search control. On the first assignment only, it also places the search control in
 * the page's main grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Window_Main_Control {

    /// <summary>
    /// Page_Camsel.xaml 的交互逻辑
    /// </summary>

    public partial class page_camsel : Page {

        private bool m_ControlAdded;

        //TimeLine control
        private UserControl m_TimelineCtl;
        /// <summary>
        /// Write-only; every assignment rebinds, so setting it again swaps the timeline the search
        /// control uses.
        /// </summary>
        public UserControl TimelineControl {
            set {
                m_TimelineCtl = value;

                bind_timeline_control ();
            }
        }

		public CTimeLine.TSearchCtl m_SearchCtl = new CTimeLine.TSearchCtl ();

        public page_camsel() {
            InitializeComponent();
        }

        void bind_timeline_control() {
            // The as-cast yields null when the assigned control is not a TimeLineCtl.
            var ctl = m_TimelineCtl as CTimeLine.TimeLineCtl;
            System.Console.WriteLine ("page_camsel bind_timeline_control Appinfo.numCams {0} {1}", AppInfo.numCams, AppInfo.maxPlaybackCam);
            m_SearchCtl.set_control(ctl, AppInfo.locale);
            if (!m_ControlAdded) {
                grid_main.Children.Add(m_SearchCtl);
                m_ControlAdded = true;
            }
        }

        private void Page_Camsel_Loaded (object sender, RoutedEventArgs e) {
            System.Console.WriteLine("page_camsel Page_Camsel_Loaded isbinded = {0}", m_ControlAdded);
        }

    }
}
