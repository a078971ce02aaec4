/*
 * Runs the background loops that play video and buffer audio for one instance of the control. Both
 * video loops pull an encoded frame from `client` into `video_enc_data` and check the frame's
 * codec and size. If these changed, they rebuild the decoder and the output buffer. They then
 * decode, wait until the frame is due, and pass the raw pixels to `display_video_image`. Control
 * between threads goes through fields the loops poll on every pass: `videoThrStop`/`audioThrStop`
 * end a loop, `playSpeed`/`playcmd` steer pacing, `sizeChg1`/`sizeChg2`, `keepAspectRatonChg` and
 * `snapShotReq` request display work. `sinfo` holds the current stream and decoder state shared by
 * these methods. When a video loop ends, it releases the decoder and resets `sinfo.video_codec` to
 * -1, so that the next run initializes again on its first frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;

namespace VideoMediaElementCore
{
    // Interaction logic for MediaElementCore.xaml
    public sealed partial class MediaElementCore : UserControl
    {
        #region video functions

        /// <summary>
        /// Video loop with two playback paths. Sync mode paces frames against `sinfo.searchTime64`
        /// and `sinfo.syncBaseTime64` and moves the stream forward or back in steps that depend on
        /// speed. Normal mode paces frames against the wall clock and, at high speeds, decodes only
        /// a fraction of the frames. The loop runs until `videoThrStop` is 1.
        /// </summary>
        private void VideoWorkerThread_Play_Test_Original()
        {
            // raw_size holds the decoder's output byte count. Sync mode also sets it to 1 as a
            // marker for a frame that was skipped without being decoded.
            int raw_size = 0;
            int stride;
            int bitsPerPixel = 16;
            // raw_data_size tracks the length of video_raw_data, so the buffer is reallocated only
            // when the frame size changes.
            int raw_data_size = 0;
            byte[] video_raw_data = null;

            int request = 0;
            int cmd = 0;
            int sleep;
            int wcmd = 0;
            // Counts consecutive frames that produced no output. Past its limit it forces the
            // decoder to be rebuilt.
            int decode_error_cnt = 0;

            int oldSnapShotReq;
            ReadMode rm;

            // Starting from the current request counter means only later changes to snapShotReq
            // trigger a snapshot. A request already pending at start is ignored.
            oldSnapShotReq = snapShotReq;

            if (print_msg >= 0)
            {
                Console.WriteLine("Core {0} VideoWorkerThread_Play_Test running.", index);
            }

            DateTime dt_old = DateTime.Now;

            VideoFrameInfo vframeinfo;

            // keyonly is set to 1 after a sync-mode frame is declined, which switches reads to
            // ReadMode.IFRAME. The next frame of type 1 clears it again.
            int keyonly = 0;
            
            // Slack in search-time units used by the sync-mode skip test. The speed-dependent
            // stream steps update it, for example to 8 at speed 4.
            int playSyncModeIntervalTime = 2;
            // Counts consecutive skipped frames in sync mode. A value above 30 (the 31st skip in a
            // row) forces a resync of the stream.
            int playSyncMode_skip = 0;
            // decode_frame 0 means the current frame is decoded and shown. A nonzero value means
            // the frame is declined. In fast play it also serves as the frame counter for the skip
            // pattern.
            int decode_frame = 0;

            // The last seen sinfo.searchTime64. A frame timestamp divided by 1000 is compared with
            // it, so frame_t counts in units 1000 times finer than search time.
            long lastSearchTime = 0;

            // The last seen sinfo.syncBaseTime64. When the sync base changes, the sync waits end
            // and the speed-dependent stream step is held back for one frame.
            long lastSyncTime = 0;

            DateTime dt = DateTime.Now;
            
            rm = readMode;

            // The only way out of this loop is the stop check below. Every other condition sleeps
            // or moves on to the next frame.
            while (true)
            {
                // Set again on every pass, so after a start the running flag reads 1 until the
                // loop exits and clears it.
                videoThrRunning = 1;
                if (videoThrStop == 1) // user call stop
                {
                    if (print_msg >= 0)
                    {
                        Console.WriteLine("Core {0} VideoWorkerThread_Play_Test called stop.", index);
                    }
                    // Clearing the flag consumes the stop request, so the next worker started on
                    // this instance does not quit at once.
                    videoThrStop = 0; //don't stop more time
                    break;
                }

                // While the control is hidden or there is no client, the loop idles in 500 ms
                // steps and reads no frames.
                if (m_isVisible == false || client == null)
                {
                    Thread.Sleep(500);
                    continue;
                }

                // Only speeds 0 and 1 use the configured readMode. Any other speed, for example 2,
                // -1 or 8, reads key frames only. In sync mode a pending keyonly also forces key
                // frames.
                if (playSpeed <= 1 && playSpeed >= 0)
                {
                    rm = readMode;
                    if (playSyncMode == 1 && keyonly == 1)
                    {
                        rm = ReadMode.IFRAME;
                    }
                }
                else
                {
                    rm = ReadMode.IFRAME;
                }              

                // A positive return value is the number of encoded bytes placed in video_enc_data.
                // That count is passed to the decoder as the input length.
                request = client.get_video_frame(rm, video_enc_data);
                
                // For the -1024 result the loop shows status image 2 and retries after 100 ms,
                // without touching decoder state.
                if (request == -1024)
                {
                    display_stat_image(2);
                    sleep = 100;
                    Thread.Sleep(sleep);
                }
                else if (request == -1 || request == 0) //session close or no frame
                {
                    // In sync mode, when there is no signal, the loop asks the client to
                    // reposition at searchTime64. It does so only when that time differs from the
                    // last one sent, so repeated empty reads do not resend the same seek.
                    if (playSyncMode == 1)
                    {
                        if (client.is_no_signal() == true)
                        {
                            display_stat_image(0);
                            sleep = 100;
                            sinfo.searchLocaltime = 1;
                            if (lastSearchTime != sinfo.searchTime64)
                            {
                                client.set_stream_l(sinfo.camid, sinfo.searchTime64);
                            }
                            lastSearchTime = sinfo.searchTime64;
                        }
                        else if (sinfo.camid == (-1) || playSpeed == 0)
                        {
                            // With no camera (camid -1) or when paused, the loop polls every 50
                            // ms.
                            sleep = 50;
                        }
                        else
                        {
                            // With a signal but no frame, the loop re-requests the stream at the
                            // search time, again only when that time has changed, and retries
                            // after 100 ms.
                            if (lastSearchTime != sinfo.searchTime64)
                            {
                                client.set_stream_l(sinfo.camid, sinfo.searchTime64);
                            }
                            lastSearchTime = sinfo.searchTime64;
                            sleep = 100;
                        }                     
                    }
                    else
                    {
                        if (client.is_no_signal() == true)
                        {
                            display_stat_image(0);
                            sleep = 250;
                        }
                        else if (sinfo.camid == (-1) || playSpeed == 0)
                        {
                            sleep = 50;
                        }
                        else
                        {
                            // Outside sync mode the wait for a playing camera comes from
                            // setupPanelStat, used here as milliseconds.
                            sleep = setupPanelStat;
                        }
                    }
                    Thread.Sleep(sleep);
                }
                else if (request > 0)
                {
                    // Gets codec, size, type and timestamp (frame_t) for the frame just read.
                    // Everything below is decided from these values.
                    client.get_video_frame_info(out vframeinfo);

                    // After more than 30 skipped frames in a row, the loop changes the sync base
                    // and reopens the stream at the current search time. This breaks out of a run
                    // of frames that never catch up.
                    if (playSyncMode_skip > 30)
                    {
                        client.sync_base_change();
                        client.sync_mode_set_stream(sinfo.camid, sinfo.searchTime64);
                        playSyncMode_skip = 0;
                    }
                    
                    //define and alloc resource for video decode
                    if (sinfo.video_codec != vframeinfo.codec || sinfo.width != vframeinfo.width || sinfo.height != vframeinfo.height)
                    {
                        // Only sizes from 1 to 3071 in both width and height rebuild the decoder.
                        // A frame outside that range is still decoded with the existing setup.
                        if (vframeinfo.width > 0 && vframeinfo.height > 0 && vframeinfo.width < 3072 && vframeinfo.height < 3072) //skip frames with invalid size
                        {
                            // A video_codec of -1 means no decoder is set up, as it is at start
                            // and after the loop ends. Only an existing decoder is uninitialized
                            // before the new one is created.
                            if (sinfo.video_codec != -1) //this is a change, not a initial
                            {
                                vDecoder.video_decoder_uninit(index);
                            }
                            sinfo.video_codec = vframeinfo.codec;
                            sinfo.width = vframeinfo.width;
                            sinfo.height = vframeinfo.height;
                            // Output depth depends only on sinfo.ofmt: 24 bits for RGB24, 16 bits
                            // for any other format.
                            if (sinfo.ofmt == (int)pix_fmt_index.MY_PIX_RGB24) //24bit
                            {
                                bitsPerPixel = 24;
                            }
                            else //16bit
                            {
                                bitsPerPixel = 16;
                            }
                            // Row length in bytes, rounded up to a whole byte. Example: width 704
                            // at 16 bpp gives (11264+7)/8 = 1408, and a height of 576 gives a
                            // frame_size of 811008 bytes.
                            stride = (sinfo.width * bitsPerPixel + 7) / 8;
                            int frame_size = stride * sinfo.height;

                            vDecoder.video_decoder_init(index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt);
                            // The output buffer is replaced only when it does not exist yet or its
                            // length no longer matches frame_size. The old buffer goes to
                            // lib_mem_delete before the new array is assigned.
                            if (video_raw_data == null || raw_data_size != frame_size)
                            {
                                raw_data_size = frame_size;
                                vDecoder.lib_mem_delete(video_raw_data);

                                video_raw_data = new byte[raw_data_size];
                                if (print_msg >= 0)
                                {
                                    Console.WriteLine("Core {0} create raw_data memory.", index);
                                }
                            }
                            if (print_msg >= 0)
                            {
                                Console.WriteLine("Core {0} init decoder codec={1} width={2} height={3} ofmt={4} type={5}.",
                                                  index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt, vframeinfo.type);
                            }
                        }
                    }

                    //alloc screen memeory
                    stride = (sinfo.width * bitsPerPixel + 7) / 8;

                    // Resetting raw_size means a frame that is neither decoded nor marked as
                    // skipped falls into the failure branch below.
                    raw_size = 0;

                    //prepare argument for invoke decode function

                    if (print_msg > 2)
                    {
                        Console.WriteLine("Core {0} video_decoder_decode with frame_size={1} width={2} height={3} stride={4} bitsPerPixel={5}.",
                                          index, request, sinfo.width, sinfo.height, stride, bitsPerPixel);
                    }

                    //Decode
                    if (decodeMode != 0)
                    {
                        // A key frame (type 1) ends key-only reading, so the next read goes back
                        // to readMode.
                        if(vframeinfo.type == 1) //i frame
                        {
                            keyonly = 0 ;
                        }
                        if (playSyncMode == 1)
                        {
                            #region sync mode

                            if (playSpeed >= 0)
                            {
                                // Forward sync skips a frame in three cases: keyonly is set, the
                                // frame is older than the last shown time, or it lies too far
                                // behind the search time. Example: interval 2, lastSearchTime
                                // 1000, frame_t 997500 gives 997+2 = 999 < 1000, so the frame is
                                // skipped.
                                if (keyonly == 1 || vframeinfo.frame_t < sinfo.videotime
                                    || vframeinfo.frame_t / 1000 + playSyncModeIntervalTime < lastSearchTime)
                                {
                                    if (print_msg >= 0 && isFocus == 1)
                                    {
                                        Console.WriteLine("Core1 {0} video skipped {1} {2} {3} {4} {5} {6}", index, vframeinfo.frame_t, sinfo.videotime,
                                           vframeinfo.frame_t / 1000, sinfo.videotime/1000, lastSearchTime, sinfo.searchTime64);
                                    }
                                    // Marks the frame as skipped without running the decoder. The
                                    // post-process code treats raw_size 1 as this marker.
                                    raw_size = 1;
                                    playSyncMode_skip++;
                                }
                                else
                                {
                                    // A frame that passes the test resets the skip run and clears
                                    // decode_frame, so its output is shown.
                                    playSyncMode_skip = 0;
                                    decode_frame = 0;
                                    // The final argument turns deinterlacing on only when it is
                                    // enabled and the frame is taller than 288 lines.
                                    if (do_deinterlace == 1 && sinfo.height > 288)
                                    {
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size,
                                            sinfo.width, sinfo.height, 1);
                                    }
                                    else
                                    {
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size,
                                            sinfo.width, sinfo.height, 0);
                                    }

                                    if (print_msg >= 0 && isFocus == 1)
                                    {
                                        Console.WriteLine("Core1 {0} video decoded {1} {2} {3} {4}", index, vframeinfo.frame_t, sinfo.videotime, lastSearchTime, sinfo.searchTime64);
                                    }
                                }
                            }
                            else // < 0
                            {
                                // Reverse sync mirrors the forward test. Frames later than the
                                // last shown time are skipped because playback moves back in time.
                                if (vframeinfo.frame_t > sinfo.videotime )
                                {
                                    if (print_msg >= 0)
                                    {
                                        Console.WriteLine("Core {0} video skippped ??? {1} {2} {3} {4} {5} {6}", index, vframeinfo.frame_t, vframeinfo.frame_t / 1000,
                                            sinfo.videotime, sinfo.videotime / 1000, lastSearchTime, sinfo.searchTime64);
                                    }
                                    raw_size = 1;
                                    playSyncMode_skip++;
                                }
                                else
                                {
                                    playSyncMode_skip = 0;
                                    decode_frame = 0;
                                    if (do_deinterlace == 1 && sinfo.height > 288)
                                    {
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size,
                                                                       sinfo.width, sinfo.height, 1);
                                    }
                                    else
                                    {
                                        vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size,
                                                                      sinfo.width, sinfo.height, 0);
                                    }
                                }
                            }
                            #endregion

                        }
                        else //not sync
                        {
                            #region fast play
                            //do skip, fast play
                            if (playSpeed >= 8 || playSpeed <= -8)
                            {
                                // Fast play keeps one frame in N: every 2nd at ±8, every 4th at
                                // ±16, every 8th at ±32. Any other speed with a magnitude of 8 or
                                // more keeps every frame. Example at 16: counts 1, 2 and 3 are
                                // skipped and count 4 resets to 0, so that frame is decoded.
                                decode_frame++;
                                switch (playSpeed)
                                {
                                    case 8:
                                    case (-8):
                                        if (decode_frame % 2 == 0) //decode this one
                                        {
                                            decode_frame = 0;
                                        }
                                        break;
                                    case 16:
                                    case (-16):
                                        if (decode_frame % 4 == 0) //decode this one
                                        {
                                            decode_frame = 0;
                                        }
                                        break;
                                    case 32:
                                    case (-32):
                                        if (decode_frame % 8 == 0) //decode this one
                                        {
                                            decode_frame = 0;
                                        }
                                        break;
                                    default:
                                        decode_frame = 0;
                                        break;
                                }
                                if (decode_frame != 0) //skip playing frame, display nearly frame
                                {
                                    // A skipped frame still moves videotime forward, so the pacing
                                    // of the next decoded frame is measured from this timestamp.
                                    sinfo.videotime = vframeinfo.frame_t;
                                }

                                // A skipped fast-play frame keeps raw_size 0. In the failure
                                // branch its counter then only goes from 0 to 1, so skipped frames
                                // never force a decoder rebuild.
                                raw_size = 0;
                                decode_error_cnt = 0;
                            }
                            else
                            {
                                // Below speed 8 every frame is decoded.
                                decode_frame = 0;
                            }

                            if (decode_frame == 0)
                            {
                                if (do_deinterlace == 1 && sinfo.height > 288)
                                {
                                    vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size,
                                        sinfo.width, sinfo.height, 1);
                                }
                                else
                                {
                                    vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size,
                                        sinfo.width, sinfo.height, 0);
                                }
                            }
                            #endregion

                        }
                    }
                    else //no decode
                    {
                        // With decoding off, raw_size stays 0 and the counter is reset on each
                        // frame. The failure branch therefore never reaches its limit.
                        decode_error_cnt = 0;
                    }

                    // True for real decoder output and also for the sync-mode skip marker 1.
                    if (raw_size > 0) //got a decoded frame
                    {
                        #region post process after decode OK

                        int interval_ms = 0;
                        if (playSyncMode == 1)
                        {
                            #region sync Mode

                            // The skip marker turns into decode_frame 1, so the frame is handled
                            // as declined further down.
                            if (raw_size == 1) // no need to decode, only do frame wait for syncmode
                            {
                                decode_frame = 1;
                            }
                            else // normal playing, need do sync wait
                            {
                                if (playSpeed >= 0)
                                {
                                    // Forward sync blocks in 10 ms steps while the search time is
                                    // still behind the frame's second and the sync base is
                                    // unchanged. A stop request, hiding the control or a new sync
                                    // base ends the wait. A stop only leaves this inner loop; the
                                    // main loop sees the flag on its next pass.
                                    while (true)
                                    {
                                        if (sinfo.searchTime64 < vframeinfo.frame_t / 1000 && sinfo.syncBaseTime64 == lastSyncTime)
                                        {
                                            if (videoThrStop == 1) // user call stop
                                            {
                                                if (print_msg >= 0)
                                                {
                                                    Console.WriteLine("Core {0} VideoWorkerThread_Play_Test called stop.", index);
                                                }
                                                break;
                                            }

                                            if (m_isVisible == false || client == null)
                                            {
                                                break;
                                            }
                                            Thread.Sleep(10);
                                            continue;
                                        }
                                        break;
                                    }
                                }
                                else // < 0
                                {
                                    while (true)
                                    {
                                        if (print_msg >= 0 && isFocus == 1)
                                        {
                                            Console.WriteLine("Core {0} wait... vframe:{1} sinfo:{2} sear:{3} ssearch:{4} sync:{5} ssync:{6}",
                                                                                        index, vframeinfo.frame_t/1000, sinfo.videotime/1000, lastSearchTime, sinfo.searchTime64, lastSyncTime, sinfo.syncBaseTime64);
                                        }

                                        // The reverse wait holds a frame while the search time is
                                        // still ahead of it.
                                        if (sinfo.searchTime64 > vframeinfo.frame_t / 1000 && sinfo.syncBaseTime64 == lastSyncTime)
                                        {
                                            if (videoThrStop == 1) // user call stop
                                            {
                                                if (print_msg >= 0)
                                                {
                                                    Console.WriteLine("Core {0} VideoWorkerThread_Play_Test called stop.", index);
                                                }
                                                break;
                                            }

                                            if (m_isVisible == false || client == null)
                                            {
                                                break;
                                            }
                                            Thread.Sleep(10);
                                            continue;
                                        }
                                        break;
                                    }
                                }
                            }

                            // Once the search time has moved and the sync base is unchanged, the
                            // stream is moved from lastSearchTime by a step tied to speed, and the
                            // skip slack is set to match. Example: speed 4 with lastSearchTime
                            // 1000 requests 1006 and sets the interval to 8. Speeds without a
                            // case, such as 0, send no request.
                            if (lastSearchTime != sinfo.searchTime64 && lastSyncTime == sinfo.syncBaseTime64)
                            {
                                switch (this.playSpeed)
                                {
                                    case 1:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime + 2);
                                        playSyncModeIntervalTime = 2;
                                        break;
                                    case 2:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime + 4);
                                        playSyncModeIntervalTime = 4;
                                        break;
                                    case 4:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime + 6);
                                        playSyncModeIntervalTime = 8;
                                        break;
                                    case 8:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime + 12);
                                        playSyncModeIntervalTime = 16;
                                        break;
                                    case 16:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime + 20);
                                        playSyncModeIntervalTime = 32;
                                        break;
                                    case -1:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime - 1);
                                        playSyncModeIntervalTime = 2;
                                        break;
                                    case -2:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime - 2);
                                        playSyncModeIntervalTime = 4;
                                        break;
                                    case -4:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime - 4);
                                        playSyncModeIntervalTime = 8;
                                        break;
                                    case -8:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime - 8);
                                        playSyncModeIntervalTime = 16;
                                        break;
                                    case -16:
                                        client.sync_mode_set_stream(sinfo.camid, lastSearchTime - 16);
                                        playSyncModeIntervalTime = 32;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Records the values seen in this pass, so the next frame can detect a
                            // change in either one.
                            lastSearchTime = sinfo.searchTime64;
                            lastSyncTime = sinfo.syncBaseTime64;

                            #endregion

                        }
                        else // not syncMode, normal 
                        {
                            // The first frame after videotime is reset waits for no time and only
                            // starts the wall-clock reference.
                            if (sinfo.videotime == 0)
                            {
                                interval_ms = 0;
                                dt_old = DateTime.Now.AddSeconds(0);//init
                            }
                            else
                            {
                                //convert system time delay to frame interval delay
                                int delay_frame = (int)((DateTime.Now.Ticks - dt_old.Ticks) / 10000);
                                // delay_frame is the wall time in ms since the last paced frame
                                // (10000 ticks per ms). It is negated in reverse because the
                                // timestamps run backward there.
                                if (playSpeed < 0)  delay_frame = -1*delay_frame;

                                // The wait is the timestamp gap minus the time already spent.
                                // Example: next frame 40 ms after videotime with 15 ms elapsed
                                // gives 25 ms.
                                interval_ms = (int)(vframeinfo.frame_t - sinfo.videotime - delay_frame);
                                dt_old = DateTime.Now;                                 
                            }

                            if (playSpeed != 0)
                            {
                                // Scales the wait by speed with integer division, so 25 ms at
                                // speed 2 becomes 12. At speed 0 the wait is left unscaled.
                                interval_ms = interval_ms / playSpeed;
                            }
                            if (playSpeed < 0) 
                            {
                                // Reverse play replaces the computed value with a fixed rate: 1000
                                // ms at -1, 500 at -2, 250 at -4.
                                interval_ms = -1000 / playSpeed;
                            }

                            if (print_msg >= 0)
                            {
                                Console.WriteLine("Core {0} frame_interval {1} {2}:{3} cmd {4} {5}, searchtime {6} {7} countdown {8}\nlast_dt {9}",
                                    index, interval_ms, vframeinfo.frame_t, sinfo.videotime, cmd, playcmd, lastSearchTime, sinfo.searchTime64, wcmd, dt_old.Ticks % 100000000);
                            }

                            // Gaps over 60 s are cut to 5 s. Because 5 s also meets the next test,
                            // such a gap also shows status image 0.
                            if (interval_ms > 60 * 1000)
                            {
                                interval_ms = 5 * 1000;
                            }

                            if (interval_ms >= 5 * 1000)
                            {
                                display_stat_image(0);
                            }

                            // wcmd is 1 after a play command cut the last wait short. If the next
                            // gap exceeds one second either way, the deadline is set a second in
                            // the past so the frame shows at once, and wcmd is cleared. Otherwise
                            // the frame is paced normally and wcmd stays set.
                            if (wcmd == 1)
                            {
                                if (interval_ms > 1 * 1000 || interval_ms < -1 * 1000)
                                {
                                    dt = DateTime.Now.AddSeconds(-1);
                                    wcmd = 0;
                                }
                                else
                                {
                                    // 10000 ticks is one millisecond, the same scale as
                                    // TicksPerMillisecond below.
                                    dt = DateTime.Now.AddTicks(interval_ms * 10000);
                                }
                            }
                            else
                            {
                                dt = DateTime.Now.AddTicks(interval_ms * TimeSpan.TicksPerMillisecond);
                            }

                            // Waits for the deadline dt in slices of at most 25 ms. A stop
                            // request, hiding the control or a new playcmd ends the wait early,
                            // and the frame is still shown afterwards.
                            while (true)
                            {
                                if (videoThrStop == 1) // user call stop
                                {
                                    if (print_msg >= 0)
                                    {
                                        Console.WriteLine("Core {0} VideoWorkerThread_Play_Test called stop.", index);
                                    }
                                    break;
                                }

                                if (m_isVisible == false || client == null)
                                {
                                    break;
                                }

                                // Takes the new command value and sets wcmd, so the next frame's
                                // deadline gets the shortcut handled above.
                                if (playcmd != cmd)
                                {
                                    cmd = playcmd;
                                    wcmd = 1;
                                    break; //jump out to wait loop
                                }

                                // Milliseconds left until dt. A past deadline, including one set
                                // from a negative interval, gives zero or less and ends the wait.
                                int sleep_ms = (int)((DateTime.Now.Ticks - dt.Ticks) / TimeSpan.TicksPerMillisecond) * (-1);

                                if (sleep_ms > 25) //don't sleep too long, or can't break in play_speed change and other situation
                                {
                                    sleep_ms = 25;
                                }

                                if (print_msg >= 0)
                                {
                                    Console.WriteLine("Core {0} sleep_ms {1} frame_interval {2}", index, sleep_ms, interval_ms);
                                }
                                if (sleep_ms <= 0)
                                {
                                    break;
                                }
                                Thread.Sleep(sleep_ms);
                                continue;
                            }
                        }


                        //display resault
                        if (decode_frame == 0)
                        {
                            // videotime becomes the timestamp of the frame being shown. The next
                            // frame's interval and the sync skip tests measure from it.
                            sinfo.videotime = vframeinfo.frame_t;

                            // With DECODE_ON every frame is drawn. Otherwise only frames whose
                            // count is a multiple of decodeSpeedLevel get flag 1. Example: level 3
                            // draws frames 0, 3, 6 and passes 0 for the rest.
                            if (decodeMode == (int)(decodeMode_index.DECODE_ON) || sinfo.dec_vframe_num % decodeSpeedLevel == 0)  // on or cnt
                            {
                                display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, stride,
                                    raw_size, video_raw_data, videoImage, videoBmp, 1);
                            }
                            else //cnt and this frame not show 
                            {
                                display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, stride,
                                    raw_size, video_raw_data, videoImage, videoBmp, 0);
                            }

                            // The play-time callback gets the shown timestamp divided by 1000, and
                            // only when SyncMode is 0 and this instance has focus.
                            if (SyncMode == 0 && isFocus == 1)
                            {
                                if (updateplaytimecb != null)
                                {
                                    updateplaytimecb(this, sinfo.videotime/1000); //SearchTime
                                }
                            }
                        }
                        else // this frame declined
                        {
                            // A declined sync frame moves videotime only in the playback
                            // direction: forward when the frame is at or after the sync base and
                            // later than videotime, and the mirror case in reverse.
                            if (playSyncMode == 1)
                            {
                                if (playSpeed >= 0)
                                {
                                    if (vframeinfo.frame_t / 1000 >= sinfo.syncBaseTime64 && vframeinfo.frame_t > sinfo.videotime)
                                        sinfo.videotime = vframeinfo.frame_t;
                                }
                                else
                                {
                                    if (vframeinfo.frame_t / 1000 <= sinfo.syncBaseTime64 && vframeinfo.frame_t < sinfo.videotime)
                                        sinfo.videotime = vframeinfo.frame_t;
                                }

                                // After a declined sync frame, reads switch to key frames until
                                // the next type-1 frame arrives.
                                keyonly = 1;
                            }

                        }
                        // Counts every frame with raw_size above 0, including skip markers. This
                        // count drives the decodeSpeedLevel modulo above.
                        sinfo.dec_vframe_num++;
                        decode_error_cnt = 0;

                        #endregion
                    }
                    else // raw_size <= 0 /decoded failed
                    {
                        // The post-increment compares the old value, so the 7th failure in a row
                        // is the first that exceeds 5. Changing video_codec makes it differ from
                        // the next frame's codec, which makes that frame rebuild the decoder.
                        if (decode_error_cnt++ > 5)
                        {
                            sinfo.video_codec++; //let codec differ and continue the re decode procedure
                            decode_error_cnt = 0;
                        }
                    }
                }

                //all over, check something for other situation
                if (keepAspectRatonChg == 1)
                {
                    // The aspect-ratio flag is handled once per pass and then cleared.
                    update_video_image();
                    keepAspectRatonChg = 0;
                }

                // A difference between the two counters marks a pending size change. Copying
                // sizeChg1 into sizeChg2 marks it as handled. No camera shows the no-signal image,
                // a connection that is still opening shows the loading image, and otherwise the
                // image is redrawn.
                if (sizeChg1 != sizeChg2)
                {
                    if (print_msg >= 0)
                    {
                        Console.WriteLine("Core {0} sizeChg1 != sizeChg2 cam={1} is_no_signal={2}", index, sinfo.camid,
                            (client == null) ? ("client is null") : (client.is_no_signal() ? ("nosignal") : ("signal")));
                    }
                    if (sinfo.camid == -1)
                    {
                        display_stat_image(0); //no signal
                    }
                    else if (client != null && client.is_no_signal())
                    {
                        if (client.get_conn_stat() == ConnStat.OPENING || sinfo.conn_stat == -1)
                        {
                            display_stat_image(1); //loadding
                        }
                        else
                        {
                            display_stat_image(0); //no signal
                        }
                    }
                    else
                    {
                        update_video_image(); //resize
                    }
                    sizeChg2 = sizeChg1;
                }

                // A change in the request counter takes one snapshot. With a path set, a file is
                // saved on the UI thread, and whether snapshotcb3 is null decides whether the
                // timestamp string is passed. With no path, snapshotcb receives the raw frame. The
                // queued delegates capture video_raw_data and raw_size as variables, so they read
                // the values current when they run, not when they were queued.
                if (snapShotReq != oldSnapShotReq)
                {
                    oldSnapShotReq = snapShotReq;
                    if (print_msg >= 0)
                    {
                        Console.WriteLine("Core {0} snapshot request, snapshotpath = {1}", index, snapShotPath);
                    }
                    if (string.IsNullOrEmpty(snapShotPath) == false)
                    {
                        if (snapshotcb3 != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(delegate()
                            { 
                                save_snapshot_file(video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt);
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(new Action(delegate () { 
                                save_snapshot_file(m_caminfo.MyVideoTimeStampStr, video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt);
                            }));
                        }
                    }
                    else //return path
                    {
                        if (snapshotcb != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(delegate()
                            {
                                snapshotcb(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt); 
                            }));
                        }
                    }
                }
            } //end of thread
            // Cleanup after a stop: the running flag is cleared, the decoder is released, and the
            // codec and size are reset so the next run initializes again.
            videoThrRunning = 0;

            vDecoder.video_decoder_uninit(index);
            sinfo.video_codec = -1;
            sinfo.width = 0;
            sinfo.height = 0;
            if (print_msg >= 0)
            {
                Console.WriteLine("Core {0} VideoWorkerThread_Play_Test quit.", index);
            }
        }

        /// <summary>
        /// Normal-speed and reverse playback loop with the same frame, decoder, display,
        /// size-change and snapshot handling as the loop above, but without sync mode or fast-play
        /// frame skipping. The idle check and the size-change log test parser, while frames, frame
        /// info and the no-signal state come from client.
        /// </summary>
        private void VideoWorkerThread_Play_LocalFile()
        {
            int raw_size = 0;
            int stride;
            int bitsPerPixel = 16;
            int raw_data_size = 0;
            byte[] video_raw_data = null;

            int request = 0;
            int cmd = 0;
            int sleep;
            int wcmd = 0;
            int decode_error_ct = 0;

            int oldSnapShotReq;
            ReadMode rm;

            oldSnapShotReq = snapShotReq;

            // This loop logs only when print_msg is above 0, not at 0.
            if (print_msg > 0)
            {
                Console.WriteLine("Core {0} VideoWorkerThread_Play_LocalFile running.", index);
            }

            DateTime dt_old = DateTime.Now;

            VideoFrameInfo vframeinfo;

            int keyonly = 0;

            long lastSearchTime = 0;

            DateTime dt = DateTime.Now;

            rm = readMode;

            while (true)
            {
                videoThrRunning = 1;
                if (videoThrStop == 1) // user call stop
                {
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} VideoWorkerThread_Play_LocalFile called stop.", index);
                    }
                    videoThrStop = 0; //don't stop more time
                    break;
                }

                // Idles in 500 ms steps while the control is hidden or parser is null.
                if (m_isVisible == false || parser == null)
                {
                    Thread.Sleep(500);
                    continue;
                }

                // Speeds 0 and 1 use readMode. Every other speed reads key frames only.
                if (playSpeed <= 1 && playSpeed >= 0)
                {
                    rm = readMode;
                    if (playSyncMode == 1 && keyonly == 1)
                    {
                        rm = ReadMode.IFRAME;
                    }
                }
                else
                {
                    rm = ReadMode.IFRAME;
                }

                // Same return codes as above: -1024 shows status image 2, -1 or 0 means no frame,
                // and a positive value is the encoded byte count.
                request = client.get_video_frame(rm, video_enc_data);
                if (request == -1024)
                {
                    display_stat_image(2);
                    sleep = 100;
                    Thread.Sleep(sleep);
                }
                else if (request == -1 || request == 0) //session close or no frame
                {
                    // Outside sync mode, no signal waits 250 ms, no camera or a pause waits 50 ms,
                    // and a playing camera waits setupPanelStat ms.
                    if (client.is_no_signal() == true)
                    {
                        display_stat_image(0);
                        sleep = 250;
                    }
                    else if (sinfo.camid == -1 || playSpeed == 0)
                    {
                        sleep = 50;
                    }
                    else
                    {
                        sleep = setupPanelStat;
                    }

                    Thread.Sleep(sleep);
                }
                else if (request > 0)
                {
                    client.get_video_frame_info(out vframeinfo);

                    if (sinfo.video_codec != vframeinfo.codec || sinfo.width != vframeinfo.width || sinfo.height != vframeinfo.height)
                    {
                        // Same rebuild rule as above: only sizes from 1 to 3071 in both dimensions
                        // reinitialize the decoder and resize the output buffer.
                        if (vframeinfo.width > 0 && vframeinfo.height > 0 && vframeinfo.width < 3072 && vframeinfo.height < 3072) //skip frames with invalid size
                        {
                            if (sinfo.video_codec != -1) //this is a change, not a initial
                            {
                                vDecoder.video_decoder_uninit(index);
                            }
                            sinfo.video_codec = vframeinfo.codec;
                            sinfo.width = vframeinfo.width;
                            sinfo.height = vframeinfo.height;
                            if (sinfo.ofmt == (int)pix_fmt_index.MY_PIX_RGB24) //24bit
                            {
                                bitsPerPixel = 24;
                            }
                            else //16bit
                            {
                                bitsPerPixel = 16;
                            }
                            stride = (sinfo.width * bitsPerPixel + 7) / 8;
                            int frame_size = stride * sinfo.height;

                            vDecoder.video_decoder_init(index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt);
                            if (video_raw_data == null || raw_data_size != frame_size)
                            {
                                raw_data_size = frame_size;
                                    vDecoder.lib_mem_delete(video_raw_data);
                                    video_raw_data = new byte[raw_data_size];

                                if (print_msg > 0)
                                {
                                    Console.WriteLine("Core {0} create raw_data memory.", index);
                                }
                            }
                            if (print_msg > 0)
                            {
                                Console.WriteLine("Core {0} init decoder codec={1} width={2} height={3} ofmt={4} type={5}.",
                                    index, sinfo.video_codec, sinfo.width, sinfo.height, sinfo.ofmt, vframeinfo.type);
                            }
                        }
                    }

                    //alloc screen memeory
                    stride = (sinfo.width * bitsPerPixel + 7) / 8;

                    // raw_size starts at 0, so any frame not decoded here counts as a failure
                    // below.
                    raw_size = 0;
                    if (decodeMode != 0)
                    {
                        if (vframeinfo.type == 1) //i frame
                        {
                            keyonly = 0;
                        }
                        // This decode call takes no width or height. The last argument enables
                        // deinterlacing only above 288 lines.
                        if (do_deinterlace == 1 && sinfo.height > 288)
                        {
                            vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size, 1);
                        }
                        else
                        {
                            vDecoder.video_decoder_decode(index, video_enc_data, video_raw_data, request, out raw_size, 0);
                        }
                    }
                    else
                    {
                        // With decoding off, the error counter is reset on every frame, so it
                        // cannot force a decoder rebuild.
                        decode_error_ct = 0;
                    }

                    if (raw_size > 0)
                    {

                        // skipshow is never changed in this method, so every frame that decodes
                        // successfully is shown.
                        int skipshow = 0;

                        int interval_ms = 0;
                        // The first frame after videotime is reset starts the wall-clock reference
                        // and gets no wait.
                        if (sinfo.videotime == 0)
                        {
                            interval_ms = 0;
                            dt_old = DateTime.Now.AddSeconds(0);//init
                        }
                        else
                        {
                            //convert system time delay to frame interval delay
                            int delay_frame = (int)((DateTime.Now.Ticks - dt_old.Ticks) / 10000);
                            if (playSpeed < 0) delay_frame = -1 * delay_frame;

                            // The wait is the timestamp gap minus the elapsed wall time. In
                            // reverse, delay_frame is negated to match descending timestamps.
                            interval_ms = (int)(vframeinfo.frame_t - sinfo.videotime - delay_frame);
                            dt_old = DateTime.Now;

                            // Here the speed scaling applies only after the first frame. The
                            // reverse override below applies in both cases.
                            if (playSpeed != 0)
                            {
                                interval_ms = interval_ms / playSpeed;
                            }
                        }
                        if (playSpeed < 0)
                        {
                            // Reverse play uses a fixed pace: -1 gives 1000 ms and -2 gives 500
                            // ms.
                            interval_ms = -1000 / playSpeed;
                        }

                        if (print_msg > 0)
                        {
                            Console.WriteLine("Core {0} frame_interval {1} {2}:{3} cmd {4} {5}, searchtime {6} {7} countdown {8}", index,
                                                interval_ms, vframeinfo.frame_t, sinfo.videotime, cmd, playcmd, lastSearchTime, sinfo.searchTime64, wcmd);
                        }

                        // Gaps over 60 s are cut to 5 s, which also triggers the no-signal image
                        // below.
                        if (interval_ms > 60 * 1000) interval_ms = 5 * 1000;


                        if (interval_ms >= 5 * 1000) //too far ??? seek may happen
                        {
                            display_stat_image(0);
                        }

                        // The same shortcut after a command change: a gap over one second either
                        // way shows the frame immediately and clears wcmd.
                        if (wcmd == 1)
                        {
                            if (interval_ms > 1 * 1000 || interval_ms < -1 * 1000) // sudden cmd, display faster
                            {
                                dt = DateTime.Now.AddSeconds(-1);
                                wcmd = 0;
                            }
                            else
                            {
                                dt = DateTime.Now.AddTicks(interval_ms * 10000);
                            }
                        }
                        else
                        {
                            dt = DateTime.Now.AddTicks(interval_ms * TimeSpan.TicksPerMillisecond);
                        }

                        // Waits in slices capped by setupPanelStat instead of 25 ms. The same
                        // stop, visibility and command checks end the wait early.
                        while (true)
                        {
                            if (videoThrStop == 1) // user call stop
                            {
                                if (print_msg > 0)
                                {
                                    Console.WriteLine("Core {0} VideoWorkerThread_Play_LocalFile called stop.", index);
                                }
                                break;
                            }

                            if (m_isVisible == false || client == null)
                            {
                                break;
                            }

                            if (playcmd != cmd)
                            {
                                cmd = playcmd;
                                wcmd = 1;
                                break; //jump out to wait loop
                            }

                            int sleep_ms = (int)((DateTime.Now.Ticks - dt.Ticks) / TimeSpan.TicksPerMillisecond) * (-1);

                            if (sleep_ms > setupPanelStat) //don't sleep too long, or can't break in play_speed change and other situation
                            {
                                sleep_ms = setupPanelStat;
                            }

                            if (print_msg > 0)
                            {
                                Console.WriteLine("Core {0} sleep_ms {1} frame_interval {2}", index, sleep_ms, interval_ms);
                            }
                            if (sleep_ms <= 0)
                            {
                                break;
                            }
                            Thread.Sleep(sleep_ms);
                            continue;
                        }

                        if (skipshow == 0)
                        {
                            // videotime becomes the reference point for the next frame's interval.
                            sinfo.videotime = vframeinfo.frame_t;

                            // Same draw rule as above: every frame with DECODE_ON, otherwise only
                            // every decodeSpeedLevel-th frame gets flag 1.
                            if (decodeMode == (int)(decodeMode_index.DECODE_ON) || sinfo.dec_vframe_num % decodeSpeedLevel == 0)  // on or cnt
                            {
                                display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, stride,
                                        raw_size, video_raw_data, videoImage, videoBmp, 1);
                            }
                            else //cnt and this frame not show 
                            {
                                display_video_image(index, sinfo.width, sinfo.height, bitsPerPixel, stride,
                                        raw_size, video_raw_data, videoImage, videoBmp, 0);
                            }

                            // This loop reports play time whenever it has focus, with no SyncMode
                            // check.
                            if (isFocus == 1)
                            {
                                if (updateplaytimecb != null)
                                {
                                    updateplaytimecb(this, sinfo.videotime/1000); //SearchTime
                                }
                            }
                        }
                        sinfo.dec_vframe_num++;
                        decode_error_ct = 0;

                    }
                    else // raw_size <= 0 /decoded failed
                    {
                        // The 7th consecutive failure shifts video_codec, so the next frame
                        // reinitializes the decoder.
                        if (decode_error_ct++ > 5)
                        {
                            sinfo.video_codec++; //let codec differ and continue the re decode procedure
                            decode_error_ct = 0;
                        }
                    }
                }

                if (keepAspectRatonChg == 1)
                {
                    update_video_image();
                    keepAspectRatonChg = 0;
                }

                // Size-change handling as above. The log line tests parser for null but asks
                // client for the signal state.
                if (sizeChg1 != sizeChg2)
                {
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} sizeChg1 != sizeChg2 cam={1} is_no_signal={2}", index, sinfo.camid,
                            (parser == null) ? ("parser is null") : (client.is_no_signal() ? ("nosignal") : ("signal")));
                    }
                    if (sinfo.camid == -1)
                    {
                        display_stat_image(0); //no signal
                    }
                    else if (client != null && client.is_no_signal())
                    {
                        if (client.get_conn_stat() == ConnStat.OPENING || sinfo.conn_stat == -1)
                        {
                            display_stat_image(1); //loadding
                        }
                        else
                        {
                            display_stat_image(0); //no signal
                        }
                    }
                    else
                    {
                        update_video_image(); //resize
                    }
                    sizeChg2 = sizeChg1;
                }

                // The snapshot request is handled as above, except that with a path set it always
                // uses the variant that takes the timestamp string.
                if (snapShotReq != oldSnapShotReq)
                {
                    oldSnapShotReq = snapShotReq;
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} snapshot request, snapshotpath = {1}", index, snapShotPath);
                    }
                    if (string.IsNullOrEmpty(snapShotPath) == false)
                    {
                        this.Dispatcher.BeginInvoke(new Action(delegate () { 
                            save_snapshot_file(m_caminfo.MyVideoTimeStampStr, video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt);
                        }));
                    }
                    else
                    {
                        if (snapshotcb != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(delegate()
                            {
                                snapshotcb(sinfo.camid, sinfo.cname, m_caminfo.MyVideoTimeStampStr, video_raw_data, raw_size, sinfo.width, sinfo.height, sinfo.ofmt);
                            }));
                        }
                    }

                }
            } //end of thread
            // Resets decoder state so a later start rebuilds it from the first frame.
            videoThrRunning = 0;

            vDecoder.video_decoder_uninit(index);
            sinfo.video_codec = -1;
            sinfo.width = 0;
            sinfo.height = 0;
            if (print_msg > 0)
            {
                Console.WriteLine("Core {0} VideoWorkerThread_Play_LocalFile quit.", index);
            }
        }

        #endregion video functions

        #region audio functions

        /// <summary>
        /// Audio loop that copies frames from the client into the ring buffer audio_raw_data at
        /// audioWriteHead. It runs only while playAudio is nonzero and playSpeed is exactly 1, and
        /// otherwise idles in 500 ms steps. It does no decoding itself; it records the frame's
        /// timestamp, codec, sample rate and channels in sinfo.
        /// </summary>
        private void AudioDecoderThread_Raw()
        {
            int outSize;

            // 32 KiB scratch buffer that receives each audio frame before the copy into the ring.
            byte[] outBuf = new byte[1024 * 32];

            int raw_data_size = 0;

            if (print_msg > 0)
            {
                Console.WriteLine("Core {0} AudioDecoderThread_Raw running.", index);
            }

            while (true)
            {
                audioThrRunning = 1;

                // Consumes the stop request the same way the video loop does. With the 500 ms idle
                // below, a stop can take up to about half a second to be noticed.
                if (audioThrStop == 1) // user call stop
                {
                    if (print_msg > 0)
                    {
                        Console.WriteLine("Core {0} AudioDecoderThread_Raw called stop.", index);
                    }
                    audioThrStop = 0; //don't stop more time
                    break;
                }

                if (playAudio == 0 || playSpeed != 1)
                {
                    Thread.Sleep(500);
                    continue;
                }

                outSize = client.get_audio_frame(outBuf);

                if (outSize > 0)
                {
                    AudioFrameInfo audioframeinfo;

                    client.get_audio_frame_info(out audioframeinfo);

                    sinfo.audiotime = audioframeinfo.frame_t;
                    sinfo.audio_codec = audioframeinfo.codec;
                    sinfo.samplerate = audioframeinfo.sampling;
                    sinfo.channels = audioframeinfo.channels;

                    raw_data_size = outSize;

                    if (raw_data_size > 0)
                    {
                        // A write that would run past the end is split. Example: buffer 1000, head
                        // 900, 300 bytes: 100 bytes go to the end, 200 to the start, and the head
                        // ends at 200. A write that ends exactly at the end leaves the head equal
                        // to audioBufferSize, and the next write then goes entirely to the start.
                        if (audioWriteHead + raw_data_size > audioBufferSize)
                        {
                            int second = audioBufferSize - audioWriteHead;
                            Buffer.BlockCopy(outBuf, 0, audio_raw_data, audioWriteHead, second);

                            audioWriteHead = raw_data_size - second;
                            Buffer.BlockCopy(outBuf, second, audio_raw_data, 0, audioWriteHead);
                        }
                        else
                        {
                            Buffer.BlockCopy(outBuf, 0, audio_raw_data, audioWriteHead, raw_data_size);
                            // The head only moves forward here. Wrapping is handled only in the
                            // split branch above.
                            audioWriteHead = audioWriteHead + raw_data_size;
                        }
                    }

                    // Sleeps 100 ms after every frame whether or not data arrived, so at most
                    // about ten frames per second are taken.
                    Thread.Sleep(100);
                }
                else
                {
                    Thread.Sleep(100);
                }
            }

            // Marks audio as stopped and resets the codec to -1.
            audioThrRunning = 0;
            sinfo.audio_codec = -1;
            if (print_msg > 0)
            {
                Console.WriteLine("Core {0} AudioDecoderThread_Raw quit.", index);
            }
        }

        #endregion audio functions
    }
}
