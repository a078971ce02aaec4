/*
 * Plain data holders for the settings of a digital input/output device: network address, separate
 * input and output ports, login, RS-485 ids and per-channel lists. DevConfig adds channel counts.
 * DioAdd adds a normally-closed setting and channel name lists. DioModify repeats DioAdd with an
 * added index string. All members are public fields with no checks, so any consistency between
 * counts and list lengths is left to the code that fills them.
 */
using System.Collections.Generic;

namespace SetupUI
{
    /// <summary>
    /// Unlike the other two classes, this one carries input and output channel counts instead of
    /// name lists.
    /// </summary>
    public class DevConfig
    {
        public int type;                //装置类型
        public string ipaddr;           //ipv4地址
        public string port_di;          //di端口
        public string port_do;          //do端口
        public string user;             //用户名
        public string pass;             //密码
        public int di_rs485_id;
        public int do_rs485_id;
        /// <summary>
        /// These counts are set independently of din_mac and dout_mac; nothing here keeps them
        /// equal to the list lengths.
        /// </summary>
        public int num_di;              //路数
        public int num_do;              //路数

        /// <summary>
        /// Each list starts empty rather than null on a new object, so callers can Add without a
        /// null check.
        /// </summary>
        public List<string> din_mac = new List<string>();        //输入mac地址组
        public List<string> dout_mac = new List<string>();       //输出mac地址组
    }

    public class DioAdd
    {
        public int type;                //装置类型
        public string ipaddr;           //ipv4地址
        public string port_di;          //di端口
        public string port_do;          //do端口
        public string user;             //用户名
        public string pass;             //密码
        public int di_rs485_id;
        public int do_rs485_id;
        /// <summary>
        /// Held as a string, not a bool, so its format is whatever the producer and consumer agree
        /// on.
        /// </summary>
        public string din_is_nc;        //归一化动断设置

        public List<string> din_name = new List<string>();        //输入名称组
        public List<string> dout_name = new List<string>();       //输出名称组

        public List<string> din_mac = new List<string>();        //输入mac地址组
        public List<string> dout_mac = new List<string>();       //输出mac地址组
    }

    public class DioModify
    {
        /// <summary>
        /// The index is a string, so a caller must parse it before using it as a number.
        /// </summary>
        public string dev_index;        //下标索引
        public int type;                //装置类型
        public string ipaddr;           //ipv4地址
        public string port_di;          //di端口
        public string port_do;          //do端口
        public string user;             //用户名
        public string pass;             //密码
        public int di_rs485_id;
        public int do_rs485_id;
        public string din_is_nc;        //归一化动断设置

        public List<string> din_name = new List<string>();        //输入名称组
        public List<string> dout_name = new List<string>();       //输出名称组

        public List<string> din_mac = new List<string>();        //输入mac地址组
        public List<string> dout_mac = new List<string>();       //输出mac地址组
    }
}
