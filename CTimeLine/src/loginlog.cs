/*
 * One user session record: name, login and logout times, a remote flag and a remark.
 */
namespace CTimeLine
{
    public class LoginLog
    {
        public string name;    //user name
        public string login_time;
        public string logout_time;
        public int is_remote;
        public string remark;
    }
}
