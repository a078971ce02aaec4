/*
 * Holds OSD display settings. page_line_num defaults to 12 and the other integers default to 0.
 */
namespace SetupUI
{
    public class VideoInfoOsdCfg
    {
        public int font_size;
        public int opacity;
        public int page_line_num = 12;
        public int pb_pre_sec;
        public int keep_time;
        public int scrolling;
        public string osd_color;
        public string bg_color;
        public string environ_ip;
        /// <summary>
        /// Static, so every instance shares one seven-entry table.
        /// </summary>
        static public int[] font_size_val =
        {
            0,
            1,
            2,
            3,
            -1,
            -2,
            -3
        };
    }
}
