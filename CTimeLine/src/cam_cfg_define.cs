/*
 * Holds one camera's configuration in mutable public fields: enable and audio flags, a name, an
 * info overlay (InfoAttr), device connection details (DevAttr) and a list of stream options
 * (StreamOpt). CamCfg.clear passes a reset down into each part, and CamCfg.print writes each part
 * to the console. The nested objects and the opt list are created along with each CamCfg. The list
 * starts empty, though, so StreamOpt entries must be added before clear can reset them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CTimeLine
{
    public class CamCfg
    {
        public int enable;
        public int audio;
        public string name;
            
        public InfoAttr info = new InfoAttr();
        public DevAttr device = new DevAttr();
        public List<StreamOpt> opt = new List<StreamOpt>();
        
        public void clear(string cam_name)
        {
            this.enable = 0;
            this.name = cam_name;
            this.audio = 0;           
            info.clear();
            device.clear();

            // Stream options are reset only when the list holds exactly MAX_STREAM_OPT_NUM (2)
            // entries; with 0, 1 or 3 entries none are touched, though the flags, info and device
            // were already reset above.
            if (this.opt.Count() != CONST_DEFS.MAX_STREAM_OPT_NUM)
                return;

            for (int i = 0; i < CONST_DEFS.MAX_STREAM_OPT_NUM; i++)
            {
                this.opt[i].clear();;
            }
        }

        public void print(int idx)
        {
            Console.WriteLine("CamCfg[{0}]-------------------------->", idx);
            Console.WriteLine("enable={0}, audio={1}, name=[{2}]",
                this.enable, this.audio,  this.name);
            Console.WriteLine("info: enable{0}, position={1}, color({2},{3})",
                this.info.enable, this.info.position,this.info.color_fg, this.info.color_bg);
            // The password is never printed: a non-empty value shows as asterisks, and a null or
            // empty one as an empty string.
            Console.WriteLine("device: dev_id={0}, port={1}, chan_idx={2}, connect({3},{4},{5})", 
                this.device.dev_id, this.device.port, this.device.chan_idx, this.device.addr, this.device.user,
                string.IsNullOrEmpty(this.device.pass) ? "" : "******");
            
            for(int i = 0; i < CONST_DEFS.MAX_STREAM_OPT_NUM; ++i)
            {
                // Stops at the first null or missing entry, and never prints more than
                // MAX_STREAM_OPT_NUM options even if the list is longer.
                if (this.opt == null || i >= this.opt.Count || this.opt[i] == null) break;

                //video
                Console.WriteLine("streamOpt: codec={0}, protocol={1}, url={2}", this.opt[i].codec, this.opt[i].protocol, this.opt[i].url);
            }

            Console.WriteLine("/CamCfg[{0}]", idx);
        }
    }

    public class InfoAttr
    {
        public int enable;
        public int position;
        public int color_fg;
        public int color_bg;

        public void clear()
        {
            this.enable = this.position = this.color_bg = this.color_fg = 0;
        }
    }

    public class DevAttr
    {
        public int dev_id;
        public int port;
        public int chan_idx;
        public string addr;
        public string user;
        public string pass;

        public void clear()
        {
            this.dev_id = 0;
            this.port = 80;
            this.chan_idx = 0;
            this.addr = "";
            this.user = "";
            this.pass = "";
        }
    }

    public class StreamOpt
    {
        public int profile_id;
        public int codec;
        public int protocol;
        public string url;

        public void clear()
        {
            this.profile_id = -1;
            this.codec = 1;
            this.protocol = 2;
            this.url = "";
        }
    }

    class ImageAttr
    {
        public int bright;
        public int contrast;
        public int hue;
        public int saturation;
        public int sharp;
    }
}
