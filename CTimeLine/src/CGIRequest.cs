/*
 * Talks to a recorder's CGI interface over HTTP or HTTPS. A constructor fixes the target URL and
 * login. Each request method rebuilds the form body with clear_cgi_param and set_cgi_param, posts
 * it with GetResponse, and then reads the reply from the shared xml_doc field. Because cgi_param
 * and xml_doc are instance state reused by every call, one instance handles one request at a time,
 * and each parser reads whatever the last GetResponse loaded. The parsers walk fixed XPath layouts
 * into caller-supplied lists and return 0 or -1, except where a method returns a count or a server
 * error code. Many Convert calls and attribute lookups are unguarded, so a reply missing an
 * expected value raises an exception that reaches the caller.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Windows.Controls;
using SetupHelperDll;

namespace CTimeLine
{
	/// <summary>
	/// Holds one target URL, one login and one pending form body. The static fields below are
	/// shared by every instance and take effect only if set before construction.
	/// </summary>
	class CGIRequest
	{
		/// <summary>
		/// Set after the process-wide certificate callback is first assigned, so later
		/// constructions skip assigning it again.
		/// </summary>
		public static bool HttpsServerCertificateValidationCallback = false;
		/// <summary>
		/// Read only by the five-argument constructor; the six-argument constructor takes use_ssl
		/// instead.
		/// </summary>
		public static bool use_https = false;
		/// <summary>
		/// HTTPS port used by the five-argument constructor; a value of 0 or below falls back to
		/// 443, and that fallback is written back here.
		/// </summary>
		public static int https_port = 443;

		public string URL;
		/// <summary>
		/// Form body of name=value pairs joined by &amp;. Null means no parameter has been added
		/// yet, which set_cgi_param relies on to skip the leading &amp;.
		/// </summary>
		public string cgi_param;
		/// <summary>
		/// Login sent as the name and passwd fields of every request body built by the query
		/// methods.
		/// </summary>
		private string name;
		private string passwd;

		/// <summary>
		/// Reply of the most recent request. A request that fails before the body is parsed leaves
		/// the previous document in place, and a body that fails to parse leaves a new, empty
		/// document.
		/// </summary>
		public XmlDocument xml_doc = null;
		/// <summary>
		/// With the static use_https set, the port argument is ignored and the static https_port is
		/// used instead; otherwise port selects the HTTP port.
		/// </summary>
		public CGIRequest(string ip, int port, string login_name, string login_passwd, string cgi_path)
		{
			if( use_https ){
				if( HttpsServerCertificateValidationCallback == false ){
					ServicePointManager.ServerCertificateValidationCallback = delegate(object e, System.Security.Cryptography.X509Certificates.X509Certificate i, System.Security.Cryptography.X509Certificates.X509Chain n, System.Net.Security.SslPolicyErrors p){ return true; };
					HttpsServerCertificateValidationCallback = true;
				}
				https_set_cgi_path(ip, login_name, login_passwd, cgi_path);
				return;
			}
			set_cgi_path(ip, port, login_name, login_passwd, cgi_path);
		}

		public void https_set_cgi_path(string ip, string login_name, string login_passwd, string cgi_path)
		{
			if( https_port <= 0 ){ https_port = 443; }
			URL = "https://" + ip + ":" + https_port.ToString() + "/cgi-bin/" + cgi_path;
			name = login_name;
			passwd = login_passwd;
		}

		/// <summary>
		/// Chooses the scheme per instance: with use_ssl, the port argument becomes the HTTPS port,
		/// otherwise it is the HTTP port. The static use_https is not consulted.
		/// </summary>
		public CGIRequest(string ip, int port, string login_name, string login_passwd, string cgi_path, bool use_ssl)
		{
			if( use_ssl ){
				if( HttpsServerCertificateValidationCallback == false ){
					ServicePointManager.ServerCertificateValidationCallback = delegate(object e, System.Security.Cryptography.X509Certificates.X509Certificate i, System.Security.Cryptography.X509Certificates.X509Chain n, System.Net.Security.SslPolicyErrors p){ return true; };
					HttpsServerCertificateValidationCallback = true;
				}
				https_port_set_cgi_path(ip, login_name, login_passwd, cgi_path, port);
				return;
			}
			set_cgi_path(ip, port, login_name, login_passwd, cgi_path);
		}

		/// <summary>
		/// Unlike https_set_cgi_path, the fallback to 443 changes only the local argument and
		/// leaves the static https_port untouched.
		/// </summary>
		public void https_port_set_cgi_path(string ip, string login_name, string login_passwd, string cgi_path, int httpsport )
		{
			if( httpsport <= 0 ){ httpsport = 443; }
			URL = "https://" + ip + ":" + httpsport.ToString() + "/cgi-bin/" + cgi_path;
			name = login_name;
			passwd = login_passwd;
		}

		/// <summary>
		/// A port of 0 or below falls back to 80, so callers may pass 0 to get the default.
		/// </summary>
		public void set_cgi_path(string ip, int port, string login_name, string login_passwd, string cgi_path)
		{
			if( port <= 0 ){
				port = 80;
			}
			URL = "http://" + ip + ":" + port.ToString() + "/cgi-bin/" + cgi_path;
			name = login_name;
			passwd = login_passwd;
		}

		/// <summary>
		/// Must be called before each request's parameters are added, because set_cgi_param appends
		/// to whatever body is left over from the previous call.
		/// </summary>
		public void clear_cgi_param()
		{
			cgi_param = null;
		}

		/// <summary>
		/// Appends the value without URL encoding, so callers must escape values containing &amp;
		/// or =, as the tag and remark fields are escaped. Example: after name=admin, adding
		/// action=list gives name=admin&amp;action=list.
		/// </summary>
		public void set_cgi_param(string param_name, string param_value)
		{
			if( cgi_param != null ){
				cgi_param += "&";
			}
			cgi_param += param_name + "=" + param_value;
		}

		/// <summary>
		/// Sends a HEAD request to the given URL. Any failure returns false, including a
		/// non-success status, which HttpWebRequest raises as a WebException.
		/// </summary>
		public static bool RemoteFileExists(string url)
		{
			try
			{
				//Creating the HttpWebRequest
				HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
				//Setting the Request method HEAD, you can also use GET too.
				request.Method = "HEAD";
				//Getting the Web Response.
				HttpWebResponse response = request.GetResponse() as HttpWebResponse;
				//Returns TRUE if the Status code == 200
				return (response.StatusCode == HttpStatusCode.OK);
			}
			catch
			{
				//Any exception will returns false.
				return false;
			}
		}
		
		// return: OK=0, Error=-1
		public int GetResponse( int timeout )
		{
			// Posts cgi_param to URL and loads the reply body as XML into xml_doc. The timeout is
			// in seconds and is applied both to the response wait and to stream reads and writes,
			// so 5 becomes 5000 ms.
			HttpWebRequest httpWebRequest;
			int rcode = 0;

			// An invalid URL makes Create throw; that is reported as -1 before anything is sent.
			try {
				httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
			}catch
			{
				return -1;
			}
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
			httpWebRequest.Timeout = timeout * 1000;   // in sec
			httpWebRequest.ReadWriteTimeout = timeout * 1000;  //in msec
			httpWebRequest.ProtocolVersion = HttpVersion.Version10;  // Favour HTTP 1.0, not 1.1 - Fixes hanging problem.
			httpWebRequest.UseDefaultCredentials = true ; // Use the default credentials from process (meaning IIS authentication can pass through to camera.
			
			// Precondition: set_cgi_param has been called at least once since clear_cgi_param,
			// because GetBytes sits outside the try blocks and throws on a null string. ASCII
			// encoding turns any non-ASCII character into '?'.
			byte[] reqParam = Encoding.ASCII.GetBytes(cgi_param);
            // ContentLength must equal the number of bytes written to the request stream.
            httpWebRequest.ContentLength = reqParam.Length;
			try{
                using (Stream reqStream1 = httpWebRequest.GetRequestStream())
                {
                    try
                    {
                        reqStream1.Write(reqParam, 0, reqParam.Length);
                    }
                    catch (Exception e)
                    {
                        // A write failure is only logged here; it does not set rcode.
                        Console.WriteLine("HttpWebRequest.GetRequestStream:Catch Exception : {0}", e);
                    }
                    finally
                    {
                        reqStream1.Close();
                    }
                }

                // GetResponse throws WebException for network failures and non-success statuses;
                // the outer catch turns these into -1.
                using (System.Net.WebResponse resp = httpWebRequest.GetResponse())
                {
                    StreamReader sr = null;
                    try
                    {
                        sr = new StreamReader(resp.GetResponseStream());
                        // A fresh document is assigned before Load, so a reply that is not
                        // well-formed XML leaves xml_doc empty rather than holding the previous
                        // reply.
                        xml_doc = new XmlDocument();
                        xml_doc.Load(sr);
                    }
                    catch (Exception e)
                    {
                        rcode = -1;
                        Console.WriteLine("WebResponse.GetResponse:Catch Exception : {0}", e);
                        return rcode;
                    }
                    finally
                    {
                        if (sr != null)
                            sr.Close();
                        resp.Close();
                    }
                }
				
			}catch (Exception e)
			{
				rcode = -1;
				Console.WriteLine("WebResponse.GetResponse:Catch Exception : {0}", e);
				return rcode;
			}
			return rcode;
		}
		/// <summary>
		/// Prints an element's name, its full inner text and its attributes, then recurses into its
		/// children. Non-element nodes are skipped, since their text already appears in the
		/// parent's InnerText.
		/// </summary>
		void OutputNode(XmlNode node)
		{
			if (node == null)
				return;
			if( node.NodeType == XmlNodeType.Element ){
				Console.Write( "node_Name:{0}, node_Value={1}, ", node.Name, node.InnerText );
				foreach (XmlAttribute att in node.Attributes)
				{
					Console.Write( "{0}={1}, ", att.Name, att.Value );
				}
				Console.WriteLine();
				// recursive loop of all subnodes
				foreach (XmlNode childNode in node)
				{
					OutputNode(childNode);
				}
			}
		}
		/// <summary>
		/// Debug dump that needs a loaded document with a root element; the only caller in this
		/// class runs it after finding an ErrInfo root.
		/// </summary>
		public void PrintXmlData()
		{
			foreach (XmlNode node in xml_doc.DocumentElement) 
			{
				OutputNode(node);
				if (node.HasChildNodes)
				{
					foreach (XmlNode child in node.ChildNodes)
					{
						OutputNode(child);
					}
				}
			}
		}
		/// <summary>
		/// Month overview (mode 1): appends one hasrec value per date element, in reply order, to a
		/// list that is not cleared first. A date element lacking hasrec throws.
		/// </summary>
		public int ParseXmlToRecMonthData( List<int> hasrec_list, DateTime dp )
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("mode", "1");
			set_cgi_param("year", dp.Year.ToString());
			set_cgi_param("month", dp.Month.ToString());
			Console.WriteLine("ParseXmlToRecMonthData: year={0}, month={1}", dp.Year, dp.Month);
			// Uses a 3-second timeout; on failure hasrec_list is left as it was.
			if( GetResponse(3) != 0 ){
				return -1;
			}
			
			foreach (XmlNode node in xml_doc.SelectNodes("/reclist/month/date"))
			{
				if( node.NodeType == XmlNodeType.Element){
					int hasrec = Convert.ToInt32( node.Attributes["hasrec"].Value );
					hasrec_list.Add( hasrec );
				}
			}
			return 0;
		}
		
		// 判斷該月是否有該天, y : 200X, m : 1~12, d : 1~31
		// return:
		// true : 有該天
		// false: 沒有該天
		bool check_month_day_existed(int yy, int month, int day)
		{
			// Finds the month's last day by stepping just before the start of the next month. The
			// one-argument TimeSpan constructor takes ticks, so 3600 is 0.36 ms. For a leap-year
			// February, the first of March minus that lands on February 29 at 23:59:59.9996, so
			// Day is 29.
			DateTime dt = new DateTime(yy, month, 1);
			DateTime edt;
			TimeSpan tp;
			// December has no following month in the same year. It therefore adds the 30 days from
			// December 1 to December 31, plus 23*3600 ticks, which lands on day 31.
			if(month == 12){
				edt = new DateTime(yy, 12, 31);
				tp = (edt - dt) + new TimeSpan(23 * 3600);
			}else{
				edt = new DateTime(yy, month+1, 1);
				tp = (edt - dt) - new TimeSpan(3600);
			}
			edt = dt + tp;
			// Example: day 31 in a 30-day month returns false.
			if( day > edt.Day ){ return false; }
			return true;
		}
		
		// return:
		// 0:OK
		// -1: Error
		public int ParseXmlToMonRecListData(List<ApfCamRecList>[] rec_list, DateTime dp)
		{
			// Whole-month recording list (mode 2) with a 60-second timeout. rec_list is indexed by
			// day of month, so the array needs at least 32 slots to hold day 31; days absent from
			// the reply keep their old entries.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("year", dp.Year.ToString());
			set_cgi_param("month", dp.Month.ToString());
			set_cgi_param("mode", "2");

			if( GetResponse(60) != 0 ){
				return -1;
			}
			XmlDocument doc = xml_doc;
			if (doc == null)
				return -1;
			
			// Year and month come from the reply, not from dp, and they drive both day validation
			// and the timestamps.
			XmlNode doc_node = doc.SelectSingleNode("/reclist/month");
			if (doc_node == null)
				return -1;
			int yy = Convert.ToInt32( doc_node.Attributes["year"].Value );
			int month = Convert.ToInt32( doc_node.Attributes["id"].Value );
			XmlNodeList n_dates = doc.SelectNodes("/reclist/month/date");
			Console.WriteLine("yy={0}, mm={1}", yy, month );
			foreach (XmlNode node in n_dates){// date node
				if( node.NodeType != XmlNodeType.Element){
					continue;
				}
				int day = Convert.ToInt32( node.Attributes["id"].Value );
				// time_t must fit in a UInt32; a negative or non-numeric value throws here.
				UInt32 base_time_t = Convert.ToUInt32( node.Attributes["time_t"].Value );
				// Skips days that the month does not contain, before they reach the DateTime
				// constructor below.
				if( check_month_day_existed(yy, month, day) == false ){
					continue;
				}
				List<ApfCamRecList> cam_list = new List<ApfCamRecList>();
				// Midnight of that day. stime and etime are offsets in seconds from it, so stime
				// 3600 and etime 5400 give 01:00 to 01:30.
				DateTime cur_d = new DateTime( yy, month, day );
				foreach (XmlNode scam in node.ChildNodes)// cam node
				{
					if( node.NodeType != XmlNodeType.Element){
						continue;
					}
					ApfCamRecList apf_list = new ApfCamRecList();
					int camid = Convert.ToInt32( scam.Attributes["id"].Value );
					apf_list.cam_id = camid;
					apf_list.base_time_t = base_time_t;
					
					List<ApfRecTime> time_list = new List<ApfRecTime>();
					foreach (XmlNode xrt in scam.ChildNodes)// time node
					{
						if( node.NodeType != XmlNodeType.Element){
							continue;
						}
						ApfRecTime rt = new ApfRecTime();
						int sstim = Convert.ToInt32( xrt.Attributes["stime"].Value );
						int setim = Convert.ToInt32( xrt.Attributes["etime"].Value );
						rt.stime = cur_d.AddSeconds(sstim);
						rt.etime = cur_d.AddSeconds(setim);
						
						time_list.Add(rt);
					}
					apf_list.period_list = time_list;
					cam_list.Add(apf_list);
				}
				// Replaces any earlier list stored for this day.
				rec_list[day] = cam_list;
			}
			return 0;
		}
		
		// 200X/06/02 00:00:49 GMT
		// 200X/06/02 [hour*3600+min*60+sec] in seconds
		private int _ParseXmlToRecListData(List<ApfCamRecList> rec_list, DateTime dp, int query_next_day )
		{
			// Shared parser for the day queries. It does not read dp or query_next_day. For every
			// month and date in the reply, it appends one ApfCamRecList per cam element to
			// rec_list, so a reply with several dates yields entries for each.
			XmlDocument doc = xml_doc;
			if (doc == null)
				return -1;
			
			XmlNodeList nodes = doc.SelectNodes("/reclist/month");
			if (nodes == null)
				return -1;
			foreach (XmlNode child in nodes)
			{
				int yy = Convert.ToInt32( child.Attributes["year"].Value );
				int month = Convert.ToInt32( child.Attributes["id"].Value );
				// XPath predicate that selects the dates of this month and year. If two month
				// nodes share the same id and year, each of them picks up both sets of dates.
				string mon_idx = "[@id='"+month.ToString()+"' and @year='"+yy.ToString()+"']";
				string qstr = "/reclist/month" + mon_idx + "/date";
				XmlNodeList n_dates = doc.SelectNodes(qstr);
				foreach (XmlNode node in n_dates)// date node
				{
					if (node.NodeType != XmlNodeType.Element)
						continue;
					int day = Convert.ToInt32( node.Attributes["id"].Value );

					{
						int ival = 0;
						// A negative time_t is rejected up front because the UInt32 conversion
						// below would throw on it. A non-numeric value fails TryParse, passes this
						// check, and then throws in Convert.
						if( int.TryParse(node.Attributes["time_t"].Value, out ival ) == true && ival < 0 ) {
							return -1;
						}
					}
					UInt32 base_time_t = Convert.ToUInt32( node.Attributes["time_t"].Value );
					DateTime cur_d = new DateTime( yy, month, day );
					// Selects the cam elements of this date with a fresh query from the document
					// root.
					string day_idx = qstr + "[@id='"+day.ToString()+"']/cam";
					XmlNodeList cams = doc.SelectNodes(day_idx);
					if(cams == null)
						continue;
					foreach (XmlNode cam in cams)// cam node
					{
						if (cam.NodeType != XmlNodeType.Element)
							continue;
						ApfCamRecList lists = new ApfCamRecList();
						int camid = Convert.ToInt32( cam.Attributes["id"].Value );
						lists.cam_id = camid;
						lists.base_time_t = base_time_t;
						List<ApfRecTime> time_list = new List<ApfRecTime>();
						foreach (XmlNode trec in cam.ChildNodes)
						{
							if (node.NodeType != XmlNodeType.Element)
								continue;
							ApfRecTime rt = new ApfRecTime();
							int sttim = Convert.ToInt32( trec.Attributes["stime"].Value );
							int eptim = Convert.ToInt32( trec.Attributes["etime"].Value );
							rt.stime = cur_d.AddSeconds(sttim);
							rt.etime = cur_d.AddSeconds(eptim);
							time_list.Add(rt);
						}
						lists.period_list = time_list;
						rec_list.Add(lists);
					}
				}
			}
			
			return 0;
		}
		
		// -1: Error
		// 0:OK
		public int ParseXmlToRecListData( int stream_id, List<ApfCamRecList> rec_list, DateTime dp, int query_next_day){
			// Day query for one stream with a 15-second timeout. nextday is sent as given, and the
			// reply goes through _ParseXmlToRecListData, which appends to rec_list.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("year", dp.Year.ToString());
			set_cgi_param("month", dp.Month.ToString());
			set_cgi_param("day", dp.Day.ToString());
			set_cgi_param("stream",stream_id.ToString() );
			set_cgi_param("nextday", query_next_day.ToString() );

			if( GetResponse(15) != 0 ){
				return -1;
			}
			return _ParseXmlToRecListData( rec_list, dp, query_next_day );
		}

		// -1: Error
		// 0:OK
		public int ParseXmlToRecListData( int stream_id, List<ApfCamRecList> rec_list, DateTime dp, int query_next_day, int timeout, TimeLineCtl.NvrPBInfo nvr){
			// Same query with a caller-chosen timeout. When nvr.dev_type is non-zero, it also adds
			// seven fields taken from nvr, sent unescaped like every other value.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("year", dp.Year.ToString());
			set_cgi_param("month", dp.Month.ToString());
			set_cgi_param("day", dp.Day.ToString());
			set_cgi_param("stream",stream_id.ToString() );
			set_cgi_param("nextday", query_next_day.ToString() );
			if( nvr.dev_type != 0 ) {
				set_cgi_param("dev_type", nvr.dev_type.ToString() );
				set_cgi_param("dev_ip", nvr.ip.ToString() );
				set_cgi_param("dev_port", nvr.port.ToString() );
				set_cgi_param("dev_user", nvr.dev_user );
				set_cgi_param("dev_pass", nvr.dev_pass );
				set_cgi_param("cam_id", nvr.cam_id.ToString() );
				// The boolean is encoded as 1 or 0.
				set_cgi_param("dev_use_https", nvr.use_https? "1" : "0" );
			}

			if( GetResponse(timeout) != 0 ){
				return -1;
			}
			return _ParseXmlToRecListData( rec_list, dp, query_next_day );
		}

		// -1: Error
		// 0:OK
		public int ParseXmlToRecListData( List<ApfCamRecList> rec_list, DateTime dp, int query_next_day, int timeout ){
			// Variant that sends no stream field and uses a caller-chosen timeout.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("year", dp.Year.ToString());
			set_cgi_param("month", dp.Month.ToString());
			set_cgi_param("day", dp.Day.ToString());
			set_cgi_param("nextday", query_next_day.ToString() );

			if( GetResponse(timeout) != 0 ){
				return -1;
			}
			return _ParseXmlToRecListData( rec_list, dp, query_next_day );
		}

		// -1: Error
		// 0:OK
		public int ParseXmlToRecListData( List<ApfCamRecList> rec_list, DateTime dp, int query_next_day ){
			// Same request as the previous overload, with the timeout fixed at 15 seconds.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("year", dp.Year.ToString());
			set_cgi_param("month", dp.Month.ToString());
			set_cgi_param("day", dp.Day.ToString());
			set_cgi_param("nextday", query_next_day.ToString() );

			if( GetResponse(15) != 0 ){
				return -1;
			}
			return _ParseXmlToRecListData( rec_list, dp, query_next_day );
		}
		
		/// <summary>
		/// File search (mode 3) with a 60-second timeout, optionally narrowed by cam_mask. Each
		/// period element becomes one ApfInfo appended to apf_list.
		/// </summary>
		public int ParseXmlToRecListData(List<ApfInfo> apf_list, Condition cond)
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("stream", cond.stream_id.ToString());
			set_cgi_param("mode", "3");
			if( cond.cam_mask != null ){
				set_cgi_param("cam_mask", cond.cam_mask);
			}
			set_cgi_param("to_time", cond.from_t.ToString());
			set_cgi_param("from_t", cond.from_t.ToString());
			set_cgi_param("to_t", cond.to_t.ToString());

			if( GetResponse(60) != 0 ){
				return -1;
			}
			
			XmlNodeList nodes = xml_doc.SelectNodes("/reclist/period");
			if (nodes == null)
				return -1;
			foreach (XmlNode child in nodes){
				if (child.NodeType == XmlNodeType.Element){
					char[] delimiterChar = { '-' };
					// The inner text is split on '-' and the pieces are parsed into s_dp and e_dp.
					// Any extra dashes produce more pieces, of which only the first two are used.
					string[] times = child.InnerText.Split(delimiterChar, StringSplitOptions.RemoveEmptyEntries);
					ApfInfo lists = new ApfInfo();
					// cam_id, cam_name, stime, etime and fname are required, and a missing one
					// throws. keep is optional and stays at its default when absent.
					lists.cam = Convert.ToInt32(child.Attributes["cam_id"].Value);// cam_id -> camera id
					lists.label = child.Attributes["cam_name"].Value;
					lists.stime = Convert.ToUInt64(child.Attributes["stime"].Value);
					lists.etime = Convert.ToUInt64(child.Attributes["etime"].Value);
					lists.fname = child.Attributes["fname"].Value;
					if( child.Attributes["keep"] != null ){
						lists.keep = child.Attributes["keep"].Value == "1"? true : false;
					}
					if( times != null ){
						if( times.Count() > 0 ){
							// DateTime.Parse uses the current culture, so the text must match the
							// local date format.
							lists.s_dp = DateTime.Parse(times[0].ToString());
						}
						if( times.Count() > 1 ){
							lists.e_dp = DateTime.Parse(times[1].ToString());
						}
					}
					apf_list.Add(lists);
				}
			}
			Console.WriteLine("==============> return 0, nodes.Count={0}", nodes.Count);
			return 0;
		}
		
        /// <summary>
        /// Reads the error code from an ErrInfo reply: the first errno or error child whose text is
        /// an integer wins. In the sample reply below, errno 0 is returned. Returns -1 when there
        /// is no document, no ErrInfo root, or no numeric child.
        /// </summary>
        public int GetXmlErrorCode()
        {
			XmlDocument doc = xml_doc;
			if (doc == null)
				return -1;
			XmlNode doc_node = doc.SelectSingleNode("/ErrInfo");
			if (doc_node == null)
				return -1;
			// Prints for debugging only; it does not affect the result.
			PrintXmlData();

			// <?xml version='1.0' encoding='utf-8' standalone='no'?><ErrInfo><error>No Error\n</error></ErrInfo>
			foreach (XmlNode node in doc_node.ChildNodes){
				if (node.NodeType == XmlNodeType.Element ){
					if( node.Name == "errno" || node.Name == "error" ){
						int err_code;
						// Non-numeric text, such as the "No Error" message, is skipped so a later
						// numeric child can still be found.
						if( !int.TryParse( node.InnerText, out err_code ) ){ continue; }
						Console.WriteLine("error code={0}", err_code );
						return err_code;
					}
				}
			}
			return -1;
        }
        
        /// <summary>
        /// Sends keep_file with a 5-second timeout for one file and the caller's op code. Returns
        /// the server's error code, or -1 if the request fails.
        /// </summary>
        public int SetFileReserve( string fname, int op )
        {
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "keep_file");
			set_cgi_param("fname", fname);
			set_cgi_param("op", op.ToString());
			if( GetResponse(5) != 0 ){
				return -1;
			}
			return GetXmlErrorCode();
			/*
			<?xml version="1.0" encoding="utf-8" ?> 
			<ErrInfo><errno>0</errno><error>No Error
			</error>
			</ErrInfo>
			*/
        }

		/// <summary>
		/// Single-day query with a 60-second timeout that reads only the first date element. Its id
		/// and time_t are applied to every cam under any date in the reply. A reply with a month
		/// but no date returns 0 and adds nothing.
		/// </summary>
		public int ParseXmlToRecListData( int stream_id, List<ApfCamRecList> rec_list, DateTime dp )
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "list");
			set_cgi_param("year", dp.Year.ToString());
			set_cgi_param("month", dp.Month.ToString());
			set_cgi_param("day", dp.Day.ToString());
			set_cgi_param("stream",stream_id.ToString() );
			if( GetResponse(60) != 0 ){
				return -1;
			}
			XmlDocument doc = xml_doc;
			XmlNode doc_node = doc.SelectSingleNode("/reclist/month");
			if (doc_node == null)
				return -1;
			int yy = Convert.ToInt32( doc_node.Attributes["year"].Value );
			int month = Convert.ToInt32( doc_node.Attributes["id"].Value );
			doc_node = doc.SelectSingleNode("/reclist/month/date");
			if (doc_node == null)
				return 0;
			int day = Convert.ToInt32( doc_node.Attributes["id"].Value );
			UInt32 base_time_t = Convert.ToUInt32( doc_node.Attributes["time_t"].Value );
			DateTime cur_d = new DateTime( yy, month, day );
			foreach (XmlNode node in doc.SelectNodes("/reclist/month/date/cam")){// cam node
				if (doc_node.NodeType == XmlNodeType.Element){
					ApfCamRecList lists = new ApfCamRecList();
					int camid = Convert.ToInt32( node.Attributes["id"].Value );
					lists.cam_id = camid;
					lists.base_time_t = base_time_t;
					List<ApfRecTime> time_list = new List<ApfRecTime>();
					foreach (XmlNode child in node.ChildNodes){// time node
						if (doc_node.NodeType == XmlNodeType.Element){
							ApfRecTime rt = new ApfRecTime();
							int sttim = Convert.ToInt32( child.Attributes["stime"].Value );
							int eptim = Convert.ToInt32( child.Attributes["etime"].Value );
							rt.stime = cur_d.AddSeconds(sttim);
							rt.etime = cur_d.AddSeconds(eptim);
							time_list.Add(rt);
						}
					}
					lists.period_list = time_list;
					rec_list.Add(lists);
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Fetches camera settings with a 5-second timeout. GetConfigData sends the same request
		/// with a 30-second timeout.
		/// </summary>
		public int GetCamNames( List<CamCfg> cams )
		{
			// command=get_cam_name&name=admin&passwd=
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get_cam_name");
			if( GetResponse(5) != 0 ){   // default 5 sec
				return -1;
			}
			return ParseXmlToConfigData( cams );
		}
		
		/*
		<?xml version="1.0" encoding="utf-8"?>
		<CamInfo>
			<camera id="0">
				<enable>1</enable>
				<audio>0</audio>
				<name>GUID-1</name>
			</camera>
			<camera id="1">
				<enable>1</enable>
				<audio>0</audio>
				<name>GUID-2</name>
			</camera>
			<camera id="2">
				<enable>1</enable>
				<audio>0</audio>
				<name>GUID-3</name>
			</camera>
			<camera id="3">
				<enable>1</enable>
				<audio>0</audio>
				<name>GUID-4</name>
			</camera>
			<mic />
		</CamInfo>
		*/
		int ParseXmlToConfigData( List<CamCfg> cams )
		{
			// Turns each camera element into a CamCfg appended to cams. cam_id counts camera
			// elements in order and is used to find nested blocks again by @id. The reply's ids
			// must therefore be 0, 1, 2 in document order; otherwise a block is read from another
			// camera, or the lookup returns null and throws.
			XmlDocument doc = xml_doc;
			XmlNodeList n_cams = doc.SelectNodes("/CamInfo/camera");
			int cam_id = 0;
			foreach (XmlNode cam in n_cams){// cam node
				CamCfg newcam = new CamCfg();
				foreach (XmlNode child in cam.ChildNodes){// attribute node
					if (child.NodeType != XmlNodeType.Element)
					    continue;
					if (child.Name == "enable"){
						newcam.enable = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "audio"){
						newcam.audio = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "name"){
						newcam.name = child.InnerText;
					}else if (child.Name == "info_attr"){
						string ididx = "[@id='" + cam_id.ToString() + "']";
						string idxpath = "/CamInfo/camera" + ididx + "/info_attr";
						XmlNode info_attr = doc.SelectSingleNode(idxpath);
						foreach (XmlNode info in info_attr.ChildNodes){
							if (info.NodeType != XmlNodeType.Element)
				    			continue;
							if (info.Name == "enable"){
								newcam.info.enable = Convert.ToUInt16(info.InnerText);
							}else if (info.Name == "position"){
								newcam.info.position = Convert.ToUInt16(info.InnerText);
							}else if (info.Name == "color_fg"){
								newcam.info.color_fg = Convert.ToUInt16(info.InnerText);
							}else if (info.Name == "color_bg"){
								newcam.info.color_bg = Convert.ToUInt16(info.InnerText);
							}
						}
					}else if (child.Name == "dev_attr"){
						string ididx = "[@id='" + cam_id.ToString() + "']";
						string idxpath = "/CamInfo/camera" + ididx + "/dev_attr";
						XmlNode info_attr = doc.SelectSingleNode(idxpath);
						foreach (XmlNode info in info_attr.ChildNodes){
							if (info.NodeType != XmlNodeType.Element)
				    			continue;
							if (info.Name == "dev_id"){
								newcam.device.dev_id = Convert.ToInt32(info.InnerText);
							}else if (info.Name == "port"){
								newcam.device.port = Convert.ToUInt16(info.InnerText);
							}else if (info.Name == "chan_idx"){
								newcam.device.chan_idx = Convert.ToInt16(info.InnerText);
							}else if (info.Name == "addr"){
								newcam.device.addr = info.InnerText;
							}else if (info.Name == "user"){
								newcam.device.user = info.InnerText;
							}else if (info.Name == "pass"){
								newcam.device.pass = info.InnerText;
							}
						}
					}else if (child.Name == "stream_opt"){
						string ididx = "[@id='" + cam_id.ToString() + "']";
						string idxpath = "/CamInfo/camera" + ididx + "/stream_opt";
						XmlNodeList opt_list = doc.SelectNodes(idxpath);
						foreach (XmlNode o in opt_list){
							// For every stream_opt element, reads stream ids 0 and 1 and adds two
							// StreamOpt entries to newcam.opt. A missing stream id leaves
							// stream_opt null and throws.
							for( int i_opt = 0; i_opt < 2; i_opt++ ){
								string stream_id = "/stream[@id='"+i_opt.ToString()+"']";
								XmlNode stream_opt = doc.SelectSingleNode(idxpath + stream_id);
								StreamOpt newopt = new StreamOpt();
								foreach (XmlNode opt in stream_opt.ChildNodes){
									if (opt.NodeType != XmlNodeType.Element)
					    				continue;
									if (opt.Name == "codec"){
										newopt.codec = Convert.ToInt16(opt.InnerText);
									}else if (opt.Name == "protocol"){
										newopt.protocol = Convert.ToUInt16(opt.InnerText);
									}else if (opt.Name == "url"){
										newopt.url = opt.InnerText;
									}
								}
								newcam.opt.Add(newopt);
							}
						}
					}
				}
				cams.Add(newcam);
				cam_id++;
			}
			return 0;
		}
		
		/// <summary>
		/// Reads digital input and output counts from NVRInfo with a 5-second timeout. A count
		/// absent from the reply leaves its ref argument unchanged.
		/// </summary>
		public int get_dio_num( ref int din_num, ref int dout_num )
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get");
			if( GetResponse(5) != 0 ){	// default 5 sec
				return -1;
			}

			XmlDocument doc = xml_doc;
			XmlNode node = doc.SelectSingleNode("/NVRInfo");
			if( node == null ){ return -1; }
			foreach (XmlNode child in node.ChildNodes){
				if( child.NodeType == XmlNodeType.Element ){
					if( child.Name == "din_num"  ){ din_num = Convert.ToInt32(child.InnerText); }
					else if( child.Name == "dout_num" ){ dout_num = Convert.ToInt32(child.InnerText); }
				}
			}
			return 0;
		}
		
		// cond != null : use if to filter (not support multi-day, query tagged data is clipped inside helf hour)
		public int ParseXmlToTagData( List<TagData> tag_list, Condition cond, bool check_soyal )
		{
			// Tag query with a 30-second timeout. With cond given, from_t and to_t are sent only
			// when positive, cam_mask only when not empty, and tag_name escaped and only when not
			// empty. A null cond sends only the login, action and optional soyal flag.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get");
			if( check_soyal ){
				set_cgi_param("soyal", "1");
			}
			if( cond != null ){
				if(cond.from_t > 0 ){
					set_cgi_param("from_t", cond.from_t.ToString() );
				}
				if(cond.to_t > 0 ){
					set_cgi_param("to_t", cond.to_t.ToString() );
				}
				if(cond.cam_mask != ""){
					set_cgi_param("cam_mask", cond.cam_mask );
				}
				if(cond.tag_name != "" ){
					set_cgi_param("tag", Uri.EscapeDataString(cond.tag_name) );
				}
			}
			if( GetResponse(30) != 0 ){
				return -1;
			}
			XmlDocument doc = xml_doc;
			if (doc == null)
				return -1;
			foreach (XmlNode tag in doc.SelectNodes("/TagInfo/tag"))// tag node
			{
				if (tag.NodeType != XmlNodeType.Element)
					continue;
				TagData tg = new TagData();
				if (tag.Name == "tag"){
					tg.camid = Convert.ToInt32(tag.Attributes["camid"].Value);
					// The camid and time_t attributes are required; time_t is read as a signed
					// 32-bit value.
					tg.time_t = Convert.ToInt32(tag.Attributes["time_t"].Value);
					// Trim removes the whitespace around the tag text.
					tg.name = tag.InnerText.Trim();
					tag_list.Add(tg);
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Same request as GetCamNames, with a 30-second timeout.
		/// </summary>
		public int GetConfigData( List<CamCfg> cams )
		{
			// command=get_cam_name&name=admin&passwd=
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get_cam_name");
			if( GetResponse(30) != 0 ){
				return -1;
			}
			return ParseXmlToConfigData( cams );
		}

		/// <summary>
		/// Caller clears cgi_param first. Adds the login, the time and line ranges, an optional
		/// escaped remark, the descending flag, the language, and the event0/arg0 through
		/// event(n-1)/arg(n-1) pairs. events and arg must each hold at least n_events items.
		/// </summary>
		void set_cgi_param_list(ELogCondition elogcdtn, string lang) {
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get");
			set_cgi_param("from_t", elogcdtn.from_t.ToString());
			set_cgi_param("to_t", elogcdtn.to_t.ToString());
			set_cgi_param("from_ln", elogcdtn.from_ln.ToString());
			set_cgi_param("to_ln", elogcdtn.to_ln.ToString());
			if( elogcdtn.remark != null && elogcdtn.remark != "" ){
				set_cgi_param("remark",Uri.EscapeDataString(elogcdtn.remark) );
			}
			set_cgi_param("decending","1");
			set_cgi_param("lang", lang);
			// msglog with events
			for (int i = 0; elogcdtn != null && i < elogcdtn.n_events; i++) {
				set_cgi_param(string.Format("event{0}", i), elogcdtn.events[i]);
				set_cgi_param(string.Format("arg{0}", i), elogcdtn.arg[i]);
				Console.WriteLine("{0} {1}", elogcdtn.events[i], elogcdtn.arg[i]);
			}
		}
		// return
		// 0: sucess
		// -1: http error
		public int SaveConfigData(ELogCondition elogcdtn, string lang) {
			// Sends the event-log query built by set_cgi_param_list with a 20-second timeout and
			// returns only whether a reply was loaded. The reply stays in xml_doc for
			// ParseXmlToConfigData(eventlog_list, logcfg).
			clear_cgi_param();
			
			set_cgi_param_list(elogcdtn, lang);

			if (GetResponse(20) != 0) {
				return -1;
			}
			return 0;
		}
		
		// 1 Record:1981/04/01 07:00:00 LC ch_0_cam_1  press Down for 240 seconds.
		// all logs needed to filter
		public int ParseXmlToConfigData(List<EventLog> eventlog_list, EvelogConfig logcfg) {
			// 判斷空資料，避免搜尋結果為空，百當--
			if (xml_doc == null) {
				return 0;
			}
			XmlDocument doc = xml_doc;
			// Returns the nlog_event count and stores nlog_all in logcfg.total_num. Each log
			// element becomes one EventLog appended in reply order. When either count or the log
			// list is missing, returns 0 without touching logcfg.
			XmlNode nlog_event  = doc.SelectSingleNode("/EventLog/nlog_event");
			XmlNode nlog_all = doc.SelectSingleNode("/EventLog/nlog_all");
			XmlNodeList log_list = doc.SelectNodes("/EventLog/log");
			if (nlog_event == null || nlog_all == null || log_list == null)
				return 0;
			logcfg.total_num = 0;
			// nlog_all must be numeric and empty text throws here, whereas nlog_event below treats
			// empty text as 0.
			logcfg.total_num = Convert.ToInt32(nlog_all.InnerText);


			int i;

			foreach (XmlNode i_log in log_list) {
				EventLog log = new EventLog();
				foreach (XmlNode log_item in i_log.ChildNodes) {
					if (log_item.NodeType == XmlNodeType.Element) {
						if (log_item.Name == "event") {
							log.Event = log_item.InnerText.Trim();
							// id, arg and event_cam are optional and keep their defaults when
							// absent.
							if (log_item.Attributes["id"] != null) {
								log.type = Convert.ToInt32(log_item.Attributes["id"].Value);
							}
							if (log_item.Attributes["arg"] != null) {
								log.arg = Convert.ToInt32(log_item.Attributes["arg"].Value);
							}
							if (log_item.Attributes["event_cam"] != null) {
								log.event_cam = Convert.ToInt32(log_item.Attributes["event_cam"].Value);
							}
						} else if (log_item.Name == "stime") {
							log.stime = log_item.InnerText.Trim();
						} else if (log_item.Name == "etime") {
							log.etime = log_item.InnerText.Trim();
						} else if (log_item.Name == "acts_str") {
							log.acts_str = log_item.InnerText.Trim();
						}else if (log_item.Name == "remark") {
							log.remark = log_item.InnerText.Trim();
						}else if (log_item.Name == "jpgfname") {
							log.jpgfname = log_item.InnerText.Trim();
						}
					}
				}
				eventlog_list.Add(log);
			}

			i = 0;
			if( nlog_event.InnerText != "" ){
				i = Convert.ToInt32( nlog_event.InnerText );
			}
			return i;
		}
		
		public int ParseXmlToConfigData( List<RecConfig> reccfg_list )
		{
			XmlDocument doc = xml_doc;	
			XmlNodeList n_camera = doc.SelectNodes("/RecdInfo/camera");
			int cam_id = 0;
			foreach (XmlNode cam in n_camera){// camera node
				RecConfig recfg = new RecConfig();

				foreach (XmlNode child in cam.ChildNodes){// rec-config node
					if (child.NodeType != XmlNodeType.Element)
					    continue;
					// Each element name is mapped to a RecConfig field; the pr_ev_secs element
					// fills pre_ev_secs.
					if (child.Name == "active"){
						recfg.active = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "keep_days"){
						recfg.keep_days = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "record_mode"){
						recfg.record_mode = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "pr_ev_secs"){
						recfg.pre_ev_secs = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "post_ev_secs"){
						recfg.post_ev_secs = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "mo_mask"){
						recfg.mo_mask = Convert.ToUInt64(child.InnerText);
					}else if (child.Name == "di_mask"){
						recfg.di_mask = Convert.ToUInt64(child.InnerText);
					}else if (child.Name == "schedule_num"){
						recfg.nschs = Convert.ToUInt16(child.InnerText);
					}else if (child.Name == "schedule"){
						// Runs once per schedule child, and each run reselects every schedule of
						// the camera. A camera with three schedule elements therefore ends with
						// schs holding the last run's full list of three.
						string ididx = "[@id='" + cam_id.ToString() + "']";
						string idxpath = "/RecdInfo/camera" + ididx + "/schedule";
						XmlNodeList sc_lists = doc.SelectNodes(idxpath);
						List<RecSchedule> scheds = new List<RecSchedule>();
						foreach (XmlNode sc_sched in sc_lists){// schedule node
							RecSchedule sched = new RecSchedule();
							foreach (XmlNode child1 in sc_sched.ChildNodes){
								if (child1.NodeType != XmlNodeType.Element)
					    			continue;
					    		if (child1.Name == "time_period"){
									sched.tp = new TimePeriod();
									// wday, stime and etime are read as attributes of time_period;
									// other attributes are ignored.
									foreach (XmlAttribute att in child1.Attributes){
										if (att.Name == "wday"){
											sched.tp.wday = Convert.ToUInt16(att.Value);
										}else if (att.Name == "stime"){
											sched.tp.stime = Convert.ToUInt64(att.Value);
										}else if (att.Name == "etime"){
											sched.tp.etime = Convert.ToUInt64(att.Value);
										}
									}
								}else if (child1.Name == "record_mode"){
									sched.record_mode = Convert.ToUInt16(child1.InnerText);
								}else if (child1.Name == "pr_ev_secs"){
									sched.pre_ev_secs = Convert.ToUInt16(child1.InnerText);
								}else if (child1.Name == "post_ev_secs"){
									sched.post_ev_secs = Convert.ToUInt16(child1.InnerText);
								}else if (child1.Name == "mo_mask"){
									sched.mo_mask = Convert.ToUInt64(child1.InnerText);
								}else if (child1.Name == "di_mask"){
									sched.di_mask = Convert.ToUInt64(child1.InnerText);
								}
							}
							scheds.Add(sched);
						}
						recfg.schs = scheds;
					}
				}
				reccfg_list.Add(recfg);
				cam_id++;
			}
			return 0;
		}
		
		// return code:
		//   0 succeed
		//   -1 failed
		public int start_export_avi_osd_status( string video_file, ref int status_pid, ref string avi_fname)
		{
			// Starts an AVI export with overlay for video_file, with a 4-second request. Returns
			// status_pid and avi_fname for polling with check_export_avi_osd_status. The outcome
			// is judged only from xml_doc, and a field missing from the reply leaves its ref
			// argument unchanged.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get" );
			set_cgi_param("type", "video_file" );
			set_cgi_param("fname", video_file );
			set_cgi_param("avi", "1" );
			set_cgi_param("osd", "1" );
			this.GetResponse(4);

			if (xml_doc == null)
				return -1;
			XmlDocument doc = xml_doc;
			XmlNode info_node = doc.SelectSingleNode("/ExportOSDInfo");
			if (info_node == null)
				return -1;
			foreach (XmlNode info_child in info_node.ChildNodes)
			{
				if (info_child.NodeType == XmlNodeType.Element)
				{
					if (info_child.Name == "status_pid")
					{
						status_pid = Convert.ToInt32(info_child.InnerText);
					}
					if (info_child.Name == "avi_fname")
					{
						avi_fname = info_child.InnerText;
					}
				}
			}
			return 0;
		}

		public int check_export_avi_osd_status( int status_pid, string avi_fname, ref ulong fsize, ref int done)
		{
			// Polls an export started by start_export_avi_osd_status or export_lapse. fsize and
			// done are copied from the fsize and export_done elements when present, and left
			// unchanged otherwise.
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get");
			set_cgi_param("type", "export_osd_status");
			set_cgi_param("avi_fname", avi_fname);
			set_cgi_param("status_pid", status_pid.ToString());
			this.GetResponse(4);
		
			if (xml_doc == null)
				return -1;
			XmlDocument doc = xml_doc;
			XmlNode info_node = doc.SelectSingleNode("/ExportOSDInfo");
			if (info_node == null)
				return -1;
			foreach (XmlNode info_child in info_node.ChildNodes)
			{
				if (info_child.NodeType == XmlNodeType.Element)
				{
					if (info_child.Name == "export_done")
					{
						done = Convert.ToInt32(info_child.InnerText);
					}
					if (info_child.Name == "fsize")
					{
						fsize = Convert.ToUInt64(info_child.InnerText);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Fetches NVRInfo with a 3-second timeout and returns the text of the element named by
		/// parm. parm is appended to the XPath, so a value such as a/b selects a nested element.
		/// </summary>
		public int get_sysvars_param( string parm, ref string val )
		{
			int rcode;
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get" );
			if((rcode = this.GetResponse(3))!=0){ return rcode; }
			if (xml_doc == null)
				return -1;
			XmlDocument doc = xml_doc;
			XmlNode node = doc.SelectSingleNode("/NVRInfo/"+parm);
			if( node == null ){ return -1; }
			val = node.InnerText;
			return 0;
		}

		/// <summary>
		/// Queries EcLog records with a 5-second timeout. Zero numbers and null or empty strings in
		/// cond are left out of the request. nlogs is the root's nn attribute, not a count of the
		/// Log elements appended.
		/// </summary>
		public int get_eclog_data( EcCondition cond, List<EcLog> eclog_list, ref int nlogs )
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get" );

			if( cond.from_t != 0 ) { set_cgi_param("from_t", cond.from_t.ToString() ); }
			if( cond.to_t != 0 ) { set_cgi_param("to_t", cond.to_t.ToString() ); }
			if( cond.from_ln != 0 ) { set_cgi_param("from_ln", cond.from_ln.ToString() ); }
			if( cond.to_ln != 0 ) { set_cgi_param("to_ln", cond.to_ln.ToString() ); }
			if( cond.order_no != null && cond.order_no != "" ) { set_cgi_param("order_no", cond.order_no ); }
			if( cond.store_id != null && cond.store_id != "" ) { set_cgi_param("store_id", cond.store_id ); }
			if( cond.user_id != null && cond.user_id != "" ) { set_cgi_param("user_id", cond.user_id ); }
			if( cond.cam_no != null && cond.cam_no != "" ) { set_cgi_param("cam_no", cond.cam_no ); }
			if( cond.box_barcode != null && cond.box_barcode != "" ) { set_cgi_param("box_barcode", cond.box_barcode ); }

			int rcode;
			if((rcode = this.GetResponse(5))!=0){ return rcode; }
			if (xml_doc == null)
				return -1;
			XmlDocument doc = xml_doc;
			XmlNode node = doc.SelectSingleNode("/EcLog");
			if( node == null ){ return -1; }
			if( node.Attributes["nn"] == null ){ return -1; }

			nlogs = Convert.ToInt32( node.Attributes["nn"].Value );
			if( eclog_list == null ) {
				eclog_list = new List<EcLog>();
			}
			foreach (XmlNode log_node in doc.SelectNodes("/EcLog/Log")){// log node
				if (log_node.NodeType != XmlNodeType.Element)
					continue;
				EcLog log = new EcLog();
				foreach (XmlNode child in log_node){
					if (child.NodeType != XmlNodeType.Element)
						continue;
					if (child.Name == "order_no") {
						log.order_no = child.InnerText;
					} else if (child.Name == "status") {
						log.status= child.InnerText;
					} else if (child.Name == "user_id") {
						log.user_id = child.InnerText;
					} else if (child.Name == "box_barcode") {
						log.box_barcode = child.InnerText;
					} else if (child.Name == "route_id") {
						log.route_id = child.InnerText;
					} else if (child.Name == "store_id") {
						log.store_id = child.InnerText;
					} else if (child.Name == "cam_no") {
						log.cam_no = child.InnerText;
					} else if (child.Name == "quality_time") {
						log.quality_time = child.InnerText;
					} else if (child.Name == "i_quality_time") {
						// i_quality_time must parse as an unsigned integer; the other fields are
						// kept as text.
						log.i_quality_time = Convert.ToUInt64(child.InnerText);
					}
				}
				eclog_list.Add(log);
			}
			return 0;
		}

		/// <summary>
		/// Same flow as get_eclog_data for goods records, always adding vendor=upcc. broken_type is
		/// sent only when non-zero and is parsed back as an int.
		/// </summary>
		public int get_goodslog_data(GoodsCondition cond, List<GoodsLog> log_list, ref int nlogs) {
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "get");
			set_cgi_param("vendor", "upcc");

			if (cond.from_t != 0) { set_cgi_param("from_t", cond.from_t.ToString()); }
			if (cond.to_t != 0) { set_cgi_param("to_t", cond.to_t.ToString()); }
			if (cond.from_ln != 0) { set_cgi_param("from_ln", cond.from_ln.ToString()); }
			if (cond.to_ln != 0) { set_cgi_param("to_ln", cond.to_ln.ToString()); }
			if (cond.order_no != null && cond.order_no != "") { set_cgi_param("order_no", cond.order_no); }
			if (cond.product_no != null && cond.product_no != "") { set_cgi_param("product_no", cond.product_no); }
			if (cond.process_day != null && cond.process_day != "") { set_cgi_param("process_day", cond.process_day); }
			if (cond.shop_no != null && cond.shop_no != "") { set_cgi_param("shop_no", cond.shop_no); }
			if (cond.broken_type != 0) { set_cgi_param("broken_type", cond.broken_type.ToString()); }

			int rcode;
			if ((rcode = this.GetResponse(5)) != 0) { return rcode; }
			if (xml_doc == null)
				return -1;
			XmlDocument doc = xml_doc;
			XmlNode node = doc.SelectSingleNode("/EcLog");
			if (node == null) { return -1; }
			if (node.Attributes["nn"] == null) { return -1; }

			nlogs = Convert.ToInt32(node.Attributes["nn"].Value);
			if (log_list == null) {
				log_list = new List<GoodsLog>();
			}
			foreach (XmlNode log_node in doc.SelectNodes("/EcLog/Log")) {// log node
				if (log_node.NodeType != XmlNodeType.Element)
					continue;
				GoodsLog log = new GoodsLog();
				foreach (XmlNode child in log_node) {
					if (child.NodeType != XmlNodeType.Element)
						continue;
                    if (child.Name == "order_no") {
                        log.order_no = child.InnerText;
                    } else if (child.Name == "product_no") {
                        log.product_no = child.InnerText;
                    } else if (child.Name == "product_name") {
                        log.product_name = child.InnerText;
                    } else if (child.Name == "shop_no") {
                        log.shop_no = child.InnerText;
                    } else if (child.Name == "shop_name") {
                        log.shop_name = child.InnerText;
					} else if (child.Name == "broken_type") {
						log.broken_type = Convert.ToInt32(child.InnerText);
					} else if (child.Name == "process_day") {
                        log.process_day = child.InnerText;
                    } else if (child.Name == "confirm_time") {
                        log.confirm_time = child.InnerText;
					} else if (child.Name == "i_confirm_time") {
						log.i_confirm_time = Convert.ToUInt64(child.InnerText);
                    }
				}
				log_list.Add(log);
			}
			return 0;
		}

		/// <summary>
		/// Sets is_renralio from the first model element of NVRInfo: true only for one exact model
		/// string. If there is no model element, it still returns 0 and leaves is_renralio
		/// unchanged.
		/// </summary>
		public int check_renralio_model( ref bool is_renralio )
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get" );

			if( this.GetResponse(5) != 0){ return -1; }
			if (xml_doc == null)
				return -1;
			XmlDocument doc = xml_doc;
			XmlNode node = doc.SelectSingleNode("/NVRInfo");
			if( node == null ){ return -1; }
			foreach (XmlNode child in node.ChildNodes){
				if( child.NodeType == XmlNodeType.Element ){
					if( child.Name == "model" ){
						if( child.InnerText == "HDVR1600" ){ is_renralio = true; }else{ is_renralio = false; }
						return 0;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Starts a time-lapse export of cam_id over cond's range, sending nsecs as dst_nsecs and
		/// the overlay flag only when osd is 1.
		/// </summary>
		public int export_lapse( Condition cond, int cam_id, int nsecs, int osd, ref int status_pid, ref string avi_fname )
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get");
			set_cgi_param("type", "export_lapse");
			set_cgi_param("from_t", cond.from_t.ToString());
			set_cgi_param("to_t", cond.to_t.ToString());
			set_cgi_param("cam_idx", cam_id.ToString());
			set_cgi_param("dst_nsecs", nsecs.ToString());
			if( osd == 1) { set_cgi_param("osd", "1");}
			this.GetResponse(5);
			if (xml_doc == null)
				return -1;
			XmlDocument doc = xml_doc;
			if (doc == null)
				return -1;
			XmlNode info_node = doc.SelectSingleNode("/ExportOSDInfo");
			if (info_node == null)
				return -1;

			// Reset before parsing, so a reply without these elements yields 0 and an empty name.
			status_pid = 0;
			avi_fname = "";
			foreach (XmlNode info_child in info_node.ChildNodes){
				if (info_child.NodeType == XmlNodeType.Element){
					if (info_child.Name == "status_pid"){
						status_pid = Convert.ToInt32(info_child.InnerText);
					}
					if (info_child.Name == "avi_fname"){
						avi_fname = info_child.InnerText;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Reads three user event names from EventCfg with a 5-second timeout. Each ref string is
		/// written only if it was non-null on entry, so passing null skips that name. A missing
		/// element returns -1, possibly after earlier names were already written.
		/// </summary>
		public int GetUserEventName( ref string usr1_name, ref string usr2_name, ref string usr3_name )
		{
			clear_cgi_param();
			set_cgi_param("name", name );
			set_cgi_param("passwd", passwd );
			set_cgi_param("action", "get_usr_event_name");
			if( GetResponse(5) != 0 ){   // default 5 sec
				return -1;
			}
			XmlDocument doc = xml_doc;
			if (doc == null)
				return -1;
			XmlNode xml_node = null;
			xml_node = doc.SelectSingleNode("/EventCfg/user1_event");
			if (xml_node == null)
				return -1;
			if( usr1_name != null ){ usr1_name = xml_node.InnerText; }

			xml_node = doc.SelectSingleNode("/EventCfg/user2_event");
			if (xml_node == null)
				return -1;
			if( usr2_name != null ){ usr2_name = xml_node.InnerText; }

			xml_node = doc.SelectSingleNode("/EventCfg/user3_event");
			if (xml_node == null)
				return -1;
			if( usr3_name != null ){ usr3_name = xml_node.InnerText; }
			return 0;
		}
	}
}
