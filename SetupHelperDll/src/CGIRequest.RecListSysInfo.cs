/*
 * Builds CGI query parameters for recording-list and login-log requests and turns XML replies held
 * in xml_doc into lists the caller passes in. The list queries clear the parameter set, add name,
 * passwd and an action, call GetResponse with a timeout and then walk xml_doc. The
 * ParseXmlToConfigData overloads and get_local_time send no request and read whatever document
 * xml_doc already holds. Public methods return an int, 0 on success and -1 when the request fails
 * or an expected node is missing, while results go into the lists or objects passed in. Missing
 * attributes or malformed numeric text raise exceptions from the XML or Convert calls rather than
 * giving -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TalvaTor;

namespace SetupHelperDll
{
    public partial class CGIRequest
    {

        // login log
        public int ParseXmlToConfigData(List<LoginLog> loginlog_list, ELogCondition cond)
        {
            // A null list returns 0 without reading anything, whereas a null xml_doc or a missing
            // /LoginLog root returns -1, so callers cannot use 0 alone to tell that entries were
            // added.
            if (loginlog_list == null)
            {
                return 0;
            }

            if (xml_doc == null)
            {
                return -1;
            }

            // get log node

            XmlNode root_Node = xml_doc.SelectSingleNode("/LoginLog");

            if (root_Node == null)
            {
                return -1;
            }



            LoginLog log;
            // Only element children named "log" become entries, and text, comments or other
            // element names under /LoginLog are skipped. Each log yields a new LoginLog appended
            // in document order, so parsing the same document twice into one list appends
            // duplicates.
            foreach (XmlNode log_node in root_Node.ChildNodes)
            {
                if (log_node.NodeType == XmlNodeType.Element && log_node.Name == "log")
                {

                    log = new LoginLog();

                    // Child elements are matched by name: unknown names are ignored, a repeated
                    // name overwrites the earlier value, and fields with no matching child keep
                    // LoginLog's defaults.
                    foreach (XmlNode elem in log_node.ChildNodes)
                    {
                        if (elem.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }
                        if (elem.Name == "name")
                        {
                            log.name = elem.InnerText.Trim();
                        }
                        else if (elem.Name == "is_remote")
                        {
                            // The raw text goes to Convert.ToInt32, which allows surrounding
                            // whitespace but throws FormatException on non-numeric text and ends
                            // the parse with the earlier entries already in the list.
                            log.is_remote = Convert.ToInt32(elem.InnerText);
                        }
                        else if (elem.Name == "login_time")
                        {
                            // Any login_time text that contains "1970" anywhere is stored as an
                            // empty string, and all other text is stored trimmed.
                            if (elem.InnerText.IndexOf("1970") >= 0)
                            {
                                log.login_time = "";
                            }
                            else
                            {
                                log.login_time = elem.InnerText.Trim();
                            }
                        }
                        else if (elem.Name == "logout_time")
                        {
                            // Same rule as login_time: text containing "1970" becomes "", anything
                            // else is trimmed.
                            if (elem.InnerText.IndexOf("1970") >= 0)
                            {
                                log.logout_time = "";
                            }
                            else
                            {
                                log.logout_time = elem.InnerText.Trim();
                            }
                        }
                        else if (elem.Name == "remark")
                        {
                            log.remark = elem.InnerText.Trim();
                        }
                    } // end of foreach

                    // The entry is appended even when none of its children matched a known name.
                    loginlog_list.Add(log);
                }
            } // end of foreach (XmlNode log_node ...

            return 0;
        }
        #region Recordlist Query
        public int ParseXmlToMonRecListData(List<ApfCamRecList>[] rec_list, DateTime dp)
        {
            // Requests the recording list of a whole month in mode 2 and fills rec_list indexed by
            // day number, so day 5's cameras land in rec_list[5]. The array must be longer than
            // the largest day id (32 elements to reach day 31). Slots for days absent from the
            // reply, or rejected by the calendar check, keep whatever they held before.
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "list");

            // Only Year and Month of dp are sent; its day and time of day play no part in this
            // query.
            set_cgi_param("year", ((int)dp.Year).ToString()); 	// year key
            set_cgi_param("month", ((int)dp.Month).ToString()); 	// month key
            // The mode is fixed to "2" here, while the span query uses "3" and the day queries
            // send none.
            set_cgi_param("mode", "2");

            // send reqeust
            if (GetResponse(60) != 0)
            {
                // GetResponse gets 60 as its argument; any nonzero result ends the call with -1
                // before xml_doc is read.
                return -1;
            }


            if (xml_doc == null)
            {
                return -1;
            }

            // Year and month are taken from the year and id attributes of the first month element
            // of the reply, not from dp.
            XmlNode root_Node = xml_doc.SelectSingleNode("/reclist/month");

            if (root_Node == null)
            {
                return -1;
            }
            
            // A missing attribute makes .Value throw NullReferenceException, and non-numeric text
            // makes Convert throw FormatException.
            int year = Convert.ToInt32(root_Node.Attributes["year"].Value);
            int month = Convert.ToInt32(root_Node.Attributes["id"].Value);

            // "/reclist/month/date"
            
            XmlNodeList date_list_nodes = xml_doc.SelectNodes("/reclist/month/date");

            // Echoes the parsed year and month to the console.
            Console.WriteLine("yy={0}, mm={1}",year,month);

            // The path matches date elements under every month element, but each is combined with
            // the year and month read from the first one.
            foreach (XmlNode date_node in date_list_nodes )
            {
                if(date_node.NodeType == XmlNodeType.Element){

                        //  get day id and check existed

                        int dd = Convert.ToInt32(date_node.Attributes["id"].Value);
                        // time_t is read as an unsigned 32-bit value, so negative text or text
                        // above 4294967295 throws OverflowException; the value becomes base_time_t
                        // of every camera of that day.
                        UInt32 base_time_t = Convert.ToUInt32(date_node.Attributes["time_t"].Value);

                        // The calendar check keeps the DateTime constructor below from throwing: a
                        // day id of 31 in a 30-day month is skipped instead.
                        if (check_month_day_existed(year, month, dd) == true)
                        {
                            // A fresh list per date replaces rec_list[dd] once all its cameras are
                            // read, so if two date elements share an id the later one wins.
                            List<ApfCamRecList> camlist = new List<ApfCamRecList>();

                            // Midnight of the day is the base that every period offset below is
                            // added to.
                            DateTime currday = new DateTime(year, month, dd);

                            // Each child of the date node is read as a cam element carrying an id
                            // attribute.
                            foreach (XmlNode cam_node in date_node.ChildNodes)
                            {
                                if (date_node.NodeType == XmlNodeType.Element)
                                {
                                    // get cam
                                    ApfCamRecList caminfo = new ApfCamRecList();

                                    int camid = Convert.ToInt32(cam_node.Attributes["id"].Value);

                                    //assign camid
                                    caminfo.cam_id = camid;
                                    // All cameras of one day share the date's base_time_t.
                                    caminfo.base_time_t = base_time_t;

                                    List<ApfRecTime> rectimelist = new List<ApfRecTime>();

                                    // Each child of a cam is read as a period whose stime and
                                    // etime attributes are second offsets from the day's midnight.
                                    foreach (XmlNode period in cam_node.ChildNodes)
                                    {
                                        if (date_node.NodeType == XmlNodeType.Element)
                                        {
                                            ApfRecTime rectime = new ApfRecTime();

                                            int stime = Convert.ToInt32(period.Attributes["stime"].Value);
                                            int etime = Convert.ToInt32(period.Attributes["etime"].Value);

                                            // Example: stime 3600 and etime 7200 give 01:00:00 to
                                            // 02:00:00 of that day; offsets of 86400 or more land
                                            // on following days.
                                            rectime.stime = currday.AddSeconds(stime);
                                            rectime.etime = currday.AddSeconds(etime);

                                            rectimelist.Add(rectime);
                                        }
                                    }

                                    // Periods keep their document order.
                                    caminfo.period_list = rectimelist;

                                    //assign to array 
                                    camlist.Add(caminfo);

                                }
                            }
                            // assign
                            rec_list[dd] = camlist;
                        }
                    }

                } // end of for

            // Returns 0 even when no date element passed the checks.
            return 0;

        }
        // end of ParseXmlToMonRecListData

        public int ParseXmlToRecListData(List<ApfCamRecList> rec_list, DateTime dp, int query_next_day)
        {
            // Requests one day's list (year, month and day from dp, plus the nextday flag) and
            // appends one ApfCamRecList per camera to rec_list, walking every month element of the
            // reply. No mode parameter is sent.
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "list");

            set_cgi_param("year", ((int)dp.Year).ToString()); 	// year key
            set_cgi_param("month", ((int)dp.Month).ToString()); 	// month key
            set_cgi_param("day", ((int)dp.Day).ToString()); 	// day key



            // query_next_day is sent as its decimal text, e.g. 1 becomes "1"; the loop below
            // handles replies with any number of month elements.
            set_cgi_param("nextday", query_next_day.ToString());

            // send reqeust
            if (GetResponse(60) != 0)
            {
                // A nonzero GetResponse result ends the call with -1 and leaves rec_list
                // untouched.
                return -1;
            }


            if (xml_doc == null)
            {
                return -1;
            }

            XmlNodeList root_List = xml_doc.SelectNodes("/reclist/month");

            // When the match list is empty the loop does nothing and the call still returns 0.
            if (root_List == null)
            {
                return -1;
            }

            foreach (XmlNode root_Node in root_List)
            {
                // Each month element supplies its own year and month, so dates under different
                // months get different calendar days.
                int year = Convert.ToInt32(root_Node.Attributes["year"].Value);
                int month = Convert.ToInt32(root_Node.Attributes["id"].Value);

                // "/reclist/month/date"
                string find_id_year = "[@id='"+month.ToString()+"' and @year='"+year.ToString()+"']";
                            
                string date_xpath = "/reclist/month" + find_id_year + "/date";

                XmlNodeList date_list_nodes = xml_doc.SelectNodes(date_xpath);

                foreach (XmlNode date_node in date_list_nodes )
                {
                    if(date_node.NodeType == XmlNodeType.Element){


                        //  get day id and basetime
                        
                        int dd = Convert.ToInt32(date_node.Attributes["id"].Value);
                        // TryParse succeeds only for text in int range; a negative value there
                        // ends the whole call with -1, and cameras appended from earlier dates
                        // stay in rec_list.
                        int res_time_t = 0;

                        if (int.TryParse(date_node.Attributes["time_t"].Value, out res_time_t) == true)
                        {

                            if (res_time_t < 0)
                            {
                                // net/tz is not syncronized
                                return -1;
                            }

                        }
                        

                        // The same text is parsed again as unsigned, so values above int.MaxValue
                        // such as "3000000000" are accepted here, while non-numeric text throws
                        // FormatException.
                        UInt32 base_time_t = Convert.ToUInt32(date_node.Attributes["time_t"].Value);

                        
                        // assign current day                        
                        DateTime currday = new DateTime(year, month, dd);

                        // find child name cam about current data date node
                        string find_id_day = "[@id='" + dd.ToString() + "']/cam";
                            
                        // Example: day 5 makes cam_xpath end in "/date[@id='5']/cam". If two date
                        // elements in the month share an id, each of them reselects the cams of
                        // both, so those cameras are appended twice.
                        string cam_xpath = date_xpath + find_id_day;

                        XmlNodeList cam_node_lst = xml_doc.SelectNodes(cam_xpath);

                        if (cam_node_lst != null)
                        {

                            foreach (XmlNode cam_node in cam_node_lst)
                            {
                                if (cam_node.NodeType == XmlNodeType.Element)
                                {
                                    // get cam
                                    ApfCamRecList caminfo = new ApfCamRecList();

                                    // A cam without an id attribute throws NullReferenceException
                                    // at .Value.
                                    int camid = Convert.ToInt32(cam_node.Attributes["id"].Value);

                                    //assign camid
                                    caminfo.cam_id = camid;
                                    // Every camera of the day carries the date's base_time_t
                                    // unchanged.
                                    caminfo.base_time_t = base_time_t;

                                    List<ApfRecTime> rectimelist = new List<ApfRecTime>();

                                    // Each child of the cam is read as a period with stime and
                                    // etime second offsets.
                                    foreach (XmlNode period in cam_node.ChildNodes)
                                    {
                                        if (root_Node.NodeType == XmlNodeType.Element)
                                        {
                                            ApfRecTime rectime = new ApfRecTime();

                                            int stime = Convert.ToInt32(period.Attributes["stime"].Value);
                                            int etime = Convert.ToInt32(period.Attributes["etime"].Value);

                                            // Example: stime 0 and etime 86399 give 00:00:00 to
                                            // 23:59:59 of the current day.
                                            rectime.stime = currday.AddSeconds(stime);
                                            rectime.etime = currday.AddSeconds(etime);

                                            rectimelist.Add(rectime);
                                        }
                                    }

                                    caminfo.period_list = rectimelist;

                                    // Cameras are appended in month, date and cam document order.
                                    rec_list.Add(caminfo);

                                }
                            }


                        } // end of (cam_node_lst != NULL)

                        }
                    }

                } // end of for

            // Returns 0 once every month has been walked, even if nothing was added.
            return 0;
        }

        // check day existed , return true, false , test 2014/02/31 ,,
        private bool check_month_day_existed(int yy, int month, int day)
        {
            /* check month day existed
            */
            DateTime currday_0000 = new DateTime(yy, month, 1);
            // Finds the month's last day by adding to the 1st a span that ends at 23:00 on that
            // last day, then reading its Day; a larger day is rejected. Example for February of a
            // non-leap year: 1 March minus 1 February is 28 days, less one hour gives 28 February
            // 23:00, so day 31 returns false and day 28 true. A month outside 1 to 12 throws in
            // the first DateTime constructor, and day 0 or a negative day returns true.
            TimeSpan diff;
             
            DateTime nextmonth_0000;
                
            // December is handled apart because month + 1 would be 13, which DateTime rejects. 31
            // December minus 1 December is 30 days, and adding 23 hours ends on 31 December 23:00,
            // so Day is 31.
            if( month == 12)
            {
                nextmonth_0000 = new DateTime(yy,12,31);

                 diff = nextmonth_0000-currday_0000+(new TimeSpan(23,0,0));

            }else
            {
                nextmonth_0000 = new DateTime(yy,month+1,1);

                // For other months, the first of the next month minus one hour falls at 23:00 on
                // the last day of this month.
                diff = nextmonth_0000-currday_0000-(new TimeSpan(1,0,0));
            }

            // The variable is reused to hold that 23:00 instant on the month's last day, whose Day
            // is the month length.
            nextmonth_0000 = currday_0000+diff;

            // Any day number above the month length fails; every smaller number passes.
            if (day > nextmonth_0000.Day)
            {
                return false;

            }

            return true;
        }

        #endregion

        // parse function
        #region Recording List Query

        // specific time span list
        // mode3
        public int ParseXmlToRecListData(List<ApfInfo> apf_list, Condition cond)
        {
            // Sends a mode 3 query for the span cond.from_t to cond.to_t, optionally narrowed by
            // cond.cam_mask, and appends one ApfInfo per /reclist/period element. Times come back
            // as attributes and are stored as raw numbers, and the element text is parsed into
            // DateTime values as well.
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "list");

            set_cgi_param("mode", "3");

            // cam mask
            if (cond.cam_mask != null)
            {
                // When cam_mask is null the parameter is left out entirely, so the request carries
                // no camera filter.
                set_cgi_param("cam_mask", cond.cam_mask);
            }
            // time span 
            set_cgi_param("to_time", cond.from_t.ToString());
            // from_t and to_t are sent as the text their ToString gives.
            set_cgi_param("from_t", cond.from_t.ToString());
            set_cgi_param("to_t", cond.to_t.ToString());

            // send reqeust

            if (GetResponse(60) != 0)
            {
                // GetResponse gets 60 here, the same as the other list queries.
                return -1;
            }


            XmlNodeList period_nodes = xml_doc.SelectNodes("/reclist/period");

            if (period_nodes == null)
            {
                return -1;
            }


            // Only element nodes become records; the console line below reports the total number
            // of matched nodes.
            foreach (XmlNode i_node in period_nodes)
            {
                if (i_node.NodeType == XmlNodeType.Element)
                {
                    char[] split_chars = {'-'};

                    // The text is split at every '-' with empty pieces dropped. Example: "a-b"
                    // gives {"a","b"} and "-b" gives {"b"}, so that lone piece goes to s_dp;
                    // pieces after the second are ignored.
                    string[] spitem = i_node.InnerText.Split(split_chars, StringSplitOptions.RemoveEmptyEntries);

                    ApfInfo rec = new ApfInfo();

                    // cam_id, cam_name, stime, etime and fname must all be present, or .Value
                    // throws; stime and etime are parsed as unsigned 64-bit numbers.
                    rec.cam = Convert.ToInt32(i_node.Attributes["cam_id"].Value);
                    rec.label = i_node.Attributes["cam_name"].Value;
                    rec.stime = Convert.ToUInt64(i_node.Attributes["stime"].Value);
                    rec.etime = Convert.ToUInt64(i_node.Attributes["etime"].Value);
                    rec.fname = i_node.Attributes["fname"].Value;

                    if (spitem != null)
                    {
                        if (spitem.Count() > 0)
                        {
                            // DateTime.Parse follows the current culture and throws
                            // FormatException on text it cannot read, ending the parse with
                            // earlier records already in apf_list.
                            rec.s_dp = DateTime.Parse(spitem[0]);
                        }

                        if (spitem.Count() > 1)
                        {
                            rec.e_dp = DateTime.Parse(spitem[1]);
                        }
                    }


                    // The record is appended even when the text gave neither s_dp nor e_dp.
                    apf_list.Add(rec);

                }
            }


            // Logs the count of matched period nodes before returning 0.
            Console.WriteLine("==============> return 0, nodes.Count={0}", period_nodes.Count);
            return 0;
        }

        // camera id filtere and date filter
        public int ParseXmlToRecListData(List<ApfCamRecList> rec_list, DateTime dp)
        {
            // Requests one day's list without mode or nextday parameters. It reads year and month
            // from the first month element, and day and base time from the first date element,
            // then appends one ApfCamRecList per camera to rec_list.
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "list");

            set_cgi_param("year", ((int)dp.Year).ToString()); 	// year key
            set_cgi_param("month", ((int)dp.Month).ToString()); 	// month key
            set_cgi_param("day", ((int)dp.Day).ToString()); 	// day key

            // send reqeust
            if (GetResponse(60) != 0)
            {
                // A nonzero GetResponse result returns -1 with rec_list untouched.
                return -1;
            }

            XmlNode root_Node = xml_doc.SelectSingleNode("/reclist/month");

            if (root_Node == null)
            {
                // A reply without a month element returns -1.
                return -1;
            }

            int year = Convert.ToInt32(root_Node.Attributes["year"].Value);
            int month = Convert.ToInt32(root_Node.Attributes["id"].Value);

            // "/reclist/month/date"

            root_Node = xml_doc.SelectSingleNode("/reclist/month/date");

            if (root_Node == null)
            {
                // A month without any date element is not an error: the call returns 0 and adds
                // nothing.
                return 0;
            }



            // Only the first date element's id and time_t are used; time_t is read as unsigned
            // 32-bit, so negative text throws OverflowException.
            int dd = Convert.ToInt32(root_Node.Attributes["id"].Value);
            UInt32 base_time_t = Convert.ToUInt32(root_Node.Attributes["time_t"].Value);

            // An id the month does not have makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            DateTime currday = new DateTime(year, month, dd);


            // This path matches cam elements under every date of every month, and all of them are
            // stamped with the first date's day and base_time_t.
            XmlNodeList cam_node_list = xml_doc.SelectNodes("/reclist/month/date/cam");

            foreach (XmlNode cam_node in cam_node_list)
            {
                if (root_Node.NodeType == XmlNodeType.Element)
                {
                    // get cam
                    ApfCamRecList caminfo = new ApfCamRecList();

                    // A cam without an id attribute throws NullReferenceException at .Value.
                    int camid = Convert.ToInt32(cam_node.Attributes["id"].Value);

                    //assign camid
                    caminfo.cam_id = camid;
                    // Each camera carries the shared base_time_t of the first date.
                    caminfo.base_time_t = base_time_t;

                    List<ApfRecTime> rectimelist = new List<ApfRecTime>();

                    foreach (XmlNode period in cam_node.ChildNodes)
                    {
                        if (root_Node.NodeType == XmlNodeType.Element)
                        {
                            ApfRecTime rectime = new ApfRecTime();

                            // stime and etime are second offsets parsed as int; non-numeric text
                            // throws FormatException.
                            int stime = Convert.ToInt32(period.Attributes["stime"].Value);
                            int etime = Convert.ToInt32(period.Attributes["etime"].Value);

                            // Example: stime 1800 gives 00:30:00 on the day built from the first
                            // date element.
                            rectime.stime = currday.AddSeconds(stime);
                            rectime.etime = currday.AddSeconds(etime);

                            rectimelist.Add(rectime);
                        }
                    }

                    caminfo.period_list = rectimelist;

                    // Cameras are appended in document order after any entries the caller already
                    // had.
                    rec_list.Add(caminfo);

                }
            }

            // Returns 0 after every matched camera is added.
            return 0;

        }
        // end of ParseXmlToRecListData

        #endregion

        #region Login Logs

        private void set_cgi_param_list(ELogCondition elogcdtn, string lang)
        {
            // Adds the login-log query parameters: credentials, action "get", the from_t/to_t
            // range, the from_ln/to_ln range, a fixed "decending" value of "1", the language, then
            // numbered event and arg pairs. Unlike the list queries, neither this method nor
            // SaveConfigData calls clear_cgi_param first.
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get");
            set_cgi_param("from_t", elogcdtn.from_t.ToString());
            set_cgi_param("to_t", elogcdtn.to_t.ToString());
            set_cgi_param("from_ln", elogcdtn.from_ln.ToString());
            set_cgi_param("to_ln", elogcdtn.to_ln.ToString());
            set_cgi_param("decending", "1");
            set_cgi_param("lang",lang);

            // events and arg must each hold at least 11 entries, or indexing throws
            // IndexOutOfRangeException; the keys run from event0 and arg0 to event10 and arg10.
            for (int i = 0; i < 11; i++)
            {
                set_cgi_param(string.Format("event{0}",i), elogcdtn.events[i]);
                set_cgi_param(string.Format("arg{0}",i), elogcdtn.arg[i]);
                // Each pair is also echoed to the console.
                Console.WriteLine("{0} {1}", elogcdtn.events[i], elogcdtn.arg[i] );
            }
        }

        /// <summary>
        /// Builds the login-log parameters and sends them with GetResponse(5), a much smaller
        /// argument than the 60 used by the list queries. It returns -1 on a nonzero result and
        /// otherwise 0, and reads nothing from the reply.
        /// </summary>
        public int SaveConfigData(ELogCondition elogcdtn, string lang)
        {
            
            set_cgi_param_list(elogcdtn,lang);

            // send reqeust
            if (GetResponse(5) != 0)
            {
                return -1;
            }

            return 0;
        }
        #endregion


        #region SysInfo

        /*
         * timeinfo={
         * 	local_time=2013-01-02 12:30:30
         * }
         * 
         */
        public int get_local_time(SysConfig syscfg)
        {
            // The path is resolved from the document node, so it matches local_time elements under
            // timeinfo under a SysInfo root. When several match, the last one wins; when none
            // match, syscfg keeps its value, and the method returns 0 either way.
            XmlNodeList NodeList = xml_doc.SelectNodes("SysInfo/timeinfo/local_time");

            foreach (XmlNode IfNode in NodeList)
            {
                if (IfNode.Name == "local_time")
                    syscfg.local_time = IfNode.InnerText.Trim();
                
            }
            return 0;
        }
        
        public int ParseXmlToConfigData(List<SysConfig> syscfg_list)
        {
            // Fills one SysConfig from the SysInfo document already in xml_doc. A null xml_doc
            // returns -1 first, and a null list returns -1 after that check.
            if (xml_doc == null)
            {
                return -1;
            }
            // Resolved from the document node, this matches the root element only when it is named
            // SysInfo, and an XML document has a single root, so each call adds at most one entry.
            XmlNodeList xmlNodeLst = xml_doc.SelectNodes("SysInfo");

            if (syscfg_list == null)
            {
                return -1;
            }

            foreach (XmlNode xmlNode in xmlNodeLst)
            {

                SysConfig syscfg = new SysConfig();


                // Sections are chosen by element name: information, timeinfo, BackupInfo, SpotInfo
                // and ups. Other names are ignored, and fields with no matching element keep
                // SysConfig's defaults.
                foreach (XmlNode n_child in xmlNode.ChildNodes)
                {
                    if (n_child.NodeType == XmlNodeType.Element)
                    {
                        if (n_child.Name == "infomation")
                        {
                            // mac_count counts the mac elements seen in this information section.
                            int mac_count = 0;
                            foreach (XmlNode infomation in n_child.ChildNodes)
                            {
                                if (infomation.NodeType == XmlNodeType.Element)
                                {
                                    if (infomation.Name == "nvr_model")
                                    {
                                        syscfg.nvr_model = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "ui_model")
                                    {
                                        syscfg.ui_model = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "version_release")
                                    {
                                        syscfg.version_release = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "mac")
                                    {
                                        // The first mac element goes to mac1 and the second to
                                        // mac2; the third and later ones are counted and dropped.
                                        if (mac_count == 0)
                                        {
                                            syscfg.mac1 = infomation.InnerText.Trim();
                                        }
                                        else if (mac_count == 1)
                                        {
                                            syscfg.mac2 = infomation.InnerText.Trim();

                                        }
                                        mac_count++;
                                    }
                                    else if (infomation.Name == "dev_num")
                                    {
                                        // Numeric fields go through Convert.ToInt32, which allows
                                        // surrounding whitespace but throws FormatException on
                                        // other text and abandons the parse before the entry is
                                        // added.
                                        syscfg.dev_num = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "cam_num")
                                    {
                                        syscfg.cam_num = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "din_num")
                                    {
                                        syscfg.din_num = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "dout_num")
                                    {
                                        syscfg.dout_num = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "cpu_usage")
                                    {
                                        // Usage, memory, temperature and fan readings are kept as
                                        // trimmed text, with no unit conversion.
                                        syscfg.cpu_usage = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "ram")
                                    {
                                        syscfg.ram = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "sys_temp")
                                    {
                                        syscfg.sys_temp = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "cpu_temp")
                                    {
                                        syscfg.cpu_temp = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "cpu_fan")
                                    {
                                        syscfg.cpu_fan = infomation.InnerText.Trim();
                                    }

                                }
                            }
                        }
                        else if (n_child.Name == "timeinfo")
                        {
                            foreach (XmlNode infomation in n_child.ChildNodes)
                            {
                                if (infomation.NodeType == XmlNodeType.Element)
                                {
                                    if (infomation.Name == "timezone")
                                    {
                                        syscfg.timezone = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "time_t")
                                    {
                                        // time_t is parsed as unsigned 64-bit, so negative text
                                        // throws OverflowException.
                                        syscfg.time_t = Convert.ToUInt64(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "local_time")
                                    {
                                        syscfg.local_time = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "date_format")
                                    {
                                        syscfg.date_format = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "sync")
                                    {
                                        // loop_counter counts time_server elements inside sync.
                                        // The first five fill time_server_0 to time_server_4 in
                                        // document order and later ones are ignored; e.g. three
                                        // servers fill _0, _1 and _2 and leave _3 and _4
                                        // unchanged.
                                        int loop_counter = 0;
                                        foreach (XmlNode sync in infomation.ChildNodes)
                                        {
                                            if (sync.NodeType == XmlNodeType.Element)
                                            {
                                                if (sync.Name == "mode")
                                                {
                                                    syscfg.mode = Convert.ToInt32(sync.InnerText);
                                                }
                                                else if (sync.Name == "period")
                                                {
                                                    syscfg.period = Convert.ToInt32(sync.InnerText);
                                                }
                                                else if (sync.Name == "time_server")
                                                {
                                                    if (loop_counter == 0)
                                                        syscfg.time_server_0 = sync.InnerText.Trim();
                                                    if (loop_counter == 1)
                                                        syscfg.time_server_1 = sync.InnerText.Trim();
                                                    if (loop_counter == 2)
                                                        syscfg.time_server_2 = sync.InnerText.Trim();
                                                    if (loop_counter == 3)
                                                        syscfg.time_server_3 = sync.InnerText.Trim();
                                                    if (loop_counter == 4)
                                                        syscfg.time_server_4 = sync.InnerText.Trim();
                                                    loop_counter = loop_counter + 1;
                                                }

                                            }
                                        }

                                    }

                                }
                            }
                        }
                        else if (n_child.Name == "BackupInfo")
                        {
                            // Of BackupInfo only the ftp child is read; its settings are stored as
                            // text except bk_stime, cam_mask and backup_status.
                            foreach (XmlNode infomation in n_child.ChildNodes)
                            {
                                if (infomation.NodeType == XmlNodeType.Element)
                                {
                                    if (infomation.Name == "ftp")
                                    {
                                        foreach (XmlNode ftpNode in infomation.ChildNodes)
                                        {
                                            if (ftpNode.NodeType == XmlNodeType.Element)
                                            {
                                                if (ftpNode.Name == "enable")
                                                {
                                                    syscfg.ftp_enable = ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "host")
                                                {
                                                    syscfg.host = ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "user")
                                                {
                                                    syscfg.user = ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "pass")
                                                {
                                                    syscfg.pass = ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "fpath")
                                                {
                                                    syscfg.fpath = ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "bk_stime")
                                                {
                                                    // bk_stime is parsed as int, while size_gb and
                                                    // min_mb below stay as trimmed text.
                                                    syscfg.bk_stime = Convert.ToInt32(ftpNode.InnerText);
                                                }
                                                else if (ftpNode.Name == "size_gb")
                                                {
                                                    syscfg.size_gb =  ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "min_mb")
                                                {
                                                    syscfg.min_mb =  ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "s_cam_mask")
                                                {
                                                    syscfg.s_cam_mask = ftpNode.InnerText.Trim();
                                                }
                                                else if (ftpNode.Name == "cam_mask")
                                                {
                                                    // cam_mask text is taken as unsigned when it parses
                                                    // that way. Otherwise it is read as signed 64-bit
                                                    // and its bits are reinterpreted, so "-1" becomes
                                                    // 18446744073709551615 with all 64 bits set; text
                                                    // that fits neither form throws.
                                                    UInt64 res = 0;

                                                    if (UInt64.TryParse(ftpNode.InnerText, out res) == true)
                                                    {
                                                        syscfg.cam_mask = Convert.ToUInt64(ftpNode.InnerText);
                                                    }
                                                    else
                                                    {
                                                        syscfg.cam_mask = (UInt64)Convert.ToInt64(ftpNode.InnerText);
                                                    }
                                                }
                                                else if (ftpNode.Name == "backup_status")
                                                {
                                                    // backup_status is parsed as int and throws
                                                    // FormatException on non-numeric text.
                                                    syscfg.backup_status = Convert.ToInt32(ftpNode.InnerText);
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }else if (n_child.Name == "SpotInfo")
                        {
                            // SpotInfo holds the flat spot settings plus three nested groups:
                            // event_action, login_info and osd_info.
                            foreach (XmlNode infomation in n_child.ChildNodes)
                            {
                                if (infomation.NodeType == XmlNodeType.Element)
                                {
                                    if (infomation.Name == "enable")
                                    {
                                        syscfg.sp_enable = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "split")
                                    {
                                        syscfg.split = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "switch_t")
                                    {
                                        // switch_t directly under SpotInfo fills view_switch_t,
                                        // while the switch_t inside event_action fills
                                        // event_switch_t.
                                        syscfg.view_switch_t = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "view_group_type")
                                    {
                                        syscfg.view_group_type = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "view_group_id0")
                                    {
                                        syscfg.view_group_id0 = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "view_group_id1")
                                    {
                                        syscfg.view_group_id1 = Convert.ToInt32(infomation.InnerText);
                                    }
                                    else if (infomation.Name == "event_action")
                                    {
                                        // Inside event_action only enable and switch_t are read.
                                        foreach (XmlNode event_act in infomation.ChildNodes)
                                        {
                                            if (event_act.NodeType == XmlNodeType.Element)
                                            {
                                                if (event_act.Name == "enable")
                                                {
                                                    syscfg.event_enable = event_act.InnerText.Trim();
                                                }
                                                else if (event_act.Name == "switch_t")
                                                {
                                                    syscfg.event_switch_t = Convert.ToInt32(event_act.InnerText);
                                                }

                                            }
                                        }

                                    }
                                    else if (infomation.Name == "login_info")
                                    {
                                        // Inside login_info, auto_login is numeric, login_user is
                                        // trimmed text and acc_users is a comma-separated list.
                                        foreach (XmlNode login_info in infomation.ChildNodes)
                                        {
                                            if (login_info.NodeType == XmlNodeType.Element)
                                            {
                                                if (login_info.Name == "auto_login")
                                                {
                                                    syscfg.auto_login = Convert.ToInt32(login_info.InnerText);
                                                }
                                                else if (login_info.Name == "login_user")
                                                {
                                                    syscfg.login_user = login_info.InnerText.Trim();
                                                }
                                                else if (login_info.Name == "acc_users")
                                                {
                                                    // splits to list
                                                    char[] actsp = {','};
                                                    // Example: "a,,b" adds "a" and "b" because empty
                                                    // pieces are dropped; pieces are not trimmed, so "a,
                                                    // b" adds " b". The entries are appended to
                                                    // syscfg.acc_lists, which must already exist on a
                                                    // new SysConfig.
                                                    string[] accs = login_info.InnerText.Split(actsp,StringSplitOptions.RemoveEmptyEntries);

                                                    if( accs != null)
                                                    {
                                                        if (accs.Count() > 0)
                                                        {
                                                            for (int i = 0; i < accs.Count(); i++)
                                                            {
                                                                syscfg.acc_lists.Add(accs[i]);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    else if (infomation.Name == "osd_info")
                                    {
                                        // Inside osd_info, enable is text while mask and position
                                        // are parsed as int.
                                        foreach (XmlNode osd_info in infomation.ChildNodes)
                                        {
                                            if (osd_info.NodeType == XmlNodeType.Element)
                                            {
                                                if (osd_info.Name == "enable")
                                                {
                                                    syscfg.osd_enable = osd_info.InnerText.Trim();
                                                }
                                                else if (osd_info.Name == "mask")
                                                {
                                                    syscfg.mask = Convert.ToInt32(osd_info.InnerText);
                                                }
                                                else if (osd_info.Name == "position")
                                                {
                                                    syscfg.position = Convert.ToInt32(osd_info.InnerText);
                                                }


                                            }

                                        }
                                    }
                                    
                                }
                            }
                        }
                        else if (n_child.Name == "ups")
                        {
                            // The ups values mode, shutdown_low_rate and shutdown_low_min are all
                            // kept as trimmed text.
                            foreach (XmlNode infomation in n_child.ChildNodes)
                            {
                                if (infomation.NodeType == XmlNodeType.Element)
                                {
                                    if (infomation.Name == "mode")
                                    {
                                        syscfg.ups_mode = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "shutdown_low_rate")
                                    {
                                        syscfg.shutdown_low_rate = infomation.InnerText.Trim();
                                    }
                                    else if (infomation.Name == "shutdown_low_min")
                                    {
                                        syscfg.shutdown_low_min = infomation.InnerText.Trim();
                                    }


                                }
                            }
                        }
                        
                    }

                }
                // The entry is appended even when no section matched.
                syscfg_list.Add(syscfg);
            }


            return 0;
        }
        #endregion
        #region PTZParms
        public int ParseXmlToConfigData(List<PTZParm> ptzcfg_list)
        {
            // Reads RS485 settings from xml_doc: a device name from SysInfo/RS485/device and one
            // PTZParm per camera element, each stamped with that name. The device element must
            // exist, because a missing one leaves device null and the NodeType check throws
            // NullReferenceException.
            XmlNodeList xmlNodeLst = xml_doc.SelectNodes("SysInfo/RS485/camera");

            XmlNode device = xml_doc.SelectSingleNode("SysInfo/RS485/device");

            // drname stays empty only if the selected node fails the element and name checks.
            string drname = "";

            if (device.NodeType == XmlNodeType.Element)
            {
                if (device.Name == "device")
                {
                    drname = device.InnerText.Trim();
                }

            }
            foreach (XmlNode xmlNode in xmlNodeLst)
            {
                if (xmlNode.NodeType == XmlNodeType.Element)
                {
                    PTZParm ptz = new PTZParm();

                    // id, baudrate and protocol are trimmed and parsed as int, and other child
                    // names are ignored.
                    foreach (XmlNode n_child in xmlNode.ChildNodes)
                    {
                        if (n_child.NodeType == XmlNodeType.Element)
                        {
                            if (n_child.Name == "id")
                            {
                                ptz.id = Convert.ToInt32(n_child.InnerText.Trim());

                            }
                            else if (n_child.Name == "baudrate")
                            {
                                ptz.baud = Convert.ToInt32(n_child.InnerText.Trim());
                            }
                            else if (n_child.Name == "protocol")
                            {
                                ptz.protocol = Convert.ToInt32(n_child.InnerText.Trim());
                            }

                        }

                    }
                    // Every camera gets the same device name, since the file holds a single device
                    // element.
                    ptz.device = drname;
                    ptzcfg_list.Add(ptz);
                }

            }
            // Returns 0 after all camera elements are added; a file without cameras adds nothing.
            return 0;
        }
        #endregion
        #region Lic Config
        public int ParseXmlToConfigData(List<LicConfig> liccfg_list, ref string hostinfo)
        {
            // Reads the license reply in xml_doc: the hostinfo text goes to the ref argument and
            // one LicConfig per license element goes to the list. A null document or missing
            // hostinfo returns -1.
            if (xml_doc == null)
            {
                return -1;
            }
            XmlNode noded = xml_doc.SelectSingleNode("LicInfo/hostinfo");

            if (noded == null)
            {
                return -1;
            }
            // hostinfo is stored untrimmed and before any license is read, so the caller holds it
            // even if a later step throws.
            hostinfo = noded.InnerText;

            XmlNodeList xmlNodeLst = xml_doc.SelectNodes("LicInfo/license");

            if (noded == null)
            {
                return -1;
            }
            // Licenses are appended in document order.
            foreach (XmlNode xmlNode in xmlNodeLst)
            {
                LicConfig liccfg = new LicConfig();
                foreach (XmlNode n_child in xmlNode.ChildNodes)
                {
                    if (n_child.NodeType == XmlNodeType.Element)
                    {
                        // hostinfo is copied only when the license has at least one element child,
                        // so a license with none is added without it.
                        liccfg.hostinfo = hostinfo;
                        if (n_child.Name == "serial_no")
                        {
                            // Known child names fill the matching fields as trimmed text; unknown
                            // names are ignored and a repeated name overwrites the earlier value.
                            liccfg.serial_no = n_child.InnerText.Trim();

                        }
                        else if (n_child.Name == "channel")
                        {
                            liccfg.channel = n_child.InnerText.Trim();
                        }
                        else if (n_child.Name == "state")
                        {
                            liccfg.state = n_child.InnerText.Trim();
                        }
                        else if (n_child.Name == "lic_key")
                        {
                            liccfg.lic_key = n_child.InnerText.Trim();
                        }
                        else if (n_child.Name == "rand")
                        {
                            liccfg.rand = n_child.InnerText.Trim();
                        }


                    }

                }
                // The entry is appended even when none of its children matched a known name.
                liccfg_list.Add(liccfg);
            }
            // Returns 0 once every license element is added.
            return 0;
        }
        #endregion
    }
}
