/*
 * Holds one map layer's data: its identity, its parent map, and the icon objects and lines placed
 * on it. The icon list is created on the first add, and hit-testing walks it in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MapCtl
{
    public class MapInfo
    {
        public int      layer;
        public Guid     uuid;
        public string   map_name;
        public string   checksum;
        public MapInfo  parent;

        public List<MapObj>  obj_list;  // Icon Tab (OBJ_TYPE)
        public List<LineObj> line_list; // Line Tab (LINE_TYPE)

        /// <summary>
        /// Returns the index of the first object whose rectangle contains the point. When objects
        /// overlap, the earlier-added one wins; with no list or no match the result is -1.
        /// </summary>
        public int inside_obj_list(double xx, double yy)
        {
            int index = 0;

            if (obj_list == null)
            {
                return -1;
            }

            foreach (MapObj obj in obj_list)
            {
                if (obj.inside_object(xx, yy))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        public void add_obj(MapObj obj)
        {
            if (obj_list == null)
            {
                obj_list = new List<MapObj>();
            }
            obj_list.Add(obj);
            Console.WriteLine("===> add_obj : count={0}", obj_list.Count());
        }
    }
}
