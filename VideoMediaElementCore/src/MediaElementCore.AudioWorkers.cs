/*
 * Feeds audio from the client into a shared byte ring buffer, plays it back, polls stream status,
 * and switches or stops the stream's worker threads. A decoder thread (AudioDecoderThread or
 * AudioDecoderThread_Mixed) pulls encoded frames from client, writes them into audio_raw_data and
 * advances audioWriteHead. A player path advances audioReadHead behind it, so both sides share
 * audioBufferSize; that path is either the Filler callback of AudioPlayerThread or
 * AudioPlayerThread_waveout. Each worker loop uses the same handshake: it sets its Running flag to
 * 1 on every pass, and when its Stop flag is 1 it clears that flag, leaves the loop and sets
 * Running to 0. The public set_source, change_source, play, stop and quit calls go to the
 * underscore-prefixed methods, or, when new_imple is set, to m_StreamAttr and the
 * StartMainThread/StopMainThread pair.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using NAudio.Wave;


namespace VideoMediaElementCore
{
    /// <summary>
    /// MediaElementCore.xaml 的互動邏輯
    /// </summary>
    
    public sealed partial class MediaElementCore : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Decoding loop for the audio path. Every 100 ms it takes at most one encoded frame from
        /// client, decodes it with aDecoder and appends the PCM result to the ring buffer. While
        /// playAudio is 0 or playSpeed is not 1 it idles in 500 ms steps, so audio is only produced
        /// at normal speed.
        /// </summary>
        void AudioDecoderThread()
        {
            aDecoder = new DecoderLib();
            aDecoder.decoder_global_init(513);
            int outlen = 0;
            // Output buffer for one decoded frame; outlen reports how many of its bytes were
            // filled.
            byte[] raw = new byte[4096];
            int enc_bytes = 0;

            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioDecoderThread running.", this.index);

            while (true)
            {
                // Reasserted on every pass; it drops back to 0 only after the loop has been left.
                audioThrRunning = 1;
                if (audioThrStop == 1)
                {
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} AudioDecoderThread called stop.", this.index);
                    // The stop request is cleared before leaving, so the same flag starts at 0 for
                    // the next run of the thread.
                    audioThrStop = 0;
                    break;
                }

                if (playAudio == 0 || playSpeed != 1)
                {
                    Thread.Sleep(500);
                    continue;
                }

                // Fills audio_enc_data with the next encoded frame; a result of 0 or less means
                // nothing was ready, and the pass just sleeps.
                enc_bytes = client.get_audio_frame(audio_enc_data);

                if (enc_bytes > 0)
                {
                    AudioFrameInfo ai;
                    client.get_audio_frame_info(out ai);
                    // The frame's timestamp is recorded even if decoding later yields no output.
                    sinfo.audiotime = ai.frame_t;

                    // Any change in codec, sample rate or channel count rebuilds the decoder, so a
                    // stream that switches format is decoded with matching settings.
                    if (sinfo.audio_codec != ai.codec ||
                        sinfo.samplerate != ai.sampling ||
                        sinfo.channels != ai.channels)
                    {
                        // -1 marks that no decoder is set up, which is the value written on exit
                        // below, so uninit is skipped in that case.
                        if (sinfo.audio_codec != -1)
                            aDecoder.audio_decoder_uninit(this.index);

                        sinfo.audio_codec = ai.codec;
                        sinfo.samplerate = ai.sampling;
                        sinfo.channels = ai.channels;
                        aDecoder.audio_decoder_init(this.index, sinfo.audio_codec, sinfo.channels);

                        if (print_msg > 0)
                            Console.WriteLine("Core {0} init decoder codec={1} sampling={2} channel={3}",
                                              this.index, sinfo.audio_codec, sinfo.samplerate, sinfo.channels);
                    }

                    outlen = 0;
                    // outlen is reset just before the call, so a decode that writes nothing leaves
                    // it at 0 and nothing is buffered.
                    aDecoder.audio_decoder_decode(this.index, audio_enc_data, raw, enc_bytes, out outlen, 1);

                    if (outlen > 0)
                    {
                        // Wrap-around write: the part that fits before audioBufferSize goes to the
                        // end and the rest goes to the start. With audioBufferSize 10000,
                        // audioWriteHead 8000 and outlen 4096, sz is 2000. Those bytes land at
                        // 8000..9999, the remaining 2096 land at 0..2095, and audioWriteHead
                        // becomes 2096.
                        if (audioWriteHead + outlen > audioBufferSize)
                        {
                            int sz = audioBufferSize - audioWriteHead;
                            Buffer.BlockCopy(raw, 0, audio_raw_data, audioWriteHead, sz);
                            audioWriteHead = outlen - sz;
                            Buffer.BlockCopy(raw, sz, audio_raw_data, 0, audioWriteHead);
                        }
                        else
                        {
                            Buffer.BlockCopy(raw, 0, audio_raw_data, audioWriteHead, outlen);
                            // A frame that ends exactly at audioBufferSize leaves the head equal
                            // to audioBufferSize. The next frame then takes the wrap branch with
                            // sz 0 and restarts at offset 0.
                            audioWriteHead += outlen;
                        }
                    }
                }

                Thread.Sleep(100);
            }

            // Teardown runs on this thread after the loop. Releasing the decoder and resetting
            // audio_codec to -1 makes the first frame of the next run differ, so it initialises a
            // fresh decoder.
            audioThrRunning = 0;

            aDecoder.audio_decoder_uninit(this.index);
            sinfo.audio_codec = -1;

            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioDecoderThread quit.", this.index);
        }

        /// <summary>
        /// Variant of the decoder loop with two additions. It accepts codec value 4, whose bytes
        /// are buffered as received rather than decoded, and for remote files it restarts the ring
        /// buffer after a seek. It polls every 5 ms instead of 100 ms and uses an 8192-byte output
        /// buffer.
        /// </summary>
        void AudioDecoderThread_Mixed()
        {
            aDecoder = new DecoderLib();
            aDecoder.decoder_global_init(513);
            int outlen = 0;
            // Last seek time that was acted on; it is compared with sinfo.searchTime64 to detect a
            // new seek.
            long old_searchTime64 = 0;
            byte[] raw = new byte[8192];
            int enc_bytes = 0;

            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioDecoderThread_Mixed running.", this.index);

            while (true)
            {
                audioThrRunning = 1;
                if (audioThrStop == 1)
                {
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} AudioDecoderThread_Mixed called stop.", this.index);
                    audioThrStop = 0;
                    break;
                }

                if (playAudio == 0 || playSpeed != 1)
                {
                    Thread.Sleep(500);
                    continue;
                }

                enc_bytes = client.get_audio_frame(audio_enc_data);
                if (enc_bytes > 0)
                {
                    AudioFrameInfo ai;
                    client.get_audio_frame_info(out ai);
                    sinfo.audiotime = ai.frame_t;

                    if (sinfo.audio_codec != ai.codec ||
                        sinfo.samplerate != ai.sampling ||
                        sinfo.channels != ai.channels)
                    {
                        if (sinfo.audio_codec != -1)
                            aDecoder.audio_decoder_uninit(this.index);

                        sinfo.audio_codec = ai.codec;
                        sinfo.samplerate = ai.sampling;
                        sinfo.channels = ai.channels;
                        // Only codec values 0 to 3 get a decoder, and the library is given the
                        // value plus one, so codec 0 is initialised as 1. Other values leave no
                        // decoder, and their frames produce output only when the value is 4.
                        if (sinfo.audio_codec >= 0 && sinfo.audio_codec < 4)
                            aDecoder.audio_decoder_init(this.index, sinfo.audio_codec + 1, sinfo.channels);

                        if (print_msg > 0)
                            Console.WriteLine("Core {0} init audio decoder codec={1} sampling={2} channel={3}",
                                              this.index, sinfo.audio_codec, sinfo.samplerate, sinfo.channels);
                    }

                    outlen = 0;
                    // Value 4 bypasses the decoder: outlen takes the encoded length, so the
                    // encoded frame itself is what gets buffered.
                    if (sinfo.audio_codec == 4)
                    {
                        sinfo.audiotime = ai.frame_t;
                        sinfo.audio_codec = ai.codec;
                        sinfo.samplerate = ai.sampling;
                        sinfo.channels = ai.channels;
                        outlen = enc_bytes;
                    }
                    else if (sinfo.audio_codec >= 0 && sinfo.audio_codec < 4)
                        aDecoder.audio_decoder_decode(this.index, audio_enc_data, raw, enc_bytes, out outlen, 1);

                    // Unlike the start and stop messages, this one is printed for every frame
                    // while print_msg is positive.
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} audio decode {1} return {2} {3} {4}",
                                          this.index, enc_bytes, outlen, sinfo.audio_codec, ai.codec);

                    if (outlen > 0)
                    {
                        // For remote files, a changed searchTime64 means a seek. Frames are
                        // discarded through continue until client.SeekAckedA reads 1. The flag is
                        // then consumed, the new time remembered and both heads reset to 0, so
                        // playback restarts with data received after the acknowledgement.
                        if (this.srcType == SourceType.REMOTE_FILE)
                        {
                            if (old_searchTime64 != sinfo.searchTime64)
                            {
                                if (client.SeekAckedA != 1)
                                    continue;

                                client.SeekAckedA = 0;
                                old_searchTime64 = sinfo.searchTime64;
                                audioReadHead = audioWriteHead = 0;
                            }
                        }

                        if (audioWriteHead + outlen > audioBufferSize)
                        {
                            int sz = audioBufferSize - audioWriteHead;

                            // The source array follows the path chosen above: audio_enc_data for
                            // value 4, raw for decoded output. The wrap arithmetic matches
                            // AudioDecoderThread.
                            if (sinfo.audio_codec == 4)
                            {
                                Buffer.BlockCopy(audio_enc_data, 0, audio_raw_data, audioWriteHead, sz);
                                audioWriteHead = outlen - sz;
                                Buffer.BlockCopy(audio_enc_data, sz, audio_raw_data, 0, audioWriteHead);
                            }
                            else
                            {
                                Buffer.BlockCopy(raw, 0, audio_raw_data, audioWriteHead, sz);
                                audioWriteHead = outlen - sz;
                                Buffer.BlockCopy(raw, sz, audio_raw_data, 0, audioWriteHead);
                            }
                        }
                        else
                        {
                            if (sinfo.audio_codec == 4)
                            {
                                Buffer.BlockCopy(audio_enc_data, 0, audio_raw_data, audioWriteHead, outlen);
                            }
                            else
                            {
                                Buffer.BlockCopy(raw, 0, audio_raw_data, audioWriteHead, outlen);
                            }
                            audioWriteHead += outlen;
                        }
                    }
                }

                Thread.Sleep(5);
            }

            // Same teardown as AudioDecoderThread: the decoder for this index is released and
            // audio_codec is reset to -1.
            audioThrRunning = 0;

            aDecoder.audio_decoder_uninit(this.index);
            sinfo.audio_codec = -1;

            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioDecoderThread_Mixed quit.", this.index);
        }

   
        /// <summary>
        /// Callback given to PCMWaveOut. It copies size bytes from the ring buffer into the native
        /// buffer at data, or zeros when not enough audio is buffered, and always returns size.
        /// Only audioReadHead is changed here; the decoder threads own audioWriteHead.
        /// </summary>
        int Filler(IntPtr data, int size)
        {
            byte[] buf = new byte[size];
            int bok = 0;

            // Unwrapped case, where the data lies between the heads. The test is strictly greater:
            // with audioReadHead 0 and size 4096, a write head of 4096 is not enough but 4097 is.
            // After the read, the read head is therefore still behind the write head.
            if (audioWriteHead >= audioReadHead)
            {
                if (audioWriteHead - audioReadHead > size)
                {
                    Buffer.BlockCopy(audio_raw_data, audioReadHead, buf, 0, size);
                    audioReadHead += size;
                    bok = 1;
                }
            }
            else
            {
                // Wrapped case: data runs from audioReadHead to the end of the buffer, then from 0
                // to audioWriteHead. If size fits before the end, it is copied in one piece.
                if (audioReadHead + size < audioBufferSize)
                {
                    Buffer.BlockCopy(audio_raw_data, audioReadHead, buf, 0, size);
                    audioReadHead += size;
                    bok = 1;
                }
                else
                {
                    // Otherwise the read is split into sz bytes from the tail and size - sz bytes
                    // from the start, but only if that second part stays below the write head.
                    // With audioBufferSize 10000, audioReadHead 8000, size 4096 and audioWriteHead
                    // 3000, sz is 2000 and 2096 < 3000, so the read head ends at 2096.
                    int sz = audioBufferSize - audioReadHead;
                    if (size - sz < audioWriteHead)
                    {
                        Buffer.BlockCopy(audio_raw_data, audioReadHead, buf, 0, sz);
                        audioReadHead = size - sz;
                        Buffer.BlockCopy(audio_raw_data, 0, buf, sz, audioReadHead);
                        bok = 1;
                    }
                }
            }

            // When no branch could read, nothing is consumed and the player gets zero bytes, which
            // is silence, while the read head waits for more data.
            if (bok == 0)
            {
                for (int i = 0; i < buf.Length; i++)
                    buf[i] = 0;
            }

            // Copies the managed bytes into the native buffer supplied by the player.
            System.Runtime.InteropServices.Marshal.Copy(buf, 0, data, size);

            return size;
        }

        /// <summary>
        /// Playback through PCMWaveOut, which pulls its data from Filler. Every 100 ms this thread
        /// only creates the player and moves it between playing, paused and stopped. The wave
        /// format uses the fixed arguments 8000 and 1 rather than values from sinfo.
        /// </summary>
        void AudioPlayerThread()
        {
            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioPlayerThread running.", this.index);

            int frames = 4096;

            PCMWaveOut audioPlayer = null;
            PCMWaveFormat waveFormat = new PCMWaveFormat(8000, 1);

            // audioPlayBuffer is shared with AudioPlayerThread_waveout and is allocated by
            // whichever of them starts first; this method does nothing else with it.
            if (audioPlayBuffer == null)
                audioPlayBuffer = new byte[frames];

            while (true)
            {
                audioPlayThrRunning = 1;
                if (audioPlayThrStop == 1)
                {
                    if (print_msg >= 0)
                        Console.WriteLine("Core {0} AudioPlayerThread called stop.", this.index);
                    if (audioPlayer != null && audioPlayer.PlaybackState != PlaybackState.Stopped)
                        audioPlayer.Stop();
                    audioPlayThrStop = 0;
                    break;
                }

                // While audio is off or speed is not normal, an existing player is paused rather
                // than disposed, so it resumes later without being rebuilt.
                if (playAudio == 0 || playSpeed != 1)
                {
                    if (audioPlayer != null && audioPlayer.PlaybackState != PlaybackState.Paused)
                    {
                        Console.WriteLine("Core {0} AudioPlayerThread pause.", this.index);
                        audioPlayer.Pause();
                    }

                    Thread.Sleep(500);
                    continue;
                }

                // The player is created on the first pass with audio enabled. If construction
                // throws, it stays null and is tried again on the next pass. PCMWaveOut receives
                // -1, the format, frames, 3 and the Filler callback.
                if (audioPlayer == null)
                {
                    try
                    {
                        audioPlayer = new PCMWaveOut(-1, waveFormat, frames, 3, new PCMBufferFillEventHandler(Filler));
                    }
                    catch (Exception e)
                    {
                        audioPlayer = null;
                        Console.WriteLine("Core {0} AudioPlayerThread exception {1}", this.index, e.Message);
                    }
                }

                if (audioPlayer != null)
                {
                    // A Stopped player is started and a Paused one is resumed; one that is already
                    // playing is left alone.
                    if (audioPlayer.PlaybackState == PlaybackState.Stopped)
                    {
                        Console.WriteLine("Core {0} AudioPlayerThread play.", this.index);
                        audioPlayer.Play();
                    }
                    else if (audioPlayer.PlaybackState == PlaybackState.Paused)
                    {
                        audioPlayer.Resume();
                        Console.WriteLine("Core {0} AudioPlayerThread resume.", this.index);
                    }
                }

                Thread.Sleep(100);
            }

            audioPlayThrRunning = 0;

            // The stop branch only stops the player; disposal happens here, on this thread, after
            // a 2 s delay.
            Thread.Sleep(2000);
            if (audioPlayer != null)
            {
                if (print_msg > 0)
                    Console.WriteLine("Core {0} AudioPlayerThread dispose before", this.index);

                audioPlayer.Dispose();
                if (print_msg > 0)
                    Console.WriteLine("Core {0} AudioPlayerThread dispose after", this.index);
            }

            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioPlayerThread quit.", this.index);
        }

        /// <summary>
        /// Push-style playback: this thread takes 4096-byte blocks from the ring buffer itself and
        /// hands each to RTAudio.Play_Test. When not enough data is buffered, nothing is played and
        /// no silence is produced; the pass just sleeps 100 ms.
        /// </summary>
        void AudioPlayerThread_waveout()
        {
            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioPlayerThread running.", this.index);

            int sz;
            int bok = 0;
            int frames = 4096;

            RTAudio audioPlayer = null;

            if (audioPlayBuffer == null)
                audioPlayBuffer = new byte[frames];

            while (true)
            {
                audioPlayThrRunning = 1;
                if (audioPlayThrStop == 1)
                {
                    if (print_msg > 0)
                        Console.WriteLine("Core {0} AudioPlayerThread called stop.", this.index);
                    audioPlayThrStop = 0;
                    break;
                }

                if (playAudio == 0 || playSpeed != 1)
                {
                    Thread.Sleep(500);
                    continue;
                }

                bok = 0;

                // Same read arithmetic as in Filler, reading into audioPlayBuffer with frames as
                // the block size.
                if (audioWriteHead >= audioReadHead)
                {
                    if (audioWriteHead - audioReadHead > frames)
                    {
                        Buffer.BlockCopy(audio_raw_data, audioReadHead, audioPlayBuffer, 0, frames);
                        audioReadHead += frames;
                        bok = 1;
                    }
                }
                else
                {
                    if (audioReadHead + frames < audioBufferSize)
                    {
                        Buffer.BlockCopy(audio_raw_data, audioReadHead, audioPlayBuffer, 0, frames);
                        audioReadHead += frames;
                        bok = 1;
                    }
                    else
                    {
                        sz = audioBufferSize - audioReadHead;
                        if (frames - sz < audioWriteHead)
                        {
                            Buffer.BlockCopy(audio_raw_data, audioReadHead, audioPlayBuffer, 0, sz);
                            audioReadHead = frames - sz;
                            Buffer.BlockCopy(audio_raw_data, 0, audioPlayBuffer, sz, audioReadHead);
                            bok = 1;
                        }
                    }
                }

                if (bok > 0)
                {
                    // The player is built only after a block was read, and the decoder threads set
                    // sinfo's rate and channels before writing any data, so both hold stream
                    // values here. The sample size is fixed at 16 bits.
                    if (audioPlayer == null)
                    {
                        WaveFormat waveFormat = new WaveFormat(sinfo.samplerate, 16, sinfo.channels);

                        try
                        {
                            // A failed construction is swallowed and tried again with the next
                            // block that is ready.
                            audioPlayer = new RTAudio(-1, waveFormat, frames, 30);
                        }
                        catch (Exception)
                        {
                            audioPlayer = null;
                        }
                    }

                    if (audioPlayer != null)
                    {
                        if (print_msg >= 0)
                            Console.WriteLine("Core {0} play audio", this.index);
                        audioPlayer.Play_Test(audioPlayBuffer, frames);
                    }
                }

                Thread.Sleep(100);
            }

            audioPlayThrRunning = 0;

            Thread.Sleep(2000);
            if (audioPlayer != null)
            {
                if (print_msg > 0)
                    Console.WriteLine("Core {0} AudioPlayerThread dispose before", this.index);
                audioPlayer.Dispose();
                if (print_msg > 0)
                    Console.WriteLine("Core {0} AudioPlayerThread dispose after", this.index);
            }

            if (print_msg > 0)
                Console.WriteLine("Core {0} AudioPlayerThread quit.", this.index);
        }

        /// <summary>
        /// Polls stream status once a second, after a 500 ms start delay, and copies bitrate, frame
        /// rate and record state into m_caminfo. UI changes are posted through
        /// Dispatcher.BeginInvoke because this loop runs off the UI thread.
        /// </summary>
        void UpdateWorkerThread()
        {
            Thread.Sleep(500);

            if (print_msg > 0)
                Console.WriteLine("Core {0} UpdateWorkerThread running.", this.index);

            // Starting at -2 ensures the first pass with camid -1 posts the inactive-panel update.
            int oldid = -2;

            while (true)
            {
                updateThrRunning = 1;
                if (updateThrStop == 1)
                {
                    updateThrStop = 0;
                    break;
                }

                // With camid -1, client is not polled, and the inactive panel is posted only once
                // per change into that state.
                if (this.sinfo.camid == -1)
                {
                    if (sinfo.camid != oldid)
                    {
                        oldid = sinfo.camid;
                        this.Dispatcher.BeginInvoke(new
                                                      UpdateCallBack(update_panel_inact),
                                                     new object[] { statDpStat });

                    }
                    Thread.Sleep(1000);
                    continue;
                }

                if (client != null)
                {
                    // A single call fills every status field of sinfo.
                    client.get_stream_info(out this.sinfo.bps, out this.sinfo.fps, out this.sinfo.conn_stat, out this.sinfo.rec_stat, out this.sinfo.mot_stat, out this.sinfo.din_stat, out this.sinfo.cname);
                    
                    m_caminfo.MyBps = this.sinfo.bps;
                    m_caminfo.MyFps = this.sinfo.fps;

                    m_caminfo.MyRecordStat = this.sinfo.rec_stat;

                    // Motion state is only used for live sources. A change is applied on the UI
                    // thread: focus level 2 when motion is 1, otherwise 1 or 0 depending on
                    // isFocus. Then almstylecb, if set, receives the new state.
                    if (srcType == SourceType.REMOTE_LIVE)
                    {
                        if (m_caminfo.MyMotionStat != sinfo.mot_stat)
                        {
                            m_caminfo.MyMotionStat = sinfo.mot_stat;

                            this.Dispatcher.BeginInvoke(new Action( () =>
                            {
                                if (m_caminfo.MyMotionStat == 1)
                                    set_focus(2);
                                else
                                {
                                    if (isFocus == 1)
                                        set_focus(1);
                                    else
                                        set_focus(0);
                                }

                                if (this.almstylecb != null)
                                    this.almstylecb(this, this.m_caminfo.MyMotionStat);
                            }));
                        }
                    }
                   
                    // The stream's own name is shown only when extraInfo is null or empty.
                    if (string.IsNullOrEmpty(extraInfo))
                        this.m_caminfo.MyName = this.sinfo.cname;
                 }

                Thread.Sleep(1000);
            }

            updateThrRunning = 0;

            if (print_msg > 0)
                Console.WriteLine("Core {0} UpdateWorkerThread quit.", this.index);
        }

        /// <summary>
        /// Tracks the visibility of the video element. Except for remote file sources, it passes 1
        /// when visible and 0 when hidden to client.play_pause_transition.
        /// </summary>
        void cv_video_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.m_isVisible = Convert.ToBoolean(e.NewValue);
            if (client != null && this.srcType != SourceType.REMOTE_FILE) {
                client.play_pause_transition(this.m_isVisible ? 1 : 0);
            }
        }

        #region tmp->used common update-tag-string := parameter from property
        /// <summary>
        /// Keeps the tag overlay sized to the control. Its width is the control width minus 10, and
        /// its height is tagLineNumber times MyHeight / tagHeightDiv, divided first in integers. A
        /// 480-pixel-high control with tagHeightDiv 20 and tagLineNumber 3 gives 24 * 3 = 72. Both
        /// elements sit 10 pixels from the top left.
        /// </summary>
        void CoreRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (print_msg > 0)
                Console.WriteLine("CoreRoot Sizechanged {0}x{1} {2}x{3}", 
                                  this.CoreRoot.ActualWidth, this.CoreRoot.ActualHeight, 
                                  MyWidth, MyHeight);
            MyWidth = (int)this.CoreRoot.ActualWidth;
            MyHeight = (int)this.CoreRoot.ActualHeight;

            int tw = MyWidth - 10;
            int th = (MyHeight / tagHeightDiv) * tagLineNumber;
            tagBgBorder.Width = tw;
            tagBgBorder.Height = th;
            tagSTBlock.Width = tw;
            tagSTBlock.Height = th;
            Canvas.SetLeft(tagBgBorder, 10);
            Canvas.SetTop(tagBgBorder, 10);
            Canvas.SetLeft(tagSTBlock, 10);
            Canvas.SetTop(tagSTBlock, 10);
        }

        void CheckTagWorkerThread()
        {            
        }
        #endregion

        /// <summary>
        /// With new_imple set, this behaves exactly like change_source.
        /// </summary>
        public void set_source(int type, string ip, int port, int camid,
                               byte audio, byte use_2nd_stream, byte drop_frame)
        {
            if (!this.new_imple)
            {
                _set_source(type, ip, port, camid, audio, use_2nd_stream, drop_frame);
            }
            else
            {
                this.change_source(type, ip, port, camid, audio, use_2nd_stream, drop_frame);
            }
        }

        /// <summary>
        /// With new_imple set, this method only stops the threads of a previous source type and
        /// rewrites m_StreamAttr; it starts no thread itself.
        /// </summary>
        public void change_source(int type, string ip, int port, int camid,
                                  byte audio, byte use_2nd_stream, byte drop_frame)
        {
            if (!this.new_imple)
            {
                _change_source(type, ip, port, camid, audio, use_2nd_stream, drop_frame);
            }
            else
            {
                if (print_msg > 0)
                    Console.WriteLine(string.Format("Core {0} change_source type={1} ip={2} port={3} camid={4} audio={5} use_2nd_stream={6} drop={7}",
                                                    this.index, type, ip, port, camid, audio, use_2nd_stream, drop_frame)
                    );



                // When the type changes, the old type's threads are stopped on a background
                // thread, because StopMainThread can wait about 5 s and then joins threads.
                // oldType is captured first because m_StreamAttr.Type is overwritten below.
                if ((int)m_StreamAttr.Type != type) {
                    SourceType oldType = m_StreamAttr.Type;
                    new Thread(() => { StopMainThread(oldType); }) { IsBackground = true }.Start();
                }
               
                // Properties of the previous stream are cleared before the new address is written.
                ResetStream(m_StreamAttr);

                m_StreamAttr.Type = (SourceType)type;
                m_StreamAttr.Addr = ip;
                m_StreamAttr.Port = port;
                // Any negative camid is normalised to -1.
                if (camid < 0)
                    m_StreamAttr.Camera = -1;
                else
                    m_StreamAttr.Camera = camid;
                m_StreamAttr.Audio = audio;
                // Only the value 1 selects the second stream; any other byte gives 0.
                m_StreamAttr.StreamSelection = (use_2nd_stream == 1) ? 1 : 0;
                m_StreamAttr.DropFrame = drop_frame;
                // Incremented on every call, even when all values are unchanged.
                m_StreamAttr.ConfigChanged++;

                // The status image comes from sinfo.camid: 0 when it is negative, 1 otherwise.
                if (sinfo.camid < 0)
                    this.display_stat_image(0);
                else
                    this.display_stat_image(1);
            }
        }

        public void play() {
            if (!this.new_imple) {
                _play();
            } else {
                // StartMainThread only starts threads for live sources; for other types this call
                // does nothing.
                this.StartMainThread(m_StreamAttr.Type);
            }
        }

        public void stop() {
            if (!this.new_imple) {
                _stop();
            } else {
                    // Both source types are stopped in parallel on background threads, so the call
                    // returns at once and each stop waits up to about 5 s on its own.
                    new Thread(() => { StopMainThread(SourceType.REMOTE_LIVE); }) { IsBackground = true }.Start();
                    new Thread(() => { StopMainThread(SourceType.REMOTE_FILE); }) { IsBackground = true }.Start();
            }
        }

        public void quit() {
            if (!this.new_imple) {
                _quit();
            } else {
                // Setting m_appQuit first makes the wait loops in StopMainThread exit after one
                // check instead of waiting out the deadline.
                m_appQuit = true;
                this.stop();
            }
        }

        /// <summary>
        /// Puts the attributes back to unknown values (-1 for codecs, size and channels; 0 for
        /// rates, times and counters; empty strings) and also drops the last bitmap and the
        /// displayed camera name.
        /// </summary>
        private void ResetStream(StreamAttr attr) {
            attr.VCodec = -1;
            attr.Width = -1;
            attr.Height = -1;
            attr.OutFmt = 0;
            attr.ACodec = -1;
            attr.Channels = -1;
            attr.SampleRate = 0;
            attr.Name = String.Empty;
            attr.VideoTimeStr = String.Empty;
            attr.VideoTime = 0;
            attr.Fps = 0.0f;
            attr.Bps = 0.0f;
            attr.VFrameNum = 0;
            attr.DecVFrameNum = 0;

            this.videoBmp = null;
            this.m_caminfo.MyName = String.Empty;

            Console.WriteLine(String.Format("Core {0} reset_stream", this.index));
        }      

        private void StartMainThread(SourceType type) {
            if (type == SourceType.REMOTE_LIVE) {
                // Each thread is created only when its status is not 1, so a repeated play while
                // the status is 1 does not start a second one.
                if (m_ThrRecvLiveStat != 1) {
                    m_ThrRecvLive = new Thread(MainThreadRecvLive);
                    m_ThrRecvLive.IsBackground = true;
                    m_ThrRecvLive.Start();
                }
                if (m_ThrDecLiveStat != 1) {
                    m_ThrDecLive = new Thread(MainThreadDecodeLive);
                    m_ThrDecLive.IsBackground = true;
                    m_ThrDecLive.Start();
                }
            }

        }

        private void StopMainThread(SourceType type) {
            // Deadline 5 s from now for the cooperative part of the stop.
            DateTime t0 = DateTime.Now.AddSeconds( 5.0 );
            
            if (type == SourceType.REMOTE_LIVE) {
                Thread recvThr = m_ThrRecvLive;
                Thread decThr = m_ThrDecLive;
                Thread renderThr = m_ThrRenderLive;
                Thread tagThr = m_ThrTagLive;
                // Each thread whose status is not 0 is asked to stop by setting the status to -1.
                if (m_ThrRecvLiveStat != 0)
                    m_ThrRecvLiveStat = -1;
           
                if (m_ThrDecLiveStat != 0)
                    m_ThrDecLiveStat = -1;
                
                if (m_ThrRenderLiveStat != 0)
                    m_ThrRenderLiveStat = -1;
                
                if (m_ThrTagLiveStat != 0)
                    m_ThrTagLiveStat = -1;
                
                // Waits in 500 ms steps until the receive, decode and render threads report 0, or
                // the deadline passes; the tag thread is not waited for. As a do-while it always
                // checks once, and m_appQuit ends the wait after that check.
                do {
                    if ( m_ThrRecvLiveStat == 0 && 
                         m_ThrDecLiveStat == 0 && 
                         m_ThrRenderLiveStat == 0 )
                        break;
                    if (DateTime.Now.Ticks - t0.Ticks > 0)
                        break;
                    Thread.Sleep(500);
                } while (!m_appQuit);

                // Whatever the wait outcome, each thread is then aborted and joined. A field is
                // cleared only if it still holds the same thread, so a thread started meanwhile by
                // StartMainThread is kept.
                if (recvThr != null) {
                    recvThr.Abort();
                    recvThr.Join();
                    if (m_ThrRecvLive == recvThr)
                        m_ThrRecvLive = null;
                }
                if (decThr != null) {
                    decThr.Abort();
                    decThr.Join();
                    if (m_ThrDecLive == decThr)
                        m_ThrDecLive = null;
                }
                if (renderThr != null) {
                    renderThr.Abort();
                    renderThr.Join();
                    if (m_ThrRenderLive == renderThr)
                        m_ThrRenderLive = null;
                }
                if( tagThr != null ) {
                     tagThr.Abort();
                     tagThr.Join();
                      if (m_ThrTagLive == tagThr)
                          m_ThrTagLive = null;

                      // These are UI elements, so they are updated through the Dispatcher.
                      // Callers in this file invoke StopMainThread on background threads.
                      this.Dispatcher.BeginInvoke(new Action(() =>
                      {
                          tagSTBlock.Text = String.Empty;
                          tagBgBorder.Visibility = System.Windows.Visibility.Hidden;
                          tagSTBlock.Visibility = System.Windows.Visibility.Hidden;
                      }));
                      }

            } else if (type == SourceType.REMOTE_FILE) {
                // File playback uses one thread with the same sequence: request stop, wait up to
                // the deadline, then abort and join.
                if (m_MainPlayThrStat != 0)
                    m_MainPlayThrStat = -1;
                
                do {
                    if (m_MainPlayThrStat == 0)
                        break;
                    if (DateTime.Now.Ticks - t0.Ticks > 0)
                        break;
                    Thread.Sleep(500);
                } while (!m_appQuit);

                if( m_MainPlayThr != null ) {
                    m_MainPlayThr.Abort();
                     m_MainPlayThr.Join();
                      m_MainPlayThr = null;
                      }
            }
        }
    }
}
