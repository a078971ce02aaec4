/*
 * Presents user, device, view, page and event operations, but only encoding does any work, by
 * passing its arguments to a ConfigHelper. Every other method returns 0 or null without reading
 * its arguments. A caller that needs encoding against a particular configuration directory should
 * build the object with the two-argument constructor, which sets the helper's directory before any
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using System.Windows;
using System.Data.SQLite;
using System.Net;
using System.Reflection;

using TalbeRa;


namespace MelsaRio
{
    public class SolrevexVideoSQLiteHelper
    {
        /// <summary>
        /// One ConfigHelper per instance, created with the object; it is the only state the class
        /// holds and the only target of delegation.
        /// </summary>
        ConfigHelper helper = new ConfigHelper();

        public SolrevexVideoSQLiteHelper(string pass)
        {
        }

        /// <summary>
        /// Use this overload when EncodeTo64 must see a specific configuration directory.
        /// </summary>
        public SolrevexVideoSQLiteHelper(string pass, string dir)
        {
            // Set here so the helper already has this directory when the first EncodeTo64 call
            // reaches it.
            helper.ConfigDir = dir;
        }

        /// <summary>
        /// Passes id and both strings through unchanged, so the result depends entirely on
        /// ConfigHelper.EncodeTo64 and on the directory set in the constructor.
        /// </summary>
        public string EncodeTo64(int id, string input1, string input2)
        {
            return helper.EncodeTo64(id, input1, input2);
        }

        /// <summary>
        /// Returns 0 for any input, so a caller cannot use the result to tell whether a user was
        /// stored.
        /// </summary>
        public int CMS_Add_User(string user, string pass, string group, long auth)
        {
            return 0;
        }

        public int CMS_Add_User(string user, string pass, string group, long auth, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            return 0;
        }

        public int CMS_Del_User(string user)
        {
            return 0;
        }

        public int CMS_Del_User(int user_id)
        {
            return 0;
        }

        public int CMS_Mod_User(int user_id, string pass, string group, long auth, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            return 0;
        }

        /// <summary>
        /// Returns null for every name and password pair, so callers must handle null before
        /// reading any CMS_User member.
        /// </summary>
        public CMS_User CMS_Chk_User(string user, string password)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list, so iterating the result without a null check
        /// throws.
        /// </summary>
        public List<CMS_User> CMS_Lst_User()
        {
            return null;
        }

        public CMS_Device CMS_Lst_Device(int user_id, int device_id)
        {
            return null;
        }

        public List<CMS_Device> CMS_Lst_Device(int user_id)
        {
            return null;
        }

        public List<CMS_Device> CMS_Lst_Device()
        {
            return null;
        }

        public int CMS_Add_Device(string name, string addr, int port, string user, string pass, int chnum, int dinum, int donum)
        {
            return 0;
        }

        public int CMS_Mod_Device(int id, string name, string addr, int port, string user, string pass, int chnum, int dinum, int donum, int update)
        {
            return 0;
        }

        public int CMS_Sync_Device(string addr, int dataport, int chnum, int dinum, int donum)
        {
            return 0;
        }

        public int CMS_Sync_Device(string addr, int httpport, int dataport, int chnum, int dinum, int donum)
        {
            return 0;
        }

        public int CMS_Del_Device(int id)
        {
            return 0;
        }

        public List<CMS_View> CMS_Lst_View(int user_id)
        {
            return null;
        }

        public List<CMS_View> CMS_Lst_View(string user)
        {
            return null;
        }

        public NodeView cms_list_view(int user_id)
        {
            return null;
        }

        public NodeView cms_list_view(string user)
        {
            return null;
        }

        public int CMS_Add_View(CMS_View view)
        {
            return 0;
        }

        public int CMS_Del_View(int view_id)
        {
            return 0;
        }

        public int CMS_Del_Page(int page_id)
        {
            return 0;
        }

        public int CMS_Mod_View(CMS_View view)
        {
            return 0;
        }

        public int CMS_Mod_Page(CMS_View_Page view_page)
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 for any event arguments.
        /// </summary>
        public int CMS_Add_Event(int type, int arg, int time_utc, int time_local, int duration, string reason, string nvr_name, string nvr_addr, string device_name)
        {
            return 0;
        }

        public List<CMS_Event> CMS_Lst_Event(int from, int to, int state)
        {
            return null;
        }

        /// <summary>
        /// The out count is always set to 0 and the list is null, so a paging caller sees zero
        /// total rows whatever the filters, start or count.
        /// </summary>
        public List<CMS_Event> CMS_Lst_Event(int event_type, int event_argu, int event_is_end, int from_time, int to_time, string nvr_name, string nvr_ip, string device_name, int order_by, int is_ascending, int start, int count, out int total_count)
        {
            total_count = 0;
            return null;
        }

        /// <summary>
        /// Returns 0 whether idlist is empty, null or full.
        /// </summary>
        public int CMS_Del_Event(List<int> idlist)
        {
            return 0;
        }

    }       // end class SolrevexVideoSQLiteHelper

}
