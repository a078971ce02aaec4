/*
 * Stores TV wall targets (a remote recorder's address, ports and view settings) in a sectioned
 * text file. ParseConfig appends one TvWallCfg to the caller's list for each "[TV_" header and
 * fills it from the key=value lines that follow. SaveConfig writes the list back in the same
 * layout, numbering the headers in list order. CopyTo copies every field of one entry into
 * another, and both file methods report I/O failures through err_msg and a -1 result.
 */
namespace SetupHelperDll {

	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.IO;

	public class TvWallCfg {
		public int enable;			// 是否啟用 TV Wall
		public string name;			// Display Name ==> name
		public string ip;			// 目標 NVR 的 IP
		public int web_port;		// 目標 NVR 的 HTTP Port
		public int streaming_port;	// 目標 NVR 的 Streamin Port
		public string MAC;			// 目標 NVR 的 MAC
		public int view_group_type;	// cms service: livew, tvwall0 ==> defualt
		public int view_group_id0;	// live view, video wall : 0 ==> reserved
		public int view_group_id1;	// live view, video wall : 0 ==> reserved
		public int split;
		public int dwell_time;		//sequential view, 0: disable, 1~?: enable, unit in seconds

		/// <summary>
		/// A null target is ignored.
		/// </summary>
		public void CopyTo(TvWallCfg tv) {
			if(tv == null) 
				return;
			tv.enable = enable;
			tv.name = name;
			tv.ip = ip;
			tv.web_port = web_port;
			tv.streaming_port = streaming_port;
			tv.MAC = MAC;
			tv.view_group_type = view_group_type;
			tv.view_group_id0 = view_group_id0;
			tv.view_group_id1 = view_group_id1;
			tv.split = split;
			tv.dwell_time = dwell_time;
		}
	}
	public class TvWallFile {
		public static string CFG_PATH = @"C:\ProgramData\SolrevexVideo\CMS";
		public static string CFG_FILE = 
			@"C:\ProgramData\SolrevexVideo\CMS\TvWall.cfg";
		public string err_msg = "";

		/// <summary>
		/// Entries are appended, so anything already in the list stays. A missing file returns 0
		/// with no changes, and a null list returns -1.
		/// </summary>
		public int ParseConfig(List<TvWallCfg> tvwall_list) {
			if(tvwall_list == null) {
				return -1;
			}
			if(!File.Exists(CFG_FILE)) {
				// No setting, use default
				return 0;
			}

			try {
				TvWallCfg tvctx = null;
				string line;
				
				TextReader file = new StreamReader(CFG_FILE);
				
				while (true) {
					line = file.ReadLine();
					if (line == null) break;
					//執行想執行的動作
					if(line.IndexOf('#') == 0) {
						// Ignore
					} else if(line.Contains("[") == true && line.Contains("]") == true) {
						// Any header containing "[TV_" starts a new entry. Other bracketed lines
						// do nothing, so keys after them still go to the current entry. Before a
						// new entry starts, the previous one is removed if its ip and name are
						// both empty or both null.
						if (line.Contains("[TV_") == true) {
							// Create a new TvWallCfg and append to list
							if(tvctx != null) {
								if(tvctx.ip == "" && tvctx.name == "")
									tvwall_list.Remove(tvctx);
								if(tvctx.ip == null && tvctx.name == null)
									tvwall_list.Remove(tvctx);
							}
							tvctx = new TvWallCfg();
							tvwall_list.Add(tvctx);
						}
					} else {
						// Key lines before the first "[TV_" header have no entry to fill, so they
						// are skipped.
						if(tvctx==null) {
							// tv wall context not created, ignore and go to next line
							continue;
						}
						// Tabs, carriage returns and bell characters also split, and empty pieces
						// are removed, so "name=" yields a single token and keeps the earlier
						// value.
						char[] sep_str = { '=', '\t', '\r', '\a' };
						string[] tokens = line.Split(sep_str, 
										StringSplitOptions.RemoveEmptyEntries);
						int tmp = 0;
						if(tokens == null || tokens.Length == 0)
							continue;
						if (tokens[0] == "enable") {
							if (tokens.Length > 1) {
								if (Int32.TryParse(tokens[1], out tmp)) 
									tvctx.enable = tmp;
							}
						} else if (tokens[0] == "name") {
							if (tokens.Length > 1) 
								tvctx.name = tokens[1];
						} else if (tokens[0] == "ip") {
							if (tokens.Length > 1) 
								tvctx.ip = tokens[1];
						} else if (tokens[0] == "web_port") {
							if (tokens.Length > 1) {
								if (Int32.TryParse(tokens[1], out tmp)) 
									tvctx.web_port = tmp;
							}
						} else if (tokens[0] == "streaming_port") {
							if (tokens.Length > 1) {
								if (Int32.TryParse(tokens[1], out tmp)) 
									tvctx.streaming_port = tmp;
							}
						} else if (tokens[0] == "mac") {
							if (tokens.Length > 1) 
								tvctx.MAC = tokens[1];
						} else if (tokens[0] == "view_group") {
							if (tokens.Length <= 1)
								continue;
							// Applies only when there are exactly three parts. For example,
							// "11;2;5" sets type 11, id0 2 and id1 5. A part that is not a number
							// is skipped, while the others still apply.
							string[] stokens = tokens[1].Split(';');
							for(int sloop=0; 
								sloop<3 && stokens.Length==3; sloop++) {
								if (Int32.TryParse(stokens[sloop], out tmp)) {
									if(sloop == 0) 
										tvctx.view_group_type = tmp;
									else if(sloop == 1) 
										tvctx.view_group_id0 = tmp;
									else if (sloop == 2) 
										tvctx.view_group_id1 = tmp;
								}
							}
						} else if (tokens[0] == "view_mode") {
							if (tokens.Length <= 1)
								continue;
							// Needs exactly two parts; for example, "4;10" sets split 4 and
							// dwell_time 10.
							string[] stokens = tokens[1].Split(';');
							for(int sloop=0; 
								sloop<2 && stokens.Length==2; sloop++) {
								if (Int32.TryParse(stokens[sloop], out tmp)) {
									if(sloop == 0) 
										tvctx.split = tmp;
									else if (sloop == 1) 
										tvctx.dwell_time = tmp;
								}
							}
						}
					}
					
				}
  				// The last entry gets the same empty check here, because no later header triggers
  				// it.
  				if(tvctx != null) {
					if(tvctx.ip == "" && tvctx.name == "")
						tvwall_list.Remove(tvctx);
					if(tvctx.ip == null && tvctx.name == null)
						tvwall_list.Remove(tvctx);
				}
				file.Close();
				file = null;
			} catch (IOException e) {
				err_msg = e.Message;
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Overwrites the file, and a null list leaves it empty. Headers use the list position as
		/// two digits, so the third entry becomes "[TV_02]". view_group and view_mode are written
		/// in the ';' forms that ParseConfig reads.
		/// </summary>
		public int SaveConfig(List<TvWallCfg> tvwall_list) {
			try {
				int cnt = 0;
				TextWriter file = new StreamWriter(CFG_FILE);

				if(tvwall_list != null) {
					foreach(TvWallCfg tv in tvwall_list) {
						file.WriteLine("[TV_{0}]", 
								string.Format("{0:00}", cnt));
						file.WriteLine("enable={0}", tv.enable);
						file.WriteLine("name={0}", tv.name);
						file.WriteLine("ip={0}", tv.ip);
						file.WriteLine("web_port={0}", tv.web_port);
						file.WriteLine("streaming_port={0}", tv.streaming_port);
						file.WriteLine("mac={0}", tv.MAC);
						file.WriteLine("view_group={0};{1};{2}", tv.view_group_type, 
										tv.view_group_id0, tv.view_group_id1);
						file.WriteLine("view_mode={0};{1}", 
								tv.split, tv.dwell_time);
						cnt ++;;
					}
					file.Flush();
				}
				file.Close();
				file = null;
			} catch (IOException e) {
				err_msg = e.Message;
				return -1;
			}

			return 0;
		}
	}
}
