/*
 * Account permission bits and per-account settings. ACC_AUTH defines one bit per right and four
 * preset masks; AdServer.get_Userdn_list gives directory accounts one of these presets by name.
 * AccConfig holds a local account with two 32-bit camera masks, and CmsDevAuth holds per-recorder
 * masks that AdUsrTree writes to and reads from its XML file.
 */
using System;

namespace SetupHelperDll
{
    public class ACC_AUTH
    {
        public const string ADMIN_USER_NAME = "admin";

        public const int ACC_LOCAL_LOGIN = (1 << 0);
        public const int ACC_LOCAL_LIVE = (1 << 1);
        public const int ACC_LOCAL_PLAYBACK = (1 << 2);
        public const int ACC_LOCAL_SETUP = (1 << 3);
        public const int ACC_REMOTE_LOGIN = (1 << 4);
        public const int ACC_REMOTE_LIVE = (1 << 5);
        public const int ACC_REMOTE_PLAYBACK = (1 << 6);
        public const int ACC_REMOTE_SETUP = (1 << 7);
        public const int ACC_CHANGE_PASS = (1 << 8);
        public const int ACC_LOCAL_CHANGE_CONFIG = (1 << 9);
        public const int ACC_REMOTE_CHANGE_CONFIG = (1 << 10);
        public const int ACC_CAN_EXPORT = (1 << 11);
        public const int ACC_CAN_BACKUP = (1 << 12);
        public const int ACC_CAN_PTZ = (1 << 13);
        public const int ACC_CAN_IO = (1 << 14);
        public const int ACC_CAN_EMAP = (1 << 15);
        public const int ACC_CAN_REBOOT = (1 << 16);
        public const int ACC_CHANGE_SYSTEM = (1 << 17);

        /// <summary>
        /// Each preset is a run of low bits: 255 sets bits 0 to 7, local and remote login, live,
        /// playback and setup.
        /// </summary>
        public const int AUTH_GUEST_USER = (255);
        /// <summary>
        /// 511 adds bit 8, ACC_CHANGE_PASS, to the guest set.
        /// </summary>
        public const int AUTH_NORMAL_USER = (511);
        /// <summary>
        /// 131071 is 2 to the 17th minus 1, bits 0 to 16, through ACC_CAN_REBOOT.
        /// </summary>
        public const int AUTH_POWER_USER = (131071);
        /// <summary>
        /// 262143 sets bits 0 to 17, the power set plus ACC_CHANGE_SYSTEM.
        /// </summary>
        public const int AUTH_ADMIN_USER = (262143);
    }


    public class AccConfig
    {
        public string name;
        public string max_view_time;
        public int enable;
        public uint dev_list_0;
        public uint dev_list_1;
        public int auth;
        public int type;
        public string passwd;
        public string re_passwd;

        /// <summary>
        /// Cameras 0 to 31 map to bits of dev_list_0 and 32 upward to dev_list_1; for example
        /// camera 35 tests bit 3 of dev_list_1, giving true when (dev_list_1 &gt;&gt; 3) &amp; 1 is
        /// 1.
        /// </summary>
        public bool check_cam_auth(int cam_id)
        {
            uint auth_dev;
            int nshift;
            if (cam_id < 32)
            {
                auth_dev = dev_list_0;
                nshift = cam_id;
            }
            else
            {
                auth_dev = dev_list_1;
                nshift = cam_id - 32;
            }

            Console.WriteLine("auth_dev={0} nshift={1} result={2}", auth_dev, nshift, ((auth_dev >> nshift) & 1));
            if ((auth_dev >> nshift & 1) == 1)
                return true;
            return false;
        }

        public void print_RecConfig(int index)
        {
            Console.WriteLine("[RecConfig{0}] :", index);
            Console.WriteLine("name={0}, max_view_time={1}, enable={2}, dev_list_0={3}, dev_list_0={4}, auth={5}, type={6}",
                this.name, this.max_view_time, this.enable, this.dev_list_0, this.dev_list_1, this.auth, this.type);
            Console.WriteLine("[/RecConfig{0}]", index); 
        }
    }

    /// <summary>
    /// Entries read from the XML file with nvrid 0 are dropped, so a stored entry needs a nonzero
    /// nvrid.
    /// </summary>
    public class CmsDevAuth
    {
        public int nvrid;
        public UInt64 cam_auth;
        public UInt64 din_auth;
        public UInt64 dout_auth;
    }
}
