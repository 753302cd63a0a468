/*
 * Gives one CAN channel a single send and receive API, driven either by an Ixxat VCI4 device or by
 * a PEAK PCAN-Basic USB channel, chosen by the adapter type passed to the constructor. The
 * constructor stores the transmit identifier, the receive identifier and the extended-frame flag,
 * then opens the hardware and sets it up for the requested bit rate; for Ixxat it also empties the
 * receive queue. SendMsg writes one frame with the transmit identifier. ReceiveMsg polls for one
 * frame and returns only frames whose identifier equals the receive identifier. WaitForTxDone
 * blocks until the Ixxat writer FIFO drains. Dispose releases the hardware, and a failed Ixxat
 * socket setup calls it before rethrowing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


namespace Norlania.Com
{
    internal class CanAdapter
    {
        /// <summary>
        /// Picks the branch in every switch below; a value other than IXXAT or PEAK skips hardware
        /// setup, makes the other methods do nothing, and makes ReceiveMsg return false.
        /// </summary>
        MsgCanFdAdapterType Type;
        /// <summary>
        /// Identifier placed on every outgoing frame by SendMsg.
        /// </summary>
        uint                MsgBaseTx;
        /// <summary>
        /// Identifier used both for the hardware acceptance filter and for the software check in
        /// ReceiveMsg.
        /// </summary>
        uint                MsgBaseRx;
        /// <summary>
        /// Chooses 29-bit extended or 11-bit standard handling for the operating mode, the
        /// acceptance filters and outgoing frames.
        /// </summary>
        bool                MsgBaseExt;
        /// <summary>
        /// Set true only by the Ixxat FD bit-rate codes; InitPeakCtl always sets it false.
        /// </summary>
        public  bool        UseFd;
        /// <summary>
        /// Counts writes the driver rejected; SendMsg increments it instead of throwing.
        /// </summary>
        uint                SendErrCnt;
        const int           TxDoneTimeoutMs = 500;

        Ixxat.Vci4.IVciDevice            mDevice;
        Ixxat.Vci4.Bal.Can.ICanControl2  mCanCtl;
        Ixxat.Vci4.Bal.Can.ICanChannel2  mCanChn;
        Ixxat.Vci4.Bal.Can.ICanMessageWriter mWriter;
        Ixxat.Vci4.Bal.Can.ICanMessageReader mReader;
        Ixxat.Vci4.IMessageFactory       mFactory;
        /// <summary>
        /// PEAK always uses this one fixed USB channel.
        /// </summary>
        Peak.Can.Basic.PcanChannel       PeakCh = Peak.Can.Basic.PcanChannel.Usb01;

        #region publics

        public CanAdapter(ComV3.BAUDRATE_CODE baudcode, 
            uint msgbase_tx, uint msgbase_rx, bool msgbase_ext, MsgCanFdAdapterType type)
        {
            Type = type;
            MsgBaseTx = msgbase_tx;
            MsgBaseRx = msgbase_rx;
            MsgBaseExt = msgbase_ext;

            switch (type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    // Must run before InitIxxatSocket, because it sets mDevice and mFactory, and
                    // both the socket setup and the flush below depend on them.
                    SelectIxxatDevice();
                    // Socket 0 is the device's first CAN line. The channel is already active when
                    // this returns, so the following loop reads until ReadMessage returns false,
                    // discarding anything queued before construction ends.
                    InitIxxatSocket(0, baudcode);
                    // Flush the receive queue.
                    var rdmsg = (Ixxat.Vci4.Bal.Can.ICanMessage2)mFactory.CreateMsg(typeof(Ixxat.Vci4.Bal.Can.ICanMessage2));
                    while (mReader.ReadMessage(out rdmsg)) ;
                    break;
                case MsgCanFdAdapterType.PEAK:
                    // Also installs the receive filter; PEAK setup supports only the classic
                    // bit-rate codes.
                    InitPeakCtl(baudcode);
                    break;
            }
            // Reached only when hardware setup did not throw.
            SendErrCnt = 0;
        }
        #endregion // publics

        #region private functions - Ixxat
        /// <summary>
        /// Stores the first device the VCI server enumerates, and caches the server's message
        /// factory used for every read and write later. Any exception in this process is replaced
        /// by a generic no-device exception, so the driver's own message is lost.
        /// </summary>
        void SelectIxxatDevice()
        {
            Ixxat.Vci4.IVciDeviceManager deviceManager = null;
            Ixxat.Vci4.IVciDeviceList    deviceList = null;
            IEnumerator deviceListEnum = null;

            try
            {
                // Get a list of all available devices.
                deviceManager = Ixxat.Vci4.VciServer.Instance().DeviceManager;
                mFactory = Ixxat.Vci4.VciServer.Instance().MsgFactory;
                deviceList = deviceManager.GetDeviceList();

                deviceList = deviceManager.GetDeviceList();
                deviceListEnum = deviceList.GetEnumerator();

                deviceListEnum.MoveNext();

                // The as cast gives null when the entry is not an IVciDevice, and that null later
                // fails inside InitIxxatSocket's try block.
                mDevice = deviceListEnum.Current as Ixxat.Vci4.IVciDevice;

                // Only the lookup objects are released here; mDevice stays open until Dispose.
                DisposeIxxatVciObject(deviceManager);
                DisposeIxxatVciObject(deviceList);
                DisposeIxxatVciObject(deviceListEnum);
            }
            catch (System.Exception)
            {
                DisposeIxxatVciObject(deviceManager);
                DisposeIxxatVciObject(deviceList);
                DisposeIxxatVciObject(deviceListEnum);
                throw new System.Exception("Error: No USB-CAN device found");
            }
        }


        /// <summary>
        /// Disposes any argument that implements IDisposable and ignores null or non-disposable
        /// ones. Clearing the parameter affects only the local copy, so callers null their own
        /// fields afterwards, as Dispose does.
        /// </summary>
        private static void DisposeIxxatVciObject(object objToDispose)
        {
            if (objToDispose != null)
            {
                IDisposable disposable = objToDispose as IDisposable;

                if (disposable != null)
                {
                    disposable.Dispose();
                    objToDispose = null;
                }
            }
        }


        /// <summary>
        /// Opens the bus access layer, then opens the channel socket on line canNo, sizes its
        /// FIFOs, gets the reader and writer, and activates the channel. It then opens the control
        /// socket and configures the line through InitIxxatCtl. On any failure, Dispose releases
        /// whatever was opened so far, and a new exception carrying the inner message is thrown.
        /// </summary>
        void InitIxxatSocket(byte canNo, ComV3.BAUDRATE_CODE code)
        {
            Ixxat.Vci4.Bal.IBalObject balayer = null;
            try
            {
                balayer = mDevice.OpenBusAccessLayer();
                mCanChn = balayer.OpenSocket(canNo, typeof(Ixxat.Vci4.Bal.Can.ICanChannel2)) as Ixxat.Vci4.Bal.Can.ICanChannel2;

                // initialize the can communication.
                mCanChn.Initialize(1024,      //ushort ReceiveFifoSize
                                     128,
                                     128,
                                     Ixxat.Vci4.Bal.Can.CanFilterModes.Inclusive, 
                                     true);

                // get the message reader and message writer
                mReader = mCanChn.GetMessageReader();
                mReader.Threshold = 1;
                mWriter = mCanChn.GetMessageWriter();
                mWriter.Threshold = 0;

                // Activate the CAN channel.
                mCanChn.Activate();

                // The control socket is opened after the channel is active; InitIxxatCtl needs
                // mCanCtl set before it can run.
                mCanCtl = balayer.OpenSocket(canNo, typeof(Ixxat.Vci4.Bal.Can.ICanControl2)) as Ixxat.Vci4.Bal.Can.ICanControl2;

                InitIxxatCtl(code);

                // The channel and control sockets stay usable after the bus access layer object is
                // released.
                DisposeIxxatVciObject(balayer);
            }
            catch (System.Exception ex)
            {
                DisposeIxxatVciObject(balayer);
                // Dispose takes the Ixxat branch because the constructor set Type first; fields
                // that were never opened are still null and are skipped.
                Dispose();
                throw new System.Exception("Error: Initializing socket failed, " + ex.Message);
            }
        }
        /// <summary>
        /// Resets the line, chooses the operating mode from MsgBaseExt, and maps the baud code to
        /// nominal and data-phase bit rates and to UseFd. It then initialises the line, sets one
        /// acceptance filter for MsgBaseRx, and starts the line. An unknown code throws after
        /// ResetLine has run, before the line is configured again.
        /// </summary>
        void InitIxxatCtl(ComV3.BAUDRATE_CODE code)
        {
            mCanCtl.ResetLine();
            Ixxat.Vci4.Bal.Can.CanOperatingModes opmode =
                Ixxat.Vci4.Bal.Can.CanOperatingModes.Standard | Ixxat.Vci4.Bal.Can.CanOperatingModes.ErrFrame;
            if (MsgBaseExt == true)
            {   // when use extended frame
                // Extended replaces Standard rather than being added to it; ErrFrame is kept in
                // both modes.
                opmode = Ixxat.Vci4.Bal.Can.CanOperatingModes.Extended | Ixxat.Vci4.Bal.Can.CanOperatingModes.ErrFrame;
            }
            // Stays Undefined for classic rates; only the FD codes switch it to
            // ExtendedDataLength.
            Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes exopmode =
                Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.Undefined;

            Ixxat.Vci4.Bal.Can.CanBitrate2 btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
            Ixxat.Vci4.Bal.Can.CanBitrate2 btrFd  = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
            // Example: CAN_1m_FD_4m gives a 1000 kbit/s nominal rate, a 4000 kbit/s data-phase
            // rate, ExtendedDataLength and UseFd true. The classic codes set both rates to the
            // same value and UseFd false.
            switch (code)
            {
                case ComV3.BAUDRATE_CODE.CAN_1000k:
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_800k:
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia800KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia800KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_500k:
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia500KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia500KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_250k:
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia250KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia250KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_125k:
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia125KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia125KBit;
                    UseFd = false;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_1m:
                    exopmode = Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.ExtendedDataLength;
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    UseFd = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_2m:
                    exopmode = Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.ExtendedDataLength;
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.CANFD2000KBit;
                    UseFd = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_4m:
                    exopmode = Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.ExtendedDataLength;
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.CANFD4000KBit;
                    UseFd = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_5m:
                    exopmode = Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.ExtendedDataLength;
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.CANFD5000KBit;
                    UseFd = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_6m666:
                    exopmode = Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.ExtendedDataLength;
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.CANFD6667KBit;
                    UseFd = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_8m:
                    exopmode = Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.ExtendedDataLength;
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.CANFD8000KBit;
                    UseFd = true;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_1m_FD_10m:
                    exopmode = Ixxat.Vci4.Bal.Can.CanExtendedOperatingModes.ExtendedDataLength;
                    btrNom = Ixxat.Vci4.Bal.Can.CanBitrate2.Cia1000KBit;
                    btrFd = Ixxat.Vci4.Bal.Can.CanBitrate2.CANFD10000KBit;
                    UseFd = true;
                    break;
                default:
                    throw new System.Exception("Wrong baudrate selected");
            }
            // The first filter pair is Lock with size 0 and the second is Inclusive with size 1;
            // the standard branch swaps the two pairs. In both branches this matches the single
            // filter set just below.
            if (MsgBaseExt == true)
            {   // initialize line parameters when use extended frame
                mCanCtl.InitLine(opmode, exopmode, // op,ex mode
                    Ixxat.Vci4.Bal.Can.CanFilterModes.Lock,
                    0,
                    Ixxat.Vci4.Bal.Can.CanFilterModes.Inclusive,
                    1,
                    btrNom, btrFd); // Bit rate
            }
            else
            {
                mCanCtl.InitLine(opmode, exopmode, // op,ex mode
                    Ixxat.Vci4.Bal.Can.CanFilterModes.Inclusive,
                    1,
                    Ixxat.Vci4.Bal.Can.CanFilterModes.Lock,
                    0,
                    btrNom, btrFd); // Bit rate
            }

            if (MsgBaseExt == true)
            {   // single extended filter
                // 0x3FFFFFFF covers 30 bits. The identifier is shifted up one bit, so its 29 bits
                // sit at mask bits 1 to 29, and bit 0 of the value is zero and is compared too.
                // Example: MsgBaseRx 0x1234 gives the filter value 0x2468.
                uint mask = (uint)((1 << 30) - 1);
                mCanCtl.SetAccFilter(Ixxat.Vci4.Bal.Can.CanFilter.Ext, MsgBaseRx << 1, mask);
            }
            else
            {
                // 0xFFF covers 12 bits: the 11 standard identifier bits moved up by one, plus bit
                // 0. Example: MsgBaseRx 0x123 gives the filter value 0x246.
                uint mask = (uint)((1 << 12) - 1);
                mCanCtl.SetAccFilter(Ixxat.Vci4.Bal.Can.CanFilter.Std, MsgBaseRx << 1, mask);
            }

            // start the controller.
            try
            {
                mCanCtl.StartLine();
            }
            catch
            {
            }
        }
        #endregion

        #region PEAK

        /// <summary>
        /// Supports only the five classic rates; FD codes reach the default branch and throw. On
        /// failure the driver status is turned into English text, which is both logged and thrown.
        /// On success the receive filter is set.
        /// </summary>
        void InitPeakCtl(ComV3.BAUDRATE_CODE code)
        {
            UseFd = false;
            Peak.Can.Basic.Bitrate bitrate;
            switch (code)
            {
                case ComV3.BAUDRATE_CODE.CAN_1000k:
                    bitrate =  Peak.Can.Basic.Bitrate.Pcan1000;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_800k:
                    bitrate =  Peak.Can.Basic.Bitrate.Pcan800;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_500k:
                    bitrate = Peak.Can.Basic.Bitrate.Pcan500;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_250k:
                    bitrate = Peak.Can.Basic.Bitrate.Pcan250;
                    break;
                case ComV3.BAUDRATE_CODE.CAN_125k:
                    bitrate = Peak.Can.Basic.Bitrate.Pcan125;
                    break;
                default:
                    throw new System.Exception("Wrong baudrate selected");
            }
            var ret = Peak.Can.Basic.Api.Initialize(PeakCh, bitrate);
            if (ret != Peak.Can.Basic.PcanStatus.OK)
            {
                var ret1 = Peak.Can.Basic.Api.GetErrorText(ret, out string text, Peak.Can.Basic.OutputLanguage.English);
                var info = "PEAK initialize error: " + text;
                LOG.Error(info);
                throw new System.Exception(info);
            }
            LOG.Info(string.Format($"Peak '{PeakCh}' init successfull"));
            if (MsgBaseExt)
            {
                // The same value is passed as the range start and end, so the filter admits
                // exactly one identifier.
                Peak.Can.Basic.Api.FilterMessages(PeakCh, MsgBaseRx, MsgBaseRx,
                    Peak.Can.Basic.FilterMode.Extended);
            }
            else
            {
                Peak.Can.Basic.Api.FilterMessages(PeakCh, MsgBaseRx, MsgBaseRx,
                    Peak.Can.Basic.FilterMode.Standard);
            }
        }

        #endregion // PEAK


        #region CAN API

        /// <summary>
        /// Releases resources in this order: reader, writer, stop and release the control socket,
        /// deactivate and release the channel, then the device. Errors from StopLine and Deactivate
        /// are ignored so the remaining objects still get released. Each field is nulled, so a
        /// second call or a call after a partial setup skips what is already gone.
        /// </summary>
        public void Dispose() // close the can 
        {
            switch(Type)
            {
                case MsgCanFdAdapterType.IXXAT:

                    DisposeIxxatVciObject(mReader);
                    mReader = null;

                    DisposeIxxatVciObject(mWriter);
                    mWriter = null;
                    try
                    {
                        if (mCanCtl != null) mCanCtl.StopLine();
                    }
                    catch 
                    {
                    }
                    DisposeIxxatVciObject(mCanCtl);
                    mCanCtl = null;
                    try
                    {
                        if (mCanChn != null) mCanChn.Deactivate();
                    }
                    catch
                    { 
                    }
                    DisposeIxxatVciObject(mCanChn);
                    mCanChn = null;
                    DisposeIxxatVciObject(mDevice);
                    mDevice = null;
                    break;
                case MsgCanFdAdapterType.PEAK:
                    // PEAK holds no objects here; only the channel is uninitialised.
                    Peak.Can.Basic.Api.Uninitialize(PeakCh);
                    break;
            }
        }

        /// <summary>
        /// Only flushes; the hardware is not opened or configured again.
        /// </summary>
        public void ReInit()
        {
            Flush();
        }

        /// <summary>
        /// For Ixxat, drains the reader by reading until it reports no message. For PEAK, calls the
        /// PCAN-Basic Reset on the channel.
        /// </summary>
        public void Flush()
        {
            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    // flush the message queue in reader.
                    var rdmsg = (Ixxat.Vci4.Bal.Can.ICanMessage2)mFactory.CreateMsg(typeof(Ixxat.Vci4.Bal.Can.ICanMessage2));
                    while (mReader.ReadMessage(out rdmsg)) ;
                    break;
                case MsgCanFdAdapterType.PEAK:
                    Peak.Can.Basic.Api.Reset(PeakCh);
                    break;
            }
        }

        /// <summary>
        /// data must hold at least len bytes. A rejected write does not throw; it only increments
        /// SendErrCnt. The call returns once the frame is handed to the driver, and WaitForTxDone
        /// is the way to wait for it to leave the Ixxat FIFO.
        /// </summary>
        public void SendMsg(byte[] data, byte len)
        {   // send one message(len bytes ) to CAN
            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    // create a message instance.
                    Ixxat.Vci4.Bal.Can.ICanMessage2 canmsg = (Ixxat.Vci4.Bal.Can.ICanMessage2) mFactory.CreateMsg(typeof(Ixxat.Vci4.Bal.Can.ICanMessage2));

                    // prepare message (less frequently change)
                    canmsg.FrameType = Ixxat.Vci4.Bal.Can.CanMsgFrameType.Data;
                    // Every frame carries MsgBaseTx, with the format taken from MsgBaseExt.
                    canmsg.Identifier = MsgBaseTx;
                    canmsg.ExtendedFrameFormat = MsgBaseExt;

                    // prepare message (frequently change)
                    int i;
                    for (i = 0; i < len; i++)
                    {
                        canmsg[i] = data[i];
                    }
                    // The length is set after the payload bytes are copied in.
                    canmsg.DataLength = len;

                    // send message.
                    if (mWriter.SendMessage(canmsg) == false)
                    {   // send fail
                        SendErrCnt++;
                    }

                    break;
                case MsgCanFdAdapterType.PEAK:
                    Peak.Can.Basic.PcanMessage msg;
                    msg = new Peak.Can.Basic.PcanMessage(MsgBaseTx, Peak.Can.Basic.MessageType.Standard,
                        0, null, MsgBaseExt);
                    for(int k=0; k<len; k++)
                    {
                        msg.Data[k] = data[k];
                    }
                    // The DLC is computed from the byte count by MsgFdCanChannel.CanMsgLenToDlc,
                    // the counterpart of the CanMsgLenFromDlc call in ReceiveMsg.
                    msg.DLC = MsgFdCanChannel.CanMsgLenToDlc(len);

                    // Any status other than OK counts as one failed send; the frame is not
                    // retried.
                    var ret = Peak.Can.Basic.Api.Write(PeakCh, msg);
                    if (ret != Peak.Can.Basic.PcanStatus.OK)
                    {   // send fail
                        SendErrCnt++;
                    }
                    break;
            }
            return;
        }
        /// <summary>
        /// Returns once the writer FIFO holds no queued messages, checking every millisecond, or
        /// after TxDoneTimeoutMs while frames stay queued (cable unplugged, controller bus-off).
        /// </summary>
        public void WaitForTxDone()
        {   // waiting for all message is send
            switch (Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    // The deadline uses local wall-clock time. The FIFO is empty when FreeCount
                    // equals Capacity. When the timeout ends the wait, the method returns
                    // normally, giving the caller no sign of it.
                    DateTime end = DateTime.Now.AddMilliseconds(TxDoneTimeoutMs);
                    while ((mWriter.Capacity != mWriter.FreeCount) && (DateTime.Now < end))
                    {
                        Thread.Sleep(1);
                    }
                    break;
                case MsgCanFdAdapterType.PEAK:
                    // do-nothing - bcs. PCAN always send imediatelly
                    break;
            }
        }

        /// <summary>
        /// Never blocks and reads at most one frame. A frame that is read but rejected is consumed
        /// and dropped. Both a rejected frame and an empty queue return false with len 0, so
        /// callers usually poll in a loop.
        /// </summary>
        public bool ReceiveMsg(byte[] data, out byte len)
        {   // receive one message frame. 
            switch(Type)
            {
                case MsgCanFdAdapterType.IXXAT:
                    var rxmsg = (Ixxat.Vci4.Bal.Can.ICanMessage2)mFactory.CreateMsg(typeof(Ixxat.Vci4.Bal.Can.ICanMessage2));
                    if (mReader.ReadMessage(out rxmsg) == true)
                    {
                        // Error frames, enabled by ErrFrame in InitIxxatCtl, and any other
                        // non-data frames are dropped here along with frames carrying other
                        // identifiers.
                        if ((rxmsg.FrameType == Ixxat.Vci4.Bal.Can.CanMsgFrameType.Data)
                            && (rxmsg.Identifier == MsgBaseRx))
                        {
                            len = rxmsg.DataLength;
                            for (int i = 0; i < len; i++)
                            {
                                data[i] = rxmsg[i];
                            }
                            return true;
                        }
                    }
                    break;
                case MsgCanFdAdapterType.PEAK:
                    if(Peak.Can.Basic.Api.Read(PeakCh, out Peak.Can.Basic.PcanMessage RxMsg)== Peak.Can.Basic.PcanStatus.OK)
                    {
                        bool isStdMsg = (RxMsg.MsgType == Peak.Can.Basic.MessageType.Standard);
                        bool isExtMsg = (RxMsg.MsgType == Peak.Can.Basic.MessageType.Extended);
                        bool isFdMsg  = (RxMsg.MsgType == Peak.Can.Basic.MessageType.FD);

                        // The bitwise or evaluates all three flags. Other message types are
                        // dropped, and only the identifier value is compared, not whether it is
                        // standard or extended.
                        if ((isStdMsg|isExtMsg|isFdMsg) && (RxMsg.ID == MsgBaseRx))
                        {   // if msg is std,ext or fd type && equalt to th response ID
                            // The byte count is decoded from the DLC, and Array.Copy throws if
                            // data is shorter than that count.
                            len = MsgFdCanChannel.CanMsgLenFromDlc(RxMsg.DLC);
                            System.Array.Copy(RxMsg.Data, data, len);
                            return true;
                        }
                    }
                    break;
            }
            // Reached when nothing was read, when the frame was rejected, or when Type matches no
            // branch.
            len = 0;
            return false;
        }
        #endregion
    }
}
