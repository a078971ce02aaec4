using System;
using System.Windows;
using System.Windows.Controls;

namespace CTimeLine
{
    /// <summary>
    /// What the search dialogs (tag, event, file list, information search) share.
    /// </summary>
    static class search_dialog
    {
        public static void set_lang_dictionary(Window win, string lang)
        {
            ResourceDictionary dict = Application.LoadComponent(new Uri("/CTimeLine;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            win.Resources.MergedDictionaries.Clear();
            win.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Item 0 is "All"; item n is camera n (index n-1).
        /// </summary>
        public static void fill_cam_combo(Window win, ComboBox cbox, int cam_num)
        {
            cbox.Items.Clear();
            cbox.Items.Add("All");
            for (int i = 0; i < cam_num; i++)
            {
                cbox.Items.Add(cam_name(win, i));
            }
            cbox.SelectedIndex = 0;
        }

        public static string cam_name(Window win, int cam_idx)
        {
            return (win.TryFindResource("Camera") as string ?? "Camera") + (cam_idx + 1).ToString();
        }

        /// <summary>
        /// The picked day (today when none) as UTC time_t bounds: 00:00:00 to 23:59:59.
        /// </summary>
        public static void day_range(DatePicker dp, out ulong from_t, out ulong to_t)
        {
            DateTime day = (dp.SelectedDate ?? DateTime.Today).Date;
            from_t = TagData.ConvertToTime_t(day);
            to_t = TagData.ConvertToTime_t(day.AddDays(1)) - 1;
        }
    }
}
