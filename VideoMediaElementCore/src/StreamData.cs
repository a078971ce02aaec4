/*
 * Data holders for the video tiles, with no logic except CameraInfo's change notifications.
 * StreamInfo and StreamAttr each gather one stream's source, decoded format and status.
 * VideoFrameInfo and AudioFrameInfo are value-type frame headers, while VideoFrame and AudioFrame
 * are reference types that also carry the frame bytes. CameraInfo raises PropertyChanged only when
 * a setter gets a value different from the stored one, so bound labels refresh only on real
 * changes. BufferPool, FileStreamInfo and the click constants are standalone holders.
 */
using System;
using System.ComponentModel;

namespace VideoMediaElementCore
{
    /// <summary>
    /// State of one tile's stream: the source it was set to, the decoded format and the status the
    /// reader reports.
    /// </summary>
    public struct StreamInfo
    {
        /// <summary>
        /// Being a struct, a StreamInfo is copied on assignment, so filling a copy leaves the
        /// original unchanged. In default(StreamInfo) its strings are null, not empty.
        /// </summary>
        public string url;
        public int port;
        public int camid;
        public byte audio;
        public byte use_2nd_stream;
        public byte drop_frame;
        public string sskey;
        public string cname;
        public int width;
        public int height;
        public int swidth;
        public int sheight;
        public int ofmt;
        public int video_codec;
        public int audio_codec;
        public int channels;
        public int samplerate;
        public long videotime;          // ms since 1970
        public long audiotime;
        public long frame_t;
        public long searchTime64;       // s since 1970
        public int searchLocaltime;     // 1: searchTime64 is local time
        public long syncBaseTime64;
        public float bps;
        public float fps;
        public int conn_stat;
        public int rec_stat;
        public int mot_stat;
        public int din_stat;
        public int audio_stat;
        public int vframe_num;
        public int dec_vframe_num;
    }

    /// <summary>
    /// The camera values the status labels are bound to.
    /// </summary>
    public class CameraInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string myName = string.Empty;
        /// <summary>
        /// Starts at -1 rather than RecStat.NONE (0), so a first assignment of 0 still differs and
        /// raises MyRecordStat. myMotionStat starts at 0, so a first 0 there raises nothing.
        /// </summary>
        int myRecordStat = -1;
        int myMotionStat = 0;
        string myVideoTimeStampStr = string.Empty;
        double myBps = 0;
        double myFps = 0;

        void RaisePropertyChanged(string propertyName)
        {
            // With no handler attached, as before any binding, PropertyChanged is null, and
            // invoking it would throw NullReferenceException.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string MyName
        {
            get { return myName; }
            // The setter compares first, and string != compares text, so assigning a different
            // instance with the same characters raises no PropertyChanged.
            set { if (myName != value) { myName = value; RaisePropertyChanged("MyName"); } }
        }

        public int MyRecordStat
        {
            get { return myRecordStat; }
            set { if (myRecordStat != value) { myRecordStat = value; RaisePropertyChanged("MyRecordStat"); } }
        }

        public int MyMotionStat
        {
            get { return myMotionStat; }
            set { if (myMotionStat != value) { myMotionStat = value; RaisePropertyChanged("MyMotionStat"); } }
        }

        public string MyVideoTimeStampStr
        {
            get { return myVideoTimeStampStr; }
            set { if (myVideoTimeStampStr != value) { myVideoTimeStampStr = value; RaisePropertyChanged("MyVideoTimeStampStr"); } }
        }

        public double MyBps
        {
            get { return myBps; }
            set { if (myBps != value) { myBps = value; RaisePropertyChanged("MyBps"); } }
        }

        public double MyFps
        {
            get { return myFps; }
            set { if (myFps != value) { myFps = value; RaisePropertyChanged("MyFps"); } }
        }
    }

    /// <summary>
    /// Header of a video frame: codec, type (1 = I-frame), size and time in ms since 1970.
    /// </summary>
    public struct VideoFrameInfo
    {
        public const int FRAMET_IFRAME = 1;

        public int codec;
        public int type;
        public int width;
        public int height;
        public long frame_t;
        public int size;
    }

    public struct AudioFrameInfo
    {
        public int codec;
        public int sampling;
        public int channels;
        public int bitrate;
        public long frame_t;
        public int size;
    }

    public class VideoFrame
    {
        /// <summary>
        /// A class, unlike VideoFrameInfo: assigning it shares one object, so every holder of the
        /// reference sees the same data array.
        /// </summary>
        public int codec;
        public int type;
        public int width;
        public int height;
        public long frameT;
        public byte[] data;
        public int size;
    }

    public class AudioFrame
    {
        public int codec;
        public int sampling;
        public int channels;
        public int bitrate;
        public long frameT;
        public byte[] data;
        public int size;
    }

    /// <summary>
    /// One receive slot of the older clients: idx orders the frames, datasize &lt;= 0 means empty.
    /// </summary>
    public class BufferPool
    {
        public byte[] buffer;
        /// <summary>
        /// A new slot starts at -1, which counts as empty under the rule above, so it needs no data
        /// before use.
        /// </summary>
        public int datasize = -1;
        public int idx = 0;
        public bool inuse = false;

        /// <summary>
        /// The buffer is allocated once at size bytes; a negative size throws OverflowException.
        /// </summary>
        public BufferPool(int size)
        {
            buffer = new byte[size];
        }
    }

    /// <summary>
    /// What open() reports of an .apf file.
    /// </summary>
    public struct FileStreamInfo
    {
        public string codec;
        public int length;
        public int pic_width;
        public int pic_height;
        public string starttime;
        public int has_audio;
    }

    /// <summary>
    /// Stream settings and state of the receive/decode thread pair (new_imple).
    /// </summary>
    public class StreamAttr
    {
        /// <summary>
        /// UNDEF (-1) and Camera -1 tell a fresh object from a set one: the default 0 would read as
        /// SourceType.REMOTE_LIVE and camera 0.
        /// </summary>
        public SourceType Type = SourceType.UNDEF;
        public string Addr = string.Empty;
        public int Port;
        public int Camera = -1;
        public int Audio;
        public int StreamSelection;
        public int DropFrame;
        public int ConfigChanged;

        /// <summary>
        /// VCodec, Width, Height, ACodec and Channels start at -1 while OutFmt and SampleRate start
        /// at 0, so a check for an unset format differs by field.
        /// </summary>
        public int VCodec = -1;
        public int Width = -1;
        public int Height = -1;
        public int OutFmt;
        public int ACodec = -1;
        public int Channels = -1;
        public int SampleRate;
        public string Name = string.Empty;
        public string VideoTimeStr = string.Empty;
        public long VideoTime;
        public float Fps;
        public float Bps;
        public int VFrameNum;
        public int DecVFrameNum;
    }

    /// <summary>
    /// Plain int constants rather than an enum, so they compare with an int argument without a
    /// cast.
    /// </summary>
    public static class enStatLeftClick
    {
        public const int CLICKED = 1;
        public const int DBL_CLICKED = 2;
    }
}
