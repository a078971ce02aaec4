using System.Collections.Generic;

namespace SetupUI
{
    /// <summary>
    /// One view of view.cgi (/ViewInfo/View): its owner, dwell time, public flag and pages.
    /// </summary>
    public class View
    {
        public string name;
        public string user;
        public int dewell;
        public int is_public;
        public List<ViewPageCfg> pages;
    }

    /// <summary>
    /// One page of a view: the split layout and a camera id per tile (-1 for an empty tile).
    /// </summary>
    public class ViewPageCfg
    {
        public int split;
        public List<int> camids;
    }
}
