/*
 * Lets the user list, add, modify and delete event rules held on a device, working through CGI
 * requests. When the page loads it reads connection and language settings from global_vars and
 * asks the device for its input and output counts. It then fills the editor's combo boxes and the
 * per-output rows, fetches the events into event_list and mirrors them into listView_event as
 * EventListData rows. Selecting a row copies that event into the editor. Add, Modify, Delete and
 * Delete All set ACTION, and Apply carries out the pending change on event_list, sends the whole
 * list back and then reloads it from the device. The list view and event_list must stay
 * index-aligned, because deletion and modification use the view index directly on event_list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SetupHelperDll;
using System.Xml.XPath;

namespace CmsSetupUI
{
    /// <summary>
    /// Event_Page.xaml 的互動邏輯
    /// </summary>

    public partial class Event_Page : Page
    {
        /// <summary>
        /// cam_num stays at 32, while din_num and dout_num are overwritten by get_dio_num from the
        /// device's reply. These counts size the source lists and the digital output rows.
        /// </summary>
        public Int32 cam_num = 32;
        public Int32 din_num = 24;
        public Int32 dout_num = 18;

        /// <summary>
        /// These connection defaults are replaced by initial_global_variables on every Loaded
        /// event, before any CGI request is made.
        /// </summary>
        public string nvr_ip = "192.168.1.12";
        public string login_name = "admin";
        public string login_passwd = "admin";
        Int32 web_port = 80;

        /// <summary>
        /// The same relative CGI path is used both to read the event list and to save it.
        /// </summary>
        const string EVENTCFG_CGI_URL = "event.cgi";

        /// <summary>
        /// The working copy of the device's events. event_list_data_load creates it fresh, the add,
        /// modify and delete handlers edit it in memory, and btn_apply_Click sends it to the device
        /// in full.
        /// </summary>
        List<EventConfig> event_list = null;

	/// <summary>
	/// Entry 0 is the localized "All" and entry i is camera i. This makes the source combo index
	/// one more than EventConfig.arg, so "All" maps to arg -1.
	/// </summary>
	List<string>	camera_strs = new List<string> ();
 	/// <summary>
 	/// Uses the same layout as camera_strs, with "All" at index 0. It is rebuilt on a repeated load
 	/// because din_num can change between loads.
 	/// </summary>
 	List<string>	din_strs = new List<string> ();
        /// <summary>
        /// Set on the first Loaded event. Later Loaded events refresh only the parts that depend on
        /// the device's input and output counts, because filling the combo boxes again would append
        /// duplicate items.
        /// </summary>
        bool PAGE_LOADED = false;

        /// <summary>
        /// Records which button armed the editor, so that list_actions knows what to do with
        /// event_list when Apply is pressed.
        /// </summary>
        enum BUT_ACTION
        {
            ACTION_NONE,
            ACTION_ADD,
            ACTION_MODIFY,
            ACTION_DELETE,
            ACTION_DELETE_ALL
        }

	/// <summary>
	/// One row of listView_event. The strings are formatted once, when the row is built, and are
	/// not updated if the EventConfig changes later.
	/// </summary>
	private class EventListData
	{
            /// <summary>
            /// btn_delete_Click removes every row with select set. Selecting a row sets its flag
            /// and UnselectCheckBoxes clears it on the other rows.
            /// </summary>
            public Boolean select { get; set; } // for data items selected by checkbox
            public string event_type_str { get; set; }
            public string source_idx_str { get; set; }
            public string start_time { get; set; }
            public string end_time { get; set; }
            public string actions { get; set; }

	    public int event_idx { get; set; }  // real event id in event_list
	}

        /// <summary>
        /// btn_cancel_Click and btn_list_cancel_Click reset this to ACTION_NONE.
        /// </summary>
        BUT_ACTION ACTION = BUT_ACTION.ACTION_NONE;
        /// <summary>
        /// These three lists hold one element per digital output, in output order, so index i is
        /// output i+1 in all three. They are filled by initial_action_dout_checkboxes, read by
        /// set_action_dout and written by action_dout_load_data.
        /// </summary>
        List<CheckBox> chk_dout_list = new List<CheckBox>();
        List<TextBox> tbox_dout_duration_list = new List<TextBox>();
        List<TextBox> tbox_dout_delay_list = new List<TextBox>();

        /// <summary>
        /// Only builds the XAML tree. All data loading waits for the Loaded event.
        /// </summary>
        public Event_Page()
        {
            InitializeComponent();
        }

	/// <summary>
	/// Asks sysvars.cgi for system values, which ParseXmlToSetupui_Globals stores in setup_globals,
	/// and then copies the two counts from there. It must run before the output rows and din_strs
	/// are built, because both use these counts.
	/// </summary>
	private void get_dio_num ()
	{
                SetupHelperDll.CGIRequest cgi_req = new SetupHelperDll.CGIRequest (nvr_ip, web_port, login_name, login_passwd, "sysvars.cgi");
		// setup_globals assignment
                cgi_req.ParseXmlToSetupui_Globals ();

		din_num = SetupHelperDll.setup_globals.din_num;
                dout_num = SetupHelperDll.setup_globals.dout_num;
	}

        /// <summary>
        /// Copies the connection fields before calling get_dio_num, because that request is built
        /// from them. The language dictionary is applied first so that later FindResource calls
        /// resolve in the chosen language.
        /// </summary>
        private void initial_global_variables ()
	{
	    nvr_ip = global_vars.cms_ip;
	    login_name = global_vars.cms_login_user;
	    login_passwd = global_vars.cms_login_pass;
	    web_port = global_vars.cms_webport;

	    set_lang_dictionary (global_vars.lang);

	    get_dio_num ();
	}

        /// <summary>
        /// Loads the file "Lang\" + lang + ".xaml" as a ResourceDictionary and makes it the only
        /// merged dictionary. Clearing first keeps an earlier language's strings from answering
        /// FindResource lookups.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri("Lang\\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Adds one 30-pixel grid row per digital output, with seven columns: a checkbox carrying
        /// an icon and the 1-based output number, "Duration :", a duration box, "Secs", "Delay :",
        /// a delay box and "Secs". The controls for output i go into row i+1, so row 0 receives
        /// none of them.
        /// </summary>
        private void initial_action_dout_checkboxes ()
        {
            // dout uri
            BitmapImage uri_dout = new BitmapImage();
            uri_dout.BeginInit ();
            uri_dout.UriSource = new Uri("pack://application:,,,/images/tree_dout.png");
            uri_dout.EndInit ();

	    // Cleared so that a rebuild does not append to old entries. On the repeated-load path the
	    // caller removes the grid's old children before calling this method.
	    chk_dout_list.Clear ();
 	    tbox_dout_duration_list.Clear ();
	    tbox_dout_delay_list.Clear ();
            for (int i = 0; i < dout_num; i++)
            {
                 RowDefinition rd = new RowDefinition();
                 rd.Height = new GridLength(30, GridUnitType.Pixel);
                 grid_action_dout.RowDefinitions.Add(rd);

                 CheckBox chk = new CheckBox();
                 chk.VerticalAlignment = VerticalAlignment.Center;
                 chk.Margin = new Thickness (30, 5, 0, 0);
                 StackPanel stp = new StackPanel();
		 stp.Orientation = Orientation.Horizontal;
                 Image img = new Image();
                 img.Source = uri_dout;
                 img.Height = img.Width = 18;
                 stp.Children.Add(img);
                 Label lab = new Label();
                 // The number shown is 1-based; for example, i = 0 shows "1".
                 lab.Content = (i+1).ToString ();
                 lab.HorizontalContentAlignment = HorizontalAlignment.Left;
                 lab.VerticalContentAlignment = VerticalAlignment.Center;
		 lab.Width = 24;
                 stp.Children.Add(lab);
                 chk.Content = stp;
                 chk_dout_list.Add(chk);
                 chk.Height = 28;
                 grid_action_dout.Children.Add(chk);
                 Grid.SetColumn(chk, 0);
                 Grid.SetRow(chk, i+1);


                 Label lab3 = new Label();
                 lab3.VerticalAlignment = VerticalAlignment.Center;
                 // FindResource throws when a key is not found, so "Duration :", "Secs" and "Delay
                 // :" must exist in every language dictionary.
                 lab3.Content = this.FindResource("Duration :") as string;
                 lab3.Margin = new Thickness(10, 5, 0, 0);
                 grid_action_dout.Children.Add(lab3);
                 Grid.SetColumn(lab3, 1);
                 Grid.SetRow(lab3, i+1);

                 TextBox tbox = new TextBox();
		 tbox.VerticalAlignment = VerticalAlignment.Center;
                 tbox.Margin = new Thickness(10, 5, 0, 0);
                 tbox.Width = 50;
		 // The duration box is added at the same index as its checkbox, which set_action_dout and
		 // action_dout_load_data rely on.
		 tbox_dout_duration_list.Add (tbox);
                 grid_action_dout.Children.Add(tbox);
                 Grid.SetColumn(tbox, 2);
                 Grid.SetRow(tbox, i+1);

                 Label lab2 = new Label();
                 lab2.VerticalAlignment = VerticalAlignment.Center;
                 lab2.Content = this.FindResource("Secs") as string;
                 lab2.Margin = new Thickness(2, 5, 0, 0);
                 grid_action_dout.Children.Add(lab2);
                 Grid.SetColumn(lab2, 3);
                 Grid.SetRow(lab2, i+1);

                 Label lab5 = new Label();
                 lab5.VerticalAlignment = VerticalAlignment.Center;
                 lab5.Content = this.FindResource("Delay :") as string;
                 lab5.Margin = new Thickness(10, 5, 0, 0);
                 grid_action_dout.Children.Add(lab5);
                 Grid.SetColumn(lab5, 4);
                 Grid.SetRow(lab5, i+1);

                 TextBox tbox2 = new TextBox();
		 tbox2.VerticalAlignment = VerticalAlignment.Center;
                 tbox2.Margin = new Thickness(10, 5, 0, 0);
                 tbox2.Width = 50;
		 tbox_dout_delay_list.Add (tbox2);
                 grid_action_dout.Children.Add(tbox2);
                 Grid.SetColumn(tbox2, 5);
                 Grid.SetRow(tbox2, i+1);

                 Label lab4 = new Label();
                 lab4.VerticalAlignment = VerticalAlignment.Center;
                 lab4.Content = this.FindResource("Secs") as string;
                 lab4.Margin = new Thickness(2, 5, 0, 0);
                 grid_action_dout.Children.Add(lab4);
                 Grid.SetColumn(lab4, 6);
                 Grid.SetRow(lab4, i+1);


            }
        }

        /// <summary>
        /// Appends one row per event_list entry, setting event_idx to the entry's position, so a
        /// row's index in the view equals its index in event_list. Callers clear listView_event
        /// first; otherwise rows would be doubled.
        /// </summary>
        private void event_list_ui_data_reload ()
        {
	    Int32 event_idx = 0;

            foreach (SetupHelperDll.EventConfig ev in event_list)
	    {
		// Uses the localized name when the dictionary has a key equal to the raw type string, and
		// shows the raw string otherwise.
		string ev_type_str = ev.get_event_type_str();
		if (this.TryFindResource (ev.get_event_type_str()) != null)
		    ev_type_str = this.FindResource (ev.get_event_type_str()) as string;
		
                EventListData p = new EventListData()
		{
		    select = false,
                    event_type_str = ev_type_str,
                    source_idx_str = ev_get_source_index_str (ev),
                    start_time = ev.get_start_time_str(),
                    end_time = ev.get_end_time_str(),
                    actions = ev_get_action_strs (ev),
                    event_idx = event_idx,
                };
                listView_event.Items.Add(p);

		event_idx++;
            }
        }

        /// <summary>
        /// Replaces event_list with a new list that the device reply fills, showing the wait cursor
        /// during the request. It then appends the rows; callers that reload clear the view first.
        /// </summary>
        private void event_list_data_load ()
        {
            SetupHelperDll.CGIRequest cgi_req = new SetupHelperDll.CGIRequest (nvr_ip, web_port, login_name, login_passwd, EVENTCFG_CGI_URL);
	    // event_list assignment
	    event_list = new List<EventConfig> ();

	    Mouse.OverrideCursor = Cursors.Wait;
	    cgi_req.ParseXmlToConfigData (event_list);
	    Mouse.OverrideCursor = null;

	    event_list_ui_data_reload ();
        }

	private string ev_get_source_index_str (SetupHelperDll.EventConfig ev)
	{
	    // Source type 1 is a camera and 2 is a digital input; any other type returns null, leaving
	    // the source column blank. For example, a camera event with arg 0 shows "Camera" + "1".
	    int type = EventTypeStrTbl.get_source_type (ev.event_type);
	    switch (type)
	    {
	    case 1:	// Camera
		return (this.FindResource ("Camera") as string) + (ev.arg+1).ToString ();
	    case 2:	// DIO
		return (this.FindResource ("Din") as string) + (ev.arg+1).ToString ();
	    default: 	// GLOBAL 
	    	return null;
	    }
	}


	// check action
	const int EVENT_ACTION_BUZZER		= 2;
	/// <summary>
	/// These action codes are compared with EventAction.action when events are displayed, loaded
	/// into the editor and built from it.
	/// </summary>
	const int EVENT_ACTION_EMAIL		= 3;
	const int EVENT_ACTION_TRIGGER 		= 4;
	const int EVENT_ACTION_LOGGING 		= 5;
	const int EVENT_ACTION_PTZ_POSITION 	= 6;
	const int EVENT_ACTION_SMS 		= 7;
	const int EVENT_ACTION_CENT_MGR 	= 8;
	const int EVENT_ACTION_POPUP_MESSAGE 	= 9;
	const int EVENT_ACTION_CAM_POPUP 	= 10;

        /// <summary>
        /// Builds a localized name for each recognized action and appends ", " after each one.
        /// Codes not listed here add nothing. For example, acts [log, email] give "Log, Email, "
        /// with a trailing separator. The result stays null when acts is null or no code is
        /// recognized, since += on a null string starts from empty.
        /// </summary>
        private string ev_get_action_strs(SetupHelperDll.EventConfig ev)
        {
            string action_strs = null;
	    if (ev.acts == null)
		return null;

	    for (int i = 0; i < ev.acts.Count; i++)
	    {
		 switch (ev.acts[i].action)
		 {
		 case EVENT_ACTION_BUZZER:
			action_strs += (this.FindResource ("Sound") as string) + ", ";
			break;
		 case EVENT_ACTION_TRIGGER:
			action_strs += (this.FindResource ("Dout") as string) + ", ";
                        break;
		 case EVENT_ACTION_EMAIL:
			action_strs += (this.FindResource ("Email") as string) + ", ";
                        break;
		 // The numeric labels here are the same values as EVENT_ACTION_LOGGING, POPUP_MESSAGE,
		 // SMS, CENT_MGR and CAM_POPUP.
		 case 5:  // EVENT_ACTION_LOGGING
			action_strs += (this.FindResource ("Log") as string) + ", ";
                        break;
		 case 9:  // EVENT_ACTION_POPUP_MESSAGE
			action_strs += (this.FindResource ("Message") as string) + ", ";
                        break;
                 case EVENT_ACTION_PTZ_POSITION:
			action_strs += (this.FindResource ("PTZ") as string) + ", ";
                        break;
		 case 7:  // EVENT_ACTION_SMS
			action_strs += (this.FindResource ("SMS") as string) + ", ";
                        break;
		 case 8:  // EVENT_ACTION_CENT_MGR
			action_strs += (this.FindResource ("CMS") as string) + ", ";
                        break;
		 case 10:  // EVENT_ACTION_CAM_POPUP
			action_strs += (this.FindResource ("Popup Video") as string) + ", ";
                        break;

		 default: // no action
			break;
		 }
	    }
            return action_strs;
        }

        /// <summary>
        /// Appends the row for a config that the caller has just added to event_list. Its event_idx
        /// is the current row count, which equals its position in event_list only while both lists
        /// have the same length.
        /// </summary>
        private void event_list_data_add(SetupHelperDll.EventConfig ev)
        {
	    int event_idx = listView_event.Items.Count;
	    string ev_type_str = ev.get_event_type_str();
	    if (this.TryFindResource (ev.get_event_type_str()) != null)
	    	ev_type_str = this.FindResource (ev.get_event_type_str()) as string;
		
            EventListData p = new EventListData()
	    {
                select = false,
                event_type_str = ev_type_str,
                source_idx_str = this.ev_get_source_index_str (ev),
                start_time = ev.get_start_time_str(),
                end_time = ev.get_end_time_str(),
                actions = this.ev_get_action_strs (ev),
                event_idx = event_idx,
            };
            listView_event.Items.Add(p);
	}

        /// <summary>
        /// Runs on every Loaded event, for example whenever the page is shown again, and always
        /// refreshes the connection settings and language first.
        /// </summary>
        private void EventPage_Loaded(object sender, EventArgs e)
        {
	    initial_global_variables ();

            if (PAGE_LOADED)
            {
		// On the repeated-load path only the parts that depend on the counts are rebuilt.
		// btn_cancel_Click then reloads the events from the device and resets the editor.
		get_dio_num ();
	    	din_strs.Clear ();
 	    	din_strs.Add (this.FindResource ("All") as string);
 	    	for (Int32 i = 0; i < din_num; i++)
 	    	    din_strs.Add ("Din" + (i+1).ToString ());

                grid_action_dout.Children.Clear ();
                initial_action_dout_checkboxes();

		btn_cancel_Click (sender, null);
                return;
            }
            PAGE_LOADED = true;

            // Items are added in the same order as cms_event_type_strs, so the combo's
            // SelectedIndex indexes that table directly; get_event_content_area_data and
            // cbox_event_type_SelectionChanged depend on this.
            for (int i = 0; i < SetupHelperDll.EventTypeStrTbl.cms_event_type_strs.Count(); i++)
	    {
                if (this.TryFindResource (SetupHelperDll.EventTypeStrTbl.cms_event_type_strs[i].event_type_str) != null)
                	cbox_event_type.Items.Add(this.FindResource (SetupHelperDll.EventTypeStrTbl.cms_event_type_strs[i].event_type_str) as string);
		else
                	cbox_event_type.Items.Add(SetupHelperDll.EventTypeStrTbl.cms_event_type_strs[i].event_type_str);
	    }

            // Each item's index equals its number, so SelectedIndex is read as the hour or minute
            // itself. The "to" hour list runs from 00 to 24, where 24 stands for the end of the
            // day.
            for (int i = 0; i < 24; i++)
            {
                cbox_from_hh.Items.Add(string.Format("{0:00}", i));
            }
            for (int i = 0; i < 60; i++)
            {
                cbox_from_mm.Items.Add(string.Format("{0:00}", i));
            }
            for (int i = 0; i <= 24; i++)
            {
                cbox_to_hh.Items.Add(string.Format("{0:00}", i));
            }
            for (int i = 0; i < 60; i++)
            {
                cbox_to_mm.Items.Add(string.Format("{0:00}", i));
            }
	    // initial as 24:00:
	    cbox_to_hh.SelectedIndex = cbox_to_hh.Items.Count-1;

	    // The camera names are localized, while the input names use a fixed "Din" prefix.
	    camera_strs.Add (this.FindResource ("All") as string);
	    for (Int32 i = 0; i < cam_num; i++)
	    	camera_strs.Add (this.FindResource ("Camera") as string + (i+1).ToString ());
	    din_strs.Add (this.FindResource ("All") as string);
	    for (Int32 i = 0; i < din_num; i++)
	    	din_strs.Add ("Din" + (i+1).ToString ());
            // The source combo shows cameras until an event type or a loaded event selects another
            // list.
            cbox_source_idx.ItemsSource = camera_strs;

	    // dout init (should do after get_dio_num ()
            initial_action_dout_checkboxes ();

            // Items are added in camera order, so SelectedIndex + 1 is the camera number stored in
            // ac_ptz.cam.
            for (int i = 0; i < cam_num; i++)
	    {
		string cam_str = (this.FindResource ("Camera") as string) + (i+1).ToString ();
		cbox_ptz_cam.Items.Add(cam_str);
		cbox_pop_cam_id.Items.Add(cam_str);
	    }
    
            // The NVR pickers are shown only on a CMS server. Their items follow dev_list order,
            // so a selected index maps back to dev_list for its NvrId.
            if (global_vars.CMS_SERVER)
            {
                cbox_ptz_nvr.Visibility = System.Windows.Visibility.Visible;
                cbox_pop_nvr.Visibility = System.Windows.Visibility.Visible;

                if (CmsSetupCtl.dev_list != null)
                {
                    for (int i = 0; i < CmsSetupCtl.dev_list.Count; i++)
                    {
                        cbox_ptz_nvr.Items.Add(CmsSetupCtl.dev_list[i].Alias);
                        cbox_pop_nvr.Items.Add(CmsSetupCtl.dev_list[i].Alias);
                    }
                }
            }
            // Preset items run 1 to 256, so SelectedIndex + 1 is the preset number. Email duration
            // runs 0 to 5, so its index equals its value. The popup seconds hold 0, 5, up to 300
            // (61 items), and play times run 1 to 10; these last two are read through
            // SelectedValue.
            for (int i = 0; i < 256; i++)
                cbox_ptz_preset.Items.Add(i + 1);
            for (int i = 0; i <= 5; i++)
                cbox_email_duration.Items.Add(i);
            for (int i = 0; i <= 300; i += 5)
                cbox_pop_nsecs.Items.Add(i);
            for (int i = 0; i < 10; i++)
                cbox_play_times.Items.Add(i+1);
            // Events are loaded only after every combo is filled, because loading an event sets
            // indexes and values in those combos.
            event_list_data_load();
	    tbitem_action_view.Visibility = System.Windows.Visibility.Visible;

	    // The edit controls are enabled only if control_auth has at least one bit of mask 0x600
	    // set. Delete, Delete All and Apply follow the same result.
	    stpan_event_ops.IsEnabled = ((CmsSetupCtl.control_auth & 0x600) != 0);
	    btn_delete.IsEnabled = btn_delete_all.IsEnabled = btn_apply.IsEnabled = stpan_event_ops.IsEnabled;
        }

        /// <summary>
        /// Clears only the nine action enable boxes. reset_action_area clears these and also the
        /// fields behind them.
        /// </summary>
        private void uncheck_action_enable_checkboxes()
        {
            chk_sound_enable.IsChecked = false;
            chk_sms_enable.IsChecked = false;
            chk_ptz_enable.IsChecked = false;
            chk_log_enable.IsChecked = false;
            chk_msg_enable.IsChecked = false;
            chk_email_enable.IsChecked = false;
            chk_dout_enable.IsChecked = false;
            chk_cms_enable.IsChecked = false;
            chk_view_enable.IsChecked = false;
        }

        /// <summary>
        /// Returns the editor to defaults: the first event type, the first source entry, and a
        /// schedule from 00:00 to 24:00 that is not active.
        /// </summary>
        private void reset_event_content_area()
        {
            cbox_event_type.SelectedIndex = 0;
            cbox_source_idx.SelectedIndex = 0;
            chk_sche_active.IsChecked = false;
            cbox_from_hh.SelectedIndex = 0;
            cbox_from_mm.SelectedIndex = 0;
            cbox_to_hh.SelectedIndex = cbox_to_hh.Items.Count-1;
            cbox_to_mm.SelectedIndex = 0;

            reset_action_area();
        }

        /// <summary>
        /// Shows the first action tab, unchecks every enable box and output row, and empties the
        /// text fields, so that loading an event sets only the actions it really has.
        /// </summary>
        private void reset_action_area()
        {
            tab_action.SelectedIndex = 0;
            chk_cms_enable.IsChecked = false;
            chk_dout_enable.IsChecked = false;
            chk_email_enable.IsChecked = false;
            chk_log_enable.IsChecked = false;
            chk_msg_enable.IsChecked = false;
            chk_ptz_enable.IsChecked = false;
            chk_sms_enable.IsChecked = false;
            chk_sound_enable.IsChecked = false;
            chk_view_enable.IsChecked = false;
            foreach (CheckBox chk in chk_dout_list)
            {
                chk.IsChecked = false;
            }
            foreach (TextBox tbox in tbox_dout_duration_list)
            {
                tbox.Text = "";
            }
            foreach (TextBox tbox in tbox_dout_delay_list)
            {
                tbox.Text = "";
            }
            tbox_cms_ip.Text = "";
            tbox_cms_port.Text = "";
            tbox_email_to.Text = "";
            tbox_email_cc.Text = "";
            tbox_email_cc2.Text = "";
            tbox_email_cc3.Text = "";
            tbox_email_cc4.Text = "";
            tbox_email_subject.Text = "";
            cbox_email_duration.SelectedIndex = 0;
            chk_email_program.IsChecked = false;
            cbox_ptz_nvr.SelectedIndex = 0;
            cbox_ptz_cam.SelectedIndex = 0;
            cbox_ptz_preset.SelectedIndex = 0;
            tbox_ptz_duration.Text = "";
            tbox_sms_tel.Text = "";
            tbox_sms_msg.Text = "";
        }

        /// <summary>
        /// Copies each per-output value only up to the shorter of the row list and the device list.
        /// For example, with 18 rows and 16 values, rows 17 and 18 keep their reset state, and
        /// values beyond the row count are dropped.
        /// </summary>
        private void action_dout_load_data(SetupHelperDll.ActionDout ac_out)
        {
	    if (chk_dout_list == null)
		return;

            for (int i = 0; i < chk_dout_list.Count() && i < ac_out.douts.Count(); i++)
            {
                // many dout channels may not be supported
                chk_dout_list[i].IsChecked = (ac_out.douts[i]==1);
            }
            for (int i = 0; i < tbox_dout_duration_list.Count() && i < ac_out.durations.Count(); i++)
            {
                tbox_dout_duration_list[i].Text = (ac_out.durations[i]).ToString();
            }
            for (int i = 0; i < tbox_dout_delay_list.Count() && i < ac_out.delays.Count(); i++)
            {
                tbox_dout_delay_list[i].Text = (ac_out.delays[i]).ToString();
            }
        }

        /// <summary>
        /// Takes a view index, maps it to event_list through the row's event_idx, and copies that
        /// event into the editor. -1 means nothing is selected and leaves the editor unchanged.
        /// </summary>
        private void event_content_data_load(Int32 event_idx)
        {
            if (event_idx == -1)
            {
                return;  // no selected item
            }

	    event_idx = (listView_event.Items[event_idx] as EventListData).event_idx;

            EventConfig ev = event_list[event_idx];

            // Works because combo indexes match the stored values: the type combo follows the type
            // table, and the hour and minute combos start at 00.
            cbox_event_type.SelectedIndex = ev.get_cms_event_type_index();
            chk_active.IsChecked = (ev.active == 1);
            chk_sche_active.IsChecked = (ev.sche_active == 1);
            cbox_from_hh.SelectedIndex = ev.get_start_time_HH();
            cbox_from_mm.SelectedIndex = ev.get_start_time_mm();
            cbox_to_hh.SelectedIndex = ev.get_end_time_HH();
            cbox_to_mm.SelectedIndex = ev.get_end_time_mm();

	    // The source combo is switched to the list that matches the event's source type. arg+1
	    // skips the "All" entry at index 0, so arg 2 selects camera 3. Other types disable the
	    // combo and clear its selection.
	    int type = SetupHelperDll.EventTypeStrTbl.get_source_type (ev.event_type);
	    cbox_source_idx.IsEnabled = true;
	    cbox_source_idx.ItemsSource = null;
            switch (type)
            {
            case 1:  // CAM
                cbox_source_idx.ItemsSource = camera_strs;
                cbox_source_idx.SelectedIndex = ev.arg+1;
                break;
            case 2:  // DIN
                cbox_source_idx.ItemsSource = din_strs;
                cbox_source_idx.SelectedIndex = ev.arg+1;
                break;
            default:
                cbox_source_idx.IsEnabled =false;
                cbox_source_idx.SelectedIndex = -1;
	       	break;
            }


            // The action area is cleared before the event's actions are applied, so that only
            // actions present in ev.acts end up checked.
            uncheck_action_enable_checkboxes();
            reset_action_area ();

	    if (ev.acts == null)
	        return;

	    foreach (EventAction act in ev.acts)
	    {
		switch (act.action)
                {
                case EVENT_ACTION_LOGGING:
		    chk_log_enable.IsChecked = true;
          	    break;
		case EVENT_ACTION_POPUP_MESSAGE:
		    chk_msg_enable.IsChecked = true;
	            break;
		case EVENT_ACTION_TRIGGER:
		    chk_dout_enable.IsChecked = true;
		    action_dout_load_data(act.ac_out);
	            break;
		case EVENT_ACTION_CENT_MGR:
		    chk_cms_enable.IsChecked = true;
		    tbox_cms_ip.Text = act.ac_cms.ipaddr;
		    tbox_cms_port.Text = (act.ac_cms.port).ToString();
	            break;
		case EVENT_ACTION_EMAIL:
		    chk_email_enable.IsChecked = true;
		    tbox_email_to.Text = act.ac_eml.to;
		    tbox_email_cc.Text = act.ac_eml.cc;
		    tbox_email_cc2.Text = act.ac_eml.cc2;
		    tbox_email_cc3.Text = act.ac_eml.cc3;
		    tbox_email_cc4.Text = act.ac_eml.cc4;
		    tbox_email_subject.Text = act.ac_eml.subject;
		    // SelectedValue is matched against the boxed int items 0 to 5.
		    cbox_email_duration.SelectedValue = act.ac_eml.duration;
		    chk_email_program.IsChecked = (act.ac_eml.program==1);
	            break;
		case EVENT_ACTION_PTZ_POSITION:
		    chk_ptz_enable.IsChecked = true;
		    // Selects the device whose NvrId matches. If no device matches, the selection
		    // reset_action_area left (index 0) remains. If dev_list is empty, the selection is
		    // cleared.
		    if (CmsSetupCtl.dev_list != null)
		    {
			if (CmsSetupCtl.dev_list.Count > 0)
			{
			   for (int i = 0; i < CmsSetupCtl.dev_list.Count; i++)
			   {
			   	if (CmsSetupCtl.dev_list[i].NvrId == act.ac_ptz.nvrid)
			   	{
			   		cbox_ptz_nvr.SelectedIndex = i;
			   		break;
			   	}
			   }
			}
			else
			{
				cbox_ptz_nvr.SelectedIndex = -1;
			}
		    }
		    // Camera and preset are stored 1-based, while the combos are 0-based.
		    cbox_ptz_cam.SelectedIndex = act.ac_ptz.cam-1;
		    cbox_ptz_preset.SelectedIndex = act.ac_ptz.preset-1;
		    tbox_ptz_duration.Text = (act.ac_ptz.duration).ToString();
	            break;
		case EVENT_ACTION_SMS:
		    chk_sms_enable.IsChecked = true;
		    tbox_sms_tel.Text = act.ac_sms.telno;
		    tbox_sms_msg.Text = act.ac_sms.msg;
	            break;
		case EVENT_ACTION_BUZZER:
		    chk_sound_enable.IsChecked = true;
		    cbox_play_times.SelectedValue = act.ac_snd.ntimes;
	            break;
		case EVENT_ACTION_CAM_POPUP:
		    chk_view_enable.IsChecked = true;
		    // Finds the matching device for the popup NVR picker the same way as the PTZ case.
		    if (CmsSetupCtl.dev_list != null)
		    {
			if (CmsSetupCtl.dev_list.Count > 0)
			{
			   for (int i = 0; i < CmsSetupCtl.dev_list.Count; i++)
			   {
			   	if (CmsSetupCtl.dev_list[i].NvrId == act.ac_view.nvrid)
			   	{
			   		cbox_pop_nvr.SelectedIndex = i;
			   		break;
			   	}
			   }
			}
			else
			{
				cbox_pop_nvr.SelectedIndex = -1;
			}
		    }
		    cbox_pop_nsecs.SelectedValue = act.ac_view.nsecs;
	            break;
                }
	    }
        }


        /// <summary>
        /// Turns the chosen from and to times into one or two TimePeriods, using today's UTC date
        /// and counting seconds from the Unix epoch, with wday 7. The end of each period is set to
        /// second 59 of its minute, so an end of 17:30 covers up to 17:30:59.
        /// </summary>
        private void set_schedule_time_value(SetupHelperDll.EventConfig evcfg)
        {
            Int32 from_hh = cbox_from_hh.SelectedIndex;
            Int32 from_mm = cbox_from_mm.SelectedIndex;
            Int32 to_hh = cbox_to_hh.SelectedIndex;
            Int32 to_mm = cbox_to_mm.SelectedIndex;
            Int32 cross_day = 0;

            // The schedule crosses midnight when the start is later than the end. For example,
            // 22:30 to 06:00 gives 22 > 6. Equal times stay on one day. The end hour 24 can never
            // cross midnight, because the start hour is at most 23.
            if (from_hh > to_hh)
                cross_day = 1;
            else if (from_hh == to_hh && from_mm > to_mm)
                cross_day = 1;
            
            SetupHelperDll.TimePeriod tp0 = new SetupHelperDll.TimePeriod();
            SetupHelperDll.TimePeriod tp1 = new SetupHelperDll.TimePeriod();
            evcfg.ntps = (cross_day == 1 ? 2 : 1);
            evcfg.tps = new List<TimePeriod> ();

            DateTime date1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dtUtc = DateTime.UtcNow;
            if (cross_day == 0)
            {
                // For a same-day schedule of 08:00 to 17:30, stime is today at 08:00:00 and etime
                // is today at 17:30:59. An end hour of 24 gives 23:59:59 instead.
                DateTime date = new DateTime(dtUtc.Year, dtUtc.Month, dtUtc.Day, from_hh, from_mm, 0, DateTimeKind.Utc);
                Console.WriteLine("==> from_hh={0} from_mm={1}", from_hh, from_mm);
                DateTime end_date;
                if (to_hh == 24)
                    end_date = new DateTime(dtUtc.Year, dtUtc.Month, dtUtc.Day, 23, 59, 59, DateTimeKind.Utc);
                else
                    end_date = new DateTime(dtUtc.Year, dtUtc.Month, dtUtc.Day, to_hh, to_mm, 59, DateTimeKind.Utc);

                tp0.wday = 7;
                TimeSpan tsp = date - date1;
                tp0.stime = Convert.ToUInt64(tsp.TotalSeconds);
                tsp = end_date - date1;
                tp0.etime = Convert.ToUInt64(tsp.TotalSeconds);
                evcfg.tps.Add (tp0);

                Console.WriteLine("set_schedule_time_value: tp0 : ({0}, {1}) ", tp0.stime, tp0.etime);
            }
            else if (cross_day == 1)
            {
                // For 22:30 to 06:00, tp0 runs from today 22:30:00 to 23:59:59. tp1 starts one
                // second later, at the next midnight, and ends the next day at 06:00:59.
                DateTime first_day = new DateTime(dtUtc.Year, dtUtc.Month, dtUtc.Day, from_hh, from_mm, 0, DateTimeKind.Utc);
                DateTime end_date = new DateTime(dtUtc.Year, dtUtc.Month, dtUtc.Day, 23, 59, 59, DateTimeKind.Utc);

                tp0.wday = 7;
                TimeSpan tsp = first_day - date1;
                tp0.stime = Convert.ToUInt64(tsp.TotalSeconds);
                tsp = end_date - date1;
                tp0.etime = Convert.ToUInt64(tsp.TotalSeconds);
                evcfg.tps.Add (tp0);

                tp1.wday = 7;
                tp1.stime = tp0.etime + 1;
                end_date = new DateTime(dtUtc.Year, dtUtc.Month, dtUtc.Day, to_hh, to_mm, 59, DateTimeKind.Utc);
                end_date = end_date.AddDays(1);
                tsp = end_date - date1;
                tp1.etime = Convert.ToUInt64(tsp.TotalSeconds);
                evcfg.tps.Add (tp1);

                Console.WriteLine("set_schedule_time_value: tp0 : ({0}, {1}) tp1 :({2}, {3})", tp0.stime, tp0.etime, tp1.stime, tp1.etime);
            }
        }

        /// <summary>
        /// Each set_action_* method adds one EventAction only when its enable box is checked.
        /// IsChecked is a nullable bool, so only an explicit false skips the action, and a null
        /// state still adds it.
        /// </summary>
        void set_action_log (List<EventAction> acts)
        {
	    if (chk_log_enable.IsChecked == false)
	        return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_LOGGING;

            acts.Add(e);
        }

        void set_action_message(List<EventAction> acts)
        { 
	    if (chk_msg_enable.IsChecked == false)
	        return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_POPUP_MESSAGE;

            acts.Add(e);
        }

        /// <summary>
        /// Writes one entry per output row, in row order, into each of the three lists: 1 or 0 for
        /// checked, and the duration and delay numbers.
        /// </summary>
        void set_action_dout(List<EventAction> acts)
        {
	    if (chk_dout_enable.IsChecked == false)
	        return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_TRIGGER;
            e.ac_out.douts = new List <int> ();
            foreach (CheckBox chk in chk_dout_list)
            {
                int check_val = (chk.IsChecked == true) ? 1 : 0;
                e.ac_out.douts.Add (check_val);
            }

            e.ac_out.durations = new List <int> ();
            foreach (TextBox tbox in tbox_dout_duration_list)
            {
		int val = 0;
                // A blank box is stored as 0.
                if (tbox.Text != "")
                    val = Convert.ToInt32(tbox.Text);
                e.ac_out.durations.Add (val);
            }

            e.ac_out.delays = new List <int> ();
            foreach (TextBox tbox in tbox_dout_delay_list)
            {
		int val = 0;
                if (tbox.Text != "")
                    val = Convert.ToInt32(tbox.Text);
                e.ac_out.delays.Add (val);
            }

            acts.Add(e);
        }

        void set_action_email(List<EventAction> acts)
        {
	    if (chk_email_enable.IsChecked == false)
		return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_EMAIL;
            e.ac_eml.to = tbox_email_to.Text;
            e.ac_eml.cc = tbox_email_cc.Text;
            e.ac_eml.cc2 = tbox_email_cc2.Text;
            e.ac_eml.cc3 = tbox_email_cc3.Text;
            e.ac_eml.cc4 = tbox_email_cc4.Text;
            e.ac_eml.subject = tbox_email_subject.Text;
            // SelectedIndex is used as the duration because the items 0 to 5 match their indexes;
            // with no selection the duration is 0.
            if (cbox_email_duration.SelectedIndex != -1)
                e.ac_eml.duration = cbox_email_duration.SelectedIndex;
            else
                e.ac_eml.duration = 0;
            e.ac_eml.program = (chk_email_program.IsChecked == true) ? 1 : 0;

            acts.Add(e);
        }

        void set_action_ptz(List<EventAction> acts)
        {
	    if (chk_ptz_enable.IsChecked == false)
		return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_PTZ_POSITION;
            // nvrid stays -1 when there is no device list or the selected index is outside it.
            e.ac_ptz.nvrid = -1;
	    if (CmsSetupCtl.dev_list != null && CmsSetupCtl.dev_list.Count > 0)
	    {
		int idx = cbox_ptz_nvr.SelectedIndex;
		// check if index is over range of dev_list.count
		if (idx >= 0 && idx < CmsSetupCtl.dev_list.Count)
		    e.ac_ptz.nvrid = CmsSetupCtl.dev_list[idx].NvrId;
	    }
	    // The combos are 0-based and the stored values are 1-based, so no selection (-1) yields 0.
	    e.ac_ptz.cam = cbox_ptz_cam.SelectedIndex+1;
            e.ac_ptz.preset = cbox_ptz_preset.SelectedIndex+1;
	    // A blank duration leaves ac_ptz.duration unassigned here.
	    if (tbox_ptz_duration.Text != "")
                e.ac_ptz.duration = Convert.ToInt32(tbox_ptz_duration.Text);

            acts.Add(e);
        }

        void set_action_view(List<EventAction> acts)
        {
	    if (chk_view_enable.IsChecked == false)
		return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_CAM_POPUP;
            e.ac_view.nvrid = -1;
	    if (CmsSetupCtl.dev_list != null && CmsSetupCtl.dev_list.Count > 0)
	    {
		int idx = cbox_pop_nvr.SelectedIndex;
		if (idx >= 0 && idx < CmsSetupCtl.dev_list.Count)
		    e.ac_view.nvrid = CmsSetupCtl.dev_list[idx].NvrId;
	    }
            // The items are boxed ints, so SelectedValue is cast back to Int32; with no selection
            // the value is 0.
            if (cbox_pop_nsecs.SelectedValue != null)
                e.ac_view.nsecs = (Int32)cbox_pop_nsecs.SelectedValue;
            else
                e.ac_view.nsecs = 0;

            acts.Add(e);
        }

        void set_action_cms(List<EventAction> acts)
        {
	    if (chk_cms_enable.IsChecked == false)
		return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_CENT_MGR;
            e.ac_cms.ipaddr = tbox_cms_ip.Text;
	    if (tbox_cms_port.Text != "")
                e.ac_cms.port = Convert.ToInt32 (tbox_cms_port.Text);

            acts.Add(e);
        }
        void set_action_sound(List<EventAction> acts)
        {
	    if (chk_sound_enable.IsChecked == false)
		return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_BUZZER;
            if (cbox_play_times.SelectedValue != null)
                e.ac_snd.ntimes = (Int32)cbox_play_times.SelectedValue;
            else
                e.ac_snd.ntimes = 0;

            acts.Add(e);
        }
        void set_action_sms(List<EventAction> acts)
        {
	    if (chk_sms_enable.IsChecked == false)
		return;

	    EventAction e = new EventAction ();
            e.action = EVENT_ACTION_SMS;
            e.ac_sms.telno = tbox_sms_tel.Text;
            e.ac_sms.msg = tbox_sms_msg.Text;

            acts.Add(e);
        }

        /// <summary>
        /// Replaces evcfg.acts with a new list built in a fixed order: log, message, dout, email,
        /// PTZ, CMS, sound, SMS, view. nacts is set to the list's count.
        /// </summary>
        void set_action_content_value(SetupHelperDll.EventConfig evcfg)
        {
	    List<SetupHelperDll.EventAction> acts = new List <SetupHelperDll.EventAction> ();

	    set_action_log (acts);
	    set_action_message (acts);
	    set_action_dout (acts);
	    set_action_email (acts);
	    set_action_ptz (acts);
	    set_action_cms (acts);
	    set_action_sound (acts);
	    set_action_sms (acts);
	    set_action_view (acts);

	    evcfg.acts = acts;
	    evcfg.nacts = acts.Count();
        }

        /// <summary>
        /// Copies the editor into evcfg. A type index of -1 falls back to table entry 0. arg is the
        /// source index minus 1, so "All" gives -1 and camera 3 (index 3) gives 2, while no
        /// selection gives 0.
        /// </summary>
        void get_event_content_area_data(SetupHelperDll.EventConfig evcfg)
        {
            Int32 type = (cbox_event_type.SelectedIndex==-1) ? 0 : cbox_event_type.SelectedIndex;
            evcfg.event_type = SetupHelperDll.EventTypeStrTbl.cms_event_type_strs[type].event_type;

            evcfg.arg = (cbox_source_idx.SelectedIndex==-1) ? 0 : cbox_source_idx.SelectedIndex - 1;
            evcfg.active = (chk_active.IsChecked == true) ? 1 : 0;
            evcfg.sche_active = (chk_sche_active.IsChecked == true) ? 1 : 0;

            // With the schedule off, ntps is set to 0 and evcfg.tps is left as it was.
            if (evcfg.sche_active == 1)
                set_schedule_time_value(evcfg);
            else
                evcfg.ntps = 0;

            set_action_content_value(evcfg);
        }


        /// <summary>
        /// Clears select on every row except the one at exclusive_idx, and -1 clears all rows.
        /// Refresh is needed because EventListData raises no change notifications, so bound
        /// checkboxes would otherwise show stale values.
        /// </summary>
        void UnselectCheckBoxes (Int32 exclusive_idx)
        {
            // unselect
            for (Int32 i = 0; i < listView_event.Items.Count; i++)
            {
		if (i == exclusive_idx)
		    continue;

                EventListData ld = listView_event.Items[i] as EventListData;
                if (ld.select == true)
                    ld.select = false;
            }
            listView_event.Items.Refresh ();
        }

        /// <summary>
        /// Loads the chosen event into the editor and locks its type and source, so a later modify
        /// keeps the same type and arg. The chosen row becomes the only one marked for deletion.
        /// The editor group is enabled here only when btn_apply is disabled.
        /// </summary>
        private void listView_event_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Int32 cur_idx = listView_event.SelectedIndex;
            event_content_data_load(cur_idx);
            if (cur_idx != -1)
            {
                btn_modify.IsEnabled = true;
                cbox_event_type.IsEnabled = false;
		cbox_source_idx.IsEnabled = false;
                (listView_event.Items[cur_idx] as EventListData).select = true;
                UnselectCheckBoxes (cur_idx);
                if (btn_apply.IsEnabled == false)
                    gbox_event_config.IsEnabled = true;
            }
        }

        /// <summary>
        /// After confirmation, removes every row with select set, walking from the end so that
        /// removals do not shift indexes still to be visited. The same index is removed from
        /// event_list, which relies on the two lists being aligned. If anything was removed, Apply
        /// is called; with ACTION_DELETE, list_actions does nothing and Apply just saves the
        /// shortened list.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
	    ACTION = BUT_ACTION.ACTION_DELETE;

	    Int32 sel_num = 0;
            if (MessageBox.Show(this.FindResource("Delete the selected event config datas, are you sure ?") as string, this.FindResource ("Delete Event Data") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            for (Int32 idx = listView_event.Items.Count - 1; idx >= 0; idx--)
            {
                EventListData ld = listView_event.Items[idx] as EventListData;
                if (ld.select == true)
                {
		    listView_event.Items.RemoveAt(idx);
		    event_list.RemoveAt (idx);
		    sel_num++;
                }
            }

	    if (listView_event.SelectedIndex == -1)
	    	btn_modify.IsEnabled = false;
	    reset_event_content_area ();
	    if (sel_num != 0)
            	btn_apply_Click (sender, e);
        }


        /// <summary>
        /// After confirmation, empties both lists and calls Apply, which saves an empty event list
        /// to the device.
        /// </summary>
        private void btn_delete_all_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this.FindResource("Delete all the event config data, are you sure ?") as string, this.FindResource("Delete Event Data") as string, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

	    ACTION = BUT_ACTION.ACTION_DELETE_ALL;

            listView_event.Items.Clear();
            event_list.Clear();
	    btn_modify.IsEnabled = false;
	    reset_event_content_area ();
            btn_apply_Click (sender, e);
        }

        /// <summary>
        /// Throws away unsaved in-memory edits by reloading the events from the device. It is also
        /// called after each Apply and on repeated Loaded events, and it leaves the editor
        /// disabled.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
	    ACTION = BUT_ACTION.ACTION_NONE;
            listView_event.Items.Clear();
            event_list_data_load();
            reset_event_content_area();
	    btn_delete.IsEnabled = true;
	    btn_modify.IsEnabled = false;
	    gbox_event_config.IsEnabled = false;
        }
        /// <summary>
        /// Clears the selection, the editor and every row's select flag without contacting the
        /// device.
        /// </summary>
        private void btn_list_cancel_Click(object sender, RoutedEventArgs e)
        {
	    ACTION = BUT_ACTION.ACTION_NONE;
            listView_event.SelectedIndex = -1;
	    reset_event_content_area ();
	    btn_modify.IsEnabled = false;
	    gbox_event_config.IsEnabled = false;
	    cbox_source_idx.IsEnabled = true;
	    cbox_event_type.IsEnabled = true;
            UnselectCheckBoxes (-1);
        }
        /// <summary>
        /// Writes the editor into the event_list entry at the selected view index, and then
        /// rebuilds every row so the displayed strings match. Type and source were locked on
        /// selection, so they still hold the loaded event's values.
        /// </summary>
        private void list_modify_event_config_items()
        {
            Int32 sel_idx = listView_event.SelectedIndex;
            if (sel_idx == -1)
                return;

            EventConfig evcfg = event_list[sel_idx];
            get_event_content_area_data(evcfg);
	    // reload list_view event
            listView_event.Items.Clear();
            this.event_list_ui_data_reload();
        }


        /// <summary>
        /// Only arms the modify action and enables the editor; the change reaches event_list when
        /// Apply calls list_actions.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
	    ACTION = BUT_ACTION.ACTION_MODIFY;
            gbox_event_config.IsEnabled = true;
        }


	/// <summary>
	/// Two events count as the same when their event_type and arg match, no matter what schedule or
	/// actions they have.
	/// </summary>
	private bool check_data_repeated (SetupHelperDll.EventConfig evcfg)
	{
  	    if (event_list == null)
		return false;

	    for (Int32 i = 0; i < event_list.Count (); i++) 
	    {
	    	if (event_list[i].event_type == evcfg.event_type && event_list[i].arg == evcfg.arg)
			return true;
	    }

	    return false;

	}

        /// <summary>
        /// Returns 1 when at least one config was added, and 0 when nothing was added, in which
        /// case btn_apply_Click stops without saving.
        /// </summary>
        private Int32 list_add_event_config_item()
        {
	    SetupHelperDll.EventConfig evcfg = new SetupHelperDll.EventConfig ();
	    get_event_content_area_data (evcfg);

	    // A single source is added only if no existing event has the same type and arg.
	    if (evcfg.arg != -1) // not 'All' select
	    {
		// check data repeated
        	   if (check_data_repeated (evcfg) == true)
        	   {
        	        MessageBox.Show(this.FindResource ("The event config data has been added!") as string);
        	        return 0;
        	   }
	    	event_list.Add (evcfg);
		event_list_data_add(evcfg);
	    } 
	    else // 'All' select for CAM / DIN
	    {
	    	// For "All", one copy of the editor's config is added per source, each with arg set
	    	// from 0 to n-1. For example, a camera type with cam_num 32 adds 32 configs. Source
	    	// types other than camera and input return 0.
	    	Int32 ev_num = 0;
	    	int type = SetupHelperDll.EventTypeStrTbl.get_source_type (evcfg.event_type);
		if (type == 1)  // CAM
		    ev_num = cam_num;
		else if (type == 2) // DIO
		    ev_num = din_num;
		else
		    return 0; // other event can't be 'All'

		for (Int32 i = 0; i < ev_num; i++)
		{
		    SetupHelperDll.EventConfig ev = new SetupHelperDll.EventConfig ();
		    evcfg.clone(ev);
		    ev.arg = i;
	    		event_list.Add (ev);
			event_list_data_add(ev);
	        }
	    }
	    return 1;
        }

        /// <summary>
        /// Arms the add action and clears the type and source selections, so the user must choose
        /// them. It also deselects the list and resets the end time to 24:00.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
	    ACTION = BUT_ACTION.ACTION_ADD;
	   btn_modify.IsEnabled = false;
	   gbox_event_config.IsEnabled = true;
	   cbox_event_type.IsEnabled = true;
	   cbox_event_type.SelectedIndex = -1;
		cbox_source_idx.IsEnabled = true;
	   cbox_source_idx.SelectedIndex = -1;
	   listView_event.SelectedIndex = -1;
           cbox_to_hh.SelectedIndex = cbox_to_hh.Items.Count - 1;
            chk_sche_active.IsChecked = false;
            UnselectCheckBoxes(-1);
        }


        /// <summary>
        /// Swaps the source list to match the chosen type and selects "All" (index 0) for cameras
        /// or inputs. For other types the combo is disabled with no selection. Changes that arrive
        /// before camera_strs is filled during Loaded are ignored.
        /// </summary>
        private void cbox_event_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Int32 idx = cbox_event_type.SelectedIndex;
	    if (idx == -1 || camera_strs.Count == 0)
	        return;

	    int etype = SetupHelperDll.EventTypeStrTbl.cms_event_type_strs[idx].event_type;
	    cbox_source_idx.IsEnabled = true;
            int type = SetupHelperDll.EventTypeStrTbl.get_source_type (etype);
	    // ItemsSource is cleared first so that the combo drops its old items before taking the new
	    // list.
	    cbox_source_idx.ItemsSource = null;
            if (type == 1)  // cam
            {
		cbox_source_idx.ItemsSource = camera_strs;
            }
            else if (type == 2)  // din
            {
		cbox_source_idx.ItemsSource = din_strs;
            }
            else
            {
                cbox_source_idx.IsEnabled = false;
            } 
		cbox_source_idx.SelectedIndex = ((type == 1) || (type ==2)) ? 0 : -1;
	}

        /// <summary>
        /// Index 24 is the 24:00 entry, so the minutes are forced to 00 and locked;
        /// set_schedule_time_value then turns this end into 23:59:59.
        /// </summary>
        private void cbox_to_hh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbox_to_mm.IsEnabled = (cbox_to_hh.SelectedIndex == 24) ? false : true;
            if (cbox_to_hh.SelectedIndex == 24)
                cbox_to_mm.SelectedIndex = 0;
        }

        /// <summary>
        /// Carries out the pending change on event_list. It returns 0 only when an add was
        /// rejected. The delete actions have already changed the list in their handlers, so they
        /// fall through to return 1.
        /// </summary>
        private Int32 list_actions()
        {
            switch (ACTION)
            {
            case BUT_ACTION.ACTION_ADD:
		return list_add_event_config_item();
            case BUT_ACTION.ACTION_MODIFY:
                 list_modify_event_config_items();
                break;
            case BUT_ACTION.ACTION_DELETE:
                break;
            case BUT_ACTION.ACTION_DELETE_ALL:
                break;
            }

	    return 1;
        }

        /// <summary>
        /// Always returns true, so btn_apply_Click never stops at this check.
        /// </summary>
        private Boolean check_valid_input_format()
        {
            return true;
        }

        /// <summary>
        /// After the in-memory change, the whole event_list is sent, not only the changed entries.
        /// btn_cancel_Click then reloads from the device so that the view shows what was saved.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (check_valid_input_format() == false)
                return;

            int list_flow = list_actions();
	    if (list_flow == 0)
	        return ;

	    SetupHelperDll.CGIRequest cgi_req = new SetupHelperDll.CGIRequest (nvr_ip, web_port, login_name, login_passwd, EVENTCFG_CGI_URL);

	    Mouse.OverrideCursor = Cursors.Wait;
	    cgi_req.SaveConfigData (event_list);
	    Mouse.OverrideCursor = null;
	    btn_cancel_Click (sender, e);
        }

        /// <summary>
        /// Enables each output checkbox and both of its text boxes only when the master dout box is
        /// explicitly checked; a null state disables them.
        /// </summary>
        private void chk_dout_enable_Checked(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox chk in chk_dout_list)
            {
                chk.IsEnabled = (chk_dout_enable.IsChecked == true);
            }
            foreach (TextBox tbox in tbox_dout_duration_list)
            {
                tbox.IsEnabled = (chk_dout_enable.IsChecked == true);
            }
            foreach (TextBox tbox in tbox_dout_delay_list)
            {
                tbox.IsEnabled = (chk_dout_enable.IsChecked == true);
            }
        }

    }
}
