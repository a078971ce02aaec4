/*
 * Plain data holders for devices and their nodes: a DevList keeps separate video, input and output
 * node lists, and sorting DevList objects orders them by type, then by address.
 */
using System.Collections.Generic;

namespace Window_Main_Control {

    internal class DevList : System.IComparable<DevList> {
        public int id;
        public int type;
        public int stat;
        public string addr;
        public List<DeviceCNode> video_list;
        public List<DeviceCNode> din_list;
        public List<DeviceCNode> dout_list;

        /// <summary>
        /// A lower type sorts first; equal types fall back to a culture-sensitive compare of addr,
        /// where a null addr sorts before any string.
        /// </summary>
        public int CompareTo (DevList cmp) {
            if (this.type < cmp.type) {
                return -1;
            } else if (this.type > cmp.type) {
                return 1;
            } else {
                return string.Compare (this.addr, cmp.addr);
            }
        }
    }

    internal class VideoList {
        public int   id;
        public int   stat;
        public string name;
    }

    internal class DeviceCNode {
        public int   id;
        public int   type;
        public int   stat;
        public string name;
    }

}
