/*
 * Shows a comma-, space- or tab-delimited log file in a list view. On load it applies a language
 * resource dictionary, builds one column per header field, then adds data lines as ItemData rows,
 * newest first. The static log_file, lang and home_url must be assigned before the window loads.
 * The home button passes home_url to an external process.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Windows.Threading;

namespace MapCtl
{
    /// <summary>
    /// WinEventLog.xaml 的互動邏輯
    /// </summary>
    public partial class WinEventLog : Window
    {
        public static string log_file;
        public static string lang;
        public static string home_url;
        /// <summary>
        /// Replaces any merged dictionaries with Lang/&lt;lang&gt;.xaml from this assembly, so only
        /// one language set is active; Window_Loaded calls this outside its try block, so a load
        /// failure here is not caught there.
        /// </summary>
        private void set_lang_dictionary(string lang)
        {
            ResourceDictionary rd_lang = Application.LoadComponent(new Uri("/MapCtl;component/Lang/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            this.Resources.MergedDictionaries.Add(rd_lang);
        }
        public WinEventLog()
        {
            InitializeComponent();
        }
        public static DateTime timestamp = new DateTime();
        /// <summary>
        /// One list row; column i binds to the property named Field plus i, so only the first ten
        /// fields of a line are filled.
        /// </summary>
        public class ItemData
        {
            public string Field0 { get; set; }
            public string Field1 { get; set; }
            public string Field2 { get; set; }
            public string Field3 { get; set; }
            public string Field4 { get; set; }
            public string Field5 { get; set; }
            public string Field6 { get; set; }
            public string Field7 { get; set; }
            public string Field8 { get; set; }
            public string Field9 { get; set; }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            set_lang_dictionary(lang);
            if (File.Exists(log_file) == false)
                return;
            // Any exception, such as the null header_line of an empty file, ends loading silently
            // and keeps the rows added so far.
            try
            {
                StreamReader r = new StreamReader(log_file);
                string header_line = r.ReadLine();
                Console.WriteLine("header={0}", header_line);
                r.Close();
                r.Dispose();
                char[] delim_char = { ',', ' ', '\t' };
                // The header drops empty entries but data lines do not: "a,,b" gives header
                // columns a and b, while as a data line it fills Field0=a, an empty Field1 and
                // Field2=b.
                string[] header_field = header_line.Split(delim_char, StringSplitOptions.RemoveEmptyEntries);
                if (header_field == null)
                    return;
                for (int i = 0; i < header_field.Count(); i++)
                {
                    GridViewColumn gvc = new GridViewColumn();
                    gvc.Header = header_field[i];
                    gvc.DisplayMemberBinding = new Binding("Field" + i.ToString());
                    GridViewControl.Columns.Add(gvc);
                }
                string[] lines = System.IO.File.ReadAllLines(log_file);
                // Walks from the end of the file so the newest entries appear first, and stops at
                // the first line equal to the header, so that line and any lines above it are not
                // shown.
                foreach (string line in lines.Reverse())
                {
                    string[] arr = line.Split(delim_char);
                    if (line == header_line)
                        break;
                    if (arr != null)
                    {
                        ItemData item = new ItemData();
                        int cnt = arr.Count();
                        if (cnt > 0)
                            item.Field0 = arr[0];
                        if (cnt > 1)
                            item.Field1 = arr[1];
                        if (cnt > 2)
                            item.Field2 = arr[2];
                        if (cnt > 3)
                            item.Field3 = arr[3];
                        if (cnt > 4)
                            item.Field4 = arr[4];
                        if (cnt > 5)
                            item.Field5 = arr[5];
                        if (cnt > 6)
                            item.Field6 = arr[6];
                        if (cnt > 7)
                            item.Field7 = arr[7];
                        if (cnt > 8)
                            item.Field8 = arr[8];
                        if (cnt > 9)
                            item.Field9 = arr[9];
                        listView_event.Items.Add(item);
                    }
                }
            }
            catch
            {
            }
        }
        private void btn_home_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("iexplore", home_url);
        }
    }
}
