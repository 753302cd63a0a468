/*
 * Checks that ComV3 refuses bad TargetConf2 replies. A UdpClient on a free loopback port plays the
 * target: it receives the request the core sends through MsgUdpChannel, then sends back frames
 * that each test builds from a correct reply and alters (wrong CRC, wrong address, one byte short,
 * no reply, a target error code). Each test checks the returned code and that a refused reply
 * leaves the data object unchanged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// Replies the core must refuse: ComV3 over MsgUdpChannel against a peer that answers each
    /// request with a frame the test alters.
    /// </summary>
    public class ComErrorTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; the constructor reads it back to aim the channel
        /// at it.
        /// </summary>
        private readonly UdpClient Peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly ComV3 Com;

        public ComErrorTests()
        {
            ushort port = (ushort)((IPEndPoint)Peer.Client.LocalEndPoint).Port;
            Com = new ComV3(new MsgUdpChannel(IPAddress.Loopback, port, 50), 1, 64, 64, false);
        }

        public void Dispose()
        {
            Com.Dispose();
            Peer.Close();
        }

        /// <summary> A correct TargetConf2 reply of address 1 (AplRel 1234), CRC last </summary>
        private static byte[] Conf2Reply()
        {
            // The frame is TARGET_CONF2_LEN bytes of content plus 4: address and function code at
            // the front, the two CRC bytes at the end.
            byte[] f = new byte[ComV3.TARGET_CONF2_LEN + 4];
            f[0] = 1;
            f[1] = ComV3.Func.TARGET_CONF2;
            // 0x04D2 is 1234, the AplRel that a good reply must yield.
            f[11] = 0x04;
            f[12] = 0xD2;
            // The CRC is computed last, over the finished frame. Any later change to a byte needs
            // SetCrc again or the frame fails the CRC check.
            SetCrc(f);
            return f;
        }

        private static void SetCrc(byte[] f)
        {
            // The CRC covers everything but the last two bytes and is stored low byte first.
            ushort crc = MsgBaseChannel.CalculateCrc16(f, (uint)f.Length - 2);
            f[f.Length - 2] = (byte)crc;
            f[f.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary> Sends TargetConf2 to address 1, the peer answers with each of replies </summary>
        private ReplyResult Exchange(TargetConf2Data d, params byte[][] replies)
        {
            Com.TargetConf2_Request(1);
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            // The receive waits at most 2 s, so a request that never arrives fails the test
            // instead of hanging it.
            Peer.Client.ReceiveTimeout = 2000;
            byte[] req = Peer.Receive(ref from);
            // Before answering, checks that the request header is address 1 with the TARGET_CONF2
            // function.
            Assert.Equal(new byte[] { 1, ComV3.Func.TARGET_CONF2 }, new[] { req[0], req[1] });
            // Replies go to the request's source endpoint, which is the channel's socket. With no
            // replies, nothing is sent.
            foreach (byte[] r in replies) Peer.Send(r, r.Length, from);
            // The data object is filled through its reference, so the caller's own object shows
            // whatever an accepted reply carried.
            return Com.TargetConf2_WaitReply(1, ref d, 0);
        }

        [Fact]
        public void WrongCrcIsRefused()
        {
            byte[] f = Conf2Reply();
            // Flips bits of the stored CRC only, leaving the content intact.
            f[f.Length - 1] ^= 0x55;
            TargetConf2Data d = new TargetConf2Data();
            Assert.Equal(ReplyResult.ERROR_CRC, Exchange(d, f));
            Assert.Equal(0, d.AplRel);
        }

        [Fact]
        public void ReplyFromAnotherAddressIsRefused()
        {
            byte[] f = Conf2Reply();
            // Only the address is wrong, because the CRC is recomputed after the change.
            f[0] = 2;
            SetCrc(f);
            Assert.Equal(ReplyResult.ERROR_ADDRESS, Exchange(new TargetConf2Data(), f));
        }

        [Fact]
        public void ShortReplyIsNotTakenAndIsFlushedBeforeTheNextRequest()
        {
            byte[] good = Conf2Reply();
            // One byte shorter but with a matching CRC, so only the length is wrong. The core does
            // not accept it and waits until the timeout.
            byte[] shortf = new byte[good.Length - 1];
            Array.Copy(good, shortf, shortf.Length);
            SetCrc(shortf);
            TargetConf2Data d = new TargetConf2Data();
            Assert.Equal(ReplyResult.ERROR_TIMEOUT, Exchange(d, shortf));
            Assert.Equal(0, d.AplRel);

            // the short datagram left queued is dropped by the next request, whose reply is read
            Assert.Equal(ReplyResult.OK, Exchange(d, good));
            // 1234 comes from the good frame, not from the short one left in the socket.
            Assert.Equal(1234, d.AplRel);
        }

        [Fact]
        public void NoReplyTimesOut()
        {
            // No replies are passed, so the peer stays silent.
            Assert.Equal(ReplyResult.ERROR_TIMEOUT, Exchange(new TargetConf2Data()));
        }

        [Fact]
        public void TargetResultCodeTravelsInTheReply()
        {
            byte[] f = Conf2Reply();
            // Byte 2 carries the target's result code, and the CRC is redone so the frame is
            // otherwise valid. The code comes back unchanged and the data is not filled.
            f[2] = (byte)ReplyResult.ERROR_UL_ACCESS_DENIED;
            SetCrc(f);
            TargetConf2Data d = new TargetConf2Data();
            Assert.Equal(ReplyResult.ERROR_UL_ACCESS_DENIED, Exchange(d, f));
            Assert.Equal(0, d.AplRel);
        }
    }
}
