/*
 * Hosts a two-tab control, built in code on the first Loaded, with one tab for the alarm/event
 * list page and one for the playback timeline page. Events raised by those child pages go out to
 * the host through the public delegate fields. Each of those relays ignores a handler that is
 * unset or throws. Public methods pass the host's calls straight down to the child pages.
 * function_changed shows the timeline tab only in playback and the event tab otherwise. The app
 * type decides which device-query relays are wired.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalvaTor;

namespace Window_Main_Control
{
    /// <summary>
    /// page_func4.xaml 的互動邏輯
    /// </summary>
    public partial class page_func4 : Page
    {
        // Variable [Begin] //
        private bool m_PageLoaded = false;

        /// <summary>
        /// The host fills in the public delegate fields from here down. Each private relay near the
        /// end of the class calls one of them when a child page raises the matching event.
        /// </summary>
        public delegate void SliderStoppedEventHandler(DateTime local_time, uint utc_time);
        public SliderStoppedEventHandler TimelineSliderStoppedHandler;

        public delegate void SelectedCamChangedEventHandler(ulong mask);
        public SelectedCamChangedEventHandler TimelineSelectedCamChangedHandler;

        public delegate void MultiSourcePlaybackEventHandler(string[] addrlist, int[] camlist, int num);
        public MultiSourcePlaybackEventHandler MultiSourcePlaybackHandler;

        public delegate void AlarmUpdateEventHandler(string ip, int index, int type, int state);
        public AlarmUpdateEventHandler AlarmUpdateHandler;

        public delegate void EventPlaybackTriggerHandler(string ip, int port, int index, long time);
        public EventPlaybackTriggerHandler EventPlaybackHandler;

        public delegate void ImageViewActionHandler(string path, string msg);
        public ImageViewActionHandler ImageViewAction;

        public delegate void QueryDeviceInfoEventHandler(int type, int id, out string addr, out string name);
        public QueryDeviceInfoEventHandler QueryDeviceInfoHandler;

        public delegate void CMSQueryDeviceInfoEventHandler(int type, int id, string uuid, out string addr, out string name);
        public CMSQueryDeviceInfoEventHandler CMSQueryDeviceInfoHandler;

        public delegate void UpdateIOPanelEventHandler();
        public UpdateIOPanelEventHandler UpdateIOPanelHandler;

        /// <summary>
        /// These grids exist from construction, but each gets its frame child only on the first
        /// Loaded.
        /// </summary>
        public Grid GridEvent { get { return m_GridEvent; } }
        public Grid GridTimeline { get { return m_GridTimeline; } }
        public delegate void StreamOptionChangedEventHandler();
        public StreamOptionChangedEventHandler StreamOptionChanged;

        private Grid m_GridEvent = new Grid();
        private Grid m_GridTimeline = new Grid();

        private const string m_TagTimeline = "Timeline";
        /// <summary>
        /// Key under which the timeline page is stored in its frame's resources. In this class the
        /// string is used only as that key.
        /// </summary>
        private string m_GuidTimeline = "A64D88DD-4AEA-453B-A591-68C54936269B";
        private Frame m_FrameTimeline;
        /// <summary>
        /// Both child pages are created with this page, so the forwarding methods and TimelineCtl
        /// can reach them before the page has ever loaded, even though their tabs do not exist yet.
        /// </summary>
        private page_timeline m_PageTimeline = new page_timeline();
        public CTimeLine.TimeLineCtl TimelineCtl
        {
            get
            {
                return m_PageTimeline.TimelineCtl;
            }
        }
        private TabItem m_TabTimeline;

        private const string m_TagEvent = "Event";
        private string m_GuidEvent = "6C42E89F-9649-4565-81A3-3D5CDEAD76C2";
        private Frame m_FrameEvent;
        private page_almlist m_PageEvent = new page_almlist();
        private TabItem m_TabEvent;

        /// <summary>
        /// The host sets this. event_playback reads its Servers list in CMS modes. If it is unset
        /// when a CMS event playback arrives, the exception is caught and logged there.
        /// </summary>
        public TreeViewMainViewModel TreeViewMainViewModel { get; set; }
        // Variable [End] //
        public page_func4()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(Page_Func4_MouseLeftButtonDown);
            this.InitializeComponent();
        }

        private void Page_Func4_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_func4 Page_Func4_Loaded");

            // Tabs, frames and handler hookups are built once. Repeating them on a later Loaded,
            // after navigating away and back, would add duplicate tabs and throw on the duplicate
            // resource keys.
            if (!m_PageLoaded)
            {
                int fontsize = 12;
                // Taller screens get a larger header font: an AppHeight of 1080 gives 15, while
                // 768 or less keeps 12.
                if (AppInfo.AppHeight > 768)
                {
                    fontsize = 15;
                }

                StackPanel sp = new StackPanel();
                TextBlock tbtitle = new TextBlock();

                m_TabEvent = new TabItem();
                // One specific custom vendor setting switches the event tab title to an
                // alternative resource string. All others use the default title.
                if(AppInfo.Custom_Vendor == "vallerio_oem")
                {
                    tbtitle.Text = Window_Main_Control.Properties.Resources.string_panel_event_c;
                }
                else
                {
                    tbtitle.Text = Window_Main_Control.Properties.Resources.string_panel_event;
                }
                
                tbtitle.FontSize = fontsize;
                tbtitle.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
                tbtitle.TextAlignment = TextAlignment.Center;
                sp.Margin = new Thickness(5);
                sp.Children.Add(tbtitle);
                m_TabEvent.Header = sp;
                m_FrameEvent = new Frame();
                // Stores the page in the frame's resource dictionary under a fixed key.
                // ResourceDictionary.Add throws if the key is already present, which is one reason
                // this block runs only once.
                m_FrameEvent.Resources.Add(m_GuidEvent, m_PageEvent);
                m_FrameEvent.Navigate(m_PageEvent);
                m_GridEvent.Children.Add(m_FrameEvent);
                m_TabEvent.Content = m_GridEvent;
                // The event tab is added first, so it is index 0 and the timeline tab added below
                // is index 1. function_changed and the Loaded handler select tabs by these
                // indexes.
                tab_main.Items.Add(m_TabEvent);
                // Removing each handler before adding it leaves exactly one subscription even if
                // this wiring ran again.
                m_PageEvent.AlarmUpdateHandler -= alarm_update;
                m_PageEvent.AlarmUpdateHandler += alarm_update;
                m_PageEvent.EventPlaybackHandler -= new page_almlist.EventPlaybackTriggerHandler(event_playback);
                m_PageEvent.EventPlaybackHandler += new page_almlist.EventPlaybackTriggerHandler(event_playback);
                m_PageEvent.ImageViewAction -= new page_almlist.ImageViewActionHandler(image_view);
                m_PageEvent.ImageViewAction += new page_almlist.ImageViewActionHandler(image_view);

                // Single-server mode gets the plain device query and the IO panel update. CMS_P
                // gets the uuid-based query instead. Any other app type gets neither.
                if (AppInfo.Type == AppType.TYPE_SINGLE)
                {
                    m_PageEvent.QueryDeviceInfoHandler -= new page_almlist.QueryDeviceInfoEventHandler(query_deviceinfo);
                    m_PageEvent.QueryDeviceInfoHandler += new page_almlist.QueryDeviceInfoEventHandler(query_deviceinfo);
                    m_PageEvent.UpdateIOPanelHandler -= new page_almlist.UpdateIOPanelEventHandler(update_iopanel);
                    m_PageEvent.UpdateIOPanelHandler += new page_almlist.UpdateIOPanelEventHandler(update_iopanel);
                }
                else if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    m_PageEvent.CMSQueryDeviceInfoHandler -= new page_almlist.CMSQueryDeviceInfoEventHandler(cms_query_deviceinfo);
                    m_PageEvent.CMSQueryDeviceInfoHandler += new page_almlist.CMSQueryDeviceInfoEventHandler(cms_query_deviceinfo);
                }

                m_TabTimeline = new TabItem();
                sp = new StackPanel();
                tbtitle = new TextBlock();
                tbtitle.Text = Window_Main_Control.Properties.Resources.string_panel_timeline;
                tbtitle.FontSize = fontsize;
                tbtitle.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
                tbtitle.TextAlignment = TextAlignment.Center;
                sp.Margin = new Thickness(5);
                sp.Children.Add(tbtitle);
                m_TabTimeline.Header = sp;
                m_FrameTimeline = new Frame();
                m_FrameTimeline.Resources.Add(m_GuidTimeline, m_PageTimeline);
                m_FrameTimeline.Navigate(m_PageTimeline);
                m_GridTimeline.Children.Add(m_FrameTimeline);
                m_TabTimeline.Content = m_GridTimeline;
                tab_main.Items.Add(m_TabTimeline);
                // The timeline tab starts hidden, and function_changed makes it visible in
                // playback mode.
                m_TabTimeline.Visibility = Visibility.Collapsed;
                // Unlike the event page hookups, these use += alone and depend on the once-only
                // guard to avoid doubled calls.
                m_PageTimeline.SelectedCamChangedHandler += new page_timeline.SelectedCamChangedEventHandler(timeline_selectedcam_changed);
                m_PageTimeline.SliderStoppedHandler += new page_timeline.SliderStoppedEventHandler(timeline_slider_stopped);
                m_PageTimeline.StreamOptionChanged += new page_timeline.StreamOptionChangedEventHandler(streamoption_changed);
                if (AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    m_PageTimeline.MultiSourcePlaybackHandler += new page_timeline.MultiSourcePlaybackEventHandler(multi_source_playback);
                }
                tab_main.SelectionChanged += new SelectionChangedEventHandler(tabcontrol_selection_changed);
            }

            // Runs on every Loaded, not just the first, so returning to this page always selects
            // the event tab even when playback mode had selected the timeline. On the first
            // Loaded, function_changed then sets the tabs for the mode the app is already in.
            tab_main.SelectedIndex = 0;
            if (!m_PageLoaded)
            {
                function_changed();
            }
            m_PageLoaded = true;
        }

        /// <summary>
        /// Attached to tab_main.SelectionChanged but empty, so switching tabs has no side effect
        /// here.
        /// </summary>
        private void tabcontrol_selection_changed(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// This and the other pass-through methods below make no decision of their own. They call
        /// the timeline or event child page, which exists from construction.
        /// </summary>
        public void update_server(NodeDevice device)
        {
            m_PageTimeline.update_server(device);
        }

        public void ChangeHttpPort()
        {
            m_PageTimeline.ChangeHttpPort();
        }

        /// <summary>
        /// In FUNC_PLAY the timeline tab (index 1) is selected and shown and the event tab hidden;
        /// in every other function it is the reverse. The null checks let the host call this before
        /// the first Loaded has created the tabs. The index is still assigned on the empty tab
        /// control then.
        /// </summary>
        public void function_changed()
        {
            if (AppInfo.curFunc == AppFunction.FUNC_PLAY)
            {
                tab_main.SelectedIndex = 1;
                if (m_TabEvent != null)
                {
                    m_TabEvent.Visibility = Visibility.Collapsed;
                }
                if (m_TabTimeline != null)
                {
                    m_TabTimeline.Visibility = Visibility.Visible;
                }
            }
            else
            {
                tab_main.SelectedIndex = 0;
                if (m_TabEvent != null)
                {
                    m_TabEvent.Visibility = Visibility.Visible;
                }
                if (m_TabTimeline != null)
                {
                    m_TabTimeline.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void playback_update_slider_time(long time)
        {
            m_PageTimeline.update_slider_time(time);
        }

        /// <summary>
        /// C# requires stat to be assigned before returning, and the event page's out argument
        /// overwrites the initial zero.
        /// </summary>
        public void get_event_info(string addr, out UInt64 stat)
        {
            stat = 0;
            m_PageEvent.get_event_info(addr, out stat);
        }

        /// <summary>
        /// There are two overloads: this one carries a picture path, the second carries address and
        /// nvr_uuid. Both pass their arguments to the event page unchanged and in the same order.
        /// </summary>
        public void server_event_triggerred(int type, int arg, int time, int duration, string devname, string reason, string remark, string picpath)
        {
            m_PageEvent.server_event_triggerred(type, arg, time, duration, devname, reason, remark, picpath);
        }

        public void server_event_triggerred(int type, int arg, int time, int duration, string reason, string name, string addr, string devname, string nvr_uuid)
        {
            m_PageEvent.server_event_triggerred(type, arg, time, duration, reason, name, addr, devname, nvr_uuid);
        }

        public void unload_eventlist()
        {
            m_PageEvent.unload_eventlist();
        }

        public void update_locale()
        {
            m_PageEvent.update_locale();
        }

        /// <summary>
        /// Each relay below logs, calls the host's delegate and drops any exception. If the host
        /// left the delegate null, invoking it throws NullReferenceException, which the empty catch
        /// absorbs, so an unhooked event is ignored.
        /// </summary>
        private void timeline_slider_stopped(DateTime local_time, uint utc_time)
        {
            Console.WriteLine("page_func4 timeline_slider_stopped local_time {0}, utc_time {1}.", local_time, utc_time);
            try
            {
                TimelineSliderStoppedHandler(local_time, utc_time);
            }
            catch (Exception)
            {
            }
        }
        
        private void timeline_selectedcam_changed(UInt64 mask)
        {
            Console.WriteLine("page_func4 timeline_selectedcam_changed mask {0}.", mask);
            try
            {
                TimelineSelectedCamChangedHandler(mask);
            }
            catch (Exception)
            {
            }
        }
        
        private void multi_source_playback(String[] addrlist, int[] camlist, int n)
        {
            Console.WriteLine("page_func4 multi_source_palyback");
            try
            {
                MultiSourcePlaybackHandler(addrlist, camlist, n);
            }
            catch (Exception)
            {
            }
        }

        private void alarm_update(string ip, int index, int type, int state)
        {
            try
            {
                AlarmUpdateHandler(ip, index, type, state);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Single-server mode always plays back from the app's own server address and stream port
        /// and ignores devuuid. CMS modes look for the server whose UUID matches devuuid and use
        /// its address and data port.
        /// </summary>
        private void event_playback(string devuuid, int idx, long time)
        {
            try
            {
                if (AppInfo.Type == AppType.TYPE_SINGLE)
                {
                    EventPlaybackHandler(AppInfo.serverAddr, AppInfo.streamPort, idx, time);
                }
                else if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                {
                    Console.WriteLine("page_func4 event_playback {0} - {1}", TreeViewMainViewModel.Servers.Count, devuuid);
                    foreach (var server in TreeViewMainViewModel.Servers)
                    {
                        Console.WriteLine("page_func4 event_playback {0} - {1} -- {2}", server.ServerUUID, server.ServerName, devuuid);
                        // devuuid is parsed as a Guid on each comparison, and a string that is not
                        // a valid Guid throws FormatException, which is caught below. The first
                        // matching server fires the handler and ends the loop. With no match,
                        // nothing is played.
                        if (server.ServerUUID == new Guid(devuuid))
                        {
                            EventPlaybackHandler(server.ServerAddr, server.ServerDataPort, idx, time);
                            Console.WriteLine("page_func4 event_playback found {0} - {1} -- {2}", server.ServerUUID, server.ServerName, devuuid);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The arguments are logged with the message so a failed lookup, bad uuid or
                // missing handler can be traced.
                Console.WriteLine("page_func4 event_playback exception {0}\narg {1} - {2} - {3}", e.Message, devuuid, idx, time);
            }
        }

        /// <summary>
        /// addr and name start empty so they have a value when no handler is attached or it throws
        /// early. Otherwise the host's handler fills them, and they return to the event page
        /// through its out parameters.
        /// </summary>
        private void query_deviceinfo(int type, int idx, out string addr, out string name)
        {
            addr = string.Empty;
            name = string.Empty;
            Console.WriteLine("page_func4 query_deviceinfo type {0} idx {1}", type, idx);
            try
            {
                QueryDeviceInfoHandler(type, idx, out addr, out name);
            }
            catch (Exception)
            {
            }
        }

        private void cms_query_deviceinfo(int type, int idx, string uuid, out string addr, out string name)
        {
            addr = string.Empty;
            name = string.Empty;
            Console.WriteLine(string.Format("page_func4 cms_query_deviceinfo type {0} idx {1} uuid {2}", type, idx, uuid));
            try
            {
                CMSQueryDeviceInfoHandler(type, idx, uuid, out addr, out name);
            }
            catch (Exception)
            {
            }
        }

        private void update_iopanel()
        {
            Console.WriteLine("page_func4 update_iopanel");
            try
            {
                UpdateIOPanelHandler();
            }
            catch (Exception)
            {
            }
        }

        private void Page_Func4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops left-button presses on this page from bubbling
            // further up to parent elements.
            e.Handled = true;
        }

        private void image_view(string path, string msg)
        {
            Console.WriteLine("page_func4 image_view path: \"" + path + "\" msg: \"" + msg + "\"");
            try
            {
                ImageViewAction(path, msg);
            }
            catch (Exception)
            {
            }
        }

        private void streamoption_changed()
        {
            Console.WriteLine(String.Format("page_func4 streamoption_changed {0}", AppInfo.StreamOpt));
            try
            {
                StreamOptionChanged();
            }
            catch
            {
            }
        }
    }
}
