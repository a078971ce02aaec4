/*
 * Converts a tree of maps to and from a "MapTree" XML file, and moves that XML and individual map
 * files between disk and a server's download_map.cgi and upload_map.cgi endpoints using WebClient.
 * Each map holds objects and event lines, and a map object can carry a nested map, so saving and
 * parsing both recurse through the tree depth-first. The CMapCtl given to set_map_control supplies
 * the map directory, SSL settings, device list and CMS flags, and it receives every progress,
 * completion and failure callback. set_server_source has to run before any transfer, because the
 * URL and the query credentials come from the fields it sets. On load, objects that the current
 * account or device list does not authorize are dropped, and on save each map records an MD5
 * checksum of its own file in the map directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Windows;
using System.Net;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace MapCtl
{
	public class MapXml
	{
		/// <summary>
		/// Counts calls to download_map_xml_from_server; in this class it is only incremented and
		/// logged.
		/// </summary>
		public int xml_dl_cnt;
        /// <summary>
        /// Local map directory, copied from the controller in set_map_control and possibly
        /// redirected to AppData during an XML download; when empty, per-file downloads fall back
        /// to a "map" folder under the current directory.
        /// </summary>
        private string DEF_MAP_PATH = "";
		private string svr_ip;
		private string login_name;
		private string login_passwd;
        private int web_port;
		private CMapCtl mapCntl;
		private TalvaTor.NodeDevice node_device;
		public int file_cnt_id = 0;

		public MapXml(CMapCtl mMapCntl)
		{
			set_map_control(mMapCntl);
		}

		/// <summary>
		/// Also refreshes DEF_MAP_PATH, so calling it again picks up a changed controller
		/// directory.
		/// </summary>
		public void set_map_control(CMapCtl mMapCntl)
		{
			mapCntl = mMapCntl;
            DEF_MAP_PATH = mapCntl.DEF_DIR_MAP_FILE;
		}

		public void set_node_device(TalvaTor.NodeDevice mNodeDevice)
		{
			node_device = mNodeDevice;
		}

		/// <summary>
		/// Returns 0 on success and -1 on any exception, which is only logged; a null encoding
		/// makes XmlTextWriter write UTF-8.
		/// </summary>
		public int save_file(string fname, MapInfo root)
		{
			try
			{
				using (XmlTextWriter writer = new XmlTextWriter(fname, null))
				{
					writer.Formatting = Formatting.Indented;
					writer.WriteStartDocument();
					// The single root Map sits directly under MapTree, which is the /MapTree/Map
					// path that load_map_xml looks up.
					writer.WriteStartElement("MapTree");

					OutputMapInfoXml(writer, root);

					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Close();
					writer.Dispose();
					return 0;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("save_file : fname={0}",fname);
				Console.WriteLine("save_file : {0}!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!",ex.Message);
			}
			return -1;
		}

		/// <summary>
		/// Returns null when the document cannot be loaded or has no /MapTree/Map element; only
		/// Load is guarded, so parse errors in element values throw out of this method.
		/// </summary>
		public MapInfo load_map_xml(string map_uri)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities.
			doc.XmlResolver = null;
			try
			{
				doc.Load(map_uri);
			}
			catch
			{
				Console.WriteLine("load_map_xml : catch Exception!!!");
				return null;
			}

			// Only the first top-level Map is read here; nested maps are reached through their Obj
			// elements.
			XmlNode rootNode = doc.SelectSingleNode("/MapTree/Map");

			if (rootNode == null)
				return null;

			return parseXmlDataToMapInfo(rootNode,null);
		}

		/// <summary>
		/// The port is used only when the controller has SSL off; with SSL on, the controller's
		/// HTTPS port replaces it.
		/// </summary>
		public void set_server_source(string server_ip, int port, string name, string pass)
		{
			svr_ip = server_ip;
			web_port = port;
			login_name = name;
			login_passwd = pass;
		}

		public int download_map_xml_from_server()
		{
			string download_uri = (mapCntl.get_use_ssl() ? "https://" : "http://") + svr_ip + ":"
                + (mapCntl.get_use_ssl() ? mapCntl.get_web_https_port().ToString() : web_port.ToString())
				+ "/cgi-bin/download_map.cgi";
			// WebClient appends these pairs to the URL as the query string.
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("name", login_name);
			nvc.Add("passwd", login_passwd);
			nvc.Add("action", "download_xml");
			nvc.Add("lang", "zh-TW");

			xml_dl_cnt++;
			Console.WriteLine("download_map_xml_from_server: login_name={0} download_url={1}",login_name,download_uri);

			string download_fname;
			if (mapCntl == null)
				download_fname = Directory.GetCurrentDirectory() + "\\map\\map.xml";
			else
				download_fname = DEF_MAP_PATH + "\\map.xml";

            // CMS and remote servers always store the XML in a per-user AppData map folder, and
            // that folder is written back to the controller so later per-file downloads and the
            // controller share the same directory.
            if (mapCntl.IS_CMS_SERVER || mapCntl.REMOTE_SERVER)
            {
                DEF_MAP_PATH = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\map";
                if (!Directory.Exists(DEF_MAP_PATH))
                {
                    Directory.CreateDirectory(DEF_MAP_PATH);
                }
                mapCntl.DEF_DIR_MAP_FILE = DEF_MAP_PATH;
                download_fname = DEF_MAP_PATH + "\\map.xml";
            }

			WebClient webClient = new WebClient();
			webClient.QueryString = nvc;
			webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.xmlDownloadFileCompleted);

			try
			{
				// Only errors raised while starting the request are caught here; network and HTTP
				// failures arrive through e.Error in the completed handler.
				webClient.DownloadFileAsync(new Uri(download_uri), download_fname);
			}
			catch (Exception e) { Console.WriteLine("=================================> !!!!!!!!!!!! download_map_xml_from_server : Exception ({0})  full_name={1}", e.Message, download_fname); }

			Console.WriteLine(" download map fname={0} download_uri={1}", download_fname,download_uri);
			// 0 means the request was started, not that the file arrived.
			return 0;
		}

		/// <summary>
		/// Blocks until a synchronous download has saved the URL's content as "event.cvs",
		/// replacing any existing file, and returns the full path, or "" on any failure.
		/// </summary>
		public string download_i6web_event_data(string url)
		{
			WebClient MyWebClient = new WebClient();

			// The Downloads folder is looked up beside the Personal folder: for
			// C:\Users\<user>\Documents it becomes C:\Users\<user>\Downloads, and if that folder
			// is missing the Personal folder is used instead.
			string fp = Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
			fp = Path.Combine(fp, "Downloads");
			if (!Directory.Exists(fp))
			{
				fp = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			}
			fp = Path.Combine(fp, "event.cvs");

			try
			{
				MyWebClient.DownloadFile(new Uri(url), fp);
				return fp;
			}
			catch (Exception)
			{
				return "";
			}
		}

         /// <summary>
         /// Blocking variant of download_map_file_from_server; it sends no progress or completion
         /// callbacks to the controller, and exceptions are only logged, so the returned 0 does not
         /// separate success from failure.
         /// </summary>
         public int download_map_file_from_server_sync(string fname)
         {
             string download_uri = (mapCntl.get_use_ssl() ? "https://" : "http://") + svr_ip + ":"
                 + (mapCntl.get_use_ssl() ? mapCntl.get_web_https_port().ToString() : web_port.ToString())
                 + "/cgi-bin/download_map.cgi";
             NameValueCollection nvc = new NameValueCollection();
             nvc.Add("name", login_name);
             nvc.Add("passwd", login_passwd);
             nvc.Add("action", "download_map");
             nvc.Add("map_file", fname);
             nvc.Add("lang", "zh-TW");

             string download_fname;
             // An empty map directory sends the file to the map subfolder of the current
             // directory.
             if (DEF_MAP_PATH == "")
                 download_fname = Directory.GetCurrentDirectory() + "\\map\\" + fname;
             else
                 download_fname = DEF_MAP_PATH + "\\" + fname;

             WebClient webClient = new WebClient();
             webClient.QueryString = nvc;

             try
             {
                 webClient.DownloadFile(new Uri(download_uri), download_fname);
             }
             catch (Exception e) { Console.WriteLine("=================================> !!!!!!!!!!!! download_map_file_from_server_sync : Exception ({0})  full_name={1}", e.Message, download_fname); }

             Console.WriteLine("download_uri={0} download fname={1}", download_uri, download_fname);
             return 0;
         }

		/// <summary>
		/// Asynchronous variant; progress goes to update_percentage, and the result goes to
		/// download_map_file_completed0 or map_file_transfer_fail.
		/// </summary>
		public int download_map_file_from_server(string fname)
		{
			string download_uri = (mapCntl.get_use_ssl() ? "https://" : "http://") + svr_ip + ":"
                + (mapCntl.get_use_ssl() ? mapCntl.get_web_https_port().ToString() : web_port.ToString())
				+ "/cgi-bin/download_map.cgi";
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("name",login_name);
			nvc.Add("passwd", login_passwd);
			nvc.Add("action", "download_map");
			nvc.Add("map_file", fname);
			nvc.Add("lang", "zh-TW");

			string download_fname;
            if (DEF_MAP_PATH == "")
				download_fname = Directory.GetCurrentDirectory() + "\\map\\"+fname;
			else
				download_fname = DEF_MAP_PATH + "\\" + fname;

			WebClient webClient = new WebClient();
			webClient.QueryString = nvc;
			webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(this.webClient_DownloadProgressChanged);
			webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.webClient_DownloadFileCompleted);

			try
			{
				webClient.DownloadFileAsync(new Uri(download_uri), download_fname);
			}
            catch (Exception e) { Console.WriteLine("=================================> !!!!!!!!!!!! download_map_file_from_server : Exception ({0})  full_name={1}", e.Message, download_fname); }

			Console.WriteLine("download_uri={0} download fname={1}", download_uri, download_fname);
			return 0;
		}

		/// <summary>
		/// POSTs the file asynchronously and returns 0 at once. Type 0 sends action upload_xml and
		/// reports to upload_xml_completed, and type 1 sends upload_map. Any other type sends no
		/// action field, but it is still uploaded and handled like a map file.
		/// </summary>
		public int upload_file_to_server(string fname, int type)
		{
			string upload_uri = (mapCntl.get_use_ssl() ? "https://" : "http://") + svr_ip + ":"
                + (mapCntl.get_use_ssl() ? mapCntl.get_web_https_port().ToString() : web_port.ToString())
				+ "/cgi-bin/upload_map.cgi";

			// Turning off Expect100Continue sends the POST body immediately, without waiting for a
			// 100 Continue reply from the server.
			ServicePointManager.FindServicePoint(new Uri(upload_uri)).Expect100Continue = false;
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("name", login_name);
			nvc.Add("passwd", login_passwd);
			if (type == 0)
				nvc.Add("action", "upload_xml");
			else if (type == 1)
				nvc.Add("action", "upload_map");
			nvc.Add("lang", "zh-TW");

			WebClient webClient = new WebClient();
			webClient.QueryString = nvc;
			webClient.UploadProgressChanged += new System.Net.UploadProgressChangedEventHandler(this.WebClientUploadProgressChanged);
			if (type == 0)
				webClient.UploadFileCompleted += new System.Net.UploadFileCompletedEventHandler(webClient_UploadXMLCompleted);
			else
				webClient.UploadFileCompleted += new System.Net.UploadFileCompletedEventHandler(webClient_UploadFileCompleted);

			webClient.UploadFileAsync(new Uri(upload_uri), "POST", fname);
			return 0;
		}

		/// <summary>
		/// On success, this instance is handed back to the controller; on error, the controller is
		/// told of the failure and nothing else happens.
		/// </summary>
		private void xmlDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
                mapCntl.xml_file_transfer_fail();
                Console.WriteLine("xmlDownloadFileCompleted : e.Error={0} xml_dl_cnt={1}", e.Error, xml_dl_cnt);
				return;
			}
            
			Console.WriteLine("xmlDownloadFileCompleted....");
			mapCntl.download_xml_file_completed(this);
		}

		void WebClientUploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
		{
			// The arithmetic is done in whole numbers before the conversion to double, so the
			// value is a truncated percent: 1000 of 3000 bytes gives 100000 / 3000 = 33.
			double percentage = e.BytesSent * 100 / e.TotalBytesToSend;

            mapCntl.update_percentage(percentage);
		}

		/// <summary>
		/// A failed XML upload is reported through the same map_file_transfer_fail call as a failed
		/// map-file upload.
		/// </summary>
		private void webClient_UploadXMLCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                mapCntl.map_file_transfer_fail();
                return;
            }
            mapCntl.upload_xml_completed();
		}

		private void webClient_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
		{
            if (e.Error != null)
            {
                mapCntl.map_file_transfer_fail();
                return;
            }
		    mapCntl.upload_map_file_completed();
		}

		private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			double percentage = e.BytesReceived * 100 / e.TotalBytesToReceive;

            mapCntl.update_percentage(percentage);
		}

		/// <summary>
		/// Unlike the XML download, this handler passes the error message on to the controller.
		/// </summary>
		private void webClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				mapCntl.map_file_transfer_fail(e.Error.Message);
                Console.WriteLine("webClient_DownloadFileCompleted: e={0}",e.Error);
				return;
			}
			mapCntl.download_map_file_completed0();
		}

		/// <summary>
		/// Builds a MapInfo from a Map element and returns null when the uuid attribute is not a
		/// valid Guid. Child elements are matched by name in any order, unknown ones are ignored,
		/// and a repeated element overwrites the earlier value. Convert.ToInt32 throws on a
		/// non-numeric layer.
		/// </summary>
		private MapInfo parseXmlDataToMapInfo(XmlNode map_node, MapInfo parent)
		{
			if (map_node.Attributes["uuid"].Value == null)
				return null;

			MapInfo mapinfo = new MapInfo();
			try
			{
				mapinfo.uuid = new Guid(map_node.Attributes["uuid"].Value);
			}
			catch
			{
				return null;
			}

			// A missing checksum attribute becomes an empty string, so later comparisons never see
			// null.
			if(map_node.Attributes["checksum"] != null)
				mapinfo.checksum = map_node.Attributes["checksum"].Value;
			else
				mapinfo.checksum = "";

			foreach (XmlNode childNode in map_node.ChildNodes)
			{
				if (childNode.NodeType == XmlNodeType.Element)
				{
					if (childNode.Name == "layer")
						mapinfo.layer = Convert.ToInt32(childNode.InnerText);
					else if (childNode.Name == "name")
						mapinfo.map_name = childNode.InnerText;
					else if (childNode.Name == "parent")
					{
						if(parent != null)
							parent.uuid = new Guid(childNode.InnerText);
					}
					else if (childNode.Name == "Objs")
						mapinfo.obj_list = parseXmlDataToMapObjs(childNode, mapinfo);
					else if (childNode.Name == "line_list")
						mapinfo.line_list = parseXmlDataToMapLineObjList(childNode);
				}
			}

			// The root map, parsed with parent null, keeps whatever MapInfo sets as its default
			// parent.
			if(parent != null)
				mapinfo.parent = parent;

			return mapinfo;
		}

		/// <summary>
		/// Turns each Obj element into a MapObj. A nested Map element is parsed recursively with
		/// the current map as its parent, which builds the whole tree depth-first. An object that
		/// fails the authority check is dropped together with its nested map.
		/// </summary>
		private List<MapObj> parseXmlDataToMapObjs(XmlNode obj_node, MapInfo parent)
		{
			List<MapObj> mapobj_list = new List<MapObj>();
			Console.WriteLine("parseXmlDataToMapObjs...............................");
			foreach (XmlNode childNode in obj_node.ChildNodes)
			{
				if (childNode.NodeType == XmlNodeType.Element && childNode.Name == "Obj")
				{
					MapObj mobj = new MapObj();
					mobj.uuid = new Guid(childNode.Attributes["uuid"].Value);
					foreach (XmlNode subNode in childNode.ChildNodes)
					{
						if (subNode.NodeType == XmlNodeType.Element)
						{
							if (subNode.Name == "type")
								mobj.type = (IconTab.OBJ_TYPE)Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "name")
								mobj.name = subNode.InnerText;
							else if (subNode.Name == "db_id")
								mobj.db_id = Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "dev_type")
								mobj.dev_type = Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "source_ip")
								mobj.source_ip = subNode.InnerText;
							else if (subNode.Name == "source_index")
								mobj.source_index = Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "icon_id")
								mobj.icon_id = Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "geometry")
							{
								// With only AllowDecimalPoint and the invariant culture, "12.5"
								// parses but a leading sign, surrounding spaces or an exponent
								// throws, and a comma never acts as a decimal separator.
								mobj.x = Double.Parse(subNode.Attributes["x"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
								mobj.y = Double.Parse(subNode.Attributes["y"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
								mobj.w = Double.Parse(subNode.Attributes["w"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
								mobj.h = Double.Parse(subNode.Attributes["h"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
							}
							else if (subNode.Name == "Map")
								mobj.mapinfo = parseXmlDataToMapInfo(subNode, parent);
						}
					}

					// The back-reference to the containing map is set for every object, whatever
					// the authority check decides.
					mobj.cur_mapinfo = parent;

					bool checked_pass;
                    // CMS client and CMS server modes check against the controller's device list;
                    // all other modes check the current user's account settings.
                    if (mapCntl.IS_CMS || mapCntl.IS_CMS_SERVER)
                        checked_pass = check_authority(mobj);
                    else
					    checked_pass = check_authority(mobj, SetupHelperDll.setup_globals.cur_user);

                    // OBJ_IPBPX objects are always kept, overriding either check.
                    if (mobj.type == IconTab.OBJ_TYPE.OBJ_IPBPX)
                        checked_pass = true;

					if (checked_pass)
						mapobj_list.Add(mobj);
				}
			}
			return mapobj_list;
		}

		/// <summary>
		/// Reads the event_line elements and returns null rather than an empty list when there are
		/// none, which matches the writer omitting line_list for an empty list.
		/// </summary>
		private List<LineObj> parseXmlDataToMapLineObjList(XmlNode obj_node)
		{
			List<LineObj> line_list = new List<LineObj>();
			foreach (XmlNode childNode in obj_node.ChildNodes)
			{
				if (childNode.NodeType == XmlNodeType.Element && childNode.Name == "event_line")
				{
					LineObj lobj = new LineObj();
					lobj.uuid = new Guid(childNode.Attributes["uuid"].Value);
					foreach (XmlNode subNode in childNode.ChildNodes)
					{
						if (subNode.NodeType == XmlNodeType.Element)
						{
							if (subNode.Name == "event_type")
								lobj.event_type = Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "name")
								lobj.name = subNode.InnerText;
							else if (subNode.Name == "db_id")
								lobj.db_id = Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "source_index")
								lobj.source_index = Convert.ToInt32(subNode.InnerText);
							else if (subNode.Name == "geometry")
							{
								lobj.X1 = Double.Parse(subNode.Attributes["X1"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
								lobj.Y1 = Double.Parse(subNode.Attributes["Y1"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
								lobj.X2 = Double.Parse(subNode.Attributes["X2"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
								lobj.Y2 = Double.Parse(subNode.Attributes["Y2"].Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
							}
						}
					}
					line_list.Add(lobj);
				}
			}

			if (line_list.Count == 0)
				return null;

			return line_list;
		}

		/// <summary>
		/// OBJ_MAP objects and any db_id of -100 or less always pass. OBJ_NVR needs a device whose
		/// NvrId equals db_id. For camera, input, output and device types, the first device with a
		/// matching NvrId decides: for example, a camera with db_id 3 and source_index 2 passes
		/// when that device's ChannelList contains 2. Other types keep searching and end false.
		/// </summary>
		private bool check_authority(MapObj obj)
		{
			if (obj.type == IconTab.OBJ_TYPE.OBJ_MAP)
				return true;

			if (mapCntl == null)
				return false;

			if (obj.db_id <= -100)
				return true;

			// A missing controller or device list fails every object except maps and db_id -100 or
			// less.
			List<TalvaTor.CMS_Device> dev_list = mapCntl.get_dev_list();

			if (dev_list == null)
				return false;

			if (obj.type == IconTab.OBJ_TYPE.OBJ_NVR)
			{
				foreach (TalvaTor.CMS_Device dev in dev_list)
				{
					if (dev.NvrId == obj.db_id)
						return true;
				}
				return false;
			}

			foreach (TalvaTor.CMS_Device dev in dev_list)
			{
				if (dev.NvrId == obj.db_id)
				{
					switch (obj.type)
					{
						case IconTab.OBJ_TYPE.OBJ_CAM:
							if (dev.ChannelList != null && dev.ChannelList.Count > 0)
							{
								foreach (short ch in dev.ChannelList)
								{
									if (ch == obj.source_index)
										return true;
								}
							}
							return false;

						case IconTab.OBJ_TYPE.OBJ_DIN:
							if (dev.DinList != null && dev.DinList.Count > 0)
							{
								foreach (short dd in dev.DinList)
								{
									if (dd == obj.source_index)
										return true;
								}
							}
							return false;

						case IconTab.OBJ_TYPE.OBJ_DOUT:
							if (dev.DoutList != null && dev.DoutList.Count > 0)
							{
								foreach (short dd in dev.DoutList)
								{
									if (dd == obj.source_index)
										return true;
								}
							}
							return false;

						// A device icon passes when the matched device has any input or any
						// output.
						case IconTab.OBJ_TYPE.OBJ_DEVICE:
							if (dev.DinList != null && dev.DinList.Count > 0)
								return true;
							if (dev.DoutList != null && dev.DoutList.Count > 0)
								return true;
							return false;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Account type 3 passes everything. Cameras are checked per channel through
		/// check_cam_auth(source_index), while devices, inputs and outputs all depend on the single
		/// mask 16384 in acc.auth. Maps always pass, and NVRs and all other types fail for every
		/// other account type.
		/// </summary>
		private bool check_authority(MapObj obj, SetupHelperDll.AccConfig acc)
		{
			if (obj == null)
				return false;
			if (acc == null)
				return false;

			if (acc.type == 3)
				return true;

			switch (obj.type)
			{
				case IconTab.OBJ_TYPE.OBJ_NVR:
					if (acc.type == 3)
						return true;
					return false;
				case IconTab.OBJ_TYPE.OBJ_CAM:
					if (acc.check_cam_auth(obj.source_index))
						return true;
					return false;
				case IconTab.OBJ_TYPE.OBJ_DEVICE:
				case IconTab.OBJ_TYPE.OBJ_DIN:
				case IconTab.OBJ_TYPE.OBJ_DOUT:
					if ((acc.auth & 16384) != 0)
						return true;
					return false;
				case IconTab.OBJ_TYPE.OBJ_MAP:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Hashes the file named fileName in the map directory and returns "" when it does not
		/// exist. Otherwise it returns the 16 MD5 bytes as uppercase hex pairs joined by dashes, 47
		/// characters in all.
		/// </summary>
		private string GetMD5HashFromFile(string fileName)
		{
			string full_name;
            if (DEF_MAP_PATH == "")
                full_name = "\\map\\" + fileName;
            else
                full_name = DEF_MAP_PATH + "\\" + fileName;

			Console.WriteLine("===============> MD5 String fname={0}", full_name);
			if (!File.Exists(full_name))
				return "";

			// FileShare.ReadWrite lets the file be hashed even while another handle has it open
			// for writing.
			using (var stream = new FileStream(full_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				byte[] md5Hash = md5.ComputeHash(stream);
				stream.Close();
				stream.Dispose();
				md5.Dispose();
				return BitConverter.ToString(md5Hash);
			}
		}

		/// <summary>
		/// Writes a Map element that mirrors what parseXmlDataToMapInfo reads. The parent is an
		/// empty element for the root, Objs is always written even when empty, and line_list
		/// appears only when it has entries.
		/// </summary>
		private void OutputMapInfoXml(XmlTextWriter writer, MapInfo mapinfo)
		{
			if (mapinfo == null)
				return;

			writer.WriteStartElement("Map");
			writer.WriteAttributeString("uuid", mapinfo.uuid.ToString());
			// The checksum covers the file named exactly after the map's uuid string, so an empty
			// checksum means no such file is in the map directory.
			writer.WriteAttributeString("checksum", GetMD5HashFromFile(mapinfo.uuid.ToString()));
			writer.WriteElementString("layer", mapinfo.layer.ToString());
			writer.WriteElementString("name", mapinfo.map_name);
			if (mapinfo.parent != null)
				writer.WriteElementString("parent", mapinfo.parent.uuid.ToString());
			else
				writer.WriteElementString("parent", "");

			writer.WriteStartElement("Objs");
			if (mapinfo.obj_list != null)
			{
				foreach (MapObj obj in mapinfo.obj_list)
				{
					OutputMapObjXml(writer, obj);
				}
			}
			writer.WriteEndElement();

			if (mapinfo.line_list != null && mapinfo.line_list.Count > 0)
			{
				writer.WriteStartElement("line_list");
				foreach (LineObj eline in mapinfo.line_list)
				{
					OutputMapLineObjXml(writer, eline);
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the type twice, as the enum name in an attribute and as a number in an element;
		/// the parser reads only the numeric element.
		/// </summary>
		private void OutputMapObjXml(XmlTextWriter writer, MapObj obj)
		{

			if (obj == null)
				return;

			writer.WriteStartElement("Obj");
			writer.WriteAttributeString("type", obj.type.ToString());
			writer.WriteAttributeString("uuid", obj.uuid.ToString());

			int type = (int)obj.type;
			writer.WriteElementString("type", type.ToString());
			writer.WriteElementString("name", obj.name);
			writer.WriteElementString("db_id", obj.db_id.ToString());
			writer.WriteElementString("dev_type", obj.dev_type.ToString());
			writer.WriteElementString("source_ip", obj.source_ip);
			writer.WriteElementString("source_index", obj.source_index.ToString());
			writer.WriteElementString("icon_id", obj.icon_id.ToString());

			writer.WriteStartElement("geometry");
			writer.WriteAttributeString("x", obj.x.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("y", obj.y.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("w", obj.w.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("h", obj.h.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			// Only objects whose numeric type is 6 have their nested mapinfo saved; for every
			// other type it is left out of the file.
			if (type == 6)
				OutputMapInfoXml(writer, obj.mapinfo);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Mirrors parseXmlDataToMapLineObjList; the coordinates are written with the invariant
		/// culture so the decimal-point-only parser can read them back.
		/// </summary>
		private void OutputMapLineObjXml(XmlTextWriter writer, LineObj line)
		{
			if (line == null)
				return;

			writer.WriteStartElement("event_line");
			writer.WriteAttributeString("uuid", line.uuid.ToString());

			int type = line.event_type;
			writer.WriteElementString("event_type", type.ToString());
			writer.WriteElementString("name", line.name);
			writer.WriteElementString("db_id", line.db_id.ToString());
			writer.WriteElementString("source_index", line.source_index.ToString());

			writer.WriteStartElement("geometry");
			writer.WriteAttributeString("X1", line.X1.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Y1", line.Y1.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("X2", line.X2.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Y2", line.Y2.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteEndElement();
		}
	}
}
