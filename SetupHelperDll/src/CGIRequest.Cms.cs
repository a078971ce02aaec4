/*
 * Builds CGI requests for CMS accounts, views, devices, event logs and CCS event forwarding, and
 * turns the XML replies into CMS_User, CMS_View, CMS_Device and CMS_Event objects. Each request
 * method runs the same steps in order: clear the shared parameter set, add the name and passwd
 * fields, add an action and its arguments, then call GetResponse and treat any nonzero result as
 * failure. Methods that return data then walk the shared xml_doc, so they rely on the GetResponse
 * call that has just run. online_result and offline_result send nothing and only inspect whatever
 * xml_doc already holds, so they must follow a request. Apart from those two, which can also
 * return a parsed error code, the public methods return 0 on success and -1 on failure.
 */
using TalvaTor;
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace SetupHelperDll
{
	public partial class CGIRequest
	{
        #region CMS
		/// <summary>
		/// Fills user from the child elements of one account node, and is shared by CmsLogin and
		/// ParseXmlToCMSAccInfo. Unknown elements are skipped, and fields with no matching element
		/// keep the values the caller's constructor gave them. Numeric fields go through Convert,
		/// so non-numeric text throws a FormatException instead of being ignored.
		/// </summary>
		void parseXmlNodeToCmsAccInfo(XmlNode user_node, CMS_User user)
		{
            // Null input does nothing, so CmsLogin still returns 0 when the reply has no AccInfo
            // node.
            if (user_node == null || user == null) return;

            // Only direct children are examined here; device details sit one level deeper and are
            // read inside the device branch.
            foreach (XmlNode sub_node in user_node.ChildNodes)
            {
                if (sub_node.NodeType == XmlNodeType.Element)
                {
                    if (sub_node.Name == "id") user.Id = Convert.ToInt32(sub_node.InnerText);
                    else if (sub_node.Name == "user_name") user.User = sub_node.InnerText;
                    else if (sub_node.Name == "user_pass") user.Password = sub_node.InnerText;
                    else if (sub_node.Name == "group") user.Group = sub_node.InnerText;
                    else if (sub_node.Name == "auth") user.Auth = Convert.ToInt64(sub_node.InnerText);
                    else if (sub_node.Name == "device")
                    {
                        // Each device element starts from these defaults. Any child element
                        // present below overwrites the matching field, and absent ones keep the
                        // default.
                        CMS_Device device_dummy = new CMS_Device(0, 0, 0, "nvr", "", 80, "admin", "1234", "0;0;0", "", "", "");
                        // In account replies, id and nvrid are attributes, not child elements. A
                        // missing attribute makes the indexer return null, and the Value access
                        // then throws.
                        device_dummy.Id = Convert.ToInt32(sub_node.Attributes["id"].Value);
                        device_dummy.NvrId = Convert.ToInt32(sub_node.Attributes["nvrid"].Value);
                        foreach (XmlNode device_node in sub_node.ChildNodes)
                        {
                            if (device_node.NodeType == XmlNodeType.Element)
                            {
                                if (device_node.Name == "name") device_dummy.Alias = device_node.InnerText;
                                else if (device_node.Name == "ownid") device_dummy.OwnerId = Convert.ToInt32(device_node.InnerText);
                                else if (device_node.Name == "usessl")
                                {
                                    // Trim lets a "1" with surrounding whitespace count as
                                    // enabled. Any other text, including "true", gives 0.
                                    if (device_node.InnerText.Trim() == "1")
                                        device_dummy.UseSSL = 1;
                                    else
                                        device_dummy.UseSSL = 0;
                                }
                                else if (device_node.Name == "httpsport")
                                {
                                    device_dummy.HttpsPort = Convert.ToInt32(device_node.InnerText);
                                }
                                else if (device_node.Name == "webport") device_dummy.HttpPort = Convert.ToInt32(device_node.InnerText);
                                else if (device_node.Name == "dataport") device_dummy.StreamingPort = Convert.ToInt32(device_node.InnerText);
                                else if (device_node.Name == "user") device_dummy.LoginUser = device_node.InnerText;
                                else if (device_node.Name == "pass") device_dummy.LoginPass = device_node.InnerText;
                                else if (device_node.Name == "addr") device_dummy.IPAddress = device_node.InnerText;
                                else if (device_node.Name == "uuid") device_dummy.DeviceUUID = device_node.InnerText;
                                else if (device_node.Name == "chmask")
                                {
                                    // An empty chmask element leaves ChannelList and ChannelNum as
                                    // the constructor set them. The bits come from the value and
                                    // num attributes, not from the element text.
                                    if (device_node.InnerText != "")
                                    {
                                        UInt64 value = Convert.ToUInt64(device_node.Attributes["value"].Value);
                                        int num = Convert.ToInt32(device_node.Attributes["num"].Value);

                                        // A new list replaces any earlier one, so if chmask
                                        // appears twice only the last mask counts.
                                        device_dummy.ChannelList = new List<short>();
                                        for (int i = 0; i < num; i++)
                                        {
                                            // Bit i set means channel i is listed. For example,
                                            // value 5 (binary 101) with num 4 tests bits 0 to 3
                                            // and yields ChannelList {0, 2}. For i of 64 or more,
                                            // C# keeps only the low six bits of a ulong shift
                                            // count, so bit 0 would be tested again.
                                            if ((value & ((UInt64)1 << i)) != 0)
                                            {
                                                // device i channel is available
                                                device_dummy.ChannelList.Add((short)i);
                                            }
                                        }
                                        // ChannelNum becomes the number of set bits, not num. In
                                        // the example above it is 2, not 4.
                                        device_dummy.ChannelNum = (short)device_dummy.ChannelList.Count();
                                    }
                                }
                                else if (device_node.Name == "dimask")
                                {
                                    // Digital inputs use the same scheme as chmask. Value 12
                                    // (binary 1100) with num 4 gives DinList {2, 3} and DinNum 2.
                                    if (device_node.InnerText != "")
                                    {
                                        UInt64 value = Convert.ToUInt64(device_node.Attributes["value"].Value);
                                        int num = Convert.ToInt32(device_node.Attributes["num"].Value);

                                        device_dummy.DinList = new List<short>();
                                        for (int i = 0; i < num; i++)
                                        {
                                            if ((value & ((UInt64)1 << i)) != 0)
                                            {
                                                // device i din is available
                                                device_dummy.DinList.Add((short)i);
                                            }
                                        }
                                        device_dummy.DinNum = (short)device_dummy.DinList.Count();
                                    }
                                }
                                else if (device_node.Name == "domask")
                                {
                                    // Digital outputs use the same scheme. Value 1 with num 8
                                    // gives DoutList {0} and DoutNum 1.
                                    if (device_node.InnerText != "")
                                    {
                                        UInt64 value = Convert.ToUInt64(device_node.Attributes["value"].Value);
                                        int num = Convert.ToInt32(device_node.Attributes["num"].Value);

                                        device_dummy.DoutList = new List<short>();
                                        for (int i = 0; i < num; i++)
                                        {
                                            if ((value & ((UInt64)1 << i)) != 0)
                                            {
                                                // device i dout is available
                                                device_dummy.DoutList.Add((short)i);
                                            }
                                        }
                                        device_dummy.DoutNum = (short)device_dummy.DoutList.Count();
                                    }
                                }
                            }
                        }

                        // The list is created only when first needed. Devices are appended, so
                        // parsing the same node into the same user twice lists each device twice.
                        if (user.Device == null)
                        {
                            user.Device = new List<CMS_Device>();
                        }

                        user.Device.Add(device_dummy);

                    }
                }
            }
		}
        /// <summary>
        /// Sends the stored credentials and parses the AccInfo reply into user. user is checked
        /// only after the request, so a null user still sends the login and then gets -1.
        /// </summary>
        public int CmsLogin(CMS_User user)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);

            if (GetResponse(5) != 0) return -1;
			if(xml_doc == null) return -1;

			// With a bare name, SelectSingleNode on the document matches AccInfo only as the root
			// element. If it is absent, accinfo_node is null and parsing does nothing.
			XmlNode accinfo_node = xml_doc.SelectSingleNode("AccInfo");

			if (user == null) return -1;

			parseXmlNodeToCmsAccInfo (accinfo_node, user);

            return 0;
        }
        /// <summary>
        /// Requests one page of event log entries filtered by time range, type, source index and
        /// device uuid, and appends each returned Log element to event_list. start and count choose
        /// the page, and nlogs receives the reply's nlogs value. event_list is not cleared first,
        /// so repeated calls accumulate entries.
        /// </summary>
        public int ParseXmlToCMSEventLog(List<CMS_Event> event_list, int from_time, int to_time, int event_type, string uuid, int source_idx
                                        , int start, int count, ref int nlogs)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "list");
            set_cgi_param("from", from_time.ToString());
            set_cgi_param("to", to_time.ToString());
            set_cgi_param("type", event_type.ToString());
            set_cgi_param("arg", source_idx.ToString());
            // Only uuid is percent-encoded; for example, "a b" becomes "a%20b".
            set_cgi_param("uuid", Uri.EscapeDataString(uuid));
            set_cgi_param("start", start.ToString());
            set_cgi_param("count", count.ToString());
            if (GetResponse(15) != 0) return -1;
			if(xml_doc == null) return -1;

            XmlNode nlogs_node = xml_doc.SelectSingleNode("EventLog/nlogs");
            // nlogs is left unchanged when the reply has no nlogs element, so the caller's
            // starting value survives.
            if (nlogs_node != null) nlogs = Convert.ToInt32(nlogs_node.InnerText);

            XmlNodeList eventlog_list = xml_doc.SelectNodes("EventLog/Log");

            if (eventlog_list == null) return -1;

            foreach (XmlNode sub_node in eventlog_list)
            {
                int id, type, db_idx, source_idx1, duration;
                string content, nvr_name, ipaddr, device_name;
                if (sub_node.NodeType == XmlNodeType.Element)
                {
                    // Every attribute read here is required. A missing one makes the Value access
                    // throw, which aborts the parse after earlier events have already been added
                    // to event_list.
                    id = Convert.ToInt32(sub_node.Attributes["id"].Value);
                    type = Convert.ToInt32(sub_node.Attributes["type"].Value);
                    source_idx1 = Convert.ToInt32(sub_node.Attributes["arg"].Value);
                    db_idx = Convert.ToInt32(sub_node.Attributes["utime"].Value);
                    source_idx = Convert.ToInt32(sub_node.Attributes["ltime"].Value);
                    duration = Convert.ToInt32(sub_node.Attributes["duration"].Value);
                    // InnerText joins all text under the Log element, so content also picks up
                    // text from any nested elements.
                    content = sub_node.InnerText;
                    nvr_name = sub_node.Attributes["nvrname"].Value;
                    ipaddr = sub_node.Attributes["addr"].Value;
                    device_name = sub_node.Attributes["devname"].Value;

                    CMS_Event eventlog = new CMS_Event(id, type, source_idx1, db_idx, source_idx, duration, content, nvr_name, ipaddr, device_name);
                    event_list.Add(eventlog);
                }
            }

            return 0;
        }
		/// <summary>
		/// Lists all views and rebuilds the three-level tree of view, page and video from
		/// ViewInfo/View elements, appending each finished view to view_list.
		/// </summary>
		public int ParseXmlToCMSViewInfo(List<CMS_View> view_list)
		{
			clear_cgi_param ();
			set_cgi_param ("name", name);
			set_cgi_param ("passwd", passwd);
			set_cgi_param ("action", "list");
           
			if(GetResponse(5) != 0) return -1;
			if(xml_doc == null) return -1;
			

            XmlNodeList view_list_node = xml_doc.SelectNodes("ViewInfo/View");
            if (view_list_node == null) return -1;
            foreach (XmlNode sub_node1 in view_list_node)
            {
                if (sub_node1.NodeType == XmlNodeType.Element)
            	{
            		// id, ownid and ispublic are required attributes. The view name is filled in
            		// later from a child element.
            		int id = Convert.ToInt32(sub_node1.Attributes["id"].Value);
            		int ownid = Convert.ToInt32(sub_node1.Attributes["ownid"].Value); 
            		int ispublic = Convert.ToInt32(sub_node1.Attributes["ispublic"].Value);
            		
            		CMS_View view = new CMS_View(id, ownid, "");
            		view.isPublic = ispublic;
            	
            		foreach(XmlNode sub_node2 in sub_node1.ChildNodes)
            		{
            			if(sub_node2.NodeType == XmlNodeType.Element)
            			{
			    			if(sub_node2.Name == "name") view.ViewName = sub_node2.InnerText;
			            	
			            	// This is a separate if rather than else if, but a node has only one
			            	// name, so at most one branch runs.
			            	if(sub_node2.Name == "page")
			            	{
			            		// Each page starts zeroed. Its id comes from the attribute, and
			            		// viewid, mode and page_name come from child elements.
			            		CMS_View_Page view_page = new CMS_View_Page(0,0,0, "");
			            		view_page.Id = Convert.ToInt32(sub_node2.Attributes["id"].Value);
			            	
			            		foreach(XmlNode sub_node3 in sub_node2.ChildNodes)
			            		{
			            			if(sub_node3.NodeType == XmlNodeType.Element)
			            			{
			            				if(sub_node3.Name == "viewid") view_page.ViewId = Convert.ToInt32(sub_node3.InnerText);
				            			else if(sub_node3.Name == "mode") view_page.PageMode = Convert.ToInt32(sub_node3.InnerText);
				          
				            			else if(sub_node3.Name == "page_name") view_page.PageName = sub_node3.InnerText;
				            			
				            			else if(sub_node3.Name == "video")
				            			{
				            				// Each video starts zeroed. Its id comes from the
				            				// attribute, and its viewid, pageid, devid and videoid
				            				// child elements overwrite the zeros.
				            				CMS_View_Video view_video = new CMS_View_Video(0,0,0,0,0);
				            				view_video.Id = Convert.ToInt32(sub_node3.Attributes["id"].Value);
				            				
				            				foreach(XmlNode sub_node4 in sub_node3.ChildNodes)
				            				{
				            					if(sub_node4.NodeType == XmlNodeType.Element)
				            					{
				            						if(sub_node4.Name == "viewid") view_video.ViewId = Convert.ToInt32(sub_node4.InnerText);
				            						if(sub_node4.Name == "pageid") view_video.PageId = Convert.ToInt32(sub_node4.InnerText);
				            						if(sub_node4.Name == "devid") view_video.DevId = Convert.ToInt32(sub_node4.InnerText);
				            						if(sub_node4.Name == "videoid") view_video.VideoId = Convert.ToInt32(sub_node4.InnerText);
				            					}
				            				}
				            				
				            				// VideoList is created on the first video.
				            				// updateCmsView treats a null list as zero videos, so
				            				// a page with no videos still round-trips.
				            				if(view_page.VideoList == null)
				            				{
				            					view_page.VideoList = new List<CMS_View_Video>();
				            				}
				            				
				            				view_page.VideoList.Add(view_video);
				            			}
			            			}
			            		}
			            		
			            		// PageList is created on the first page, in the same way as
			            		// VideoList.
			            		if(view.PageList == null)
			            		{
			            			view.PageList = new List<CMS_View_Page>();
			            		}
			            		
			            		view.PageList.Add(view_page);
			            	}
            			}
            		}
       				// A view is added only after all its pages are parsed, so an exception partway
       				// through leaves that view out of view_list.
       				view_list.Add(view);
                }
            }
            
            return 0;
		}
		/// <summary>
		/// Sends a whole view, flattening its pages and videos into indexed parameters, either as a
		/// new view or as an update of cms_view.Id.
		/// </summary>
		public int updateCmsView(CMS_View cms_view, bool is_add)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);

			// Only an update sends an id; an add leaves it out.
			if(is_add == true) set_cgi_param("action", "add");
			else
			{
				set_cgi_param("action", "update");
				set_cgi_param("id", cms_view.Id.ToString());
			}

            set_cgi_param("ownid", cms_view.OwnerId.ToString());
            // isPublic is sent as decimal text, which matches the integer that
            // ParseXmlToCMSViewInfo reads back.
            set_cgi_param("ispublic", cms_view.isPublic.ToString());

            // ViewName is percent-encoded. EscapeDataString throws ArgumentNullException if it is
            // null.
            set_cgi_param("view_name", Uri.EscapeDataString(cms_view.ViewName));

			int page_num;
			// page_num and the loop below both treat a null PageList as empty, so the count sent
			// always matches the number of indexed pages.
			if(cms_view.PageList == null) page_num = 0;
			else page_num = cms_view.PageList.Count();
			
            set_cgi_param("page_num", page_num.ToString());
			int i = 0;
			foreach(CMS_View_Page page in cms_view.PageList ?? new List<CMS_View_Page>())
			{
				// Page fields use the page index as a suffix. The first page sends pageid0,
				// viewid0, mode0, video_num0 and page_name0.
				set_cgi_param("pageid"+i.ToString(), page.Id.ToString());
				set_cgi_param("viewid"+i.ToString(), page.ViewId.ToString());
				set_cgi_param("mode"+i.ToString(), page.PageMode.ToString());
				
				int video_num;
				if(page.VideoList == null) video_num = 0;
				else video_num =  page.VideoList.Count();
				
				set_cgi_param("video_num"+i.ToString(), video_num.ToString());
				
				// A null PageName is sent as an empty value, so EscapeDataString is never called
				// with null.
				if(page.PageName == null) set_cgi_param("page_name"+i.ToString(), "");
				else set_cgi_param("page_name"+i.ToString(), Uri.EscapeDataString(page.PageName));
				
				int j = 0;
				foreach(CMS_View_Video video in page.VideoList ?? new List<CMS_View_Video>())
				{
					// Video fields carry both indices, so the second video of the first page sends
					// videoId0_1, devid0_1 and videoid0_1. videoId carries the video's own Id and
					// videoid carries VideoId, so these two keys differ only in letter case.
					set_cgi_param("videoId"+i.ToString()+"_"+j.ToString(), video.Id.ToString());
					set_cgi_param("devid"+i.ToString()+"_"+j.ToString(), video.DevId.ToString());
					set_cgi_param("videoid"+i.ToString()+"_"+j.ToString(), video.VideoId.ToString());
					j++;
				}
				i++;
			}
			
			// The request goes out only after every page and video parameter has been added. The
			// argument 10 is passed to GetResponse as given.
			if (GetResponse (10) != 0) {
				return -1;
			}
			
			return 0;
		}
		/// <summary>
		/// Deletes one view by id. id is not checked locally, so any value is sent to the server.
		/// </summary>
		public int deleteCmsView(int id)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "delete");
			
			set_cgi_param("id", id.ToString());
			
			if (GetResponse (5) != 0) {
				return -1;
			}
			
			return 0;
		}
		/// <summary>
		/// Sends the deleteAll action with no id.
		/// </summary>
		public int deleteAllCmsView()
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "deleteAll");
			
			if (GetResponse (5) != 0) {
				return -1;
			}
			
			return 0;
		}
		/// <summary>
		/// Adds a device when id is 0 or negative, and otherwise updates the device with that id.
		/// type and url are optional and default to 0 and an empty string.
		/// </summary>
		public int updateCmsDevice(int id, string dev_name, string addr, int use_ssl, int port, int https_port, int data_port, string login_name, string login_passwd, int ch_num, int di_num, int do_num, int type = 0, string url = "")
		{
			clear_cgi_param ();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);

			if(id > 0)
			{
				set_cgi_param("id", id.ToString());
				set_cgi_param("action", "update");
			}
			else
			{
				set_cgi_param("action", "add");
			}

			// dev_name, addr and login_name are percent-encoded. The other text values are passed
			// on as given.
			set_cgi_param ("dev_name", Uri.EscapeDataString(dev_name));
			set_cgi_param ("addr", Uri.EscapeDataString (addr));
            set_cgi_param("type", type.ToString());
            set_cgi_param("url", url);

            // usessl is sent only when use_ssl is 1; for any other value the parameter is left out
            // rather than sent as 0. httpsport is sent either way.
            if (use_ssl == 1) set_cgi_param("usessl", "1");
            set_cgi_param("httpsport", https_port.ToString());
			set_cgi_param ("webport", port.ToString ());
			set_cgi_param ("dataport", data_port.ToString ());
			set_cgi_param ("user", Uri.EscapeDataString (login_name));
			set_cgi_param ("pass", login_passwd);
			set_cgi_param ("chnum", ch_num.ToString ());
			set_cgi_param ("dinum", di_num.ToString ());
			set_cgi_param ("donum", do_num.ToString ());

			if(GetResponse (5) != 0) {
				return -1;
			}

			return 0;
		}
		/// <summary>
		/// Deletes every device when deleteAll is 1, ignoring id. Any other value deletes only the
		/// device with that id.
		/// </summary>
		public int deleteCMSDevice(int id, int deleteAll)
		{
			clear_cgi_param();
			set_cgi_param ("name", name);
			set_cgi_param ("passwd", passwd);

			if(deleteAll == 1) set_cgi_param("action", "deleteAll");
			else
			{
				// A non-positive id fails before any request is sent, although the parameter set
				// has already been cleared.
				if(id <= 0) return -1;
				set_cgi_param ("action", "delete");
				set_cgi_param ("id", id.ToString ());
			}

			if (GetResponse (5) != 0) {
				return -1;
			}
			
			return 0;
		}
		/// <summary>
		/// Lists all devices from DevInfo/device elements, builds one CMS_Device per element from
		/// its children, and appends it to dev_list.
		/// </summary>
		public int ParseXmlToCMSDevInfo(List<CMS_Device> dev_list)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "list");

			if(GetResponse(15) != 0) return -1;
			
			// In this reply, id and nvrid are child elements rather than attributes, and each mask
			// is plain element text rather than value and num attributes.
			XmlNodeList device_list = xml_doc.SelectNodes("DevInfo/device");
			foreach (XmlNode sub_node in device_list)
            {
                if (sub_node.NodeType == XmlNodeType.Element)
            	{
            		CMS_Device device = new CMS_Device(0,0,0,"nvr","",80,"admin","1234","0;0;0","", "", "");
            	
            		foreach(XmlNode device_node in sub_node.ChildNodes)
	            	{
	            		if(device_node.NodeType == XmlNodeType.Element)
	            		{
	            			if(device_node.Name == "id") device.Id = Convert.ToInt32(device_node.InnerText);
			                else if(device_node.Name == "name") device.Alias = device_node.InnerText;
			                else if(device_node.Name == "ownid") device.OwnerId = Convert.ToInt32(device_node.InnerText);
			                else if(device_node.Name == "nvrid") device.NvrId = Convert.ToInt32(device_node.InnerText);
			                else if(device_node.Name == "type") device.Type = Convert.ToInt32(device_node.InnerText);
			                else if (device_node.Name == "url") device.httpurl = device_node.InnerText.Trim();
                            else if (device_node.Name == "usessl")
                            {
                                if (device_node.InnerText.Trim() == "1")
                                    device.UseSSL = 1;
                                else
                                    device.UseSSL = 0;
                            }
                            else if (device_node.Name == "httpsport")
                            {
                                device.HttpsPort = Convert.ToInt32(device_node.InnerText);
                            }
                            else if (device_node.Name == "webport")
                                device.HttpPort = Convert.ToInt32(device_node.InnerText);
			                else if(device_node.Name == "dataport") device.StreamingPort = Convert.ToInt32(device_node.InnerText);
			                else if(device_node.Name == "addr") device.IPAddress = device_node.InnerText;
			                else if(device_node.Name == "user") device.LoginUser = device_node.InnerText;
			                else if(device_node.Name == "pass") device.LoginPass = device_node.InnerText;
			                else if(device_node.Name == "uuid") device.DeviceUUID = device_node.InnerText;
			                else if(device_node.Name == "chnum") device.ChannelNum = Convert.ToInt16(device_node.InnerText);
			                else if(device_node.Name == "dinum") device.DinNum = Convert.ToInt16(device_node.InnerText);
			                else if(device_node.Name == "donum") device.DoutNum = Convert.ToInt16(device_node.InnerText);
			                else if(device_node.Name == "chmask")
			                {
			                	// The loop bound is ChannelNum, so chnum must come before chmask
			                	// in document order; otherwise the bound is whatever the
			                	// constructor set. For example, chnum 4 followed by chmask 6 tests
			                	// bits 0 to 3 and finds bits 1 and 2 set.
			                	UInt64 value = Convert.ToUInt64(device_node.InnerText);
			                	if(value > 0) device.DoutList = new List<short>();
			                	for(int i = 0; i < device.ChannelNum; i++)
			                	{
			                		if((value & ((UInt64)1 << i)) != 0)
			                		{
			                			//device[i] channel is available
											device.ChannelList.Add((short)i);
			                		}
			                	}
			                }
	                		else if(device_node.Name == "dimask")
			                {
			                	// The same order rule applies here: dinum must come before dimask
			                	// for DinNum to bound the loop.
			                	UInt64 value = Convert.ToUInt64(device_node.InnerText);
			                	if(value > 0) device.DoutList = new List<short>();
			                	for(int i = 0; i < device.DinNum; i++)
			                	{
			                		if((value & ((UInt64)1 << i)) != 0)
			                		{
			                			//device[i] din is available
			                			device.DinList.Add((short)i);
			                		}
			                	}
			                }
	                		else if(device_node.Name == "domask")
			                {
			                	// domask likewise relies on a donum element that appears earlier.
			                	UInt64 value = Convert.ToUInt64(device_node.InnerText);
			                	if(value > 0) device.DoutList = new List<short>();
			                	for(int i = 0; i < device.DoutNum; i++)
			                	{
			                		if((value & ((UInt64)1 << i)) != 0)
			                		{
			                			//device[i] dout is available
			                			device.DoutList.Add((short)i);
			                		}
			                	}
			                }
	            		}
	            	}
					// Every device element is added, even one with no recognised children, which
					// keeps all its defaults.
					dev_list.Add(device);
	            }
            }
            return 0;
		}
        #endregion

        #region CMS User
		/// <summary>
		/// Lists all accounts. Each AccInfo/user element becomes a new CMS_User, filled by
		/// parseXmlNodeToCmsAccInfo and appended to user_list.
		/// </summary>
		public int ParseXmlToCMSAccInfo(List<CMS_User>user_list)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "list");

            if (GetResponse(5) != 0) return -1;
            if (xml_doc == null) return -1;

            XmlNodeList user_list_node = xml_doc.SelectNodes("AccInfo/user");
            if (user_list_node == null) return -1;

            foreach (XmlNode sub_node in user_list_node)
            {
                if (sub_node.NodeType == XmlNodeType.Element)
                {
                    // A fresh user for each element keeps one account's devices from being
                    // appended to another's list.
                    CMS_User user = new CMS_User(0, "", "", "", 0);
                    parseXmlNodeToCmsAccInfo(sub_node, user);
                    user_list.Add(user);
                }
            }

			return 0;
		}
		/// <summary>
		/// Adds an account when id is 0 or negative, and otherwise updates that account. The four
		/// arrays are each joined into a comma-separated string with a trailing comma and sent as
		/// separate parameters.
		/// </summary>
		public int updateCmsUser(int id, string user_name, string user_pass, string group, long auth, int[] dev_array, UInt64[] cam_array, UInt64[] din_array, UInt64[] dout_array)
		{
			clear_cgi_param ();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);

			if(id > 0)
			{
			    set_cgi_param("id", id.ToString());
				set_cgi_param("action", "update");
			}
			else
			{
				set_cgi_param("action", "add");
			}
			
			set_cgi_param("user_name", Uri.EscapeDataString(user_name));
			set_cgi_param("user_pass", user_pass);
			set_cgi_param("group", Uri.EscapeDataString(group));
			set_cgi_param("auth", auth.ToString());

			if(dev_array != null)
			{
				// device_num carries the number of entries in dev_array.
				set_cgi_param("device_num", (dev_array.Count().ToString()));
			}

			string devlist = "";
			string videos="";
			string dins="";
			string douts="";

			// Each value gets a trailing comma, so dev_array {3, 7} becomes devlist "3,7,".
			foreach(int dev in dev_array)
			{
				devlist +=dev.ToString()+",";
			}

			// Camera, input and output values are unsigned 64-bit numbers sent in decimal; for
			// example, {5, 12} becomes "5,12,".
			foreach(UInt64 cam in cam_array)
			{
				videos += cam.ToString() + ",";
			}

			foreach(UInt64 din in din_array)
			{
				dins += din.ToString() + ",";
			}

			foreach(UInt64 dout in dout_array)
			{
				douts += dout.ToString() + ",";
			}

			set_cgi_param("devlist",devlist);
			set_cgi_param("videos",videos.ToString());
			set_cgi_param("dins",dins.ToString());
			set_cgi_param("douts",douts.ToString());
			
			if (GetResponse (5) != 0) {
				return -1;
			}
			
			return 0;
		}
		/// <summary>
		/// Deletes an account by name, which is percent-encoded before sending.
		/// </summary>
		public int deleteCmsUser(string user_name)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "delete");
			set_cgi_param("user_name", Uri.EscapeDataString(user_name));

			if (GetResponse (5) != 0) {
				return -1;
			}

			return 0;
		}
		/// <summary>
		/// Deletes an account by id. id is not checked locally before the request.
		/// </summary>
		public int deleteCmsUser(int id)
		{
			clear_cgi_param();
			set_cgi_param("name", name);
			set_cgi_param("passwd", passwd);
			set_cgi_param("action", "delete");
			set_cgi_param("id", id.ToString());
			if (GetResponse (5) != 0) {
				return -1;
			}

			return 0;
		}
        #endregion

        #region Auto Provision and License manager
        /// <summary>
        /// Sends no request: reads the first error element under an ErrInfo root of the current
        /// xml_doc. It returns that code, or -1 when there is no such element.
        /// </summary>
        public int online_result()
        {
            XmlNodeList error_list = xml_doc.SelectNodes("ErrInfo");
            foreach (XmlNode sub_node in error_list)
            {
                foreach (XmlNode error_node in sub_node.ChildNodes)
                {
                    if (sub_node.NodeType == XmlNodeType.Element)
                    {
                        if (error_node.Name == "error")
                        {
                            int err = Convert.ToInt32(error_node.InnerText);
                            return err;
                        }
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Checks for an error element first, and any error code found is returned even if LicInfo
        /// is also present. With no error, it copies hostinfo and randnum from LicInfo into liccfg.
        /// </summary>
        public int offline_result(LicConfig liccfg)
        {
            XmlNodeList error_list = xml_doc.SelectNodes("ErrInfo");
            foreach (XmlNode sub_node in error_list)
            {
                foreach (XmlNode error_node in sub_node.ChildNodes)
                {
                    if (sub_node.NodeType == XmlNodeType.Element)
                    {
                        if (error_node.Name == "error")
                        {
                            int err = Convert.ToInt32(error_node.InnerText);
                            return err;
                        }
                    }
                }
            }

            XmlNodeList lic_list = xml_doc.SelectNodes("LicInfo");
            foreach (XmlNode sub_node in lic_list)
            {
                foreach (XmlNode lic_node in sub_node.ChildNodes)
                {
                    // Children are matched by name only and their text is trimmed before being
                    // stored.
                    if (lic_node.Name == "hostinfo")
                        liccfg.hostinfo = lic_node.InnerText.Trim();
                    else if (lic_node.Name == "randnum")
                        liccfg.randnum = lic_node.InnerText.Trim();
                }
                // The test runs after each LicInfo element. liccfg is not reset first, so values
                // it already held before the call also count toward returning 0.
                if (liccfg.hostinfo != "" && liccfg.randnum != "") return 0;
            }
            // Returns -1 when LicInfo is absent or either value is still empty.
            return -1;
        }

        /// <summary>
        /// Saves the CCS forwarding target. ip, port and cgi are always sent; user and pass are
        /// sent only when sendto_auth is 1, and otherwise none of the three auth fields are sent.
        /// </summary>
        public int SaveCcsConfig(EventCcsCfg host)
        {
            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "set_ccs_cfg");
            set_cgi_param("sendto_ip", host.sendto_ip);
            set_cgi_param("sendto_port", host.sendto_port.ToString());
            set_cgi_param("sendto_cgi", host.sendto_cgi);

            if (host.sendto_auth == 1)
            {
                set_cgi_param("sendto_auth", "1");
                set_cgi_param("sendto_user", host.sendto_user);
                set_cgi_param("sendto_pass", host.sendto_pass);
            }

            if (GetResponse(5) != 0) return -1;
            return 0;
        }

        /// <summary>
        /// A null host is rejected before any request is sent. After that, only fields with a
        /// matching element in the EventCCS reply are overwritten, and every value is trimmed.
        /// </summary>
        public int GetCcsConfig(EventCcsCfg host)
        {
            if (host == null)
                return -1;

            clear_cgi_param();
            set_cgi_param("name", name);
            set_cgi_param("passwd", passwd);
            set_cgi_param("action", "get_ccs_cfg");

            if (GetResponse(5) != 0) return -1;
            if (xml_doc == null) return -1;

            XmlNode ccscfg_node = xml_doc.SelectSingleNode("EventCCS");
            if (ccscfg_node == null) return -1;

            foreach (XmlNode sub_node in ccscfg_node.ChildNodes)
            {
                if (sub_node.NodeType == XmlNodeType.Element)
                {
                    if (sub_node.Name == "sendto_ip")
                        host.sendto_ip = sub_node.InnerText.Trim();
                    else if (sub_node.Name == "sendto_port")
                        host.sendto_port = Convert.ToInt32(sub_node.InnerText.Trim());
                    else if (sub_node.Name == "sendto_auth")
                        host.sendto_auth = Convert.ToInt32(sub_node.InnerText.Trim());
                    else if (sub_node.Name == "sendto_cgi")
                        host.sendto_cgi = sub_node.InnerText.Trim();
                    else if (sub_node.Name == "sendto_user")
                        host.sendto_user = sub_node.InnerText.Trim();
                    else if (sub_node.Name == "sendto_pass")
                        host.sendto_pass = sub_node.InnerText.Trim();
                }
            }

            return 0;
        }
        #endregion
    }
}
