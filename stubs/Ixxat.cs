// Stand-in for the Ixxat VCI4 driver API (Ixxat.Vci4, .Bal, .Bal.Can): one adapter whose CAN line is the loopback bus of CanBus.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;
using Stubs;

namespace Ixxat.Vci4
{
    public interface IVciDevice : IDisposable
    {
        string Description { get; }
        string UniqueHardwareId { get; }
        IBalObject OpenBusAccessLayer();
    }

    public interface IVciDeviceList : IEnumerable, IDisposable { }

    public interface IVciDeviceManager : IDisposable
    {
        IVciDeviceList GetDeviceList();
    }

    public interface IMessageFactory
    {
        object CreateMsg(Type type);
    }

    public sealed class VciServer
    {
        static readonly VciServer Server = new VciServer();
        public static VciServer Instance() => Server;

        public IVciDeviceManager DeviceManager => new DeviceManagerImpl();
        public IMessageFactory MsgFactory { get; } = new MessageFactoryImpl();

        sealed class DeviceManagerImpl : IVciDeviceManager
        {
            public IVciDeviceList GetDeviceList() => new DeviceListImpl();
            public void Dispose() { }
        }

        /// <summary>
        /// The one adapter of this machine.
        /// </summary>
        sealed class DeviceListImpl : IVciDeviceList
        {
            public IEnumerator GetEnumerator() => (CanBus.Plugged ? new IVciDevice[] { new LoopbackDevice() } : new IVciDevice[0]).GetEnumerator();
            public void Dispose() { }
        }

        sealed class MessageFactoryImpl : IMessageFactory
        {
            public object CreateMsg(Type type)
            {
                if (type == typeof(ICanMessage) || type == typeof(ICanMessage2)) return new CanMessage();
                throw new NotSupportedException(type.Name);
            }
        }
    }

    sealed class LoopbackDevice : IVciDevice
    {
        public string Description => "USB-to-CAN loopback";
        public string UniqueHardwareId => "HW000001";
        public IBalObject OpenBusAccessLayer() => new BalObject();
        public void Dispose() { }
    }
}

namespace Ixxat.Vci4.Bal
{
    public interface IBalObject : IDisposable
    {
        object OpenSocket(byte portNo, Type socketType);
    }

    /// <summary>
    /// Port 0 is the only CAN line; its channel and control sockets share one CanLine.
    /// </summary>
    sealed class BalObject : IBalObject
    {
        static readonly CanLine Line0 = new CanLine();

        public object OpenSocket(byte portNo, Type socketType)
        {
            if (portNo != 0) throw new ArgumentOutOfRangeException(nameof(portNo));
            if (socketType == typeof(ICanChannel) || socketType == typeof(ICanChannel2)) return new CanChannel(Line0);
            if (socketType == typeof(ICanControl) || socketType == typeof(ICanControl2)) return new CanControl(Line0);
            throw new NotSupportedException(socketType.Name);
        }

        public void Dispose() { }
    }
}

namespace Ixxat.Vci4.Bal.Can
{
    [Flags] public enum CanOperatingModes { Standard = 1, Extended = 2, ErrFrame = 4 }
    [Flags] public enum CanExtendedOperatingModes { Undefined = 0, ExtendedDataLength = 1, FastDataRate = 2 }
    public enum CanFilterModes { Lock, Inclusive }
    public enum CanFilter { Std, Ext }
    public enum CanMsgFrameType { Data }
    public enum CanAccCode : uint { All = 0 }
    public enum CanAccMask : uint { All = 0 }
    public enum CanBitrate { Cia10KBit, Cia20KBit, Cia50KBit, Cia125KBit, Cia250KBit, Cia500KBit, Cia800KBit, Cia1000KBit }
    public enum CanBitrate2
    {
        Cia125KBit, Cia250KBit, Cia500KBit, Cia800KBit, Cia1000KBit,
        CANFD1000KBit, CANFD2000KBit, CANFD4000KBit, CANFD5000KBit, CANFD6667KBit, CANFD8000KBit, CANFD10000KBit
    }

    public interface ICanMessage
    {
        CanMsgFrameType FrameType { get; set; }
        uint Identifier { get; set; }
        bool ExtendedFrameFormat { get; set; }
        byte DataLength { get; set; }
        byte this[int index] { get; set; }
    }

    public interface ICanMessage2 : ICanMessage
    {
        bool ExtendedDataLength { get; set; }
        bool FastDataRate { get; set; }
    }

    public interface ICanMessageReader : IDisposable
    {
        ushort Threshold { get; set; }
        int FillCount { get; }
        bool ReadMessage(out ICanMessage msg);
        bool ReadMessage(out ICanMessage2 msg);
    }

    public interface ICanMessageWriter : IDisposable
    {
        ushort Threshold { get; set; }
        int Capacity { get; }
        int FreeCount { get; }
        bool SendMessage(ICanMessage msg);
    }

    public interface ICanChannel : IDisposable
    {
        uint ClockFrequency { get; }
        uint TimeStampCounterDivisor { get; }
        void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive);
        ICanMessageReader GetMessageReader();
        ICanMessageWriter GetMessageWriter();
        void Activate();
        void Deactivate();
    }

    public interface ICanChannel2 : ICanChannel
    {
        void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, ushort filterSize, CanFilterModes filterMode, bool exclusive);
    }

    public interface ICanControl : IDisposable
    {
        void ResetLine();
        void InitLine(CanOperatingModes mode, CanBitrate bitrate);
        void SetAccFilter(CanFilter select, uint code, uint mask);
        void StartLine();
        void StopLine();
    }

    public interface ICanControl2 : ICanControl
    {
        void InitLine(CanOperatingModes mode, CanExtendedOperatingModes extMode,
                      CanFilterModes stdFilterMode, uint stdFilterSize, CanFilterModes extFilterMode, uint extFilterSize,
                      CanBitrate2 bitrate, CanBitrate2 fastBitrate);
    }

    sealed class CanMessage : ICanMessage2
    {
        readonly byte[] Data = new byte[64];
        public CanMsgFrameType FrameType { get; set; }
        public uint Identifier { get; set; }
        public bool ExtendedFrameFormat { get; set; }
        public bool ExtendedDataLength { get; set; }
        public bool FastDataRate { get; set; }
        public byte DataLength { get; set; }
        public byte this[int index] { get => Data[index]; set => Data[index] = value; }
    }

    /// <summary>
    /// Controller state of the line: started or not, FD or not, and the acceptance filters. The
    /// filter code and mask hold the identifier shifted up by one (bit 0 is the remote request
    /// bit, 0 for data frames); a frame passes when it matches any entry, or when there is none.
    /// </summary>
    sealed class CanLine
    {
        public bool Started, Fd;
        public readonly CanFilterModes[] Modes = { CanFilterModes.Inclusive, CanFilterModes.Inclusive };
        public readonly List<uint[]>[] Entries = { new List<uint[]>(), new List<uint[]>() };

        public bool Accepts(CanFrame f)
        {
            int i = f.Extended ? 1 : 0;
            if (!Started || (f.Fd && !Fd) || Modes[i] == CanFilterModes.Lock) return false;
            uint code = f.Id << 1;
            return Entries[i].Count == 0 || Entries[i].Exists(e => (code & e[1]) == (e[0] & e[1]));
        }
    }

    sealed class CanControl : ICanControl2
    {
        readonly CanLine Line;
        public CanControl(CanLine line) { Line = line; }

        public void ResetLine()
        {
            lock (Line)
            {
                Line.Started = false;
                Line.Entries[0].Clear();
                Line.Entries[1].Clear();
            }
        }

        /// <summary>
        /// The bitrate is ignored, unlike the VCI, where InitLine sets the line's bit timing from
        /// it; only the frame formats of mode are kept, as the filter modes.
        /// </summary>
        public void InitLine(CanOperatingModes mode, CanBitrate bitrate)
        {
            lock (Line)
            {
                Line.Fd = false;
                Line.Modes[0] = (mode & CanOperatingModes.Standard) != 0 ? CanFilterModes.Inclusive : CanFilterModes.Lock;
                Line.Modes[1] = (mode & CanOperatingModes.Extended) != 0 ? CanFilterModes.Inclusive : CanFilterModes.Lock;
            }
        }

        /// <summary>
        /// The bit rates and filter sizes are ignored in this stub; only the FD flag and the two
        /// filter modes are kept.
        /// </summary>
        public void InitLine(CanOperatingModes mode, CanExtendedOperatingModes extMode,
                             CanFilterModes stdFilterMode, uint stdFilterSize, CanFilterModes extFilterMode, uint extFilterSize,
                             CanBitrate2 bitrate, CanBitrate2 fastBitrate)
        {
            lock (Line)
            {
                Line.Fd = (extMode & CanExtendedOperatingModes.ExtendedDataLength) != 0;
                Line.Modes[0] = stdFilterMode;
                Line.Modes[1] = extFilterMode;
            }
        }

        /// <summary>
        /// Each call adds one more code and mask entry for that frame format, so a frame passes if
        /// any earlier entry matches. The VCI keeps a single acceptance code and mask per format,
        /// and a new call replaces it.
        /// </summary>
        public void SetAccFilter(CanFilter select, uint code, uint mask)
        {
            lock (Line) Line.Entries[select == CanFilter.Ext ? 1 : 0].Add(new[] { code, mask });
        }

        public void StartLine() { lock (Line) Line.Started = true; }
        public void StopLine() { lock (Line) Line.Started = false; }
        public void Dispose() { }
    }

    /// <summary>
    /// Owns the channel's socket on the loopback bus from Activate to Deactivate.
    /// </summary>
    sealed class CanChannel : ICanChannel2, ICanMessageReader, ICanMessageWriter
    {
        readonly CanLine Line;
        readonly Queue<CanFrame> Rx = new Queue<CanFrame>();
        CanBus Bus;
        int RxSize = 1024, TxSize = 128;

        public CanChannel(CanLine line) { Line = line; }

        /// <summary>
        /// These are fixed values in this stub, while the VCI reports the timestamp clock and
        /// divisor of the adapter's controller.
        /// </summary>
        public uint ClockFrequency => 1000000;
        public uint TimeStampCounterDivisor => 1;
        public ushort Threshold { get; set; }

        /// <summary>
        /// exclusive is ignored, so port 0 hands out any number of channels. In the VCI, a channel
        /// opened for exclusive use keeps others from being opened.
        /// </summary>
        public void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive)
        {
            RxSize = receiveFifoSize;
            TxSize = transmitFifoSize;
        }

        public void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, ushort filterSize, CanFilterModes filterMode, bool exclusive)
            => Initialize(receiveFifoSize, transmitFifoSize, exclusive);

        public ICanMessageReader GetMessageReader() => this;
        public ICanMessageWriter GetMessageWriter() => this;

        public void Activate() { if (Bus == null) Bus = new CanBus(); }

        public void Deactivate()
        {
            Bus?.Dispose();
            Bus = null;
            Rx.Clear();
        }

        /// <summary>
        /// Moves waiting frames that pass the line's filters into the receive FIFO; a full FIFO
        /// drops them.
        /// </summary>
        void Poll()
        {
            if (Bus == null) return;
            CanFrame f;
            while ((f = Bus.TryReceive()) != null)
                lock (Line)
                    if (Line.Accepts(f) && Rx.Count < RxSize) Rx.Enqueue(f);
        }

        public int FillCount { get { Poll(); return Rx.Count; } }

        public bool ReadMessage(out ICanMessage2 msg)
        {
            Poll();
            msg = null;
            if (Rx.Count == 0) return false;
            var f = Rx.Dequeue();
            var m = new CanMessage { FrameType = CanMsgFrameType.Data, Identifier = f.Id, ExtendedFrameFormat = f.Extended,
                                     ExtendedDataLength = f.Fd, FastDataRate = f.Brs, DataLength = (byte)f.Data.Length };
            for (int i = 0; i < f.Data.Length; i++) m[i] = f.Data[i];
            msg = m;
            return true;
        }

        public bool ReadMessage(out ICanMessage msg)
        {
            bool ok = ReadMessage(out ICanMessage2 m2);
            msg = m2;
            return ok;
        }

        public int Capacity => TxSize;
        /// <summary>
        /// FreeCount is always the full TxSize, because SendMessage passes each frame straight to
        /// the bus. The VCI reports the entries still free in the transmit FIFO.
        /// </summary>
        public int FreeCount => TxSize;

        /// <summary>
        /// False when the line is not started or the frame does not fit the line's mode.
        /// </summary>
        public bool SendMessage(ICanMessage msg)
        {
            var m2 = msg as ICanMessage2;
            bool fd = m2 != null && m2.ExtendedDataLength;
            lock (Line)
                if (Bus == null || !Line.Started || (fd && !Line.Fd) || msg.DataLength > (fd ? 64 : 8)) return false;
            var f = new CanFrame { Id = msg.Identifier, Extended = msg.ExtendedFrameFormat, Fd = fd, Brs = fd && m2.FastDataRate, Data = new byte[msg.DataLength] };
            for (int i = 0; i < f.Data.Length; i++) f.Data[i] = msg[i];
            return Bus.Send(f);
        }

        public void Dispose() => Deactivate();
    }
}
