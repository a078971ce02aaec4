/*
 * Finds devices on the network and lets the user choose which ones to keep in the shared
 * SetupWizard device list. A search broadcasts a product-info request and adds each reply,
 * skipping repeated MAC addresses and models that begin with "AP-CM6". Results also go into a
 * static list, so reopening the window shows the last search again. Apply replaces the shared list
 * with only the checked rows and closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


using System.IO;

using Microsoft.Win32;
using SetupWizard;
using SetupUI;

namespace CmsSetupUI
{
	/// <summary>
	/// Interaction logic for NVRAutoSearch.xaml
	/// </summary>
	public partial class NVRAutoSearch : Window
	{
		public NVRAutoSearch()
		{
			this.InitializeComponent();

		}
		public static List<SetupWizard.NVRList> nvr_all_list;   // static so keep ths list after NVR Search page is closed
		private bool check_list_item_repeated(string mac)
		{
			for (int i = 0; i < listView_nvr.Items.Count; i++)
			{
				SetupWizard.NVRList item = listView_nvr.Items[i] as SetupWizard.NVRList;
				// The MAC address is the only key used to spot duplicate replies.
				if (mac == item.MAC)
					return true;
			}
			return false;
		}
		private void btn_apply_Click(object sender, RoutedEventArgs e)
		{
			// The shared list is rebuilt here, so anything the search added but the user left
			// unchecked is dropped.
			SetupWizard.global.nvr_list.Clear();
			for (int i=0; i<listView_nvr.Items.Count; i++)
			{
				SetupWizard.NVRList item = listView_nvr.Items[i] as SetupWizard.NVRList;
				if (item.select == true)
					SetupWizard.global.nvr_list.Add(item);
			}

			this.DialogResult = true;
		}

		private void btn_search_Click(object sender, RoutedEventArgs e)
		{
			// The shared list and the static cache are both emptied, so each search replaces the
			// previous results rather than adding to them.
			SetupWizard.global.nvr_list.Clear();

			if (nvr_all_list == null)
				nvr_all_list = new List<SetupWizard.NVRList>();
			nvr_all_list.Clear();

			listView_nvr.Items.Clear();
			listView_nvr.Refresh();

			Cursor orgCursor = this.Cursor;
			// The search runs on the UI thread, so the window stays blocked until replies stop.
			this.Cursor = Cursors.Wait;

			SetupWizard.MCProto proto = new SetupWizard.MCProto();
			proto.Create();
			// Replies are read only if the request was sent (return value 0). Otherwise the list
			// stays empty.
			if (proto.SendPacket(SetupWizard.PROTO_ID.PROTO_PRODUCTS_INFO, null) == 0)
			{
				do
				{
					SetupWizard.NVRList item = new NVRList();
					item = proto.getNVRInfo();



					// IndexOf returning 0 means the model starts with "AP-CM6". A model with that
					// text later in its name is still listed.
					if (check_list_item_repeated(item.MAC) == false && item.Model.IndexOf("AP-CM6") != 0)
					{
						listView_nvr.Items.Add(item);
						SetupWizard.global.nvr_list.Add(item);
						nvr_all_list.Add(item);
					}
				} while (proto.RecvMore(3) == 0);
			}
			proto.Close();

			this.Cursor = orgCursor;
		}

		private void set_lang_dictionary(string lang)
		{
			ResourceDictionary dict = Application.LoadComponent(new Uri(@"Lang\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

			if (this.Resources.MergedDictionaries.Count > 0)
			{
				this.Resources.MergedDictionaries.Clear();
			}
			this.Resources.MergedDictionaries.Add(dict);
		}


		// Event handler
		private void win_nvr_search_Loaded(object sender, RoutedEventArgs e)
		{
			set_lang_dictionary(global_vars.lang);
			// For this vendor value, the title and list label use the DVR wording from the
			// language dictionary.
			if(global_vars.vendor_info_str == "renralio")
			{
				win_nvr_search.Title = FindResource("Search DVR") as string;
				lab_search_list.Content = FindResource("DVR Search List") as string;
			}
			// Restores the previous search results, if any, without searching again.
			if (nvr_all_list == null || nvr_all_list.Count == 0)
				return;
			foreach (SetupWizard.NVRList nvr in nvr_all_list)
			{
				listView_nvr.Items.Add(nvr);
			}
		}

	}
}
