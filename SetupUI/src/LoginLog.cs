/*
 * Plain data holder for one login record: name, login and logout time strings, an is_remote
 * integer and a remark.
 */
using System.Xml.Serialization;
using System.Xml.Schema;


namespace SetupUI
{
    public class LoginLog
    {
        public string name;
        public string login_time;
        public string logout_time;
        public int is_remote;
        public string remark;
    }
}
