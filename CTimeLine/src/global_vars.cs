/*
 * Process-wide static lists of camera configurations and camera indices, both created empty.
 */
using System.Collections.Generic;

namespace CTimeLine
{
    class global_vars
    {
        public static List<CamCfg> camcfg_list = new List<CamCfg>();
        public static List<int> cam_idx_list = new List<int>();
    }
}
