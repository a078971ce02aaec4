/*
 * Shows a log of time synchronisation attempts read from the server in a list view. When the
 * window loads it applies the language dictionary and, if enabled, the newer style, then fetches
 * the log on a worker thread. The worker uses the dispatcher both to show the wait cursor and,
 * once the log is parsed, to fill the list and restore the cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Net.NetworkInformation;

using Microsoft.Win32;

using SetupHelperDll;


namespace CmsSetupUI
{
	/// <summary>
	/// Interaction logic for NtpLog.xaml
	/// </summary>
	public partial class NtpLog : Window
	{
		public NtpLog()
		{
			this.InitializeComponent();

		}

		public void set_lang_dictionary(string lang)
		{
			// Existing merged dictionaries are cleared first, so only this language stays merged.
			// Calling it again after set_ui_new_style would also drop the style dictionary.
			ResourceDictionary dict = Application.LoadComponent(new Uri(@"Lang\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

			if (this.Resources.MergedDictionaries.Count > 0)
			{
				this.Resources.MergedDictionaries.Clear();
			}
			this.Resources.MergedDictionaries.Add(dict);
		}

		private void get_ntplog_data()
		{
			// This runs on the worker thread, so cursor changes must be sent to the UI thread
			// through the dispatcher.
			this.Dispatcher.Invoke((Action)(() =>
			{
				Mouse.OverrideCursor = Cursors.Wait;
			}));

			CGIRequest cgi_io_request = new CGIRequest(global_vars.cms_ip,
									global_vars.cms_webport,
									global_vars.https_port,
									global_vars.cms_login_user,
									global_vars.cms_login_pass,
									"ntplog.cgi",
									global_vars.use_https);

			List<TimeLogsData> Logs = new List<TimeLogsData>();
			cgi_io_request.ParseXmlToNtpLogs(Logs);
			// The list view belongs to the UI thread, so filling it and clearing the wait cursor
			// both happen inside this dispatcher call.
			this.Dispatcher.Invoke((Action)(() =>
			{
				UpdateListView(Logs);

				Mouse.OverrideCursor = null;
			}));
		}

		private void UpdateListView(List<TimeLogsData> Logs)
		{
			// Rows are rebuilt from scratch, so a refetch never leaves old entries behind.
			listView_ntplog.Items.Clear();

			int index = 0;
			foreach (TimeLogsData Log in Logs)
			{
				// Incremented before use, so row ids start at 1.
				index++;

				// Defaults to the localized "Fail" text. Only a result containing the lowercase
				// "success" anywhere, such as "sync success", is shown as "Success".
				string result = FindResource("Fail") as string;
				if (Log.result.IndexOf("success") >= 0)
					result = FindResource("Success") as string;

				string offset;
				// An empty offset stays blank instead of showing a bare unit. Otherwise "0.25"
				// becomes "0.25 " plus the localized "Secs" text.
				if (Log.offset == "")
					offset = "";
				else
					offset = Log.offset + " " + FindResource("Secs");


				TimeLogsData item = new TimeLogsData()
				{
					id = index,
					time_str = Log.time_str,
					offset = offset,
					protocol = Log.protocol.ToUpper(),
					result = result
				};

				listView_ntplog.Items.Add(item);
			}
		}


		private void set_ui_new_style()
		{
			// A value of zero keeps the default look and skips the extra background as well.
			if (CmsSetupCtl.new_ui_style == 0)
				return;
			ResourceDictionary dict = Application.LoadComponent(new Uri("/CmsSetupUI;component/Resources/SetupUIStyles.xaml", UriKind.Relative)) as ResourceDictionary;
			this.Resources.MergedDictionaries.Add(dict);

			extra_new_style_settings();
		}
		private void extra_new_style_settings()
		{
			LinearGradientBrush lg;
			lg = this.FindResource("defaultGradientBackground") as LinearGradientBrush;
			grid_top.Background = lg;
		}

		// Event handler
		private void NtpLog_Loaded(object sender, RoutedEventArgs e)
		{
			set_lang_dictionary(global_vars.lang);
			set_ui_new_style();
			// The fetch runs off the UI thread so the window can draw while the request is
			// pending.
			Thread thread = new Thread(get_ntplog_data);
			thread.Start();
		}

	}
}
