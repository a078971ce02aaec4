namespace SetupHelperDll
{
    /// <summary>
    /// Intercom host settings as read back by GetIpBpxConfig. Only some of the fields are written
    /// by SaveIpbpxConfig.
    /// </summary>
    public class IpBpxHost
    {
        public string ip;     /* 外面 IP(xx.xx.xx.xx)  */
        public int port;      /* 外面 port */
        public string user;
        public string pass;
        public string md5;    /* 服务器上对应的固定 MD5 值 */
        // report
        public string report_ip;      /* 报警返回服务器 ip xx.xx.xx.xx*/
        public int report_port;       /* 报警返回服务器 port*/
        public string report_url;     //自定义的报警返回服务器URL字符串
        // token
        public string token;
        public string token_time;
    }

    /// <summary>
    /// One intercom extension. Different queries fill different fields, so the ones a query does
    /// not return stay null or 0.
    /// </summary>
    public class IpBpxExtNo
    {
        public string no;     /* extsion no */
        public string name;   /* CMS 上面显示的名称字符串 */
        public string type;
        public string status; /* online or offline */
        public string rtsp_url;   /*IPBPX 所对应的 RTSP URL 串*/
        public string nvr_rtsp_url1; /* CMS 视频调取的 RTSP URL 串--Substream*/
        public string nvr_rtsp_url2; /* CMS 视频调取的 RTSP URL 串-- Mainstream*/
        public string nvr_rtsp_url3; /* CMS 视频调取的 RTSP URL 串--Stream3*/
        // for alarm
        public int alarm_state;  // 1 = normal; 2 = alarm
    }

    /// <summary>
    /// Where alarm reports are sent. sendto_user and sendto_pass apply only when sendto_auth is 1.
    /// </summary>
    public class EventCcsCfg
    {
        public string sendto_ip;      /* 报警返回服务器 ip xx.xx.xx.xx*/
        public int sendto_port;       /* 报警返回服务器 port*/
        public string sendto_cgi;     /*自定义的报警返回服务器上的 CGI 字符串*/

        public int sendto_auth;       /*是否需要认证标志位, 默认为0， 不需要认证 ， 如果是 1 的话需要认证 */
        public string sendto_user;    /*认证用户名 */
        public string sendto_pass;    /*认证密码 sendto_cgi */
    }
}
