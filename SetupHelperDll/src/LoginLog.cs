/*
 * Holds one login record: name, login and logout times as strings, a remote flag and a remark.
 */
namespace SetupHelperDll
{
    //------------------------------------------
    // Login Log management
    //------------------------------------------
    public class LoginLog
    {
        public string name;
        public string login_time;
        public string logout_time;
        public int is_remote;
        public string remark;
    }

}
