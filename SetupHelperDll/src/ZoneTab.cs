/*
 * Pairs Windows-style time zone IDs with tz-database-style zone names and offset values, using one
 * static list of 100 ZoneEntry objects, and finds an entry's position by exact ID. The list is
 * built once, when the class is first used. It is public and mutable, so any caller may read, add
 * or remove entries, and every later lookup sees those changes. get_zone_info walks the list from
 * the start and returns the position of the first entry whose zone_id matches, or -1. Callers are
 * expected to test for -1 and then read zonelist at that index to get the offset and zone file.
 */
using System.Collections.Generic;

namespace SetupHelperDll
{
    /// <summary>
    /// Has no instance state, since every member is static. The table and the lookup are therefore
    /// shared by all code in the process, and no ZoneTab object ever needs to be created to use
    /// them.
    /// </summary>
    public class ZoneTab
    {
        /// <summary>
        /// Entries run in non-decreasing order of utc_offset, from -12.00 to 13.00, and many share
        /// one value (ten entries have 2.00, six have 8.00), so an offset alone does not pick out
        /// an entry. The zone_id values are all distinct, which keeps the first-match result of
        /// get_zone_info unambiguous. Some zone_file values repeat (America/Asuncion, Asia/Yerevan
        /// and Asia/Irkutsk each appear twice), so a search by zone_file could match more than one
        /// entry. Inserting or removing an entry shifts the index of every entry after it, and that
        /// changes what get_zone_info returns for those IDs.
        /// </summary>
        static public List<ZoneEntry> zonelist = new List<ZoneEntry> {

        new ZoneEntry { utc_offset = -12.00, zone_id = "Dateline Standard Time", zone_file = "Etc/GMT+12"  },
        new ZoneEntry { utc_offset = -11.00, zone_id = "UTC-11", zone_file = "Etc/GMT+11"  },
        new ZoneEntry { utc_offset = -10.00, zone_id = "Hawaiian Standard Time", zone_file = "Etc/GMT+10"  },
        new ZoneEntry { utc_offset = -9.00, zone_id = "Alaskan Standard Time", zone_file = "US/Alaska"  },
        new ZoneEntry { utc_offset = -8.00, zone_id = "Pacific Standard Time (Mexico)", zone_file = "America/Santa_Isabel"  },
        new ZoneEntry { utc_offset = -8.00, zone_id = "Pacific Standard Time", zone_file = "US/Pacific"  },
        new ZoneEntry { utc_offset = -7.00, zone_id = "US Mountain Standard Time", zone_file = "US/Phoenix"  },
        new ZoneEntry { utc_offset = -7.00, zone_id = "Mountain Standard Time", zone_file = "US/Arizona"  },
        new ZoneEntry { utc_offset = -7.00, zone_id = "Mountain Standard Time (Mexico)", zone_file = "America/Chihuahua"  },
        new ZoneEntry { utc_offset = -6.00, zone_id = "Central America Standard Time", zone_file = "America/Guatemala"  },
        new ZoneEntry { utc_offset = -6.00, zone_id = "Central Standard Time", zone_file = "America/Chicago"  },
        new ZoneEntry { utc_offset = -6.00, zone_id = "Central Standard Time (Mexico)", zone_file = "America/Mexico_City"  },
        new ZoneEntry { utc_offset = -6.00, zone_id = "Canada Central Standard Time", zone_file = "Canada/Saskatchewan"  },
        new ZoneEntry { utc_offset = -5.00, zone_id = "US Eastern Standard Time", zone_file = "US/East-Indiana"  },
        new ZoneEntry { utc_offset = -5.00, zone_id = "Eastern Standard Time", zone_file = "US/Eastern"  },
        new ZoneEntry { utc_offset = -5.00, zone_id = "SA Pacific Standard Time", zone_file = "America/Bogota"  },
        new ZoneEntry { utc_offset = -4.50, zone_id = "Venezuela Standard Time", zone_file = "America/Caracas"  },
        new ZoneEntry { utc_offset = -4.00, zone_id = "Paraguay Standard Time", zone_file = "America/Asuncion"  },
        new ZoneEntry { utc_offset = -4.00, zone_id = "SA Western Standard Time", zone_file = "America/La_Paz"  },
        new ZoneEntry { utc_offset = -4.00, zone_id = "Central Brazilian Standard Time", zone_file = "America/Cuiaba"  },
        new ZoneEntry { utc_offset = -4.00, zone_id = "Atlantic Standard Time", zone_file = "America/Halifax"  },
        new ZoneEntry { utc_offset = -4.00, zone_id = "Pacific SA Standard Time", zone_file = "America/Asuncion"  },
        new ZoneEntry { utc_offset = -3.50, zone_id = "Newfoundland Standard Time", zone_file = "America/St_Johns"  },
        new ZoneEntry { utc_offset = -3.00, zone_id = "E. South America Standard Time", zone_file = "America/Sao_Paulo"  },
        new ZoneEntry { utc_offset = -3.00, zone_id = "Argentina Standard Time", zone_file = "America/Buenos_Aires"  },
        new ZoneEntry { utc_offset = -3.00, zone_id = "Greenland Standard Time", zone_file = "America/Godthab"  },
        new ZoneEntry { utc_offset = -3.00, zone_id = "Montevideo Standard Time", zone_file = "America/Montevideo"  },
        new ZoneEntry { utc_offset = -3.00, zone_id = "Bahia Standard Time", zone_file = "America/Bahia"  },
        new ZoneEntry { utc_offset = -3.00, zone_id = "SA Eastern Standard Time", zone_file = "America/Cayenne"  },
        new ZoneEntry { utc_offset = -2.00, zone_id = "UTC-02", zone_file = "America/Noronha"  },
        new ZoneEntry { utc_offset = -2.00, zone_id = "Mid-Atlantic Standard Time", zone_file = "Atlantic/South_Georgia"  },
        new ZoneEntry { utc_offset = -1.00, zone_id = "Azores Standard Time", zone_file = "Atlantic/Azores"  },
        new ZoneEntry { utc_offset = -1.00, zone_id = "Cape Verde Standard Time", zone_file = "Atlantic/Cape_Verde"  },
        new ZoneEntry { utc_offset = 0.00, zone_id = "Morocco Standard Time", zone_file = "Africa/Casablanca"  },
        new ZoneEntry { utc_offset = 0.00, zone_id = "UTC", zone_file = "Etc/GMT"  },
        new ZoneEntry { utc_offset = 0.00, zone_id = "Greenwich Standard Time", zone_file = "Africa/Monrovia"  },
        new ZoneEntry { utc_offset = 0.00, zone_id = "GMT Standard Time", zone_file = "Europe/London"  },
        new ZoneEntry { utc_offset = 1.00, zone_id = "W. Central Africa Standard Time", zone_file = "Africa/Lagos"  },
        new ZoneEntry { utc_offset = 1.00, zone_id = "Central European Standard Time", zone_file = "Europe/Belgrade"  },
        new ZoneEntry { utc_offset = 1.00, zone_id = "Romance Standard Time", zone_file = "Europe/Paris"  },
        new ZoneEntry { utc_offset = 1.00, zone_id = "Namibia Standard Time", zone_file = "Africa/Windhoek"  },
        new ZoneEntry { utc_offset = 1.00, zone_id = "Central Europe Standard Time", zone_file = "Europe/Sarajevo"  },
        new ZoneEntry { utc_offset = 1.00, zone_id = "W. Europe Standard Time", zone_file = "Europe/Amsterdam"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "Turkey Standard Time", zone_file = "Europe/Istanbul"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "South Africa Standard Time", zone_file = "Africa/Harare"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "Syria Standard Time", zone_file = "Asia/Damascus"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "Jordan Standard Time", zone_file = "Asia/Amman"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "E. Europe Standard Time", zone_file = "Asia/Nicosia"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "Israel Standard Time", zone_file = "Asia/Jerusalem"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "Middle East Standard Time", zone_file = "Asia/Beirut"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "FLE Standard Time", zone_file = "Europe/Helsinki"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "Egypt Standard Time", zone_file = "Africa/Cairo"  },
        new ZoneEntry { utc_offset = 2.00, zone_id = "GTB Standard Time", zone_file = "Europe/Athens"  },
        new ZoneEntry { utc_offset = 3.00, zone_id = "Kaliningrad Standard Time", zone_file = "Europe/Kaliningrad"  },
        new ZoneEntry { utc_offset = 3.00, zone_id = "E. Africa Standard Time", zone_file = "Africa/Nairobi"  },
        new ZoneEntry { utc_offset = 3.00, zone_id = "Arabic Standard Time", zone_file = "Asia/Baghdad"  },
        new ZoneEntry { utc_offset = 3.00, zone_id = "Arab Standard Time", zone_file = "Asia/Kuwait"  },
        new ZoneEntry { utc_offset = 3.50, zone_id = "Iran Standard Time", zone_file = "Asia/Tehran"  },
        new ZoneEntry { utc_offset = 4.00, zone_id = "Azerbaijan Standard Time", zone_file = "Asia/Baku"  },
        new ZoneEntry { utc_offset = 4.00, zone_id = "Georgian Standard Time", zone_file = "Asia/Tbilisi"  },
        new ZoneEntry { utc_offset = 4.00, zone_id = "Russian Standard Time", zone_file = "Europe/Moscow"  },
        new ZoneEntry { utc_offset = 4.00, zone_id = "Caucasus Standard Time", zone_file = "Asia/Yerevan"  },
        new ZoneEntry { utc_offset = 4.00, zone_id = "Mauritius Standard Time", zone_file = "Asia/Yerevan"  },
        new ZoneEntry { utc_offset = 4.00, zone_id = "Arabian Standard Time", zone_file = "Asia/Dubai"  },
        new ZoneEntry { utc_offset = 4.50, zone_id = "Afghanistan Standard Time", zone_file = "Asia/Kabul"  },
        new ZoneEntry { utc_offset = 5.00, zone_id = "Pakistan Standard Time", zone_file = "Asia/Karachi"  },
        new ZoneEntry { utc_offset = 5.00, zone_id = "West Asia Standard Time", zone_file = "Asia/Tashkent"  },
        new ZoneEntry { utc_offset = 5.50, zone_id = "Sri Lanka Standard Time", zone_file = "Asia/Colombo"  },
        new ZoneEntry { utc_offset = 5.50, zone_id = "India Standard Time", zone_file = "Asia/Calcutta"  },
        new ZoneEntry { utc_offset = 5.75, zone_id = "Nepal Standard Time", zone_file = "Asia/Katmandu"  },
        new ZoneEntry { utc_offset = 6.00, zone_id = "Ekaterinburg Standard Time", zone_file = "Asia/Yekaterinburg"  },
        new ZoneEntry { utc_offset = 6.00, zone_id = "Bangladesh Standard Time", zone_file = "Asia/Dhaka"  },
        new ZoneEntry { utc_offset = 6.00, zone_id = "Central Asia Standard Time", zone_file = "Asia/Almaty"  },
        new ZoneEntry { utc_offset = 6.50, zone_id = "Myanmar Standard Time", zone_file = "Asia/Rangoon"  },
        new ZoneEntry { utc_offset = 7.00, zone_id = "SE Asia Standard Time", zone_file = "Asia/Bangkok"  },
        new ZoneEntry { utc_offset = 7.00, zone_id = "N. Central Asia Standard Time", zone_file = "Asia/Novosibirsk"  },
        new ZoneEntry { utc_offset = 8.00, zone_id = "W. Australia Standard Time", zone_file = "Australia/Perth"  },
        new ZoneEntry { utc_offset = 8.00, zone_id = "North Asia Standard Time", zone_file = "Asia/Irkutsk"  },
        new ZoneEntry { utc_offset = 8.00, zone_id = "China Standard Time", zone_file = "Asia/Shanghai"  },
        new ZoneEntry { utc_offset = 8.00, zone_id = "Taipei Standard Time", zone_file = "Asia/Taipei"  },
        new ZoneEntry { utc_offset = 8.00, zone_id = "Singapore Standard Time", zone_file = "Asia/Singapore"  },
        new ZoneEntry { utc_offset = 8.00, zone_id = "Ulaanbaatar Standard Time", zone_file = "Asia/Ulaanbaatar"  },
        new ZoneEntry { utc_offset = 9.00, zone_id = "North Asia East Standard Time", zone_file = "Asia/Irkutsk"  },
        new ZoneEntry { utc_offset = 9.00, zone_id = "Tokyo Standard Time", zone_file = "Asia/Tokyo"  },
        new ZoneEntry { utc_offset = 9.00, zone_id = "Korea Standard Time", zone_file = "Asia/Seoul"  },
        new ZoneEntry { utc_offset = 9.50, zone_id = "Cen. Australia Standard Time", zone_file = "Australia/Adelaide"  },
        new ZoneEntry { utc_offset = 9.50, zone_id = "AUS Central Standard Time", zone_file = "Australia/Darwin"  },
        new ZoneEntry { utc_offset = 10.00, zone_id = "Yakutsk Standard Time", zone_file = "Asia/Yakutsk"  },
        new ZoneEntry { utc_offset = 10.00, zone_id = "AUS Eastern Standard Time", zone_file = "Australia/Sydney"  },
        new ZoneEntry { utc_offset = 10.00, zone_id = "E. Australia Standard Time", zone_file = "Australia/Brisbane"  },
        new ZoneEntry { utc_offset = 10.00, zone_id = "West Pacific Standard Time", zone_file = "Pacific/Guam"  },
        new ZoneEntry { utc_offset = 10.00, zone_id = "Tasmania Standard Time", zone_file = "Australia/Hobart"  },
        new ZoneEntry { utc_offset = 11.00, zone_id = "Vladivostok Standard Time", zone_file = "Asia/Vladivostok"  },
        new ZoneEntry { utc_offset = 11.00, zone_id = "Central Pacific Standard Time", zone_file = "Pacific/Guadalcanal"  },
        new ZoneEntry { utc_offset = 12.00, zone_id = "UTC+12", zone_file = "Pacific/Tarawa"  },
        new ZoneEntry { utc_offset = 12.00, zone_id = "New Zealand Standard Time", zone_file = "Pacific/Auckland"  },
        new ZoneEntry { utc_offset = 12.00, zone_id = "Fiji Standard Time", zone_file = "Pacific/Fiji"  },
        new ZoneEntry { utc_offset = 12.00, zone_id = "Magadan Standard Time", zone_file = "Asia/Magadan"  },
        new ZoneEntry { utc_offset = 13.00, zone_id = "Tonga Standard Time", zone_file = "Pacific/Tongatapu"  },
        new ZoneEntry { utc_offset = 13.00, zone_id = "Samoa Standard Time", zone_file = "Pacific/Apia"  },

    };

        /// <summary>
        /// Performs a linear scan that compares the argument with each entry's zone_id using string
        /// ==, which is ordinal and case-sensitive: "UTC" yields 34, but "utc" or "UTC " yields -1.
        /// With the list as initialized, a null argument matches no entry and returns -1 rather
        /// than throwing. The result is a position in zonelist, not the entry itself. It stays
        /// meaningful only while the list is unchanged, and for the initial list it runs from 0
        /// ("Dateline Standard Time") to 99 ("Samoa Standard Time"). A miss costs one comparison
        /// per entry.
        /// </summary>
        public static int get_zone_info(string zone_id)
        { // return index
            // Counts positions by hand because foreach supplies no index. It starts at 0 so that
            // it agrees with the zonelist indexer; for "UTC" it holds 34 when that entry is
            // tested.
            int index = 0;
            // Walks from the first entry, so the lowest index wins if a zone_id is ever added
            // twice. The list must not be changed while this loop runs, because List<T>
            // enumeration then throws InvalidOperationException.
            foreach (ZoneEntry el in zonelist)
            {
                // Returns before index is incremented, so the value returned is exactly the
                // matched entry's position. Moving the increment above this test would shift every
                // result up by one, and a match on the last entry would then point past the end of
                // the list.
                if (el.zone_id == zone_id) return index;
                // Runs only when the test fails, which keeps index equal to the position of the
                // next entry to be tested.
                index++;
            }
            // Reached once every entry has failed to match, and also at once when the list is
            // empty. Callers must test for -1 before using the result as an index, because
            // zonelist[-1] throws ArgumentOutOfRangeException.
            return -1; // error
        }
    }
}
