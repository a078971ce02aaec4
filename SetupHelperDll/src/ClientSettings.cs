/*
 * Reads and writes an INI-style client settings file with an [Alarm_Sound] section and a
 * [Multi-Screen] section; cms_lite picks which of two fixed paths is used. Each parser looks for
 * its own header, reads key=value lines until the next bracketed header, and stores the values in
 * public fields. A missing file counts as success and keeps the defaults. The save methods rewrite
 * the whole file with both sections, so SaveSndConfig first runs ParseScreenConfig to keep the
 * screen settings. I/O failures put the message in err_msg and return -1.
 */
namespace SetupHelperDll {
	using System;
	using System.Linq;
	using System.IO;

	public class ClientSettings
	{
		public static string CLIENT_SETTING_PATH = 
					@"C:\ProgramData\SolrevexVideo\CMSP";
		public static string CLIENT_SETTING_FILE = 
					@"C:\ProgramData\SolrevexVideo\CMSP\ClientSettings.ini";
		public static string LITE_CLIENT_SETTING_PATH = 
					@"C:\ProgramData\SolrevexVideo\CMS";
		public static string LITE_CLIENT_SETTING_FILE = 
					@"C:\ProgramData\SolrevexVideo\CMS\ClientSettings.ini";

		public bool cms_lite = false;
		// Audible Alarm Sound functions setting
		public int snd_enable = 0;
		public string snd_file = "";
		public int play_time = 0;
		// For Tool Tips message
		public string err_msg = "";

		// Multi-Screen functions setting
		public string[] live_screen_args = new string[4];
		/// <summary>
		/// Runs parallel to live_screen_args; -1 marks an argument string that is not in the
		/// expected cmsp form.
		/// </summary>
		public int[] live_screen_group_id = new int[4];
		public int switch_time = 0;
		/// <summary>
		/// Lines starting with '#' in the first column are skipped, and keys are compared exactly,
		/// without trimming spaces. A value that does not parse as an integer leaves the field's
		/// previous value unchanged.
		/// </summary>
		public int ParseSndConfig() {
			string path = (cms_lite ? 
					LITE_CLIENT_SETTING_FILE : CLIENT_SETTING_FILE);
			if(!File.Exists(path)) {
				// no setting, use default
				return 0;
			}
			
			try {
				String line;
				TextReader file = new StreamReader(path);
				bool audio_section = false;
				
				while (true) {
					line = file.ReadLine();
					if (line == null) break;
					//執行想執行的動作
					if(line.IndexOf('#') == 0) 
						continue;	// break to next line.

					if(line.Contains("[") == true && line.Contains("]") == true) {
						if (line.Contains("[Alarm_Sound]") == true) {
							audio_section = true;
							continue;
						} else if (audio_section == true) {
							// A second bracketed header ends the scan, so only the first
							// [Alarm_Sound] block is read.
							break;	// reach end of Audio section.
						}
					}
					if (audio_section == false) {
						continue;	// Go to next line
					}
					
					// Audio section
					string[] tokens = line.Split('=');
					int tmp = 0;
					if (tokens == null || tokens.Length == 0)
						continue;
					if (tokens[0] == "enable") {
						if (tokens.Length > 1) {
							if (Int32.TryParse(tokens[1], out tmp)) 
								snd_enable = tmp;
						}
					} else if (tokens[0] == "snd_file") {
						if (tokens.Length > 1) 
							snd_file = tokens[1];
					} else if (tokens[0] == "play_time") {
						if (tokens.Length > 1) {
							if (Int32.TryParse(tokens[1], out tmp)) 
								play_time = tmp;
						}
					}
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
		/// Writes the given sound settings (not the snd_* fields) together with the screen
		/// arguments and switch_time just reloaded from disk. If that reload fails, the file is not
		/// written.
		/// </summary>
		public int SaveSndConfig(int enable, string snd_file, int play_time) {
			try {
				string path = (cms_lite ? 
						LITE_CLIENT_SETTING_FILE : CLIENT_SETTING_FILE);
				if (ParseScreenConfig() != 0)
					return -1;
				TextWriter file = new StreamWriter(path);

				file.WriteLine("[Alarm_Sound]");
				file.WriteLine("enable={0}", enable.ToString());
				file.WriteLine("snd_file={0}", snd_file);
				file.WriteLine("play_time={0}", play_time.ToString());
				file.WriteLine("[Multi-Screen]");
				for(int i=0; i<4; i++) {
					file.WriteLine("screen{0}={1}", i+1, live_screen_args[i]);
				}
				file.WriteLine("switch_time={0}", switch_time.ToString());
				file.Flush();
				file.Close();
				file = null;
			} catch (IOException e) {
				err_msg = e.Message;
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Extracts the group id from a live-view argument string of at least seven space-separated
		/// tokens that starts with "cmsp" and has "group" as its sixth token. For example, "cmsp a
		/// b c d group 3" gives 3. Any other shape gives -1, but a non-numeric seventh token gives
		/// 0, because TryParse sets its output to zero on failure.
		/// </summary>
		private int args_get_group_id(string args) {
			int group_id = -1;
			string[] tokens = args.Split(' ');
			if (tokens == null || tokens.Count() == 0) {
				return -1;
			}
			if(tokens[0] != "cmsp") {
				return -1;	// unknown live view args
			}
			if(tokens.Count() < 7) {
				return -1;	// unknown live view args, expected 7 tokens
			}
			if(tokens[5] != "group") {
				return -1;	// unknown live view args
			}
			Int32.TryParse(tokens[6], out group_id);
			return group_id;
		}

		public int ParseScreenConfig() {
			string path = (cms_lite ? 
					LITE_CLIENT_SETTING_FILE : CLIENT_SETTING_FILE);
			if(!File.Exists(path)) {
				// no setting, use default
				return 0;
			}
			
			try {
				String line;
				TextReader file = new StreamReader(path);
				bool multi_screen_section = false;
				
				while (true) {
					line = file.ReadLine();
					if (line == null) break;
					//執行想執行的動作
					if(line.IndexOf('#') == 0) 
						continue;	// break to next line.

					if(line.Contains("[") == true && line.Contains("]") == true) {
						if (line.Contains("[Multi-Screen]") == true) {
							multi_screen_section = true;
							continue;
						} else if (multi_screen_section == true) {
							break;	// reach end of Multi-Screen section.
						}
					}
					if (multi_screen_section == false) {
						continue;	// Go to next line
					}
					
					// Multi-Screen section
					string[] tokens = line.Split('=');
					int tmp = 0;
					if (tokens == null || tokens.Length == 0)
						continue;
					// The keys screen1 to screen4 fill indexes 0 to 3 of both arrays, storing the
					// raw argument string and the group id derived from it.
					if (tokens[0] == "screen1") {
						if (tokens.Length > 1) {
							live_screen_args[0] = tokens[1];
							live_screen_group_id[0] = args_get_group_id(tokens[1]);
						}
						continue;
					} 
					if (tokens[0] == "screen2") {
						if (tokens.Length > 1) {
							live_screen_args[1] = tokens[1];
							live_screen_group_id[1] = args_get_group_id(tokens[1]);
						}
						continue;
					} 
					if (tokens[0] == "screen3") {
						if (tokens.Length > 1) {
							live_screen_args[2] = tokens[1];
							live_screen_group_id[2] = args_get_group_id(tokens[1]);
						}
						continue;
					} 
					if (tokens[0] == "screen4") {
						if (tokens.Length > 1) {
							live_screen_args[3] = tokens[1];
							live_screen_group_id[3] = args_get_group_id(tokens[1]);
						}
						continue;
					} 
					if (tokens[0] == "switch_time") {
						if (tokens.Length > 1) {
							if (Int32.TryParse(tokens[1], out tmp)) 
								switch_time = tmp;
						}
						continue;
					}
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
		/// Writes both sections from the current fields and overwrites the file. A null or empty
		/// screen argument is written as a bare "screenN=" line.
		/// </summary>
		public int SaveConfig() {
			try {
				string path = (cms_lite ? 
						LITE_CLIENT_SETTING_FILE : CLIENT_SETTING_FILE);
				TextWriter file = new StreamWriter(path);

				// Alert Sound
				file.WriteLine("[Alarm_Sound]");
				file.WriteLine("enable={0}", snd_enable.ToString());
				file.WriteLine("snd_file={0}", snd_file);
				file.WriteLine("play_time={0}", play_time.ToString());

				for(int i=0; i<4; i++) {
					if (i == 0) {
						file.WriteLine("[Multi-Screen]");
					}
					if (live_screen_args[i] == null || live_screen_args[i] == "") {
						file.WriteLine("screen{0}=", i+1);
					} else {
						file.WriteLine("screen{0}={1}", i+1, 
										live_screen_args[i]);
					}
				}
				file.WriteLine("switch_time={0}", switch_time.ToString());
				
				file.Flush();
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
