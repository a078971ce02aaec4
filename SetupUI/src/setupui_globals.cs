using System;
using System.IO;
using System.Reflection;

namespace SetupUI
{
    /// <summary>
    /// The setup UI's globals that hold no WPF type: the login, the NVR's sysvars.cgi values and
    /// the UI switches. The NVR values shared with SetupHelperDll (nvr_ip, login_name,
    /// login_passwd, web_port, streaming_port, cam_num, din_num, dout_num, lang, osdcfg, model,
    /// cur_user) are inherited from setup_globals. The code reads them as setupui_globals.xxx; they
    /// stand here apart from the controls so the CGI code runs without loading WPF.
    /// </summary>
    public class setupui_vars : SetupHelperDll.setup_globals
    {
        public static bool using_https = false;
        public static int https_port = 443;

        // sysvars.cgi
        public static bool is_standalone = false;
        public static bool popup_cam = false;
        public static bool is_tvwall_on = false;
        public static bool is_CHT_MRT = false;
        public static bool failover = false;
        public static bool is_docker = false;
        public static bool use_cam_desc = false;
        public static bool use_cam_proto = false;
        public static bool use_vendor_info = false;
        public static bool dontkeepalive = false;
        public static bool adminalias = false;
        public static bool axis_traff = false;
        public static int sdi_num = 0;
        public static int sd_num = 0;
        public static int sdi_enc_1080 = 0;
        public static bool is_GARRARIA = false;

        // set by the host through SetupUICtl
        public static int new_ui_style = 0;
        public static bool hide_tab_header = false;
        public static bool hide_ipcam_submit = false;
        public static bool map_enable = false;
        public static bool view_enable = false;
        public static string vendor_info_str = "";
        public static bool source_changed = false;

        /// <summary>
        /// Clears the sysvars.cgi values that the reply only names when they are set, so the
        /// values of an earlier NVR do not stay.
        /// </summary>
        public static void reset()
        {
            popup_cam = false;
            is_tvwall_on = false;
            is_CHT_MRT = false;
            failover = false;
            is_docker = false;
            use_cam_desc = false;
            use_cam_proto = false;
            use_vendor_info = false;
            dontkeepalive = false;
            adminalias = false;
            axis_traff = false;
            sdi_num = 0;
            sd_num = 0;
            sdi_enc_1080 = 0;
        }

        public static bool is_tvwall()
        {
            return is_tvwall_on;
        }

        /// <summary>
        /// The standalone NVR models that the main window also treats as TYPE_NVR_FENSARA_STANDALONE.
        /// </summary>
        public static bool is_fensara_standalone()
        {
            return (model == "INV5100 NVR" || model == "NV5100" || model == "INV5100" || model == "INV5100S" ||
                    model == "NVR1100" || model == "NVR1100S");
        }

        /// <summary>
        /// An image file at img_path under the program's folder replaces the built-in one.
        /// </summary>
        public static string getBitmapUriSource(string img_path, string default_path)
        {
            string tmp_str = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + img_path;
            if (File.Exists(tmp_str))
                return tmp_str;
            return default_path;
        }

        public static Uri getBitmapImageUri(string img_path, Uri default_uri)
        {
            string tmp_str = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + img_path;
            if (File.Exists(tmp_str))
                return new Uri(tmp_str);
            return default_uri;
        }
    }

    /// <summary>
    /// The setup UI's globals: setupui_vars plus the controls that the pages share.
    /// </summary>
    public class setupui_globals : setupui_vars
    {
        public static MapCtl.CMapCtl mapctl = null;
        public static MapCtl.CMapTree map_tree = null;
        public static VideoMediaElementCore.MediaElementCore cam_media = null;
        public static VideoMediaElementCore.MediaElementCore cam_media_renralio = null;

        public enum FIELD_ID
        {
            FIELD_NAME,
            FIELD_PASSWD,
            FIELD_DNS,
            FIELD_NUM,
            FIELD_IP,
            FIELD_SERNO
        }

        public static bool check_valid_input_format(string str, FIELD_ID field)
        {
            return MapCtl.CMapCtl.check_valid_input_format(str, (MapCtl.CMapCtl.FIELD_ID)field);
        }
    }
}
