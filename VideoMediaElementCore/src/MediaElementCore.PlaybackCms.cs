/*
 * Runs the control's video worker loop: each pass takes one encoded frame from client, reads its
 * info and moves the reader on, rebuilds vDecoder when codec or size changes, decodes or skips the
 * frame, then paces it and hands the raw picture to display_video_image. Two timing schemes exist:
 * with playSyncMode set, frames wait on the shared search clock sinfo.searchTime64 and sync base
 * sinfo.syncBaseTime64, and the stream is re-requested when that clock jumps; otherwise a
 * Stopwatch spaces frames by their timestamp gaps scaled by playSpeed. Other code steers the loop
 * only through fields it polls each pass: videoThrStop, m_isVisible, client, keepAspectRatonChg,
 * sizeChg1/sizeChg2 and snapShotReq. The decoder slot index is initialised before its first decode
 * and released when the loop exits.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;


namespace VideoMediaElementCore
{
    /// <summary>
    /// MediaElementCore.xaml에 대한 상호 작용 논리
    /// </summary>
    public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
    {
        #region "Display Native And Managed Code"
        /// <summary>
        /// Loops until videoThrStop is raised, then releases the decoder and clears the stored
        /// format so a later run initialises again on its first frame. frame_t is handled as
        /// milliseconds: it is differenced against Stopwatch milliseconds and divided by 1000 to
        /// compare with searchTime64.
        /// </summary>
        private void VideoWorkerThread_Play_Test_cms()
        {
            int raw_size = 0;
            int strid = 0;
            // Output pixel depth, set to 24 when sinfo.ofmt is 2 and to 16 otherwise; with the
            // width it gives the row stride.
            int bitsPerPixel = 16;

            int video_size = 0;
            byte[] video_raw_data = null;

            int frame_size = 0;

            // sleepms carries the pacing error into the next frame: either what Self_Sleep
            // returns, or a negative deficit when the frame was already late.
            long sleepms = 0;
            long keep_time = 0;
            long calisleepms = 0;

            // Measures the time from the end of one frame's pacing to the next, so decode and
            // display time come off the wanted gap.
            Stopwatch emtime = new Stopwatch();

            // Counts frames in a row that gave no output; after more than five the decoder is
            // forced to rebuild.
            int dec_fail_cnt = 0;
            // A snapshot request is seen as a change of snapShotReq against this copy, not by its
            // value, so a request made before the loop starts is ignored.
            int snap_chk = snapShotReq;

            if (print_msg >= 0)
                Console.WriteLine("Core "+ index +" VideoWorkerThread_Play_Test running.");

            // In non-sync fast forward this counter picks which frames get decoded; sync_interval
            // is how many seconds a frame may lag behind the search position before sync mode
            // skips it.
            int sync_seq = 0;
            int sync_interval = 2;

            // Set after a sync-mode skip; it forces I-frame reading and skipping until an I-frame
            // arrives.
            int sync_skip_on = 0;
            // The last search time and sync base the loop acted on; comparing them with sinfo
            // shows when other code moved the shared clock.
            long sync_search_backup = 0;
            long sync_base_backup = 0;

            VideoFrameInfo frameinfo;
            // Counts sync-mode skips in a row; above 30 the sync base is reset and the stream
            // re-requested.
            int sync_skip_cnt = 0;
            ReadMode read_mode = readMode;

            // intermittent decode thread
            while (true)
            {
                // Raised on every pass and cleared only after the loop ends, so other code can
                // tell the thread is still alive.
                videoThrRunning = 1;
                if (videoThrStop == 1)
                {
                    if (print_msg >= 0)
                        Console.WriteLine("Core " + index + " VideoWorkerThread_Play_Test called stop.");
                    // Clearing the stop flag before leaving acknowledges the request, so the same
                    // flag can stop a later run.
                    videoThrStop = 0;
                    break;
                }

                // While hidden or without a client nothing is read; the thread idles in
                // half-second steps but still checks the stop flag on each pass.
                if( (m_isVisible == false) || (client == null) )
                {
                    Thread.Sleep(500);
                    continue;
                }

                // Forward at more than 1x, or any negative speed, reads only I-frames. Example:
                // playSpeed 4 forward gives IFRAME; playSpeed 1 forward uses readMode unless a
                // sync skip run is active.
                if ( (playState == (int)PlaySpeedDir.GOFORWARD && playSpeed > 1) ||  // 정방향 무조건 IFRAME or
                    (playSpeed < 0) ) // 역방향 무조건 IFRAME
                {
                    read_mode = ReadMode.IFRAME;        // iframe only mode.
                }
                else
                {
                    read_mode = readMode;
                    if (playSyncMode == 1 && sync_skip_on == 1)
                        read_mode = ReadMode.IFRAME;
                }

                // The result is either a frame length or a status: NOVIDEOFRAME, READING or 0 mean
                // no frame is ready yet.
                frame_size = client.get_video_frame(video_enc_data);

                if (frame_size == (int)StatueMessageVideo.NOVIDEOFRAME)
                {
                    display_stat_image((int)VMTStatImageKind.KIND_NODATA);
                    calisleepms = 100;
                    Thread.Sleep((int)calisleepms);
                }
                else if ((frame_size == (int)DecodeRet.READING) || (frame_size == 0))
                {
                    // With no frame ready in sync mode, the stream is re-requested at the search
                    // time only when that time differs from the last one acted on, so a steady
                    // wait sends no repeated requests.
                    if (playSyncMode == 1)
                    {
                        if (client.is_no_signal() == true)
                        {
                            display_stat_image((int)VMTStatImageKind.KIND_NOSIGNAL);
                            calisleepms = 100;

                            sinfo.searchLocaltime = 1;
                            if (sync_search_backup != sinfo.searchTime64)
                            {
                                client.set_stream_l(sinfo.camid, sinfo.searchTime64);
                            }
                            sync_search_backup = sinfo.searchTime64;
                        }
                        else if ((sinfo.camid == -1) || (playSpeed == 0))
                        {
                            // With no camera or a paused speed there is nothing to request, so the
                            // loop only polls every 50 ms.
                            calisleepms = 50;
                        }
                        else
                        {
                            if (sync_search_backup != sinfo.searchTime64)
                            {
                                client.set_stream_l(sinfo.camid, sinfo.searchTime64);
                            }
                            sync_search_backup = sinfo.searchTime64;
                            calisleepms = 100;
                        }
                    }
                    else
                    {
                        // Outside sync mode only the wait differs: 250 ms with no signal, 50 ms
                        // when idle, 5 ms when a frame is merely late.
                        if (client.is_no_signal() == true)
                        {
                            display_stat_image((int)VMTStatImageKind.KIND_NOSIGNAL);
                            calisleepms = 250;
                        }
                        else if ((sinfo.camid == -1) || (playSpeed == 0))
                        {
                            calisleepms = 50;
                        }
                        else
                        {
                            calisleepms = 5;
                        }
                    }
                    Thread.Sleep((int)calisleepms);
                }
                else if (frame_size > 0)
                {
                    // Info is read before next_video_frame moves the reader on, so frameinfo
                    // describes the frame now held in video_enc_data; the read_mode picked above
                    // governs which frame comes next.
                    client.get_video_frame_info(out frameinfo);

                    client.next_video_frame(read_mode);

                    // A new search time clears videotime and drops frames until the client
                    // acknowledges the seek through SeekAcked; only then is the new search time
                    // recorded. Because continue is used, the size, aspect and snapshot checks at
                    // the end of the pass are also skipped for those frames.
                    if( sync_search_backup != sinfo.searchTime64)
                    {
                        sinfo.videotime = 0;
                        if (client.SeekAcked != 1)
                            continue;
                        client.SeekAcked = 0;
                        sync_search_backup = sinfo.searchTime64;
                    }

                    // keep_time is the wanted gap since the last shown frame; when videotime is 0
                    // it keeps its previous value.
                    if (sinfo.videotime != 0)
                        keep_time = frameinfo.frame_t - sinfo.videotime;

                    // Scales the gap by speed with integer division, e.g. a 40 ms gap at playSpeed
                    // 3 forward becomes 13 ms; in GOBACK it is multiplied instead.
                    if (playSpeed != 0)
                    {
                        if (playState == (int)PlaySpeedDir.GOBACK)
                        {
                            keep_time *= playSpeed;
                        }
                        else
                        {
                            keep_time /= playSpeed;
                        }
                    }

                    // After more than 30 skips in a row the loop resets the sync base and asks for
                    // the stream at the current search time.
                    if (sync_skip_cnt > 30)
                    {
                        client.sync_base_change();
                        client.sync_mode_set_stream(sinfo.camid, sinfo.searchTime64);
                        sync_skip_cnt = 0;
                    }

                    // Any change of codec, width or height, including the forced codec bump after
                    // repeated failures, rebuilds the decoder; a stored codec of -1 means none is
                    // open, so nothing is released then.
                    if ((sinfo.video_codec != frameinfo.codec) ||
                        (sinfo.width != frameinfo.width) ||
                        (sinfo.height != frameinfo.height) )
                    {
                        if (sinfo.video_codec != -1)
                            vDecoder.video_decoder_uninit(index);
                        sinfo.video_codec = frameinfo.codec;
                        sinfo.width = frameinfo.width;
                        sinfo.height = frameinfo.height;
                        if (sinfo.ofmt == 2)
                            bitsPerPixel = 24;
                        else
                            bitsPerPixel = 16;
                        // Bytes per row, rounded up to whole bytes. Example: width 1920 at 16 bpp
                        // gives (30720+7)/8 = 3840, so 1080 lines need 4147200 bytes; at 24 bpp
                        // the row is 5760.
                        strid = (sinfo.width * bitsPerPixel + 7) / 8;
                        int tmp_size = strid * sinfo.height;
                        vDecoder.video_decoder_init(index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt);
                        // The output buffer is replaced only when its size changes, up or down; a
                        // format change of the same size reuses it.
                        if ((video_raw_data == null) || (video_size != tmp_size))
                        {
                            video_size = tmp_size;
                            vDecoder.lib_mem_delete(video_raw_data);
                            video_raw_data = new byte[video_size];
                            if (print_msg >= 0)
                                Console.WriteLine("Core "+ index +" create raw_data memory.");
                        }
                        if (print_msg >= 0)
                            Console.WriteLine("Core "+ index +" init decoder codec=" + sinfo.video_codec + " width=" + sinfo.width + " height=" + sinfo.height
                                + " ofmt=" + sinfo.ofmt + " type=" + frameinfo.type + ".");
                    }

                    // Recomputed for every frame from the stored width and depth, so it matches
                    // the buffer even when the rebuild block did not run.
                    strid = (sinfo.width * bitsPerPixel + 7) / 8;
                    // raw_size doubles as a marker: 0 means nothing to show, 1 means skipped in
                    // sync mode, larger values are decoded byte counts.
                    raw_size = 0;
                    if (print_msg > 2)
                        Console.WriteLine("Core " + index + " video_decoder_decode with frame_size=" + frame_size + " width=" + sinfo.width
                        + " height=" + sinfo.height + " stride=" + strid + " bitsPerPixel=" + bitsPerPixel + ".");

                    // With decodeMode 0 nothing is decoded: raw_size stays 0 and no frame is
                    // displayed.
                    if (decodeMode != 0)
                    {
                        // An I-frame ends a sync skip run, so it and the frames after it can be
                        // decoded again.
                        if (frameinfo.type == (int)VideoFrameInfo.FRAMET_IFRAME)
                        {
                            sync_skip_on = 0;
                        }
                        if(playSyncMode == 1)
                        {
                            if(playSpeed >= 0)
                            {
                                // Forward sync skips a frame while a skip run is active, when it
                                // is older than the last shown frame, or when its second plus
                                // sync_interval is still before the last search time. Example:
                                // search at 1000 s, interval 2, a frame at 997.5 s gives 997+2 <
                                // 1000 and is skipped.
                                if ((sync_skip_on == 1) || (frameinfo.frame_t < sinfo.videotime) ||
                                    ((frameinfo.frame_t / 1000 + sync_interval) < sync_search_backup))
                                {
                                    if (print_msg >= 0 )
                                    {
                                        if(isFocus == 1)
                                            Console.WriteLine("Core1 " + index + " video skipped {0} {1} {2} {3} {4} {5}",
                                                          frameinfo.frame_t, sinfo.videotime, frameinfo.frame_t / 1000,
                                                          sinfo.videotime / 1000, sync_search_backup, sinfo.searchTime64);
                                    }
                                    raw_size = 1;
                                    sync_skip_cnt++;
                                }
                                else
                                {
                                    sync_skip_cnt = 0;
                                    // Deinterlacing is asked for only when it is enabled and the
                                    // picture is taller than 288 lines.
                                    if ((do_deinterlace == 1) && (sinfo.height > 288))
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size,
                                                                        out raw_size, sinfo.width, sinfo.height, 1);
                                    else
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size,
                                                                        out raw_size, sinfo.width, sinfo.height, 0);
                                    if(print_msg >= 0 )
                                    {
                                        if (isFocus == 1)
                                            Console.WriteLine("Core1 " + index + " video decoded {0} {1} {2} {3}",
                                                    frameinfo.frame_t, sinfo.videotime,
                                                    sync_search_backup, sinfo.searchTime64);
                                    }
                                }
                            }
                            else
                            {
                                // Reverse sync skips any frame later than the last shown one,
                                // since shown time must run backwards.
                                if (frameinfo.frame_t > sinfo.videotime)
                                {
                                    if (print_msg >= 0)
                                        Console.WriteLine("Core " + index + " video skippped ??? {0} {1} {2} {3} {4} {5}",
                                                       frameinfo.frame_t, frameinfo.frame_t / 1000, sinfo.videotime, 
                                                       sinfo.videotime/1000, sync_search_backup, sinfo.searchTime64);
                                    raw_size = 1;
                                    sync_skip_cnt++;
                                }
                                else
                                {
                                    sync_skip_cnt = 0;
                                    if ((do_deinterlace == 1) && (sinfo.height > 288))
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size,
                                                                        out raw_size, sinfo.width, sinfo.height, 1);
                                    else
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size,
                                                                        out raw_size, sinfo.width, sinfo.height, 0);
                                }
                            }
                        }
                        else
                        {
                            // Outside sync mode, forward state at 8x or more decodes one frame in
                            // 2, 4 or 8 for speeds 8, 16 and 32 or their negatives; other speeds
                            // reset the counter and decode every frame. Example at 16: counts 1, 2
                            // and 3 are skipped, 4 wraps to 0 and is decoded.
                            if ((playState == (int)PlaySpeedDir.GOFORWARD) && ((playSpeed >= 8) || (playSpeed <= -8)))
                            {
                                sync_seq++;
                                switch (playSpeed)
                                {
                                    case -8:
                                        if (sync_seq % 2 == 0)
                                            sync_seq = 0;
                                        break;
                                    case -16:
                                        if (sync_seq % 4 == 0)
                                            sync_seq = 0;
                                        break;
                                    case -32:
                                        if (sync_seq % 8 == 0)
                                            sync_seq = 0;
                                        break;
                                    case 8:
                                        if (sync_seq % 2 == 0)
                                            sync_seq = 0;
                                        break;
                                    case 16:
                                        if (sync_seq % 4 == 0)
                                            sync_seq = 0;
                                        break;
                                    case 32:
                                        if (sync_seq % 8 == 0)
                                            sync_seq = 0;
                                        break;
                                    default:
                                        sync_seq = 0;
                                        break;
                                }

                                // Skipped frames still move videotime, so the next gap is measured
                                // from the latest frame read rather than the last one shown.
                                if (sync_seq != 0)
                                {
                                    sinfo.videotime = frameinfo.frame_t;
                                }

                                // Resetting these keeps skipped frames from counting as decoder
                                // failures: the failure count reaches at most 1 in the else branch
                                // below.
                                raw_size = 0;
                                dec_fail_cnt = 0;
                            }
                            else
                            {
                                sync_seq = 0;
                            }

                            if (sync_seq == 0)
                            {
                                if ((do_deinterlace == 1) && (sinfo.height > 288))
                                    vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size,
                                                                    out raw_size, sinfo.width, sinfo.height, 1);
                                else
                                    vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, frame_size,
                                                                    out raw_size, sinfo.width, sinfo.height, 0);
                            }
                        }
                    }
                    else
                    {
                        dec_fail_cnt = 0;
                    }

                    // raw_size above 0 covers both real decodes and the sync skip marker 1.
                    if (raw_size > 0)
                    {
                        if(playSyncMode == 1)
                        {
                            sync_seq = 0;
                            // A skip marker blocks display; decoded frames wait for the shared
                            // clock.
                            if (raw_size == 1)
                            {
                                sync_seq = 1;
                            }
                            else if (playSpeed >= 0)
                            {
                                // Forward: holds the frame in 10 ms steps until the search time
                                // reaches the frame's second or the sync base changes; a stop,
                                // hiding or losing the client ends the wait, and the outer loop
                                // acts on the stop at its next pass.
                                while ((sinfo.searchTime64 < (frameinfo.frame_t / 1000)) && 
                                        (sinfo.syncBaseTime64 == sync_base_backup))
                                {
                                    if (videoThrStop == 1)
                                    {
                                        if (print_msg >= 0)
                                            Console.WriteLine("Core " + index + " VideoWorkerThread_Play_Test called stop.");
                                        break;
                                    }
                                    if((m_isVisible == false) || (client == null) )
                                        break;
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                // Reverse: the mirror wait, released once the search time is at or
                                // below the frame's second or the sync base changes.
                                while (true)
                                {
                                    if (print_msg >= 0)
                                    {
                                        if(isFocus == 1)
                                            Console.WriteLine("Core " + index + " wait... vframe:{0} sinfo:{1} sear:{2} ssearch:{3} sync:{4} ssync:{5}",
                                        frameinfo.frame_t / 1000, sinfo.videotime / 1000, sync_search_backup, sinfo.searchTime64, sync_base_backup, sinfo.syncBaseTime64);
                                    }

                                    if ( (sinfo.searchTime64 <= (frameinfo.frame_t / 1000)) ||
                                        (sinfo.syncBaseTime64 != sync_base_backup) )
                                        break;

                                    if (videoThrStop == 1)
                                    {
                                        if (print_msg >= 0)
                                            Console.WriteLine("Core " + index + " VideoWorkerThread_Play_Test called stop.");
                                        break;
                                    }
                                    if((m_isVisible == false) || (client == null) )
                                        break;
                                    Thread.Sleep(10);
                                }
                            }

                            // If the search clock moved during the wait under the same sync base,
                            // the stream is re-requested at an offset from the old search time
                            // tied to the speed, and sync_interval widened to match. Example:
                            // playSpeed 4 requests old time + 6 and sets the interval to 8; speeds
                            // not listed request nothing and keep the interval.
                            if ((sync_search_backup != sinfo.searchTime64)
                                && (sync_base_backup == sinfo.syncBaseTime64))
                            {
                                // 스킵 후 비동기적 화면 보임 방지!!!!
                                switch (playSpeed)
                                {
                                    case 1:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup + 2);
                                        sync_interval = 2;
                                        break;
                                    case 2:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup + 4);
                                        sync_interval = 4;
                                        break;
                                    case 4:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup + 6);
                                        sync_interval = 8;
                                        break;
                                    case 8:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup + 12);
                                        sync_interval = 16;
                                        break;
                                    case 16:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup + 20);
                                        sync_interval = 32;
                                        break;
                                    case -1:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup - 1);
                                        sync_interval = 2;
                                        break;
                                    case -2:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup - 2);
                                        sync_interval = 4;
                                        break;
                                    case -4:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup - 4);
                                        sync_interval = 8;
                                        break;
                                    case -8:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup - 8);
                                        sync_interval = 16;
                                        break;
                                    case -16:
                                        client.sync_mode_set_stream(sinfo.camid, sync_search_backup - 16);
                                        sync_interval = 32;
                                        break;
                                }
                            }
                            // Records the clock state acted on, so the next comparison sees only
                            // later moves.
                            sync_search_backup = sinfo.searchTime64;
                            sync_base_backup = sinfo.syncBaseTime64;
                        }
                        else
                        {
                            // Non-sync pacing: wanted gap minus time already spent plus the
                            // carried error. Example: keep_time 40, 25 ms elapsed and sleepms 0
                            // give 15 ms to sleep; with 50 ms elapsed the -10 is carried and
                            // shortens the next wait. With videotime 0 calisleepms keeps its last
                            // value.
                            if(sinfo.videotime != 0)
                                calisleepms = keep_time - emtime.ElapsedMilliseconds + sleepms;

                            if(calisleepms > 0)
                            { 
                                sleepms = Self_Sleep(calisleepms, emtime);
                            }
                            else
                            {
                                sleepms = calisleepms;
                            }

                            if (print_msg > 0)
                            {
                                Console.WriteLine("Core " + index + " keep_time " + keep_time + " sleepms " + calisleepms 
                                    + " calibration " +  sleepms + " ems " + emtime.ElapsedMilliseconds 
                                    + " skip " + sync_seq + " dec_frame_num " + sinfo.dec_vframe_num);
                            }

                            // Restarted after the sleep, so the next frame's elapsed time covers
                            // only its own read, decode and display.
                            emtime.Reset();
                            emtime.Start();
                        }

                        // A shown frame sets videotime, which is the base for the next keep_time
                        // and for the sync skip tests.
                        if ((sync_seq == 0))
                        {
                            // display data
                            sinfo.videotime = frameinfo.frame_t;
                            // normal or test
                            if (decodeMode == -1)
                            {
                                display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, strid, raw_size, video_raw_data, videoImage, videoBmp, 1);
                            }
                            else
                            {
                                // When decodeMode is not -1 every frame is decoded but only each
                                // decodeSpeedLevel-th is drawn; e.g. level 3 draws frame numbers
                                // 0, 3 and 6.
                                display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, strid, raw_size, video_raw_data, videoImage, videoBmp,
                                                    (sinfo.dec_vframe_num % decodeSpeedLevel == 0) ? 1 : 0);
                            }

                            // The play-time callback gets whole seconds and fires only for the
                            // focused control when SyncMode is 0.
                            if (SyncMode == 0 && isFocus == 1 && updateplaytimecb != null)
                                updateplaytimecb(this, sinfo.videotime / 1000);
                        }
                        else
                        {
                            // next play time update
                            if(playSyncMode == 1)
                            {
                                if (playSpeed >= 0)
                                {
                                    // Skipped sync frames still move videotime forward, or
                                    // backward in reverse, but only once past the sync base, so
                                    // later skip tests compare against the newest frame seen.
                                    if ((frameinfo.frame_t / 1000 >= sinfo.syncBaseTime64) && (frameinfo.frame_t > sinfo.videotime))
                                    {
                                        sinfo.videotime = frameinfo.frame_t;
                                    }
                                }
                                else
                                {
                                    if ((frameinfo.frame_t / 1000 <= sinfo.syncBaseTime64) && (frameinfo.frame_t < sinfo.videotime))
                                    {
                                        sinfo.videotime = frameinfo.frame_t;
                                    }
                                }
                                // Turns on I-frame reading and skipping until the next I-frame.
                                sync_skip_on = 1;
                            }
                        }

                        // Counts every frame with raw_size above 0, sync skips included; the
                        // display throttle above uses this count.
                        sinfo.dec_vframe_num++;
                        dec_fail_cnt = 0;
                    }
                    else
                    {
                        // Post-increment: the rebuild fires on the seventh empty result in a row,
                        // then the count restarts.
                        if (dec_fail_cnt++ > 5)
                        {
                            // Bumping the stored codec makes it differ from the next frame's
                            // codec, which sends that frame through the rebuild block to uninit
                            // and init the decoder.
                            sinfo.video_codec++;
                            dec_fail_cnt = 0;
                        }
                    }
                }
                
                // Aspect and size changes are flagged by other code and applied on this thread
                // between frames.
                if (keepAspectRatonChg == 1)
                {
                    update_video_image();
                    keepAspectRatonChg = 0;
                }

                // Copying sizeChg1 into sizeChg2 below acknowledges the change so it is handled
                // once; a status image is shown for no camera or no signal, otherwise the picture
                // is redrawn.
                if (sizeChg1 != sizeChg2)
                {
                    if (print_msg >= 0)
                    {
                        Console.WriteLine("Core "+index +" sizeChg1 != sizeChg2" 
                            + " cam=" + sinfo.camid 
                            + " is_no_signal=" + ((client == null) ? "client is null" : ((client.is_no_signal() == true) ? "nosignal" : "signal")));
                    }

                    if (sinfo.camid == -1)
                    {
                        display_stat_image((int)VMTStatImageKind.KIND_NOSIGNAL);
                    }
                    else if ((client != null) && (client.is_no_signal() == true))
                    {
                        // While the connection is still opening, or sinfo.conn_stat is -1, a
                        // connecting image is shown instead of no-signal.
                        if (client.get_conn_stat() == ConnStat.OPENING || sinfo.conn_stat == -1)
                        {
                            display_stat_image((int)VMTStatImageKind.KIND_CONNECT);
                        }
                        else
                        {
                            display_stat_image((int)VMTStatImageKind.KIND_NOSIGNAL);
                        }
                    }
                    else
                    {
                        update_video_image();
                    }

                    sizeChg2 = sizeChg1;
                }
                // Snapshot jpg file write.
                if (snapShotReq != snap_chk)
                {
                    // Snapshot work is posted to the dispatcher thread: to a file when
                    // snapShotPath is set, else to snapshotcb; with neither, the request is just
                    // consumed.
                    snap_chk = snapShotReq;
                    if (print_msg >= 0)
                        Console.WriteLine("Core " + index + " snapshot request, snapshotpath = " + snapShotPath);
                    if (String.IsNullOrEmpty(snapShotPath) == false)
                    {
                        // The delegate runs later and, as a closure, reads raw_size,
                        // video_raw_data and sinfo as they stand when it runs.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            save_snapshot_file(m_caminfo.MyVideoTimeStampStr, video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt);
                        }));
                    }
                    else if (snapshotcb != null)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            snapshotcb(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt);
                        }));
                    }
                }
            }

            // Cleared only after the loop ends, before the decoder is released.
            videoThrRunning = 0;
            
            vDecoder.video_decoder_uninit(index);
            // Setting the codec to -1 and the size to 0 makes the next run's first frame take the
            // init path without an uninit.
            sinfo.video_codec = -1;
            sinfo.width = 0;
            sinfo.height = 0;
            if (print_msg >= 0)
                Console.WriteLine("Core " + index + " VideoWorkerThread_Play_Test quit.");
        }
        #endregion
    }
}
