/*
 * Loads, edits and saves IpBpx host settings, its extension list and an EventCcsCfg forwarding
 * target through CGIRequest calls to the server named in global_vars. On page load the host
 * settings and extension rows are fetched into the fields host and ext_list, copied into the text
 * boxes and list view, and, if that fetch succeeded, live statuses are merged in by extension
 * number; the forwarding settings load next into ccs_cfg. The buttons save the host settings
 * (reloading the page data on success), validate and save the extension rows, re-download the
 * extension list while keeping locally entered stream URLs, and save ccs_cfg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


using SetupHelperDll;
using static SetupUI.ExtensionMethods;

namespace CmsSetupUI
{
	/// <summary>
	/// Page_ipbpx.xaml 的互動邏輯
	/// </summary>
	public partial class PageIpBpx : System.Windows.Controls.Page
	{
		/// <summary>
		/// Created on first use, then cleared and refilled from cms_device.cgi on each
		/// load_dev_list_from_cms_server call.
		/// </summary>
		public List<TalvaTor.CMS_Device> dev_list;

		/// <summary>
		/// Row object bound to listview_extlist. It raises no change notification, so in-place
		/// edits such as a status update only show after the list view is refreshed.
		/// </summary>
		class ExtNoData
		{
			public string extno { get; set; }
			public string name { get; set; }
			public string type { get; set; }
			public string status { get; set; }
			public string rtsp_url { get; set; }
			public string nvr_rtsp_url1 { get; set; }
			public string nvr_rtsp_url2 { get; set; }
			public string nvr_rtsp_url3 { get; set; }
		}
		
		public PageIpBpx()
		{
			InitializeComponent();
		}

		IpBpxHost host = new IpBpxHost();
		EventCcsCfg ccs_cfg = new EventCcsCfg();
		List<IpBpxExtNo> ext_list = new List<IpBpxExtNo>();

		/// <summary>
		/// Fetches statuses, and only when the call returns 0 does it apply them through
		/// Dispatcher.Invoke, which runs the update on the UI thread. On failure the existing
		/// statuses stay as they are and no message is shown.
		/// </summary>
		void update_ext_list_status()
		{
			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
					global_vars.cms_login_user, global_vars.cms_login_pass, "ipbpx.cgi");
			List<IpBpxExtNo> list = new List<IpBpxExtNo>();

			if (0 == request.GetIpBpxStatus(list))
			{
				Dispatcher.Invoke(
				() =>
				{
					Mouse.OverrideCursor = Cursors.Wait;
					update_listview_extno(list);
					Mouse.OverrideCursor = null;
				});
			}
		}

		/// <summary>
		/// Matches rows by extension number, and the first match wins. For example, a row "101"
		/// with an entry {no="101", status="online"} gets "online". Rows with no matching entry
		/// keep their old status, and an empty or null list changes nothing.
		/// </summary>
		void update_listview_extno(List<IpBpxExtNo> list)
		{
			if (list == null || list.Count == 0)
				return;

			for (int i = 0; i < listview_extlist.Items.Count; i++)
			{
				ExtNoData lvdata = listview_extlist.Items[i] as ExtNoData;

				foreach (IpBpxExtNo v in list)
				{
					if (v.no == lvdata.extno)
					{
						lvdata.status = v.status;
						break;
					}
				}
			}

			// Needed because ExtNoData does not notify the view of the changed status values.
			listview_extlist.Refresh();
		}

		/// <summary>
		/// Replaces every row with the given list. Unlike update_listview_extno, it does not accept
		/// null.
		/// </summary>
		void update_insert_listview_extno(List<IpBpxExtNo> list)
		{
			listview_extlist.Items.Clear();
			foreach (var v in list)
			{
				var data = new ExtNoData
				{
					extno = v.no,
					name = v.name,
					type = v.type,
					status = v.status,
					rtsp_url = v.rtsp_url,
					nvr_rtsp_url1 = v.nvr_rtsp_url1,
					nvr_rtsp_url2 = v.nvr_rtsp_url2,
					nvr_rtsp_url3 = v.nvr_rtsp_url3,
				};

				listview_extlist.Items.Add(data);
			}
		}

		void ui_load_ccs_config()
		{
			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
					global_vars.cms_login_user, global_vars.cms_login_pass, "ipbpx.cgi");

			Mouse.OverrideCursor = Cursors.Wait;
			// Fills the ccs_cfg field in place. btn_save_ccs_Click later reuses it, so values not
			// typed into the text boxes keep what was loaded.
			int ret = request.GetCcsConfig(ccs_cfg);
			Mouse.OverrideCursor = null;

			// On failure the text boxes keep their current contents.
			if (ret != 0)
				return;

			tbox_ccs_ip.Text = ccs_cfg.sendto_ip;
			tbox_ccs_port.Text = ccs_cfg.sendto_port.ToString();
			tbox_ccs_cgi.Text = ccs_cfg.sendto_cgi;
		}

		void load_dev_list_from_cms_server()
		{
			// cms_device_cgi
			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
							global_vars.https_port, global_vars.cms_login_user, global_vars.cms_login_pass,
							"cms_device.cgi", global_vars.use_https);
			// Uses the constructor overload that carries the HTTPS port and flag.
			if (dev_list == null)
				dev_list = new List<TalvaTor.CMS_Device>();

			dev_list.Clear();

			request.ParseXmlToCMSDevInfo(dev_list);
		}

		void ui_load_ipbpx_config()
		{
			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
					global_vars.cms_login_user, global_vars.cms_login_pass, "ipbpx.cgi");

			Mouse.OverrideCursor = Cursors.Wait;
			// Fills the host and ext_list fields in place.
			int ret = request.GetIpBpxConfig(host, ext_list);
			Console.WriteLine("========> ipbpx : ip={0} ret={1}", host.ip, ret);
			Mouse.OverrideCursor = null;

			// Runs whatever ret was, so after a failed fetch the boxes show whatever host
			// currently holds.
			tbox_ipbpx_ip.Text = host.ip;
			tbox_ipbpx_port.Text = host.port.ToString();
			tbox_ipbpx_user.Text = host.user;
			pbox_ipbpx_pass.Password = host.pass;
			tbox_ipbpx_report_ip.Text = host.report_ip;
			tbox_ipbpx_report_port.Text = host.report_port.ToString();
			tbox_ipbpx_token.Text = host.token;
			tbox_ipbpx_token_time.Text = host.token_time;

			listview_extlist.Items.Clear();
			foreach (var v in ext_list)
			{
				var data = new ExtNoData
				{
					extno = v.no,
					name = v.name,
					type = v.type,
					status = v.status,
					rtsp_url = v.rtsp_url,
					nvr_rtsp_url1 = v.nvr_rtsp_url1,
					nvr_rtsp_url2 = v.nvr_rtsp_url2,
					nvr_rtsp_url3 = v.nvr_rtsp_url3,
				};

				listview_extlist.Items.Add(data);
			}

			// Status is requested only after a successful config fetch, because the rows it
			// updates come from that fetch.
			if(0 == ret)
			{
				update_ext_list_status();
			}
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			ui_load_ipbpx_config();
			ui_load_ccs_config();
		}

		private void btn_extno_save_Click(object sender, RoutedEventArgs e)
		{
			int count = listview_extlist.Items.Count;
			if (0 == count)
			{
				return;
			}

			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
					global_vars.cms_login_user, global_vars.cms_login_pass, "ipbpx.cgi");

			// This local list hides the ext_list field, so saving does not change the field.
			// Status is not copied into it.
			List<IpBpxExtNo> ext_list = new List<IpBpxExtNo>();

			for (int i = 0; i < count; i++)
			{
				ExtNoData exdata = listview_extlist.Items[i] as ExtNoData;

				// check valid
				if ((exdata.rtsp_url != null && exdata.rtsp_url != "") &&
				    !exdata.rtsp_url.StartsWith("rtsp://", StringComparison.Ordinal))
				{
					MessageBox.Show(exdata.rtsp_url + " : 格式錯誤");
					return;
				}

				if (exdata.nvr_rtsp_url1 != null && exdata.nvr_rtsp_url1 != "")
				{
					if (exdata.nvr_rtsp_url1.IndexOf('.') < 0 ||
							exdata.nvr_rtsp_url1.IndexOf(':') < 0)
					{
						MessageBox.Show(exdata.nvr_rtsp_url1 + " : 格式錯誤");
						return;
					}
				}

				if (exdata.nvr_rtsp_url2 != null && exdata.nvr_rtsp_url2 != "")
				{
					if (exdata.nvr_rtsp_url2.IndexOf('.') < 0 ||
							exdata.nvr_rtsp_url2.IndexOf(':') < 0)
					{
						MessageBox.Show(exdata.nvr_rtsp_url2 + " : 格式錯誤");
						return;
					}
				}

				if (exdata.nvr_rtsp_url3 != null && exdata.nvr_rtsp_url3 != "")
				{
					if (exdata.nvr_rtsp_url3.IndexOf('.') < 0 ||
							exdata.nvr_rtsp_url3.IndexOf(':') < 0)
					{
						MessageBox.Show(exdata.nvr_rtsp_url3 + " : 格式錯誤");
						return;
					}
				}

				IpBpxExtNo ext = new IpBpxExtNo();

				ext.no = exdata.extno;
				ext.name = exdata.name;
				ext.type = exdata.type;
				ext.rtsp_url = exdata.rtsp_url;
				ext.nvr_rtsp_url1 = exdata.nvr_rtsp_url1;
				ext.nvr_rtsp_url2 = exdata.nvr_rtsp_url2;
				ext.nvr_rtsp_url3 = exdata.nvr_rtsp_url3;

				ext_list.Add(ext);
			}

			int ret = request.SaveIpbpxConfig(ext_list);
			if (ret != 0)
			{
				MessageBox.Show("儲存失敗, 錯誤碼:" + ret);
			}
		}

		/// <summary>
		/// The cursor is reset on every exit path, because each early return clears it itself.
		/// </summary>
		private void btn_download_info_Click(object sender, RoutedEventArgs e)
		{
			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
					global_vars.cms_login_user, global_vars.cms_login_pass, "ipbpx.cgi");

			List<IpBpxExtNo> umc_list = new List<IpBpxExtNo>();

			// 下載: UMC系統上目前註冊的設備列表 => umc_list
			Mouse.OverrideCursor = Cursors.Wait;
			if (0 != request.GetIpBpxStatus(umc_list))
			{
				MessageBox.Show("下載資訊失敗");
				Mouse.OverrideCursor = null;
				return;
			}

			if (0 == umc_list.Count)
			{
				MessageBox.Show("無分機資料");
				Mouse.OverrideCursor = null;
				return;
			}

			// 讀取: 原本記錄的分機列表資訊, 以保留原有的其它資料
			int count = listview_extlist.Items.Count;
			// Snapshot of only the number and URL columns of the current rows. Names, types and
			// statuses come from the download instead.
			List<IpBpxExtNo> old_list = new List<IpBpxExtNo>();

			for (int i = 0; i < count; i++)
			{
				ExtNoData exdata = listview_extlist.Items[i] as ExtNoData;

				IpBpxExtNo ext = new IpBpxExtNo();
				ext.no = exdata.extno;
				ext.rtsp_url = exdata.rtsp_url;
				ext.nvr_rtsp_url1 = exdata.nvr_rtsp_url1;
				ext.nvr_rtsp_url2 = exdata.nvr_rtsp_url2;
				ext.nvr_rtsp_url3 = exdata.nvr_rtsp_url3;

				old_list.Add(ext);
			}

			// 合併 umc_list 的 old_list 資料
			foreach (var v in umc_list)
			{
				foreach (var o in old_list)
				{
					if (v.no == o.no)
					{
						v.rtsp_url = o.rtsp_url;
						v.nvr_rtsp_url1 = o.nvr_rtsp_url1;
						v.nvr_rtsp_url2 = o.nvr_rtsp_url2;
						v.nvr_rtsp_url3 = o.nvr_rtsp_url3;

						break;
					}
				}
			}

			// 更新 ListView 內容
			update_insert_listview_extno(umc_list);

			Mouse.OverrideCursor = null;
		}

		private void btn_bpx_save_Click(object sender, RoutedEventArgs e)
		{
			// A new local object that hides the host field, so token and token_time are not set on
			// it. The field is refreshed only by the reload after a successful save.
			IpBpxHost host = new global::SetupHelperDll.IpBpxHost();

			host.ip = tbox_ipbpx_ip.Text;

			int value;

			// Any non-integer port stops the save before a request is made, and the same applies
			// to the report port below.
			if (int.TryParse(tbox_ipbpx_port.Text, out value))
				host.port = value;
			else
			{
				MessageBox.Show("通訊埠無效");
				return;
			}

			host.pass = pbox_ipbpx_pass.Password;
			host.report_ip = tbox_ipbpx_report_ip.Text;
			if (int.TryParse(tbox_ipbpx_report_port.Text, out value))
				host.report_port = value;
			else
			{
				MessageBox.Show("回報通訊埠無效");
				return;
			}

			host.user = tbox_ipbpx_user.Text;

			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
					global_vars.cms_login_user, global_vars.cms_login_pass, "ipbpx.cgi");

			if (0 != request.SaveIpbpxConfig(host))
				MessageBox.Show("儲存設定失敗");
			else
				ui_load_ipbpx_config();
		}

		private void btn_save_ccs_Click(object sender, RoutedEventArgs e)
		{
			int port = 0;

			ccs_cfg.sendto_ip = tbox_ccs_ip.Text;
			ccs_cfg.sendto_cgi = tbox_ccs_cgi.Text;
			// An empty or non-numeric port leaves the previous sendto_port in ccs_cfg unchanged.
			if (tbox_ccs_port.Text != "" && int.TryParse(tbox_ccs_port.Text, out port))
				ccs_cfg.sendto_port = port;

			CGIRequest request = new CGIRequest(global_vars.cms_ip, global_vars.cms_webport,
					global_vars.cms_login_user, global_vars.cms_login_pass, "ipbpx.cgi");

			// Only success is reported, and a failed save shows no message.
			if (0 == request.SaveCcsConfig(ccs_cfg))
			{
				MessageBox.Show("設定儲存成功");
			}
		}
	}
}
