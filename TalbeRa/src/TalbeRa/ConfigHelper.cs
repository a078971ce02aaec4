/*
 * Stores the program's users, devices, per-user device assignments, saved views and an event log
 * in two SQLite files inside ConfigDir: vms.config holds the user, device, device_user, view_user
 * and view_group tables, and vms.event holds the log table. Every table has the same generic
 * layout, and the queries here give the field_NN columns their meaning. Check_User runs the schema
 * check once per process and then loads the user together with their devices and views. Every
 * other method opens its own connection while holding the static dblock, often sends several
 * statements in one CommandText, and closes everything in finally. Errors are written to the
 * console and turned into return values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Data.SQLite;

namespace TalbeRa
{
    public class ConfigHelper
    {
        /// <summary>
        /// Directory that holds both database files. Every connection string is built as "Data
        /// source=" + m_ConfigDir + "\\" + file name, so it must be set before any database method
        /// is called. Only Check_Config checks it for empty.
        /// </summary>
        private string m_ConfigDir = null;
        /// <summary>
        /// Kept only so callers can read it back through ThumbDir. No database method in this class
        /// reads it.
        /// </summary>
        private string m_ThumbDir = null;
        private bool m_EventChecked = false;
        /// <summary>
        /// Static, so the schema check in Check_User runs at most once per process, whatever
        /// instance makes the call. It becomes true only when Check_Config returns 1, so a failed
        /// check is tried again on the next login.
        /// </summary>
        private static bool m_ConfigChecked = false;
        /// <summary>
        /// File name of the configuration database, relative to m_ConfigDir.
        /// </summary>
        private const string m_Config = "vms.config";
        /// <summary>
        /// File name of the event database, relative to m_ConfigDir. Add_Event and List_Event use
        /// it.
        /// </summary>
        private const string m_Event = "vms.event";
        /// <summary>
        /// Static lock object, so all instances serialize their database work, including the
        /// event-file methods. The lock is not reentrant across methods in any way that matters
        /// here, because no method calls another while holding it.
        /// </summary>
        private static object dblock = new object();
        private static object loglock = new object();

        /// <summary>
        /// Read and written without any locking. Change it only before other threads start calling
        /// the database methods.
        /// </summary>
        public string ConfigDir
        {
            get { return m_ConfigDir; }
            set { m_ConfigDir = value; }
        }

        public string ThumbDir
        {
            get { return m_ThumbDir; }
            set { m_ThumbDir = value; }
        }

        ////////////////////////////////////////////////////////////////////////////
        private int Check_Config()
        {
            // Builds missing files and tables for both databases. retcode is only ever set to 1,
            // never back to 0. The method therefore returns 1 when either the config part or the
            // event part succeeds, and 0 only when both fail or the directory is empty. The create
            // branches are outside any try, so exceptions there reach the caller.
            Console.WriteLine("Check_Config");
            int retcode = 0;
            // An empty directory would produce a path such as "\vms.config", so the method stops
            // early and returns 0 without touching the disk.
            if (string.IsNullOrEmpty(m_ConfigDir))
            {
                Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() m_ConfigDir is empty, return");
                return(retcode);
            }

            string cpath = m_ConfigDir + "\\" + m_Config;
            // A missing file is created empty first, and then every table is added with plain
            // CREATE TABLE. The file is new, so these cannot collide with existing tables.
            if (!File.Exists(cpath))
            {
                SQLiteConnection.CreateFile(cpath);
                string cstring = "Data source=" + cpath;
                String todecode;
                // Create user passwd
                todecode = EncodeTo64(1, "admin", "1234");
                // This connection and its command are disposed at the end of the branch, not in a
                // finally. An exception in this branch leaves them for the garbage collector.
                SQLiteConnection dbconn = new SQLiteConnection(cstring);
                dbconn.Open();
                SQLiteCommand command = dbconn.CreateCommand();
                // user table
                command.CommandText = "CREATE TABLE user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                // All six tables share one shape: field_00 is INTEGER PRIMARY KEY (the rowid,
                // assigned automatically on insert) followed by sixteen TEXT fields. In user, the
                // queries below read field_01 as name, field_02 as password, field_03 as group,
                // field_04 as auth, field_07 as state and field_08 as default download parameters.
                command.ExecuteNonQuery();
                // device table
                command.CommandText = "CREATE TABLE device (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                // In device, field_01 is alias, field_02 address, field_03 HTTP port, field_04
                // UUID, field_05 login, field_06 password, and field_07 the "channels;din;dout;"
                // attribute string that Update_Device writes.
                command.ExecuteNonQuery();
                // device_user table
                command.CommandText = "CREATE TABLE device_user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                // In device_user, field_01 is the user id and field_02 the device id. Fields 03 to
                // 07 hold that user's login, password, video list, DI list and DO list for the
                // device.
                command.ExecuteNonQuery();
                // view_user table
                command.CommandText = "CREATE TABLE view_user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                // In view_user, field_01 is the owner id, then name, layout, cell attribute
                // string, ratio and GUID text in fields 02 to 06. view_group uses field_01 owner,
                // field_02 name, field_03 attr and field_04 GUID.
                command.ExecuteNonQuery();
                // view_group table
                command.CommandText = "CREATE TABLE view_group (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                command.ExecuteNonQuery();
                // user insert
                command.CommandText = "INSERT INTO user (field_01, field_02, field_03, field_04) values ('admin', '1234', 'admin', '65535');";
                // This seed row is the first insert into an empty table, so SQLite gives it rowid
                // 1. Check_User, Update_User, Delete_User, List_Device and List_Event all treat id
                // 1 as the administrator, and Delete_User refuses to remove it.
                command.ExecuteNonQuery();

                command.Dispose();
                dbconn.Close();
                dbconn.Dispose();

                // Marks the config part as done. The event part below may also set 1, but it never
                // clears this.
                retcode = 1;
            }
            else
            {
                // db exist, Check
                string c_string = string.Empty;
                SQLiteConnection sqlite_conn = null;
                SQLiteCommand sqlite_cmd = null;
                // For an existing file, CREATE TABLE IF NOT EXISTS adds any missing table and
                // leaves existing tables and rows alone. The columns of existing tables are not
                // compared against this layout.
                c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();
                    // user table
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sqlite_cmd.ExecuteNonQuery();
                    // device table
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS device (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sqlite_cmd.ExecuteNonQuery();
                    // device_user table
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS device_user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sqlite_cmd.ExecuteNonQuery();
                    // view_user table
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS view_user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sqlite_cmd.ExecuteNonQuery();
                    // view_group table
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS view_group (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sqlite_cmd.ExecuteNonQuery();

                    sqlite_cmd.Dispose();
                    sqlite_conn.Close();
                    sqlite_conn.Dispose();
                    // Set only after all five statements succeed. An exception skips it, and the
                    // catch blocks below leave retcode at 0.
                    retcode = 1;
                }
                catch (SQLiteException e)
                {
                    // The ErrorCode values are SQLite result codes. Each branch only picks a
                    // console message. None of them retries or changes retcode, and this
                    // connection is not disposed on this path.
                    if (e.ErrorCode == 14)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception open failed");
                    }
                    else if (e.ErrorCode == 11)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception corrupted");
                    }
                    else if (e.ErrorCode == 16)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception empty");
                    }
                    else if (e.ErrorCode == 6)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception locked");
                    }
                    else if (e.ErrorCode == 12)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception not found");
                    }
                    else if (e.ErrorCode == 1)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception error");
                    }
                    else if (e.ErrorCode == 26)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception notadb");
                    }
                    else
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() sqlite exception {0}, error '{1}'", e.Message, e.ErrorCode);
                    }

                    // Codes 5 and 6 get an extra "busy or locked" line. Code 6 therefore prints
                    // both the "locked" message above and this one.
                    if (e.ErrorCode == 5 || e.ErrorCode == 6)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() busy or locked");
                    }
                }
                catch (Exception e)
                {
                    // Catches failures that are not SQLite errors, such as file-system errors
                    // while opening. The path is the same: log only, retcode unchanged.
                    Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() open database fail, {0}", e.Message);
                }
            }

            // check event table 
            string e_path = m_ConfigDir + "\\" + m_Event;
            // The event database is handled the same way as the config database, independently of
            // how that part ended. A failed config check does not stop the event file from being
            // created.
            if (!File.Exists(e_path))
            {
                SQLiteConnection.CreateFile(e_path);
                string e_string = "Data source=" + e_path;

                SQLiteConnection l_sqlite_conn = new SQLiteConnection(e_string);
                l_sqlite_conn.Open();
                SQLiteCommand l_sqlite_cmd = l_sqlite_conn.CreateCommand();
                // event table
                l_sqlite_cmd.CommandText = "CREATE TABLE log (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                // Log columns as written by Add_Event: field_01 type, 02 arg, 03 UTC time, 04
                // local time, 05 duration, 06 reason, 07 NVR name, 08 NVR address, 09 device name,
                // 10 UUID, 11 thumbnail path.
                l_sqlite_cmd.ExecuteNonQuery();

                l_sqlite_cmd.Dispose();
                l_sqlite_conn.Close();
                l_sqlite_conn.Dispose();

                // Reaching this line gives 1 even if the config part above failed, because nothing
                // resets retcode.
                retcode = 1;
            }
            else
            {
                // db exist, Check
                string c_string = string.Empty;
                SQLiteConnection sqlite_conn = null;
                SQLiteCommand sqlite_cmd = null;
                // Same path as e_path. The string is rebuilt here rather than reused.
                c_string = "Data source=" + m_ConfigDir + "\\" + m_Event;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();
                    // event
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS log (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sqlite_cmd.ExecuteNonQuery();

                    sqlite_cmd.Dispose();
                    sqlite_conn.Close();
                    sqlite_conn.Dispose();
                    // retcode is set only after the log table statement has run without error.
                    retcode = 1;
                }
                catch (SQLiteException e)
                {
                    // Same mapping of SQLite result codes to messages as the config branch, with
                    // "log" in the text so the two files can be told apart in the console.
                    if (e.ErrorCode == 14)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception open failed");
                    }
                    else if (e.ErrorCode == 11)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception corrupted");
                    }
                    else if (e.ErrorCode == 16)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception empty");
                    }
                    else if (e.ErrorCode == 6)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception locked");
                    }
                    else if (e.ErrorCode == 12)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception not found");
                    }
                    else if (e.ErrorCode == 1)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception error");
                    }
                    else if (e.ErrorCode == 26)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception notadb");
                    }
                    else
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log sqlite exception {0}, error '{1}'", e.Message, e.ErrorCode);
                    }

                    // As above, result codes 5 and 6 get an extra message, so code 6 is reported
                    // twice.
                    if (e.ErrorCode == 5 || e.ErrorCode == 6)
                    {
                        Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log busy or locked");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Check_Config() log open database fail, {0}", e.Message);
                }
            }

            // 1 means at least one of the two files was created or confirmed. Callers cannot tell
            // from this value which one failed.
            return(retcode);
        }

        ////////////////////////////////////////////////////////////////////////////
        public string EncodeTo64(int id, string input1, string input2)
        {
            // Joins the id and the two strings with ':', then Base64-encodes the UTF-8 bytes. For
            // example, id 3 with "a" and "b" gives "3:a:b" and then "MzphOmI=". Colons inside the
            // inputs are not escaped.
            string combine = id.ToString() + ":" + input1 + ":" + input2;
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(combine);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return (returnValue);
        }

        /// <summary>
        /// Single-string form: UTF-8 bytes of the input, Base64 text out. A null input throws
        /// ArgumentNullException from GetBytes.
        /// </summary>
        private string EncodeTo64(string input)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(input);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return (returnValue);
        }

        private string DecodeFrom64(string input)
        {
            // Reverses the single-string encoder. Convert.FromBase64String throws FormatException
            // on text that is not valid Base64, and nothing here catches it.
            byte[] toEncodeAsBytes = System.Convert.FromBase64String(input);
            string returnValue = System.Text.Encoding.UTF8.GetString(toEncodeAsBytes);
            return (returnValue);
        }

        ////////////////////////////////////////////////////////////////////////////
        public int Template_Function(
            )
        {
            // Shows the pattern every database method below follows. Take dblock, open a new
            // connection to the config file, run the work, and then dispose command and connection
            // in finally, whatever happened. The result is always 0, and exceptions are only
            // written to the console.
            lock (dblock)
            {
                string c_string = string.Empty;
                c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // The command's CommandText is never set here, so the log shows whatever text
                    // a new command carries.
                    Console.WriteLine("Template_Function {0}", sqlite_cmd.CommandText);
                    sqlite_cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Template_Function exception {0}", e.Message);
                }
                finally
                {
                    // The null checks are needed because the constructor or Open can throw before
                    // the command or connection exists.
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock            
            return (0);
        }

        /// <summary>
        /// Authenticates by name and exact password match, then fills the returned VMSUser with
        /// devices, views and view groups from the same connection. The result is null when the
        /// schema check fails, the name is unknown, the password differs, or an exception occurs
        /// before the user object is built.
        /// </summary>
        public VMSUser Check_User(string user, string password)
        {
            VMSUser login = null;
            // The first login in the process runs Check_Config. On failure the method returns null
            // at once and leaves the flag false, so the check runs again on the next call.
            if (!m_ConfigChecked)
            {
                if (Check_Config() == 1)
                {
                    m_ConfigChecked = true;
                }
                else
                {
                    return (login);
                }
            }

            // Set to 1 when the name is not found or the password does not match. It blocks the
            // device and view loading below.
            int notok = 0;
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                string u_name;
                string u_pass;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // The name is bound as a parameter. Names are not unique in the schema, so the
                    // loop below looks only at the first row returned.
                    sqlite_cmd.CommandText = "SELECT U.field_00 as uid, U.field_01 as name, U.field_02 as pass, U.field_03 as ugroup, U.field_04 as auth, U.field_07 as stat, U.field_08 as def_param FROM user AS U WHERE U.field_01 = @user";
                    sqlite_cmd.Parameters.AddWithValue("@user", user);
                    Console.WriteLine("Check_User {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    // HasRows guards the loop, and notok = 1 for an unknown name keeps login null.
                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            u_pass = sqlite_read["pass"].ToString();
                            // string.Equals is an ordinal, case-sensitive comparison. The stored
                            // text is compared as it is, with no hashing or decoding.
                            if (string.Equals(password, u_pass))
                            {
                                // Builds the user from the row. The name comes from the argument,
                                // and auth is parsed as a long. A parse failure throws into the
                                // outer catch, and the method then returns null because login was
                                // never assigned.
                                login = new VMSUser(int.Parse(sqlite_read["uid"].ToString()), user, u_pass, sqlite_read["ugroup"].ToString(), long.Parse(sqlite_read["auth"].ToString()), sqlite_read["stat"].ToString());
                                u_name = sqlite_read["def_param"].ToString();
                                // def_param holds entries separated by ';', with parts separated
                                // by "::::". For example, "video::::/v::::mp4;pic::::/p::::::::;"
                                // splits into "video::::/v::::mp4" and "pic::::/p::::::::". These
                                // give video path "/v", format "mp4" and picture path "/p".
                                string[] def_param_list = u_name.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string field in def_param_list)
                                {
                                    if (field.StartsWith("video"))
                                    {
                                        // StringSplitOptions.None keeps empty parts, so the
                                        // positions stay fixed. "pic::::/p::::::::" splits into
                                        // ["pic", "/p", "", ""], and index 1 is the path.
                                        string[] video_list = field.Split(new string[] { "::::" }, StringSplitOptions.None);
                                        if (video_list.Length >= 2)
                                        {
                                            login.def_video_download_path = video_list[1];
                                            login.def_video_download_fmt = video_list[2];
                                        }
                                    }

                                    if (field.StartsWith("pic"))
                                    {
                                        string[] pic_list = field.Split(new string[] { "::::" }, StringSplitOptions.None);
                                        if (pic_list.Length >= 1)
                                        {
                                            login.def_pic_download_path = pic_list[1];
                                        }
                                    }
                                }

                                // A match ends the loop after the first row. Later rows with the
                                // same name are not read.
                                break;
                            }
                            else
                            {
                                // A password mismatch on the first row also ends the loop. Later
                                // rows with the same name are never compared.
                                notok = 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        notok = 1;
                    }
                    // The reader must be closed before the same command runs another query on this
                    // connection. Clearing the parameters drops @user so it is not sent with the
                    // statements below.
                    sqlite_read.Close();
                    sqlite_read.Dispose();
                    sqlite_cmd.Parameters.Clear();

                    // When notok is 0, login was built in the loop above. Only then are devices
                    // and views loaded.
                    if (notok == 0)
                    {
                        // User id 1 receives every device row. It gets numattr as the channel
                        // string and empty lists, because it has no device_user rows of its own.
                        // Every other user gets only the devices linked to them through
                        // device_user.
                        if (login.Id == 1)
                        {
                            // admin get all devices
                            sqlite_cmd.CommandText = 
                                "SELECT D.field_00 as nvrid, D.field_01 as nvrname, D.field_02 as nvrip, D.field_03 as nvrweb, D.field_04 as uuid, D.field_05 as login, D.field_06 as pass, D.field_07 as numattr FROM device AS D ORDER BY D.field_00";
                            Console.WriteLine("Check_User {0}", sqlite_cmd.CommandText);
                            sqlite_read = sqlite_cmd.ExecuteReader();
                            if (sqlite_read.HasRows)
                            {
                                while (sqlite_read.Read())
                                {
                                    int nvr_id = int.Parse(sqlite_read["nvrid"].ToString());
                                    // The HTTP port is parsed as a short, so a stored value above
                                    // 32767 or a non-number throws. The outer catch then logs it
                                    // and skips the remaining devices and all views.
                                    short nvr_web = short.Parse(sqlite_read["nvrweb"].ToString());
                                    string nvr_numstr = sqlite_read["numattr"].ToString();

                                    VMSDevice d = new VMSDevice(nvr_id, login.Id, nvr_id, sqlite_read["nvrname"].ToString(), sqlite_read["nvrip"].ToString(), nvr_web, sqlite_read["login"].ToString(), sqlite_read["pass"].ToString(), nvr_numstr, String.Empty, String.Empty, String.Empty);
                                    // The UUID is assigned after construction because the
                                    // constructor overloads used here take no UUID argument.
                                    d.DeviceUUID = sqlite_read["uuid"].ToString();
                                    login.Device.Add(d);
                                }
                            }
                            sqlite_read.Close();
                            sqlite_read.Dispose();
                        }
                        else
                        {
                            // user degin device
                            sqlite_cmd.CommandText = "SELECT DR.field_00 as nvrid, DR.field_01 as nvrname, DR.field_02 as nvrip, DR.field_03 as nvrweb, DR.field_04 as nvruuid,";
                            // DR holds the device rows whose id appears in this user's device_user
                            // rows. UR holds those device_user rows. Joining DR.field_00 to
                            // UR.field_02 pairs each device with the user's own login, password
                            // and lists for it.
                            sqlite_cmd.CommandText += "UR.field_03 as login, UR.field_04 as pass, UR.field_05 as vlist, UR.field_06 as dilist, UR.field_07 as dolist";
                            // The user id comes from a parsed integer, so the quoted text holds
                            // only digits and an optional minus sign.
                            sqlite_cmd.CommandText += " FROM (SELECT * FROM device WHERE field_00 IN (SELECT device_user.field_02 FROM device_user WHERE device_user.field_01='" + login.Id.ToString() + "')) as DR,";
                            sqlite_cmd.CommandText += " (SELECT * FROM device_user WHERE device_user.field_01='" + login.Id.ToString() + "') as UR WHERE DR.field_00 = UR.field_02;";

                            Console.WriteLine("Check_User {0}", sqlite_cmd.CommandText);
                            sqlite_read = sqlite_cmd.ExecuteReader();
                            if (sqlite_read.HasRows)
                            {
                                while (sqlite_read.Read())
                                {
                                    int nvr_id = int.Parse(sqlite_read["nvrid"].ToString());
                                    short nvr_web = short.Parse(sqlite_read["nvrweb"].ToString());

                                    // The login, password and lists come from device_user (UR),
                                    // not from the device table, so each user can store their own
                                    // credentials for the same device.
                                    VMSDevice d = new VMSDevice(nvr_id, login.Id, nvr_id, sqlite_read["nvrname"].ToString(), sqlite_read["nvrip"].ToString(), nvr_web, sqlite_read["login"].ToString(), sqlite_read["pass"].ToString(), sqlite_read["vlist"].ToString(), sqlite_read["dilist"].ToString(), sqlite_read["dolist"].ToString());
                                    d.DeviceUUID = sqlite_read["nvruuid"].ToString();
                                    login.Device.Add(d);
                                }
                            }
                            sqlite_read.Close();
                            sqlite_read.Dispose();
                        }

                        // get user view
                        sqlite_cmd.CommandText = "SELECT V.field_00 as viewid, V.field_01 as usrid, V.field_02 as viewname, V.field_03 as layout, V.field_04 as attr, V.field_05 as ratio, V.field_06 as uuid FROM view_user AS V WHERE V.field_01 = '" + login.Id.ToString() + "';";
                        Console.WriteLine("Check_User {0}", sqlite_cmd.CommandText);
                        sqlite_read = sqlite_cmd.ExecuteReader();
                        if (sqlite_read.HasRows)
                        {
                            while (sqlite_read.Read())
                            {
                                VMSUserView v = new VMSUserView(int.Parse(sqlite_read["viewid"].ToString()), sqlite_read["viewname"].ToString(), int.Parse(sqlite_read["layout"].ToString()), sqlite_read["attr"].ToString(), int.Parse(sqlite_read["ratio"].ToString()), new Guid(sqlite_read["uuid"].ToString()));
                                login.View.Add(v);
                            }
                        }
                        sqlite_read.Close();
                        sqlite_read.Dispose();

                        // get user grp view
                        sqlite_cmd.CommandText = "SELECT G.field_00 as viewgroupid, G.field_01 as usrid, G.field_02 as viewgroupname, G.field_03 as attr, G.field_04 as uuid FROM view_group AS G WHERE G.field_01 = '" + login.Id.ToString() + "';";
                        Console.WriteLine("Check_User {0}", sqlite_cmd.CommandText);
                        sqlite_read = sqlite_cmd.ExecuteReader();
                        if (sqlite_read.HasRows)
                        {
                            while (sqlite_read.Read())
                            {
                                VMSUserGroupView v = new VMSUserGroupView(int.Parse(sqlite_read["viewgroupid"].ToString()), sqlite_read["viewgroupname"].ToString(), sqlite_read["attr"].ToString(), new Guid(sqlite_read["uuid"].ToString()));
                                login.ViewGroup.Add(v);
                            }
                        }
                        sqlite_read.Close();
                        sqlite_read.Dispose();
                    }
                }
                catch (Exception e)
                {
                    // Errors after login was built do not clear it. A caller can receive an
                    // authenticated user whose device or view lists are incomplete.
                    Console.WriteLine("TalbeRa:ConfigHelper:Check_User exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock
            return (login);
        }

        /// <summary>
        /// Reloads devices, views and view groups into the given user object and returns that same
        /// instance. It does not check the password and does not run the schema check, so it relies
        /// on an earlier Check_User. The queries match Check_User's loading part.
        /// </summary>
        public VMSUser Check_User_Update(VMSUser user)
	    {
            VMSUser retcode = user;

            // clear device list first
            user.Device.Clear();
            user.View.Clear();
            user.ViewGroup.Clear();

            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;
                
                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // Id 1 reads every device, and every other id reads only its device_user
                    // assignments, as in Check_User.
                    if (retcode.Id == 1)
                    {
                        // admin get all devices
                        sqlite_cmd.CommandText = "SELECT D.field_00 as nvrid, D.field_01 as nvrname, D.field_02 as nvrip, D.field_03 as nvrweb, D.field_04 as uuid, D.field_05 as login, D.field_06 as pass, D.field_07 as numattr FROM device AS D ORDER BY D.field_00";
                        Console.WriteLine("Check_User_Update {0}", sqlite_cmd.CommandText);
                        sqlite_read = sqlite_cmd.ExecuteReader();
                        if (sqlite_read.HasRows)
                        {
                            while (sqlite_read.Read())
                            {
                                int nvr_id = int.Parse(sqlite_read["nvrid"].ToString());
                                // The same short.Parse limit applies: a port that does not fit in
                                // a short aborts the rest of the reload.
                                short nvr_web = short.Parse(sqlite_read["nvrweb"].ToString());
                                string nvr_numstr = sqlite_read["numattr"].ToString();

                                VMSDevice d = new VMSDevice(nvr_id, retcode.Id, nvr_id, sqlite_read["nvrname"].ToString(), sqlite_read["nvrip"].ToString(), nvr_web, sqlite_read["login"].ToString(), sqlite_read["pass"].ToString(), nvr_numstr, String.Empty, String.Empty, String.Empty);
                                d.DeviceUUID = sqlite_read["uuid"].ToString();
                                retcode.Device.Add(d);
                            }
                        }
                        sqlite_read.Close();
                        sqlite_read.Dispose();
                    }
                    else
                    {
                        // user degin device
                        sqlite_cmd.CommandText = "SELECT DR.field_00 as nvrid, DR.field_01 as nvrname, DR.field_02 as nvrip, DR.field_03 as nvrweb, DR.field_04 as nvruuid,";
                        sqlite_cmd.CommandText += "UR.field_03 as login, UR.field_04 as pass, UR.field_05 as vlist, UR.field_06 as dilist, UR.field_07 as dolist";
                        // The id is a formatted integer, so the quoted text holds only digits and
                        // an optional minus sign.
                        sqlite_cmd.CommandText += " FROM (SELECT * FROM device WHERE field_00 IN (SELECT device_user.field_02 FROM device_user WHERE device_user.field_01='" + retcode.Id.ToString() + "')) as DR,";
                        sqlite_cmd.CommandText += " (SELECT * FROM device_user WHERE device_user.field_01='" + retcode.Id.ToString() + "') as UR WHERE DR.field_00 = UR.field_02;";

                        Console.WriteLine("Check_User_Update {0}", sqlite_cmd.CommandText);
                        sqlite_read = sqlite_cmd.ExecuteReader();
                        if (sqlite_read.HasRows)
                        {
                            while (sqlite_read.Read())
                            {
                                int nvr_id = int.Parse(sqlite_read["nvrid"].ToString());
                                short nvr_web = short.Parse(sqlite_read["nvrweb"].ToString());

                                // As in Check_User, the credentials and lists come from the user's
                                // device_user row for this device.
                                VMSDevice d = new VMSDevice(nvr_id, retcode.Id, nvr_id, sqlite_read["nvrname"].ToString(), sqlite_read["nvrip"].ToString(), nvr_web, sqlite_read["login"].ToString(), sqlite_read["pass"].ToString(), sqlite_read["vlist"].ToString(), sqlite_read["dilist"].ToString(), sqlite_read["dolist"].ToString());
                                d.DeviceUUID = sqlite_read["nvruuid"].ToString();
                                retcode.Device.Add(d);
                            }
                        }
                        sqlite_read.Close();
                        sqlite_read.Dispose();
                    }

                    // get user view
                    sqlite_cmd.CommandText = "SELECT V.field_00 as viewid, V.field_01 as usrid, V.field_02 as viewname, V.field_03 as layout, V.field_04 as attr, V.field_05 as ratio, V.field_06 as uuid FROM view_user AS V WHERE V.field_01 = '" + retcode.Id.ToString() + "';";
                    Console.WriteLine("Check_User_Update {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            VMSUserView v = new VMSUserView(int.Parse(sqlite_read["viewid"].ToString()), sqlite_read["viewname"].ToString(), int.Parse(sqlite_read["layout"].ToString()), sqlite_read["attr"].ToString(), int.Parse(sqlite_read["ratio"].ToString()), new Guid(sqlite_read["uuid"].ToString()));
                            retcode.View.Add(v);
                        }
                    }
                    sqlite_read.Close();
                    sqlite_read.Dispose();

                    // get user grp view
                    sqlite_cmd.CommandText = "SELECT G.field_00 as viewgroupid, G.field_01 as usrid, G.field_02 as viewgroupname, G.field_03 as attr, G.field_04 as uuid FROM view_group AS G WHERE G.field_01 = '" + retcode.Id.ToString() + "';";
                    Console.WriteLine("Check_User_Update {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            VMSUserGroupView v = new VMSUserGroupView(int.Parse(sqlite_read["viewgroupid"].ToString()), sqlite_read["viewgroupname"].ToString(), sqlite_read["attr"].ToString(), new Guid(sqlite_read["uuid"].ToString()));
                            retcode.ViewGroup.Add(v);
                        }
                    }
                    sqlite_read.Close();
                    sqlite_read.Dispose();
                }
                catch (Exception e)
                {
                    // The exception is only logged. The returned object is the caller's own
                    // instance, partly filled.
                    Console.WriteLine("TalbeRa:ConfigHelper:Check_User_Update exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock

            return (retcode);
        }

        /// <summary>
        /// Saves a user, and the branch depends on the id. -1 inserts a new row and returns its
        /// rowid. 1 updates only the default parameters. Ids above 1 update name, password, group,
        /// auth and parameters. Any other id runs nothing and returns the id unchanged. On
        /// exception the result is -1.
        /// </summary>
        public int Update_User(VMSUser user)
        {
            int retcode;
            // lock user table
            retcode = user.Id;
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // An insert is requested with the sentinel id -1. The new rowid is then
                    // written back into user.Id, so the device step below also runs for the new
                    // user.
                    if (user.Id == -1)
                    {
                        // add
                        sqlite_cmd.CommandText = "INSERT INTO user (field_01, field_02, field_03, field_04) VALUES (@name, @pass, @group, @auth);";
                        // Both statements run in one ExecuteReader call, and the reader returns
                        // the SELECT's single row. The column is named after its expression,
                        // "last_insert_rowid()". The value refers to the insert just made, because
                        // the connection is new.
                        sqlite_cmd.CommandText += "SELECT last_insert_rowid();";
                        sqlite_cmd.Parameters.AddWithValue("@name", user.User);
                        sqlite_cmd.Parameters.AddWithValue("@pass", user.Password);
                        sqlite_cmd.Parameters.AddWithValue("@group", user.Group);
                        sqlite_cmd.Parameters.AddWithValue("@auth", user.Auth.ToString());
                        sqlite_read = sqlite_cmd.ExecuteReader();
                        if (sqlite_read.HasRows)
                        {
                            while (sqlite_read.Read())
                            {
                                // This branch changes the caller's object: user.Id now holds the
                                // new rowid.
                                user.Id = int.Parse(sqlite_read["last_insert_rowid()"].ToString());
                                retcode = user.Id;
                                break;
                            }
                        }
                        sqlite_read.Close();
                        sqlite_read.Dispose();
                    }
                    else if (user.Id == 1)
                    {
                        // Builds the string that Check_User parses. For example, path "/v", format
                        // "mp4" and picture path "/p" give
                        // "video::::/v::::mp4;pic::::/p::::::::;".
                        string u_param = "video::::" + user.def_video_download_path + "::::" + user.def_video_download_fmt + ";pic::::" + user.def_pic_download_path + "::::::::;";
                        // For id 1 only field_08 changes, so this method never changes that row's
                        // name, password, group or auth.
                        sqlite_cmd.CommandText = "UPDATE user SET field_08 = @param WHERE field_00 = '" + user.Id.ToString() + "';";
                        sqlite_cmd.Parameters.AddWithValue("@param", u_param);
                        sqlite_cmd.ExecuteNonQuery();
                    }
                    else if (user.Id > 1)
                    {
                        string u_param = "video::::" + user.def_video_download_path + "::::" + user.def_video_download_fmt + ";pic::::" + user.def_pic_download_path + "::::::::;";
                        // modify
                        sqlite_cmd.CommandText = "UPDATE user SET field_01 = @name, field_02 = @pass, field_03 = @group, field_04 = @auth, field_08 = @param WHERE field_00 = '" + user.Id.ToString() + "';";
                        sqlite_cmd.Parameters.AddWithValue("@name", user.User);
                        sqlite_cmd.Parameters.AddWithValue("@pass", user.Password);
                        sqlite_cmd.Parameters.AddWithValue("@group", user.Group);
                        sqlite_cmd.Parameters.AddWithValue("@auth", user.Auth.ToString());
                        sqlite_cmd.Parameters.AddWithValue("@param", u_param);
                        sqlite_cmd.ExecuteNonQuery();
                    }
                    // Logs the last command text. For an id of 0 or below -1 no command was set,
                    // and the log shows whatever text a new command carries.
                    Console.WriteLine("Update_User {0}", sqlite_cmd.CommandText);

                    // Rewrites the device assignments for any id above 1, including a user
                    // inserted just above. Id 1 has no device_user rows, because its devices come
                    // from the device table directly.
                    if (user.Id > 1)
                    {
                        sqlite_cmd.Parameters.Clear();
                        // The old assignments are deleted and new ones inserted in one batch. Each
                        // device gets numbered parameters: @login0, @pass0 and @vlist0 for the
                        // first, @login1 and so on for the next.
                        sqlite_cmd.CommandText = "DELETE FROM device_user WHERE field_01 = '" + user.Id.ToString() + "';"; 
                        int didx = 0;
                        foreach (VMSDevice d in user.Device)
                        {
                            // Only fields 01 to 05 are written. DI and DO lists (06 and 07) are
                            // left NULL, and the readers turn those into empty strings through
                            // ToString on DBNull.
                            sqlite_cmd.CommandText += "INSERT INTO device_user (field_01, field_02, field_03, field_04, field_05) VALUES ('" + user.Id.ToString() + "','" + d.NvrId + "',@login" + didx.ToString() + ",@pass" + didx.ToString() + ",@vlist" + didx.ToString() + ");";
                            sqlite_cmd.Parameters.AddWithValue("@login" + didx.ToString(), d.LoginUser);
                            sqlite_cmd.Parameters.AddWithValue("@pass" + didx.ToString(), d.LoginPass);
                            sqlite_cmd.Parameters.AddWithValue("@vlist" + didx.ToString(), d.VideoListStr);
                            didx++;
                        }
                        // With an empty Device list the batch holds only the DELETE, so every
                        // assignment for this user is removed.
                        sqlite_cmd.ExecuteNonQuery();
                        Console.WriteLine("Update_User {0}", sqlite_cmd.CommandText);
                    }
                }
                catch (Exception e)
                {
                    // For an insert that failed after the rowid was read, user.Id keeps the new id
                    // even though -1 is returned.
                    retcode = -1;
                    Console.WriteLine("TalbeRa:ConfigHelper:Update_User exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } //lock
            return( retcode ); 
        }
        
        /// <summary>
        /// Writes only the password column for an existing id. The result is 0 even when no row has
        /// that id, and -1 for the sentinel id -1 or on exception.
        /// </summary>
        public int Update_User_Pass(VMSUser user)
        {
            int retcode = 0;
            // -1 marks a user that was never saved, so there is no row to update and the database
            // is not opened.
            if (user.Id == (-1))
            {
                return (-1);
            }

            // lock user table
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();
                    // The new password is bound as a parameter. The id is a formatted integer
                    // placed in the text.
                    sqlite_cmd.CommandText = "UPDATE user SET field_02=@pass WHERE field_00='" + user.Id.ToString() + "';";
                    sqlite_cmd.Parameters.AddWithValue("@pass", user.Password);
                    Console.WriteLine("Update_User_Pass {0}", sqlite_cmd.CommandText);
                    sqlite_cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Update_User_Pass exception {0}", e.Message);
                    retcode = -1;
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock

            return (retcode);
        }

        /// <summary>
        /// Removes a user by id (when above 1) or else by name, and then deletes orphaned
        /// device_user, view_user and view_group rows. Id 1 and the name "admin" are refused with
        /// -1. Every other path returns 0, even when nothing matched or an exception was logged.
        /// </summary>
        public int Delete_User(int user_id, string user_name)
        {
            int retcode = 0;

            // no delete of admin!!!
            if (user_id == 1 || user_name == "admin")
            {
                return (-1);
            }

            // With no id and no name there is nothing to match, so the call is refused.
            if ((user_id == -1) && string.IsNullOrEmpty(user_name))
            {
                return (-1);
            }

            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // Ids above 1 delete by id. Ids 0 or below (-1 included) fall through to
                    // deletion by name, which is bound as a parameter.
                    if (user_id > 1)
                    {
                        sqlite_cmd.CommandText = "DELETE FROM user WHERE field_00 = '" + user_id.ToString() + "';";
                    }
                    else
                    {
                        sqlite_cmd.CommandText = "DELETE FROM user WHERE field_01 = @name;";
                        sqlite_cmd.Parameters.AddWithValue("@name", user_name);
                    }
                    // clean device_user table
                    sqlite_cmd.CommandText += "DELETE FROM device_user WHERE field_01 NOT IN (SELECT field_00 FROM user);";
                    // clean user_view and view_group table
                    sqlite_cmd.CommandText += "DELETE FROM view_user WHERE field_01 NOT IN (SELECT field_00 FROM user);";
                    sqlite_cmd.CommandText += "DELETE FROM view_group WHERE field_01 NOT IN (SELECT field_00 FROM user);";
                    Console.WriteLine("Delete_User {0}", sqlite_cmd.CommandText);
                    // All four statements run in one call without an explicit transaction. If a
                    // later statement fails, the earlier ones have already taken effect.
                    sqlite_cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Delete_User exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock

            return (retcode);
        }
        
        /// <summary>
        /// Lists the users the caller may see and loads each one's devices. Id 1 or the name
        /// "admin" sees every user. Group "admin" sees power, user and guest accounts plus itself.
        /// Group "power" sees user and guest accounts plus itself. Anyone else sees only
        /// themselves.
        /// </summary>
        public List<VMSUser> List_User(VMSUser user)
        {
            // user_list stays null when the query returns no rows, so the method then returns null
            // rather than an empty list.
            List<VMSUser> user_list = null; 
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    if (user.Id == 1 || user.User == "admin")
                    {
                        sqlite_cmd.CommandText = "SELECT U.field_00 as uid, U.field_01 as name, U.field_02 as pass, U.field_03 as ugroup, U.field_04 as auth, U.field_05 as sstate FROM user AS U;";
                    }
                    else if (user.Group == "admin")
                    {
                        // The caller's own row is added through the id test, so an admin-group
                        // user appears in the list even though "admin" is not among the groups
                        // matched.
                        sqlite_cmd.CommandText = "SELECT U.field_00 as uid, U.field_01 as name, U.field_02 as pass, U.field_03 as ugroup, U.field_04 as auth, U.field_05 as sstate FROM user as U WHERE field_03 in ('power', 'user', 'guest') OR (field_00 = '" + user.Id.ToString() + "');";
                    }
                    else if (user.Group == "power")
                    {
                        sqlite_cmd.CommandText = "SELECT U.field_00 as uid, U.field_01 as name, U.field_02 as pass, U.field_03 as ugroup, U.field_04 as auth, U.field_05 as sstate FROM user as U WHERE field_03 in ('user', 'guest') OR (field_00 = '" + user.Id.ToString() + "');";
                    }
                    else
                    {
                        sqlite_cmd.CommandText = "SELECT U.field_00 as uid, U.field_01 as name, U.field_02 as pass, U.field_03 as ugroup, U.field_04 as auth, U.field_05 as sstate FROM user AS U WHERE U.field_00 = '" + user.Id.ToString() + "';";
                    }
                    Console.WriteLine("List_User {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    if (sqlite_read.HasRows)
                    {
                        user_list = new List<VMSUser>();
                        while (sqlite_read.Read())
                        {
                            // Passwords are copied into the listed users, and the state argument
                            // is always the empty string here.
                            VMSUser u = new VMSUser(int.Parse(sqlite_read["uid"].ToString()), sqlite_read["name"].ToString(), sqlite_read["pass"].ToString(), sqlite_read["ugroup"].ToString(), long.Parse(sqlite_read["auth"].ToString()), "");
                            Console.WriteLine("{0} added", u.User);
                            user_list.Add(u);
                        }
                    }

                    sqlite_read.Close();
                    sqlite_read.Dispose();

                    // Devices are loaded per listed user on the same command. Each reader is
                    // closed before the next query, because one command cannot have two open
                    // readers.
                    foreach (VMSUser u in user_list)
                    {
                        if (u.Id == 1)
                        {
                            // admin get all devices
                            sqlite_cmd.CommandText = "SELECT D.field_00 as nvrid, D.field_01 as nvrname, D.field_02 as nvrip, D.field_03 as nvrweb, D.field_04 as uuid, D.field_05 as login, D.field_06 as pass FROM device AS D ORDER BY D.field_00";
                            Console.WriteLine("List_User {0}", sqlite_cmd.CommandText);
                            sqlite_read = sqlite_cmd.ExecuteReader();
                            if (sqlite_read.HasRows)
                            {
                                while (sqlite_read.Read())
                                {
                                    int nvr_id = int.Parse(sqlite_read["nvrid"].ToString());
                                    short nvr_web = short.Parse(sqlite_read["nvrweb"].ToString());

                                    VMSDevice d = new VMSDevice(nvr_id, u.Id, nvr_id, sqlite_read["nvrname"].ToString(), sqlite_read["nvrip"].ToString(), nvr_web, nvr_web, sqlite_read["login"].ToString(), sqlite_read["pass"].ToString());
                                    d.DeviceUUID = sqlite_read["uuid"].ToString();
                                    u.Device.Add(d);
                                }
                            }
                            sqlite_read.Close();
                            sqlite_read.Dispose();
                        }
                        else
                        {
                            // user degin device
                            sqlite_cmd.CommandText = "SELECT DR.field_00 as nvrid, DR.field_01 as nvrname, DR.field_02 as nvrip, DR.field_03 as nvrweb, DR.field_04 as nvruuid,";
                            sqlite_cmd.CommandText += "UR.field_03 as login, UR.field_04 as pass, UR.field_05 as vlist, UR.field_06 as dilist, UR.field_07 as dolist";
                            // Same join as in Check_User, keyed on the listed user's id instead of
                            // the caller's.
                            sqlite_cmd.CommandText += " FROM (SELECT * FROM device WHERE field_00 IN (SELECT device_user.field_02 FROM device_user WHERE device_user.field_01='" + u.Id.ToString() + "')) as DR,";
                            sqlite_cmd.CommandText += " (SELECT * FROM device_user WHERE device_user.field_01='" + u.Id.ToString() + "') as UR WHERE DR.field_00 = UR.field_02;";

                            Console.WriteLine("List_User {0}", sqlite_cmd.CommandText);
                            sqlite_read = sqlite_cmd.ExecuteReader();
                            if (sqlite_read.HasRows)
                            {
                                while (sqlite_read.Read())
                                {
                                    int nvr_id = int.Parse(sqlite_read["nvrid"].ToString());
                                    short nvr_web = short.Parse(sqlite_read["nvrweb"].ToString());

                                    VMSDevice d = new VMSDevice(nvr_id, u.Id, nvr_id, sqlite_read["nvrname"].ToString(), sqlite_read["nvrip"].ToString(), nvr_web, sqlite_read["login"].ToString(), sqlite_read["pass"].ToString(), sqlite_read["vlist"].ToString(), sqlite_read["dilist"].ToString(), sqlite_read["dolist"].ToString());
                                    d.DeviceUUID = sqlite_read["nvruuid"].ToString();
                                    u.Device.Add(d);
                                }
                            }
                            sqlite_read.Close();
                            sqlite_read.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:List_User exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock
            return( user_list );
        }
        
        /// <summary>
        /// Saves a device. -1 inserts a row and returns the new rowid, which is also written to
        /// device.Id. Ids above 1 update the device row and copy its login and password into every
        /// device_user row for it. Any other id runs nothing and is returned unchanged. The result
        /// is -1 on exception.
        /// </summary>
        public int Update_Device(VMSDevice device)
        {
            int retcode = device.Id;
            // DEVICE
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // CHNUM;DINUM;DOUTNUM;
                    string pInput = device.ChannelNum + ";" + device.DinNum + ";" + device.DoutNum + ";";

                    if (device.Id == -1)
                    {
                        // add
                        sqlite_cmd.CommandText = "INSERT INTO device (field_01, field_02, field_03, field_04, field_05, field_06, field_07) VALUES (@alias, @addr, '" + device.HttpPort.ToString() + "', @uuid, @login, @pass, @attr);";
                        sqlite_cmd.CommandText += "SELECT last_insert_rowid();";
                        sqlite_cmd.Parameters.AddWithValue("@alias", device.Alias);
                        sqlite_cmd.Parameters.AddWithValue("@addr", device.IPAddress);
                        sqlite_cmd.Parameters.AddWithValue("@uuid", device.DeviceUUID);
                        sqlite_cmd.Parameters.AddWithValue("@login", device.LoginUser);
                        sqlite_cmd.Parameters.AddWithValue("@pass", device.LoginPass);
                        sqlite_cmd.Parameters.AddWithValue("@attr", pInput);
                        sqlite_read = sqlite_cmd.ExecuteReader();
                        if (sqlite_read.HasRows)
                        {
                            while (sqlite_read.Read())
                            {
                                // The new rowid is read back through the SELECT appended to the
                                // insert, and it is assigned to the caller's object.
                                device.Id = int.Parse(sqlite_read["last_insert_rowid()"].ToString());
                                retcode = device.Id;
                                break;
                            }
                        }
                        sqlite_read.Close();
                        sqlite_read.Dispose();
                    }
                    else if (device.Id > 1)
                    {
                        // modify
                        sqlite_cmd.CommandText = "UPDATE device SET field_01 = @alias, field_02 = @addr, field_03 = '" + device.HttpPort.ToString();
                        sqlite_cmd.CommandText += "', field_04 = @uuid, field_05 = @login, field_06 = @pass, field_07 = @attr WHERE field_00 = '" + device.Id.ToString() + "';";
                        // The same @login and @pass values also overwrite the per-user credentials
                        // in device_user. Credentials a user saved for this device are replaced by
                        // the device's own.
                        sqlite_cmd.CommandText += "UPDATE device_user SET field_03 = @login, field_04 = @pass WHERE field_02 = '" + device.Id.ToString() + "';";
                        sqlite_cmd.Parameters.AddWithValue("@alias", device.Alias);
                        sqlite_cmd.Parameters.AddWithValue("@addr", device.IPAddress);
                        sqlite_cmd.Parameters.AddWithValue("@uuid", device.DeviceUUID);
                        sqlite_cmd.Parameters.AddWithValue("@login", device.LoginUser);
                        sqlite_cmd.Parameters.AddWithValue("@pass", device.LoginPass);
                        sqlite_cmd.Parameters.AddWithValue("@attr", pInput);
                        sqlite_cmd.ExecuteNonQuery();
                    }
                    // Logs the last command text. For ids that match neither branch, no command
                    // was set.
                    Console.WriteLine("Update_Device {0}", sqlite_cmd.CommandText);
                }
                catch (Exception e)
                {
                    retcode = -1;
                    Console.WriteLine("TalbeRa:ConfigHelper:Update_Device exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            }
            return( retcode );
        }
        
        /// <summary>
        /// Deletes one device and its user assignments. It then clears every view cell that shows
        /// that device, in all users' views, so no view points at a missing device. The result is
        /// always 0. Exceptions are logged and stop any work not yet done.
        /// </summary>
        public int Delete_Device(int device_id)
        {
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();


                    // The two deletes and the SELECT of every view run in one ExecuteReader call,
                    // and the reader returns the SELECT's rows. The deletes take effect before the
                    // views are read.
                    sqlite_cmd.CommandText = "DELETE FROM device WHERE field_00 = '" + device_id.ToString() + "';";
                    sqlite_cmd.CommandText += "DELETE FROM device_user WHERE field_02 = '" + device_id.ToString() + "';";
                    sqlite_cmd.CommandText += "SELECT field_00 as id, field_04 as attr FROM view_user ;";
                    Console.WriteLine("Delete_Device {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    // Ids and attribute strings are copied into two parallel lists, so the reader
                    // can be closed before the command is reused for the updates.
                    List<int> view_id_list = new List<int>();
                    List<string> view_attr_list = new List<string>();

                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            view_id_list.Add(int.Parse(sqlite_read["id"].ToString()));
                            view_attr_list.Add(sqlite_read["attr"].ToString());
                        }
                    }

                    sqlite_read.Close();
                    sqlite_read.Dispose();

                    // modify cell info first
                    char[] semicolon = new char[] { ';' };
                    char[] comma = new char[] { ',' };
                    // The command is reused for the view updates. Its text is reset here, and the
                    // parameters are named @attr plus the list index, so each name is unique
                    // within the batch.
                    sqlite_cmd.CommandText = String.Empty;
                    for (int index = 0; index < view_id_list.Count; index++)
                    {
                        bool replaced = false;
                        // A view's attr is a list of cells separated by ';', and each cell holds
                        // fields separated by ','. A cell is cleared when field 3 is "0" and field
                        // 5 is this device id.
                        string[] cell_list = view_attr_list[index].Split(semicolon);
                        for (int cidx = 0; cidx < cell_list.Length; cidx++)
                        {
                            string[] cell_attr = cell_list[cidx].Split(comma);
                            if ((cell_attr.Length > 4) && (cell_attr[3] == "0") && (cell_attr[5] == device_id.ToString()))
                            {
                                // A cleared cell keeps its first three fields and ends in ",-1".
                                // For example, "0,0,0,0,c,7" for device 7 becomes "0,0,0,-1".
                                cell_list[cidx] = cell_attr[0] + "," + cell_attr[1] + "," + cell_attr[2] + ",-1";
                                replaced = true;
                            }
                        }

                        if (replaced == true)
                        {
                            // need update
                            string new_view = string.Empty;
                            for (int cidx = 0; cidx < cell_list.Length; cidx++)
                            {
                                // Rebuilds the string with ';' after each cell. For example,
                                // "0,0,0,0,c,7;1,0,0,0,c,3" becomes "0,0,0,-1;1,0,0,0,c,3;".
                                new_view += cell_list[cidx] + ";";
                            }
                            sqlite_cmd.CommandText += "UPDATE view_user SET field_04=@attr" + index.ToString() + " WHERE field_00='" + view_id_list[index].ToString() + "';";
                            sqlite_cmd.Parameters.AddWithValue("@attr" + index.ToString(), new_view);
                        }
                    }

                    // The batch runs only if at least one view changed, because an empty
                    // CommandText would fail on execute.
                    if (!string.IsNullOrEmpty(sqlite_cmd.CommandText))
                    {
                        sqlite_cmd.ExecuteNonQuery();
                    }

                    Console.WriteLine("Delete_Device {0}", sqlite_cmd.CommandText);
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Delete_Device exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } //lock
            
	        return( 0 ); 
        }

        /// <summary>
        /// Same as the single-id overload, for several devices at once. The two IN lists are built
        /// from the integers, and a cell is cleared when its field 5 matches any id in the list.
        /// The result is always 0.
        /// </summary>
        public int Delete_Device(List<int> device_id_list)
        {
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // Builds a quoted IN list. For ids 3 and 7 the text grows to "IN ('3','7','".
                    // Removing the last two characters leaves "IN ('3','7'", and ");" closes it.
                    // With an empty list the text becomes "IN);", which SQLite rejects, and the
                    // catch only logs it.
                    sqlite_cmd.CommandText = "DELETE FROM device WHERE field_00 IN ('";
                    foreach (int i in device_id_list)
                    {
                        sqlite_cmd.CommandText += i.ToString() + "','";
                    }
                    sqlite_cmd.CommandText = sqlite_cmd.CommandText.Remove(sqlite_cmd.CommandText.Length - 2);
                    sqlite_cmd.CommandText += ");";
                    // The device_user list is built the same way, so the same ids are removed from
                    // both tables.
                    sqlite_cmd.CommandText += "DELETE FROM device_user WHERE field_02 IN ('";
                    foreach (int i in device_id_list)
                    {
                        sqlite_cmd.CommandText += i.ToString() + "','";
                    }
                    sqlite_cmd.CommandText = sqlite_cmd.CommandText.Remove(sqlite_cmd.CommandText.Length - 2);
                    sqlite_cmd.CommandText += ");";
                    sqlite_cmd.CommandText += "SELECT field_00 as id, field_04 as attr FROM view_user ;";
                    Console.WriteLine("Delete_Device {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    List<int> view_id_list = new List<int>();
                    List<string> view_attr_list = new List<string>();

                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            view_id_list.Add(int.Parse(sqlite_read["id"].ToString()));
                            view_attr_list.Add(sqlite_read["attr"].ToString());
                        }
                    }

                    sqlite_read.Close();
                    sqlite_read.Dispose();

                    // modify cell info first
                    char[] semicolon = new char[] { ';' };
                    char[] comma = new char[] { ',' };
                    sqlite_cmd.CommandText = String.Empty;
                    for (int index = 0; index < view_id_list.Count; index++)
                    {
                        bool replaced = false;
                        string[] cell_list = view_attr_list[index].Split(semicolon);
                        for (int cidx = 0; cidx < cell_list.Length; cidx++)
                        {
                            string[] cell_attr = cell_list[cidx].Split(comma);
                            // The break stops at the first matching id, because the cell is
                            // already rewritten and later ids cannot match it again.
                            if ((cell_attr.Length > 4) && (cell_attr[3] == "0"))
                            {
                                foreach (int i in device_id_list)
                                {
                                    if (cell_attr[5] == i.ToString())
                                    {
                                        cell_list[cidx] = cell_attr[0] + "," + cell_attr[1] + "," + cell_attr[2] + ",-1";
                                        replaced = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (replaced == true)
                        {
                            // need update
                            string new_view = string.Empty;
                            for (int cidx = 0; cidx < cell_list.Length; cidx++)
                            {
                                new_view += cell_list[cidx] + ";";
                            }
                            sqlite_cmd.CommandText += "UPDATE view_user SET field_04=@attr" + index.ToString() + " WHERE field_00='" + view_id_list[index].ToString() + "';";
                            sqlite_cmd.Parameters.AddWithValue("@attr" + index.ToString(), new_view);
                        }
                    }

                    if (!string.IsNullOrEmpty(sqlite_cmd.CommandText))
                    {
                        sqlite_cmd.ExecuteNonQuery();
                    }

                    Console.WriteLine("Delete_Device {0}", sqlite_cmd.CommandText);
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Delete_Device exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } //lock
            
	        return( 0 ); 
        }

        /// <summary>
        /// Returns every device for user id 1 only. Any other id gets an empty list without the
        /// database being opened. Unlike List_User, the result is never null.
        /// </summary>
        public List<VMSDevice> List_Device(VMSUser user)
        {
            List<VMSDevice> device_list = new List<VMSDevice>();

            if (user.Id != 1)
            {
                return (device_list);
            }

            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();
                    if (user.Id == 1 || user.User == "admin")
                    {
                        sqlite_cmd.CommandText = "SELECT D.field_00 as id, D.field_01 as alias, D.field_02 as addr, D.field_03 as http, D.field_04 as uuid, D.field_05 as login, D.field_06 as pass, D.field_07 as attr FROM device AS D;";
                    }

                    Console.WriteLine("List_Device {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            int device_id = int.Parse(sqlite_read["id"].ToString());
                            // The device's field_07 attribute string ("channels;din;dout;") is
                            // passed where the other loaders pass numattr, and the three list
                            // arguments are empty.
                            VMSDevice d = new VMSDevice(device_id, user.Id, device_id, sqlite_read["alias"].ToString(), sqlite_read["addr"].ToString(), short.Parse(sqlite_read["http"].ToString()), sqlite_read["login"].ToString(), sqlite_read["pass"].ToString(), sqlite_read["attr"].ToString(), String.Empty, String.Empty, String.Empty);
                            d.DeviceUUID = sqlite_read["uuid"].ToString();
                            device_list.Add(d);
                        }
                    }
                    sqlite_read.Close();
                    sqlite_read.Dispose();
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:List_Device exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock

            return (device_list);
        }

        /// <summary>
        /// Saves a user's views and view groups in one batch. It deletes the views not in
        /// user.View, updates those with an id of 1 or above, inserts the rest, and then replaces
        /// all view groups. The result is always 0. Exceptions are only logged.
        /// </summary>
        public int Update_User_View(VMSUser user)
        {
            int retcode = 0;
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Config;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    List<int> del_list = new List<int>();
                    string update_cmd = String.Empty;
                    int vidx = 0;
                    // The DELETE's NOT IN list is filled in by the loop below. It starts with the
                    // ids of views kept by the caller.
                    sqlite_cmd.CommandText = "DELETE FROM view_user WHERE field_01 = '" + user.Id + "' AND field_00 NOT IN (";
                    foreach (VMSUserView v in user.View)
                    {
                        del_list.Add(v.Id);
                        // Ids of 1 or above are existing rows: they are kept out of the DELETE and
                        // get an UPDATE. Ids below 1 are new views and get an INSERT with the user
                        // id and the view's GUID text.
                        if (v.Id >= 1)
                        {
                            // update view
                            sqlite_cmd.CommandText = sqlite_cmd.CommandText + "'" + v.Id.ToString() + "',";
                            // Layout and FixedRatio are formatted into the text. Name and attr are
                            // bound as @vnameN and @vattrN, where N counts every view, updated or
                            // inserted.
                            update_cmd += "UPDATE view_user SET field_02 = @vname" + vidx.ToString() + ", field_03 = '" + v.Layout + "', field_04 = @vattr" + vidx.ToString() + ", field_05 = '" + v.FixedRatio.ToString() + "' WHERE field_00 = '" + v.Id.ToString() + "';";
                        }
                        else
                        {
                            // add view
                            update_cmd += "INSERT INTO view_user (field_01, field_02, field_03, field_04, field_05, field_06) VALUES ('" + user.Id.ToString() + "', @vname" + vidx.ToString() + ", '" + v.Layout.ToString() + "', @vattr" + vidx.ToString() + ", '" + v.FixedRatio.ToString() + "', '" + v.UUID.ToString() + "');";
                        }
                        // The parameters are added to the command now, although their statements
                        // sit in update_cmd. They only take effect once update_cmd is appended to
                        // CommandText below.
                        sqlite_cmd.Parameters.AddWithValue("@vname" + vidx.ToString(), v.Name);
                        sqlite_cmd.Parameters.AddWithValue("@vattr" + vidx.ToString(), v.Attr);
                        vidx++;
                    }

                    Console.WriteLine("ConfigHelper:Update_User_View sql:{0}, LAST:{1}", sqlite_cmd.CommandText, sqlite_cmd.CommandText.Last());

                    // Drops the comma after the last kept id. For views 4 and 9 the list
                    // "('4','9'," becomes "('4','9'". With no kept ids the text ends in "(" and
                    // nothing is removed.
                    if (sqlite_cmd.CommandText.Last() == ',')
                    {
                        sqlite_cmd.CommandText = sqlite_cmd.CommandText.Remove(sqlite_cmd.CommandText.Length - 1);
                    }

                    Console.WriteLine("ConfigHelper:Update_User_View sql:{0}", sqlite_cmd.CommandText);
                    // close of del view user
                    sqlite_cmd.CommandText += ");";

                    // modify or create of view user
                    sqlite_cmd.CommandText += update_cmd;
                    Console.WriteLine("ConfigHelper:Update_User_View sql: {0}", sqlite_cmd.CommandText);

                    // view group handling
                    int gidx = 0;
                    // View groups are not matched by id. All of the user's groups are deleted and
                    // every group in user.ViewGroup is inserted again, so their rowids change on
                    // each save.
                    sqlite_cmd.CommandText += "DELETE FROM view_group WHERE field_01 = '" + user.Id + "';";
                    foreach (VMSUserGroupView v in user.ViewGroup)
                    {
                        sqlite_cmd.CommandText += "INSERT INTO view_group (field_01, field_02, field_03, field_04) VALUES ('" + user.Id.ToString() + "', @gname" + gidx.ToString() + ", @gattr" + gidx.ToString() + ", '" + v.UUID.ToString() + "');";
                        sqlite_cmd.Parameters.AddWithValue("@gname" + gidx.ToString(), v.Name);
                        sqlite_cmd.Parameters.AddWithValue("@gattr" + gidx.ToString(), v.Attr);
                        gidx++;
                    }

                    Console.WriteLine("ConfigHelper:Update_User_View sql: {0}", sqlite_cmd.CommandText);

                    // One ExecuteNonQuery runs every statement in order, without an explicit
                    // transaction. A failure in a later statement leaves the earlier deletes and
                    // updates in place.
                    sqlite_cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Update_User_View exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock
            return( retcode );
        }

        /// <summary>
        /// Records an event in the log table of the event database, taking the same dblock as the
        /// config methods. A row that matches on type, arg, UTC time, NVR address and UUID is
        /// treated as the same event: only its duration is updated, and its id is returned.
        /// Otherwise a new row is inserted and its rowid returned. The result is 0 when an
        /// exception occurs.
        /// </summary>
        public int Add_Event(int type, int arg, int time_utc, int time_local, int duration, string reason, string nvr_name, string nvr_addr, string device_name, string uuid, string thumbpath)
        {
            int retcode = 0;
            // 0 means no matching row. It works as a sentinel because SQLite rowids for this table
            // start at 1.
            int old_id = 0;
            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Event;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();

                    // The integer arguments are formatted into the text. The address and UUID are
                    // bound as parameters.
                    sqlite_cmd.CommandText = "SELECT * FROM log WHERE field_01 = '" + type.ToString() + "' AND field_02 = '" + arg.ToString() + "' AND field_03 = '" + time_utc.ToString() + "' AND field_08 = @nvr_addr AND field_10 = @uuid";
                    sqlite_cmd.Parameters.AddWithValue("@nvr_addr", nvr_addr);
                    sqlite_cmd.Parameters.AddWithValue("@uuid", uuid);
                    Console.WriteLine("TalbeRa:ConfigHelper Add_Event cmd {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            // Only the first matching row is used. Duplicates already stored are
                            // left as they are.
                            old_id = int.Parse(sqlite_read["field_00"].ToString());
                            break;
                        }
                    }

                    sqlite_read.Close();
                    sqlite_read.Dispose();

                    // No match, so a new row is inserted. The @nvr_addr and @uuid parameters from
                    // the lookup are still on the command, so only the other four are added here.
                    if (old_id == 0)
                    {
                        sqlite_cmd.CommandText = "INSERT INTO log (field_01, field_02, field_03, field_04, field_05, field_06, field_07, field_08, field_09, field_10, field_11 ) values ('" + type.ToString() + "', '" + arg.ToString() + "', '" + time_utc.ToString() + "', '" + time_local.ToString() + "', '" + duration.ToString() + "', @reason, @nvr_name, @nvr_addr, @device_name, @uuid, @thumbpath);";
                        sqlite_cmd.CommandText += "SELECT last_insert_rowid();";
                        sqlite_cmd.Parameters.AddWithValue("@reason", reason);
                        sqlite_cmd.Parameters.AddWithValue("@nvr_name", nvr_name);
                        sqlite_cmd.Parameters.AddWithValue("@device_name", device_name);
                        sqlite_cmd.Parameters.AddWithValue("@thumbpath", thumbpath);

                        Console.WriteLine("TalbeRa:ConfigHelper Add_Event cmd {0}", sqlite_cmd.CommandText);
                        sqlite_read = sqlite_cmd.ExecuteReader();
                        if (sqlite_read.HasRows)
                        {
                            while (sqlite_read.Read())
                            {
                                retcode = int.Parse(sqlite_read["last_insert_rowid()"].ToString());
                                break;
                            }
                        }
                        else
                        {
                            // -1 signals that the insert's SELECT returned no row.
                            retcode = (-1);
                        }
                        sqlite_read.Close();
                        sqlite_read.Dispose();
                    }
                    else
                    {
                        retcode = old_id;
                        // The duration update uses no parameters, so the ones left from the lookup
                        // are cleared first.
                        sqlite_cmd.Parameters.Clear();
                        // Only field_05 changes. Reason, names and thumbnail path keep the values
                        // from the first insert.
                        sqlite_cmd.CommandText = "UPDATE log SET field_05 = '" + duration.ToString() + "' WHERE field_00 = '" + old_id.ToString() + "'";
                        Console.WriteLine("TalbeRa:ConfigHelper Add_Event cmd {0}", sqlite_cmd.CommandText);
                        sqlite_cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:Add_Event exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            }
            return (retcode);
        }

        /// <summary>
        /// Returns every logged event for user id 1 only. Any other id gets an empty list without
        /// the database being opened.
        /// </summary>
        public List<VMSEvent> List_Event(VMSUser user)
        {
            List<VMSEvent> e_list = new List<VMSEvent>();

            if (user.Id != 1)
            {
                return (e_list);
            }

            lock (dblock)
            {
                string c_string = "Data source=" + m_ConfigDir + "\\" + m_Event;

                SQLiteConnection sqlite_conn = null; ;
                SQLiteCommand sqlite_cmd = null; ;
                SQLiteDataReader sqlite_read = null;

                try
                {
                    sqlite_conn = new SQLiteConnection(c_string);
                    sqlite_conn.Open();
                    sqlite_cmd = sqlite_conn.CreateCommand();
                    sqlite_cmd.CommandText = "SELECT E.field_00 as eid, E.field_01 as etype, E.field_02 as earg, E.field_03 as utime, E.field_04 as ltime, E.field_05 as dur, E.field_06 as reason, E.field_07 as nvrname, E.field_08 as nvrip, E.field_09 as devname, E.field_10 as nvruuid, E.field_11 as thumbpath FROM log AS E;";

                    Console.WriteLine("List_Event {0}", sqlite_cmd.CommandText);
                    sqlite_read = sqlite_cmd.ExecuteReader();
                    if (sqlite_read.HasRows)
                    {
                        while (sqlite_read.Read())
                        {
                            int event_id = int.Parse(sqlite_read["eid"].ToString());
                            // Each numeric column must parse as int. One bad value throws, the
                            // catch logs it, and the list keeps only the events read before that
                            // row.
                            VMSEvent e = new VMSEvent(event_id, int.Parse(sqlite_read["etype"].ToString()), int.Parse(sqlite_read["earg"].ToString()), int.Parse(sqlite_read["utime"].ToString()), int.Parse(sqlite_read["ltime"].ToString()), int.Parse(sqlite_read["dur"].ToString()), sqlite_read["reason"].ToString(), sqlite_read["nvrname"].ToString(), sqlite_read["nvrip"].ToString(), sqlite_read["devname"].ToString(), sqlite_read["nvruuid"].ToString(), sqlite_read["thumbpath"].ToString());
                            e_list.Add(e);
                        }
                    }
                    sqlite_read.Close();
                    sqlite_read.Dispose();
                }
                catch (Exception e)
                {
                    Console.WriteLine("TalbeRa:ConfigHelper:List_Event exception {0}", e.Message);
                }
                finally
                {
                    if (sqlite_cmd != null)
                    {
                        sqlite_cmd.Dispose();
                    }

                    if (sqlite_conn != null)
                    {
                        sqlite_conn.Close();
                        sqlite_conn.Dispose();
                    }
                }
            } // lock

            return (e_list);
        }
    }
    ////////////////////////////////////////////////////////////////////////////
}
