/*
 * Runs a video worker loop for one player instance. Each pass pulls an encoded frame from client,
 * rebuilds the decoder and raw buffer when codec or size changes, decodes into that buffer and
 * passes it to display_video_image. When playSyncMode is 1, frames are checked against the search
 * time and sync base in sinfo, which other code moves; they are skipped or waited for, and the
 * stream is repositioned. Otherwise the loop paces frames by the gaps between their timestamps,
 * scaled by playSpeed. Flags such as videoThrStop, freezeVideo, sizeChg1/sizeChg2 and snapShotReq
 * are polled on each pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics; //for Stopwatch
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace VideoMediaElementCore
{
    public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
    {
        private void VideoWorkerThread_Play_Test()
        {
            // raw_size is what the last decode reported; in sync mode the value 1 is also used as
            // a marker for a frame that was skipped instead of decoded.
            int raw_size = 0;
            int stride = 0;
            // Starts at 16 and is set again at each decoder init: 24 when sinfo.ofmt is 2,
            // otherwise 16.
            int bitsPerPixel = 16;
            int raw_globe_size = 0;
            // Allocated at the first decoder init and reused until a later init needs a different
            // size.
            byte[] video_raw_data = null;
            int frame_size;

            // sleepTime is the delay for this pass; ssleepTime is the timestamp gap to the
            // previous shown frame, scaled by speed; ssleepTime_cali is a correction carried from
            // one frame into the next.
            long sleepTime = 0L;
            long ssleepTime = 0L;
            long ssleepTime_cali = 0L;

            // Measures the time since the last frame passed the async pacing step. It is first
            // started only after the first pacing, so the first reading is 0.
            Stopwatch stopwatch = new Stopwatch();

            //decode sequence control (for forward speed is 2X, 4x or 8X)
            int decode_skip = 0;
            // Counts consecutive frames that decoded to nothing. It is reset to 0 on any success.
            int decode_fail_num = 0;

            // A request is any change of snapShotReq from this remembered value. Several changes
            // between two checks still give one snapshot.
            int last_snapshotreq = snapShotReq;

            if(print_msg >=0) Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Play_Test running.", index));

            VideoFrameInfo vfi;

            // notify_itime counts consecutive frames skipped in sync mode. jump_base is the lag
            // allowed before a forward frame counts as too old; it starts at 2, which matches
            // speed 1.
            int notify_itime = 0;
            int jump_base = 2;

            /* sync play use, consecutive decode  */
            int rcv_decode_update_num = 0;
            // These are this thread's last-seen copies of sinfo.syncBaseTime64 and
            // sinfo.searchTime64. Comparing them with sinfo shows when other code has moved the
            // sync base or the search position.
            long video_it_syncbasetime64 = 0L;
            long video_it_searchtime64 = 0L;

            /* async play use, control play speed */
            long playtime_adj1 = 0L;

            ReadMode rmode = readMode;
            while (true)
            {
                // Set on every pass, so the flag reads 1 for as long as the loop runs.
                videoThrRunning = 1;
                sleepTime = 0;
                if (videoThrStop == 1)
                {
                    if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Play_Test called stop.", index));
                    // The stop flag is cleared here to acknowledge it, and the loop exits to the
                    // cleanup after it.
                    videoThrStop = 0;
                    break;
                }

                // Hidden, frozen or without a client, the loop idles in 500 ms steps. The continue
                // also skips the aspect, size-change and snapshot handling at the bottom of the
                // loop.
                if (!m_isVisible || freezeVideo == 1 || client == null)
                {
                    Thread.Sleep(500);
                    continue;
                }
                else
                {
                    //Read I frames only when fast forwarding (above 1X, or above 32X for core 0) or when playSpeed is negative.
                    if ((playState==1 && (index>0 && playSpeed>1 || index==0 && playSpeed>32)) || playSpeed<0)
                    {
                        rmode = ReadMode.IFRAME;
                    }
                    else
                    {
                        rmode = readMode;

                        // After a skipped frame in sync mode, only I-frames are requested until
                        // one arrives and clears rcv_decode_update_num.
                        if(playSyncMode==1 && rcv_decode_update_num == 1)
                        {
                            rmode = ReadMode.IFRAME;
                        }
                    }

                    // At speed 0 the timing base is dropped, so the next frame starts a fresh gap.
                    if (playSpeed == 0)
                    {
                        playtime_adj1 = 0L;
                    }

                    // The return value is the frame size in video_enc_data, or a status. -1024
                    // shows status image 2; -1 and 0 mean no frame. Any other negative value
                    // matches no branch and goes straight to the bottom handling without sleeping.
                    frame_size = client.get_video_frame(rmode, video_enc_data);
                    if (frame_size == -1024)
                    {
                        display_stat_image(2);
                        sleepTime = 100;
                        Thread.Sleep((int)sleepTime);
                    }
                    else if (frame_size == -1 || frame_size == 0)
                    {
                        //the connection is fail
                        if (playSyncMode==1)
                        {
                            // In sync mode with no signal, status image 0 is shown. The stream is
                            // repositioned only when the search time has changed since it was last
                            // seen, so the same request is not sent on every pass.
                            if (client.is_no_signal())
                            {
                                display_stat_image(0);
                                sleepTime = 100;

                                sinfo.searchLocaltime = 1;

                                if (video_it_searchtime64 != sinfo.searchTime64)
                                {
                                    client.set_stream_l(sinfo.camid, sinfo.searchTime64);
                                }

                                 video_it_searchtime64 = sinfo.searchTime64;

                            }
                            else
                            {
                                // No camera (camid -1) or a paused speed just polls again after 50
                                // ms.
                                if (sinfo.camid == -1 || playSpeed == 0)
                                {
                                    sleepTime = 50;
                                }
                                else
                                {
                                    // As above, the stream is repositioned only when the search
                                    // time has changed since it was last seen; the new value is
                                    // then remembered.
                                    if (video_it_searchtime64 != sinfo.searchTime64)
                                    {
                                        client.set_stream_l(sinfo.camid, sinfo.searchTime64);
                                    }
                                    
                                    video_it_searchtime64 = sinfo.searchTime64;
                                    sleepTime = 100;
                                }
                            }
                        }
                        else
                        {
                            // In async mode a missing frame only sets the wait: 250 ms with no
                            // signal, 50 ms when there is no camera or speed is 0, otherwise 5 ms.
                            if (client.is_no_signal())
                            {
                                display_stat_image(0);
                                sleepTime = 250;
                            }
                            else
                            {
                                if (sinfo.camid == -1 || playSpeed == 0)
                                {
                                    sleepTime = 50;
                                }
                                else
                                {
                                    sleepTime = 5;
                                }
                            }
                        }

                        // Snapshots are also handled here, because the continue below skips the
                        // snapshot block at the bottom of the loop.
                        if (snapShotReq != last_snapshotreq)
                        {
                            last_snapshotreq = snapShotReq;
                            if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} snapshot request, snapshotpath = {1}", index, snapShotPath));

                            byte[] snap_data = (video_raw_data == null) ? null : (byte[])video_raw_data.Clone();
                            int snap_size = raw_size;

                            // With a path set, the snapshot is saved to a file. The overload
                            // depends on whether snapshotcb3 is set; without snapshotcb3 the
                            // timestamp string is passed too. Without a path, the data goes to
                            // snapshotcb. Either way the call is queued on the UI thread and does
                            // not block this loop.
                            if (!String.IsNullOrEmpty(snapShotPath))
                            {
                                    if (snapshotcb3 != null)
                                    {
                                        // These lambdas run later on the UI thread, so they get
                                        // a copy of video_raw_data and raw_size taken here.
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            save_snapshot_file(snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            save_snapshot_file(m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                                        }));
                                    }
                            }
                            else if (snapshotcb != null)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    snapshotcb(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                                }));
                            }
                        }

                        Thread.Sleep((int)sleepTime);
                        continue;
                    }
                    else if( frame_size > 0)
                    {
                        // Fills vfi with the timestamp, type, codec and size of the frame just
                        // read.
                        client.get_video_frame_info(out vfi);
                        Console.WriteLine(String.Format("Core_{0} get video frame_t {1} size {2} {3} {4} {5}", index, vfi.frame_t, vfi.size, video_it_searchtime64, sinfo.searchTime64, client.SeekAcked));

                        // A positive SeekAcked other than 1 drops the frame (and skips the bottom
                        // handling). With 1, the seek is taken as done: the flag is cleared, the
                        // current search time is adopted and the timing base is dropped.
                        if (client.SeekAcked > 0)
                        {
                            if (client.SeekAcked != 1)
                            {
                                continue;
                            }
                            else
                            {
                                client.SeekAcked = 0;
                                video_it_searchtime64 = sinfo.searchTime64;
                                playtime_adj1 = 0L;
                            }
                        }

                        // The gap to the last shown frame. For example, frame_t 1040 after
                        // playtime_adj1 1000 gives 40. With no base, the previous value is kept,
                        // but it is not used for pacing.
                        if (playtime_adj1 != 0)
                        {
                            ssleepTime = vfi.frame_t - playtime_adj1;
                        }

                        // playState 2 multiplies the gap by the speed, any other state divides it.
                        // For example, a gap of 40 at speed 2 becomes 80 or 20. Division by a
                        // negative speed gives a negative gap.
                        if (playSpeed != 0)
                        {
                            //这里是调整快进速度, 如果设置了2倍速度，这里设置对应的sleeptime.
                            if (playState == 2)
                            {
                                ssleepTime *= playSpeed;
                            }
                            else
                            {
                                ssleepTime /= playSpeed;
                            }
                        }

                        // After more than 30 consecutive skips (the 31st), the client is asked to
                        // change its sync base and restream at the current search time. The
                        // counter then starts again.
                        if (notify_itime > 30)
                        {
                            client.sync_base_change();
                            client.sync_mode_set_stream(sinfo.camid, sinfo.searchTime64);
                            notify_itime = 0;
                        }
                        //at the moment channel switching is complete
                        if (sinfo.video_codec != vfi.codec || sinfo.width != vfi.width || sinfo.height != vfi.height)
                        {
                            if (sinfo.video_codec != -1) vDecoder.video_decoder_uninit(index);
                            sinfo.video_codec = vfi.codec;
                            sinfo.width = vfi.width;
                            sinfo.height = vfi.height;

                            if (sinfo.ofmt == 2) bitsPerPixel = 24;
                            else bitsPerPixel = 16;

                            // Bits are rounded up to whole bytes. For example, 720 wide at 24 bpp
                            // gives 2160 bytes; with 576 rows, tmp_size is 1,244,160.
                            stride = (sinfo.width * bitsPerPixel + 7) / 8;
                            int tmp_size = stride * sinfo.height;
                            // Zero or negative dimensions leave the codec at -1, so the next frame
                            // tries to init again. This frame is dropped.
                            if (tmp_size <= 0)
                            {
                                sinfo.video_codec = -1;
                                continue;
                            }

                            vDecoder.video_decoder_init(index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt);
                            // The buffer is replaced only when its size changes; a switch between
                            // sources of the same size reuses it.
                            if (video_raw_data == null || raw_globe_size != tmp_size)
                            {
                                raw_globe_size = tmp_size;

                                vDecoder.lib_mem_delete(video_raw_data);
                                video_raw_data = new byte[raw_globe_size];
                                if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} create raw_data memory.", index));
                            }
                           
                            if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} init decoder codec={1} width={2} height={3} ofmt={4} type={5} decodeMode={6}.", index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt, vfi.type, decodeMode));
                        }

                       
                        // Recomputed on every frame from the current width and the bitsPerPixel
                        // kept from the last init.
                        stride = (sinfo.width * bitsPerPixel + 7) / 8;
                        // Reset so that a frame that is not decoded leaves 0, which the code below
                        // treats as a decode failure.
                        raw_size = 0;
                        if(print_msg > 0) Console.WriteLine(String.Format("Core {0} video_decoder_decode with frame_size={1} width={2} height={3} stride={4} bitsPerPixel={5} decodeMode={6}.", index, frame_size, sinfo.width, sinfo.height, stride,bitsPerPixel, decodeMode));
                        // decodeMode 0 skips decoding. decode_fail_num is then cleared on each
                        // frame, so the codec bump further down never fires.
                        if (decodeMode != 0)
                        {
                            if (vfi.type == 1) { rcv_decode_update_num = 0; }//收到I帧，才把rcv_decode_update_num=0

                            if (playSyncMode == 1)
                            {
                                if (playSpeed >= 0)
                                {
                                    // Forward sync skips a frame while skip-until-I-frame is set,
                                    // when the frame is older than the last shown one, or when
                                    // frame_t/1000 plus jump_base is still behind the search time.
                                    // With jump_base 2 and search time 100, frame_t 97500 gives 99
                                    // and is skipped; 98000 gives 100 and is decoded.
                                    if (rcv_decode_update_num == 1 || vfi.frame_t < playtime_adj1 || (vfi.frame_t / 1000L + jump_base) < video_it_searchtime64)
                                    {
                                        if (print_msg >= 0 && isFocus == 1) Console.WriteLine(String.Format("Core1 {0} video skipped {1} {2} {3} {4} {5} {6}", index, vfi.frame_t, playtime_adj1, (vfi.frame_t/1000L), (playtime_adj1/1000L), video_it_searchtime64, sinfo.searchTime64));
                                        raw_size = 1;
                                        notify_itime++;
                                    }
                                    else
                                    {
                                        notify_itime = 0;
                                        // The last decoder argument is 1 only when deinterlacing
                                        // is on and the frame is taller than 288 lines.
                                        if (do_deinterlace == 1 && sinfo.height > 288) vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 1);
                                        else vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 0);
                                        if (print_msg >= 0 && isFocus == 1) Console.WriteLine(String.Format("Core1 {0} video decoded {1} {2} {3} {4}", index, vfi.frame_t, playtime_adj1, video_it_searchtime64, sinfo.searchTime64));
                                    }
                                }
                                else
                                {
                                    // In reverse, any frame later than the last shown one is
                                    // skipped.
                                    if (vfi.frame_t > playtime_adj1)
                                    {
                                        if (print_msg >= 0) Console.WriteLine(String.Format("Core {0} video skippped ??? {1} {2} {3} {4} {5} {6}", index, vfi.frame_t, (vfi.frame_t / 1000L), playtime_adj1, (playtime_adj1/1000L), video_it_searchtime64, sinfo.searchTime64));
                                        raw_size = 1;
                                        notify_itime++;
                                    }
                                    else
                                    {
                                        notify_itime = 0;
                                        if (do_deinterlace == 1 && sinfo.height > 288) vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 1);
                                        else vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 0);
                                    }
                                }
                            }
                            else/*if playSyncMode==0*/
                            {
                                // decode_skip ends at 0 in every branch, so each frame is decoded
                                // here. At speeds of 8 or more in either direction, raw_size and
                                // the failure count are also cleared first.
                                if(playState == 1)
                                {
                                    if (playSpeed >= 8 || playSpeed <= -8)
                                    {
                                        decode_skip = 0;
                                        raw_size = 0;
                                        decode_fail_num = 0;
                                    }
                                    else
                                    {
                                        decode_skip = 0;
                                    }
                                }
                                else
                                {
                                    decode_skip = 0;
                                }

                                if (decode_skip == 0)
                                {
                                    if (do_deinterlace == 1 && sinfo.height > 288) vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 1);
                                    else vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size, out raw_size, sinfo.width, sinfo.height, 0);
                                }
                            }
                        }
                        else
                        {
                            decode_fail_num = 0;
                        }
                        
                        // A positive raw_size is either decoded data or the skipped marker 1.
                        if (raw_size > 0)
                        {
                            #region
                            if (playSyncMode == 1)
                            {
                                decode_skip = 0;
                                // The skipped marker sets decode_skip, so no wait and no display
                                // take place.
                                if (raw_size == 1)
                                {
                                    decode_skip = 1;
                                }
                                else if (playSpeed >= 0)
                                {
                                    #region wait for play time large than video frame number
                                    // Blocks in 10 ms steps until the search time reaches
                                    // frame_t/1000 or the sync base moves. A stop request, hiding
                                    // or a lost client also ends the wait. videoThrStop stays set
                                    // here, so the frame is still handled and the outer loop exits
                                    // at its next check.
                                    while (true)
                                    {
                                        if ((sinfo.searchTime64 >= vfi.frame_t / 1000L) || ( sinfo.syncBaseTime64 != video_it_syncbasetime64 ))
                                            break;

                                        if ( videoThrStop == 1)
                                        {
                                            if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Play_Test called stop.", index));
                                            break;
                                        }

                                        if ((!m_isVisible) || (client == null))
                                        {
                                            break;
                                        }
                                        Thread.Sleep(10);
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region wait for play time small than video frame number
                                    // The reverse mirror of the wait above: it holds until the
                                    // search time falls to or below frame_t/1000.
                                    while (true)
                                    {
                                        if (print_msg >= 0 && isFocus == 1) Console.WriteLine(String.Format("Core {0} wait... vframe:{1} sinfo:{2} sear:{3} ssearch:{4} sync:{5} ssync:{6}", index, (vfi.frame_t / 1000L), (sinfo.videotime / 1000L), video_it_searchtime64, sinfo.searchTime64, video_it_syncbasetime64, sinfo.syncBaseTime64));
                                        if ((sinfo.searchTime64 <= vfi.frame_t/1000L) || (sinfo.syncBaseTime64 != video_it_syncbasetime64))
                                            break;

                                        if (videoThrStop == 1)
                                        {
                                            if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Play_Test called stop.", index));
                                            break;
                                        }

                                        if ((!m_isVisible) || (client == null))
                                        {
                                            break;
                                        }
                                        Thread.Sleep(10);
                                    }
                                    #endregion
                                }

                                // If the search time moved while the sync base stayed the same,
                                // the stream is set ahead of the last-seen time by a
                                // speed-dependent step. The matching skip tolerance is also set.
                                // For example, at speed 4 from 200 it restreams at 206 with
                                // jump_base 8. Other speeds leave both unchanged.
                                if(video_it_searchtime64 != sinfo.searchTime64 && video_it_syncbasetime64 == sinfo.syncBaseTime64)
                                {
                                    int jr = playSpeed;
                                    switch (jr)
                                    {
                                        case 1:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 + 2L);
                                            jump_base = 2;
                                            break;
                                        case 2:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 + 4L);
                                            jump_base = 4;
                                            break;
                                        case 4:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 + 6L);
                                            jump_base = 8;
                                            break;
                                        case 8:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 + 12L);
                                            jump_base = 16;
                                            break;
                                        case 16:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 + 20L);
                                            jump_base = 32;
                                            break;
                                        case -1:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 - 1L);
                                            jump_base = 2;
                                            break;
                                        case -2:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 - 2L);
                                            jump_base = 4;
                                            break;
                                        case -4:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 - 4L);
                                            jump_base = 8;
                                            break;
                                        case -8:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 - 8L);
                                            jump_base = 16;
                                            break;
                                        case -16:
                                            client.sync_mode_set_stream(sinfo.camid, video_it_searchtime64 - 16L);
                                            jump_base = 32;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Remember the search time and sync base that were seen, so the
                                // next frame only restreams after a new change.
                                video_it_searchtime64 = sinfo.searchTime64;
                                video_it_syncbasetime64 = sinfo.syncBaseTime64;

                            }
                            else
                            {
                                // Sleeps for the scaled gap minus the time already spent since the
                                // last frame, plus the carried correction. For example, a gap of
                                // 40, 25 ms elapsed and a correction of 0 sleeps 15.
                                if (playtime_adj1 != 0)
                                {
                                    //这里好像正在处理几个细节之间的微调...
                                    sleepTime = ssleepTime - stopwatch.ElapsedMilliseconds + ssleepTime_cali;
                                }

                                // A negative result is kept as the correction, so the next frame's
                                // sleep is shortened by the same amount. Otherwise the correction
                                // is whatever Self_Sleep returns.
                                if(sleepTime>0){
                                    ssleepTime_cali = Self_Sleep(sleepTime, stopwatch);
                                }else{
                                    ssleepTime_cali = sleepTime;//ssleepTime_cali重新开始计数
                                }

                                if (print_msg > 0)
                                {
                                    if (isFocus == 1 || vfi.type == 1/*I frame*/) Console.WriteLine(String.Format("Core {0} keep_time {1} sleepms {2} calibration {3} ems {4} skip {5} dec_frame_num {6}", index, ssleepTime, sleepTime, ssleepTime_cali, stopwatch.ElapsedMilliseconds, decode_skip, sinfo.dec_vframe_num));
                                }
                                // Restarted so the next pacing measures from this frame onward.
                                stopwatch.Reset();
                                stopwatch.Start(); /* try to fix motion jump... */

                            }
                            
                            if (decode_skip == 0)
                            {
                                // The shown frame's time becomes both the reported video time and
                                // the next timing base.
                                sinfo.videotime = playtime_adj1 = vfi.frame_t;
                                // decodeMode -1 renders every frame. Otherwise only frames whose
                                // count is a multiple of decodeSpeedLevel are drawn; with a level
                                // of 3, counts 0, 3, 6 and so on are drawn.
                                if (decodeMode == -1)
                                {
                                    display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, stride, raw_size, video_raw_data, videoImage, videoBmp, 1);
                                }
                                else
                                {
                                    display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, stride, raw_size, video_raw_data, videoImage, videoBmp, (sinfo.dec_vframe_num % decodeSpeedLevel == 0) ? 1 : 0);
                                }

                                // Reports frame_t/1000 when ReportTime is 1, or when SyncMode is 0
                                // and this instance has focus.
                                if ((ReportTime == 1 || SyncMode == 0 && isFocus == 1) && updateplaytimecb != null)
                                {
                                    updateplaytimecb(this, sinfo.videotime / 1000L);
                                }
                            }
                            else if (playSyncMode == 1)
                            {
                                // A skipped frame still moves the video time forward if it is at
                                // or past the sync base and newer than the current time. In
                                // reverse, it moves the time back if it is at or before the base
                                // and older.
                                if (playSpeed >= 0)
                                {
                                    //解码数量和视频时间进度计算
                                    if (vfi.frame_t / 1000L >= sinfo.syncBaseTime64 && vfi.frame_t > sinfo.videotime)
                                    {
                                        sinfo.videotime = playtime_adj1 = vfi.frame_t;
                                    }
                                }
                                else
                                {
                                    if (vfi.frame_t / 1000L <= sinfo.syncBaseTime64 && vfi.frame_t < sinfo.videotime)
                                    {
                                        sinfo.videotime = playtime_adj1 = vfi.frame_t;
                                    }
                                }

                                // Switches to I-frame reads and skipping until the next I-frame.
                                rcv_decode_update_num = 1;
                            }
                            // Counts skipped frames as well as decoded ones, which shifts which
                            // frames the decodeSpeedLevel test draws.
                            sinfo.dec_vframe_num++;
                            decode_fail_num = 0;
                            #endregion
                        }
                        else
                        {
                            #region
                            // The post-increment compares the old value, so this fires on the
                            // seventh failure in a row. Changing the codec makes it differ from
                            // the next frame's codec, which forces a decoder rebuild.
                            if (decode_fail_num++ > 5)
                            {
                                sinfo.video_codec++;
                                decode_fail_num = 0;
                            }
                            #endregion
                        }

                        // freezeVideo counts down by one for each received frame while it is above
                        // 1. At 1 the loop idles at the top; for example, 3 lets two more frames
                        // through.
                        if (freezeVideo > 1) freezeVideo--;
                    }
                }

                // A change of aspect setting is redrawn once, and the flag is cleared.
                if (keepAspectRatonChg == 1)
                {
                    update_video_image();
                    keepAspectRatonChg = 0;
                }


                // sizeChg1 differing from sizeChg2 marks a pending change, which is handled once
                // by copying one into the other. No camera shows status 0. No signal shows status
                // 1 while the connection is opening or conn_stat is -1, and status 0 otherwise. A
                // live signal redraws the video image.
                if (sizeChg1 != sizeChg2)//switching channel
                {
                    if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} sizeChg1 != sizeChg2 cam={1}", index, sinfo.camid));

                    if( sinfo.camid == -1)
                    {
                        display_stat_image(0);
                    }
                    else if(client != null && client.is_no_signal())
                    {
                        if(client.get_conn_stat()==ConnStat.OPENING || sinfo.conn_stat==-1)
                        {
                            display_stat_image(1);
                        }else{
                            display_stat_image(0);
                        }
                    }else{
                        update_video_image();
                    }
                    sizeChg2 = sizeChg1;
                }

                // This block is reached after a frame was handled, after status -1024, and after
                // other negative results.
                if (snapShotReq != last_snapshotreq)
                {
                    last_snapshotreq = snapShotReq;
                    if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} snapshot request, snapshotpath = {1}", index, snapShotPath));

                    byte[] snap_data = (video_raw_data == null) ? null : (byte[])video_raw_data.Clone();
                    int snap_size = raw_size;

                    if (!String.IsNullOrEmpty(snapShotPath))
                    {
                        if (snapshotcb3 != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                save_snapshot_file(snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                save_snapshot_file(m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                            }));
                        }
                    }
                    else if (snapshotcb != null)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            snapshotcb(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, snap_data, snap_size, sinfo.width, sinfo.height, sinfo.ofmt);
                        }));
                    }

                    //至少增加snapshotcb2支持
                    Console.WriteLine(String.Format("Core_{0} tstamp {1}", index, sinfo.videotime));
                    try
                    {
                        // Called directly on this worker thread with the live buffer and the video
                        // time. Any exception is discarded, so the loop keeps running.
                        snapshotcb2(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, sinfo.videotime, video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt);
                    }
                    catch { }
                }

            }
            // Cleanup after stop releases the decoder and clears codec and size. A later run
            // therefore sees a mismatch on its first frame and inits again.
            videoThrRunning = 0;

            vDecoder.video_decoder_uninit(index);
            sinfo.video_codec = -1;
            sinfo.width = 0;
            sinfo.height = 0;
            if(print_msg >= 0) Console.WriteLine(String.Format("Core {0} VideoWorkerThread_Play_Test quit.", index));

        }
    }
}
