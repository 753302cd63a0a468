using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Norlania.Com {

    /// <summary>
    /// Channel over a serial port: frames are function, length, payload and a one-byte checksum,
    /// and replies are checked in that same order before the payload is copied out.
    /// </summary>
    public class MsgRs232Channel_4A : MsgBaseChannel {

        public SafeSerialPort Port;

        private double Char_delay; // characters delay
        private int Delay_35_ms; // silence time for broadcast messages
        private Parity Parity;
        public readonly int MinWaitMs;
        public readonly int InterNBit;
        private double SendLen; // total message lenght in sec
        private DateTime LastRecvEnd;
        private byte[] buffer = new byte[2048];
        private byte[] data = new byte[2048];
        private TextWriter LogFile;

        public MsgRs232Channel_4A(string comport, int baudrate, int nbit, System.IO.Ports.StopBits bit, System.IO.Ports.Parity par, int min_wait_ms, int inter_nbit) {
            Port = new SafeSerialPort(comport, baudrate, par, nbit, bit);
            Port.Handshake = Handshake.None;
            Port.Open();
            MinWaitMs = min_wait_ms;
            InterNBit = inter_nbit;
            Parity = par;
            SendLen = 0.0;
            UpdateTimings(baudrate);
            this.LastRecvEnd = DateTime.Now;
        }

        public override bool ChangeBaudrate(ComV3.BAUDRATE_CODE code) {
            return ChangeBaudrate(code, Parity);
        }

        /// <summary>
        /// Speed and parity are changed under the port lock together with the derived gaps, so a
        /// caller holding the same lock never sees a new speed with old timings.
        /// </summary>
        public bool ChangeBaudrate(ComV3.BAUDRATE_CODE code, Parity new_par) {
            try {
                lock (Port) {
                    int new_baud = ComV3.DecodeNomBaudrate(code);
                    Port.BaudRate = new_baud;
                    Port.Parity = new_par;
                    Parity = new_par;
                    UpdateTimings(new_baud);
                }
                return true;
            } catch {
                // Any failure, including an unknown speed code or a rejected value, is reported as
                // false; the port may already carry the new speed while the timings are unchanged.
                return false;
            }
        }

        public override void Dispose() {
            Port.Close();
        }

        /// used for crude error detection and restore in the Comv3 impl during multithreaded serial read/write
        public override bool ReInit() {
            if (Port == null)
                return false;
            if (Port.IsOpen == false)
                return false;
            string pname = Port.PortName;
            int baud = Port.BaudRate;
            Parity parity = Port.Parity;
            int databits = Port.DataBits;
            StopBits stopbits = Port.StopBits;
            Port.Close();
            Port = new SafeSerialPort(pname, baud, parity, databits, stopbits);
            Port.Handshake = Handshake.None;
            Port.Open();
            return true;
        }

        public override bool LogData {
            get {
                return this.LogFile != null;
            }
            set {
                if (value == true && this.LogFile == null) {
                    // The file name comes from the port name and the log appends, so reopening
                    // keeps earlier traffic.
                    this.LogFile = new StreamWriter(Port.PortName + "_data_dump.log", true);
                    this.LogFile.WriteLine();
                    this.LogFile.WriteLine(" *****************");
                    this.LogFile.WriteLine(" ** {0}, LOG Started on {1}", this.ToString(), DateTime.Now.ToString("HH:mm:ss.fff"));
                    this.LogFile.WriteLine();
                }
                if (value == false && this.LogFile != null) {
                    this.LogFile.Close();
                    this.LogFile = null;
                }
            }
        }

        // Build message structure
        public override void WriteRequest(byte device_addr, byte function, byte[] data, int ndata) {
            // the first message waits until 3.5*Char_delay since the previous RECV END
            if ((DateTime.Now - LastRecvEnd).TotalMilliseconds < Delay_35_ms) {
                // The 1ms timer resolution is raised only around the sleep, so the whole gap, not
                // just the remainder, is waited before the new frame.
                timeBeginPeriod(1);
                Thread.Sleep(Delay_35_ms); // sleep since the last received char
                timeEndPeriod(1);
            }
            this.buffer[0] = function;
            this.buffer[1] = (byte)ndata;
            // add data before the chk8
            Array.Copy(data, 0, this.buffer, 2, ndata);
            // calculate and store chk8
            byte chk = MsgRs232Channel_4A.CalculateChk8(this.buffer, 0, (ushort)(ndata + 2));
            // The checksum covers function, length and payload, so ndata must leave room for three
            // extra bytes in the 2048-byte buffer.
            this.buffer[ndata + 2] = chk;
            // send the frame, store the nbit time to compute the wait time
            Port.DiscardInBuffer(); // remove junk received ..... otherwsise is permanent
            Port.Write(this.buffer, 0, ndata + 3);
            if (this.LogFile != null) {
                this.LogFile.Write("{0} - REQ [{1}byte] = ", DateTime.Now.ToString("HH:mm:ss.fff"), ndata + 3);
                for (int k = 0; k < ndata + 3; k++) { this.LogFile.Write("{0:x2} ", this.buffer[k]); }
                this.LogFile.WriteLine("");
                this.LogFile.Flush();
            }
            // Send duration is kept so the reply wait below also covers the time the request
            // spends on the line.
            this.SendLen = Char_delay * (ndata + 3);
        }

        /// It tries to get the reply within the int timeout
        /// unsafe procedure which DOES NOT block other threads !!!!
        public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out, int additional_timeout_ms) {
            // compute waiting time basing on the number of bits
            double wait = Char_delay * (3.0 + ndata_out + 3.5) + 0.005;
            wait = wait + this.SendLen;
            // uniform to min_wait_ms
            double min_wait = this.MinWaitMs * 0.001;
            if (wait < min_wait)
                wait = min_wait;
            // sleep and busy waiting in multiples of 1msec
            int timeout_ms = (int)Math.Ceiling(wait * 1000.0);
            // Each loop pass sleeps about 1ms, so the count is a number of passes, not a measured
            // elapsed time.
            timeout_ms = timeout_ms + additional_timeout_ms;
            // in most cases the byte to write is already terminated
            // so we use a busy waiting instead of sleep(0) because:
            // - sleep(0) is about 200usec
            // - the byte could take only about 22usec (19200bauds)
            while (Port.BytesToWrite > 0)
                ; // busy waiting ... it should be very short
            // now start to wait for the response
            int i = 0;
            int nrecv;
            do {
                timeBeginPeriod(1);
                Thread.Sleep(1); // if not timeout wait 1msec and check again
                timeEndPeriod(1);
                nrecv = Port.BytesToRead;
                // A reply is taken as soon as enough bytes arrive; any extra bytes stay in the
                // input buffer until the next request discards them.
                if (nrecv >= ndata_out + 3) {
                    Port.Read(this.buffer, 0, ndata_out + 3);

                    this.LastRecvEnd = DateTime.Now;
                    goto Process_FW_Response;
                }
                i++;
            } while (i <= timeout_ms);
            // Only on timeout are the partial bytes read, and only when logging, so nrecv reflects
            // the last count seen.
            LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.ERROR, string.Format("Comv3 timeout: {0}/{1} received ({2}ms)", nrecv, ndata_out + 3, timeout_ms));
            if (this.LogFile != null) { // read the received bytes, anyway
                Port.Read(this.buffer, 0, nrecv);
                this.LogFile.Write("{0} - REPLY [{1}byte/{2}ms] = ", DateTime.Now.ToString("HH:mm:ss.fff"), ndata_out + 3, timeout_ms);
                for (int k = 0; k < nrecv; k++) { this.LogFile.Write("{0:x2} ", this.buffer[k]); }
                this.LogFile.WriteLine();
                this.LogFile.WriteLine("{0} - TIMEOUT ({1}/{2} recv)", DateTime.Now.ToString("HH:mm:ss.fff"), nrecv, ndata_out + 3);
                this.LogFile.WriteLine();
                this.LogFile.Flush();
            }
            // The silence gap for the next request also counts from a timeout, not only from a
            // full reply.
            this.LastRecvEnd = DateTime.Now;
            return ReplyResult.ERROR_TIMEOUT;
        Process_FW_Response:
            if (this.LogFile != null) {
                this.LogFile.Write("{0} - REPLY [{1}byte/{2}ms] = ", DateTime.Now.ToString("HH:mm:ss.fff"), ndata_out + 3, timeout_ms);
                for (int k = 0; k < ndata_out + 3; k++) { this.LogFile.Write("{0:x2} ", this.buffer[k]); }
                // The pass count is logged as the reply delay in milliseconds.
                this.LogFile.Write(" [{0}ms", i);
            }
            if (this.buffer[0] != function) {
                if (this.LogFile != null) {
                    this.LogFile.WriteLine(" FUNC Err]");
                    this.LogFile.WriteLine();
                    this.LogFile.Flush();
                }
                return ReplyResult.ERROR_FUNCTION;
            }
            if (this.buffer[1] != ndata_out) {
                if (this.LogFile != null) {
                    this.LogFile.WriteLine(" LEN Err]");
                    this.LogFile.WriteLine();
                    this.LogFile.Flush();
                }
                return ReplyResult.ERROR_LENGTH;
            }
            byte chk = MsgRs232Channel_4A.CalculateChk8(this.buffer, 0, (uint)(ndata_out + 2));
            if (chk != this.buffer[ndata_out + 2]) {
                if (this.LogFile != null) {
                    this.LogFile.WriteLine(" CHK Err]");
                    this.LogFile.WriteLine();
                    this.LogFile.Flush();
                }
                return ReplyResult.ERROR_CRC;
            }
            Array.Copy(this.buffer, 2, data_out, 0, ndata_out);
            if (this.LogFile != null) {
                this.LogFile.WriteLine(" OK]");
                this.LogFile.WriteLine();
                this.LogFile.Flush();
            }
            // done
            return ReplyResult.OK;
        }

        /// <summary>
        /// Same read without any extra timeout.
        /// </summary>
        public override ReplyResult ReadReply(byte device_addr, byte function, byte[] data_out, int ndata_out) {
            return ReadReply(device_addr, function, data_out, ndata_out, 0);
        }

        private void UpdateTimings(int baudrate) {
            // Eleven bits per character plus InterNBit; at 19200 baud with InterNBit 0 that is
            // 11/19200, about 0.57ms, and at 9600 the 1.15ms result is raised by half to about
            // 1.72ms.
            this.Char_delay = (1.0 + 8.0 + 1.0 + 1.0 + this.InterNBit) / baudrate; // bit time of one character plus the inter-character bits
            if (baudrate == 9600)
                this.Char_delay *= 1.5;
            // With InterNBit 0, at 9600 baud 3.5 characters are about 6.0ms, so Delay_35_ms
            // becomes 7; at 19200 the 2.0ms result is raised to 5.
            double t = Char_delay * 3.5;
            if (t < 0.005) t = 0.005; // the minimum foreseen by the standard
            Delay_35_ms = (int)Math.Ceiling(t * 1000);
            if (LogFile != null) {
                this.LogFile.WriteLine("BAUDRATE_SETUP: {0}-{1} (delay 3.5={2}ms)", Port.BaudRate, Port.Parity, Delay_35_ms);
                this.LogFile.WriteLine();
                this.LogFile.Flush();
            }
        }
    }
}
