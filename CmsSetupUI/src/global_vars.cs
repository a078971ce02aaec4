/*
 * Keeps settings as public static fields that any code in the setup UI can read or change: server
 * address and login, ports, database directory, language, the current user and feature flags.
 */
using System.Windows;

using TalvaTor;

namespace CmsSetupUI
{
    class global_vars
    {

        public static string vendor_info_str = null;

        public static string cms_ip;
        public static string cms_login_user = null;
        public static string cms_login_pass = null;

        public static int cms_webport;
        public static bool use_https = false;
        public static int https_port;

        /// <summary>
        /// A relative path, so it resolves against the process's current working directory.
        /// </summary>
        public static string sql_db_dir = ".";
        public static string SQL_DB_PW = "DB_PASSWORD_PLACEHOLDER";

        public static bool adserver = false;

        public static CMS_User cur_cmsUsr;

        public static string lang = "en-US";
        public static bool view_enable = false;

        public static bool ipbpx = false;

        public static bool CMS_SERVER = false;
	}
}
