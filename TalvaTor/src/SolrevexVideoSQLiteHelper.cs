using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Data.SQLite;


namespace TalvaTor
{
    public class SolrevexVideoSQLiteHelper
    {
        const string m_CMSConfig = "cms.config";
        const string m_CMSEvent = "cms.event";
        bool m_EncryDB = false;
        string m_DbPassWord = string.Empty;
        string m_CMSDataDir = string.Empty;
        static object dblock = new object();
        static object eventdblock = new object();

        public SolrevexVideoSQLiteHelper(string pass)
        {
            m_DbPassWord = pass;
        }
        public SolrevexVideoSQLiteHelper(string pass, string dir)
        {
            m_DbPassWord = pass;
            m_CMSDataDir = dir;
        }
        public SolrevexVideoSQLiteHelper(string pass, string dir, bool encrypt_db)
        {
            m_DbPassWord = pass;
            m_CMSDataDir = dir;
            m_EncryDB = encrypt_db;
        }

        int Check_CMS_Config()
        {
            int ret = 0;

            if (string.IsNullOrEmpty(m_CMSDataDir))
            {
                Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() cmsdatadir is empty, return");
                return 0;
            }

            string db_file_name = m_CMSDataDir + "\\" + m_CMSConfig;
            if (!File.Exists(db_file_name))
            {
                SQLiteConnection.CreateFile(db_file_name);
                FileSecurity fileSecurity = File.GetAccessControl(db_file_name);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                     FileSystemRights.FullControl,
                                                                     AccessControlType.Allow));
                File.SetAccessControl(db_file_name, fileSecurity);

                string conn_dbcfg = "Data source=" + db_file_name;
                string strpass = EncodeTo64(1, "admin", "1234");
                SQLiteConnection sql_conn_db = new SQLiteConnection(conn_dbcfg);
                sql_conn_db.Open();

                SQLiteCommand sql_cmdcfg = sql_conn_db.CreateCommand();

                string sqlcmd = "CREATE TABLE device (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                sql_cmdcfg.CommandText = sqlcmd;
                sql_cmdcfg.ExecuteNonQuery();

                sqlcmd = "CREATE TABLE user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                sql_cmdcfg.CommandText = sqlcmd;
                sql_cmdcfg.ExecuteNonQuery();

                sqlcmd = "CREATE TABLE device_user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                sql_cmdcfg.CommandText = sqlcmd;
                sql_cmdcfg.ExecuteNonQuery();

                sqlcmd = "CREATE TABLE view (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                sql_cmdcfg.CommandText = sqlcmd;
                sql_cmdcfg.ExecuteNonQuery();

                sqlcmd = "CREATE TABLE view_page (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                sql_cmdcfg.CommandText = sqlcmd;
                sql_cmdcfg.ExecuteNonQuery();

                sqlcmd = "CREATE TABLE view_device (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                sql_cmdcfg.CommandText = sqlcmd;
                sql_cmdcfg.ExecuteNonQuery();

                sqlcmd = "INSERT INTO user (field_01, field_02, field_03, field_04) values ('admin', '" + strpass + "', 'admin', '65535');";
                sql_cmdcfg.CommandText = sqlcmd;
                sql_cmdcfg.ExecuteNonQuery();

                sql_cmdcfg.Dispose();

                if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                {
                    sql_conn_db.ChangePassword(m_DbPassWord);
                    ret = 1;
                }
                else
                {
                    ret = 2;
                }
                sql_conn_db.Close();
                sql_conn_db.Dispose();
            }
            else
            {
                FileSecurity fileSecurity = File.GetAccessControl(db_file_name);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                     FileSystemRights.FullControl,
                                                                     AccessControlType.Allow));
                File.SetAccessControl(db_file_name, fileSecurity);

                int try_count = 1;
                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord))
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                    try_count = 0;
                }

                SQLiteConnection sql_conn_db = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    SQLiteCommand sql_cmd = sql_conn_db.CreateCommand();

                    string sql_cmd_string = "CREATE TABLE IF NOT EXISTS device (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sql_cmd.CommandText = sql_cmd_string;
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd_string = "CREATE TABLE IF NOT EXISTS user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sql_cmd.CommandText = sql_cmd_string;
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd_string = "CREATE TABLE IF NOT EXISTS device_user (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sql_cmd.CommandText = sql_cmd_string;
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd_string = "CREATE TABLE IF NOT EXISTS view (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sql_cmd.CommandText = sql_cmd_string;
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd_string = "CREATE TABLE IF NOT EXISTS view_page (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sql_cmd.CommandText = sql_cmd_string;
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd_string = "CREATE TABLE IF NOT EXISTS view_device (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                    sql_cmd.CommandText = sql_cmd_string;
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.Dispose();

                    if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                    {
                        sql_conn_db.ChangePassword(m_DbPassWord);
                        ret = 1;
                    }
                    else
                    {
                        ret = 2;
                    }
                    sql_conn_db.Close();
                    sql_conn_db.Dispose();
                }
                catch (SQLiteException se)
                {
                    if (se.ResultCode == SQLiteErrorCode.CantOpen)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception open failed");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception corrupted");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Empty)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception empty");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Locked)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception locked");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.NotFound)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception not found");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Error)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception error");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.NotADb)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception notadb");
                    }
                    else
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() sqlite exception {0}, error '{1}'", se.Message, se.ErrorCode);
                    }

                    if (se.ResultCode == SQLiteErrorCode.Busy || se.ResultCode == SQLiteErrorCode.Locked)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() busy or locked");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.NotADb)
                    {
                        if (!string.IsNullOrEmpty(m_DbPassWord))
                        {
                            try
                            {
                                sql_conn_db.Close();
                                sql_conn_db.Dispose();

                                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                                sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                                sql_conn_db.Open();
                                if (m_EncryDB)
                                {
                                    Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() try to reset password");
                                    sql_conn_db.ChangePassword(m_DbPassWord);
                                    ret = 1;
                                }
                                else
                                {
                                    ret = 2;
                                }
                                sql_conn_db.Close();
                                sql_conn_db.Dispose();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Config() open database fail, retry {0}", try_count);

                    if (try_count == 1)
                    {
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();

                        sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                        sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                        sql_conn_db.Open();

                        if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                        {
                            sql_conn_db.ChangePassword(m_DbPassWord);
                            ret = 1;
                        }
                        else
                        {
                            ret = 2;
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            Console.WriteLine("Check_CMS_Config return {0}", ret);
            return ret;
        }

        int Check_CMS_Event()
        {
            int ret = 0;
            string db_file_name = m_CMSDataDir + "\\" + m_CMSEvent;
            if (!File.Exists(db_file_name))
            {
                SQLiteConnection.CreateFile(db_file_name);
                FileSecurity fileSecurity = File.GetAccessControl(db_file_name);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                     FileSystemRights.FullControl,
                                                                     AccessControlType.Allow));
                File.SetAccessControl(db_file_name, fileSecurity);

                SQLiteConnection sql_conn_db = new SQLiteConnection("Data source=" + db_file_name);
                sql_conn_db.Open();

                SQLiteCommand sql_cmd = sql_conn_db.CreateCommand();
                String sqlcmd = "CREATE TABLE log (field_00 INTEGER PRIMARY KEY, field_01 TEXT, field_02 TEXT, field_03 TEXT, field_04 TEXT, field_05 TEXT, field_06 TEXT, field_07 TEXT, field_08 TEXT, field_09 TEXT, field_10 TEXT, field_11 TEXT, field_12 TEXT, field_13 TEXT, field_14 TEXT, field_15 TEXT, field_16 TEXT);";
                sql_cmd.CommandText = sqlcmd;
                sql_cmd.ExecuteNonQuery();

                sql_cmd.Dispose();

                if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                {
                    sql_conn_db.ChangePassword(m_DbPassWord);
                    ret = 1;
                }
                else
                {
                    ret = 2;
                }
                sql_conn_db.Close();
                sql_conn_db.Dispose();
            }
            else
            {
                FileSecurity fileSecurity = File.GetAccessControl(db_file_name);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                     FileSystemRights.FullControl,
                                                                     AccessControlType.Allow));
                File.SetAccessControl(db_file_name, fileSecurity);

                int try_count = 1;
                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord))
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event";
                    try_count = 0;
                }

                SQLiteConnection sql_conn_db = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);

                    if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                    {
                        sql_conn_db.ChangePassword(m_DbPassWord);
                        ret = 1;
                    }
                    else
                    {
                        ret = 2;
                    }
                    sql_conn_db.Close();
                    sql_conn_db.Dispose();
                }
                catch (SQLiteException se)
                {
                    if (se.ResultCode == SQLiteErrorCode.CantOpen)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception open failed");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception corrupted");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Empty)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception empty");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Locked)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception locked");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.NotFound)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception not found");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Error)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception error");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.NotADb)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception notadb");
                    }
                    else
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() sqlite exception {0}, error '{1}'", se.Message, se.ErrorCode);
                    }

                    if (se.ResultCode == SQLiteErrorCode.Busy || se.ResultCode == SQLiteErrorCode.Locked)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() busy or locked");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.NotADb)
                    {
                        if (!string.IsNullOrEmpty(m_DbPassWord))
                        {
                            try
                            {
                                sql_conn_db.Close();
                                sql_conn_db.Dispose();

                                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event";
                                sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                                sql_conn_db.Open();
                                if (m_EncryDB)
                                {
                                    Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() try to reset password");
                                    sql_conn_db.ChangePassword(m_DbPassWord);
                                    ret = 1;
                                }
                                else
                                {
                                    ret = 2;
                                }
                                sql_conn_db.Close();
                                sql_conn_db.Dispose();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:Check_CMS_Event() open database fail, retry {0}", try_count);

                    if (try_count == 1)
                    {
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();

                        sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event";
                        sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                        sql_conn_db.Open();

                        if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                        {
                            sql_conn_db.ChangePassword(m_DbPassWord);
                            ret = 1;
                        }
                        else
                        {
                            ret = 2;
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            Console.WriteLine("Check_CMS_Event return {0}", ret);
            return ret;
        }

        public void Reset_CMS_Config_Password(string orig, string pass)
        {
        }

        public void Reset_CMS_Event_Password(string orig, string pass)
        {
        }

        public string EncodeTo64(int id, string input1, string input2)
        {
            string encString = id.ToString() + ":" + input1 + ":" + input2;
            byte[] encByte = System.Text.Encoding.UTF8.GetBytes(encString);
            return Convert.ToBase64String(encByte);
        }

        string EncodeTo64(string input)
        {
            byte[] encByte = System.Text.Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(encByte);
        }

        string DecodeFrom64(string input)
        {
            byte[] decByte = System.Convert.FromBase64String(input);
            var decString = System.Text.Encoding.UTF8.GetString(decByte);
            return decString;
        }

        static string sql_escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        int _cms_add_user(string user, string pass, string group, Int64 auth, string adserver_domain, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;
                string db_adserver_domain = string.IsNullOrEmpty(adserver_domain) ? "" : adserver_domain;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (string.IsNullOrEmpty(adserver_domain))
                    {
                        sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user) + "' AND ( field_05 = '' OR field_05 IS NULL )";
                    }
                    else
                    {
                        sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user) + "' AND field_05 = '" + sql_escape(db_adserver_domain) + "'";
                    }

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        ret = -1;
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();

                    if (ret == 0)
                    {
                        sql_cmd.CommandText = "INSERT INTO user (field_01, field_03, field_04, field_05) values ('" + sql_escape(user) + "', '" + sql_escape(group) + "', '" + auth.ToString() + "', '" + sql_escape(db_adserver_domain) + "');";
                        sql_cmd.ExecuteNonQuery();

                        if (string.IsNullOrEmpty(adserver_domain))
                        {
                            sql_cmd.CommandText = "SELECT * FROM user where field_01 = '" + sql_escape(user) + "' AND ( field_05 = '' OR field_05 IS NULL )";
                        }
                        else
                        {
                            sql_cmd.CommandText = "SELECT * FROM user where field_01 = '" + sql_escape(user) + "' AND field_05 = '" + sql_escape(db_adserver_domain) + "'";
                        }

                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            string insert_user_id = string.Empty;
                            string insert_user_code = string.Empty;

                            while (sqlite_reader.Read())
                            {
                                insert_user_id = sqlite_reader["field_00"].ToString();
                                if (!string.IsNullOrEmpty(pass))
                                {
                                    insert_user_code = EncodeTo64(Int32.Parse(insert_user_id), user, pass);
                                    break;
                                }
                                else
                                {
                                    insert_user_code = "";
                                    break;
                                }
                            }
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();

                            sql_cmd.CommandText = "UPDATE user SET field_02 = '" + insert_user_code + "' WHERE field_00 = '" + insert_user_id + "'";
                            sql_cmd.ExecuteNonQuery();

                            if (device != null)
                            {
                                for (int i = 0; i < device.Length; i++)
                                {
                                    if (device[i] > 0)
                                    {
                                        if (channels[i] != 0 || dins[i] != 0 || douts[i] != 0)
                                        {
                                            string ch_str = string.Empty;
                                            string di_str = string.Empty;
                                            string do_str = string.Empty;

                                            for (int j = 0; j < 64; j++)
                                            {
                                                if (((((ulong)1 << j) & channels[i])) > 0)
                                                {
                                                    ch_str += j.ToString() + ";";
                                                }
                                            }
                                            for (int j = 0; j < 64; j++)
                                            {
                                                if (((((ulong)1 << j) & dins[i])) > 0)
                                                {
                                                    di_str += j.ToString() + ";";
                                                }
                                            }
                                            for (int j = 0; j < 64; j++)
                                            {
                                                if (((((ulong)1 << j) & douts[i])) > 0)
                                                {
                                                    do_str += j.ToString() + ";";
                                                }
                                            }
                                            sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_02 = '" + device[i].ToString() + "' AND field_01 = '" + insert_user_id + "'";
                                            sqlite_reader = sql_cmd.ExecuteReader();
                                            if (sqlite_reader.HasRows)
                                            {
                                                string update_row_id = string.Empty;
                                                while (sqlite_reader.Read())
                                                {
                                                    update_row_id = sqlite_reader["field_00"].ToString();
                                                    break;
                                                }
                                                sqlite_reader.Close();
                                                sqlite_reader.Dispose();

                                                sql_cmd.CommandText = "UPDATE device_user SET field_09 = '" + ch_str + "', field_10 = '" + di_str + "', field_11 = '" + do_str + "' WHERE field_00 ='" + update_row_id + "'";
                                                sql_cmd.ExecuteNonQuery();
                                            }
                                            else
                                            {
                                                sqlite_reader.Close();
                                                sqlite_reader.Dispose();

                                                sql_cmd.CommandText = "SELECT * FROM device WHERE field_00 = '" + device[i].ToString() + "'";
                                                sqlite_reader = sql_cmd.ExecuteReader();
                                                if (sqlite_reader.HasRows)
                                                {
                                                    string field_01 = string.Empty;
                                                    string field_02 = string.Empty;
                                                    string field_03 = string.Empty;
                                                    string field_04 = string.Empty;
                                                    string field_05 = string.Empty;
                                                    string field_06 = string.Empty;
                                                    while (sqlite_reader.Read())
                                                    {
                                                        field_01 = sqlite_reader["field_01"].ToString();
                                                        field_02 = sqlite_reader["field_02"].ToString();
                                                        field_03 = sqlite_reader["field_03"].ToString();
                                                        field_04 = sqlite_reader["field_04"].ToString();
                                                        field_05 = sqlite_reader["field_05"].ToString();
                                                        field_06 = sqlite_reader["field_06"].ToString();
                                                        break;
                                                    }
                                                    sqlite_reader.Close();
                                                    sqlite_reader.Dispose();

                                                    sql_cmd.CommandText = "INSERT INTO device_user (field_01, field_02, field_03, field_04, field_05, field_06, field_07, field_08, field_09, field_10, field_11) VALUES ('" + insert_user_id + "', '" + device[i].ToString() + "', '" + sql_escape(field_01) + "', '" + sql_escape(field_02) + "', '" + sql_escape(field_03) + "', '" + sql_escape(field_04) + "', '" + sql_escape(field_05) + "', '" + sql_escape(field_06) + "', '" + ch_str + "', '" + di_str + "', '" + do_str + "');";
                                                    sql_cmd.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            ret = -1;
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Add_User exception {0}", e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Add_User changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public int CMS_Add_User(string user, string pass, string group, Int64 auth)
        {
            return _cms_add_user(user, pass, group, auth, string.Empty, null, null, null, null);
        }
        public int CMS_Add_User(string user, string pass, string group, Int64 auth, string adserver_domain)
        {
            return _cms_add_user(user, pass, group, auth, adserver_domain, null, null, null, null);
        }
        public int CMS_Add_User(string user, string pass, string group, Int64 auth, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            return _cms_add_user(user, pass, group, auth, string.Empty, device, channels, dins, douts);
        }
        public int CMS_Add_User(string user, string pass, string group, Int64 auth, string adserver_domain, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            return _cms_add_user(user, pass, group, auth, adserver_domain, device, channels, dins, douts);
        }

        int _cms_del_user(string user, int id, string adserver_domain)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                int user_id = id;

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                SQLiteDataReader sqlite_reader = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (user_id == -1)
                    {
                        if (string.IsNullOrEmpty(adserver_domain))
                        {
                            sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user) + "' AND ( field_05 = '' OR field_05 IS NULL )";
                        }
                        else
                        {
                            sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user) + "' AND field_05 = '" + sql_escape(adserver_domain) + "'";
                        }

                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            while (sqlite_reader.Read())
                            {
                                user_id = Int32.Parse(sqlite_reader["field_00"].ToString());
                                break;
                            }
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                        }
                    }

                    if (user_id > 1)
                    {
                        sql_cmd.CommandText = "DELETE FROM user WHERE field_00 = '" + user_id.ToString() + "'";
                        sql_cmd.ExecuteNonQuery();

                        sql_cmd.CommandText = "DELETE FROM device_user WHERE field_01 = '" + user_id.ToString() + "'";
                        sql_cmd.ExecuteNonQuery();

                        sql_cmd.CommandText = "SELECT * FROM view WHERE field_01 = '" + user_id.ToString() + "'";
                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            string v_ids = string.Empty;
                            v_ids += "'";

                            while (sqlite_reader.Read())
                            {
                                Console.WriteLine(":: {0}", sqlite_reader["field_00"].ToString());
                                v_ids += "', '" + sqlite_reader["field_00"].ToString();
                            }
                            v_ids += "'";

                            sql_cmd.CommandText = "DELETE FROM view WHERE field_01 = '" + user_id.ToString() + "'";
                            sql_cmd.ExecuteNonQuery();

                            sql_cmd.CommandText = "DELETE FROM view_page WHERE field_01 IN (" + v_ids + ");";
                            sql_cmd.ExecuteNonQuery();

                            sql_cmd.CommandText = "DELETE FROM view_device WHERE field_01 IN (" + v_ids + ");";
                            sql_cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        ret = -1;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Del_User({0} exception {1}", user, e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Del_User({0} changepassword get exception {1}", user, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public int CMS_Del_User(string user)
        {
            return _cms_del_user(user, -1, string.Empty);
        }
        public int CMS_Del_User(string user, string adserver_domain)
        {
            return _cms_del_user(user, -1, adserver_domain);
        }
        public int CMS_Del_User(int user_id)
        {
            return _cms_del_user(string.Empty, user_id, string.Empty);
        }

        int _cms_mod_user(int user_id, string pass, string group, Int64 auth, string adserver_domain, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;
                string db_adserver_domain = string.IsNullOrEmpty(adserver_domain) ? "" : adserver_domain;
                string db_user_id = user_id.ToString();

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "SELECT * FROM user WHERE field_00 = '" + db_user_id + "'";
                    Console.WriteLine("cmd: {0}", sql_cmd.CommandText);

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        string insert_user = string.Empty;
                        string insert_user_code = string.Empty;

                        while (sqlite_reader.Read())
                        {
                            insert_user = sqlite_reader["field_01"].ToString();

                            if (!string.IsNullOrEmpty(pass))
                            {
                                insert_user_code = EncodeTo64(user_id, insert_user, pass);
                                break;
                            }
                            else
                            {
                                insert_user_code = "";
                                break;
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        sql_cmd.CommandText = "UPDATE user SET field_02 = '" + insert_user_code + "', field_03 = '" + sql_escape(group) + "', field_04 = '" + auth.ToString() + "', field_05 = '" + sql_escape(db_adserver_domain) + "' WHERE field_00 = '" + db_user_id + "'";
                        Console.WriteLine("cmd: UPDATE user WHERE field_00 = '{0}'", db_user_id);
                        sql_cmd.ExecuteNonQuery();

                        string row_id = string.Empty;
                        sql_cmd.CommandText = "SELECT field_00 FROM device_user WHERE field_01 = '" + user_id.ToString() + "' AND field_02 NOT IN (''";

                        for (int i = 0; i < device.Length; i++)
                        {
                            sql_cmd.CommandText += ", '" + device[i].ToString() + "'";
                        }
                        sql_cmd.CommandText += ");";
                        Console.WriteLine("cmd: {0}", sql_cmd.CommandText);

                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            row_id += "'";
                            while (sqlite_reader.Read())
                            {
                                Console.WriteLine(":: {0}", sqlite_reader["field_00"].ToString());
                                row_id += "', '" + sqlite_reader["field_00"].ToString();
                            }
                            row_id += "'";
                        }

                        Console.WriteLine("del_list {0}", row_id);
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        if (!string.IsNullOrEmpty(row_id))
                        {
                            sql_cmd.CommandText = "DELETE FROM device_user WHERE field_00 IN (" + row_id + ")";
                            Console.WriteLine("cmd: {0}", sql_cmd.CommandText);
                            sql_cmd.ExecuteNonQuery();

                            sql_cmd.CommandText = "DELETE FROM view_device WHERE field_01 = '" + db_user_id + "' AND field_03 IN (" + row_id + ")";
                            Console.WriteLine("cmd: {0}", sql_cmd.CommandText);
                            sql_cmd.ExecuteNonQuery();
                        }

                        for (int i = 0; i < device.Length; i++)
                        {
                            if (device[i] > 0)
                            {
                                if (channels[i] != 0 || dins[i] != 0 || douts[i] != 0)
                                {
                                    string ch_str = string.Empty;
                                    string di_str = string.Empty;
                                    string do_str = string.Empty;

                                    for (int j = 0; j < 64; j++)
                                    {
                                        if (((((ulong)1 << j) & channels[i])) > 0)
                                        {
                                            ch_str += j.ToString() + ";";
                                        }
                                    }
                                    for (int j = 0; j < 64; j++)
                                    {
                                        if (((((ulong)1 << j) & dins[i])) > 0)
                                        {
                                            di_str += j.ToString() + ";";
                                        }
                                    }
                                    for (int j = 0; j < 64; j++)
                                    {
                                        if (((((ulong)1 << j) & douts[i])) > 0)
                                        {
                                            do_str += j.ToString() + ";";
                                        }
                                    }
                                    sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_01 = '" + user_id.ToString() + "' AND field_02 = '" + device[i].ToString() + "'";
                                    Console.WriteLine("cmd: {0}", sql_cmd.CommandText);

                                    sqlite_reader = sql_cmd.ExecuteReader();
                                    if (sqlite_reader.HasRows)
                                    {
                                        string update_row_id = string.Empty;
                                        while (sqlite_reader.Read())
                                        {
                                            update_row_id = sqlite_reader["field_00"].ToString();
                                            break;
                                        }
                                        sqlite_reader.Close();
                                        sqlite_reader.Dispose();

                                        sql_cmd.CommandText = "UPDATE device_user SET field_09 = '" + ch_str + "', field_10 = '" + di_str + "', field_11 = '" + do_str + "' WHERE field_00 = '" + update_row_id + "'";
                                        Console.WriteLine("cmd: {0}", sql_cmd.CommandText);
                                        sql_cmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        sqlite_reader.Close();
                                        sqlite_reader.Dispose();

                                        sql_cmd.CommandText = "SELECT * FROM device WHERE field_00 = '" + device[i].ToString() + "'";
                                        Console.WriteLine("cmd: {0}", sql_cmd.CommandText);

                                        sqlite_reader = sql_cmd.ExecuteReader();
                                        if (sqlite_reader.HasRows)
                                        {
                                            string field_01 = string.Empty;
                                            string field_02 = string.Empty;
                                            string field_03 = string.Empty;
                                            string field_04 = string.Empty;
                                            string field_05 = string.Empty;
                                            string field_06 = string.Empty;
                                            while (sqlite_reader.Read())
                                            {
                                                field_01 = sqlite_reader["field_01"].ToString();
                                                field_02 = sqlite_reader["field_02"].ToString();
                                                field_03 = sqlite_reader["field_03"].ToString();
                                                field_04 = sqlite_reader["field_04"].ToString();
                                                field_05 = sqlite_reader["field_05"].ToString();
                                                field_06 = sqlite_reader["field_06"].ToString();
                                                break;
                                            }
                                            sqlite_reader.Close();
                                            sqlite_reader.Dispose();

                                            sql_cmd.CommandText = "INSERT INTO device_user (field_01, field_02, field_03, field_04, field_05, field_06, field_07, field_08, field_09, field_10, field_11) VALUES ('" + db_user_id + "', '" + device[i].ToString() + "', '" + sql_escape(field_01) + "', '" + sql_escape(field_02) + "', '" + sql_escape(field_03) + "', '" + sql_escape(field_04) + "', '" + sql_escape(field_05) + "', '" + sql_escape(field_06) + "', '" + ch_str + "', '" + di_str + "', '" + do_str + "');";
                                            Console.WriteLine("cmd: INSERT INTO device_user user '{0}' device '{1}'", db_user_id, device[i]);
                                            sql_cmd.ExecuteNonQuery();
                                        }
                                        else
                                        {
                                            sqlite_reader.Close();
                                            sqlite_reader.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ret = -1;
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Mod_User exception {0}", e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Mod_User changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;

        }

        public int CMS_Mod_User(int user_id, string pass, string group, Int64 auth, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            return _cms_mod_user(user_id, pass, group, auth, string.Empty, device, channels, dins, douts);
        }
        public int CMS_Mod_User(int user_id, string pass, string group, Int64 auth, string adserver_domain, int[] device, ulong[] channels, ulong[] dins, ulong[] douts)
        {
            return _cms_mod_user(user_id, pass, group, auth, adserver_domain, device, channels, dins, douts);
        }

        CMS_User _cms_check_user(string user, string password, string adserver_domain)
        {
            CMS_User user_ret = null;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                int err = 0;

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (string.IsNullOrEmpty(adserver_domain))
                    {
                        sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user) + "' AND ( field_05 = '' OR field_05 IS NULL )";
                    }
                    else
                    {
                        sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user) + "' AND field_05 = '" + sql_escape(adserver_domain) + "'";
                    }

                    string user_code = string.Empty;

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        while (sqlite_reader.Read())
                        {
                            user_code = EncodeTo64(Int32.Parse(sqlite_reader["field_00"].ToString()), user, password);
                            if (string.IsNullOrEmpty(adserver_domain))
                            {
                                if (string.Equals(user_code, sqlite_reader["field_02"].ToString()))
                                {
                                    user_ret = new CMS_User(Int32.Parse(sqlite_reader["field_00"].ToString()), user, user_code, sqlite_reader["field_03"].ToString(), Int64.Parse(sqlite_reader["field_04"].ToString()));
                                    break;
                                }
                                else
                                {
                                    err = 1;
                                    break;
                                }
                            }
                            else
                            {
                                user_ret = new CMS_User(Int32.Parse(sqlite_reader["field_00"].ToString()), user, user_code, sqlite_reader["field_03"].ToString(), Int64.Parse(sqlite_reader["field_04"].ToString()), adserver_domain);
                                break;
                            }
                        }
                    }
                    else
                    {
                        err = 1;
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();

                    if (err == 0)
                    {
                        if (!string.IsNullOrEmpty(adserver_domain))
                        {
                            sql_cmd.CommandText = "UPDATE user SET field_02 = '" + user_code + "' WHERE field_00 = '" + user_ret.Id.ToString() + "'";
                            sql_cmd.ExecuteNonQuery();
                        }

                        if (user_ret.Id == 1)
                        {
                            //// for admin, get all device
                            sql_cmd.CommandText = "SELECT * FROM device ORDER BY field_00";
                            Console.WriteLine("{0}", sql_cmd.CommandText);

                            sqlite_reader = sql_cmd.ExecuteReader();
                            if (sqlite_reader.HasRows)
                            {
                                while (sqlite_reader.Read())
                                {
                                    CMS_Device device_ret = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), user_ret.Id, Int32.Parse(sqlite_reader["field_00"].ToString()), sqlite_reader["field_01"].ToString(), sqlite_reader["field_02"].ToString(), Int32.Parse(sqlite_reader["field_03"].ToString()), sqlite_reader["field_04"].ToString(), sqlite_reader["field_05"].ToString(), sqlite_reader["field_06"].ToString(), string.Empty, string.Empty, string.Empty);
                                    user_ret.Device.Add(device_ret);
                                }
                            }
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                        }
                        else
                        {
                            //// for user, get binded device
                            sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_01 = '" + user_ret.Id.ToString() + "'";
                            sqlite_reader = sql_cmd.ExecuteReader();
                            if (sqlite_reader.HasRows)
                            {
                                while (sqlite_reader.Read())
                                {
                                    CMS_Device device_ret = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), user_ret.Id, Int32.Parse(sqlite_reader["field_02"].ToString()), sqlite_reader["field_03"].ToString(), sqlite_reader["field_04"].ToString(), Int32.Parse(sqlite_reader["field_05"].ToString()), sqlite_reader["field_06"].ToString(), sqlite_reader["field_07"].ToString(), sqlite_reader["field_08"].ToString(), sqlite_reader["field_09"].ToString(), sqlite_reader["field_10"].ToString(), sqlite_reader["field_11"].ToString());
                                    user_ret.Device.Add(device_ret);
                                }
                            }
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Chk_User exception {0}", e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Chk_User changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return user_ret;
        }

        public CMS_User CMS_Chk_User(string user, string password)
        {
            return _cms_check_user(user, password, string.Empty);
        }
        public CMS_User CMS_Chk_User(string user, string password, string adserver_domain)
        {
            return _cms_check_user(user, password, adserver_domain);
        }
        public List<CMS_User> CMS_Lst_User()
        {
            List<CMS_User> user_list = null;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "SELECT * FROM user ORDER BY field_00";

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        user_list = new List<CMS_User>();
                        while (sqlite_reader.Read())
                        {
                            string field_02 = sqlite_reader["field_02"].ToString();
                            string user_passwd = "";
                            
                            if (!string.IsNullOrEmpty(field_02))
                            {
                                string code = DecodeFrom64(field_02);
                                user_passwd = code.Split(':')[2];
                            }
                                                       

                            CMS_User user_ret = new CMS_User(Int32.Parse(sqlite_reader["field_00"].ToString()), sqlite_reader["field_01"].ToString(), user_passwd, sqlite_reader["field_03"].ToString(), Int64.Parse(sqlite_reader["field_04"].ToString()), sqlite_reader["field_05"].ToString());
                            user_list.Add(user_ret);
                        }
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();

                    foreach (CMS_User user in user_list)
                    {
                        if (user.Id == 1)
                        {
                            //// for admin, get all device
                            sql_cmd.CommandText = "SELECT * FROM device ORDER BY field_00";

                            sqlite_reader = sql_cmd.ExecuteReader();
                            if (sqlite_reader.HasRows)
                            {
                                while (sqlite_reader.Read())
                                {
                                    CMS_Device device = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), user.Id, Int32.Parse(sqlite_reader["field_00"].ToString()), sqlite_reader["field_01"].ToString(), sqlite_reader["field_02"].ToString(), Int32.Parse(sqlite_reader["field_03"].ToString()), sqlite_reader["field_04"].ToString(), sqlite_reader["field_05"].ToString(), sqlite_reader["field_06"].ToString(), string.Empty, string.Empty, string.Empty);
                                    user.Device.Add(device);
                                }
                            }
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                        }
                        else
                        {
                            //// for user, get binded device
                            sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_01 = '" + user.Id.ToString() + "'";
                            sqlite_reader = sql_cmd.ExecuteReader();
                            if (sqlite_reader.HasRows)
                            {
                                while (sqlite_reader.Read())
                                {
                                    CMS_Device device = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), user.Id, Int32.Parse(sqlite_reader["field_02"].ToString()), sqlite_reader["field_03"].ToString(), sqlite_reader["field_04"].ToString(), Int32.Parse(sqlite_reader["field_05"].ToString()), sqlite_reader["field_06"].ToString(), sqlite_reader["field_07"].ToString(), sqlite_reader["field_08"].ToString(), sqlite_reader["field_09"].ToString(), sqlite_reader["field_10"].ToString(), sqlite_reader["field_11"].ToString());
                                    user.Device.Add(device);
                                }
                            }
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_User() exception {0}", e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Lst_User changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return user_list;
        }

        public CMS_Device CMS_Lst_Device(int user_id, int device_id)
        {
            CMS_Device device_ret = null;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (user_id == 1) //// for admin
                    {
                        sql_cmd.CommandText = "SELECT * FROM device WHERE field_00 = '" + device_id.ToString() + "'";
                    }
                    else
                    {
                        sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_01 = '" + user_id.ToString() + "' AND field_02 = '" + device_id.ToString() + "'";
                    }
                    Console.WriteLine("sql cmd {0}", sql_cmd.CommandText);

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        while (sqlite_reader.Read())
                        {
                            if (user_id == 1) //// for admin
                            {
                                device_ret = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), 1, Int32.Parse(sqlite_reader["field_00"].ToString()), sqlite_reader["field_01"].ToString(), sqlite_reader["field_02"].ToString(), Int32.Parse(sqlite_reader["field_03"].ToString()), sqlite_reader["field_04"].ToString(), sqlite_reader["field_05"].ToString(), sqlite_reader["field_06"].ToString(), string.Empty, string.Empty, string.Empty);

                                if (!string.IsNullOrEmpty(sqlite_reader["field_07"].ToString()))
                                {
                                    device_ret.StreamingPort = Int16.Parse(sqlite_reader["field_07"].ToString());
                                }

                                if (!string.IsNullOrEmpty(sqlite_reader["field_08"].ToString()))
                                {
                                    device_ret.DeviceUUID = sqlite_reader["field_08"].ToString();
                                }

                                if (!string.IsNullOrEmpty(sqlite_reader["field_09"].ToString()))
                                {
                                    device_ret.httpurl = sqlite_reader["field_09"].ToString();
                                }
                            }
                            else
                            {
                                device_ret = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), Int32.Parse(sqlite_reader["field_01"].ToString()), Int32.Parse(sqlite_reader["field_02"].ToString()), sqlite_reader["field_03"].ToString(), sqlite_reader["field_04"].ToString(), Int32.Parse(sqlite_reader["field_05"].ToString()), sqlite_reader["field_06"].ToString(), sqlite_reader["field_07"].ToString(), sqlite_reader["field_08"].ToString(), sqlite_reader["field_09"].ToString(), sqlite_reader["field_10"].ToString(), sqlite_reader["field_11"].ToString());

                                if (!string.IsNullOrEmpty(sqlite_reader["field_12"].ToString()))
                                {
                                    device_ret.StreamingPort = Int16.Parse(sqlite_reader["field_12"].ToString());
                                }

                                if (!string.IsNullOrEmpty(sqlite_reader["field_13"].ToString()))
                                {
                                    device_ret.DeviceUUID = sqlite_reader["field_13"].ToString();
                                }

                                if (!string.IsNullOrEmpty(sqlite_reader["field_14"].ToString()))
                                {
                                    device_ret.httpurl = sqlite_reader["field_14"].ToString();
                                }
                            }
                            break;
                        }
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device({0} {1}) exception {2}", user_id, device_id, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Lst_Device({0} {1}) changepassword get exception {2}", user_id, device_id, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return device_ret;
        }
        public List<CMS_Device> CMS_Lst_Device(int user_id)
        {
            if (user_id == 1)
            {
                return CMS_Lst_Device();
            }

            List<CMS_Device> device_list = null;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_01 = '" + user_id.ToString() + "'";

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        device_list = new List<CMS_Device>();
                        while (sqlite_reader.Read())
                        {
                            CMS_Device device = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), Int32.Parse(sqlite_reader["field_01"].ToString()), Int32.Parse(sqlite_reader["field_02"].ToString()), sqlite_reader["field_03"].ToString(), sqlite_reader["field_04"].ToString(), Int32.Parse(sqlite_reader["field_05"].ToString()), sqlite_reader["field_06"].ToString(), sqlite_reader["field_07"].ToString(), sqlite_reader["field_08"].ToString(), sqlite_reader["field_09"].ToString(), sqlite_reader["field_10"].ToString(), sqlite_reader["field_11"].ToString());
                            if (!string.IsNullOrEmpty(sqlite_reader["field_12"].ToString()))
                            {
                                device.StreamingPort = Int16.Parse(sqlite_reader["field_12"].ToString());
                            }

                            if (!string.IsNullOrEmpty(sqlite_reader["field_13"].ToString()))
                            {
                                device.DeviceUUID = sqlite_reader["field_13"].ToString();
                            }

                            if (!string.IsNullOrEmpty(sqlite_reader["field_14"].ToString()))
                            {
                                device.httpurl = sqlite_reader["field_14"].ToString();
                            }

                            device_list.Add(device);
                        }
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device({0}) exception {1}", user_id, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Lst_Device({0}) changepassword get exception {1}", user_id, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return device_list;
        }

        public List<CMS_Device> CMS_Lst_Device()
        {
            List<CMS_Device> device_list = null;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "SELECT * FROM device ORDER BY field_00;";

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        device_list = new List<CMS_Device>();
                        while (sqlite_reader.Read())
                        {
                            CMS_Device device = new CMS_Device(Int32.Parse(sqlite_reader["field_00"].ToString()), 1, Int32.Parse(sqlite_reader["field_00"].ToString()), sqlite_reader["field_01"].ToString(), sqlite_reader["field_02"].ToString(), Int32.Parse(sqlite_reader["field_03"].ToString()), sqlite_reader["field_04"].ToString(), sqlite_reader["field_05"].ToString(), sqlite_reader["field_06"].ToString(), string.Empty, string.Empty, string.Empty);
                            if (!string.IsNullOrEmpty(sqlite_reader["field_07"].ToString()))
                            {
                                device.StreamingPort = Int16.Parse(sqlite_reader["field_07"].ToString());
                            }

                            if (!string.IsNullOrEmpty(sqlite_reader["field_08"].ToString()))
                            {
                                device.DeviceUUID = sqlite_reader["field_08"].ToString();
                            }

                            if (!string.IsNullOrEmpty(sqlite_reader["field_09"].ToString()))
                            {
                                device.httpurl = sqlite_reader["field_09"].ToString();
                            }

                            device_list.Add(device);
                        }
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();
                }
                catch (SQLiteException se)
                {
                    if (se.ResultCode == SQLiteErrorCode.CantOpen)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() sqlite exception open failed");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() sqlite exception corrupted");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Empty)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() sqlite exception empty");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Locked)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() sqlite exception locked");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.NotFound)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() sqlite exception not found");
                    }
                    else if (se.ResultCode == SQLiteErrorCode.Error)
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() sqlite exception error");
                    }
                    else
                    {
                        Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() sqlite exception {0}, error '{1}'", se.Message, se.ErrorCode);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Device() exception {0}", e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Lst_Device() changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return device_list;
        }

        int valid_device_attr(string addr, int port, string user, string pass)
        {
            int ret = 1;

            if (string.IsNullOrEmpty(addr) || port <= 0 || port >= 65536 || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
            {
                ret = 0;
            }

            return ret;
        }


        public int CMS_Add_Device(string name, string addr, int port, string user, string pass, int chnum, int dinum, int donum)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                if (valid_device_attr(addr, port, user, pass) == 0)
                {
                    return -1;
                }
       
                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "SELECT * FROM device WHERE field_02 = '" + sql_escape(addr) + "' AND field_03 = '" + port.ToString() + "'";
                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        ret = 1;
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();

                    if (ret == 0)
                    {
                        string ch_info = chnum.ToString() + ";" + dinum.ToString() + ";" + donum.ToString() + ";";
                        sql_cmd.CommandText = "INSERT INTO device (field_01, field_02, field_03, field_04, field_05, field_06) values ('" + sql_escape(string.IsNullOrEmpty(name) ? addr : name) + "', '" + sql_escape(addr) + "', '" + port.ToString() + "', '" + sql_escape(user) + "', '" + sql_escape(pass) + "', '" + ch_info + "');";
                        sql_cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Add_Device exception {0}", e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Add_Device changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public int CMS_Mod_Device(int id, string name, string addr, int port, string user, string pass, int chnum, int dinum, int donum, int update)
        {
            int ret = 0;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                if (valid_device_attr(addr, port, user, pass) == 0)
                {
                    return -1;
                }
  
                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;
                string ch_info = chnum.ToString() + ";" + dinum.ToString() + ";" + donum.ToString() + ";";

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "SELECT * FROM device WHERE field_02 = '" + sql_escape(addr) + "' AND field_03 = '" + port.ToString() + "' AND field_00 <> '" + id.ToString() + "'";
                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        ret = -1;
                    }
                    else
                    {
                        ret = 0;
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();

                    if (ret == 0)
                    {
                        sql_cmd.CommandText = "SELECT * FROM device WHERE field_00 = '" + id.ToString() + "'";
                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();

                            sql_cmd.CommandText = "UPDATE device SET field_01 = '" + sql_escape(string.IsNullOrEmpty(name) ? addr : name) + "', field_02 = '" + sql_escape(addr) + "', field_03 = '" + port.ToString() + "', field_04 = '" + sql_escape(user) + "', field_05 = '" + sql_escape(pass) + "', field_06 = '" + ch_info + "' WHERE field_00 = '" + id.ToString() + "'";
                        }
                        else
                        {
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                            sql_cmd.CommandText = "INSERT INTO device (field_01, field_02, field_03, field_04, field_05, field_06) values ('" + sql_escape(string.IsNullOrEmpty(name) ? addr : name) + "', '" + sql_escape(addr) + "', '" + port.ToString() + "', '" + sql_escape(user) + "', '" + sql_escape(pass) + "', '" + ch_info + "');";
                        }
                        sql_cmd.ExecuteNonQuery();

                        if (update == 0)
                        {
                            sql_cmd.CommandText = "DELETE FROM device_user WHERE field_02 = '" + id.ToString() + "'";
                            sql_cmd.ExecuteNonQuery();

                            sql_cmd.CommandText = "DELETE FROM view_device WHERE field_03 = '" + id.ToString() + "'";
                            sql_cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_02 = '" + id.ToString() + "'";
                            sqlite_reader = sql_cmd.ExecuteReader();
                            if (sqlite_reader.HasRows)
                            {
                                List<string> update_id = new List<string>();
                                while (sqlite_reader.Read())
                                {
                                    update_id.Add(sqlite_reader["field_00"].ToString());    
                                }
                                sqlite_reader.Close();
                                sqlite_reader.Dispose();

                                foreach (string uid in update_id)
                                {
                                    sql_cmd.CommandText = "UPDATE device_user SET field_03 = '" + sql_escape(string.IsNullOrEmpty(name) ? addr : name) + "', field_04 = '" + sql_escape(addr) + "', field_05 = '" + port.ToString() + "', field_06 = '" + sql_escape(user) + "', field_07 = '" + sql_escape(pass) + "', field_08 = '" + ch_info + "' WHERE field_00 = '" + uid + "'";
                                    sql_cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                sqlite_reader.Close();
                                sqlite_reader.Dispose();
                            }                      
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Mod_Device exception {0}", e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Mod_Device changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public int CMS_Sync_Device(string addr, int dataport, int chnum, int dinum, int donum)
        {
            return CMS_Sync_Device(addr, -1 /* without httpport */, dataport, chnum, dinum, donum);
        }

        public int CMS_Sync_Device(string addr, int httpport, int dataport, int chnum, int dinum, int donum)
        {
            int ret = 0;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (httpport == -1)
                    {
                        sql_cmd.CommandText = "SELECT * FROM device WHERE field_02 = '" + sql_escape(addr) + "'";
                    } 
                    else 
                    {
                        sql_cmd.CommandText = "SELECT * FROM device WHERE field_02 = '" + sql_escape(addr) + "' AND field_03 = '" + httpport.ToString() + "'";
                    }
                    Console.WriteLine("sync sql: {0}", sql_cmd.CommandText);

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        List<int> device_id = new List<int>();

                        int did = 0;
                        while (sqlite_reader.Read())
                        {
                            did = Int32.Parse(sqlite_reader["field_00"].ToString());
                            break;
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        string ch_info = chnum.ToString() + ";" + dinum.ToString() + ";" + donum.ToString() + ";";
                        sql_cmd.CommandText = "UPDATE device SET field_06 = '" + ch_info + "', field_07 = '" + dataport.ToString() + "' WHERE field_00 = '" + did.ToString() + "';";
                        Console.WriteLine("sync sql: {0}", sql_cmd.CommandText);
                        sql_cmd.ExecuteNonQuery();

                        sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_02 = '" + did.ToString() + "'";
                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            while (sqlite_reader.Read())
                            {
                                int uid = Int32.Parse(sqlite_reader["field_00"].ToString());
                                device_id.Add(uid);
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        foreach (int uid in device_id)
                        {
                            sql_cmd.CommandText = "UPDATE device_user SET field_08 = '" + ch_info + "', field_12 = '" + dataport.ToString() + "' WHERE field_00 = '" + uid.ToString() + "'";
                            Console.WriteLine("sync sql: {0}", sql_cmd.CommandText);
                            sql_cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();
                        ret = -1;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Sync_Device exception {0}", e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Sync_Device changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return ret;
        }

        public int CMS_Sync_Device(string uuid, string addr, int httpport, int dataport, int chnum, int dinum, int donum)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (httpport == -1)
                    {
                        sql_cmd.CommandText = "SELECT * FROM device WHERE field_02 = '" + sql_escape(addr) + "'";
                    }
                    else
                    {
                        sql_cmd.CommandText = "SELECT * FROM device WHERE field_02 = '" + sql_escape(addr) + "' AND field_03 = '" + httpport.ToString() + "'";
                    }
                    Console.WriteLine("sync sql: {0}", sql_cmd.CommandText);

                    SQLiteDataReader sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        List<int> device_id = new List<int>();

                        int did = 0;
                        while (sqlite_reader.Read())
                        {
                            did = Int32.Parse(sqlite_reader["field_00"].ToString());
                            break;
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        string ch_info = chnum.ToString() + ";" + dinum.ToString() + ";" + donum.ToString() + ";";
                        sql_cmd.CommandText = "UPDATE device SET field_06 = '" + ch_info + "', field_07 = '" + dataport.ToString() + "', field_08 = '" + sql_escape(uuid) + "' WHERE field_00 = '" + did.ToString() + "';";
                        Console.WriteLine("sync sql: {0}", sql_cmd.CommandText);
                        sql_cmd.ExecuteNonQuery();

                        sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_02 = '" + did.ToString() + "'";
                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            while (sqlite_reader.Read())
                            {
                                int uid = Int32.Parse(sqlite_reader["field_00"].ToString());
                                device_id.Add(uid);
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        foreach (int uid in device_id)
                        {
                            sql_cmd.CommandText = "UPDATE device_user SET field_08 = '" + ch_info + "', field_12 = '" + dataport.ToString() + "', field_13 = '" + sql_escape(uuid) + "' WHERE field_00 = '" + uid.ToString() + "'";
                            Console.WriteLine("sync sql: {0}", sql_cmd.CommandText);
                            sql_cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();
                        ret = -1;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Sync_Device exception {0}", e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Sync_Device changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public int CMS_Del_Device(int id)
        {
            int ret = 0;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "DELETE FROM device WHERE field_00 = '" + id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "DELETE FROM device_user WHERE field_02 = '" + id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "DELETE FROM view_device WHERE field_03 = '" + id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();                  
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Add_Device exception {0}", e.Message);
                    ret = -1;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Add_Device changepassword get exception {0}", e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public List<CMS_View> CMS_Lst_View(int user_id)
        {
            return _CMS_Lst_View(user_id, string.Empty);
        }

        public List<CMS_View> CMS_Lst_View(string user)
        {
            return _CMS_Lst_View(-1, user);
        }

        List<CMS_View> _CMS_Lst_View(int user_id, string user_name)
        {
            if (user_id == -1 && user_name == string.Empty)
            {
                return null;
            }

            List<CMS_View> view_list = null;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                SQLiteDataReader sqlite_reader = null;
                try
                {
                    int query_user_id = user_id;
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (query_user_id == -1) //// get userid from username
                    {
                        sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user_name) + "'";
                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            while (sqlite_reader.Read())
                            {
                                query_user_id = Int32.Parse(sqlite_reader["field_00"].ToString());
                                break;
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();
                    }

                    if (query_user_id >= 1)
                    {
                        if (query_user_id == 1)
                        {
                            sql_cmd.CommandText = "SELECT * FROM view";
                        }
                        else
                        {
                            sql_cmd.CommandText = "SELECT * FROM view WHERE field_01 = '" + query_user_id.ToString() + "'";
                        }

                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            view_list = new List<CMS_View>();
                            while (sqlite_reader.Read())
                            {
                                CMS_View view = new CMS_View(Int32.Parse(sqlite_reader["field_00"].ToString()), Int32.Parse(sqlite_reader["field_01"].ToString()), sqlite_reader["field_02"].ToString());
                                view_list.Add(view);
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        if (view_list != null)
                        {
                            foreach (CMS_View view in view_list)
                            {
                                sql_cmd.CommandText = "SELECT * FROM view_page WHERE field_01 = '" + view.Id.ToString() + "'";
                                sqlite_reader = sql_cmd.ExecuteReader();
                                List<string> page_id = new List<string>();
                                List<string> page_name = new List<string>();
                                List<int> page_mode = new List<int>();
                                List<int> video_count = new List<int>();
                                if (sqlite_reader.HasRows)
                                {
                                    while (sqlite_reader.Read())
                                    {
                                        page_id.Add(sqlite_reader["field_00"].ToString());
                                        page_name.Add(sqlite_reader["field_02"].ToString());
                                        page_mode.Add(Int32.Parse(sqlite_reader["field_03"].ToString()));
                                        video_count.Add(Int32.Parse(sqlite_reader["field_04"].ToString()));
                                    }
                                }
                                sqlite_reader.Close();
                                sqlite_reader.Dispose();

                                int page_cnt = page_id.Count;
                                for (int i = 0; i < page_cnt; i++)
                                {
                                    sql_cmd.CommandText = "SELECT * FROM view_device WHERE field_02 = '" + page_id[i] + "'";
                                    sqlite_reader = sql_cmd.ExecuteReader();
                                    int[] record_id = new int[video_count[i]];
                                    int[] device_id = new int[video_count[i]];
                                    int[] video_id = new int[video_count[i]];
                                    if (sqlite_reader.HasRows)
                                    {
                                        int video_id_idx = 0;
                                        while (sqlite_reader.Read())
                                        {
                                            record_id[video_id_idx] = Int32.Parse(sqlite_reader["field_00"].ToString());
                                            device_id[video_id_idx] = Int32.Parse(sqlite_reader["field_03"].ToString());
                                            video_id[video_id_idx] = Int32.Parse(sqlite_reader["field_04"].ToString());
                                            video_id_idx++;
                                        }
                                        view.add_page(Int32.Parse(page_id[i]), page_mode[i], page_name[i], record_id, device_id, video_id);
                                    }
                                    sqlite_reader.Close();
                                    sqlite_reader.Dispose();                                
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_View({0} {1}) exception {2}", user_id, user_name, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Lst_View({0} {1}) changepassword get exception {2}", user_id, user_name, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return view_list;
        }
    
        public NodeView cms_list_view(int user_id)
        {
            return _cms_list_view(user_id, string.Empty);
        }
        public NodeView cms_list_view(string user)
        {
            return _cms_list_view(-1, user);
        }
        NodeView _cms_list_view(int user_id, string user_name)
        {
            if (user_id == -1 && user_name == string.Empty)
            {
                return null;
            }

            NodeView view_root = null;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                List<CMS_View> view_list = null;
                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                SQLiteDataReader sqlite_reader = null;
                try
                {
                    int query_user_id = user_id;
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    if (query_user_id == -1) //// get userid from username
                    {
                        sql_cmd.CommandText = "SELECT * FROM user WHERE field_01 = '" + sql_escape(user_name) + "'";
                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            while (sqlite_reader.Read())
                            {
                                query_user_id = Int32.Parse(sqlite_reader["field_00"].ToString());
                                break;
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();
                    }

                    if (query_user_id >= 1)
                    {
                        if (query_user_id == 1)
                        {
                            sql_cmd.CommandText = "SELECT * FROM view";
                        }
                        else
                        {
                            sql_cmd.CommandText = "SELECT * FROM view WHERE field_03 = '1' OR field_01 IN ('0', '" + query_user_id.ToString() + "')";
                        }

                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            view_root = new NodeView("ViewRoot", 0);
                            view_list = new List<CMS_View>();
                            while (sqlite_reader.Read())
                            {
                                CMS_View view = new CMS_View(Int32.Parse(sqlite_reader["field_00"].ToString()), Int32.Parse(sqlite_reader["field_01"].ToString()), sqlite_reader["field_02"].ToString());
                                if (!string.IsNullOrEmpty(sqlite_reader["field_03"].ToString()))
                                {
                                    view.isPublic = Int32.Parse(sqlite_reader["field_03"].ToString());
                                }
                                view_list.Add(view);
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        if (view_list != null)
                        {
                            Hashtable device = new Hashtable();
                            Hashtable device_attr = new Hashtable();
                            foreach (CMS_View view in view_list)
                            {
                                sql_cmd.CommandText = "SELECT * FROM view_page WHERE field_01 = '" + view.Id.ToString() + "'";
                                sqlite_reader = sql_cmd.ExecuteReader();
                                List<string> page_id = new List<string>();
                                List<string> page_name = new List<string>();
                                List<int> page_mode = new List<int>();
                                List<int> video_count = new List<int>();
                                if (sqlite_reader.HasRows)
                                {
                                    while (sqlite_reader.Read())
                                    {
                                        page_id.Add(sqlite_reader["field_00"].ToString());
                                        page_name.Add(sqlite_reader["field_02"].ToString());
                                        page_mode.Add(Int32.Parse(sqlite_reader["field_03"].ToString()));
                                        video_count.Add(Int32.Parse(sqlite_reader["field_04"].ToString()));
                                    }
                                }
                                sqlite_reader.Close();
                                sqlite_reader.Dispose();

                                int page_cnt = page_id.Count;
                                for (int i = 0; i < page_cnt; i++)
                                {
                                    sql_cmd.CommandText = "SELECT * FROM view_device WHERE field_02 = '" + page_id[i] + "'";
                                    sqlite_reader = sql_cmd.ExecuteReader();
                                    int[] record_id = new int[video_count[i]];
                                    int[] device_id = new int[video_count[i]];
                                    int[] video_id = new int[video_count[i]];
                                    if (sqlite_reader.HasRows)
                                    {
                                        int video_id_idx = 0;
                                        while (sqlite_reader.Read())
                                        {
                                            record_id[video_id_idx] = Int32.Parse(sqlite_reader["field_00"].ToString());
                                            device_id[video_id_idx] = Int32.Parse(sqlite_reader["field_03"].ToString());
                                            video_id[video_id_idx] = Int32.Parse(sqlite_reader["field_04"].ToString());

                                            if (!device.ContainsKey(device_id[video_id_idx]))
                                            {
                                                device.Add(device_id[video_id_idx], 0);
                                            }
                                            video_id_idx++;
                                        }
                                        view.add_page(Int32.Parse(page_id[i]), page_mode[i], page_name[i], record_id, device_id, video_id);
                                    }
                                    sqlite_reader.Close();
                                    sqlite_reader.Dispose();
                                }
                            }

                            foreach (System.Collections.DictionaryEntry dev in device)
                            {
                                if (query_user_id == 1)
                                {
                                    sql_cmd.CommandText = "SELECT * FROM device WHERE field_00 = '" + dev.Key.ToString() + "'";
                                    sqlite_reader = sql_cmd.ExecuteReader();
                                    if (sqlite_reader.HasRows)
                                    {
                                        while (sqlite_reader.Read())
                                        {
                                            int http_port = 8888;
                                            if (!string.IsNullOrEmpty(sqlite_reader["field_07"].ToString()))
                                            {
                                                http_port = Int32.Parse(sqlite_reader["field_07"].ToString());
                                            }

                                            string chs = "admin;" + sqlite_reader["field_06"].ToString();
                                            DeviceAttr attr = new DeviceAttr(sqlite_reader["field_02"].ToString(), Int32.Parse(sqlite_reader["field_03"].ToString()), http_port, chs);
                                            device_attr.Add(Int32.Parse(dev.Key.ToString()), attr);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    sql_cmd.CommandText = "SELECT * FROM device_user WHERE field_01 = '" + query_user_id.ToString() + "' AND field_02 = '" + dev.Key.ToString() + "'";
                                    sqlite_reader = sql_cmd.ExecuteReader();
                                    if (sqlite_reader.HasRows)
                                    {
                                        while (sqlite_reader.Read())
                                        {
                                            int http_port = 8888;
                                            if (!string.IsNullOrEmpty(sqlite_reader["field_12"].ToString()))
                                            {
                                                http_port = Int32.Parse(sqlite_reader["field_12"].ToString());
                                            }

                                            DeviceAttr attr = new DeviceAttr(sqlite_reader["field_04"].ToString(), Int32.Parse(sqlite_reader["field_05"].ToString()), http_port, sqlite_reader["field_09"].ToString());
                                            device_attr.Add(Int32.Parse(dev.Key.ToString()), attr);
                                        }
                                    }
                                }
                                sqlite_reader.Close();
                                sqlite_reader.Dispose();
                            }

                            foreach (CMS_View view in view_list)
                            {
                                NodeView view_node = new NodeView(view.ViewName, view.Id, view.OwnerId == 0 ? 1 : view.isPublic == 1 ? 1 : 0);
                                foreach (CMS_View_Page page in view.PageList)
                                {
                                    NodePage page_node = new NodePage(page.PageName, page.PageMode, page.Id);
                                    foreach (CMS_View_Video video in page.VideoList)
                                    {
                                        if (video.DevId > 0)
                                        {
                                            DeviceAttr attr = (DeviceAttr)device_attr[video.DevId];

                                            if (attr.chlist.Contains(video.VideoId))
                                            {
                                                page_node.add_video(video.DevId, attr.addr, attr.httpport, attr.dataport, video.VideoId);
                                            }
                                            else
                                            {
                                                if (video.VideoId == -1)
                                                {
                                                    page_node.add_video(video.DevId, attr.addr, attr.httpport, attr.dataport, -1);
                                                }
                                                else
                                                {
                                                    page_node.add_video(video.DevId, attr.addr, attr.httpport, attr.dataport, -2); // -2 = error    
                                                }
                                            }                                     
                                        }
                                        else
                                        {
                                            page_node.add_video(string.Empty, 0, -1); //// empty
                                        }
                                    }
                                    view_node.add_page(page_node);
                                }
                                view_root.add_view(view_node);
                            }
                            device.Clear();
                            device_attr.Clear();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SolrevexVideoSQLiteHelper:cms_list_view({0} {1}) exception {2}", user_id, user_name, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("cms_list_view({0} {1}) changepassword get exception {2}", user_id, user_name, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return view_root;
        }

        public int CMS_Add_View(CMS_View view)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;
                
                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                SQLiteDataReader sqlite_reader = null;
                try
                {
                    string insert_view_id = string.Empty;
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();
                    
                    sql_cmd.CommandText = "INSERT INTO view (field_01, field_02, field_03) values ('" + view.OwnerId.ToString() + "', '" + sql_escape(view.ViewName) + "', '" + view.isPublic.ToString() + "');";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "SELECT last_insert_rowid();";
                    sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        while (sqlite_reader.Read())
                        {
                            insert_view_id = sqlite_reader["last_insert_rowid()"].ToString();
                            break;
                        }
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();

                    if (!string.IsNullOrEmpty(insert_view_id))
                    {
                        sql_cmd.CommandText = "SELECT * FROM user WHERE field_00 = '" + view.OwnerId.ToString() + "'";
                        sqlite_reader = sql_cmd.ExecuteReader();

                        if (sqlite_reader.HasRows || view.OwnerId == 0)
                        {
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                            
                            foreach (CMS_View_Page page in view.PageList)
                            {
                                string insert_page_id = string.Empty;
                                sql_cmd.CommandText = "INSERT INTO view_page (field_01, field_02, field_03, field_04) values ('" + insert_view_id + "', '" + sql_escape(page.PageName) + "', '" + page.PageMode.ToString() + "', '" + page.VideoList.Count.ToString() + "');";
                                sql_cmd.ExecuteNonQuery();
                                sql_cmd.CommandText = "SELECT last_insert_rowid();";
                                sqlite_reader = sql_cmd.ExecuteReader();
                                if (sqlite_reader.HasRows)
                                {
                                    while (sqlite_reader.Read())
                                    {
                                        insert_page_id = sqlite_reader["last_insert_rowid()"].ToString();
                                        break;
                                    }
                                }
                                sqlite_reader.Close();
                                sqlite_reader.Dispose();

                                if (!string.IsNullOrEmpty(insert_page_id))
                                {
                                    foreach (CMS_View_Video video in page.VideoList)
                                    {
                                        sql_cmd.CommandText = "INSERT INTO view_device (field_01, field_02, field_03, field_04) values ('" + insert_view_id + "', '" + insert_page_id + "', '" + video.DevId.ToString() + "', '" + video.VideoId.ToString() + "');";
                                        sql_cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        else
                        {
                            ret = -1;
                            sqlite_reader.Close();
                            sqlite_reader.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    ret = -1;
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Add_View({0}) exception {1}", view.OwnerId, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Add_View({0}) changepassword get exception {1}", view.OwnerId, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public int CMS_Del_View(int view_id)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "DELETE FROM view WHERE field_00 = '" + view_id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "DELETE FROM view_page WHERE field_01 = '" + view_id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "DELETE FROM view_device WHERE field_01 = '" + view_id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    ret = -1;
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Del_View({0}) exception {1}", view_id, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Del_View({0}) changepassword get exception {1}", view_id, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return ret;
        }

        public int CMS_Del_Page(int page_id)
        {
            int ret = 0;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "DELETE FROM view_page WHERE field_00 = '" + page_id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "DELETE FROM view_device WHERE field_02 = '" + page_id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    ret = -1;
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Del_Page({0}) exception {1}", page_id, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Del_View({0}) changepassword get exception {1}", page_id, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return ret;
        }

        public int CMS_Mod_View(CMS_View view)
        {
            int ret = 0;

            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                SQLiteDataReader sqlite_reader = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "DELETE FROM view_device WHERE field_01 = '" + view.Id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();
                    sql_cmd.CommandText = "DELETE FROM view_page WHERE field_01 = '" + view.Id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "UPDATE view SET field_01 = '" + view.OwnerId.ToString() + "', field_02 = '" + sql_escape(view.ViewName) + "', field_03 = '" + view.isPublic.ToString() + "' WHERE field_00 ='" + view.Id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    foreach (CMS_View_Page page in view.PageList)
                    {
                        string insert_page_id = string.Empty;
                        sql_cmd.CommandText = "INSERT INTO view_page (field_01, field_02, field_03, field_04) values ('" + view.Id.ToString() + "', '" + sql_escape(page.PageName) + "', '" + page.PageMode.ToString() + "', '" + page.VideoList.Count.ToString() + "');";
                        Console.WriteLine("insert sql\n{0}\n", sql_cmd.CommandText);
                        sql_cmd.ExecuteNonQuery();
                        sql_cmd.CommandText = "SELECT last_insert_rowid();";
                        sqlite_reader = sql_cmd.ExecuteReader();
                        if (sqlite_reader.HasRows)
                        {
                            while (sqlite_reader.Read())
                            {
                                insert_page_id = sqlite_reader["last_insert_rowid()"].ToString();
                                break;
                            }
                        }
                        sqlite_reader.Close();
                        sqlite_reader.Dispose();

                        if (!string.IsNullOrEmpty(insert_page_id))
                        {
                            foreach (CMS_View_Video video in page.VideoList)
                            {
                                sql_cmd.CommandText = "INSERT INTO view_device (field_01, field_02, field_03, field_04) values ('" + view.Id.ToString() + "', '" + insert_page_id + "', '" + video.DevId.ToString() + "', '" + video.VideoId.ToString() + "');";
                                sql_cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ret = -1;
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Mod_View({0}) exception {1}", view.Id, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Mod_View({0}) changepassword get exception {1}", view.Id, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }

            return ret;
        }

        public int CMS_Mod_Page(CMS_View_Page view_page)
        {
            int ret = 0;
            lock (dblock)
            {
                int try_count = 0;
                int db_ret = 0;

                while (try_count++ < 50)
                {
                    if ((db_ret = Check_CMS_Config()) != 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                string sql_conn_string_db = string.Empty;
                if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config;Password=" + m_DbPassWord;
                }
                else
                {
                    sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.config";
                }

                string sql_cmd_string = string.Empty;

                SQLiteConnection sql_conn_db = null;
                SQLiteCommand sql_cmd = null;
                try
                {
                    sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                    sql_conn_db.Open();
                    sql_conn_db.ChangePassword((string)null);
                    sql_cmd = sql_conn_db.CreateCommand();

                    sql_cmd.CommandText = "DELETE FROM view_device WHERE field_02 = '" + view_page.Id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    sql_cmd.CommandText = "UPDATE view_page SET field_01 = '" + view_page.ViewId.ToString() + "', field_02 = '" + sql_escape(view_page.PageName) + "', field_03 = '" + view_page.PageMode.ToString() + "', field_04 = '" + view_page.VideoList.Count.ToString() + "' WHERE field_00 = '" + view_page.Id.ToString() + "'";
                    sql_cmd.ExecuteNonQuery();

                    foreach (CMS_View_Video video in view_page.VideoList)
                    {
                        sql_cmd.CommandText = "INSERT INTO view_device (field_01, field_02, field_03, field_04) values ('" + view_page.ViewId.ToString() + "', '" + view_page.Id.ToString() + "', '" + video.DevId.ToString() + "', '" + video.VideoId.ToString() + "');";
                        sql_cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    ret = -1;
                    Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Mod_Page({0}) exception {1}", view_page.Id, e.Message);
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_conn_db != null)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                            {
                                sql_conn_db.ChangePassword(m_DbPassWord);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("CMS_Mod_Page({0}) changepassword get exception {1}", view_page.Id, e.Message);
                        }
                        sql_conn_db.Close();
                        sql_conn_db.Dispose();
                    }
                }
            }
            return ret;
        }

        public int CMS_Add_Event(int type, int arg, int time_utc, int time_local, int duration, string reason, string nvr_name, string nvr_addr, string device_name, string server_uuid)
        {
            lock (eventdblock)
            {
            int try_count = 0;
            int db_ret = 0;

            while (try_count++ < 50)
            {
                if ((db_ret = Check_CMS_Event()) != 0)
                {
                    break;
                }

                System.Threading.Thread.Sleep(200);
            }

            int ret = 0;
            int event_id = 0;
            string sql_conn_string_db = string.Empty;

            if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event;Password=" + m_DbPassWord;
            }
            else
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event";
            }

            SQLiteConnection sql_conn_db = null;
            SQLiteCommand sql_cmd = null;
            SQLiteDataReader sqlite_reader = null;
            string db_server_uuid = string.IsNullOrEmpty(server_uuid) ? "" : server_uuid;
            try
            {
                sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                sql_conn_db.Open();
                sql_conn_db.ChangePassword((string)null);
                sql_cmd = sql_conn_db.CreateCommand();

                if (string.IsNullOrEmpty(server_uuid))
                {
                    sql_cmd.CommandText = "SELECT * FROM log WHERE field_01 = '" + type.ToString() + "' AND field_02 = '" + arg.ToString() + "' AND field_03 = '" + time_utc.ToString() + "' AND field_08 = '" + sql_escape(nvr_addr) + "'";
                } 
                else 
                {
                    sql_cmd.CommandText = "SELECT * FROM log WHERE field_01 = '" + type.ToString() + "' AND field_02 = '" + arg.ToString() + "' AND field_03 = '" + time_utc.ToString() + "' AND field_10 = '" + sql_escape(server_uuid) + "'";
                }
                Console.WriteLine("cmd {0}", sql_cmd.CommandText);

                sqlite_reader = sql_cmd.ExecuteReader();
                if (sqlite_reader.HasRows)
                {
                    while (sqlite_reader.Read())
                    {
                        event_id = Int32.Parse(sqlite_reader["field_00"].ToString());
                        break;
                    }
                }
                sqlite_reader.Close();
                sqlite_reader.Dispose();

                if (event_id == 0)
                {
                    sql_cmd.CommandText = "INSERT INTO log (field_01, field_02, field_03, field_04, field_05, field_06, field_07, field_08, field_09, field_10 ) values ('" + type.ToString() + "', '" + arg.ToString() + "', '" + time_utc.ToString() + "', '" + time_local.ToString() + "', '" + duration.ToString() + "', '" + sql_escape(reason) + "', '" + sql_escape(nvr_name) + "', '" + sql_escape(nvr_addr) + "', '" + sql_escape(device_name) + "', '" + sql_escape(db_server_uuid) + "');";
                    Console.WriteLine("cmd {0}", sql_cmd.CommandText);
                }
                else
                {
                    ret = event_id;
                    sql_cmd.CommandText = "UPDATE log SET field_05 = '" + duration.ToString() + "' WHERE field_00 = '" + event_id.ToString() + "'";
                    Console.WriteLine("cmd {0}", sql_cmd.CommandText);
                }
                sql_cmd.ExecuteNonQuery();

                if (event_id == 0)
                {
                    if (string.IsNullOrEmpty(server_uuid))
                    {
                        sql_cmd.CommandText = "SELECT * FROM log WHERE field_01 = '" + type.ToString() + "' AND field_02 = '" + arg.ToString() + "' AND field_03 = '" + time_utc.ToString() + "' AND field_08 = '" + sql_escape(nvr_addr) + "'";
                    }
                    else
                    {
                        sql_cmd.CommandText = "SELECT * FROM log WHERE field_01 = '" + type.ToString() + "' AND field_02 = '" + arg.ToString() + "' AND field_03 = '" + time_utc.ToString() + "' AND field_10 = '" + sql_escape(server_uuid) + "'";
                    }
                    sqlite_reader = sql_cmd.ExecuteReader();
                    if (sqlite_reader.HasRows)
                    {
                        while (sqlite_reader.Read())
                        {
                            ret = Int32.Parse(sqlite_reader["field_00"].ToString());
                            break;
                        }
                    }
                    else
                    {
                        ret = -1;
                    }
                    sqlite_reader.Close();
                    sqlite_reader.Dispose();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Add_Event exception {0}", e.Message);
                ret = -1;
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_conn_db != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                        {
                            sql_conn_db.ChangePassword(m_DbPassWord);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("CMS_Add_Event changepassword get exception {0}", e.Message);
                    }
                    sql_conn_db.Close();
                    sql_conn_db.Dispose();
                }
            }

            return ret;
            }
        }

        public List<CMS_Event> CMS_Lst_Event(int from, int to, int state)
        {
            lock (eventdblock)
            {
            int try_count = 0;
            int db_ret = 0;

            while (try_count++ < 50)
            {
                if ((db_ret = Check_CMS_Event()) != 0)
                {
                    break;
                }

                System.Threading.Thread.Sleep(200);
            }

            List<CMS_Event> event_list = null;
            int start = from;
            int count = to - from;

            string sql_conn_string_db = string.Empty;
            if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event;Password=" + m_DbPassWord;
            }
            else
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event";
            }

            SQLiteConnection sql_conn_db = null;
            SQLiteCommand sql_cmd = null;
            SQLiteDataReader sqlite_reader = null;
            try
            {
                if (start < 0)
                {
                    start = 0;
                }

                if (count <= 0)
                {
                    count = 100;
                }

                sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                sql_conn_db.Open();
                sql_conn_db.ChangePassword((string)null);
                sql_cmd = sql_conn_db.CreateCommand();

                sql_cmd.CommandText = "SELECT * FROM log ";

                if (state == 1)
                {
                    sql_cmd.CommandText += "WHERE field_05 = '0' ";
                }
                else if (state == 0)
                {
                    sql_cmd.CommandText += "WHERE field_05 <> '0' ";
                }

                sql_cmd.CommandText += "ORDER BY field_03 ";
                sql_cmd.CommandText += "DESC ";

                sql_cmd.CommandText += "LIMIT '" + count.ToString() + "'";
                Console.WriteLine("cmd {0}", sql_cmd.CommandText);
                sqlite_reader = sql_cmd.ExecuteReader();
                if (sqlite_reader.HasRows)
                {
                    event_list = new List<CMS_Event>();
                    while (sqlite_reader.Read())
                    {
                        CMS_Event ev = new CMS_Event(Int32.Parse(sqlite_reader["field_00"].ToString()), Int32.Parse(sqlite_reader["field_01"].ToString()), Int32.Parse(sqlite_reader["field_02"].ToString()), Int32.Parse(sqlite_reader["field_03"].ToString()), Int32.Parse(sqlite_reader["field_04"].ToString()), Int32.Parse(sqlite_reader["field_05"].ToString()), sqlite_reader["field_06"].ToString(), sqlite_reader["field_07"].ToString(), sqlite_reader["field_08"].ToString(), sqlite_reader["field_09"].ToString(), sqlite_reader["field_10"].ToString());
                        event_list.Insert(0, ev);
                    }
                }
                sqlite_reader.Close();
                sqlite_reader.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Event exception {0}", e.Message);
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_conn_db != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                        {
                            sql_conn_db.ChangePassword(m_DbPassWord);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("CMS_Lst_Event changepassword get exception {0}", e.Message);
                    }
                    sql_conn_db.Close();
                    sql_conn_db.Dispose();
                }
            }

            return event_list;
            }
        }

        public List<CMS_Event> CMS_Lst_Event(int event_type, int event_argu, int event_is_end, int from_time, int to_time, string nvr_name, string nvr_ip, string device_name, int order_by, int is_ascending, int start, int count, out int total_count)
        {
            return CMS_Lst_Event(event_type, event_argu, event_is_end, from_time, to_time, string.Empty, nvr_name, nvr_ip, device_name, order_by, is_ascending, start, count, out total_count);
        }

        public List<CMS_Event> CMS_Lst_Event(int event_type, int event_argu, int event_is_end, int from_time, int to_time, string server_uuid, string nvr_name, string nvr_ip, string device_name, int order_by, int is_ascending, int start, int count, out int total_count)
        {
            lock (eventdblock)
            {
            total_count = 0;

            int try_count = 0;
            int db_ret = 0;

            while (try_count++ < 50)
            {
                if ((db_ret = Check_CMS_Event()) != 0)
                {
                    break;
                }

                System.Threading.Thread.Sleep(200);
            }

            List<CMS_Event> event_list = null;

            string sql_conn_string_db = string.Empty;
            if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event;Password=" + m_DbPassWord;
            }
            else
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event";
            }

            SQLiteConnection sql_conn_db = null;
            SQLiteCommand sql_cmd = null;
            SQLiteDataReader sqlite_reader = null;
            
            string db_server_uuid = server_uuid.ToUpper().Replace("-", "");
            
            try
            {
                int n_where = 0;
                int cnt = 0;
                sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                sql_conn_db.Open();
                sql_conn_db.ChangePassword((string)null);
                sql_cmd = sql_conn_db.CreateCommand();

                sql_cmd.CommandText = "SELECT * FROM log ";

                if (event_type != -1)
                {
                    sql_cmd.CommandText += "WHERE field_01 = '" + event_type.ToString() + "' ";
                    n_where = 1;
                }

                if (event_argu != -1)
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }
                    sql_cmd.CommandText += "field_02 = '" + event_argu.ToString() + "' ";
                    n_where = 1;
                }

                if (event_is_end != -1)
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }

                    if (event_is_end == 1)
                    {
                        sql_cmd.CommandText += "field_05 <> '0' ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "field_05 = '0' ";
                    }
                    n_where = 1;
                }

                if (from_time != -1)
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }
                    sql_cmd.CommandText += "field_03 >= '" + from_time.ToString() + "' ";
                    n_where = 1;
                }

                if (to_time != -1)
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }
                    sql_cmd.CommandText += "field_03 <= '" + to_time.ToString() + "' ";
                    n_where = 1;
                }

                if (!string.IsNullOrEmpty(db_server_uuid))
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    } 
                    else 
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }
                    sql_cmd.CommandText += "field_10 = '" + sql_escape(db_server_uuid) + "' ";
                    n_where = 1;
                }

                if (!string.IsNullOrEmpty(nvr_name))
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }
                    sql_cmd.CommandText += "field_07 = '" + sql_escape(nvr_name) + "' ";
                    n_where = 1;
                }

                if (!string.IsNullOrEmpty(nvr_ip))
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }
                    sql_cmd.CommandText += "field_08 = '" + sql_escape(nvr_ip) + "' ";
                    n_where = 1;
                }

                if (!string.IsNullOrEmpty(device_name))
                {
                    if (n_where == 1)
                    {
                        sql_cmd.CommandText += "AND ";
                    }
                    else
                    {
                        sql_cmd.CommandText += "WHERE ";
                    }
                    sql_cmd.CommandText += "field_09 = '" + sql_escape(device_name) + "' ";
                    n_where = 1;
                }

                switch (order_by)
                {
                    case 0:
                        {
                            sql_cmd.CommandText += "ORDER BY field_01 ";
                        }
                        break;
                    case 1:
                        {
                            sql_cmd.CommandText += "ORDER BY field_02 ";
                        }
                        break;
                    case 2:
                        {
                            sql_cmd.CommandText += "ORDER BY field_03 ";
                        }
                        break;
                    case 3:
                        {
                            sql_cmd.CommandText += "ORDER BY field_07 ";
                        }
                        break;
                    case 4:
                        {
                            sql_cmd.CommandText += "ORDER BY field_08 ";
                        }
                        break;
                    case 5:
                        {
                            sql_cmd.CommandText += "ORDER BY field_09 ";
                        }
                        break;
                    case -1:
                    default:
                        {
                            sql_cmd.CommandText += "ORDER BY field_00 ";
                        }
                        break;
                }

                if (is_ascending == 1)
                {
                    sql_cmd.CommandText += "ASC ";
                }
                else
                {
                    sql_cmd.CommandText += "DESC ";
                }
            
                Console.WriteLine("cmd {0}", sql_cmd.CommandText);
                sqlite_reader = sql_cmd.ExecuteReader();
                if (sqlite_reader.HasRows)
                {
                    event_list = new List<CMS_Event>();
                    while (sqlite_reader.Read())
                    {
                        if (cnt < count && total_count >= start)
                        {
                            CMS_Event ev = new CMS_Event(Int32.Parse(sqlite_reader["field_00"].ToString()), Int32.Parse(sqlite_reader["field_01"].ToString()), Int32.Parse(sqlite_reader["field_02"].ToString()), Int32.Parse(sqlite_reader["field_03"].ToString()), Int32.Parse(sqlite_reader["field_04"].ToString()), Int32.Parse(sqlite_reader["field_05"].ToString()), sqlite_reader["field_06"].ToString(), sqlite_reader["field_07"].ToString(), sqlite_reader["field_08"].ToString(), sqlite_reader["field_09"].ToString());
                            event_list.Add(ev);
                            cnt++;
                        }
                        total_count++;
                    }
                }
                sqlite_reader.Close();
                sqlite_reader.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Lst_Event exception {0}", e.Message);
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_conn_db != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                        {
                            sql_conn_db.ChangePassword(m_DbPassWord);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("CMS_Lst_Event changepassword get exception {0}", e.Message);
                    }
                    sql_conn_db.Close();
                    sql_conn_db.Dispose();
                }
            }

            return event_list;
            }
        }


        public int CMS_Del_Event(List<int> idlist)
        {
            lock (eventdblock)
            {
            int try_count = 0;
            int db_ret = 0;

            while (try_count++ < 50)
            {
                if ((db_ret = Check_CMS_Event()) != 0)
                {
                    break;
                }

                System.Threading.Thread.Sleep(200);
            }

            int ret = 0;
            string sql_conn_string_db = string.Empty;

            if (!string.IsNullOrEmpty(m_DbPassWord) && db_ret == 1)
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event;Password=" + m_DbPassWord;
            }
            else
            {
                sql_conn_string_db = "Data source=" + m_CMSDataDir + "\\" + "cms.event";
            }

            SQLiteConnection sql_conn_db = null;
            SQLiteCommand sql_cmd = null;
            try
            {
                sql_conn_db = new SQLiteConnection(sql_conn_string_db);
                sql_conn_db.Open();
                sql_conn_db.ChangePassword((string)null);
                sql_cmd = sql_conn_db.CreateCommand();

                string ids = string.Empty;
                ids += "'";
                for (int i = 0; i < idlist.Count; i++)
                {
                    ids += "', '" + idlist[i].ToString();
                }
                ids += "'";

                sql_cmd.CommandText = "DELETE FROM log WHERE field_00 IN (" + ids + ")";
                Console.WriteLine("cmd {0}", sql_cmd.CommandText);
                sql_cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Console.WriteLine("SolrevexVideoSQLiteHelper:CMS_Del_Event exception {0}", e.Message);
                ret = -1;
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_conn_db != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(m_DbPassWord) && m_EncryDB)
                        {
                            sql_conn_db.ChangePassword(m_DbPassWord);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("CMS_Del_Event changepassword get exception {0}", e.Message);
                    }
                    sql_conn_db.Close();
                    sql_conn_db.Dispose();
                }
            }

            return ret;
            }
        }
    }

    
}
