// Stand-in for LibUsbDotNet (device list, open, bulk endpoints): this machine has no USB device, so
// the list holds one loopback device (VID 0xA7CA, PID 0x0001) whose bulk transfers are UDP
// datagrams to 127.0.0.1:UsbDevice.LoopbackPort (environment variable NORLANIA_USB_PORT, else
// 25113, the target stand-in's port): one written transfer is one datagram, one read transfer is
// the next datagram that comes back.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// Registry entry of one USB device.
    /// </summary>
    public class UsbRegistry
    {
        public int Vid { get; }
        public int Pid { get; }
        public string SymbolicName { get; }

        public UsbRegistry(int vid, int pid, string symbolicName)
        {
            Vid = vid;
            Pid = pid;
            SymbolicName = symbolicName;
        }

        /// <summary>
        /// Opens the device; false when it can't be opened.
        /// </summary>
        public bool Open(out UsbDevice device)
        {
            device = new UsbDevice();
            return true;
        }
    }

    public enum ErrorCode { None = 0, IoTimedOut = -5, IoSyncFailed = -6 }
    public enum WriteEndpointID { Ep01 = 0x01 }
    public enum ReadEndpointID { Ep01 = 0x81 }
}

namespace LibUsbDotNet
{
    public class UsbDevice
    {
        public static int LoopbackPort = int.TryParse(Environment.GetEnvironmentVariable("NORLANIA_USB_PORT"), out int p) ? p : 25113;

        public static List<UsbRegistry> AllDevices => new List<UsbRegistry> { new UsbRegistry(0xA7CA, 0x0001, @"\\?\usb#vid_a7ca&pid_0001#loopback") };

        readonly Socket Sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        internal UsbDevice()
        {
            Sock.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID id) => new UsbEndpointWriter(Sock);
        public UsbEndpointReader OpenEndpointReader(ReadEndpointID id) => new UsbEndpointReader(Sock);

        public bool Close()
        {
            Sock.Close();
            return true;
        }
    }

    public class UsbEndpointWriter
    {
        readonly Socket Sock;
        internal UsbEndpointWriter(Socket s) { Sock = s; }

        public ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            try { transferLength = Sock.SendTo(buffer, offset, count, SocketFlags.None, new IPEndPoint(IPAddress.Loopback, UsbDevice.LoopbackPort)); }
            catch (SocketException) { transferLength = 0; return ErrorCode.IoSyncFailed; }
            return ErrorCode.None;
        }
    }

    public class UsbEndpointReader
    {
        readonly Socket Sock;
        internal UsbEndpointReader(Socket s) { Sock = s; }

        public ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            try
            {
                if (!Sock.Poll(timeout * 1000, SelectMode.SelectRead)) return ErrorCode.IoTimedOut;
                transferLength = Sock.Receive(buffer, offset, count, SocketFlags.None);
            }
            catch (SocketException) { return ErrorCode.IoSyncFailed; }
            return ErrorCode.None;
        }

        /// <summary>
        /// Drops what has come in and was not read.
        /// </summary>
        public ErrorCode ReadFlush()
        {
            byte[] b = new byte[4096];
            try { while (Sock.Available > 0) Sock.Receive(b); }
            catch (SocketException) { }
            return ErrorCode.None;
        }
    }
}
