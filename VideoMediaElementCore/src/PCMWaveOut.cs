using System;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace VideoMediaElementCore
{
    /// <summary>
    /// Fills size bytes of PCM at data; returns the bytes written.
    /// </summary>
    public delegate int PCMBufferFillEventHandler(IntPtr data, int size);

    /// <summary>
    /// 16-bit PCM format of the given rate and channel count.
    /// </summary>
    public class PCMWaveFormat : WaveFormat
    {
        public PCMWaveFormat(int rate, int channels) : base(rate, 16, channels)
        {
        }
    }

    /// <summary>
    /// Pull player on the winmm wave-out device: bufferCount buffers of bufferSize bytes, each
    /// filled by the callback when the device wants it.
    /// </summary>
    public class PCMWaveOut : IDisposable
    {
        WaveOutEvent waveOut;

        public PCMWaveOut(int device, WaveFormat format, int bufferSize, int bufferCount, PCMBufferFillEventHandler fill)
        {
            waveOut = new WaveOutEvent();
            waveOut.DeviceNumber = device;
            waveOut.NumberOfBuffers = bufferCount;
            waveOut.DesiredLatency = (int)((long)bufferSize * bufferCount * 1000 / format.AverageBytesPerSecond);
            waveOut.Init(new FillProvider(format, fill));
        }

        public PlaybackState PlaybackState
        {
            get { return waveOut.PlaybackState; }
        }

        public void Play() { waveOut.Play(); }
        public void Pause() { waveOut.Pause(); }
        public void Resume() { waveOut.Play(); }
        public void Stop() { waveOut.Stop(); }

        public void Dispose()
        {
            waveOut.Dispose();
        }

        class FillProvider : IWaveProvider
        {
            WaveFormat format;
            PCMBufferFillEventHandler fill;

            public FillProvider(WaveFormat format, PCMBufferFillEventHandler fill)
            {
                this.format = format;
                this.fill = fill;
            }

            public WaveFormat WaveFormat
            {
                get { return format; }
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                GCHandle h = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    return fill(h.AddrOfPinnedObject() + offset, count);
                }
                finally
                {
                    h.Free();
                }
            }
        }
    }

    /// <summary>
    /// Push player on the wave-out device: blocks handed to Play_Test are queued and played in
    /// order, up to bufferCount blocks of bufferSize bytes.
    /// </summary>
    public class RTAudio : IDisposable
    {
        WaveOutEvent waveOut;
        BufferedWaveProvider queue;

        public RTAudio(int device, WaveFormat format, int bufferSize, int bufferCount)
        {
            queue = new BufferedWaveProvider(format);
            queue.BufferLength = bufferSize * bufferCount;
            queue.DiscardOnBufferOverflow = true;
            waveOut = new WaveOutEvent();
            waveOut.DeviceNumber = device;
            waveOut.Init(queue);
            waveOut.Play();
        }

        public void Play_Test(byte[] data, int size)
        {
            queue.AddSamples(data, 0, size);
        }

        public void Dispose()
        {
            waveOut.Dispose();
        }
    }
}
