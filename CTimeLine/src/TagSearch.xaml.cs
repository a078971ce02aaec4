/*
 * Lets the user search one day's tags, optionally for one camera and by tag name, and jump to a
 * chosen tag. A search sends a Condition to tag.cgi and lists the TagData items in order, after
 * each item converts its time to tagtime. OK writes the tag's camera bit and time into TagData's
 * static fields rather than fields of this window, and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace CTimeLine
{
    /// <summary>
    /// Lists the tags of a day (tag.cgi); the chosen tag's camera and time come back in
    /// TagData.cam_mask and TagData.selected_tag_time.
    /// </summary>
    public partial class TagSearch : Window
    {
        public static string nvr_ip;
        public static int port;
        public static string login_name;
        public static string passwd;
        public static int cam_num;
        public static string lang = "en-US";

        private List<TagData> tag_list = new List<TagData>();

        public TagSearch()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            search_dialog.set_lang_dictionary(this, lang);
            dp_day.SelectedDate = DateTime.Today;
            search_dialog.fill_cam_combo(this, cbox_cam, cam_num);
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            Condition cond = new Condition();
            search_dialog.day_range(dp_day, out cond.from_t, out cond.to_t);
            // "All" sends an empty mask. Index n sends bit n-1 as a decimal string, so index 2
            // gives "2".
            cond.cam_mask = cbox_cam.SelectedIndex > 0 ? (1UL << (cbox_cam.SelectedIndex - 1)).ToString() : "";
            cond.tag_name = tbox_tag.Text;

            tag_list.Clear();
            list_result.Items.Clear();
            CGIRequest req = new CGIRequest(nvr_ip, port, login_name, passwd, "tag.cgi");
            if (req.ParseXmlToTagData(tag_list, cond, false) != 0)
            {
                MessageBox.Show("Search failed");
                return;
            }
            foreach (TagData tg in tag_list)
            {
                // This fills tagtime, which both the row text and OK read. OK depends on this call
                // having run during the search.
                tg.ConvertToDateTime();
                list_result.Items.Add(string.Format("{0:yyyy/MM/dd HH:mm:ss}   {1}   {2}", tg.tagtime, search_dialog.cam_name(this, tg.camid), tg.name));
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            int idx = list_result.SelectedIndex;
            if (idx < 0)
            {
                return;
            }
            // camid is used directly as a 0-based bit index: camid 1 gives mask 2.
            TagData.cam_mask = 1UL << tag_list[idx].camid;
            TagData.selected_tag_time = tag_list[idx].tagtime;
            DialogResult = true;
        }
    }
}
