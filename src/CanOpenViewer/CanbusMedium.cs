/*
 * Wraps an IXXAT VCI USB-CAN adapter as an IMedium. Start picks the first listed device and opens
 * a channel socket and a control socket on controller 0. It then brings the line up at the
 * requested baud rate and empties the receive queue. After that, reads, writes and message
 * creation go straight to the channel's reader, writer and the VCI message factory. Every member
 * except the constructor and GetBitTime uses fields that are null until Start has run, and Stop
 * nulls them again.
 */
using Ixxat.Vci4;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;
using System;
using System.Collections;
using System.Collections.Generic;


namespace CanOpenViewer
{
    class CanbusMedium : IMedium
    {
        /// <summary>
        /// In kbit/s; InitCtl throws for any value outside its switch.
        /// </summary>
        private UInt32 Baudrate;
        private Byte NodeId;
        /// <summary>
        /// Seconds per hardware timestamp tick; it stays 1.0 until InitCtl sets it.
        /// </summary>
        private double BitTime = 1.0;

        /// <summary>
        /// All of these are null until Start, and Stop resets the CAN objects to null.
        /// </summary>
        private IVciDevice mDevice;
        private ICanControl mCanCtl;
        private ICanChannel mCanChn;
        private ICanMessageWriter mWriter;
        private ICanMessageReader mReader;
        private IMessageFactory mFactory;

        public CanbusMedium( UInt32 baudrate, Byte node_id )
        {
            Baudrate = baudrate;
            NodeId = node_id;
        }

        public void Start( )
        {
            SelectDevice();
            InitSocket(0);
            // Reads until ReadMessage returns false, so frames queued before Start are never
            // handed to callers; the created message is only a target for the out parameter.
            ICanMessage msg = (ICanMessage)mFactory.CreateMsg(typeof(ICanMessage));
            while (mReader.ReadMessage(out msg)) ; // Dummy read empty buffer
        }

        public void Stop( )
        {
            DisposeCanObjects();
        }

        public void WriteMessage(ICanMessage msg )
        {
            mWriter.SendMessage(msg);
        }

        /// <summary>
        /// Returns false when no frame is waiting, which the drain loop in Start relies on.
        /// </summary>
        public bool ReadMessage(out ICanMessage msg )
        {
            return mReader.ReadMessage(out msg);
        }

        public double GetBitTime()
        {
            return BitTime;
        }

        /// <summary>
        /// Number of received frames currently queued in the reader.
        /// </summary>
        public int ReadFillCount()
        {
            return mReader.FillCount;
        }

        /// <summary>
        /// Callers fill this message and pass it to WriteMessage.
        /// </summary>
        public ICanMessage CreateMsg()
        {
            return (ICanMessage)mFactory.CreateMsg(typeof(ICanMessage));
        }



        /// <summary>
        /// Selects IXXAT can dongle
        /// </summary>
        private void SelectDevice()
        {
            // Declared outside the try so the catch can release whichever of them was already
            // obtained.
            IVciDeviceManager devManager = null;
            IVciDeviceList     devList = null;
            IEnumerator        enumerator = null;

            try
            {
                devManager = (IVciDeviceManager)VciServer.Instance().DeviceManager;
                mFactory = (IMessageFactory)VciServer.Instance().MsgFactory;
                                
                devList = (IVciDeviceList) devManager.GetDeviceList();
                devList = (IVciDeviceList)devManager.GetDeviceList();
                enumerator = devList.GetEnumerator();
                // Takes the first listed device; any exception in this block is reported as no
                // device found.
                enumerator.MoveNext();
                mDevice = (IVciDevice)enumerator.Current;

                // Only the selected device is kept; the manager, list and enumerator are released
                // here.
                DisposeVciObject(devManager);
                DisposeVciObject(devList);
                DisposeVciObject(enumerator);
            }
            catch (Exception )
            {
                DisposeVciObject(devManager);
                DisposeVciObject(devList);
                DisposeVciObject(enumerator);

                throw new System.Exception("Error: No USB-CAN device found");
            }
        }


        /// <summary>
        /// Releases only objects implementing IDisposable; null and other objects are ignored.
        /// </summary>
        private static void DisposeVciObject(Object obj)
        {
            if (null != obj)
            {
                IDisposable objDisposable = obj as IDisposable;
                if (null != objDisposable)
                {
                    objDisposable.Dispose();
                    obj = null;
                }
            }
        }

        private void InitSocket(Byte canNo)
        {
            IBalObject balObj = null;
            try
            {
                balObj = mDevice.OpenBusAccessLayer();
                mCanChn = (ICanChannel)balObj.OpenSocket(canNo, typeof(ICanChannel));


                // Receive FIFO of 1024 entries, transmit FIFO of 128, exclusive use of the
                // channel.
                mCanChn.Initialize((UInt16)(1 << 10), (UInt16)(1 << 7), true);

                mReader = mCanChn.GetMessageReader();
                mReader.Threshold = 1;
                mWriter = mCanChn.GetMessageWriter();
                mWriter.Threshold = 1;

                // The channel is active before the control socket starts the line, so no early
                // frame is lost.
                mCanChn.Activate();

                mCanCtl = (ICanControl)balObj.OpenSocket(canNo, typeof(ICanControl));
                InitCtl();
                // Both sockets stay open in fields after the bus access layer object is released.
                DisposeVciObject(balObj);
            }
            catch (Exception ex)
            {
                DisposeVciObject(balObj);
                throw new System.Exception("Error: Initializing socket failed, " + ex.Message);
            }
        }

        /// <summary>
        /// ResetLine first so Reset can reconfigure a running line; for example 500 selects
        /// Cia500KBit, while 100 throws.
        /// </summary>
        private void InitCtl()
        {
            mCanCtl.ResetLine();
            switch (Baudrate)
            {
                case 1000: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia1000KBit); break;
                case 800: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia800KBit); break;
                case 500: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia500KBit); break;
                case 250: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia250KBit); break;
                case 125: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia125KBit); break;
                case 50: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia50KBit); break;
                case 20: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia20KBit); break;
                case 10: mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.ErrFrame, CanBitrate.Cia10KBit); break;
                default: throw new Exception("Wrong baudrate selected");
            }

            // Code 0 with mask 0 accepts every standard identifier.
            mCanCtl.SetAccFilter(CanFilter.Std, 0, 0);
            mCanCtl.StartLine();
            // For example, a 24000000 Hz clock with divisor 24 gives 1000000 ticks per second and
            // a BitTime of 0.000001 s.
            BitTime = 1.0 / (mCanChn.ClockFrequency / mCanChn.TimeStampCounterDivisor);
        }

        /// <summary>
        /// Reinitialises the line on the existing control socket, so Start must have run.
        /// </summary>
        public void Reset()
        {
            InitCtl( );
        }

        /// <summary>
        /// Reader and writer are released before their channel, and the device last; a second call
        /// only meets nulls.
        /// </summary>
        private void DisposeCanObjects()
        {
            DisposeVciObject(mReader);
            this.mReader = null;
            DisposeVciObject(this.mWriter);
            this.mWriter = null;
            DisposeVciObject(this.mCanChn);
            this.mCanChn = null;
            DisposeVciObject(this.mCanCtl);
            this.mCanCtl = null;
            DisposeVciObject(this.mDevice);
            mDevice = null;
        }


        
    }
}
