/*
 * Puts an IXXAT VCI4 CAN adapter behind IMedium. Start takes the first device the VCI device
 * manager lists, opens CAN channel 0, then sets up the line at the constructor's baud rate in
 * kbit/s. The reader, writer and factory fields stay null until Start succeeds and are null again
 * after Stop, so the other members depend on that call order. Reset sets up the line again without
 * reopening the channel.
 */
using System;
using System.Collections;
using Ixxat.Vci4;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;

namespace CanOpenViewer
{
	class CanbusMedium : IMedium
	{
		uint Baudrate;
		byte NodeId;
		/// <summary>
		/// Stays 1.0 until InitCtl derives it from the channel's timestamp clock.
		/// </summary>
		double BitTime = 1.0;

		IVciDevice mDevice;
		ICanControl mCanCtl;
		ICanChannel mCanChn;
		ICanMessageWriter mWriter;
		ICanMessageReader mReader;
		IMessageFactory mFactory;

		public CanbusMedium(uint baudrate, byte node_id)
		{
			Baudrate = baudrate;
			NodeId = node_id;
		}

		// interface =============================================================

		public void Start()
		{
			SelectDevice();
			InitSocket(0);

			// Clean the receive FIFO
			ICanMessage dummyMsg = (ICanMessage)mFactory.CreateMsg(typeof(ICanMessage));
			// Discards every frame already queued, so the first ReadMessage after Start sees only
			// new traffic.
			while (mReader.ReadMessage(out dummyMsg))
			{
			}		
		}

		public void Stop()
		{
			DisposeCanObjects();
		}

		public void WriteMessage(ICanMessage msg)
		{
			mWriter.SendMessage(msg);
		}

		public bool ReadMessage(out ICanMessage msg)
		{
			return mReader.ReadMessage(out msg);
		}

		public double GetBitTime()
		{
			return BitTime;
		}

		public int ReadFillCount()
		{
			return mReader.FillCount;
		}

		public ICanMessage CreateMsg()
		{
			return (ICanMessage)mFactory.CreateMsg(typeof(ICanMessage));
		}

		/* ==== Support ======================================================== */

		private void SelectDevice()
		{
			IVciDeviceManager selector = null;
			IVciDeviceList deviceList = null;
			IEnumerator devEnum = null;

			// Any exception here, including one raised when no device is listed, is replaced by
			// the same generic message.
			try
			{
				selector = VciServer.Instance().DeviceManager;

				mFactory = VciServer.Instance().MsgFactory;

				deviceList = selector.GetDeviceList();
				deviceList = selector.GetDeviceList();
				devEnum = deviceList.GetEnumerator();
				devEnum.MoveNext();
				mDevice = devEnum.Current as IVciDevice;

				// Only the device is kept open, until DisposeCanObjects releases it.
				DisposeVciObject(selector);
				DisposeVciObject(deviceList);
				DisposeVciObject(devEnum);
			}
			catch (Exception)
			{
				DisposeVciObject(selector);
				DisposeVciObject(deviceList);
				DisposeVciObject(devEnum);

				throw new Exception("Error: No USB-CAN device found");
			}

		}

		private static void DisposeVciObject(object obj)
		{
			if (obj != null)
			{
				IDisposable d = obj as IDisposable;
				if (d != null)
				{
					d.Dispose();
					// Clears only the local parameter, so callers null their own fields.
					obj = null;
				}
			}
		}

		private void InitSocket(byte canNo)
		{
			IBalObject balObj = null;

			try
			{
				balObj = mDevice.OpenBusAccessLayer();

				mCanChn = balObj.OpenSocket(canNo, typeof(ICanChannel)) as ICanChannel;
				// The first two arguments size the receive and transmit FIFOs in messages.
				mCanChn.Initialize(1024, 128, true);

				mReader = mCanChn.GetMessageReader();
				mReader.Threshold = 1;

				mWriter = mCanChn.GetMessageWriter();
				mWriter.Threshold = 1;

				mCanChn.Activate();

				mCanCtl = balObj.OpenSocket(canNo, typeof(ICanControl)) as ICanControl;

				// Runs after the channel is active, because InitCtl reads the channel's clock
				// values to compute BitTime.
				InitCtl();

				DisposeVciObject(balObj);

			}
			catch (Exception e)
			{
				DisposeVciObject(balObj);
				// Also releases the device, so a retry must go through Start, which selects the
				// device again.
				DisposeCanObjects();

				throw new Exception("Error: Initializing socket failed, " + e.Message);
			}
		}

		private void InitCtl()
		{
			mCanCtl.ResetLine();

			// For example, 500 selects Cia500KBit, while 100 throws, and InitSocket reports it as
			// "Initializing socket failed, Wrong baudrate selected".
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
			// Accepts every standard-identifier frame.
			mCanCtl.SetAccFilter(CanFilter.Std, (uint)CanAccCode.All, (uint)CanAccMask.All);

			mCanCtl.StartLine();

			// Gives seconds per timestamp tick; for example, a clock of 36000000 Hz with divisor
			// 36 gives 1000000 ticks per second and BitTime 0.000001.
			BitTime = 1.0 / (mCanChn.ClockFrequency / mCanChn.TimeStampCounterDivisor);
		}

		public void Reset()
		{
			// Needs the control and channel opened by a successful Start.
			InitCtl();
		}

		/// <summary>
		/// Release all CAN objects in the correct order.
		/// </summary>
		private void DisposeCanObjects()
		{
			// Nulling each field after release makes a repeated Stop harmless, because
			// DisposeVciObject skips null.
			DisposeVciObject(mReader);
			mReader = null;
			DisposeVciObject(mWriter);
			mWriter = null;
			DisposeVciObject(mCanChn);
			mCanChn = null;
			DisposeVciObject(mCanCtl);
			mCanCtl = null;

			DisposeVciObject(mDevice);
			mDevice = null;
		}
	}
}
