using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TalbeRa;
using Xunit;

namespace NVR_Win.Tests
{
    public class DeviceSearchTests
    {
        static byte xor_checksum(byte[] pkt)
        {
            byte sum = 0;
            for (int i = 0; i < 88; i++)
                if (i != 84) sum ^= pkt[i];
            return sum;
        }

        // A search response as a device sends it: the request's header and msgid, our MAC (or
        // another) as destination, then model, mac, ip, http port and channel count.
        static byte[] reply(byte[] req, byte[] dest_mac, string model, string ip, int port, int ch)
        {
            byte[] r = new byte[88 + 248];
            Buffer.BlockCopy(req, 0, r, 0, 64);
            BitConverter.GetBytes((int)PROTO_ID.PROTO_ID_SEARCH_RSP).CopyTo(r, 64);
            new byte[] { 0x00, 0x1B, 0x2C, 0x3D, 0x4E, 0x5F }.CopyTo(r, 68);
            dest_mac.CopyTo(r, 74);
            BitConverter.GetBytes(248).CopyTo(r, 80);
            Encoding.ASCII.GetBytes(model).CopyTo(r, 88);
            Encoding.ASCII.GetBytes("00:1B:2C:3D:4E:5F").CopyTo(r, 88 + 65);
            Encoding.ASCII.GetBytes(ip).CopyTo(r, 88 + 86);
            BitConverter.GetBytes(port).CopyTo(r, 88 + 152);
            BitConverter.GetBytes(ch).CopyTo(r, 88 + 156);
            return r;
        }

        [Fact]
        public void search_request_is_answered_and_only_our_replies_are_acknowledged_and_reported()
        {
            List<string> found = new List<string>();
            ManualResetEvent ended = new ManualResetEvent(false);
            int reason = 99;

            using (UdpClient responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                responder.Client.ReceiveTimeout = 5000;
                DeviceSearch.group_addr = "127.0.0.1";
                DeviceSearch.group_port = ((IPEndPoint)responder.Client.LocalEndPoint).Port;
                try
                {
                    DeviceSearch search = new DeviceSearch();
                    search.device_found = (addr, port, model, ch) => { lock (found) found.Add(addr + " " + port + " " + model + " " + ch); };
                    search.probe_end = r => { reason = r; ended.Set(); };
                    search.probe(2);

                    IPEndPoint from = null;
                    byte[] req = responder.Receive(ref from);
                    Assert.Equal(88, req.Length);
                    Assert.Equal("APNVR\0", Encoding.ASCII.GetString(req, 0, 6));
                    Assert.Equal(1.01f, BitConverter.ToSingle(req, 16));
                    string msgid = Encoding.ASCII.GetString(req, 20, 36);
                    Assert.True(Guid.TryParse(msgid, out Guid g));
                    Assert.Equal(88, BitConverter.ToInt32(req, 60));
                    Assert.Equal((int)PROTO_ID.PROTO_ID_SEARCH_REQ, BitConverter.ToInt32(req, 64));
                    Assert.Equal(0, BitConverter.ToInt32(req, 80));
                    Assert.Equal(xor_checksum(req), req[84]);

                    byte[] our_mac = new byte[6];
                    Buffer.BlockCopy(req, 68, our_mac, 0, 6);
                    byte[] other_mac = (byte[])our_mac.Clone();
                    other_mac[5] ^= 0xFF;

                    foreach (byte[] r in new[] {
                        reply(req, other_mac, "NVR-OTHER", "10.0.0.9", 80, 4),
                        reply(req, our_mac, "AP-CM620P", "10.0.0.8", 80, 1),
                        reply(req, our_mac, "NVR-16", "127.0.0.1", 8080, 16) })
                    {
                        responder.Send(r, r.Length, from);
                    }

                    for (int i = 0; i < 2; i++)
                    {
                        byte[] ack = responder.Receive(ref from);
                        Assert.Equal((int)PROTO_ID.PROTO_ID_SEARCH_ACK, BitConverter.ToInt32(ack, 64));
                        Assert.Equal(msgid, Encoding.ASCII.GetString(ack, 20, 36));
                        Assert.Equal(xor_checksum(ack), ack[84]);
                    }

                    Assert.True(ended.WaitOne(10000));
                    Assert.Equal(0, reason);
                    Assert.Equal(new[] { "127.0.0.1 8080 NVR-16 16" }, found);
                }
                finally
                {
                    DeviceSearch.group_addr = "225.0.0.1";
                    DeviceSearch.group_port = 1111;
                }
            }
        }
    }
}
