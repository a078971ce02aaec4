/*
 * Describes one icon placed on a map: its type, identity, position, size, status and linked map.
 * The image file comes from IconTab.icons, and hit-testing uses the box from (x, y) to (x + w, y +
 * h).
 */
using System;

namespace MapCtl
{
    public class MapObj
    {
        public Guid       uuid;
        public IconTab.OBJ_TYPE    type;      // ICON TAB type
        public int        dev_type;
        public int        db_id;
        public string     name;
        public string     source_ip;
        public int        source_index;
        public int        icon_id;
        public double     x;
        public double     y;
        public double     w;
        public double     h;
        public int        angle;
        public int        status;
        public MapInfo    mapinfo;
        public MapInfo    cur_mapinfo;

        /// <summary>
        /// The first entry whose id matches icon_id decides. Status 1 gives the alarm file;
        /// otherwise icon_blue selects B_fname, or fname when B_fname is null. With no match the
        /// result is null.
        /// </summary>
        public string get_icon_path(bool icon_blue)
        {
            foreach (IconEntry icon in IconTab.icons)
            {
                if (icon_id == icon.id)
                {
                    return status == 1 ? icon.alarm_fname : icon_blue == true ? (icon.B_fname== null? icon.fname:icon.B_fname) : icon.fname;
                }
            }
            return null;
        }

        /// <summary>
        /// Edges count as inside: with x=10 and w=5, both xx=10 and xx=15 hit. angle is ignored.
        /// </summary>
        public bool inside_object(double xx, double yy)
        {
            if (xx >= x && xx <= x + w && yy >= y && yy <= y + h)
            {
                return true;
            }
            return false;
        }
    }
}
