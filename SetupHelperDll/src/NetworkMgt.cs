/*
 * Data holders for network settings, with one debug printer. NetConfig gathers host-wide ports and
 * flags with one DDNSConfig, one SMTPCfg and a list of per-interface NICConfig entries, each of
 * which owns a PPPoEConfig. The ddns, smtp and ppp members are created with their owners, while
 * nic starts null and must be filled by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SetupHelperDll
{
    public class NetConfig
    {
        public string hostname;
        public int http_port;
        public int https_port;
        public int streaming_port;
        public int max_out_kbps;
        public int upnp;
        public int enable_ssh;
        public int bonding;
        public DDNSConfig ddns = new DDNSConfig();
        public SMTPCfg smtp = new SMTPCfg();
        public List<NICConfig> nic;

        /// <summary>
        /// Writes a console dump; ddns and smtp are always set, but nic is read at index 0 without
        /// checks, so it must hold at least one entry before this is called.
        /// </summary>
        public void print_NetConfig(int index)
        {
            Console.WriteLine("[NetConfig{0}] :", index);
            Console.WriteLine("hostname={0}, http_port={1}, max_out_kbps={2}, upnp={3}, enable_ssh={4}, bonding={5}",
                this.hostname, this.http_port, this.max_out_kbps, this.upnp, this.enable_ssh, this.bonding);

            Console.WriteLine("ddns: enable={0}, nic_idx={1}, provider={2}, user={3}, domain_name={4}, update_period={5}",
                this.ddns.enable, this.ddns.nic_idx, this.ddns.provider, this.ddns.user, this.ddns.domain_name, this.ddns.update_period);
            Console.WriteLine("smtp: server={0}, user={1}",
                this.smtp.server, this.smtp.user);
            // Only the first interface is printed, even when nic has more entries.
            Console.WriteLine("nic: mode={0}, addr={1}, netmask={2}, gateway={3}, pri_dns={4}, sec_dns={5}",
                this.nic[0].mode, this.nic[0].addr, this.nic[0].netmask, this.nic[0].gateway, this.nic[0].pri_dns, this.nic[0].sec_dns);
        }
    }

    public class SMTPCfg
    {
        public string server;
        public string user;
        public string pass;
        public string from;
        public int port;
        public int tls;
    }

    public class DDNSConfig
    {
        public int enable;
        public int nic_idx;
        public string provider;
        public string user;
        public string pass;
        public string domain_name;
        public int update_period;
    }

    public class PPPoEConfig
    {
        public string addr;
        public string user;
        public string pass;
    }

    public class NICConfig
    {
        public int mode;
        public string addr;
        public string netmask;
        public string gateway;
        public string pri_dns;
        public string sec_dns;
        public PPPoEConfig ppp = new PPPoEConfig();
    }
}
