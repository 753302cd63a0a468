// Stand-in for the PEAK PCAN-Basic API (Peak.Can.Basic): one USB channel whose CAN line is the loopback bus of CanBus.cs.
using System;
using System.Collections.Generic;
using Stubs;

namespace Peak.Can.Basic
{
    public enum PcanChannel { Usb01 = 0x51 }
    public enum Bitrate { Pcan1000, Pcan800, Pcan500, Pcan250, Pcan125 }
    public enum FilterMode { Standard, Extended }
    public enum OutputLanguage { English }

    [Flags]
    public enum MessageType
    {
        Standard = 0, Extended = 2, FlexibleDataRate = 4, BitRateSwitch = 8, ErrorStateIndicator = 16,
        FD = FlexibleDataRate
    }

    public enum PcanStatus { OK, ReceiveQueueEmpty, TransmitError, IllegalChannel, NotInitialized, AlreadyInitialized, IllegalParameter, IllegalHardware }

    /// <summary>
    /// CAN-FD timing: the bit rates are clock / (brp * (1 + tseg1 + tseg2)).
    /// </summary>
    public class BitrateFD
    {
        public enum ClockFrequency { Clock80MHz = 80000000 }

        readonly ClockFrequency Clock;
        readonly uint NomBrp, NomTseg1, NomTseg2, NomSjw, DataBrp, DataTseg1, DataTseg2, DataSjw;

        public BitrateFD(ClockFrequency clock, uint nomBrp, uint nomTseg1, uint nomTseg2, uint nomSjw,
                         uint dataBrp, uint dataTseg1, uint dataTseg2, uint dataSjw)
        {
            Clock = clock;
            NomBrp = nomBrp; NomTseg1 = nomTseg1; NomTseg2 = nomTseg2; NomSjw = nomSjw;
            DataBrp = dataBrp; DataTseg1 = dataTseg1; DataTseg2 = dataTseg2; DataSjw = dataSjw;
        }

        public override string ToString() =>
            string.Format("f_clock={0},nom_brp={1},nom_tseg1={2},nom_tseg2={3},nom_sjw={4},data_brp={5},data_tseg1={6},data_tseg2={7},data_sjw={8}",
                (uint)Clock, NomBrp, NomTseg1, NomTseg2, NomSjw, DataBrp, DataTseg1, DataTseg2, DataSjw);

        public static explicit operator string(BitrateFD rate) => rate.ToString();
    }

    public class PcanMessage
    {
        public uint ID;
        public MessageType MsgType;
        public byte DLC;
        public byte[] Data;

        public PcanMessage() : this(0, MessageType.Standard, 0, null, false) { }

        /// <summary>
        /// extendedDataLength sizes Data for CAN-FD (64 bytes) instead of classic CAN (8 bytes).
        /// </summary>
        public PcanMessage(uint id, MessageType type, byte dlc, byte[] data, bool extendedDataLength = false)
        {
            ID = id;
            MsgType = type;
            DLC = dlc;
            Data = new byte[extendedDataLength ? 64 : 8];
            if (data != null) Array.Copy(data, Data, Math.Min(data.Length, Data.Length));
        }
    }

    public static class Api
    {
        sealed class Channel
        {
            public CanBus Bus;
            public bool Fd;
            public bool Filtered;
            public uint From, To;
            public FilterMode Mode;
        }

        static readonly Dictionary<PcanChannel, Channel> Open = new Dictionary<PcanChannel, Channel>();

        static PcanStatus Init(PcanChannel ch, bool fd)
        {
            lock (Open)
            {
                if (!Enum.IsDefined(typeof(PcanChannel), ch)) return PcanStatus.IllegalChannel;
                if (Open.ContainsKey(ch)) return PcanStatus.AlreadyInitialized;
                if (!CanBus.Plugged) return PcanStatus.IllegalHardware;
                Open[ch] = new Channel { Bus = new CanBus(), Fd = fd };
                return PcanStatus.OK;
            }
        }

        static Channel Get(PcanChannel ch)
        {
            lock (Open) return Open.TryGetValue(ch, out var c) ? c : null;
        }

        /// <summary>
        /// Both overloads ignore the bit rate, which PCAN-Basic uses to set the channel's timing;
        /// only whether the channel is FD is kept.
        /// </summary>
        public static PcanStatus Initialize(PcanChannel channel, Bitrate bitrate) => Init(channel, false);
        public static PcanStatus Initialize(PcanChannel channel, BitrateFD bitrateFd) => Init(channel, true);

        public static PcanStatus Uninitialize(PcanChannel channel)
        {
            lock (Open)
            {
                if (!Open.TryGetValue(channel, out var c)) return PcanStatus.NotInitialized;
                c.Bus.Dispose();
                Open.Remove(channel);
                return PcanStatus.OK;
            }
        }

        /// <summary>
        /// Empties the receive queue.
        /// </summary>
        public static PcanStatus Reset(PcanChannel channel)
        {
            var c = Get(channel);
            if (c == null) return PcanStatus.NotInitialized;
            while (c.Bus.TryReceive() != null) { }
            return PcanStatus.OK;
        }

        /// <summary>
        /// Only frames of the given format with an identifier from..to are received from now on.
        /// </summary>
        public static PcanStatus FilterMessages(PcanChannel channel, uint fromId, uint toId, FilterMode mode)
        {
            var c = Get(channel);
            if (c == null) return PcanStatus.NotInitialized;
            if (fromId > toId) return PcanStatus.IllegalParameter;
            // Each call replaces the range and format. In PCAN-Basic, every call widens the filter
            // so that it also takes in the new range.
            c.Filtered = true;
            c.From = fromId;
            c.To = toId;
            c.Mode = mode;
            return PcanStatus.OK;
        }

        public static PcanStatus Write(PcanChannel channel, PcanMessage msg)
        {
            var c = Get(channel);
            if (c == null) return PcanStatus.NotInitialized;
            bool fd = (msg.MsgType & MessageType.FlexibleDataRate) != 0;
            if (fd && !c.Fd) return PcanStatus.IllegalParameter;
            int len = CanBus.DlcToLen(msg.DLC, fd);
            if (msg.Data == null || msg.Data.Length < len) return PcanStatus.IllegalParameter;
            var f = new CanFrame { Id = msg.ID, Extended = (msg.MsgType & MessageType.Extended) != 0, Fd = fd,
                                   Brs = (msg.MsgType & MessageType.BitRateSwitch) != 0, Data = new byte[len] };
            Array.Copy(msg.Data, f.Data, len);
            return c.Bus.Send(f) ? PcanStatus.OK : PcanStatus.TransmitError;
        }

        /// <summary>
        /// Takes the next frame that passes the filter; ReceiveQueueEmpty when there is none.
        /// </summary>
        public static PcanStatus Read(PcanChannel channel, out PcanMessage msg)
        {
            msg = null;
            var c = Get(channel);
            if (c == null) return PcanStatus.NotInitialized;
            CanFrame f;
            while ((f = c.Bus.TryReceive()) != null)
            {
                if (f.Fd && !c.Fd) continue;
                if (c.Filtered && (f.Extended != (c.Mode == FilterMode.Extended) || f.Id < c.From || f.Id > c.To)) continue;
                var type = (f.Extended ? MessageType.Extended : MessageType.Standard)
                         | (f.Fd ? MessageType.FlexibleDataRate : 0) | (f.Brs ? MessageType.BitRateSwitch : 0);
                msg = new PcanMessage(f.Id, type, CanBus.LenToDlc(f.Data.Length), f.Data, f.Fd);
                return PcanStatus.OK;
            }
            return PcanStatus.ReceiveQueueEmpty;
        }

        /// <summary>
        /// The texts are fixed English strings, and language is ignored. Every status not listed,
        /// IllegalParameter among them, gets the invalid-parameter text, where PCAN-Basic gives
        /// each error its own text.
        /// </summary>
        public static PcanStatus GetErrorText(PcanStatus error, out string text, OutputLanguage language)
        {
            switch (error)
            {
                case PcanStatus.OK: text = "No error"; break;
                case PcanStatus.ReceiveQueueEmpty: text = "The receive queue is empty"; break;
                case PcanStatus.TransmitError: text = "The frame could not be sent"; break;
                case PcanStatus.IllegalChannel: text = "The channel does not exist"; break;
                case PcanStatus.NotInitialized: text = "The channel is not initialized"; break;
                case PcanStatus.IllegalHardware: text = "The hardware is not present"; break;
                case PcanStatus.AlreadyInitialized: text = "The channel is already initialized"; break;
                default: text = "Invalid parameter"; break;
            }
            return PcanStatus.OK;
        }
    }
}
