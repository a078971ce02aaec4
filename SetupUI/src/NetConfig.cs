/*
 * Plain data classes hold a network setup. NetConfig carries host ports and integer service flags,
 * a list of per-interface NICConfig entries (each with its own PPPoEConfig), and nested DDNSConfig
 * and SMTPCfg records. print_NetConfig writes a console summary of them.
 */
using System;
using System.Collections.Generic;


namespace SetupUI
{
    public class NetConfig{
        public String hostname;
        public int http_port;
        public int https_port;
        public int streaming_port;
        public int max_out_kbps;
        public int upnp;
        public int enable_ssh;
        public int enable_samba;
        public int ip_forward;
        public int bonding;
		public List<NICConfig> nic;
		/// <summary>
		/// Starts at -1 rather than the default 0 given to the other int fields, and multicast_ip
		/// starts empty rather than null.
		/// </summary>
		public int multicast_enable = -1;
		public String multicast_ip = "";
		/// <summary>
		/// ddns and smtp are built with the object, so print_NetConfig can read their fields at
		/// once; nic is not, and stays null until assigned.
		/// </summary>
		public DDNSConfig ddns = new DDNSConfig();
        public SMTPCfg smtp = new SMTPCfg();

        /// <summary>
        /// Prints "****" in place of both passwords and shows only nic[0]. So nic must be set and
        /// non-empty before this call, or it throws.
        /// </summary>
        public void print_NetConfig(int index){
            Console.WriteLine("[NetConfig" + index + "] :");
            Console.WriteLine("hostname=" + hostname + ", http_port=" + http_port + ", max_out_kbps=" + max_out_kbps+ ", upnp=" + upnp
                + ", enable_ssh=" + enable_ssh+ ", bonding=" + bonding); ;
            Console.WriteLine("ddns: enable=" + ddns.enable + ", nic_idx="+ddns.nic_idx+", provider=" + ddns.provider + ", user=" + ddns.user + ", pass=" + "****"
                +", domain_name=" + ddns.domain_name+", update_period="+ddns.update_period);
            Console.WriteLine("smtp: server=" + smtp.server + ", user=" + smtp.user + ", pass=" + "****");
            Console.WriteLine("nic: mode=" + nic[0].mode+ ", addr=" + nic[0].addr + ", netmask=" + nic[0].netmask + ", gateway=" + nic[0].gateway
                +", pri_dns=" + nic[0].pri_dns + ", sec_dns=" + nic[0].sec_dns);
        }
    }
	public class SMTPCfg{
        public string server;
        public string user;
        public string pass;
        public string from;
        public int port;
        public int tls;
        public int auth;
    }
	public class DDNSConfig{
		public int enable;
		public int nic_idx;
		public string provider;
		public string user;
		public string pass;
		public string domain_name;
		public int update_period;
	}
	public class PPPoEConfig{
		public string addr;
		public string user;
		public string pass;
	}
	public class NICConfig{
		public int mode;
		public string addr;
		public string netmask;
		public string gateway;
		public string pri_dns;
		public string sec_dns;
		/// <summary>
		/// Built with each NICConfig, so ppp is never null on a fresh instance.
		/// </summary>
		public PPPoEConfig ppp = new PPPoEConfig();
	}
}
