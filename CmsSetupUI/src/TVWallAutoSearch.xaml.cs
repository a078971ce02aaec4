/*
 * Shows a window for searching the network for TV wall devices and keeping the chosen list. On
 * load it applies the language dictionary and lists any devices already held in the shared global
 * list. The search button sends a query packet over MCProto and reads replies until no more
 * arrive, adding each new device to the view and to the window's own list. Apply copies the view's
 * rows back into the global list and closes the dialog with a true result.
 */
using SetupHelperDll;
using SetupWizard;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TalvaTor;
using SetupUI;

namespace CmsSetupUI
{
    public partial class TVWallAutoSearch : Window
    {
        public TVWallAutoSearch()
        {
            InitializeComponent();
        }

        List<NVRList> tv_list = null;
  
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary langRd = null;

            // The path is built from the language code, so "en" loads Lang\en.xaml relative to the
            // application.
            langRd = Application.LoadComponent(new Uri(@"Lang\" + @lang + ".xaml", UriKind.Relative)) as ResourceDictionary;

            // Clearing first means only one language dictionary is merged at a time.
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            Resources.MergedDictionaries.Add(langRd);
        }

        /// <summary>
        /// A linear scan that matches on MAC so one device is not listed twice; an empty view
        /// returns false.
        /// </summary>
        private bool check_list_item_repeated(string mac) {
            for (int i = 0; i < listView_tv.Items.Count; i++)
            {
                NVRList rec = listView_tv.Items[i] as NVRList;
                if (mac == rec.MAC) {
                    return true;
                }
            }
            return false;
        }

        private void win_tvwall_search_Loaded(object sender, RoutedEventArgs e)
        {
            set_lang_dictionary(global_vars.lang);

            if (@global.tv_list == null || @global.tv_list.Count == 0)
            {
                return;  
            }

            foreach (NVRList rec in @global.tv_list)
            {             
                listView_tv.Items.Add(rec);
            }

        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            if (@global.tv_list == null)
            {
                @global.tv_list = new List<NVRList>();
            }
            // The global list is rebuilt from scratch, so it ends up in the view's order with the
            // same rows.
            @global.tv_list.Clear();

            for (int i = 0; i < listView_tv.Items.Count; i++)
            {
                NVRList rec = listView_tv.Items[i] as NVRList;
                @global.tv_list.Add(rec);
            }
            
            DialogResult = true;
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            MCProto proto;
            int ret;
            NVRList rec;

            if (tv_list != null)
            {
                tv_list.Clear();
            }
            else
            {
                tv_list = new List<NVRList>();
            }

            // The view is emptied so each search shows only fresh results.
            listView_tv.Items.Clear();

            //force listview to refresh (just for window 10)
            listView_tv.Refresh();
            // The cursor is saved here and restored once the search ends.
            var cursor = this.Cursor;
            this.Cursor = Cursors.Wait;

            proto = new MCProto();
            proto.Create();

            ret = proto.SendPacket(PROTO_ID.PROTO_GET_TV_WALL_BASE_IP, null);
            if (ret == 0)
            {
                // The first reply is read after a successful send. RecvMore(3) returning 0 means
                // another reply is ready, and any other value ends the loop.
                do
                {
                    rec = new NVRList();
                    rec = proto.getNVRInfo();

                    if (!check_list_item_repeated(rec.MAC))
                    {
                        // This skips only models that begin with "AP-CM6". A model with that text
                        // further in, or without it, is kept.
                        if (rec.Model.IndexOf("AP-CM6")!=0) {
                            listView_tv.Items.Add(rec);
                            tv_list.Add(rec);
                        }
                    }
                } while (proto.RecvMore(3) == 0);
            }
            // Close runs whether or not the send succeeded.
            proto.Close();

            this.Cursor = cursor;            
        }
    }
}
