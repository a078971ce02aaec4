/*
 * Models one named node of a tree that holds cameras and nested maps. The name is fixed at
 * construction, and both lists are created once and never replaced, so callers change the tree by
 * editing the returned lists in place.
 */
using System.Collections.Generic;

namespace TalbeRa
{
    public class TreeViewMap
    {
        private readonly List<TreeViewCamera> _cameras = new List<TreeViewCamera>();
        private readonly List<TreeViewMap> _maps = new List<TreeViewMap>();
        public TreeViewMap(string mapName)
        {
            MapName = mapName;
        }

        public string MapName
        {
            get;
            private set;
        }

        public List<TreeViewCamera> Cameras
        {
            get { return _cameras; }
        }

        public List<TreeViewMap> Maps
        {
            get { return _maps; }
        }
    }
}
