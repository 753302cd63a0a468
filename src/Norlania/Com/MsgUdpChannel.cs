/*
 * Sends request frames over UDP to one connected endpoint and reads back one reply datagram,
 * checking its length, address, function byte and a CRC16 computed by the base class. A request is
 * built in a shared 2048-byte buffer as address, function, payload, then the CRC low byte and high
 * byte. ReadReply polls Available about once per millisecond until enough bytes are queued or its
 * wait budget runs out. ReInit rebuilds the socket and reports reachability by ping. Dispose
 * closes the socket and the log, after which WriteRequest returns at once and ReadReply returns
 * ERROR_CHANNEL.
 */
namespace Norlania.Com
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Net.NetworkInformation;
	using Norlania.Serv;

	public class MsgUdpChannel : MsgBaseChannel
	{
		private UdpClient udp_client;
		private IPEndPoint slave_endpoint;

		/// <summary>
		/// Base reply wait in milliseconds; ReadReply adds its per-call extra timeout, and that sum
		/// is both the poll count limit and the socket receive timeout.
		/// </summary>
		private int ReplyWaitMs;

		/// <summary>
		/// Makes a second Dispose a no-op, so Close is never called on the nulled client.
		/// </summary>
		private bool Disposed;

		public IPAddress IpAddress { get { return slave_endpoint.Address; } }

		private TextWriter LogFile;

		private byte[] buffer = new byte[2048];

		public MsgUdpChannel(IPAddress slave_address, ushort port, int reply_wait_ms)
		{
			this.slave_endpoint = new IPEndPoint(slave_address, port);
			this.udp_client = new UdpClient();
			this.udp_client.Connect(this.slave_endpoint);
			this.ReplyWaitMs = reply_wait_ms;
		}

		/// <summary> Baudrate change </summary>
		public override bool ChangeBaudrate(ComV3.BAUDRATE_CODE code)
		{
			// UDP has no line rate, so a baud change is reported as successful without doing
			// anything.
			return true;
		}

		public override void Dispose()
		{
			if (Disposed) { return; }
			Disposed = true;
			this.udp_client.Close();
			this.udp_client = null;
			LogData = false;
		}

		public override bool ReInit()
		{
			// After Dispose the client is null and reinitialisation is refused.
			if (this.udp_client == null) { return false; }
			this.udp_client.Close();
			this.udp_client = new UdpClient();
			this.udp_client.Connect(this.slave_endpoint);

			bool ping_resp = false;
			Ping ping_handle = null;
			try
			{
				ping_handle = new Ping();
				// The result is true only when the ping succeeds within 100 ms; a PingException is
				// logged and leaves the result false.
				PingReply ping_res_obj = ping_handle.Send(this.slave_endpoint.Address, 100 /* ms */);
				ping_resp = (ping_res_obj.Status == IPStatus.Success);
				LOG.Info(string.Format("Ping {0}: {1}", this.slave_endpoint.Address, ping_res_obj.Status));
			}
			catch (PingException ex)
			{
				LOG.Info(string.Format("Ping to {0} exception: {1}", this.slave_endpoint.Address, ex.Message));
			}
			finally
			{
				if (ping_handle != null)
				{
					ping_handle.Dispose();
				}
			}

			return ping_resp;
		}

		public override bool LogData
		{
			get { return LogFile != null; }
			set
			{
				if (value && LogFile == null)
				{
					// Appends to a fixed file name in the current working directory, so all UDP
					// channels share one dump.
					LogFile = new StreamWriter("UDP_data_dump.log", true);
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
			if (this.udp_client == null) { return; }

			// flush the buffer before: prevent invalid or old responses to be received
			while (this.udp_client.Available > 0)
			{
				// Drains any queued datagrams before sending, so the next ReadReply sees only
				// replies to this request.
				this.udp_client.Receive(ref this.slave_endpoint);
			}

			buffer[0] = device_addr;
			buffer[1] = function;
			Array.Copy(data, 0, buffer, 2, ndata);
			// The CRC covers the address, function and payload. For example, with ndata 3 it
			// covers indices 0 to 4, is stored at 5 (low byte) and 6 (high byte), and 7 bytes are
			// sent.
			ushort crc = MsgBaseChannel.CalculateCrc16(buffer, (ushort)(ndata + 2));
			buffer[ndata + 2] = (byte)(crc & 0xff);
			buffer[ndata + 3] = (byte)(crc >> 8);

			this.udp_client.Send(buffer, ndata + 4);

			if (this.LogFile != null)
			{
				this.LogFile.Write("{0} - REQ [{1}byte] = ", DateTime.Now.ToString("HH:mm:ss.fff"), ndata + 4);
				for (int i = 0; i < ndata + 4; i++)
					this.LogFile.Write("{0:x2} ", buffer[i]);
				this.LogFile.WriteLine("");
				this.LogFile.Flush();
			}
		}

		public override MsgBaseChannel.ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms)
		{
			int max_wait_ms = this.ReplyWaitMs + additional_timeout_ms;

			int i = 0;

			if (this.udp_client == null)
			{
				return ReplyResult.ERROR_CHANNEL;
			}

            // Bounds the blocking Receive calls below, so they give up after max_wait_ms instead
            // of waiting forever.
            this.udp_client.Client.ReceiveTimeout = max_wait_ms;// timer

            // Each pass sleeps about 1 ms, so i roughly counts elapsed milliseconds; the loop ends
            // once at least ndata_out + 4 bytes are queued.
            for (; ; i++)
			{
				timeBeginPeriod(1);
				System.Threading.Thread.Sleep(1);
				timeEndPeriod(1);

				int pkt_avail = this.udp_client.Available;
				if (pkt_avail >= ndata_out + 4)
					break;

                // With ReplyWaitMs 50 and no extra timeout, this gives up after about 51 polls.
                if (i >= max_wait_ms)
                {
                    LOG.Error(string.Format("UDP timeout: {0}/{1} received ({2}ms)", pkt_avail, ndata_out + 4, max_wait_ms));

                    if (this.LogFile != null)
                    {
                        byte[] buf_ = new byte[0];
                        this.LogFile.Write("{0} - REPLY [{1}byte/{2}ms] = ", DateTime.Now.ToString("HH:mm:ss.fff"), ndata_out + 4, max_wait_ms);

                        try
                        {
                            // Pulls whatever datagram is queued, only to show it in the log; this
                            // can block up to ReceiveTimeout and then throw, and the socket error
                            // code is logged instead.
                            buf_ = this.udp_client.Receive(ref this.slave_endpoint);
                            for (int j = 0; j < buf_.Length; j++)
                                this.LogFile.Write("{0:x2} ", buf_[j]);
                        }
                        catch (Exception e)
                        {
                            if (e is SocketException)
                            {
                                SocketException sock = e as SocketException;
                                this.LogFile.Write(" SockExc:{0:x}", sock.ErrorCode);
                            }
                            else
                                this.LogFile.Write(" Exc:{0}", e.Message);
                        }

                        this.LogFile.WriteLine();
                        this.LogFile.WriteLine("{0} - TIMEOUT ({1}/{2} recv)", DateTime.Now.ToString("HH:mm:ss.fff"), buf_.Length, ndata_out + 4);
                        this.LogFile.WriteLine();
                        this.LogFile.Flush();
                    }

                    return ReplyResult.ERROR_TIMEOUT;
                }
            }

			// Reads exactly one datagram, whose length must equal ndata_out + 4 or the reply is
			// rejected.
			byte[] buf = this.udp_client.Receive(ref this.slave_endpoint);
			int dev_to_ch_len = buf.Length;

			if (this.LogFile != null)
			{
				this.LogFile.Write("{0} - REPLY [{1}byte/{2}ms] = ", DateTime.Now.ToString("HH:mm:ss.fff"), ndata_out + 4, i);
				for (int j = 0; j < buf.Length; j++)
					this.LogFile.Write("{0:x2} ", buf[j]);
				this.LogFile.Write(" [");
			}

			// length
			if (dev_to_ch_len != ndata_out + 4)
			{
				if (this.LogFile != null)
				{
					this.LogFile.WriteLine(" LEN Err]");
					this.LogFile.WriteLine();
					this.LogFile.Flush();
				}

				return ReplyResult.ERROR_LENGTH;
			}

			// device
			if (buf[0] != device_addr)
			{
				if (this.LogFile != null)
				{
					this.LogFile.WriteLine(" ADR Err]");
					this.LogFile.WriteLine();
					this.LogFile.Flush();
				}
				return ReplyResult.ERROR_ADDRESS;
			}

			// function
			if (buf[1] != function)
			{
				if (this.LogFile != null)
				{
					this.LogFile.WriteLine(" FUNC Err]");
					this.LogFile.WriteLine();
					this.LogFile.Flush();
				}
				return ReplyResult.ERROR_FUNCTION;
			}

			// CRC
			ushort rx_crc = (ushort)((buf[ndata_out + 3] << 8) + buf[ndata_out + 2]);

			// The received CRC is little-endian, so bytes 0x34, 0x12 give 0x1234, compared with
			// the CRC over address, function and payload.
			if (MsgBaseChannel.CalculateCrc16(buf, (ushort)(ndata_out + 2)) != rx_crc)
			{
				// at exit with closed socket, it may happen to get one false CRC
				if (this.LogFile != null)
				{
					this.LogFile.WriteLine(" CRC Err]");
					this.LogFile.WriteLine();
					this.LogFile.Flush();
				}
				return MsgBaseChannel.ReplyResult.ERROR_CRC;
			}

			// data
			Array.Copy(buf, 2, data_out, 0, ndata_out);
			if (this.LogFile != null)
			{
				this.LogFile.WriteLine("OK]");
				this.LogFile.WriteLine();
				this.LogFile.Flush();

			}
			return ReplyResult.OK;
		}

		/// <summary> Read the reply sent on this channel from a device. </summary>
		/// <returns> SUCCESS if the reply was read in time, and all the fields match. </returns>
		public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out)
		{
			// Uses only the channel's base reply wait, with no extra timeout.
			return this.ReadReply(device_addr, function, data_out, ndata_out, 0);
		}
	}
}
