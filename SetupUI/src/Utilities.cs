/*
 * Holds the account permission bit flags and a per-account settings record, along with a test of
 * whether an account may use a given camera.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

using System.Timers;

using System.Xml.Serialization;



namespace SetupUI
{
    class ACC_AUTH
    {
        /// <summary>
        /// Each right is one bit, from 1 up to 131072, and the AUTH_ role masks below are unions of
        /// them.
        /// </summary>
        public const int ACC_LOCAL_LOGIN           = (1 << 0);
        public const int ACC_LOCAL_LIVE            = (1 << 1);
        public const int ACC_LOCAL_PLAYBACK        = (1 << 2);
        public const int ACC_LOCAL_SETUP           = (1 << 3);
        public const int ACC_REMOTE_LOGIN          = (1 << 4);
        public const int ACC_REMOTE_LIVE           = (1 << 5);
        public const int ACC_REMOTE_PLAYBACK       = (1 << 6);
        public const int ACC_REMOTE_SETUP          = (1 << 7);
        public const int ACC_CHANGE_PASS           = (1 << 8);
        public const int ACC_LOCAL_CHANGE_CONFIG   = (1 << 9);
        public const int ACC_REMOTE_CHANGE_CONFIG  = (1 << 10);
        public const int ACC_CAN_EXPORT            = (1 << 11);
        public const int ACC_CAN_BACKUP            = (1 << 12);
        public const int ACC_CAN_PTZ               = (1 << 13);
        public const int ACC_CAN_IO                = (1 << 14);
        public const int ACC_CAN_EMAP              = (1 << 15);
        public const int ACC_CAN_REBOOT            = (1 << 16);
        public const int ACC_CHANGE_SYSTEM         = (1 << 17);

        /// <summary>
        /// Bits 0 through 7, value 255.
        /// </summary>
        public const int AUTH_GUEST_USER           = (ACC_LOCAL_LOGIN | ACC_LOCAL_LIVE | ACC_LOCAL_PLAYBACK | ACC_LOCAL_SETUP | ACC_REMOTE_LOGIN | ACC_REMOTE_LIVE | ACC_REMOTE_PLAYBACK | ACC_REMOTE_SETUP);

        /// <summary>
        /// 255 plus bit 15 gives 33023; bit 15 is the same bit as ACC_CAN_EMAP.
        /// </summary>
        public const int AUTH_GUEST_USER_ENABLE    = AUTH_GUEST_USER | (1<<15);  //32768

        /// <summary>
        /// Adds bits 8, 11, 13, 14 and 15 to the guest set, whose playback flags are already
        /// present, giving 59903.
        /// </summary>
        public const int AUTH_NORMAL_USER_ENABLE   = AUTH_GUEST_USER | ACC_LOCAL_PLAYBACK | ACC_REMOTE_PLAYBACK | ACC_CAN_EXPORT | ACC_CAN_PTZ | ACC_CAN_IO | ACC_CAN_EMAP | ACC_CHANGE_PASS | (1 << 15);  //32768

        /// <summary>
        /// 255 | 256 = 511.
        /// </summary>
        public const int AUTH_NORMAL_USER          = (AUTH_GUEST_USER | ACC_CHANGE_PASS);
        /// <summary>
        /// Sets bits 0 through 16, value 131071; AUTH_ADMIN_USER adds bit 17 for 262143, its setup
        /// flags being already present.
        /// </summary>
        public const int AUTH_POWER_USER           = (AUTH_NORMAL_USER | ACC_LOCAL_CHANGE_CONFIG | ACC_REMOTE_CHANGE_CONFIG | ACC_CAN_EXPORT | ACC_CAN_BACKUP | ACC_CAN_PTZ | ACC_CAN_IO | ACC_CAN_EMAP | ACC_CAN_REBOOT);
        public const int AUTH_ADMIN_USER           = (AUTH_POWER_USER | ACC_CHANGE_SYSTEM | ACC_LOCAL_SETUP | ACC_REMOTE_SETUP);

        public const String ADMIN_USER_NAME        = "admin";
    }
    
    
    public class AccConfig
    {
        public String name;
        public String max_view_time;
        public int enable;
        public uint dev_list_0;
        public uint dev_list_1;
        public int auth;
        public int type;
        public String passwd;
        public String re_passwd;

        /// <summary>
        /// Camera rights are a 64-bit mask split over two words: ids 0 to 31 test dev_list_0, and
        /// higher ids test dev_list_1 after subtracting 32, so camera 35 checks bit 3 of
        /// dev_list_1. Returns true only when that bit is 1.
        /// </summary>
        public Boolean check_cam_auth(int cam_id)
        {
            uint auth_dev = (cam_id < 32) ? dev_list_0 : dev_list_1;
            int nshift = (cam_id < 32) ? cam_id : cam_id - 32;

            Console.WriteLine("auth_dev={0} nshift={1} result={2}", auth_dev, nshift, (auth_dev >> nshift) & 1);

            if (((auth_dev >> nshift) & 1) == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Writes every field except the two password fields to the console, bracketed by tags
        /// carrying the given index.
        /// </summary>
        public void print_RecConfig(int index)
        {
            Console.WriteLine("[RecConfig{0}] :", index);
            Console.WriteLine("name={0}, max_view_time={1}, enable={2}, dev_list_0={3}, dev_list_1={4}, auth={5}, type={6}",
                name, max_view_time, enable, dev_list_0, dev_list_1, auth, type);
            Console.WriteLine("[/RecConfig{0}]", index);

        }

    }



}
