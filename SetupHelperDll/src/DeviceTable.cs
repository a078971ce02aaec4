/*
 * Maps camera vendors and models to and from single integer device ids, and finds them by name in
 * the static dev_list. A device id packs a vendor value and a model position as vendor * 16384 +
 * model. get_vendor_id and get_model_id undo that with division and remainder. The string and
 * index lookups then compare the vendor part with each entry's VENDOR_ID value. The name lookups
 * instead return positions in dev_list and in an entry's model_list, by exact name or by loose
 * substring tests. Those positions feed back into the index-based model lookups, and misses come
 * back as -1 or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SetupHelperDll
{
    public class DeviceTable
    {
        /// <summary>
        /// Packs vendor and model into one int as vendor_id * 16384 + model_id, e.g. vendor 7 and
        /// model 3 give 114688 + 3 = 114691. A model of -1 instead gives the top id of that
        /// vendor's block: vendor 7 gives 8 * 16384 - 1 = 131071, which decodes back to vendor 7
        /// and model 16383. model_id must stay below 16384 to decode back unchanged.
        /// </summary>
        public static int get_device_id(int vendor_id, int model_id)
        {
            // A -1 vendor returns before the model is looked at, so get_device_id(-1, 5) is -1 as
            // well, and get_vendor_id and get_model_id read that as vendor 0 and model -1.
            if (vendor_id == -1)
            {
                return -1;
            }
            else
            {
                if (model_id == -1)
                {
                    // vendor model list index is from 0~(num-1), these we need to increase return vender_id by 1
                    return (((vendor_id + 1) * 16384) - 1);
                }
                return ((vendor_id) * 16384) + model_id;
            }
        }

        public static int get_vendor_id(int device_id)
        {
            // Integer division truncates toward zero, so 114691 decodes to vendor 7 and -1 to
            // vendor 0.
            int vendor_id = device_id / 16384;
            return vendor_id;
        }
        public static int get_model_id(int device_id)
        {
            // The C# remainder keeps the sign of the dividend: 114691 gives model 3, while -1
            // gives model -1, which get_model_string then rejects.
            int model_id = device_id % 16384;
            return model_id;
        }

        /// <summary>
        /// Turns a device id into the position in dev_list of the first entry whose VENDOR_ID
        /// equals the decoded vendor part, or -1 when none does. That position is a separate number
        /// from the vendor value, and it is the one the index-based lookups such as
        /// get_model_idx_by_model_name expect.
        /// </summary>
        public static int get_vendor_list_index(int device_id)
        {
            int vendor_id = get_vendor_id(device_id);
            for (int i = 0; i < dev_list.Count(); i++)
            {
                if (vendor_id == (int)(dev_list[i].vendor_id))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Same search as get_vendor_list_index, starting from a VENDOR_ID directly, so no device
        /// id has to be decoded first.
        /// </summary>
        public static int get_vendor_list_index_by_vendor_id(VENDOR_ID vendor_id)
        {
            for (int i = 0; i < dev_list.Count(); i++)
            {
                if (vendor_id == dev_list[i].vendor_id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The profile id a camera's second stream takes.
        /// </summary>
        public const int STREAM2_PROFILE_ID = 1;

        /// <summary>
        /// Vendor codes (get_vendor_id) the setup UI tests for, in the SetupUI VENDOR_ID numbering.
        /// </summary>
        public enum ID
        {
            CM_VENDOR_ID_VIVOTEK = 63,
            CM_VENDOR_ID_LAT = 117,
            CM_VENDOR_ID_SHINSEG = 118,
            CM_VENDOR_ID_VIVOTEK2 = 119
        }

        /// <summary>
        /// DTV camera models: the position of their channel table.
        /// </summary>
        public enum DTV_ID
        {
            SPC_6000SH = 0
        }

        /// <summary>
        /// Position in dev_list of the entry named vendor_name exactly; -1 when none is.
        /// </summary>
        public static int get_vendor_idx_by_vendor_name(String vendor_name)
        {
            for (int i = 0; i < dev_list.Count; i++)
            {
                // The == test is ordinal and case-sensitive, so "Axis" returns -1 while "AXIS"
                // finds the AXIS entry; get_vendor_idx_by_similar_vendor_name is the case-ignoring
                // substring variant.
                if (dev_list[i].vendor_name == vendor_name)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Position of model_name in the vendor's model_list (case ignored); -1 when the vendor
        /// index is -1 or no model has that name.
        /// </summary>
        public static int get_model_idx_by_model_name(int vendor_idx, String model_name)
        {
            // Any index outside dev_list, not only -1, returns -1 here. A null model_name also
            // returns -1 instead of reaching the comparison.
            if (vendor_idx < 0 || vendor_idx >= dev_list.Count || model_name == null)
                return -1;
            List<string> models = dev_list[vendor_idx].model_list;
            for (int i = 0; i < models.Count; i++)
            {
                // Whole-string match with case ignored: "m1011-w" finds "M1011-W", but "M1011"
                // never matches "M1011-W" here.
                if (string.Equals(models[i], model_name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The vendor's default login into user and passwd. Returns 0 when the vendor's entry
        /// names a default user, -1 otherwise (the arguments are then left as they are).
        /// </summary>
        public static int get_default_user_password(int vendor_id, int model_id, ref string user, ref string passwd)
        {
            // Walks dev_list in order and takes the first entry whose VENDOR_ID value equals
            // vendor_id and whose user is non-empty. vendor_id is the value get_vendor_id decodes,
            // not a dev_list position.
            foreach (DeviceEntry entry in dev_list)
            {
                if ((int)entry.vendor_id == vendor_id && !string.IsNullOrEmpty(entry.user))
                {
                    user = entry.user;
                    passwd = entry.pass;
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the dev_list position of the first entry whose vendor_name occurs anywhere
        /// inside vendor_name, case ignored, so "Axis Communications" finds AXIS. List order
        /// settles overlaps: "ActiveMedia" also contains "ACTI", but the ActiveMedia entry comes
        /// first and wins. "ACTI" alone does not contain "ActiveMedia", so it moves on to the ACTI
        /// entry. A null vendor_name throws from IndexOf.
        /// </summary>
        public static int get_vendor_idx_by_similar_vendor_name(String vendor_name)
        {
            int idx = 0;

            foreach (DeviceEntry entry in dev_list)
            {
                if (vendor_name.IndexOf(entry.vendor_name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return idx;
                }
                idx++;
            }

            return -1;
        }

        /// <summary>
        /// Calls get_model_idx_by_similar_model_name for each vendor position in list order and
        /// returns the first position that yields any model. A model string that loosely fits
        /// models of two vendors therefore goes to whichever vendor comes first in dev_list.
        /// </summary>
        public static int get_vendor_idx_by_similar_model_name(String model_name)
        {
            int idx = 0;

            foreach (DeviceEntry entry in dev_list)
            {
                if (get_model_idx_by_similar_model_name(idx, model_name) >= 0)
                {
                    return idx;
                }
                idx++;
            }

            return -1;
        }

        /// <summary>
        /// Runs up to three loose tests on each model of the vendor at dev_list position
        /// vendor_idx, in list order, and returns the position of the first model that passes. Only
        /// -1 is screened, so any other index must lie within dev_list. model_name must not be
        /// null, since IndexOf is called on it.
        /// </summary>
        public static int get_model_idx_by_similar_model_name(int vendor_idx, String model_name)
        {
            int idx = 0;

            if (vendor_idx == -1)
                return -1;

            foreach (string entry in dev_list[vendor_idx].model_list)
            {
                // Test one: the list model occurs inside model_name, case ignored. Because this is
                // a substring test, "M1011-W" already matches "M1011" at position 0, before
                // "M1011-W" at position 1 is reached.
                if (model_name.IndexOf(entry, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return idx;
                }
                else
                {
                    // remove '-' to compare
                    Char[] split_char = { '-' };
                    string[] model_splits = entry.Split(split_char, StringSplitOptions.RemoveEmptyEntries);
                    string new_model_name = "";

                    // Test two joins the pieces between dashes, so the list model "KCM-5611"
                    // becomes "KCM5611" and then matches a model_name written without the dash.
                    for (int i = 0; i < model_splits.Count(); i++)
                    {
                        new_model_name += model_splits[i];
                    }

                    // The empty check matters because IndexOf with an empty string returns 0.
                    // Without it, a list model made only of dashes would match every name.
                    if ((new_model_name != "") && (model_name.IndexOf(new_model_name, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        return idx;
                    }
                    else
                    {
                        // Test three runs only for IPUX and reverses the direction: the part of
                        // model_name before the first '(' must occur inside the list model. For
                        // "ICS72(2014)" that part is "ICS72". No test matches "ICS7100", "ICS7120"
                        // or "ICS7130", but "ICS7200" contains it, so 7 is returned.
                        if (dev_list[vendor_idx].vendor_id == VENDOR_ID.VENDOR_IPUX)
                        {
                            // for ipux, cursor processing is like "ICS7100(2014)"
                            Char[] delete_brackets = { '(' };
                            string[] model_splits_2 = model_name.Split(delete_brackets, StringSplitOptions.RemoveEmptyEntries);
                            if ((model_splits_2.Count() == 0) || (model_splits_2[0] == ""))
                            {
                                // no other way to compare, let's continue
                                continue;
                            }
                            else
                            {
                                if (entry.IndexOf(model_splits_2[0], StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    // model tag ICS7100 matches!
                                    return idx;
                                }
                            }
                        }
                    }
                }
                idx++;
            }

            return -1;
        }

        /// <summary>
        /// Decodes the vendor part and returns the vendor_name of the first entry with that
        /// VENDOR_ID value, or null when none has it. Every id from 7 * 16384 up to 8 * 16384 - 1
        /// names the same entry, the one carrying value 7.
        /// </summary>
        public static String get_vendor_string(int device_id)
        {
            int vendor_id = get_vendor_id(device_id);
            foreach (DeviceEntry entry in dev_list)
            {
                if (vendor_id == (int)(entry.vendor_id))
                {
                    return entry.vendor_name;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the vendor is unknown or the model index is past the end of the list.
        /// A negative model_id, such as the one decoded from -1, also returns null.
        /// </summary>
        public static String get_model_string(int device_id)
        {
            int vendor_id = get_vendor_id(device_id);
            int model_id = get_model_id(device_id);
            foreach (DeviceEntry entry in dev_list)
            {
                if (vendor_id == (int)(entry.vendor_id))
                {
                    // The model part is used as a position in model_list, so id 7 * 16384 + 3
                    // returns the fourth model of the vendor with VENDOR_ID value 7. The id that
                    // get_device_id builds for model -1 decodes to model 16383, which is past the
                    // end of the lists shown, so it returns null here too.
                    if ((model_id >= 0) && (model_id < entry.model_list.Count()))
                    {
                        return entry.model_list[model_id];
                    }
                    // The search stops at the first entry of the vendor even when the model is out
                    // of range, so a later entry with the same VENDOR_ID is never tried.
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// The table every lookup in this class reads. An entry's position in this list is the
        /// vendor index (idx) that the name lookups return, while its vendor_id is the value packed
        /// into device ids; the two are separate numbers and need not agree. Order also settles
        /// ties in the substring searches. Within an entry, model_list and channel_num_list line up
        /// by position: A-MTK's 24th model AM2192D lines up with the only 2 in its channel list,
        /// the value of N_AM2192D. The list is public and mutable, so changes made at run time
        /// reach every later lookup.
        /// </summary>
        public static List<DeviceEntry> dev_list = new List<DeviceEntry>()
        {
            // new one for Active Media
            new DeviceEntry(){
                // Entries set only the fields they need. user and pass keep their empty defaults,
                // and the ONVIF and Generic entries leave channel_num_list empty, so code that
                // reads a channel count by model position must allow for a missing one.
                vendor_id = VENDOR_ID.VENDOR_ACTIVE_MEDIA,
                vendor_name = "ActiveMedia",
                model_list =
                {
                    "HSeries"
                },
                channel_num_list = {1}
            },
            // Acti-Global
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_ACTI,
                vendor_name = "ACTI",
                model_list =
                {
                    "KCM-5611"
                },
                channel_num_list = {1}
            },
            // Alinking
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_ALINKING,
                vendor_name = "ALINKING",
                model_list =
                {
                    "ALC-9272",
                    "ALC-9372"
                },
                channel_num_list = {1, 1}
            },

            // A-Plus
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_SOLREVEX,
                vendor_name = "A-PLUS",
                model_list =
                {
                    "AP-KT100S"
                },
                channel_num_list = {(int)(N_MODEL_CHANNEL.N_AP_KT100)}
            },

            // A-MTK
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_AMTK,
                vendor_name = "A-MTK",
                model_list =
                {
                    // [IP camera]
                    "AM9060M",
                    "AM9130M",
                    "AM9120M",
                    "AM9220M",
                    "AM9230M",
                    "AM9530M",
                    "AM9539M",
                    "AM9660M",
                    "AM9670M",
                    "AM9730M",
                    "AM9633",
                    "AM933D",
                    "AM932D",
                    "AM9913",
                    "AM9912",
                    "AM9916",
                    "AM2030D",
                    "AM2110D",
                    "AM2120D",
                    "AM2530D",
                    "AM2560D",
                    "AM2570D",
                    "AM2182D",
                    "AM2192D",
                    "AM2630D",
                    "AM2180D",
                    "AM2190D",
                    "AM2730D",
                    // [PTZ]
                    "AH2630T",
                    "AH2030T",
                    "AH2530T",
                    "AH2560T",
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,2,1,1,1,1,1,1,1,1}
            },

            // ASCT
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_ASCT,
                vendor_name = "ASCT",
                model_list =
                {
                    // [IP camera]
                    "ASI-1201",
                    "ASI-2201",
                    "ASI-3201",
                    "ASI-3211",
                    "ASI-4201",
                    "ASI-4202",
                    // [dome]
                    "ASI-1301",
                    "ASI-2301",
                    "ASI-3301",
                    "ASI-3311",
                    "ASI-4101",
                    "ASI-4102",
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,1,1}
            },

            // AVTECH
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_AVTECH,
                vendor_name = "AVTECH",
                model_list =
                {
                    // [IP camera]
                    "AVN804"
                },
                channel_num_list = {1}
            },

            // AXIS
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_AXIS,
                vendor_name = "AXIS",
                model_list =
                {
                    // [IP camera]
                    "M1011",
                    "M1011-W",
                    "M1031-W",
                    "M1054",
                    "M1103",
                    "M1104",
                    "M1113",
                    "M1113-E",
                    "M1114",
                    "M1114-E",
                    "P1311",
                    "P1343",
                    "P1343-E",
                    "P1344",
                    "P1344-E",
                    "P1346",
                    "P1346_E",
                    "P1347",
                    "P1347-E",
                    "Q1602",
                    "Q1602-E",
                    "Q1604",
                    "Q1604-E",
                    "Q1755",
                    "Q1755-E",
                    // [IP video encoders]
                    "M3011",
                    "M3014",
                    "M3013-R",
                    "M3113-VE",
                    "M3114-R",
                    "M3114-VE",
                    "M3203",
                    "M3203-V",
                    "M3204",
                    "M3204-V",
                    "P3301",
                    "P3301-V",
                    "P3304",
                    "P3304-V",
                    "P3343",
                    "P3343-V",
                    "P3343-VE",
                    "P3344",
                    "P3344-V",
                    "P3344-VE",
                    "P3346",
                    "P3346-V",
                    "P3346-VE",
                    "P3367-V",
                    "P3367-VE",
                    // [PTZ cameras]
                    "M5013",
                    "M5014",
                    "P5512",
                    "P5512-E",
                    "P5522",
                    "P5522-E",
                    "P5532",
                    "P5532-E",
                    "P5534",
                    "P5534-E",
                    "Q6032",
                    "Q6032-E",
                    "Q6034",
                    "Q6034-E",
                    "A6035",
                    "Q6035-E",
                    // [Fisheye Cameras]
                    "M7001",
                    "Q7401",
                    "M7014",
                    "P7214",
                    "Q7404",
                    "Q7424-R",
                    "M7010",
                    "P7210"                 
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,
                                    1,1,1,1,
                                    (int)(N_MODEL_CHANNEL.N_M7014),
                                    (int)(N_MODEL_CHANNEL.N_P7214),
                                    (int)(N_MODEL_CHANNEL.N_Q7404),
                                    (int)(N_MODEL_CHANNEL.N_Q7424_R),
                                    (int)(N_MODEL_CHANNEL.N_M7010),
                                    (int)(N_MODEL_CHANNEL.N_P7210)}
            },

            // BRICKCOM
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_BRICKCOM,
                vendor_name = "BRICKCOM",
                model_list =
                {
                    "CB-100Ap", 
                    "CB-100Ae",
                    "CB-101Ae",
                    "FB-100Ae",
                    "FB-100Ap",
                    "FB-130Np",
                    "FB-300Av3",
                    "GOB-100Ap",
                    "GOB-130Np",
                    "OB-100Ae", 
                    "OB-100Ap", 
                    "MD-100Ae",  
                    "MD-100Ap",  
                    "MD-300A",   
                    "MD-500A",   
                    "FD-100Ae",  
                    "FD-100Ap",  
                    "FD-130Ae",  
                    "FD-130Ap",  
                    "VD-100Ae",  
                    "VD-100Ap",  
                    "VD-130Ae",  
                    "VD-130Ap",  
                    "OSD-040D",  
                    "OSD-040E",  
                    "PT-040D",   
                    "PT-040E"    
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1}
            },

            // LILIN
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_LILIN,
                vendor_name = "LILIN",
                model_list =
                {
                    "IPD2122S", 
                    "IPD2220ES",
                    "IPG012ES", 
                    "IPG012ESX",
                    "IPG112S",  
                    "IPG112ESX",
                    "IPG552ES", 
                    "IPG1022ES",
                    "IPG1022ESX", 
                    "IPR31EMX", 
                    "IPR312SX", 
                    "IPR320ESX", 
                    "IPR414ESX", 
                    "IPR414EMX", 
                    "IPR418ESX", 
                    "IPR418EMX", 
                    "IPR434EX", 
                    "IPR438ESX", 
                    "IPR614ES", 
                    "IPR618ES", 
                    "IPR712M", 
                    "IPR712S", 
                    "IPR722S", 
                    "IPR7424ESX", 
                    "IPR7428ESX", 
                    "IPS6224", 
                    "IPS6228", 
                    "IPS7224", 
                    "IPS7228", 
                    "IPS8364", 
                    "IPS8368"
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1}
            },

            // IPUX
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_IPUX,
                vendor_name = "IPUX",
                model_list =
                {
                    "ICS2000",
                    "ICS2030",
                    "ICS2300",
                    "ICS2330",
                    "ICS7100",
                    "ICS7120",
                    "ICS7130",
                    "ICS7200",
                    "ICS7201",
                    "ICS7220",
                    "ICS7221",
                    "ICS7222",
                    "ICS7230",
                    "ICS7231",
                    "ICS7502",
                    "ICS7522",
                    "ICS8221",
                    "ICS8100",
                    "ICS8120",
                    "ICS8220",
                    "ICS8222"
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1}
            },

            // SEYEON
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_SEYEON,
                vendor_name = "SEYEON",
                model_list =
                {
                    "NVC"
                },
                channel_num_list = {1}
            },

            // SHINSOFT
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_SHINSOFT,
                vendor_name = "SHINSOFT",
                model_list =
                {
                    "PV264-16"
                },
                channel_num_list = {(int)(N_MODEL_CHANNEL.N_PV264_16)}
            },

            // VIVOTEK
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_VIVOTEK,
                vendor_name = "VIVOTEK",
                model_list =
                {
                    /*Fixed Mini Network Cameras*/
                    "IP8132",
                    "IP8133",
                    "IP8133W",
                    "IP8151",
                    "IP8151-SS",
                    "IP8161",
                    "IP8161-SS",
                    /*CCD Mini Network Cameras*/
                    "IP8330",
                    "IP8331",
                    "IP8332",
                    "IP8332-SS",
                    /*CMOS Mini Network Cameras*/
                    "IP8335H",
                    "IP8351P",
                    "IP8352",
                    "IP8362",
                    "IP8362P",
                    "IP8362P-SS",
                    /*CCD Network Dome Cameras*/
                    "SD8111",
                    "SD8121",
                    "SD8121-SS",
                    /*CMOS Network Dome Cameras*/
                    "SD8311E/21E",
                    "SD8312E/22E",
                    "SD8313E/23E",
                    "SD8323E-SS",
                    "SD8362E",
                    "SD8362E-SS",
                    "PT8133",
                    "PT8133W",
                    /*Fixliq Network Cameras*/
                    "FD8133",
                    "FD8133V",
                    "FD8134",
                    "FD8134-SS",
                    "FD8134V",
                    "FD8135H",
                    "FD8136",
                    "FD8161",
                    "FD8162",
                    /*CMOS Network Cameras*/
                    "FD8335H",
                    "FD8361",
                    "FD8361L",
                    "FD8362",
                    "FD8362E"
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,
                                    1,1}
            },

            // ONVIF_GENERIC
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_ONVIF_GENERIC,
                vendor_name = "ONVIF",
                model_list =
                {
                    "ONVIF"
                }
            },

            // GENERIC
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_GENERIC,
                vendor_name = "Generic",
                model_list =
                {
                    "Generic"
                }
            },
            //Zavio
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_ZAVIO,
                vendor_name = "ZAVIO",
                model_list =
                {
                    "F3201",
                    "F3206",
                    "B7210",
                    "F7210",
                    "F3100",
                    "F3105",
                    "B5110",
                    "D5110",
                    "D5111",
                    "D7110",
                    "F7110",
                    "F7115",
                    "P5110",
                    "P5115",
                    "F3101",
                    "F3106",
                    "F210A",
                    "F312A",
                    "F531E",
                    "F731E",
                    "M511E",
                    "M511W"
                },
                channel_num_list = {1,1,1,1,1,1,1,1,1,1,
                                    1,1,1,1,1,1,1,1,1,1,
                                    1,1}
            },
            //ZOT CoolNet IP2125P
            new DeviceEntry(){
                vendor_id = VENDOR_ID.VENDOR_ZOT,
                vendor_name = "ZOT",
                model_list =
                {
                    "IP2125P"
                },
                channel_num_list = {(int)(N_MODEL_CHANNEL.N_IP2125P)}
            },
        };
    }

    /// <summary>
    /// One vendor of DeviceTable.dev_list: its models and, in the same order, their channel counts.
    /// </summary>
    public class DeviceEntry
    {
        /// <summary>
        /// Compared as an int with the vendor part of a device id; it is not this entry's position
        /// in dev_list.
        /// </summary>
        public VENDOR_ID vendor_id;
        /// <summary>
        /// Matched exactly by get_vendor_idx_by_vendor_name and as a case-ignoring substring by
        /// get_vendor_idx_by_similar_vendor_name, and returned by get_vendor_string.
        /// </summary>
        public string vendor_name;
        /// <summary>
        /// A model's position here is the model part of its device id, so inserting a model in the
        /// middle renumbers every model after it and every id already built for them.
        /// </summary>
        public List<string> model_list = new List<string>();
        /// <summary>
        /// One count per model at the same position as in model_list; it may be left empty.
        /// </summary>
        public List<int> channel_num_list = new List<int>();
        // the vendor's default login
        public string user = "";
        /// <summary>
        /// Copied out by get_default_user_password only when user is non-empty, so an empty user
        /// means the vendor has no default login, whatever pass holds.
        /// </summary>
        public string pass = "";
    }
}
