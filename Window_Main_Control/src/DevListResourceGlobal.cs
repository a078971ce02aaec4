/*
 * Holds the device-tree icon bitmaps in one process-wide instance, reached only through Instance,
 * because the constructor is private. Icons come per node kind as normal and alarm pairs, with an
 * inactive third for IP cameras and video. Every property starts null and has a public setter, so
 * a reader gets null until it is set and sees whatever was assigned last.
 */
using System.Windows.Media.Imaging;

namespace Window_Main_Control
{
    /// <summary>
    /// Single shared holder for the device-tree icons. page_devlist loads them once (server, file
    /// beside the assembly, then pack resource); the tree builders and the icon converters read them.
    /// </summary>
    public sealed class DevListResourceGlobal
    {
        /// <summary>
        /// The static readonly initializer runs once, thread-safely, before the class is first
        /// used, so Instance never returns null.
        /// </summary>
        private static readonly DevListResourceGlobal instance = new DevListResourceGlobal();

        private DevListResourceGlobal() { }

        public static DevListResourceGlobal Instance
        {
            get
            {
                return instance;
            }
        }

        public BitmapImage BmpTopNormal { get; set; }

        public BitmapImage BmpTopAlarm { get; set; }

        public BitmapImage BmpAPSERVERNormal { get; set; }

        public BitmapImage BmpAPSERVERAlarm { get; set; }

        public BitmapImage BmpIPCAMNormal { get; set; }

        public BitmapImage BmpIPCAMAlarm { get; set; }

        public BitmapImage BmpIPCAMInactive { get; set; }

        public BitmapImage BmpVIDEOSERVERNormal { get; set; }

        public BitmapImage BmpVIDEOSERVERAlarm { get; set; }

        public BitmapImage BmpIODEVNormal { get; set; }

        public BitmapImage BmpIODEVAlarm { get; set; }

        public BitmapImage BmpVideoNormal { get; set; }

        public BitmapImage BmpVideoAlarm { get; set; }

        public BitmapImage BmpVideoInactive { get; set; }

        public BitmapImage BmpDinNormal { get; set; }

        public BitmapImage BmpDinAlarm { get; set; }

        public BitmapImage BmpDoutNormal { get; set; }

        public BitmapImage BmpDoutAlarm { get; set; }
    }
}
