/*
 * Wraps one CAN or CAN-FD channel on either an Ixxat (VCI4) or a PEAK (PCAN-Basic) USB adapter
 * behind one send/receive interface. The constructor picks the vendor from the adapter type, opens
 * the controller at the chosen bit rate and installs a receive filter for the single receive
 * identifier. SendMsg frames a payload with the transmit identifier and pads it to a length the
 * DLC can express. ReceiveMsg polls one frame and accepts it only if its type and identifier
 * match. UseFd and UseBrs are set during initialisation and read on every send, and Dispose
 * releases whatever the chosen vendor opened.
 */
using System;
using System.Collections.Generic;
using Ixxat.Vci4;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;
using Peak.Can.Basic;

namespace Norlania.Com
{
    /// <summary>
    /// One instance owns one open channel: the Ixxat fields are used only when Type is IXXAT and
    /// PeakCh only when it is PEAK, and every public method switches on Type.
    /// </summary>
    internal class CanAdapter
    {
        // Ixxat
        private IVciDevice mDevice = null;
        /// <summary>
        /// mCanCtl and mCanChn are two sockets opened on the same controller number; the channel
        /// carries frames through mReader and mWriter, and the control socket sets bit rate,
        /// filters and line state.
        /// </summary>
        private ICanControl2 mCanCtl = null;
        private ICanChannel2 mCanChn = null;
        private ICanMessageWriter mWriter = null;
        private ICanMessageReader mReader = null;
        private IMessageFactory mFactory = null;
        // Peak
        private PcanChannel PeakCh = PcanChannel.Usb01;

        // Data
        private MsgCanFdAdapterType Type;
        /// <summary>
        /// MsgBaseTx is the identifier of every frame sent; MsgBaseRx is the only identifier
        /// accepted by the hardware filter and by ReceiveMsg.
        /// </summary>
        private uint MsgBaseTx, MsgBaseRx;
        /// <summary>
        /// Chooses 29-bit identifiers when true and 11-bit ones when false, for sending, for the
        /// filters and for the receive check alike.
        /// </summary>
        private bool MsgBaseExt;
        /// <summary>
        /// Both flags are overwritten by InitIxxatCtl or InitPeakCtl from the baud code, so values
        /// set before construction do not survive it.
        /// </summary>
        public bool UseFd, UseBrs;
        /// <summary>
        /// Counts sends that the Ixxat writer refused or that PEAK Write did not report as OK; a
        /// failed send never throws.
        /// </summary>
        private uint SendErrCnt;
        /// <summary>
        /// Longest wait of WaitForTxDone: frames stay queued while the cable is unplugged or the
        /// controller is bus-off.
        /// </summary>
        private const int TxDoneTimeoutMs = 500;

        /// <summary>
        /// device_id chooses an Ixxat device by hardware id, with null or empty meaning the first
        /// device found; it is not used for PEAK. Any failure to open hardware surfaces as an
        /// exception from here.
        /// </summary>
        public CanAdapter(ComV3.BAUDRATE_CODE baudcode, uint msgbase_tx,
            uint msgbase_rx, bool msgbase_ext, MsgCanFdAdapterType type, string device_id = null)
        {
            Type = type;
            MsgBaseTx = msgbase_tx;
            MsgBaseRx = msgbase_rx;
            MsgBaseExt = msgbase_ext;

            switch (type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    SelectIxxatDevice(device_id);
                    InitIxxatSocket(0, baudcode);                 // hard-wired to socket 0
                    // mFactory is set in SelectIxxatDevice, so this line depends on device
                    // selection having run first; the created message is only a placeholder that
                    // ReadMessage overwrites through out.
                    ICanMessage2 msg = mFactory.CreateMsg(typeof(ICanMessage2)) as ICanMessage2;
                    while (mReader.ReadMessage(out msg)) { }     // flush receive buffer
                    break;
                case MsgCanFdAdapterType.PEAK:
                    InitPeakCtl(baudcode);
                    break;
                // An unknown type opens no hardware; the later switches do nothing for it, and
                // ReceiveMsg then always returns false.
                default:
                    break;
            }

            SendErrCnt = 0;
        }

        /// <summary>
        /// Builds one IxxatDeviceInfo per device the VCI server reports, without opening any
        /// channel. Each device object is disposed right after its info is built, and the finally
        /// block releases the enumerator, list and manager even if enumeration throws.
        /// </summary>
        public static List<IxxatDeviceInfo> ListIxxatDevices()
        {
            List<IxxatDeviceInfo> retval = new List<IxxatDeviceInfo>();
            IVciDeviceManager ixxatMgr = null;      // Ixxat device manager: needed later for close
            IVciDeviceList ixxatList = null;   // List of Ixxat devices
            System.Collections.IEnumerator it = null;

            try
            {
                ixxatMgr = VciServer.Instance().DeviceManager;
                ixxatList = ixxatMgr.GetDeviceList();
                it = ixxatList.GetEnumerator();
                while (it.MoveNext())
                {
                    if (it.Current is IVciDevice dev)
                    {
                        retval.Add(new IxxatDeviceInfo(dev));
                        DisposeIxxatVciObject(dev);
                    }
                }
            }
            finally
            {
                DisposeIxxatVciObject(it);
                DisposeIxxatVciObject(ixxatList);
                DisposeIxxatVciObject(ixxatMgr);
            }

            return retval;
        }

        /// <summary>
        /// Walks the device list and keeps the first device whose hardware id matches, or simply
        /// the first device when device_id is empty. Non-matching devices are disposed at once,
        /// while the kept one stays in mDevice until Dispose. The loop stops as soon as mDevice is
        /// set, so later devices are never visited.
        /// </summary>
        private void SelectIxxatDevice(string device_id)
        {
            IVciDeviceManager ixxatMgr = null;      // Ixxat device manager: needed later for close
            IVciDeviceList ixxatList = null;   // List of Ixxat devices
            System.Collections.IEnumerator it = null;

            try
            {
                ixxatMgr = VciServer.Instance().DeviceManager;
                mFactory = VciServer.Instance().MsgFactory;
                ixxatList = ixxatMgr.GetDeviceList();
                it = ixxatList.GetEnumerator();
                bool dev_present = false;
                while ((mDevice == null) && it.MoveNext())
                {
                    if (it.Current is IVciDevice dev)
                    {
                        dev_present = true;
                        if (String.IsNullOrEmpty(device_id) || (IxxatDeviceInfo.HwId(dev) == device_id))
                        {
                            mDevice = dev;
                        }
                        else
                        {
                            DisposeIxxatVciObject(dev);
                        }
                    }
                }
                // Two different failures: no device at all, or devices present but none with the
                // requested id; both leave mDevice null.
                if (!dev_present)
                {
                    throw new Exception("device list is empty");
                }
                if (null == mDevice)
                {
                    throw new Exception("device " + device_id + " not present");
                }
                DisposeIxxatVciObject(ixxatMgr);
                DisposeIxxatVciObject(ixxatList);
                DisposeIxxatVciObject(it);
            }
            catch (Exception ex)
            {
                DisposeIxxatVciObject(ixxatMgr);
                DisposeIxxatVciObject(ixxatList);
                DisposeIxxatVciObject(it);
                // Both failures, and any error from the VCI server itself, reach the caller
                // wrapped in one message that carries the innermost exception's text.
                throw new Exception("Error: No USB-CAN device found (" + ex.GetBaseException().Message + ")", ex);
            }
        }

        /// <summary>
        /// Accepts null and objects that are not IDisposable and does nothing for them. Setting obj
        /// to null changes only the parameter, which is why callers such as Dispose clear their own
        /// fields afterwards.
        /// </summary>
        private static void DisposeIxxatVciObject(object obj)
        {
            if (null != obj)
            {
                if (obj is IDisposable idobj)
                {
                    idobj.Dispose();
                    obj = null;
                }
            }
        }

        /// <summary>
        /// Opens the bus access layer, then the channel socket, which is initialised and activated
        /// before the control socket is opened and configured by InitIxxatCtl. The bus access layer
        /// is released once both sockets are held in fields. Any failure disposes everything opened
        /// so far, device included, and rethrows with the original message folded into the new one.
        /// </summary>
        private void InitIxxatSocket(byte canNo, ComV3.BAUDRATE_CODE code)
        {
            IBalObject ixxatBal = null;

            try
            {
                ixxatBal = mDevice.OpenBusAccessLayer();
                // init CAN channel
                mCanChn = ixxatBal.OpenSocket(canNo, typeof(ICanChannel2)) as ICanChannel2;
                mCanChn.Initialize(1024, 128, 128, CanFilterModes.Inclusive, true);
                mReader = mCanChn.GetMessageReader();
                mReader.Threshold = 1;
                mWriter = mCanChn.GetMessageWriter();
                mWriter.Threshold = 0;
                mCanChn.Activate();
                // setup rx filter
                mCanCtl = ixxatBal.OpenSocket(canNo, typeof(ICanControl2)) as ICanControl2;
                InitIxxatCtl(code);
                DisposeIxxatVciObject(ixxatBal);
            }
            catch (Exception ex)
            {
                DisposeIxxatVciObject(ixxatBal);
                Dispose();
                throw new Exception("Error: Initializing socket failed, " + ex.Message);
            }
        }

        /// <summary>
        /// Resets the line, maps the baud code to an arbitration rate and a data rate, initialises
        /// the line with a filter for the identifier format in use, and starts it. For classic
        /// codes both rates are equal and no extended mode is set. For example, CAN_1m_FD_4m gives
        /// 1 Mbit/s arbitration and 4 Mbit/s data, with FastDataRate set and UseFd and UseBrs both
        /// true.
        /// </summary>
        private void InitIxxatCtl(ComV3.BAUDRATE_CODE code)
        {
            mCanCtl.ResetLine();
            CanOperatingModes mode = CanOperatingModes.Standard
                        | CanOperatingModes.ErrFrame;
            // Only one identifier format is enabled: extended replaces standard rather than adding
            // to it, and error frames are reported in both cases.
            if (MsgBaseExt) mode = CanOperatingModes.Extended | CanOperatingModes.ErrFrame;

            CanExtendedOperatingModes mode_ext = CanExtendedOperatingModes.Undefined;
            CanBitrate2 rate = CanBitrate2.Cia1000KBit;
            CanBitrate2 Brate = CanBitrate2.Cia1000KBit;
            UseBrs = false;
            switch (code)
            {
                case ComV3.BAUDRATE_CODE.CAN_1000k:
                    rate = CanBitrate2.Cia1000KBit;
                    Brate = CanBitrate2.Cia1000KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_800k:
                    rate = CanBitrate2.Cia800KBit;
                    Brate = CanBitrate2.Cia800KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_500k:
                    rate = CanBitrate2.Cia500KBit;
                    Brate = CanBitrate2.Cia500KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_250k:
                    rate = CanBitrate2.Cia250KBit;
                    Brate = CanBitrate2.Cia250KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_125k:
                    rate = CanBitrate2.Cia125KBit;
                    Brate = CanBitrate2.Cia125KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_1m:
                    mode_ext = CanExtendedOperatingModes.ExtendedDataLength;
                    rate = CanBitrate2.CANFD1000KBit;
                    Brate = CanBitrate2.CANFD1000KBit;
                    UseFd = true;
                    UseBrs = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_2m:
                    mode_ext = CanExtendedOperatingModes.ExtendedDataLength
                        | CanExtendedOperatingModes.FastDataRate;
                    rate = CanBitrate2.CANFD1000KBit;
                    Brate = CanBitrate2.CANFD2000KBit;
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_4m:
                    mode_ext = CanExtendedOperatingModes.ExtendedDataLength
                        | CanExtendedOperatingModes.FastDataRate;
                    rate = CanBitrate2.CANFD1000KBit;
                    Brate = CanBitrate2.CANFD4000KBit;
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_5m:
                    mode_ext = CanExtendedOperatingModes.ExtendedDataLength
                        | CanExtendedOperatingModes.FastDataRate;
                    rate = CanBitrate2.CANFD1000KBit;
                    Brate = CanBitrate2.CANFD5000KBit;
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_6m666:
                    mode_ext = CanExtendedOperatingModes.ExtendedDataLength
                        | CanExtendedOperatingModes.FastDataRate;
                    rate = CanBitrate2.CANFD1000KBit;
                    Brate = CanBitrate2.CANFD6667KBit;
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_8m:
                    mode_ext = CanExtendedOperatingModes.ExtendedDataLength
                        | CanExtendedOperatingModes.FastDataRate;
                    rate = CanBitrate2.CANFD1000KBit;
                    Brate = CanBitrate2.CANFD8000KBit;
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_10m:
                    mode_ext = CanExtendedOperatingModes.ExtendedDataLength
                        | CanExtendedOperatingModes.FastDataRate;
                    rate = CanBitrate2.CANFD1000KBit;
                    Brate = CanBitrate2.CANFD10000KBit;
                    UseFd = true;
                    UseBrs = true;
                    break;
                // An unknown code throws after ResetLine but before InitLine, so the line is left
                // unconfigured; the caller's catch then disposes the adapter.
                default:
                    throw new Exception("Wrong baudrate selected");
            }

            // RX filter mode
            if (MsgBaseExt)
            {
                // The frame format not in use is locked out entirely, so only frames of the
                // configured identifier width reach the acceptance filter.
                mCanCtl.InitLine(mode, mode_ext,
                        CanFilterModes.Lock, 0x000000,              // std frames blocked
                        CanFilterModes.Inclusive, 0x00000001,        // only accepted IDs pass
                        rate, Brate);
            }
            else
            {
                mCanCtl.InitLine(mode, mode_ext,
                        CanFilterModes.Inclusive, 0x00000001,       // only accepted IDs pass
                        CanFilterModes.Lock, 0x000000,              // ext frames blocked
                        rate, Brate);
            }
            // specific acceptance range
            if (MsgBaseExt)
            {
                // The identifier is shifted one bit left because the filter value carries an extra
                // low bit, and the mask covers all 30 (extended) or 12 (standard) bits, so only an
                // exact match with MsgBaseRx passes.
                mCanCtl.SetAccFilter(CanFilter.Ext, MsgBaseRx << 1, 0x3FFFFFFF);
            }
            else
            {
                mCanCtl.SetAccFilter(CanFilter.Std, MsgBaseRx << 1, 0xFFF);
            }

            // A StartLine failure is swallowed so that construction still succeeds; frames sent
            // before the line is up stay queued.
            try
            {
                mCanCtl.StartLine();
            }
            catch
            {
                // this fails if the CAN cable is not connected
            }
        }

        /// <summary>
        /// Builds an FD timing from an 80 MHz clock with prescaler 1 in both phases, where each bit
        /// is 1 + tseg1 + tseg2 time quanta. The arbitration phase is 1 + 63 + 16 = 80 quanta,
        /// which gives 1 Mbit/s. For the data phase, 31 and 8 give 40 quanta, or 2 Mbit/s, and 5
        /// and 2 give 8 quanta, or 10 Mbit/s.
        /// </summary>
        private static BitrateFD PeakFdBitrate(uint data_tseg1, uint data_tseg2, uint data_sjw)
        {
            return new BitrateFD(BitrateFD.ClockFrequency.Clock80MHz,
                                    1, 63, 16, 16,
                                    1, data_tseg1, data_tseg2, data_sjw);
        }

        /// <summary>
        /// Picks either a classic bit rate or an FD timing from the baud code, initialises PeakCh
        /// with it, and limits reception to MsgBaseRx. M20Rate is ignored in FD mode, and FdRate
        /// stays null in classic mode.
        /// </summary>
        private void InitPeakCtl(ComV3.BAUDRATE_CODE code)
        {
            Bitrate M20Rate = Bitrate.Pcan1000;
            BitrateFD FdRate = null;
            UseFd = false;
            UseBrs = false;

            switch (code)
            {
                case ComV3.BAUDRATE_CODE.CAN_1000k:
                    M20Rate = Bitrate.Pcan1000;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_800k:
                    M20Rate = Bitrate.Pcan800;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_500k:
                    M20Rate = Bitrate.Pcan500;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_250k:
                    M20Rate = Bitrate.Pcan250;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_125k:
                    M20Rate = Bitrate.Pcan125;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_1m:
                    FdRate = PeakFdBitrate(63, 16, 16);
                    UseFd = true;
                    UseBrs = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_2m:
                    FdRate = PeakFdBitrate(31, 8, 8);
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_4m:
                    FdRate = PeakFdBitrate(15, 4, 4);
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_5m:
                    FdRate = PeakFdBitrate(11, 4, 4);
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_6m666:
                    FdRate = PeakFdBitrate(8, 3, 3);
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_8m:
                    FdRate = PeakFdBitrate(7, 2, 2);
                    UseFd = true;
                    UseBrs = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_10m:
                    FdRate = PeakFdBitrate(5, 2, 2);
                    UseFd = true;
                    UseBrs = true;
                    break;
                default:
                    throw new Exception("Wrong baudrate selected");
            }

            // UseFd, set in the switch above, decides which Initialize overload runs, so the two
            // rate variables must agree with it.
            PcanStatus error = UseFd ?
                                Api.Initialize(PeakCh, FdRate)
                                : Api.Initialize(PeakCh, M20Rate);

            // On failure the vendor's English error text is logged and thrown, and the channel is
            // left uninitialised.
            if (PcanStatus.OK != error)
            {
                // An error occurred, get a text describing the error and show it
                Api.GetErrorText(error, out string err_text, OutputLanguage.English);
                string msg = "PEAK initialize error: " + err_text;
                LOG.Error(msg);
                throw new Exception(msg);
            }
            LOG.Info(String.Format("Peak '{0}' init successfull ({1})", PeakCh, UseFd ? (string)FdRate : M20Rate.ToString()));

            // The filter range runs from MsgBaseRx to MsgBaseRx, which admits exactly one
            // identifier of the chosen width.
            if (MsgBaseExt)
            {
                Api.FilterMessages(PeakCh, MsgBaseRx, MsgBaseRx, FilterMode.Extended);
            }
            else
            {
                Api.FilterMessages(PeakCh, MsgBaseRx, MsgBaseRx, FilterMode.Standard);
            }
        }

        /// <summary>
        /// Releases the Ixxat objects in the reverse order of opening: reader and writer, then the
        /// control socket after stopping the line, then the channel after deactivating it, and the
        /// device last. StopLine and Deactivate errors are ignored so cleanup always runs to the
        /// end. Fields are nulled, so a second call or a call on a half-built adapter finds nothing
        /// to release; PEAK Uninitialize runs on every call.
        /// </summary>
        public void Dispose()
        {
            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    DisposeIxxatVciObject(mReader); mReader = null;
                    DisposeIxxatVciObject(mWriter); mWriter = null;
                    try { if (null != mCanCtl) mCanCtl.StopLine(); }
                    catch { }
                    DisposeIxxatVciObject(mCanCtl);
                    mCanCtl = null;
                    try { if (null != mCanChn) mCanChn.Deactivate(); }
                    catch { }
                    DisposeIxxatVciObject(mCanChn);
                    mCanChn = null;
                    DisposeIxxatVciObject(mDevice);
                    mDevice = null;
                    break;
                case MsgCanFdAdapterType.PEAK:
                    Api.Uninitialize(PeakCh);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does not reconfigure the hardware; it only discards pending frames through Flush.
        /// </summary>
        public void ReInit()
        {
            Flush();
        }

        /// <summary>
        /// Ixxat frames are read and dropped until the reader reports none left, while PEAK resets
        /// the channel's queues.
        /// </summary>
        public void Flush()
        {
            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    ICanMessage2 msg = mFactory.CreateMsg(typeof(ICanMessage2)) as ICanMessage2;
                    while (mReader.ReadMessage(out msg)) { }     // flush receive buffer
                    break;
                case MsgCanFdAdapterType.PEAK:
                    Api.Reset(PeakCh);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends one data frame with MsgBaseTx, limited to 8 bytes in classic mode and 64 in FD
        /// mode, and data must hold at least len bytes. In FD mode len goes through DLC encoding
        /// and back, so the frame length becomes one that CAN FD can express (0–8, 12, 16, 20, 24,
        /// 32, 48 or 64). Bytes beyond len are sent as zeros.
        /// </summary>
        public void SendMsg(byte[] data, byte len)
        {
            if (!UseFd && len > 8) throw new ArgumentOutOfRangeException("len", string.Format("CAN 2.0: max 8 bytes ({0} requested)", len));
            if (UseFd && len > 64) throw new ArgumentOutOfRangeException("len", string.Format("CAN-FD: max 64 bytes ({0} requested)", len));
            // length following DLC conventions
            byte real_len = UseFd ? MsgFdCanChannel.CanMsgLenFromDlc(MsgFdCanChannel.CanMsgLenToDlc(len)) : len;

            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    ICanMessage2 txmsg = mFactory.CreateMsg(typeof(ICanMessage2)) as ICanMessage2;
                    txmsg.FrameType = CanMsgFrameType.Data;
                    txmsg.Identifier = MsgBaseTx;
                    txmsg.ExtendedFrameFormat = MsgBaseExt;
                    txmsg.ExtendedDataLength = UseFd;
                    txmsg.FastDataRate = UseFd && UseBrs;
                    // CAN-FD: frame length must be aligned as stated by the DLC
                    txmsg.DataLength = real_len;
                    for (int i = 0; i < real_len; i++) txmsg[i] = (i < len) ? data[i] : (byte)0;
                    // A full transmit FIFO or another refusal is only counted; the frame is
                    // dropped without an exception.
                    if (!mWriter.SendMessage(txmsg)) SendErrCnt++;
                    break;
                case MsgCanFdAdapterType.PEAK:
                    // The type passed here is replaced by MsgType below; only the FD flag given to
                    // the constructor matters.
                    var peak_msg = new PcanMessage(MsgBaseTx, MessageType.Standard, 0, null, UseFd);
                    var peak_can_type = MsgBaseExt ? MessageType.Extended : MessageType.Standard;
                    if (UseFd)
                    {
                        peak_can_type |= MessageType.FlexibleDataRate;
                        if (UseBrs)
                        {
                            peak_can_type |= MessageType.BitRateSwitch;
                        }
                    }
                    peak_msg.MsgType = peak_can_type;
                    // DLC: length with only the bits 3:0 having some meaning
                    peak_msg.DLC = MsgFdCanChannel.CanMsgLenToDlc(real_len);
                    for (int i = 0; i < real_len; i++) peak_msg.Data[i] = (i < len) ? data[i] : (byte)0;
                    var status = Api.Write(PeakCh, peak_msg);
                    if (status != PcanStatus.OK) SendErrCnt++;
                    break;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the Ixxat transmit FIFO has drained or the timeout
        /// expires, and gives no sign of which one happened.
        /// </summary>
        public void WaitForTxDone()
        {
            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    // The transmit FIFO is empty when all its slots are free. It is polled every
                    // millisecond, for at most TxDoneTimeoutMs. PEAK returns at once.
                    DateTime end = DateTime.Now.AddMilliseconds(TxDoneTimeoutMs);
                    while ((mWriter.Capacity != mWriter.FreeCount) && (DateTime.Now < end))
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Polls once without waiting. On success it copies the payload into data and sets len, so
        /// data needs room for 64 bytes in FD mode. A frame that fails the checks is consumed and
        /// lost, and the method reports false just as it does when nothing is queued.
        /// </summary>
        public bool ReceiveMsg(byte[] data, out byte len)
        {
            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    ICanMessage2 rxmsg = mFactory.CreateMsg(typeof(ICanMessage2)) as ICanMessage2;
                    // Remote and error frames (error frames are enabled in InitIxxatCtl) and other
                    // identifiers are rejected here despite the hardware filter.
                    if (mReader.ReadMessage(out rxmsg) &&
                            (rxmsg.FrameType == CanMsgFrameType.Data) &&
                            (rxmsg.Identifier == MsgBaseRx))
                    {
                        // the DLC tells the actual data length
                        len = rxmsg.DataLength;
                        // message header contains the actual length
                        for (int i = 0; i < len; i++) data[i] = rxmsg[i];
                        return true;
                    }
                    break;
                case MsgCanFdAdapterType.PEAK:
                    var status = Api.Read(PeakCh, out var peak_msg);
                    if (status == PcanStatus.OK)
                    {
                        // A frame passes only if it carries no type flag besides extended, FD,
                        // bit-rate switch and error-state indicator, its identifier width matches
                        // MsgBaseExt, and its identifier equals MsgBaseRx. For example, a standard
                        // FD frame with BRS and ID equal to MsgBaseRx passes when MsgBaseExt is
                        // false, while a remote or status frame fails the first test.
                        bool id_match = true;
                        bool is_ext = false;
                        var mtype = (int)peak_msg.MsgType;

                        // filter for Data frame, and compare IDs
                        id_match &= (mtype & ~((int)MessageType.Extended
                                    | (int)MessageType.FlexibleDataRate
                                    | (int)MessageType.BitRateSwitch
                                    | (int)MessageType.ErrorStateIndicator)) == 0;
                        is_ext = (mtype & (int)MessageType.Extended) == (int)MessageType.Extended;
                        id_match &= is_ext == MsgBaseExt;
                        id_match &= peak_msg.ID == MsgBaseRx;

                        if (id_match)
                        {
                            // get real length from DLC
                            len = MsgFdCanChannel.CanMsgLenFromDlc(peak_msg.DLC);

                            // read out whole buffer
                            Array.Copy((byte[])peak_msg.Data, data, len);
                            return true;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Every path that returns no frame also sets len to 0, as the out parameter requires.
            len = 0;
            return false;
        }
    }
}
