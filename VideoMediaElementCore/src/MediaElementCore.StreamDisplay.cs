/*
 * Starts and stops a network video source for one player core and draws either decoded frames or
 * status pictures into the control's canvas. Starting builds or reuses the shared client and waits
 * for it to report an open connection. It then replaces the video, audio decoder, audio player and
 * update worker threads. Stopping raises per-thread stop flags and waits for their running flags
 * to drop before closing the client. Frame drawing copies pixels into a shared WriteableBitmap and
 * recomputes scale and position only when the bitmap, target or aspect setting changed; UI changes
 * go through the control's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.IO.Compression;

namespace VideoMediaElementCore
{
	public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Sets up and launches playback for the current source. playThrRunning stays 1 for the
		/// whole call so other code can tell a start is in progress. Exceptions in both phases are
		/// caught, so the closing reset to 0 is reached. An existing client is reused and not
		/// reopened; only a client built here is opened.
		/// </summary>
		private void play_stream_old()
		{
			if (print_msg > 0)
			{ 
                Console.WriteLine("Core {0} play_stream enter.", index); 
            }
			playThrRunning = 1;
			// Marks that the client was created in this call, so open() runs for a new client and
			// not for one kept from an earlier start.
			int do_init = 0;
			if (client == null)
			{
				if (print_msg > 0)
				{ 
                    Console.WriteLine("Core {0} play_stream client is null.", index); 
                }
				try
				{
					// Only LIVE and REMOTE_FILE build a client here; for any other source type
					// client stays null, nothing is started, and the no-signal picture is shown at
					// the end.
					if (srcType == SourceType.LIVE)
					{
						client = new SolrevexVideoSourceReader(index, SourceType.REMOTE_LIVE);
						client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, string.Empty);
						client.set_stream(sinfo.camid, sinfo.audio, sinfo.use_2nd_stream, sinfo.drop_frame);
					}
					else if (srcType == SourceType.REMOTE_FILE)
					{
						client = new SolrevexVideoSourceReader(index, SourceType.REMOTE_FILE);
						client.set_server(sinfo.url, sinfo.port, string.Empty, string.Empty, sinfo.sskey);
						// Both calls pass the same camera and search time; the searchLocaltime
						// flag alone chooses which of the two stream setters receives them.
						if (sinfo.searchLocaltime == 1)
						{
							client.set_stream_l(sinfo.camid, sinfo.searchTime64);
						}
						else
						{
							client.set_stream(sinfo.camid, sinfo.searchTime64);
						}
					}
					do_init = 1;
				}
				catch (Exception err1)
				{
					if (print_msg > 0)
					{
						Console.WriteLine("Core {0} Playstream Exception Message={1}", index, err1.Message);
					}
					// A half-built client is dropped so the null check below skips the connection
					// phase.
					client = null;
				}
			}
			try
			{
				if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 1", index); }
				if (client != null)
				{
					if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 2", index); }
					if (do_init == 1){ client.open();}
					client.set_play_audio(playAudio);
					if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 3", index); }
					// Polls the connection state up to 100 times with 100 ms pauses, so the server
					// gets about 10 seconds to reach OPENED before the start is treated as failed.
					for (int h = 0; h < 100; h++)
					{
						if (client.get_conn_stat() == ConnStat.OPENED)
						{ break; }
						Thread.Sleep(100);
					}
					if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 4", index); }
					if (client.get_conn_stat() == ConnStat.OPENED)
					{
						if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 5", index); }
						// Worker threads from a previous start are aborted and their running flags
						// cleared, because the checks below launch a thread only when its running
						// flag is 0; a stale flag would keep the new thread from starting.
						if (videoWorkerThr != null)
						{
							videoWorkerThr.Abort();
							videoWorkerThr = null;
							videoThrRunning = 0;
						}
						if (audioDecoderThr != null)
						{
							audioDecoderThr.Abort();
							audioDecoderThr = null;
							audioThrRunning = 0;
						}
						if (audioPlayerThr != null)
						{
							audioPlayerThr.Abort();
							audioPlayerThr = null;
							audioPlayThrRunning = 0;
						}
						if (updateWorkerThr != null)
						{
							updateWorkerThr.Abort();
							updateWorkerThr = null;
							updateThrRunning = 0;
						}
						if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 6", index); }
						// The one-second pause gives the aborted threads time to unwind before the
						// new ones start reading from the client.
						Thread.Sleep(1000);
						if (force_gc_collect){ GC.Collect(); }
						if (videoThrRunning == 0)
						{
							if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 7", index); }
							// The video worker is picked by source type; the audio decoder, audio
							// player and update workers are the same for every type.
							if (srcType == SourceType.LIVE)
							{
				    			videoWorkerThr = new Thread(this.VideoWorkerThread_Live);
								videoWorkerThr.IsBackground = true;
				    			videoWorkerThr.Start();
							}
							else if (srcType == SourceType.REMOTE_FILE)
							{
				    			videoWorkerThr = new Thread(this.VideoWorkerThread_Play_Test);
								videoWorkerThr.IsBackground = true;
				    			videoWorkerThr.Start();
							}
							else if(srcType == SourceType.LOCAL_FILE)
							{
                                videoWorkerThr = new Thread(this.VideoWorkerThread_Play_LocalFile);
				    			videoWorkerThr.IsBackground = true;
				    			videoWorkerThr.Start();
							}
						}
						if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 8", index); }
						if (audioThrRunning == 0)
						{
							if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 9", index); }
							audioDecoderThr = new Thread(this.AudioDecoderThread_Mixed);
							audioDecoderThr.IsBackground = true;
							audioDecoderThr.Start();
						}
						if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 10", index); }
						if (audioPlayThrRunning == 0)
						{
							if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 11", index); }
							audioPlayerThr = new Thread(this.AudioPlayerThread);
							audioPlayerThr.IsBackground = true;
							audioPlayerThr.Start();
						}
						if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 12", index); }
						if (updateThrRunning == 0)
						{
							if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 13", index); }
				    		updateWorkerThr = new Thread(this.UpdateWorkerThread);
							updateWorkerThr.IsBackground = true;
				    		updateWorkerThr.Start();
						}
						if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 14", index); }
					}
					else
					{
						// On a failed connection the client is closed and released, so the next
						// start builds a fresh one, and the null check below then shows the
						// no-signal picture.
						if (print_msg > 0)
						{ 
                            Console.WriteLine("Core {0} connect to server failed, current stat={1}.", index, client.get_conn_stat()); 
                        }
						client.close();
						client = null;
					}
				}
			}
			catch (Exception err2)
			{ 
                if (print_msg > 0)
				{
                    Console.WriteLine("Core {0} exception {1}", index, err2.Message); 
                }
            }
			if (print_msg > 0){ Console.WriteLine("Core {0} play_stream 15", index); }
			// Type 0 selects the no-signal picture in display_stat_image.
			if (client == null)
			{ 
                display_stat_image(0); 
            }
			playThrRunning = 0;
		}

		/// <summary>
		/// Only asks the client to clear; the client object and the worker threads are left in
		/// place, so a later play can reuse them.
		/// </summary>
		private void stop_stream()
		{
			if (client != null)
			{
				client.clear();
			}
		}

		/// <summary>
		/// Stops the worker threads through a flag handshake: each stop flag is raised to 1, the
		/// workers are expected to drop their running flag to 0, and the stop flags go back to 0
		/// only when all four running flags are 0. If the wait of up to 100 × 100 ms runs out, the
		/// stop flags stay at 1. The client is closed, quit and released in both cases.
		/// </summary>
		private void stop_stream_old()
		{
			if (print_msg > 0) 
            { 				
                Console.WriteLine("Core {0} stop_stream enter.", index); 
			}
			stopThrRunning = 1;
			sizeChg2 = 0;
			try
			{
                Console.WriteLine(string.Format("Core {0} stop_stream_old stop all thread {1}", index, videoThrStop));
				int i;
				if (videoThrStop == 0)
				{
					videoThrStop = 1;
				}
				if (audioThrStop == 0)
				{
					audioThrStop = 1;
				}
				if (audioPlayThrStop == 0)
				{
					audioPlayThrStop = 1;
				}
				if (updateThrStop == 0)
				{
					updateThrStop = 1;
				}
				for (i = 0; i < 100; i++)
				{
                    Console.WriteLine(string.Format("Core {0} stop_stream_old check thread running is {1} {2} {3} {4} {5}", index, i + 1, videoThrRunning, audioThrRunning, audioPlayThrRunning, updateThrRunning));
					if (videoThrRunning == 0 &&
						audioThrRunning == 0 &&
						audioPlayThrRunning == 0 &&
						updateThrRunning == 0)
					{
                        Console.WriteLine(string.Format("Core {0} stop_stream_old thread running is 0", index));
						if (videoThrStop == 1)
						{
							videoThrStop = 0;
						}
						if (audioThrStop == 1)
						{
							audioThrStop = 0;
						}
						if (audioPlayThrStop == 1)
						{
							audioPlayThrStop = 0;
						}
						if (updateThrStop == 1)
						{
							updateThrStop = 0;
						}
						break;
					}
					Thread.Sleep(100);
				}
				// Runs whether or not the threads stopped in time, so client is null afterwards in
				// every path that does not throw.
				if (client != null)
				{
					client.close();
					client.quit();
					client = null;
				}
			}
			catch (Exception err)
			{
				if (print_msg > 0)
				{
					Console.WriteLine("Core {0} stop_stream exception {1}", index, err.Message);
				}
			}
			if (print_msg > 0)
			{ 
                Console.WriteLine("Core {0} stop_stream quit.", index); 
            }
			stopThrRunning = 0;
		}

        /// <summary>
        /// Replaces the video with the packaged no-signal picture and stretches it to the canvas;
        /// scale X and Y are computed separately, so the picture fills the canvas without keeping
        /// its aspect ratio. The work is queued with BeginInvoke, so the method returns before the
        /// picture changes, and the catch only sees errors raised while queuing.
        /// </summary>
        public void display_nosig_image()
		{
			try
			{
				this.Dispatcher.BeginInvoke
				    (new Action(
				    () =>
				    {
				        var imgSrc = new BitmapImage();
				        imgSrc.BeginInit();
				        imgSrc.UriSource =
				            new Uri(@"pack://application:,,,/Window_Main_Control;component/images/nosignal.png",
				                    UriKind.RelativeOrAbsolute);
				        imgSrc.EndInit();
				        
						// Clearing this flag records that the video image has a source again,
						// which display_stat_image checks before redrawing.
						m_VideoSourceIsSetToNull = false;
				        videoImage.Source = imgSrc;
				        videoImage.Width = imgSrc.Width;
				        videoImage.Height = imgSrc.Height;
						ScaleTransform scale = new ScaleTransform();
						TransformGroup group = new TransformGroup();
						double scalex = cv_video.ActualWidth/imgSrc.Width;
				        double scaley = cv_video.ActualHeight/imgSrc.Height;
                        scale.ScaleX = scalex;
                        scale.ScaleY = scaley;
                        group.Children.Add(scale);
				        videoImage.RenderTransform = group;
				        videoImage.InvalidateVisual();
				        
				        // The clip image shows the same frames as the video, so it is emptied here
				        // together with the timestamp text.
				        clipImage.Source = null;
				        clipImage.InvalidateVisual();
						m_caminfo.MyVideoTimeStampStr = string.Empty;
				    }));
			}
			catch(Exception err3)
			{
				if (print_msg > 0)
				{ 
                    Console.WriteLine("Core {0} display_nosig_image exception {1}.", index, err3.Message); 
                }
			}
		}

		/// <summary>
		/// Shows a status picture chosen by type: -1 no-use, 0 no-signal, 1 connecting, 2 no-video,
		/// 3 as handled below. The tag overlay is hidden first. The picture keeps its native size
		/// when it fits the canvas, and otherwise is scaled down uniformly and centered along the
		/// spare axis.
		/// </summary>
		public void display_stat_image(int type)
		{
			try
			{
				this.Dispatcher.BeginInvoke
				    (new Action(
				    () =>
				    {
                        tagSTBlock.Text = string.Empty;
				        tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
                        tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
				    }));
					// A type whose picture has not been loaded ends the call here, leaving the
					// video image unchanged apart from the hidden tag overlay.
					if (type == -1 && ResourceGlobal.Instance.MyNoUse == null)
					{
						return;
					}
					if (type == 0 && ResourceGlobal.Instance.MyNosig == null)
					{
                        return;
					}
					if (type == 1 && ResourceGlobal.Instance.MyConn == null)
					{
                        return;
					}
                    if (type == 2 && ResourceGlobal.Instance.MyNoVideo == null)
                    {
                        return;
                    }
					// Type 3 clears both images when the video source was marked as set to null;
					// otherwise it falls through and shows the connecting picture, or the
					// no-signal picture for a remote file source.
					if (type == 3 && m_VideoSourceIsSetToNull)
					{
                        videoImage.Source = null;
                        clipImage.Source = null;
						return;
					}
			}
			catch (Exception err1)
			{
				Console.WriteLine("Core {0} display_stat_image 1st exception {1}", index, err1.Message);
			}
			int a_type = type;
			// A no-video request for a channel whose camid is -1 is shown as the no-use picture
			// instead.
			if (a_type == 2)
			{
				if (sinfo.camid == -1)
				{
					a_type = -1;
				}
			}
			try
			{
				// Set inside the dispatcher action when a new picture was assigned, so the layout
				// below runs only on a change and repeated calls with the same type do no layout
				// work.
				int do_work = 0;
				this.Dispatcher.BeginInvoke
				    (new Action(
				    () =>
				    {
						if (a_type == -1)
						{
							if (videoImage.Source != ResourceGlobal.Instance.MyNoUse || m_VideoSourceIsSetToNull)
							{
                                Console.WriteLine("Core {0} display_stat_image Invoke type {1} camid {2} nouse", index, type, sinfo.camid);
								m_VideoSourceIsSetToNull = false;
								videoImage.Source = ResourceGlobal.Instance.MyNoUse;
								videoImage.Width = ResourceGlobal.Instance.MyNoUse.Width;
								videoImage.Height = ResourceGlobal.Instance.MyNoUse.Height;
								do_work = 1;
							}
						}
                        else if (a_type == 2)
                        {
							if (videoImage.Source != ResourceGlobal.Instance.MyNoVideo || m_VideoSourceIsSetToNull)
							{
                                Console.WriteLine("Core {0} display_stat_image Invoke type {1} camid {2} novideo", index, type, sinfo.camid);
								m_VideoSourceIsSetToNull = false;
								videoImage.Source = ResourceGlobal.Instance.MyNoVideo;
								videoImage.Width = ResourceGlobal.Instance.MyNoVideo.Width;
								videoImage.Height = ResourceGlobal.Instance.MyNoVideo.Height;
								do_work = 1;
							}
                        }
						else if (srcType == SourceType.REMOTE_FILE || a_type == 0)
						{
							if (videoImage.Source != ResourceGlobal.Instance.MyNosig || m_VideoSourceIsSetToNull)
							{
                                Console.WriteLine("Core {0} display_stat_image Invoke type {1} camid {2} nosig", index, type, sinfo.camid);
								m_VideoSourceIsSetToNull = false;
								videoImage.Source = ResourceGlobal.Instance.MyNosig;
								videoImage.Width = ResourceGlobal.Instance.MyNosig.Width;
								videoImage.Height = ResourceGlobal.Instance.MyNosig.Height;
								do_work = 1;
							}
						}
						else
						{
							if (m_VideoSourceIsSetToNull || videoImage.Source != ResourceGlobal.Instance.MyConn)
							{
                                Console.WriteLine("Core {0} display_stat_image Invoke type {1} camid {2} conn", index, type, sinfo.camid);
								m_VideoSourceIsSetToNull = false;
								videoImage.Source = ResourceGlobal.Instance.MyConn;
								videoImage.Width = ResourceGlobal.Instance.MyConn.Width;
								videoImage.Height = ResourceGlobal.Instance.MyConn.Height;
								do_work = 1;
							}
						}
						if (do_work == 1)
						{
							if (print_msg > 0) 
							{ 
								Console.WriteLine("Core {0} display_stat_image type {1} do_work {2}", index, type, a_type); 
							}
		                    var st = new ScaleTransform();
		                    var tg = new TransformGroup();
							// Example: a 200×100 picture on a 400×300 canvas gives scalex 2 and
							// scaley 3; both exceed 1, so it stays at native size with left 100
							// and top 100. An 800×400 picture on the same canvas gives 0.5 and
							// 0.75; the smaller 0.5 is used for both, with left 0 and top
							// (300−200)/2 = 50.
							double scalex = cv_video.ActualWidth/videoImage.Width;
							double scaley = cv_video.ActualHeight/videoImage.Height;
							if (scalex > 1 && scaley > 1)
							{
								Canvas.SetLeft(videoImage, (cv_video.ActualWidth-videoImage.Width)/2);
								Canvas.SetTop(videoImage, (cv_video.ActualHeight-videoImage.Height)/2);
								scalex = 1;
								scaley = 1;
							}
                            else if (scalex < scaley)
							{
								scaley = scalex;
								Canvas.SetLeft(videoImage, 0);
								Canvas.SetTop(videoImage, (cv_video.ActualHeight-videoImage.Height*scaley)/2);
							}
							else
							{
								scalex = scaley;
								Canvas.SetLeft(videoImage, (cv_video.ActualWidth-videoImage.Width*scalex)/2);
								Canvas.SetTop(videoImage, 0);
							}
                            st.ScaleX = scalex;
                            st.ScaleY = scaley;
                            tg.Children.Add(st);
                            videoImage.RenderTransform = tg;
							videoImage.InvalidateVisual();
						}
						if (clipImage.Source != null)
						{
	                        clipImage.Source = null;
	                        clipImage.InvalidateVisual();
						}
						m_caminfo.MyVideoTimeStampStr = string.Empty;
				    }));
			}
			catch (Exception err2)
			{
				Console.WriteLine("Core {0} display_stat_image exception {1}.", index, err2.Message);
			}
		}
		
		/// <summary>
		/// Draws one decoded frame into the shared videoBmp field and keeps the layout of the Image
		/// passed as tg and of clipImage in step with it. ww and hh are the frame size in pixels,
		/// bpp selects the pixel format, stride is the byte length of one row, and update 1 asks
		/// for the frame to be written. The index parameter hides the field of the same name in the
		/// log lines. Dispatcher.Invoke blocks the calling worker until each UI step is done, so
		/// later steps see the values earlier ones set.
		/// </summary>
		private void display_video_image_test(int index, int ww, int hh, int bpp, int stride, int size, byte[] frame, Image tg, WriteableBitmap bp, int update)
		{
			{
                bool tagchg = false;
                int cvww = 0;
                int cvhh = 0;
                string tag = string.Empty;
                // A tag entry for the current video time switches the overlay: a non-empty text
                // shows it and the entry is removed so it acts once, while an empty text hides it
                // and its entry is kept.
                if (this.tagdic.TryGetValue(this.sinfo.videotime, out tag))
                {
                    if (string.IsNullOrEmpty(tag))
                    {
                        this.tagisshow = false;
                    }
                    else
                    {
                        this.tagisshow = true;
                        this.tagdic.Remove(this.sinfo.videotime);
                    }
                    tagchg = true;
                }
                int do_video_work = 0;
                int force_update = 0;
				this.Dispatcher.Invoke
				    (new Action(
				    () =>
				    {
        				// Canvas size is read on the UI thread and kept in locals, since the scale
        				// math below runs on the calling thread.
        				cvww = (int)cv_video.ActualWidth;
				        cvhh = (int)cv_video.ActualHeight;
                        // If the Image passed as tg no longer shows the bitmap passed as bp, its
                        // source is cleared and a write with a new layout is forced.
                        if (tg.Source != bp)
						{
							if (print_msg > 0)
							{ 
                                Console.WriteLine("Core {0} image.source != videoBmp", index); 
                            }
							tg.Source = null;
							force_update = 1;
                            do_video_work = 1;
						}
				    }));
				// A null bitmap argument also forces the write even when update is 0.
				if (bp == null)
				{
					if (print_msg > 0)
					{ 
                        Console.WriteLine("Core {0} videoBmp is null", index); 
                    }
					force_update = 1;
				}
				if (update == 1 || force_update == 1)
				{
					this.Dispatcher.Invoke
					    (new Action(
					    () =>
					    {
				            // This compares with the videoBmp field, which can differ from the bp
				            // argument after the bitmap is recreated.
				            if (tg.Source != videoBmp)
							{
								if (print_msg > 0)
								{ 
                                    Console.WriteLine("Core {0} videoImage.Source should update.", index); 
                                }
                                do_video_work = 1;
							}
						}));
					this.Dispatcher.Invoke
					    (new Action(
					    () =>
					    {
							// The bitmap is recreated when missing or when the frame size changes;
							// bpp 24 selects Rgb24 and any other value Bgr565, so frame must hold
							// rows in that format with the given stride. A new bitmap also needs a
							// new layout.
							if(videoBmp == null)
							{
							    if (bpp == 24)
							    {
							    	videoBmp = new WriteableBitmap(ww,hh,96,96,PixelFormats.Rgb24,null);
							    }
							    else
							    {
							    	videoBmp = new WriteableBitmap(ww,hh,96,96,PixelFormats.Bgr565,null);
							    }
                                do_video_work = 1;
							}
							else if ((videoBmp.Width != ww) || (videoBmp.Height != hh))
							{
							    if (bpp == 24)
							    {
							    	videoBmp = new WriteableBitmap(ww,hh,96,96,PixelFormats.Rgb24,null);
							    }
							    else
							    {
							    	videoBmp = new WriteableBitmap(ww,hh,96,96,PixelFormats.Bgr565,null);
							    }
                                do_video_work = 1;
							}
							videoBmp.Lock();
							// ToArray copies the frame buffer before writing, and the whole frame
							// rectangle is marked dirty so all of it is redrawn.
							videoBmp.WritePixels(new Int32Rect(0,0,ww,hh), frame.ToArray(), stride, 0);
							videoBmp.AddDirtyRect(new Int32Rect(0,0,ww,hh));
							videoBmp.Unlock();
						}));
					// A pending aspect-ratio change requests one layout pass and is then consumed
					// by resetting the flag.
					if (keepAspectRatonChg == 1)
				    {
					    do_video_work = 1;
						keepAspectRatonChg = 0;
				    }
				    if (do_video_work == 1)
				    {
							this.Dispatcher.Invoke
							    (new Action(
							    () =>
							    {
								    tg.Source = videoBmp;
							        tg.Width = ww;
							        tg.Height = hh;
							    
							        clipImage.Source = videoBmp;
							        clipImage.Width = ww;
							        clipImage.Height = hh;
								
									Canvas.SetLeft(tg, 0);
									Canvas.SetTop(tg, 0);
								}));
				    }
				    if (do_video_work == 1)
				    {
						// The transforms are created on the UI thread because they are dispatcher
						// objects that are later attached to UI elements there.
						ScaleTransform stf = null;
						TransformGroup tgp = null;
						this.Dispatcher.Invoke
                            (new Action(
                            () =>
                            {
								stf = new ScaleTransform();
								tgp = new TransformGroup();
                            }));
	                    // Starts from independent stretch factors; a keepAspectRatio value other
	                    // than 1, 2 or 3 keeps them, stretching the frame to fill the canvas.
	                    double scalex = (double)cvww/ww;
	                    double scaley = (double)cvhh/hh;
					    // Mode 1 keeps the frame's own ratio. Example: an 800×450 canvas and a
					    // 640×480 frame give 1.25 and 0.9375; the smaller wins, so the frame is
					    // drawn 600×450 with left (800−600)/2 = 100.
					    if (keepAspectRatio == 1)
					    {
							if (scalex < scaley)
							{
								scaley = scalex;
								this.Dispatcher.Invoke
								    (new Action(
								    () =>
								    {
										Canvas.SetLeft(tg, 0);
										Canvas.SetTop(tg, (cvhh-hh*scaley)/2);
								    }));
							}
							else
							{
								scalex = scaley;
								this.Dispatcher.Invoke
								    (new Action(
								    () =>
								    {
										Canvas.SetLeft(tg, (cvww-ww*scalex)/2);
										Canvas.SetTop(tg, 0);
								    }));
							}
					    }
					    else if (keepAspectRatio == 2)
					    {
				            // Mode 2 fits a 4:3 box. cvww and cvhh are ints, so these products are
				            // divided as integers before becoming double. Example: an 800×480
				            // canvas gives tw 640 and th 600; since 480 < 600 the width is scaled
				            // to 640 while scaley still fills the 480 height, and the box starts
				            // at left (800−640)/2 = 80.
				            double tw = cvhh*4/3;
				            double th = cvww*3/4;
				            if (cvhh < th)
				            {
				                scalex = tw/ww;
								this.Dispatcher.Invoke
								    (new Action(
								    () =>
								    {
										Canvas.SetLeft(tg, (cvww-tw)/2);
										Canvas.SetTop(tg, 0);
								    }));
				            }
				            else
				            {
				                scaley = th/hh;
								this.Dispatcher.Invoke
								    (new Action(
								    () =>
								    {
										Canvas.SetLeft(tg, 0);
										Canvas.SetTop(tg, (cvhh-th)/2);
								    }));
				            }
					    }
					    else if (keepAspectRatio == 3)
					    {
				            // Mode 3 does the same with a 16:9 box: an 800×600 canvas gives tw
				            // 1066 and th 450; 600 is not less than 450, so the height is scaled
				            // to 450 and the box is placed at top (600−450)/2 = 75.
				            double tw = cvhh*16/9;
				            double th = cvww*9/16;
				            if (cvhh < th)
				            {
				                scalex = tw/ww;
								this.Dispatcher.Invoke
								    (new Action(
								    () =>
								    {
										Canvas.SetLeft(tg, (cvww-tw)/2);
										Canvas.SetTop(tg, 0);
								    }));
				            }
				            else
				            {
				                scaley = th/hh;
								this.Dispatcher.Invoke
								    (new Action(
								    () =>
								    {
										Canvas.SetLeft(tg, 0);
										Canvas.SetTop(tg, (cvhh-th)/2);
								    }));
				            }
					    }
						// BeginInvoke applies the final scale without blocking the caller; the
						// same group is set on both images so the clip image stays aligned with
						// the video.
						this.Dispatcher.BeginInvoke
						    (new Action(
						    () =>
						    {
                            	stf.ScaleX = scalex;
                            	stf.ScaleY = scaley;
                            	tgp.Children.Add(stf);
                            	tg.RenderTransform = tgp;
                            	clipImage.RenderTransform = tgp;
                            	clipImage.InvalidateVisual();
						    }));
				    }
				}
                
        		{
                    // videotime is read as milliseconds after 1970-01-01: 86400000 gives dsec
                    // 86400 and a date of 1970/01/02 00:00:00. The date is built without any
                    // time-zone conversion.
                    Int64 dsec = this.sinfo.videotime/1000;
        		    DateTime start = new DateTime(1970, 1, 1);
        		    DateTime tt = start.AddSeconds((double)dsec);
					this.Dispatcher.BeginInvoke
					    (new Action(
					    () =>
					    {
							try
							{
								// A zero or negative video time leaves the timestamp text as it
								// was. Outside demo mode the text is the two frame counters joined
								// by a slash; in demo mode it is the date from above.
								if (this.sinfo.videotime > 0)
								{
						            if (isDemo == false)
						            {
						                m_caminfo.MyVideoTimeStampStr =
						                    sinfo.vframe_num.ToString() + "/" +
						                    sinfo.dec_vframe_num.ToString();
						            }
						            else
						            {
						                m_caminfo.MyVideoTimeStampStr =
						                    string.Format("{0:0000}", tt.Year)    + "/" +
						                    string.Format("{0:00}", tt.Month)     + "/" +
						                    string.Format("{0:00}", tt.Day)       + " " +
						                    string.Format("{0:00}", tt.Hour)      + ":" +
						                    string.Format("{0:00}", tt.Minute)    + ":" +
						                    string.Format("{0:00}", tt.Second);
						            }
								}
                                // tagchg comes from the lookup at the top; showing a tag clears
                                // tagstarttime and hiding it clears tagendtime.
                                if (tagchg == true)
                                {
                                    Console.WriteLine(string.Format("display_video_image tagshow {0} start {1} end {2} video {3}\ntag:{4}\n", this.tagisshow, this.tagstarttime, this.tagendtime, this.sinfo.videotime, tag));
                                    if (this.tagisshow)
                                    {
                                        this.tagSTBlock.Text = tag;
                                        this.tagBgBorder.Visibility = System.Windows.Visibility.Visible;
                                        this.tagSTBlock.Visibility = System.Windows.Visibility.Visible;
                                        tagstarttime = 0;
                                    }
                                    else
                                    {
                                        tagendtime = 0;
                                        this.tagSTBlock.Text = string.Empty;
                                        this.tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
                                        this.tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                }
							}
							catch(Exception err3)
							{                                
								// Errors in the timestamp and tag update are only logged, so one
								// bad frame does not stop later frames from being drawn.
								if (print_msg > 0)
								{ 
                                    Console.WriteLine("Core {0} display_video_image Exception Message={1} stride={2}.", index, err3.Message, stride); 
                                }
							}
					    }));
            	}
			}
			return;
		}
	}
}
