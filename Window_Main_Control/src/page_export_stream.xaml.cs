/*
 * Exports recorded video from a stream server to local files, for a chosen set of cameras and a
 * time window. The UI thread collects the inputs and validates them in start_click: the cameras
 * (the selCam bit mask, where bit i is camera i+1), the FTime/TTime range, a target folder, a file
 * extension and optional watermark settings. It then starts ExportWorkerThread in the background.
 * The worker uses one TCP connection per camera: it sends a try request for the remaining mask,
 * asks the user to confirm the reported sizes before the first file finishes, and sends a do
 * request for the lowest remaining camera. It writes the streamed payload to a file, then logs out
 * and reconnects until the mask is empty. The worker and the UI share selCam, isExporting,
 * isAborting and the status strings, and the worker changes controls only through
 * Dispatcher.Invoke. Callers set the range with set_start_timeu before set_start_time(long) so
 * that time_diff holds a difference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;   //Folderbrowserdialog, need assembly reference of System.Windows.Forms

using TalvaTor;

namespace Window_Main_Control
{
    /// <summary>
    /// Interaction logic for page_export_stream.xaml
    /// </summary>
    public partial class page_export_stream : Page
    {
        /// <summary>
        /// InitializeComponent must run before any named control such as selcam_tbox or stat_tbox
        /// is touched.
        /// </summary>
        public page_export_stream()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Stores a raw time value in time_diff; set_start_time(long) then subtracts its own
		/// argument, so calling this first leaves the difference, e.g. 5000 here and 3600 there
		/// give 1400, which get_time_range adds to fromTime when isUTC is set.
		/// </summary>
		public void set_start_timeu(long time)
		{
			time_diff = time;
			Console.WriteLine("set_start_timeu time_diff = {0} ", time_diff);
		}
		/// <summary>
		/// Sets FTime to time seconds after 1970-01-01 and keeps TTime after it. On the first call
		/// (seekLocalTime 0, as after cancel_click) TTime becomes start plus 120 seconds; later
		/// calls keep the old TTime unless it is not past the new start. Example: time 1000 gives
		/// FTime at 1000 s and TTime at 1120 s; a later call with 1500 finds TTime 380 s behind and
		/// resets it to 1620 s.
		/// </summary>
		public void set_start_time(long time)
		{
			// Subtracts in place, so time_diff only holds a difference after set_start_timeu has
			// stored the other value; a second call subtracts again.
			time_diff -= time;
			DateTime time_base = new DateTime(1970, 1, 1);
			DateTime date_new = time_base.AddSeconds(time);

			if (seekLocalTime == 0)
			{
				TTime = time_base.AddSeconds(time + 120);
				Console.WriteLine("First TTime = {0} start_time = {1} time_diff = {2}", TTime, date_new, time_diff);
			}

			FTime = date_new;
			seekLocalTime = time;
			// Computed after FTime is updated, so a zero or negative span means the new start
			// reached or passed TTime.
			TimeSpan bs = new TimeSpan(TTime.Ticks - FTime.Ticks);
			if (bs.TotalSeconds <= 0)
			{
				TTime = time_base.AddSeconds(time + 120);
			}
			Console.WriteLine("page_export set_start_time time = {0} FTime = {1} TTime = {2} ts.Totalseconds = {3}", time, FTime, TTime, bs.TotalSeconds);
		}
		/// <summary>
		/// Variant that also stores the time zone offset; rather than resetting TTime, it moves
		/// TTime forward by as much as the start moved forward, keeping the window length. Example:
		/// FTime 1000 s, TTime 1120 s and new time 1600 give a 600 s shift and TTime 1720 s; moving
		/// back to 400 leaves TTime at 1120 s, widening the window.
		/// </summary>
		public void set_start_time(long time, int timezone_offset)
		{
			DateTime time_base = new DateTime(1970, 1, 1);
			DateTime date_new = time_base.AddSeconds(time);

			if (seekLocalTime == 0)
			{
				TTime = time_base.AddSeconds(time + 120);
				Console.WriteLine("First TTime = {0} start_time = {1}", TTime, date_new);
			}
			else
			{
				// Compares against the previous FTime, which is why FTime is only overwritten
				// below this branch.
				TimeSpan ts = new TimeSpan(date_new.Ticks - FTime.Ticks);
				if (ts.TotalSeconds > 0)
				{
					TTime = TTime.AddSeconds(ts.TotalSeconds);
				}
			}

			FTime = date_new;
            seekLocalTime = time;
			timezoneOffset = timezone_offset;
            Console.WriteLine("page_export set_start_time time = {0} offset = {1} FTime = {2} TTime = {3}", time, timezone_offset, FTime, TTime);
		}

		/// <summary>
		/// Turns mask bits into a 1-based list and writes it to the text box; e.g. mask 0b101 gives
		/// "1,3,". It then reparses the text with get_sel_cam, so bits at or above AppInfo.numCams
		/// are dropped from selCam before the lists are rebound.
		/// </summary>
		public void set_cam_mask(ulong mask)
		{
			string camlist = string.Empty;
			for (int i = 0; i < AppInfo.numCams; i++)
			{
				// 0x1L keeps the shift 64-bit, so camera indexes up to 63 map to distinct bits of
				// the ulong mask.
				ulong camid = (ulong)(0x1L << i);
				if ((camid & mask) > 0)
				{
					camlist += (i + 1).ToString() + ",";
				}
			}

			selcam_tbox.Text = camlist;
			this.selCam = mask;
			get_sel_cam();
			ApplyDataBinding();
		}

		/// <summary>
		/// Raised by cancel_click after any abort confirmation; a missing subscriber makes the call
		/// throw, which cancel_click swallows.
		/// </summary>
		public delegate void ExportCancelTriggerEventHandler();
		public event ExportCancelTriggerEventHandler ExportCancelTriggerHandler;

		/// <summary>
		/// Used by the worker to label each listed file: called with type 1 and a 0-based channel,
		/// it returns the device name for the confirmation text; any exception, including an
		/// unassigned handler, leaves the name empty.
		/// </summary>
		public delegate void QueryDeviceInfoEventHandler(int type, int id, out string addr, out string name);
		public QueryDeviceInfoEventHandler QueryDeviceInfoHandler;

		/// <summary>
		/// Reloads every label and button caption from the resource strings; btn_act gets the start
		/// caption here whatever the export state.
		/// </summary>
		public void update_locale()
		{
			this.label_src.Content = Window_Main_Control.Properties.Resources.string_export_source;
			this.label_cams.Content = Window_Main_Control.Properties.Resources.string_export_selected_camera;
			this.label_ftime.Content = Window_Main_Control.Properties.Resources.string_export_from_time;
			this.label_ttime.Content = Window_Main_Control.Properties.Resources.string_export_to_time;
			this.label_target.Content = Window_Main_Control.Properties.Resources.string_export_target;
			this.label_path.Content = Window_Main_Control.Properties.Resources.string_export_target_path;
			this.label_todefault.Content = Window_Main_Control.Properties.Resources.string_set_to_default;
			this.label_fmt.Content = Window_Main_Control.Properties.Resources.string_export_file_format;

			this.label_wmtext.Content = Window_Main_Control.Properties.Resources.string_export_wmtext;
			this.label_wmcolor.Content = Window_Main_Control.Properties.Resources.string_export_wmcolor;
			this.label_wmsize.Content = Window_Main_Control.Properties.Resources.string_export_wmsize;
			this.label_status .Content = Window_Main_Control.Properties.Resources.string_export_status;

			this.btn_ok.Content = Window_Main_Control.Properties.Resources.string_ok;
			this.btn_act.Content = Window_Main_Control.Properties.Resources.string_export_action_start;
			this.btn_quit.Content = Window_Main_Control.Properties.Resources.string_export_action_quit;
        }

        /// <summary>
        /// While an export runs, the user must confirm. On yes, clearing selCam and raising
        /// isAborting stops the worker's loops and keeps its outer loop from moving to the next
        /// camera; on no the handler returns without any change.
        /// </summary>
        private void cancel_click(Object sender, RoutedEventArgs e)
        {
            if (isExporting)
            {
                if (System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_export_abort_message, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    selCam = 0;
                    isAborting = true;
                }
                else
                {
                    return;
                }
            }

            try
            {
                // A null handler throws NullReferenceException here, which the empty catch
                // absorbs, so the reset below still runs.
                ExportCancelTriggerHandler();
            }
            catch (Exception) { }

			selcam_tbox.Text = string.Empty;
			stat_tbox.Text = string.Empty;
			// Zero marks the range as unset, so the next set_start_time call or page load
			// reinitializes FTime and TTime.
			seekLocalTime = 0;
        }

        /// <summary>
        /// Doubles as the abort button while exporting. Otherwise it checks, in order, cameras,
        /// time range, target path and writability, stopping at the first failure with a message.
        /// It then saves the default path if asked, prepares watermark values and starts the worker
        /// before showing progress.
        /// </summary>
        private void start_click(Object sender, RoutedEventArgs e)
        {
            // Aborting here only flags the worker; the running thread sees isAborting at its next
            // loop check and closes its own file and socket.
            if (isExporting)
            {
                if (!isAborting)
                {
                    if (System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_export_abort_message, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        selCam = 0;
                        isAborting = true;
                    }
                }
                return;
            }

            // Both status strings are cleared before the worker starts because it appends to
            // finishedString for the whole run.
            finishedString = string.Empty;
            runningString = string.Empty;

            addOSD = cbox_tsosd.IsChecked == true;

            // selCam is rebuilt from the text box, so the text is what counts at start; list edits
            // reach it only through selcam_close_click.
            get_sel_cam();
            if (selCam == 0)
            {
                System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_export_err_null_cam);
                return;
            }

            // nsecs of zero or less, meaning TTime is not after FTime, rejects the range.
            get_time_range();
            if (nsecs <= 0)
            {
                System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_export_err_invalid_time_range);
                return;
            }

            if (String.IsNullOrEmpty(dst_tbox.Text))
            {
                System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_export_err_null_path);
                return;
            }

            bool is_writable = false;
            FileStream fs = null;
            dstDir = dst_tbox.Text;
            // The probe name joins the range values, e.g. fromTime 1000, toTime 1120 and nsecs 120
            // give <dir>\1000_1120_120; creating and deleting it shows the folder accepts writes.
            string sDst = dstDir + "\\" + fromTime.ToString() + "_" + toTime.ToString() + "_" + nsecs.ToString();
            try
            {
                // OpenOrCreate followed by Delete also removes a file of that name if one already
                // existed.
                fs = new FileStream(sDst, FileMode.OpenOrCreate);
                fs.Close();
                fs = null;
                File.Delete(sDst);
                is_writable = true;
            }
            catch (Exception e2)
            {
                Console.WriteLine("se.Message {0}", e2.Message);
                if (fs != null) fs.Close();
            }

            if (!is_writable)
            {
                System.Windows.MessageBox.Show(Window_Main_Control.Properties.Resources.string_export_err_path_readonly);
                return;
            }

            // Rewrites the whole config file: every line containing the key text anywhere is
            // dropped and one key=path line is appended at the end.
            if (cbox_defpath.IsChecked == true)
            {
                string sFile = String.Empty;
                sFile = AppInfo.CfgDir + AppInfo.CfgIni;
                StreamReader str = new StreamReader(sFile);

                List<string> lines = new List<string>();
                string line = String.Empty;
                while ((line = str.ReadLine()) != null)
                {
                    if (line.IndexOf(m_DefExportPath) < 0)
                    {
                        lines.Add(line);
                    }
                }

                // Page_ExportStream_Loaded reads this back by taking the text after the key and
                // its '=' sign.
                line = m_DefExportPath + "=" + dstDir;
                lines.Add(line);
                str.Close();

                using (StreamWriter wr = new StreamWriter(sFile))
                {
                    foreach (string pattern in lines.ToArray())
                    {
                        wr.WriteLine(pattern);
                    }
                    wr.Close();   
                }
            }

            // The assignment stores the text in wmtext even when it is empty; the worker's test of
            // wmtext decides whether watermark attributes are sent.
            if (!String.IsNullOrEmpty(wmtext = wmtext_tbox.Text))
            {
                // Slices the string form of SelectedColor, which for a solid colour brush is
                // #AARRGGBB, into alpha and three colour pairs.
                string scolor_a = this.SelectedColor.ToString().Substring(1, 2);
                string scolor_r = this.SelectedColor.ToString().Substring(3, 2).ToLower();
                string scolor_g = this.SelectedColor.ToString().Substring(5, 2).ToLower();
                string scolor_b = this.SelectedColor.ToString().Substring(7, 2).ToLower();
                // Alpha is inverted and the colour order reversed, e.g. #FF3366CC gives alpha 0
                // and wmcolor "00cc6633": alpha in upper-case hex, then blue, green and red in
                // lower case.
                int color_a = 255 - int.Parse(scolor_a, System.Globalization.NumberStyles.HexNumber);
                // int.Parse throws FormatException if the size box does not hold a plain integer.
                wmsize = int.Parse(cbox_wmsize.Text);
                wmcolor = color_a.ToString("X2") + scolor_b + scolor_g + scolor_r;
            }

            // Set before the thread starts, so a second click is handled as an abort even if the
            // worker has not run yet.
            isExporting = true;
            isAborting = false;

            // As a background thread it does not keep the process alive, so closing the
            // application ends an export mid-file.
            Thread thrdExp = new Thread(ExportWorkerThread);
            thrdExp.IsBackground = true;
            thrdExp.Start();

            // The worker appends to this string, so it is seeded here as the first status line.
            finishedString = "Calculating file size...\n";
            stat_tbox.Text = finishedString;

            btn_act.Content = Window_Main_Control.Properties.Resources.string_export_action_abort;
            prog_grid.Visibility = Visibility.Visible;

            // For this app type an event log entry is posted to eventlog.cgi with the user's
            // credentials, and its response is requested with argument 10 on the UI thread.
            if (AppInfo.Type == AppType.TYPE_CMS_P)
            {
                SolrevexVideoCGIRequest cgiReq = new SolrevexVideoCGIRequest(AppInfo.cmsserverAddr, AppInfo.cmshttpPort, AppInfo.user, AppInfo.sskey, "eventlog.cgi");
                cgiReq.set_cgi_param("name", AppInfo.user);
                cgiReq.set_cgi_param("passwd", AppInfo.pass);
                cgiReq.set_cgi_param("action", "log_add");
                cgiReq.set_cgi_param("log_type", "131");
                cgiReq.set_cgi_param("lang", AppInfo.locale);
                cgiReq.GetResponse(10);
            }
        }

        /// <summary>
        /// Rebuilds selCam from the text box. Tokens are split on space, comma, colon or semicolon;
        /// empty, non-numeric and out-of-range tokens are skipped, and duplicates set the same bit.
        /// Example with numCams 16: "1, 3;x;99" sets bits 0 and 2, so selCam is 5.
        /// </summary>
        private void get_sel_cam()
        {
            selCam = 0;
            char[] delim = { ' ', ',', ':', ';' };
            string[] words = selcam_tbox.Text.Split(delim);
            int ch = 0;

            foreach (string s in words)
            {
                if (!String.IsNullOrEmpty(s))
                {
                    if (!int.TryParse(s, out ch))
                        continue;

                    if (ch >= 1 && ch <= AppInfo.numCams)
                    {
                        selCam |= (ulong)0x1 << (ch - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Converts FTime and TTime to whole seconds since timeBase, dropping sub-second ticks;
        /// FTime at 1000.7 s and TTime at 1120 s give fromTime 1000, toTime 1120 and nsecs 120. The
        /// int casts hold up to about 68 years past 1970.
        /// </summary>
        private void get_time_range()
        {
            fromTime = (int)((FTime.Ticks - timeBase.Ticks) / TimeSpan.TicksPerSecond);
            toTime = (int)((TTime.Ticks - timeBase.Ticks) / TimeSpan.TicksPerSecond);
            nsecs = toTime - fromTime;

			// Applied after nsecs is taken, so the correction shifts the start sent to the server
			// without changing the length.
			if (isUTC)
			{
				fromTime += (int)time_diff;
			}

            Console.WriteLine("page_export get_time_range fromTime = {0}, toTime = {1}, nsec = {2}, FTime = {3}, TTime = {4}", fromTime, toTime, nsecs, FTime, TTime);
        }

        /// <summary>
        /// Replaces each character listed by Path.GetInvalidFileNameChars with '_', e.g. "gate/1:a"
        /// becomes "gate_1_a" on Windows, so a camera name from the server can sit inside a file
        /// name.
        /// </summary>
        private static string ToFileNameComponent(string s)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Packs the first character into the high byte; copied out with Buffer.BlockCopy on a
        /// little-endian host, the bytes go on the wire in reverse, and a received word equals
        /// ToFourCC('S','A','C','K') when the wire bytes are K, C, A, S.
        /// </summary>
        private UInt32 ToFourCC(char c0, char c1, char c2, char c3)
        {
            return ((UInt32)c0 << 24) | ((UInt32)c1 << 16) | ((UInt32)c2 << 8) | (UInt32)c3;
        }

        /// <summary>
        /// Request word: type in bits 24 to 31, sequence in bits 16 to 23 and payload length in the
        /// low 16 bits, e.g. type 0x80, seq 1 and length 16 give 0x80010010.
        /// </summary>
        private UInt32 MakeReqHdr(byte type, byte seq, ushort len)
        {
            return ((UInt32)type << 24) | ((UInt32)seq << 16) | (UInt32)len;
        }

        /// <summary>
        /// Top byte of an ack word is its type, e.g. 0x0F000104 gives 0x0f.
        /// </summary>
        private byte DecodeAckType(UInt32 val)
        {
            return (byte)(val >> 24);
        }

        /// <summary>
        /// Low 24 bits of an ack word are its payload length, so 0x0F000104 gives 260 bytes; acks
        /// can announce more than the 16 bits a request carries.
        /// </summary>
        private UInt32 DecodeAckLen(UInt32 val)
        {
            return (val & 0xffffff);
        }

        /// <summary>
        /// Each outer pass is one connection: a greeting, optional watermark attributes, then a
        /// stage machine that sends a try or do request when idle and otherwise polls for acks,
        /// writing data to files. At QUIT it sends a logout and closes the socket. The pass repeats
        /// while selCam has bits and the connection stayed alive; at the end the flags are reset
        /// and the UI restored.
        /// </summary>
        private void ExportWorkerThread()
        {
            // tmpbuf holds one outgoing message (8-byte header plus payload) and rxbuf one
            // incoming ack payload; both are reused for every message.
            byte[] tmpbuf = new byte[512];
            byte[] rxbuf = new byte[1024 * 1024];
            UInt32[] header =  new UInt32[2];
            UInt32[] ack = new UInt32[2];

            // Declared outside the connection loop, so the sequence number keeps counting across
            // reconnections and wraps from 255 to 0.
            byte seq = 0;

            int ret = 0;
            int total_transfered = 0;
            int data_available = 0;
            int data_to_get = 0;
            int count = 0;

            // fnum and fcomp_count live across connections: fnum is read from the first export ack
            // only, and fcomp_count counts finished files, which keeps the confirmation from
            // reappearing on later connections.
            int fnum = 0;
            int total_size = 0;
            int data_received = 0;
            int fcomp_count = 0;
            int cam_idx = 0;
            int ack_type = 0;
            UInt32 payload_len = 0;
            bool is_alive = true;
            string reason = string.Empty;
            FileStream fs = null;

            // Each pass is one connection; it ends at QUIT and repeats only when cameras remain
            // and nothing failed.
            while (true)
            {
                Socket t_sock;
				try
				{
					t_sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					t_sock.Connect(AppInfo.serverAddr, AppInfo.streamPort);

					// A socket that still reports not connected marks the pass dead; the stage
					// loop is skipped and the exit checks end the worker.
					if (!t_sock.Connected)
					{
						t_sock = null;
						is_alive = false;
						reason = "Connect fail";
					}
					else
					{
						// Greeting: two packed words, CLTP then NVRR, 8 bytes with no payload.
						header[0] = ToFourCC('C', 'L', 'T', 'P');
						header[1] = ToFourCC('N', 'V', 'R', 'R');
						Buffer.BlockCopy(header, 0, tmpbuf, 0, 8);

						count = 8;
						total_transfered = 0;
						// Send may write fewer bytes than asked, so offset and remaining count
						// move by ret until all bytes are out, an error clears is_alive, or quit
						// or abort is flagged.
						while (count > 0 && !AppInfo.AppQuit && !isAborting)
						{
							try
							{
								ret = t_sock.Send(tmpbuf, total_transfered, count, SocketFlags.None);
							}
							catch (SocketException e)
							{
								Console.WriteLine("page_export_stream socket Init Send CLTP SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
								is_alive = false;
								reason = e.Message;
							}
							catch (ObjectDisposedException oe)
							{
								Console.WriteLine("page_export_stream socket Init Send CLTP ObjectDisposedException Message={0}.", oe.Message);
								is_alive = false;
								reason = oe.Message;
							}

							if (!is_alive) 
								break;

							if (ret == 0)
								Thread.Sleep(1);

							total_transfered += ret;
							count -= ret;
						}
					}
				}
				catch (SocketException e)
				{
					Console.WriteLine("page_export_stream socket Init SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
					t_sock = null;
					is_alive = false;
					reason = e.Message;
				}
				catch (Exception e)
				{
					Console.WriteLine("page_export_stream socket Init Exception Source={0} Message={1}.", e.Source, e.Message);
					t_sock = null;
					is_alive = false;
					reason = e.Message;
				}

                // The stage restarts at EXPORT_INIT on each connection, so every connection begins
                // with a try request for the cameras still in selCam.
                ExportStage stage = ExportStage.EXPORT_INIT;
                // The wait cursor is set through the dispatcher because this thread cannot touch
                // WPF objects directly; QUIT clears it the same way.
                this.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                });

                // Watermark attributes go out on every connection that has watermark text, ahead
                // of the try request.
                if (!String.IsNullOrEmpty(wmtext) && t_sock != null)
                {
                    // Six newline-terminated fields: text, colour, size as 4 digits, then font,
                    // position and outline as 2 digits each, e.g.
                    // "Demo\n00cc6633\n0024\n00\n05\n00\n" for size 24 with the field defaults.
                    string watermark_attributes = wmtext + "\n" + wmcolor + "\n" + wmsize.ToString("D4") + "\n" + wmfont.ToString("D2") + "\n" + wmpos.ToString("D2") + "\n" + wmoutline.ToString("D2") + "\n";
                    byte[] watermark_attr_byte = System.Text.Encoding.UTF8.GetBytes(watermark_attributes);
                    UInt32 data_len = (uint)watermark_attr_byte.Length;
                    header[0] = ToFourCC('S', 'O', 'R', 'Q');
                    // The length is the UTF-8 byte count, which exceeds the character count for
                    // non-ASCII text; it is cast to 16 bits for the header.
                    header[1] = MakeReqHdr(0x88, seq++, (ushort)data_len);
                    Buffer.BlockCopy(header, 0, tmpbuf, 0, 8);
                    Buffer.BlockCopy(watermark_attr_byte, 0, tmpbuf, 8, watermark_attr_byte.Length);

                    count = 8 + (int)data_len;
                    total_transfered = 0;
                    while (count > 0 && !AppInfo.AppQuit && !isAborting)
                    {
                        try
                        {
                            ret = t_sock.Send(tmpbuf, total_transfered, count, SocketFlags.None);
                        }
                        catch (SocketException e)
                        {
                            Console.WriteLine("page_export_stream Send REQ_EXPORT_WM_ATTR SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                            is_alive = false;
                            reason = e.Message;
                        }
                        catch (ObjectDisposedException oe)
                        {
                            Console.WriteLine("page_export_stream Send REQ_EXPORT_WM_ATTR ObjectDisposedException Message={0}.", oe.Message);
                            is_alive = false;
                            reason = oe.Message;
                        }

                        if (!is_alive) 
							break;

                        if (ret == 0)
                            Thread.Sleep(1);

                        total_transfered += ret;
                        count -= ret;
                    }
                }

                // Stage loop: runs while the connection is alive and neither quit nor abort is
                // flagged; each pass may send one request, then reads at most one ack if at least
                // 8 bytes are waiting.
                while (is_alive && !AppInfo.AppQuit && !isAborting)
                {
                    // Both idle stages send: EXPORT_INIT sends the try request, and
                    // EXPORT_TRY_REQ_ACKED, set by a 0x0e ack, sends a do request for the next
                    // camera.
                    if (stage == ExportStage.EXPORT_INIT || stage == ExportStage.EXPORT_TRY_REQ_ACKED)
                    {
                        // Format text for the do request: the selected extension, with "OSD"
                        // appended when the timestamp overlay box was checked.
                        byte[] btxt = System.Text.Encoding.ASCII.GetBytes(fileExt + (addOSD ? "OSD" : ""));
                        header[0] = ToFourCC('S', 'O', 'R', 'Q');

                        if (stage == ExportStage.EXPORT_INIT)
                        {
                            // Try request payload, 16 bytes: selCam as 8 bytes at offset 8,
                            // fromTime at 16 and nsecs at 20, all in machine byte order; 0x83
                            // replaces 0x80 when isUTC is set.
                            payload_len = 16;
                            if (isUTC)
                                header[1] = MakeReqHdr(0x83, seq++, (ushort)payload_len);
                            else
                                header[1] = MakeReqHdr(0x80, seq++, (ushort)payload_len);

                            Buffer.BlockCopy(BitConverter.GetBytes(selCam), 0, tmpbuf, 8, 8);
                            Buffer.BlockCopy(BitConverter.GetBytes(fromTime), 0, tmpbuf, 16, 4);
                            Buffer.BlockCopy(BitConverter.GetBytes(nsecs), 0, tmpbuf, 20, 4);
                        }
                        else
                        {
							// Takes the lowest set bit of selCam as the camera and clears it, so
							// each do request exports one camera and selCam shows what is left;
							// e.g. selCam 0b1010 gives cam_id 1 and leaves 0b1000.
							byte cam_id = 0;
							int i = 0;
							for (; i < 64; i++)
							{
								if ((0x1L << i & (long)selCam) != 0)
								{
									cam_id = (byte)i;
									selCam ^= (ulong)0x1 << i;	// pickup camera one by one.
									break;
								}
							}

							// No bit left means every camera was already requested; QUIT then
							// finds selCam 0 and the worker ends.
							if (i == 64)
								goto QUIT;

                            // Do request payload: fromTime and nsecs (4 bytes each), the 0-based
                            // camera byte, then the format text; e.g. a 4-character extension with
                            // OSD gives 9 + 7 = 16 bytes.
                            payload_len = (UInt32)(9 + btxt.Length);
                            if (isUTC)
                                header[1] = MakeReqHdr(0x84, seq++, (ushort)payload_len);
                            else
                                header[1] = MakeReqHdr(0x81, seq++, (ushort)payload_len);

                            Buffer.BlockCopy(BitConverter.GetBytes(fromTime), 0, tmpbuf, 8, 4);
                            Buffer.BlockCopy(BitConverter.GetBytes(nsecs), 0, tmpbuf, 12, 4);
                            tmpbuf[16] = cam_id;
                            Buffer.BlockCopy(btxt, 0, tmpbuf, 17, btxt.Length);

                            Console.WriteLine("payload_len={0}, bstr.Length={1}.", payload_len, btxt.Length);

                            // Progress counters restart for each requested camera.
                            total_size = data_received = 0;
                        }

                        Buffer.BlockCopy(header, 0, tmpbuf, 0, 8);
                        // The wire total is the 8-byte header plus payload, e.g. 24 bytes for a
                        // try request.
                        count = 8 + (int)payload_len;
                        total_transfered = 0;
                        
                        while (count > 0 && !AppInfo.AppQuit && !isAborting)
                        {
                            try
                            {
                                ret = t_sock.Send(tmpbuf, total_transfered, count, SocketFlags.None);
                            }
                            catch (SocketException e)
                            {
                                Console.WriteLine("page_export_stream Send REQ_TRY_EXPORT SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                                is_alive = false;
                                reason = e.Message;
                            }
                            catch (ObjectDisposedException oe)
                            {
                                Console.WriteLine("page_export_stream Send REQ_TRY_EXPORT ObjectDisposedException Message={0}.", oe.Message);
                                is_alive = false;
                                reason = oe.Message;
                            }

                            if (!is_alive)
                                break;

                            if (ret == 0)
                                Thread.Sleep(1);

                            total_transfered += ret;
                            count -= ret;
                        }

                        if (!is_alive)
                            goto QUIT;

                        // After sending, the stage waits for the matching ack: the try request
                        // expects 0x0e, the do request a 0x0f header.
                        if (stage == ExportStage.EXPORT_INIT)
                        {
                            stage = ExportStage.EXPORT_TRY_REQ_SENT;
                        }
                        else
                        {
                            stage = ExportStage.EXPORT_DO_REQ_SENT;
                        }
                    }
                    else if (stage == ExportStage.EXPORT_DO_FINISHED)
                        goto QUIT;

                    // Available is polled instead of a blocking read, so the loop keeps checking
                    // the quit and abort flags between acks; with fewer than 8 bytes waiting the
                    // pass just reaches the 1 ms sleep.
                    try
                    {
                        data_available = t_sock.Available;
                    }
                    catch (SocketException e)
                    {
                        Console.WriteLine("page_export_stream Available Access SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                        is_alive = false;
                        reason = e.Message;
                    }
                    catch (ObjectDisposedException oe)
                    {
                        Console.WriteLine("page_export_stream Available Access ObjectDisposedException Message={0}.", oe.Message);
                        is_alive = false;
                        reason = oe.Message;
                    }

                    if (!is_alive)
                        goto QUIT;

                    if (data_available >= 8)
                    {
                        // The 8-byte ack header is read in full before its type and length decide
                        // what follows.
                        data_to_get = 8;	// get ack header first
                        total_transfered = 0;
                        while (data_to_get > 0 && !AppInfo.AppQuit && !isAborting)
                        {
                            try
                            {
                                ret = t_sock.Receive(rxbuf, total_transfered, data_to_get, SocketFlags.None);
                            }
                            catch (SocketException e)
                            {
                                Console.WriteLine("page_export_stream Receive ACK SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                                is_alive = false;
                                reason = e.Message;
                            }
                            catch (ObjectDisposedException oe)
                            {
                                Console.WriteLine("page_export_stream Receive ACK ObjectDisposedException Message={0}.", oe.Message);
                                is_alive = false;
                                reason = oe.Message;
                            }

                            if (!is_alive)
                                break;

                            if (ret == 0)
                                Thread.Sleep(1);

                            data_to_get -= ret;
                            total_transfered += ret;
                        }

                        if (!is_alive)
                            goto QUIT;

                        // Cleared first so that a header with an unknown magic reads no payload;
                        // its 8 bytes are simply dropped.
                        payload_len = 0;
                        Buffer.BlockCopy(rxbuf, 0, ack, 0, 8);
                        if (ack[0] == ToFourCC('S', 'A', 'C', 'K'))
                        {
                            ack_type = DecodeAckType(ack[1]);
                            payload_len = DecodeAckLen(ack[1]);

                            // Types 0x0d, 0x0e and 0x0f skip this block: 0x0e and 0x0f are handled
                            // after their payload is read, and a 0x0d payload is read and then
                            // ignored.
                            if (ack_type != 0x0d && ack_type != 0x0e && ack_type != 0x0f)
                            {
                                // 0x01 and 0x13 both end the current file: a video file in
                                // EXPORT_DO_RECEIVING is counted and its final byte count logged
                                // before the file is closed.
                                if (ack_type == 0x01 || ack_type == 0x13)
                                {
                                    if (stage == ExportStage.EXPORT_DO_RECEIVING)
                                    {
                                        fcomp_count++;
                                        runningString = "\tReceiving: " + data_received.ToString() + " / " + total_size.ToString() + " bytes complete.\n";
                                        finishedString += runningString;

                                        // A non-empty selCam means another camera follows on a new
                                        // connection.
                                        if (selCam != 0)
                                            finishedString += "Preparing files...\n";
                                    }

                                    if (fs != null)
                                    {
                                        // A tag file gets a line break before closing, so entries
                                        // appended to tag.dat for successive cameras stay on
                                        // separate lines.
                                        if (stage == ExportStage.EXPORT_DO_RECEIVING_TAG)
                                        {
                                            byte[] newLine = System.Text.Encoding.ASCII.GetBytes(System.Environment.NewLine);
                                            fs.Write(newLine, 0, newLine.Length);
                                        }
                                        fs.Close();
                                        fs = null;
                                    }

                                    // Only 0x01 ends the stage machine; after 0x13 the tag handler
                                    // below opens tag.dat and the stage goes on.
                                    if (ack_type == 0x01) // export done
                                        stage = ExportStage.EXPORT_DO_FINISHED;

                                    this.Dispatcher.Invoke(() =>
                                    {
                                        stat_tbox.Text = finishedString;
                                    });
                                }
                                else if (ack_type == 0x0b)
                                {
                                    // 0x0b counts as failure: the file is counted and logged as
                                    // fail, closed, and is_alive cleared, so after the payload
                                    // read the worker goes to QUIT and the outer loop stops even
                                    // if cameras remain.
                                    fcomp_count++;
                                    runningString = "\tReceiving: " + data_received.ToString() + " / " + total_size.ToString() + " bytes fail.\n";
                                    finishedString += runningString;

                                    is_alive = false;

                                    if (fs != null)
                                    {
                                        fs.Close();
                                        fs = null;
                                    }

                                    this.Dispatcher.Invoke(() =>
                                    {
                                        stat_tbox.Text = finishedString;
                                    });
                                }
                            }
                        }
                        else if (ack[0] == ToFourCC('T', 'E', 'R', 'M') && ack[1] == ToFourCC('T', 'E', 'R', 'M'))
                        {
                            // TERM needs both header words to match; the reason text replaces the
                            // status box when the worker ends.
                            Console.WriteLine("page_export_stream get TERM from server, client quit.");
                            is_alive = false;
                            reason = "Server Terminate connection";
                            goto QUIT;
                        }

                        //  get ack content
                        data_to_get = (int)payload_len;
                        // Reads the whole ack payload into rxbuf from offset 0 before acting on
                        // it, so the handlers below see it as one block.
                        total_transfered = 0;
                        while (data_to_get > 0 && !AppInfo.AppQuit && !isAborting)
                        {
                            try
                            {
                                ret = t_sock.Receive(rxbuf, total_transfered, data_to_get, SocketFlags.None);
                            }
                            catch (SocketException e)
                            {
                                Console.WriteLine("page_export_stream Receive DATA SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                                is_alive = false;
                                reason = e.Message;
                            }
                            catch (ObjectDisposedException oe)
                            {
                                Console.WriteLine("page_export_stream Receive DATA ObjectDisposedException Message={0}.", oe.Message);
                                is_alive = false;
                                reason = oe.Message;
                            }
                            if (ret == 0)
                            {
                                // the server closed the connection in the middle of the payload
                                is_alive = false;
                                reason = "Server Terminate connection";
                            }

                            if (!is_alive)
                                break;

                            if (ret == 0)
                                Thread.Sleep(1);

                            data_to_get -= ret;
                            total_transfered += ret;
                        }

                        if (!is_alive)
                            goto QUIT;

                        // This ack answers the try request; the new stage makes the next pass send
                        // a do request.
                        if (ack_type == 0x0e) // export ack
                        {
                            stage = ExportStage.EXPORT_TRY_REQ_ACKED;

                            // The file count comes from the first export ack only; later
                            // connections keep it for the "File x of y" status.
                            if (fnum == 0)
                            {
                                fnum = BitConverter.ToInt32(rxbuf, 0);
                            }

                            // The confirmation appears only before any file has finished, which in
                            // practice is the first connection; later connections go straight to
                            // the do request.
                            if (fcomp_count == 0)
                            {
                                if (fnum > 0)
                                {
                                    string label_file = "File Number: ";

                                    total_size = 0;
                                    // Two payload layouts are told apart by length. Short: fnum
                                    // then fnum sizes, (fnum + 1) * 4 bytes, e.g. 12 for two
                                    // files. Long: fnum, a cam_idx word, then a size and a length
                                    // in seconds per file, 8 + 8 * fnum bytes, e.g. 24 for two
                                    // files.
                                    if ((int)(fnum + 1) * 4 != (int)payload_len)
                                    {
                                        cam_idx = BitConverter.ToInt32(rxbuf, 4);
                                        int pos = 8;
                                        int ch = 0;
                                        string camlist = string.Empty;
                                        label_file += cam_idx.ToString() + ", ";
                                        for (int i = 0; i < fnum; i++)
                                        {
                                            int fsize = BitConverter.ToInt32(rxbuf, pos);
                                            int flen = BitConverter.ToInt32(rxbuf, pos + 4);
                                            string addr = string.Empty;
                                            string tmpname = string.Empty;

                                            pos += 8;
                                            // ch walks the set bits of selCam in order and stops
                                            // one past the bit found, so the i-th listed file gets
                                            // the i-th selected camera; e.g. selCam 0b1010 labels
                                            // the files CH_02 and CH_04.
                                            while (ch < 64)
                                            {
                                                if ((0x1L << ch++ & (long)selCam) != 0)
                                                    break;
                                            }

                                            try
                                            {
                                                QueryDeviceInfoHandler(1, ch - 1, out addr, out tmpname);
                                            }
                                            catch (Exception) { }

                                            camlist += "#" + i.ToString() + "-- CH_" + ch.ToString("D2") + " ( " + tmpname + " ), size: " + fsize.ToString() +
                                                                              " bytes, length: " + flen.ToString() + " seconds.\n";
                                            total_size += fsize;
                                        }
                                        label_file += " Total " + total_size.ToString() + " bytes.\n" + camlist + "Continue?";
                                    }
                                    else
                                    {
                                        for (int i = 0; i < fnum; i++)
                                        {
                                            total_size += BitConverter.ToInt32(rxbuf, (i + 1) * 4);
                                        }
                                        label_file += fnum.ToString() + ", Total " + total_size.ToString() + " bytes, continue?";
                                    }

                                    // Shown on this worker thread, which waits for the answer; No
                                    // clears selCam, so the worker logs out and ends without
                                    // exporting.
                                    if (System.Windows.MessageBox.Show(label_file, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No)
                                    {
                                        selCam = 0;
                                        goto QUIT;
                                    }

                                    finishedString += "Preparing Files...\n";
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        stat_tbox.Text = finishedString;
                                    });
                                }
                                else
                                {
                                    // A zero file count ends the export: both flags stop the outer
                                    // loop after QUIT.
                                    is_alive = false;
                                    selCam = 0;

                                    System.Windows.MessageBox.Show("No file can be saved.");
                                    goto QUIT;
                                }
                            }
                        }
                        else if (ack_type == 0x13) // tag ack
                        {
                            // Any open file is closed, then the first payload word gives the tag
                            // data size; 0 ends this camera, otherwise tag.dat in the target
                            // folder is opened for appending and the following 0x0f data goes
                            // there.
                            if (fs != null)
                            {
                                fs.Close();
                                fs = null;
                            }

                            total_size = BitConverter.ToInt32(rxbuf, 0);    // tag_size
                            if (total_size == 0)
                            {
                                stage = ExportStage.EXPORT_DO_FINISHED;
                            }
                            else
                            {
                                String fname_tag = dstDir + "\\tag.dat";
                                fs = new FileStream(fname_tag, FileMode.Append);
                                stage = ExportStage.EXPORT_DO_RECEIVING_TAG;
                            }
                        }
                        else if (ack_type == 0x0f) //export header ack or data
                        {
                            // In EXPORT_DO_REQ_SENT a 0x0f ack is a file header: total size, a
                            // 0-based camera number, start and end times in seconds since 1970,
                            // then the camera name as UTF-8 from offset 16. A total size of 0
                            // finishes this camera without creating a file.
                            if (stage == ExportStage.EXPORT_DO_REQ_SENT)
                            {
                                if (fs != null)
                                {
                                    fs.Close();
                                    fs = null;
                                }

                                total_size = BitConverter.ToInt32(rxbuf, 0);
                                if (total_size == 0)
                                {
                                    stage = ExportStage.EXPORT_DO_FINISHED;
                                }
                                else
                                {
                                    int camid = BitConverter.ToInt32(rxbuf, 4) + 1;
                                    int stime = BitConverter.ToInt32(rxbuf, 8);
                                    int etime = BitConverter.ToInt32(rxbuf, 12);
                                    // The name takes every payload byte after the 16-byte fixed
                                    // part.
                                    byte[] sarr = new byte[payload_len-16];
                                    Buffer.BlockCopy(rxbuf, 16, sarr, 0, (int)payload_len-16);
                                    string sprotocolCam = ToFileNameComponent(System.Text.Encoding.UTF8.GetString(sarr));

                                    DateTime dt_stime = new DateTime(1970, 1, 1).AddSeconds(stime);
                                    DateTime dt_etime = new DateTime(1970, 1, 1).AddSeconds(etime);

                                    // File name pattern:
                                    // <dir>\[nvrName--]CHnn-<name>-YYYYMMDD-HHMMSS-YYYYMMDD-HHMMSS<ext>,
                                    // using the header times without time zone conversion; camera
                                    // number 2 gives CH03.
                                    String fname = dstDir + "\\";
                                    if (AppInfo.Type == AppType.TYPE_CMS || AppInfo.Type == AppType.TYPE_CMS_P)
                                    {
                                        fname += AppInfo.nvrName + "--";
                                    }

                                    fname += "CH" + (camid).ToString("D2") + "-" + sprotocolCam + "-";
                                    fname += dt_stime.Year.ToString("D4") + dt_stime.Month.ToString("D2") + dt_stime.Day.ToString("D2");
                                    fname += "-" + dt_stime.Hour.ToString("D2") + dt_stime.Minute.ToString("D2") + dt_stime.Second.ToString("D2");
                                    fname += "-" + dt_etime.Year.ToString("D4") + dt_etime.Month.ToString("D2") + dt_etime.Day.ToString("D2");
                                    fname += "-" + dt_etime.Hour.ToString("D2") + dt_etime.Minute.ToString("D2") + dt_etime.Second.ToString("D2") + fileExt;

                                    // fcomp_count + 1 is this file's number, shown against the
                                    // count from the first export ack.
                                    finishedString += "File " + (fcomp_count + 1).ToString() + " of " + fnum.ToString() + " : " + fname + "\n";
                                    runningString = "\tReceiving: " + data_received.ToString() + " / " + total_size.ToString() + " bytes\n";
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        stat_tbox.Text = finishedString + runningString;
                                    });

                                    // FileMode.Create replaces a file of the same name from an
                                    // earlier export.
                                    fs = new FileStream(fname, FileMode.Create);
                                    stage = ExportStage.EXPORT_DO_RECEIVING;
                                }
                            }
                            else if (stage == ExportStage.EXPORT_DO_RECEIVING || stage == ExportStage.EXPORT_DO_RECEIVING_TAG)
                            {
                                // Data ack: the first word is a remaining count and the rest is
                                // file data; total 5000 with 3000 left reports 2000 received, and
                                // the chunk written is payload_len - 4 bytes.
                                int sizeleft = BitConverter.ToInt32(rxbuf, 0);
                                data_received = total_size - sizeleft;

                                Console.WriteLine("data_received {0}, data_to_receive {1}, sizeleft {2}, sockavail {3}, payload_len {4}", data_received, total_size, sizeleft, data_available, payload_len);

                                if (payload_len > 4 && fs != null)
                                {
                                    fs.Write(rxbuf, 4, (int)payload_len - 4);
                                }

                                // Only video data updates the progress line; tag data is written
                                // without a status update.
                                if (stage == ExportStage.EXPORT_DO_RECEIVING)
                                {
                                    runningString = "\tReceiving: " + data_received.ToString() + " / " + total_size.ToString() + " bytes\n";
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        stat_tbox.Text = finishedString + runningString;
                                    });
                                }
                            }
                        }
                    }

                    // Yields 1 ms each pass, so polling Available does not spin while waiting for
                    // the server.
                    Thread.Sleep(1);
                } // loop to wait for exporting stage done

            // Reached on finish, failure, TERM, a declined confirmation, quit, abort or an
            // exhausted mask; it releases this connection's file and socket before deciding
            // whether another pass follows.
            QUIT:

                this.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                });

                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }

                // A connected socket gets a logout request (0x09, empty payload) before closing;
                // when quit or abort is flagged the send loop does not run and the socket is just
                // closed.
                if (t_sock != null)
                {
                    header[0] = ToFourCC('S', 'O', 'R', 'Q');
                    payload_len = 0;
                    header[1] = MakeReqHdr(0x09, seq++, (ushort)payload_len);
                    Buffer.BlockCopy(header, 0, tmpbuf, 0, 8);

                    count = 8 + (int)payload_len;
                    total_transfered = 0;
                    while (count > 0 && !AppInfo.AppQuit && !isAborting)
                    {
                        try
                        {
                            ret = t_sock.Send(tmpbuf, total_transfered, count, SocketFlags.None);
                        }
                        catch (SocketException e)
                        {
                            Console.WriteLine("page_export_stream Send REQ_LOGOUT SocketException Message={0} Error Code={1}.", e.Message, e.ErrorCode);
                            is_alive = false;
                        }
                        catch (ObjectDisposedException oe)
                        {
                            Console.WriteLine("page_export_stream Send REQ_LOGOUT ObjectDisposedException Message={0}.", oe.Message);
                            is_alive = false;
                        }

                        if (!is_alive)
                            break;

                        if (ret == 0)
                            Thread.Sleep(1);

                        total_transfered += ret;
                        count -= ret;
                    }

                    t_sock.Close();
                }

                // Another connection follows only while cameras remain and nothing failed; an
                // abort cleared selCam and so also ends here.
                if (selCam == 0 || !is_alive)
                    break;

                Console.WriteLine("export go to export next file {0}", selCam);
            }

            // The flags are reset only here, so a new export can start only after the worker has
            // released its socket and file.
            isExporting = false;
            isAborting = false;
            this.Dispatcher.Invoke(() =>
            {
                prog_grid.Visibility = Visibility.Hidden;
                btn_act.Content = Window_Main_Control.Properties.Resources.string_export_action_start;
                // A failure or TERM reason replaces the accumulated status text; a normal finish
                // leaves the per-file log.
                if (!string.IsNullOrEmpty(reason))
                {
                    stat_tbox.Text = reason;
                }
            });
        }

        /// <summary>
        /// Runs each time the page loads: rebinds the camera lists and gives FTime and TTime a
        /// default window if none was set. It also restores the saved export path for one app setup
        /// and attaches the cursor handlers to the twelve time boxes.
        /// </summary>
        private void Page_ExportStream_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("page_export_stream Page_ExportStream_Loaded grid_main {0}x{1} addr:{2} port:{3} name:{4}.", grid_main.ActualWidth, grid_main.ActualHeight, AppInfo.serverAddr, AppInfo.streamPort, AppInfo.nvrName);

            ApplyDataBinding();

            if (seekLocalTime == 0)
            {
                DateTime dt = System.DateTime.Now;
                // Whole seconds since 1970 of local time, rounded down to the hour; e.g. 7265
                // becomes 7200, so the default window starts at the current hour and
                // set_start_time makes it 120 seconds long.
                long t = ((dt.Ticks - timeBase.Ticks) / TimeSpan.TicksPerSecond) / (60*60) * (60*60);
                set_start_time(t, 0);
            }

            // The saved path is preloaded only for TYPE_CMS_P in a browser container; any read
            // error leaves the box as it was.
            if (AppInfo.Type == AppType.TYPE_CMS_P && AppInfo.Container_Type == AppContainerType.TYPE_BROWSER)
            {
    	        try 
    		    {
                    StreamReader str = new StreamReader(AppInfo.CfgDir + AppInfo.CfgIni);

                    string line = String.Empty;
                    string lineExp = String.Empty;
                    while ((line = str.ReadLine()) != null)
                    {
                        if (line.IndexOf(m_DefExportPath) >= 0)
                        {
                            // The last line containing the key wins.
                            lineExp = line;
                        }
                    }
                    str.Close();

                    if (!String.IsNullOrEmpty(lineExp))
                    {
                        // Length + 1 skips the key and its '=', e.g. "def_export_path=X:\exp"
                        // yields "X:\exp".
                        dst_tbox.Text = lineExp.Substring(m_DefExportPath.Length+1);
                    }

		        }
		        catch (Exception) {}
            }

            // Removing before adding keeps one subscription per box when Loaded fires again, since
            // removing an unattached handler does nothing.
            fyear_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            fyear_tbox.MouseEnter += timerange_tbox_MouseEnter;
            fmonth_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            fmonth_tbox.MouseEnter += timerange_tbox_MouseEnter;
            fday_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            fday_tbox.MouseEnter += timerange_tbox_MouseEnter;
            fhr_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            fhr_tbox.MouseEnter += timerange_tbox_MouseEnter;
            fmin_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            fmin_tbox.MouseEnter += timerange_tbox_MouseEnter;
            fsec_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            fsec_tbox.MouseEnter += timerange_tbox_MouseEnter;
            tyear_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            tyear_tbox.MouseEnter += timerange_tbox_MouseEnter;
            tmonth_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            tmonth_tbox.MouseEnter += timerange_tbox_MouseEnter;
            tday_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            tday_tbox.MouseEnter += timerange_tbox_MouseEnter;
            thr_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            thr_tbox.MouseEnter += timerange_tbox_MouseEnter;
            tmin_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            tmin_tbox.MouseEnter += timerange_tbox_MouseEnter;
            tsec_tbox.MouseEnter -= timerange_tbox_MouseEnter;
            tsec_tbox.MouseEnter += timerange_tbox_MouseEnter;

            fyear_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            fyear_tbox.MouseLeave += timerange_tbox_MouseLeave;
            fmonth_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            fmonth_tbox.MouseLeave += timerange_tbox_MouseLeave;
            fday_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            fday_tbox.MouseLeave += timerange_tbox_MouseLeave;
            fhr_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            fhr_tbox.MouseLeave += timerange_tbox_MouseLeave;
            fmin_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            fmin_tbox.MouseLeave += timerange_tbox_MouseLeave;
            fsec_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            fsec_tbox.MouseLeave += timerange_tbox_MouseLeave;
            tyear_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            tyear_tbox.MouseLeave += timerange_tbox_MouseLeave;
            tmonth_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            tmonth_tbox.MouseLeave += timerange_tbox_MouseLeave;
            tday_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            tday_tbox.MouseLeave += timerange_tbox_MouseLeave;
            thr_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            thr_tbox.MouseLeave += timerange_tbox_MouseLeave;
            tmin_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            tmin_tbox.MouseLeave += timerange_tbox_MouseLeave;
            tsec_tbox.MouseLeave -= timerange_tbox_MouseLeave;
            tsec_tbox.MouseLeave += timerange_tbox_MouseLeave;
        
        }

        /// <summary>
        /// The dialog is a single field, so its last SelectedPath is offered again next time;
        /// cancel or an empty path leaves the box unchanged.
        /// </summary>
        private void path_picker_click(Object sender, RoutedEventArgs e)
        {
            DialogResult dlgRes = dlg.ShowDialog();
            if (dlgRes == DialogResult.OK && !String.IsNullOrEmpty(dlg.SelectedPath))
            {
                dst_tbox.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Expects the selected item to be a ComboBoxItem whose content is the extension text; that
        /// text is sent in the do request and ends each file name.
        /// </summary>
        private void fext_selection_changed(Object sender, SelectionChangedEventArgs e)
        {
            var cbitem = fext_box.SelectedItem as ComboBoxItem;
            fileExt = cbitem.Content.ToString();

            Console.WriteLine("page_export_stream fext_selection_changed {0}", fileExt);
        }
        

        /// <summary>
        /// Clears, then reassigns both ItemsSource values; each getter builds a new list from
        /// selCam, so this is how the two lists follow selCam changes.
        /// </summary>
        private void ApplyDataBinding()
        {
            available_list.ItemsSource = null;
            selected_list.ItemsSource = null;
            available_list.ItemsSource = ListOfAvailableCamera; 
            selected_list.ItemsSource = ListOfSelectedCamera;
        }

        /// <summary>
        /// Sets bit CameraId - 1 for each highlighted camera, CameraId being 1-based; the text box
        /// is updated only when the panel closes.
        /// </summary>
        private void selcam_add_click(Object sender, RoutedEventArgs e)
        {
            foreach (CameraList oCam in available_list.SelectedItems)
            {
                selCam |= (ulong)0x1 << (oCam.CameraId - 1);
            }
            ApplyDataBinding();
        }

        private void selcam_remove_click(Object sender, RoutedEventArgs e)
        {
            foreach (CameraList oCam in selected_list.SelectedItems)
            {
                // XOR toggles the bit; items in selected_list come from set bits, so this clears
                // them.
                selCam ^= (ulong)0x1 << (oCam.CameraId - 1);
            }
            ApplyDataBinding();
        }

        /// <summary>
        /// Writes selCam back into the text box in the same "1,3," form as set_cam_mask, which
        /// makes list edits visible to get_sel_cam at start.
        /// </summary>
        private void selcam_close_click(Object sender, RoutedEventArgs e)
        {
            selcam_grid.Visibility = Visibility.Hidden;
            string camlist = string.Empty;
            for (int i = 0; i < AppInfo.numCams; i++)
            {
                ulong camid = (ulong)(0x1L << i);
                if ((camid & selCam) > 0)
                {
                    camlist += (i + 1).ToString() + ",";
                }
            }
            selcam_tbox.Text = camlist;
        }

        private void selcam_open_click(Object sender, RoutedEventArgs e)
        {
            selcam_grid.Visibility = Visibility.Visible;
            ApplyDataBinding();
        }

        /// <summary>
        /// Each wheel notch moves the from-time one year in the wheel's direction; if it passes
        /// TTime, TTime is pulled to FTime plus 120 seconds. Equal times pass here and are rejected
        /// at start as an empty range.
        /// </summary>
        private void fyear_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("fyear_tbox_MouseWheel {0}", e.Delta);
            FTime = (e.Delta > 0) ? FTime.AddYears(1) : FTime.AddYears(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void fmonth_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("fmonth_tbox_MouseWheel {0}", e.Delta);
            // AddMonths clamps the day, so a 31st moved into a 30-day month lands on the 30th and
            // stays there on the reverse step.
            FTime = (e.Delta > 0) ? FTime.AddMonths(1) : FTime.AddMonths(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        /// <summary>
        /// Day, hour, minute and second handlers follow the same rule, each with its own unit.
        /// </summary>
        private void fday_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("fday_tbox_MouseWheel {0}", e.Delta);
            FTime = (e.Delta > 0) ? FTime.AddDays(1) : FTime.AddDays(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void fhr_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("fhr_tbox_MouseWheel {0}", e.Delta);
            FTime = (e.Delta > 0) ? FTime.AddHours(1) : FTime.AddHours(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void fmin_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("fmin_tbox_MouseWheel {0}", e.Delta);
            FTime = (e.Delta > 0) ? FTime.AddMinutes(1) : FTime.AddMinutes(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void fsec_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("fsec_tbox_MouseWheel {0}", e.Delta);
            FTime = (e.Delta > 0) ? FTime.AddSeconds(1) : FTime.AddSeconds(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        /// <summary>
        /// To-time handlers move TTime instead; stepping it before FTime snaps it to FTime plus 120
        /// seconds, so after each step TTime is not before FTime.
        /// </summary>
        private void tyear_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("tyear_tbox_MouseWheel {0}", e.Delta);
            TTime = (e.Delta > 0) ? TTime.AddYears(1) : TTime.AddYears(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void tmonth_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("tmonth_tbox_MouseWheel {0}", e.Delta);
            TTime = (e.Delta > 0) ? TTime.AddMonths(1) : TTime.AddMonths(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void tday_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("tday_tbox_MouseWheel {0}", e.Delta);
            TTime = (e.Delta > 0) ? TTime.AddDays(1) : TTime.AddDays(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void thr_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("thr_tbox_MouseWheel {0}", e.Delta);
            TTime = (e.Delta > 0) ? TTime.AddHours(1) : TTime.AddHours(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void tmin_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("tmin_tbox_MouseWheel {0}", e.Delta);
            TTime = (e.Delta > 0) ? TTime.AddMinutes(1) : TTime.AddMinutes(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        private void tsec_tbox_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine("tsec_tbox_MouseWheel {0}", e.Delta);
            TTime = (e.Delta > 0) ? TTime.AddSeconds(1) : TTime.AddSeconds(-1);
            if (FTime.Ticks > TTime.Ticks)
            {
                TTime = FTime.AddSeconds(120);
            }
        }

        /// <summary>
        /// Registered without metadata, so the default DateTime value holds until set_start_time or
        /// a wheel handler assigns one.
        /// </summary>
        public static readonly DependencyProperty FTimeProperty = DependencyProperty.Register(
                "FTime", typeof(DateTime), typeof(page_export_stream));

        /// <summary>
        /// The six component properties exist for binding the separate year to second boxes; in
        /// this page only the FTime setter writes them.
        /// </summary>
        public static readonly DependencyProperty FTimeYearProperty = DependencyProperty.Register(
                "FTimeYear", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty FTimeMonthProperty = DependencyProperty.Register(
                "FTimeMonth", typeof(int), typeof(page_export_stream));
        
        public static readonly DependencyProperty FTimeDayProperty = DependencyProperty.Register(
                "FTimeDay", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty FTimeHourProperty = DependencyProperty.Register(
                "FTimeHour", typeof(int), typeof(page_export_stream));
        
        public static readonly DependencyProperty FTimeMinProperty = DependencyProperty.Register(
                "FTimeMin", typeof(int), typeof(page_export_stream));
        
        public static readonly DependencyProperty FTimeSecProperty = DependencyProperty.Register(
                "FTimeSec", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty TTimeProperty = DependencyProperty.Register(
                "TTime", typeof(DateTime), typeof(page_export_stream));

        public static readonly DependencyProperty TTimeYearProperty = DependencyProperty.Register(
                "TTimeYear", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty TTimeMonthProperty = DependencyProperty.Register(
                "TTimeMonth", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty TTimeDayProperty = DependencyProperty.Register(
                "TTimeDay", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty TTimeHourProperty = DependencyProperty.Register(
                "TTimeHour", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty TTimeMinProperty = DependencyProperty.Register(
                "TTimeMin", typeof(int), typeof(page_export_stream));

        public static readonly DependencyProperty TTimeSecProperty = DependencyProperty.Register(
                "TTimeSec", typeof(int), typeof(page_export_stream));

        /// <summary>
        /// Default null; start_click and testwm_click read it whenever watermark text is present.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Brush), typeof(page_export_stream), new UIPropertyMetadata(null));

        /// <summary>
        /// The components are refreshed only through this CLR setter; a binding that writes
        /// FTimeProperty directly goes around it.
        /// </summary>
        public DateTime FTime
        {
            get { return (DateTime)GetValue(FTimeProperty); }
            set
            {
                SetValue(FTimeProperty, value);
                Console.WriteLine("FTime = {0}.", FTime);

                this.FTimeYear = FTime.Year;
                this.FTimeMonth = FTime.Month;
                this.FTimeDay = FTime.Day;
                this.FTimeHour = FTime.Hour;
                this.FTimeMin = FTime.Minute;
                this.FTimeSec = FTime.Second;
            }
        }

        public int FTimeYear
        {
            get { return (int)GetValue(FTimeYearProperty); }
            set { SetValue(FTimeYearProperty, value); }
        }

        public int FTimeMonth
        {
            get { return (int)GetValue(FTimeMonthProperty); }
            set { SetValue(FTimeMonthProperty, value); }
        }

        public int FTimeDay
        {
            get { return (int)GetValue(FTimeDayProperty); }
            set { SetValue(FTimeDayProperty, value); }
        }

        public int FTimeHour
        {
            get { return (int)GetValue(FTimeHourProperty); }
            set { SetValue(FTimeHourProperty, value); }
        }

        public int FTimeMin
        {
            get { return (int)GetValue(FTimeMinProperty); }
            set { SetValue(FTimeMinProperty, value); }
        }

        public int FTimeSec
        {
            get { return (int)GetValue(FTimeSecProperty); }
            set { SetValue(FTimeSecProperty, value); }
        }

        /// <summary>
        /// Same pattern as FTime: the setter copies the new value's parts into the TTime component
        /// properties.
        /// </summary>
        public DateTime TTime
        {
            get { return (DateTime)GetValue(TTimeProperty); }
            set
            {
                SetValue(TTimeProperty, value);
                Console.WriteLine("TTime = {0}.", TTime);

                this.TTimeYear = TTime.Year;
                this.TTimeMonth = TTime.Month;
                this.TTimeDay = TTime.Day;
                this.TTimeHour = TTime.Hour;
                this.TTimeMin = TTime.Minute;
                this.TTimeSec = TTime.Second;
            }
        }

        public int TTimeYear
        {
            get { return (int)GetValue(TTimeYearProperty); }
            set { SetValue(TTimeYearProperty, value); }
        }

        public int TTimeMonth
        {
            get { return (int)GetValue(TTimeMonthProperty); }
            set { SetValue(TTimeMonthProperty, value); }
        }

        public int TTimeDay
        {
            get { return (int)GetValue(TTimeDayProperty); }
            set { SetValue(TTimeDayProperty, value); }
        }

        public int TTimeHour
        {
            get { return (int)GetValue(TTimeHourProperty); }
            set { SetValue(TTimeHourProperty, value); }
        }

        public int TTimeMin
        {
            get { return (int)GetValue(TTimeMinProperty); }
            set { SetValue(TTimeMinProperty, value); }
        }

        public int TTimeSec
        {
            get { return (int)GetValue(TTimeSecProperty); }
            set { SetValue(TTimeSecProperty, value); }
        }

        public Brush SelectedColor
        {
            get { return (Brush)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Names of cameras that are not selected and whose bit is set in AppInfo.canViewCam, read
        /// as 32-bit words: camera index 37 uses word 1, bit 5.
        /// </summary>
        public List<string> ListOfAvailableCam
        {
            get
            {
                List<string> _List = new List<string>();
                for (int i = 0; i < AppInfo.numCams; i++)
                {
                    if ((0x1L << i & (long)selCam) == 0x0 && (0x1 << (i % 32) & (long)AppInfo.canViewCam[i / 32]) > 0x0)
                    {
                        string chname = "Camera" + (i + 1).ToString("D2");
                        _List.Add(chname);
                    }
                }
                return _List;
            }
        }

        /// <summary>
        /// Like ListOfAvailableCam, but the name comes from the device tree when a server with the
        /// same address and stream port has a type-0 device whose 0-based Id matches; otherwise it
        /// is "CameraNN". TreeViewMainViewModel must be set once any camera qualifies.
        /// </summary>
        public List<CameraList> ListOfAvailableCamera
        {
            get
            {
                List<CameraList> _List = new List<CameraList>();
                for (int i = 0; i < AppInfo.numCams; i++)
                {
                    if ((0x1L << i & (long)selCam) == 0x0 && (0x1 << (i % 32) & (long)AppInfo.canViewCam[i / 32]) > 0x0)
                    {
                        CameraList oCamera = new CameraList();
                        oCamera.CameraName = "Camera" + (i + 1).ToString("D2");
                        foreach (TreeViewServerViewModel it in TreeViewMainViewModel.Servers)
                        {
                            if (it.ServerAddr == AppInfo.serverAddr && it.ServerDataPort == AppInfo.streamPort)
                            {
                                foreach (TreeViewDeviceViewModel dev in it.Devices)
                                {
                                    if (dev.DeviceType == 0 && dev.Id == i)
                                    {
                                        oCamera.CameraName = dev.Name;
                                        break;
                                    }
                                }
                                // Only the first server matching address and port is searched.
                                break;
                            }
                        }
                        oCamera.CameraId = i + 1;
                        _List.Add(oCamera);
                    }
                }
                return _List;
            }
        }

        /// <summary>
        /// Names of selected cameras as CameraNN, without the view-rights check.
        /// </summary>
        public List<string> ListOfSelectedCam
        {
            get
            {
                List<string> _List = new List<string>();
                for (int i = 0; i < AppInfo.numCams; i++)
                {
                    if ((0x1L << i & (long)selCam) != 0x0)
                    {
                        string chname = "Camera" + (i + 1).ToString("D2");
                        _List.Add(chname);
                    }
                }
                return _List;
            }
        }

        /// <summary>
        /// Selected counterpart: every set bit below AppInfo.numCams, named the same way; CameraId
        /// is 1-based for the add and remove handlers.
        /// </summary>
        public List<CameraList> ListOfSelectedCamera
        {
            get
            {
                List<CameraList> _List = new List<CameraList>();
                for (int i = 0; i < AppInfo.numCams; i++)
                {
                    if ((0x1L << i & (long)selCam) != 0x0)
                    {
                        CameraList oCamera = new CameraList();
                        oCamera.CameraName = "Camera" + (i + 1).ToString("D2");
                        foreach (TreeViewServerViewModel it in TreeViewMainViewModel.Servers)
                        {
                            if (it.ServerAddr == AppInfo.serverAddr && it.ServerDataPort == AppInfo.streamPort)
                            {
                                foreach (TreeViewDeviceViewModel dev in it.Devices)
                                {
                                    if (dev.DeviceType == 0 && dev.Id == i)
                                    {
                                        oCamera.CameraName = dev.Name;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        oCamera.CameraId = i + 1;
                        _List.Add(oCamera);
                    }
                }
                return _List;
            }
        }
        /// <summary>
        /// Saves the current override cursor and shows a vertical scroll cursor while over a time
        /// box; MouseLeave restores the saved one.
        /// </summary>
        private void timerange_tbox_MouseEnter(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_LastCursor = System.Windows.Input.Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.ScrollNS;
        }

        private void timerange_tbox_MouseLeave(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = m_LastCursor;
        }

		/// <summary>
		/// Computes the watermark text, size and colour as start_click does and only logs them;
		/// with empty text the previous size and colour are logged.
		/// </summary>
		private void testwm_click(Object sender, RoutedEventArgs e)
		{
			if (!String.IsNullOrEmpty(wmtext = wmtext_tbox.Text))
			{
				string scolor_a = this.SelectedColor.ToString().Substring(1, 2);
				string scolor_r = this.SelectedColor.ToString().Substring(3, 2).ToLower();
				string scolor_g = this.SelectedColor.ToString().Substring(5, 2).ToLower();
				string scolor_b = this.SelectedColor.ToString().Substring(7, 2).ToLower();
				int color_a = 255 - int.Parse(scolor_a, System.Globalization.NumberStyles.HexNumber);
				wmsize = int.Parse(cbox_wmsize.Text);
				wmcolor = color_a.ToString("X2") + scolor_b + scolor_g + scolor_r;
			}
			Console.WriteLine(string.Format("testwm_click text:{0} size:{1} color:{2}", wmtext, wmsize , wmcolor));
		}

		/// <summary>
		/// Source of camera names for the list properties.
		/// </summary>
		public TreeViewMainViewModel TreeViewMainViewModel { get; set; }

		#region variables
		/// <summary>
		/// Camera selection, bit i for camera i + 1; written by the UI and by the worker, which
		/// clears bits as cameras are exported.
		/// </summary>
		private ulong selCam;
		/// <summary>
		/// fromTime and toTime are seconds since timeBase; fromTime may include the UTC correction.
		/// </summary>
		private int fromTime;
		private int toTime;
		/// <summary>
		/// Window length in seconds, sent in both the try and do requests.
		/// </summary>
		private int nsecs;
		/// <summary>
		/// Zero means no start time set yet; cancel_click resets it.
		/// </summary>
		private long seekLocalTime;
		private long timezoneOffset;
		/// <summary>
		/// Set by set_start_timeu, reduced by set_start_time(long), and added to fromTime when
		/// isUTC is set.
		/// </summary>
		private long time_diff;
		private bool addOSD;
		/// <summary>
		/// isExporting is true from start until the worker's final cleanup; isAborting asks the
		/// worker to stop and is reset at that cleanup.
		/// </summary>
		private bool isExporting;
		private bool isAborting;
		/// <summary>
		/// Chooses the UTC request codes 0x83 and 0x84 and the time_diff correction.
		/// </summary>
		private bool isUTC;
		private int wmsize;
		private int wmoutline;
		private int wmfont;
		private System.Windows.Input.Cursor m_LastCursor;

		/// <summary>
		/// Epoch for every seconds conversion; its DateTimeKind is unspecified, so no time zone
		/// shift happens in these conversions.
		/// </summary>
		private DateTime timeBase = new DateTime(1970, 1, 1, 0, 0, 0);
		private string fileExt = String.Empty;
        private string dstDir = String.Empty;
        /// <summary>
        /// Log of finished steps shown in the status box; runningString holds the current progress
        /// line shown after it.
        /// </summary>
        private string finishedString = String.Empty;
        private string runningString = String.Empty;

        private string wmtext = String.Empty;
        private string wmcolor = String.Empty;
        /// <summary>
        /// Position code sent as two digits in the watermark attributes.
        /// </summary>
        private int wmpos = 5;
		

        /// <summary>
        /// Config key for the saved export path, matched as a substring when reading or rewriting
        /// the file.
        /// </summary>
        private string m_DefExportPath = "def_export_path";
        private FolderBrowserDialog dlg = new FolderBrowserDialog();
        #endregion
    }
}
