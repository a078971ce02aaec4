/*
 * Static lookup tables that map numeric device type codes to model name strings, split into an AB
 * family and an AC family. No lookup method is defined here, so callers search the lists
 * themselves by device_type or model_name. Within each list, and across both, every code appears
 * once, so mapping a code to a name gives one answer. Names repeat under different codes, so
 * mapping a name back to a code does not. Both lists are public, static and mutable, filled once
 * when the class is first used and shared by every caller.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using MapCtl;
using System.Net.NetworkInformation;

namespace SetupUI
{
    /// <summary>
    /// One table row: a type code and its model name. They are auto-properties rather than fields,
    /// so WPF data binding can use them as binding paths.
    /// </summary>
    public class HuntDevEntry
    {
        public int device_type { get; set; }            //装置参数
        public string model_name { get; set; }          //装置中文名
    }

    /// <summary>
    /// Holds nothing but the two static tables.
    /// </summary>
    public class HuntDevTab
    {
        #region 定义配置装置类型定义：AB类和AC类
        /// <summary>
        /// Codes 80 to 122 are contiguous, giving 43 entries in groups of 9, 7, 7, 7, 7 and 6.
        /// Names repeat inside a group. For example, 80 and 83 carry the same name, so a name
        /// search such as List.Find returns the entry with 80 and never the one with 83. Because
        /// the list is static and mutable, an Add or Remove anywhere changes it for every user.
        /// </summary>
        public static List<HuntDevEntry> AB_list = new List<HuntDevEntry>()
        {
/*AB类新版*/   new HuntDevEntry(){ device_type = 80,    model_name = "HLC-81BH"},
            new HuntDevEntry(){ device_type = 81,    model_name = "HLC-81BD"},
            new HuntDevEntry(){ device_type = 82,    model_name = "HLC-81BM"},

            new HuntDevEntry(){ device_type = 83,    model_name = "HLC-81BH"},
            new HuntDevEntry(){ device_type = 84,    model_name = "HLC-81BV"},
            new HuntDevEntry(){ device_type = 85,    model_name = "HLC-81BG"},
            new HuntDevEntry(){ device_type = 86,    model_name = "HLC-81BM"},
            new HuntDevEntry(){ device_type = 87,    model_name = "HLC-81BV"},
            new HuntDevEntry(){ device_type = 88,    model_name = "HLC-81BD"},

            new HuntDevEntry(){ device_type = 89,    model_name = "HLC-15BD"},
            new HuntDevEntry(){ device_type = 90,    model_name = "HLC-15BM"},
            new HuntDevEntry(){ device_type = 91,    model_name = "HLC-15BV"},
            new HuntDevEntry(){ device_type = 92,    model_name = "HLC-15BG"},
            new HuntDevEntry(){ device_type = 93,    model_name = "HLC-15BM"},
            new HuntDevEntry(){ device_type = 94,    model_name = "HLC-15BV"},
            new HuntDevEntry(){ device_type = 95,    model_name = "HLC-15BD"},

            new HuntDevEntry(){ device_type = 96,    model_name = "HLC-19BD"},
            new HuntDevEntry(){ device_type = 97,    model_name = "HLC-19BM"},
            new HuntDevEntry(){ device_type = 98,    model_name = "HLC-19BV"},
            new HuntDevEntry(){ device_type = 99,    model_name = "HLC-19BG"},
            new HuntDevEntry(){ device_type = 100,    model_name = "HLC-19BM"},
            new HuntDevEntry(){ device_type = 101,    model_name = "HLC-19BV"},
            new HuntDevEntry(){ device_type = 102,    model_name = "HLC-19BD"},

            new HuntDevEntry(){ device_type = 103,    model_name = "HLC-7ABD"},
            new HuntDevEntry(){ device_type = 104,    model_name = "HLC-7ABM"},
            new HuntDevEntry(){ device_type = 105,    model_name = "HLC-7ABV"},
            new HuntDevEntry(){ device_type = 106,    model_name = "HLC-7ABG"},
            new HuntDevEntry(){ device_type = 107,    model_name = "HLC-7ABM"},
            new HuntDevEntry(){ device_type = 108,    model_name = "HLC-7ABV"},
            new HuntDevEntry(){ device_type = 109,    model_name = "HLC-7ABD"},

            new HuntDevEntry(){ device_type = 110,    model_name = "HLC-79BD"},
            new HuntDevEntry(){ device_type = 111,    model_name = "HLC-79BM"},
            new HuntDevEntry(){ device_type = 112,    model_name = "HLC-79BV"},
            new HuntDevEntry(){ device_type = 113,    model_name = "HLC-79BG"},
            new HuntDevEntry(){ device_type = 114,    model_name = "HLC-79BM"},
            new HuntDevEntry(){ device_type = 115,    model_name = "HLC-79BV"},
            new HuntDevEntry(){ device_type = 116,    model_name = "HLC-79BD"},

            new HuntDevEntry(){ device_type = 117,    model_name = "HLC-84BD"},
            new HuntDevEntry(){ device_type = 118,    model_name = "HLC-84BM"},
            new HuntDevEntry(){ device_type = 119,    model_name = "HLC-84BV"},
            new HuntDevEntry(){ device_type = 120,    model_name = "HLC-84BM"},
            new HuntDevEntry(){ device_type = 121,    model_name = "HLC-84BV"},
            new HuntDevEntry(){ device_type = 122,    model_name = "HLC-84BD"},
        };

        /// <summary>
        /// Eighteen entries in runs of three: 1–3, 5–7, 9–11, 13–15, 17–19 and 21–23. Codes 4, 8,
        /// 12, 16 and 20 are absent, so a Find for them returns null, and callers must handle that.
        /// The range 1–23 does not overlap the AB range 80–122, so searching both lists in turn can
        /// never match a code twice.
        /// </summary>
        public static List<HuntDevEntry> AC_list = new List<HuntDevEntry>()
        {
/*AC类*/        new HuntDevEntry(){ device_type = 1,      model_name = "HLC-81CD"},
            new HuntDevEntry(){ device_type = 2,      model_name = "HLC-81CT"},
            new HuntDevEntry(){ device_type = 3,      model_name = "HLC-81CF"},

            new HuntDevEntry(){ device_type = 5,      model_name = "HLC-7ACD"},
            new HuntDevEntry(){ device_type = 6,      model_name = "HLC-7ACT"},
            new HuntDevEntry(){ device_type = 7,      model_name = "HLC-7ACF"},

            new HuntDevEntry(){ device_type = 9,      model_name = "HLC-79CD"},
            new HuntDevEntry(){ device_type = 10,     model_name = "HLC-79CT"},
            new HuntDevEntry(){ device_type = 11,     model_name = "HLC-79CF"},

            new HuntDevEntry(){ device_type = 13,     model_name = "HLC-1CCD"},
            new HuntDevEntry(){ device_type = 14,     model_name = "HLC-1CCT"},
            new HuntDevEntry(){ device_type = 15,     model_name = "HLC-1CCF"},

            new HuntDevEntry(){ device_type = 17,     model_name = "HLC-1NCD"},
            new HuntDevEntry(){ device_type = 18,     model_name = "HLC-1NCT"},
            new HuntDevEntry(){ device_type = 19,     model_name = "HLC-1NCF"},

            new HuntDevEntry(){ device_type = 21,     model_name = "HLC-1WCD"},
            new HuntDevEntry(){ device_type = 22,     model_name = "HLC-1WCT"},
            new HuntDevEntry(){ device_type = 23,     model_name = "HLC-1WCF"},


        };
        #endregion
    }

}
