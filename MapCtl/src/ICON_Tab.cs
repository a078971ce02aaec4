/*
 * Keeps a static table of map icons, each tying an object kind and an id to its image files, and
 * groups that table by kind. Ids sit in one band per kind: cameras 0–9, NVR 100, device 110,
 * inputs 200–203, outputs 300–301, map 400 and 500. get_icon_idx turns an id into its position
 * within its kind by subtracting the band base, and IconCatalog.get_icon_id turns a position back
 * into an id. initial_icon_catalog_list builds one catalog per placeable kind from the table.
 * AlarmQueue is a separate record of an alarm's source and state that is overwritten in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using TalvaTor;

namespace MapCtl
{
    public class IconTab
    {
        /// <summary>
        /// Values count up from OBJ_CAM = 1, so OBJ_IPBPX is 7 and N_OBJ_TYPE is 8. N_OBJ_TYPE
        /// marks the end of the placeable kinds: catalogs are built only for the values below it,
        /// so kinds declared after it get no catalog.
        /// </summary>
        public enum OBJ_TYPE
        {
            OBJ_CAM = 1,
            OBJ_NVR,
            OBJ_DEVICE,
            OBJ_DIN,
            OBJ_DOUT,
            OBJ_MAP,
            OBJ_IPBPX,
            N_OBJ_TYPE,
            /// <summary>
            /// Net I/O object, tested where DIO boxes are offered as sources; not a placeable kind.
            /// </summary>
            OBJ_NET,
            /// <summary>
            /// Event type of an event line that follows every event of its source, not an icon kind.
            /// </summary>
            GLOBAL_ALARM,
        };

        /// <summary>
        /// Icon ids with a job of their own: DIN is the fire-log sensor, whose double-click opens
        /// the device's event log.
        /// </summary>
        public enum IDX
        {
            /// <summary>
            /// Must stay equal to the id of the tree_fire.png entry in the icons table.
            /// </summary>
            DIN = 201,
        };
        /// <summary>
        /// Holds seven names, as many as the kinds from OBJ_CAM through OBJ_IPBPX. Because OBJ_CAM
        /// is 1, not 0, any lookup of a name by kind has to subtract one from the enum value.
        /// </summary>
        public static string[] obj_type_name =
        {
            "Camera",
            "Device",
            "IO Module",
            "Din",
            "Dout",
            "Map",
            "IPPBX",
        };

        /// <summary>
        /// Nothing in this class assigns this field. initial_icon_catalog_list returns a new list
        /// of this shape.
        /// </summary>
        public List<IconCatalog> icon_catalog_list;

        /// <summary>
        /// Shared by every lookup in this file. Within each kind, ids must stay ascending and
        /// without gaps from the band base, because the table order becomes the catalog order.
        /// Keeping to this makes an entry's position in its catalog equal its id minus the base.
        /// The "ix" notes record that position.
        /// </summary>
        public static List<IconEntry> icons = new List<IconEntry>()
        {
            // id = 0
            new IconEntry()
            {
                // The id, not the number in the file name, picks the picture. For example, id 0
                // shows tree_cam7 and id 6 shows tree_cam1.
                id = 0,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam7.png",
                alarm_fname = "tree_cam7_2.png",
                B_fname = "tree_cam7_1_B.png"
            },
            // ix = 1
            new IconEntry()
            {
                id = 1,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam2.png",
                alarm_fname = "tree_cam2_2.png",
                B_fname = "tree_cam2_1_B.png"
            },
            // ix = 2
            new IconEntry()
            {
                id = 2,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam3.png",
                alarm_fname = "tree_cam3_2.png",
                B_fname = "tree_cam3_1_B.png"
            },
            // ix = 3
            new IconEntry()
            {
                id = 3,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam4.png",
                alarm_fname = "tree_cam4_2.png",
                B_fname = "tree_cam4_1_B.png"
            },
            // ix = 4
            new IconEntry()
            {
                id = 4,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam5.png",
                alarm_fname = "tree_cam5_2.png",
                B_fname = "tree_cam5_1_B.png"
            },
            // ix = 5
            new IconEntry()
            {
                id = 5,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam6.png",
                alarm_fname = "tree_cam6_2.png",
                B_fname = "tree_cam6_1_B.png"
            },
            // ix = 6
            new IconEntry()
            {
                id = 6,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam1.png",
                alarm_fname = "tree_cam1_2.png",
                B_fname = "tree_cam1_1_B.png"
            },
            // ix = 7
            new IconEntry()
            {
                id = 7,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_cam8.png",
                alarm_fname = "tree_cam8_2.png",
                B_fname = "tree_cam8_1_B.png"
            },
            // ix = 8
            new IconEntry()
            {
                id = 8,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_camera.png",
                alarm_fname = "tree_camera_2.png",
                B_fname = "tree_camera_1_B.png"
            },
            // ix = 9
            new IconEntry()
            {
                id = 9,
                obj_type = OBJ_TYPE.OBJ_CAM,
                fname = "tree_ptz.png",
                alarm_fname = "tree_ptz_2.png",
                B_fname = "tree_ptz_1_B.png"
            },
	
            // ix = 0
            new IconEntry()
            {
                id = 100,
                obj_type = OBJ_TYPE.OBJ_NVR,
                fname = "tree_DVR.png",
                alarm_fname = "tree_DVR2_2.png",
                B_fname = "tree_DVR_1_B.png"
            },
			
            // ix = 0
            new IconEntry()
            {
                id = 110,
                obj_type = OBJ_TYPE.OBJ_DEVICE,
                fname = "tree_IO.png",
                alarm_fname = "tree_IO_2.png",
                B_fname = "tree_IO_1_B.png"
            },

            // ix = 0
            new IconEntry()
            {
                id = 200,
                obj_type = OBJ_TYPE.OBJ_DIN,
                fname = "tree_di.png",
                alarm_fname = "tree_di_2.png",
                B_fname = "tree_di_1_B.png"
            },
            // ix = 1
            new IconEntry()
            {
                id = 201,
                obj_type = OBJ_TYPE.OBJ_DIN,
                fname = "tree_fire.png",
                alarm_fname = "tree_fire_2.png",
                B_fname = "tree_fire_1.png"
            },
            // ix = 2
            new IconEntry()
            {
                id = 202,
                obj_type = OBJ_TYPE.OBJ_DIN,
                fname = "tree_IR.png",
                alarm_fname = "tree_IR_2.png",
                B_fname = "tree_IR_1.png"
            },
            // ix = 3
            new IconEntry()
            {
                id = 203,
                obj_type = OBJ_TYPE.OBJ_DIN,
                fname = "tree_panic.png",
                alarm_fname = "tree_panic_2.png",
                B_fname = "tree_panic_1.png"
            },

            // ix = 0
            new IconEntry()
            {
                id = 300,
                obj_type = OBJ_TYPE.OBJ_DOUT,
                fname = "tree_dout.png",
                alarm_fname = "tree_dout_2.png",
                B_fname = "tree_dout_1_B.png"
            },
            // ix = 1
            new IconEntry()
            {
                id = 301,
                obj_type = OBJ_TYPE.OBJ_DOUT,
                fname = "tree_buzzer.png",
                alarm_fname = "tree_buzzer_2.png",
                B_fname = "tree_buzzer_1.png"
            },

            // ix = 0
            new IconEntry()
            {
                id = 400,
                obj_type = OBJ_TYPE.OBJ_MAP,
                fname = "tree_map.png",
                alarm_fname = "tree_map_2.png",
                B_fname = "tree_map_B.png"
            },

            // ix = 0
            new IconEntry()
            {
                id = 500,
                obj_type = OBJ_TYPE.OBJ_IPBPX,
                fname = "tree_ipbpx.png",
                alarm_fname = "tree_ipbpx_2.png",
                B_fname = "tree_ipbpx_1_B.png"
            },
        };

        /// <summary>
        /// Scans the whole table and keeps matching entries in table order. A kind with no entries,
        /// such as OBJ_NET, gives an empty list rather than null. A new list is built on every
        /// call.
        /// </summary>
        public static List<IconEntry> get_icon_list(
            OBJ_TYPE obj_type)
        {
            List<IconEntry> entry_list =
                new List<IconEntry>();

            foreach (IconEntry entry in icons)
            {
                if (entry.obj_type == obj_type)
                {
                    entry_list.Add(entry);
                }
            }
            return entry_list;
        }

        public static List<IconCatalog>
            initial_icon_catalog_list()
        {
            List<IconCatalog> icon_catalog_list =
                new List<IconCatalog>();

            // Runs from 1 through 7, so it builds seven catalogs and a catalog's position in the
            // list is its kind minus one. For example, position 3 holds OBJ_DIN with four entries.
            for (int i=(int) OBJ_TYPE.OBJ_CAM;
                    i<(int) OBJ_TYPE.N_OBJ_TYPE; ++i)
            {
                IconCatalog icon_catalog = new IconCatalog();

                icon_catalog.type = (OBJ_TYPE) i;
                icon_catalog.icon_list =
                                new List<IconEntry>();

                // Uses the same filter as get_icon_list, so each catalog lists its entries in
                // table order. That order is what get_icon_idx and get_icon_id depend on.
                foreach (IconEntry entry in icons)
                {
                    if (entry.obj_type == icon_catalog.type)
                    {
                        icon_catalog.icon_list.Add(entry);
                    }
                }
                icon_catalog_list.Add(icon_catalog);
            }
            return icon_catalog_list;
        }

        /// <summary>
        /// Subtracts the base of the kind's id band. For example, OBJ_DIN with the fire id 201
        /// gives 1, its position in the input catalog. The id is not checked against the band, so
        /// OBJ_DIN with id 5 gives -195. Kinds at or after N_OBJ_TYPE fall to the default and give
        /// -1.
        /// </summary>
        public static int get_icon_idx(
            OBJ_TYPE type,
            int icon_id)
        {
            switch (type)
            {
                case OBJ_TYPE.OBJ_CAM:
                    return icon_id;
                case OBJ_TYPE.OBJ_NVR:
                    return icon_id - 100;
                case OBJ_TYPE.OBJ_DEVICE:
                    return icon_id - 110;
                case OBJ_TYPE.OBJ_DIN:
                    return icon_id - 200;
                case OBJ_TYPE.OBJ_DOUT:
                    return icon_id - 300;
                case OBJ_TYPE.OBJ_MAP:
                    return icon_id - 400;
                case OBJ_TYPE.OBJ_IPBPX:
                    return icon_id - 500;
                default:
                    break;
            }
            return -1;
        }
    }

    /// <summary>
    /// A value type, so the lists returned by get_icon_list and the catalogs hold copies of the
    /// table's entries, not references to them.
    /// </summary>
    public struct IconEntry
    {
        public IconTab.OBJ_TYPE obj_type { get; set; }
        public int id;
        public string fname { get; set; }
        public string alarm_fname { get; set; }
        public string B_fname { get; set; }
    }


    public class IconCatalog
    {
        public IconTab.OBJ_TYPE type;
        public List<IconEntry> icon_list;

        /// <summary>
        /// The reverse of IconTab.get_icon_idx. For example, the OBJ_DIN catalog given index 1
        /// returns 201. It returns -1 when the kind is not this catalog's or the index is past the
        /// end. Only the upper bound is tested, so callers must pass an index of zero or more.
        /// </summary>
        public int get_icon_id(
            IconTab.OBJ_TYPE icon_type,
            int icon_idx)
        {
            if (type != icon_type)
            {
                return -1;
            }
            if (icon_idx < icon_list.Count)
            {
                return icon_list[icon_idx].id;
            }
            return -1;
        }
    }

    /// <summary>
    /// Holds one alarm's source address, index, type, active flag and event type as plain values.
    /// The file gives no fixed meaning to the integer codes.
    /// </summary>
    public class AlarmQueue
    {
        public string ip;
        public int index;
        public int type;
        public int is_active;
        public int event_type;

        /// <summary>
        /// Replaces all five fields in one call, so a single instance can be reused for each new
        /// alarm. No old value survives an update.
        /// </summary>
        public void update(
            string ip,
            int index,
            int type,
            int is_active,
            int event_type)
        {
            this.ip = ip;
            this.index = index;
            this.type = type;
            this.is_active = is_active;
            this.event_type = event_type;
        }
    }
}
