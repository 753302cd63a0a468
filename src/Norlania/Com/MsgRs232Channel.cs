namespace Norlania.Com
{
	using System;
	using System.IO;
	using System.IO.Ports;
	using Norlania.Com;

	public class MsgRs232Channel : MsgBaseChannel
	{
		public SafeSerialPort Port;

		private byte[] buffer = new byte[2048];

		private double char_delay;

		private int delay_35_ms;

		private Parity parity;

		public readonly int MinWaitMs;
		public readonly int InterNBit;
		public readonly bool PreLen;

		private TextWriter LogFile;

		public MsgRs232Channel(string comport, int baudrate, int nbit, StopBits bit, Parity par, int min_wait_ms, int inter_nbit, bool pre_len)
		{
			Port = new SafeSerialPort(comport, baudrate, par, nbit, bit);
			Port.Handshake = Handshake.None;
			Port.Open();

			this.MinWaitMs = min_wait_ms;
			this.InterNBit = inter_nbit;
			this.PreLen = pre_len;

			this.parity = par;
			UpdateTimings(baudrate);
		}

		/// <summary> Baudrate change </summary>
		public override bool ChangeBaudrate(ComV3.BAUDRATE_CODE code)
		{
			return ChangeBaudrate(code, parity);
		}

		/// <summary> Change baudrate including parity </summary>
		public bool ChangeBaudrate(ComV3.BAUDRATE_CODE code, Parity new_par)
		{
			try
			{
				// Locking the port keeps baud rate, parity and derived timings changed together.
				lock (Port)
				{
					int new_baud = ComV3.DecodeNomBaudrate(code);
					Port.BaudRate = new_baud;
					Port.Parity = new_par;
					parity = new_par;
					UpdateTimings(new_baud);
				}
			}
			catch
			{
				// Any failure while applying the new settings is reported as false; settings
				// applied before the failure are not rolled back.
				return false;
			}

			return true;
		}

		public override void Dispose()
		{
			Port.Close();
			LogData = false;
		}

		public override bool ReInit()
		{
			// Returns false without reopening when the port was never opened or is already closed.
			if (Port == null || !Port.IsOpen) { return false; }

			// the only stable way of toogling the RS232 and have everything working
			string port_orig = Port.PortName;
			int baudrate_orig = Port.BaudRate;
			Parity parity_orig = Port.Parity;
			int nbit_orig = Port.DataBits;
			StopBits stop_orig = Port.StopBits;
			Port.Close();
			// The port is rebuilt from the saved settings rather than reopened, so any baud rate
			// or parity change made before is kept.
			Port = new SafeSerialPort(port_orig, baudrate_orig, parity_orig, nbit_orig, stop_orig);
			Port.Handshake = Handshake.None;
			Port.Open();

			return true;
		}

		public override bool LogData
		{
			get { return LogFile != null; }
			set
			{
				if (value && LogFile == null)
				{
					// The dump file is named after the port and appended to across runs.
					LogFile = new StreamWriter(Port.PortName + "_data_dump.log", true);
					LogFile.WriteLine();
					LogFile.WriteLine(" *****************");
					LogFile.WriteLine(" ** {0}, LOG Started on {1}", this.ToString(), DateTime.Now.ToString("HH:mm:ss.fff"));
					LogFile.WriteLine();
				}
				if (!value && LogFile != null)
				{
					LogFile.Close();
					LogFile = null;
				}
			}
		}

		public override void WriteRequest(byte device_addr, byte function, byte[] data, int ndata)
		{
			// Raising the timer resolution to 1 ms keeps Sleep close to the requested short
			// interval instead of the default tick.
			timeBeginPeriod(1);
			// Bus silence of 3.5 character times before sending marks the start of a new frame for
			// the device.
			System.Threading.Thread.Sleep(delay_35_ms);
			timeEndPeriod(1);

			buffer[0] = device_addr;
			buffer[1] = function;
			Array.Copy(data, 0, buffer, 2, ndata);

			// compute and add CRC
			ushort crc = MsgBaseChannel.CalculateCrc16(buffer, (ushort)(ndata + 2));
			// The CRC goes low byte first, right after address, function and payload.
			buffer[ndata + 2] = (byte)(crc & 0xff);
			buffer[ndata + 3] = (byte)(crc >> 8);

			Port.DiscardInBuffer();
			ushort tot_ndata = (ushort)(ndata + 4);

			if (PreLen)
			{
				// With PreLen the frame is shifted two bytes right and prefixed by its own length,
				// so buffer must hold ndata+6 bytes.
				Array.Copy(buffer, 0, buffer, 2, tot_ndata);
				Binutils.SetU16(buffer, 0, tot_ndata, false);
				tot_ndata += 2;
			}

			Port.Write(buffer, 0, tot_ndata);

			if (LogFile != null)
			{
				LogFile.Write("{0} - REQ [{1}byte] = ", DateTime.Now.ToString("HH:mm:ss.fff"), tot_ndata);
				for (int i = 0; i < tot_ndata; i++)
					LogFile.Write("{0:x2} ", buffer[i]);
				LogFile.WriteLine("");
				LogFile.Flush();
			}

			// Waits until the written bytes have left the wire; waits shorter than 10 ms are
			// skipped.
			int sleep_char_ms = (int)Math.Ceiling(char_delay * tot_ndata * 1000);
			if (sleep_char_ms >= 10)
			{
				timeBeginPeriod(1);
				System.Threading.Thread.Sleep(sleep_char_ms);
				timeEndPeriod(1);
				if (LogFile != null)
				{
					LogFile.WriteLine("{0} - SLEEP {1}ms", DateTime.Now.ToString("HH:mm:ss.fff"), sleep_char_ms);
					LogFile.Flush();
				}
			}
		}

		public override MsgBaseChannel.ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms)
		{
			// Reply window is the expected frame (4 overhead bytes plus data) plus 3.5 characters
			// of silence plus 5 ms, but never below MinWaitMs; for example 10 data bytes at 115200
			// with InterNBit 0 gives about 1.6 ms + 5 ms, rounded to 7 ms unless MinWaitMs is
			// larger.
			double cand1 = char_delay * (4 + ndata_out + 3.5) + 0.005;
			double cand2 = (double)MinWaitMs * 0.001;
			if (cand1 < cand2) { cand1 = cand2; }
			int max_wait_ms = (int)Math.Ceiling(cand1 * 1000);
			max_wait_ms += additional_timeout_ms;

			// make sure all chars have been sent first
			while (Port.BytesToWrite > 0) ;

			int i_wait;
			int to_read = ndata_out + 4;
			if (PreLen) { to_read += 2; }
            int recv;
            // Each loop sleeps about 1 ms, so i_wait counts roughly elapsed milliseconds against
            // max_wait_ms.
            for (i_wait = 0; ; i_wait++)
			{
				// ultra detailed wait mechanism
				timeBeginPeriod(1);
				System.Threading.Thread.Sleep(1);
				timeEndPeriod(1);
				recv = Port.BytesToRead;
				// Only the expected byte count is awaited; any extra bytes stay in the input
				// buffer until the next DiscardInBuffer.
				if (recv >= to_read) { break; }

				if (i_wait >= max_wait_ms)
				{
                    LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.ERROR,
                        string.Format("Comv3 timeout: {0}/{1} received ({2}ms)", recv, to_read, max_wait_ms));

                    if (LogFile != null)
					{
						Port.Read(buffer, 0, recv);
						LogFile.Write("{0} - REPLY [{1}byte/{2}ms] = ", DateTime.Now.ToString("HH:mm:ss.fff"), to_read, max_wait_ms);
						for (int i = 0; i < recv; i++)
							LogFile.Write("{0:x2} ", buffer[i]);
						LogFile.WriteLine();

						LogFile.WriteLine("{0} - TIMEOUT ({1}/{2} recv)", DateTime.Now.ToString("HH:mm:ss.fff"), recv, to_read);
						LogFile.WriteLine();
						LogFile.Flush();
					}

					return ReplyResult.ERROR_TIMEOUT;
				}
			}

            // data should be availabe, so read it
            Port.Read(buffer, 0, to_read);

			if (LogFile != null)
			{
				LogFile.Write("{0} - REPLY [{1}byte/{2}ms] = ", DateTime.Now.ToString("HH:mm:ss.fff"), to_read, max_wait_ms);
				for (int i = 0; i < to_read; i++)
					LogFile.Write("{0:x2} ", buffer[i]);
				LogFile.Write(" [{0}ms", i_wait);
			}

			uint ofs = 0;
			if (PreLen) { ofs = 2; }

			// device
			if (buffer[ofs + 0] != device_addr)
			{
				if (LogFile != null)
				{
					LogFile.WriteLine(" ADR Err]");
					LogFile.WriteLine();
					LogFile.Flush();
				}
				return ReplyResult.ERROR_ADDRESS;
			}

			// function
			if (buffer[ofs + 1] != function)
			{
				if (LogFile != null)
				{
					LogFile.WriteLine(" FUNC Err]");
					LogFile.WriteLine();
					LogFile.Flush();
				}
				return ReplyResult.ERROR_FUNCTION;
			}

			// CRC
			ushort rx_crc = (ushort)((buffer[ofs + ndata_out + 3] << 8) + buffer[ofs + ndata_out + 2]);
			if (PreLen)
			{
				// Moving the frame back to offset 0 lets the CRC and the data copy below use the
				// same offsets as without PreLen.
				Array.Copy(buffer, 2, buffer, 0, ndata_out + 2);
			}

			if (MsgBaseChannel.CalculateCrc16(buffer, (ushort)(ndata_out + 2)) != rx_crc)
			{
				// at exit with closed socket, it may happen to get one false CRC
				if (LogFile != null)
				{
					LogFile.WriteLine(" CRC Err]");
					LogFile.WriteLine();
					LogFile.Flush();
				}
				return MsgBaseChannel.ReplyResult.ERROR_CRC;
			}

			// data
			Array.Copy(buffer, 2, data_out, 0, ndata_out);
			if (LogFile != null)
			{
				LogFile.WriteLine(" OK]");
				LogFile.WriteLine();
				LogFile.Flush();

			}
			return ReplyResult.OK;
		}

		/// <summary> Read the reply sent on this channel from a device. </summary>
		/// <returns> SUCCESS if the reply was read in time, and all the fields match. </returns>
		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out)
		{
			return this.ReadReply(device_addr, function, data_out, ndata_out, 0);
		}

		public int GetBaudrate()
		{
			return Port.BaudRate;
		}

		/// <summary>
		/// recompute the char-delay parameter, used to find out the wait on the write method
		/// also updates the debug log (if enabled)
		/// </summary>
		/// <param name="baudrate"></param>
		private void UpdateTimings(int baudrate)
		{
			// Each character costs 11 bit times plus InterNBit idle bits; at 115200 baud with
			// InterNBit 0 that is 11/115200, about 95 us per byte.
			char_delay = (11 + this.InterNBit) / (double)baudrate;
			if (baudrate == 9600)
			{
				// excessively long delay to have reliable communication to MagCal2
				// the standard delay is:  (11 + this.InterNBit )/ (double)baudrate;
				// NOTE: this is due to the fact that all partners are MCUs and cannot afford communicating at byte rate,
				// here we put a safely extended delay
				char_delay *= 1.5;
			}

			double wait_3_5_time = 3.5 * char_delay;
			// The 3.5-character silence never drops below 5 ms; at 9600 baud the delay is
			// 3.5*1.5*11/9600, about 6.0 ms, rounded up to 7 ms.
			if (wait_3_5_time < 0.005) { wait_3_5_time = 0.005; /* alway min 5ms */ }
			delay_35_ms = (int)Math.Ceiling(wait_3_5_time * 1000);

			if (LogFile != null)
			{
				LogFile.WriteLine("BAUDRATE_SETUP: {0}-{1} (delay 3.5={2}ms)", Port.BaudRate, Port.Parity, delay_35_ms);
				LogFile.WriteLine();
				LogFile.Flush();
			}
		}
	}
}
