using System;
using System.IO;
using System.Text;
using VideoMediaElementCore;
using Xunit;

namespace NVR_Win.Tests
{
    public class VideoTests
    {
        // A recorded file's 176-byte header: tag, version, camera, time zone, label, start time,
        // duration, codec and picture size
        static string write_apf(byte version)
        {
            byte[] h = new byte[176];
            Encoding.ASCII.GetBytes("Solrevex").CopyTo(h, 0);
            h[8] = version;
            h[9] = 2;
            Encoding.ASCII.GetBytes("GMT+08").CopyTo(h, 11);
            Encoding.ASCII.GetBytes("Lobby").CopyTo(h, 32);
            BitConverter.GetBytes(1700000000000L).CopyTo(h, 136);
            BitConverter.GetBytes(600).CopyTo(h, 144);
            BitConverter.GetBytes(28800).CopyTo(h, 148);
            BitConverter.GetBytes(0).CopyTo(h, 152);
            BitConverter.GetBytes((ushort)1280).CopyTo(h, 156);
            BitConverter.GetBytes((ushort)720).CopyTo(h, 158);
            BitConverter.GetBytes(-1).CopyTo(h, 160);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".apf");
            File.WriteAllBytes(path, h);
            return path;
        }

        [Fact]
        public void apf_header_is_read_and_a_wrong_version_is_refused()
        {
            string path = write_apf(1);
            apfParser parser = new apfParser();
            apfParser.ApfInfo info = new apfParser.ApfInfo();
            Assert.Equal(0, parser.openFile(path, ref info));
            parser.closeFile();
            Assert.Equal(2, info.cam);
            Assert.Equal("Lobby", info.label);
            Assert.Equal("GMT+08", info.tz);
            Assert.Equal(1700000000000L, info.stime);
            Assert.Equal(600, info.duration);
            Assert.Equal(1, info.video_codec);
            Assert.Equal(1280, info.pic_width);
            Assert.Equal(720, info.pic_height);
            Assert.Equal(-1, info.audio_codec);
            File.Delete(path);

            path = write_apf(2);
            parser = new apfParser();
            Assert.Equal(-1, parser.openFile(path, ref info));
            parser.closeFile();
            File.Delete(path);
        }
    }
}
