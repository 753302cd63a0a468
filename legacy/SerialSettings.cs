/*
 * Holds a serial line's data bits, parity and stop bits, parsed from and printed as a
 * dash-separated string such as 8-N-1. The constructor checks each of the three parts against a
 * fixed set and throws on anything else. ToString rebuilds the same form, so a parsed value
 * round-trips.
 */
using System;
using System.Text;
using System.IO.Ports;

    public class SerialSettings
    {
        /// <summary>
        /// <para>Create an instance of SerialSettings</para>
        /// <para>Can be initalized with a standard string</para>
        /// <para>Use '-' as separator: 8-N-1; 9-E-2; etc</para>
        /// </summary>
        public SerialSettings(string format)
        {
            // Matching is exact and case-sensitive: "8-E-1" gives 8, Even, One, while "8-e-1" or
            // "8 - E - 1" throws; a null format fails on Split.
            string[] values = format.Split('-');

            if (values.Length != 3) throw (new System.Exception("SerialSettings: malformed string"));
            
            if (values[0] == "8") DataBits = 8;
            else if (values[0] == "9") DataBits = 9;
            else throw new Exception("SerialSettings: wrong data bit (use 8,9)");

            if (values[1] == "N") Parity = Parity.None;
            else if (values[1] == "E") Parity = Parity.Even;
            else if (values[1] == "O") Parity = Parity.Odd;
            else throw (new Exception("SerialSettings: wrong parity (use N/E/O)"));

            // "0" maps to StopBits.None, and "1.5" survives the split on '-' because it has no
            // dash.
            if (values[2] == "0") StopBits = StopBits.None;
            else if (values[2] == "1") StopBits = StopBits.One;
            else if (values[2] == "1.5") StopBits = StopBits.OnePointFive;
            else if (values[2] == "2") StopBits = StopBits.Two;
            else throw (new Exception("SerialSettings: wrong stop bits (use 1/1.5/2)"));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0}-", DataBits);

            // All five Parity values have a letter here, Mark and Space included, although the
            // constructor only accepts N, E and O.
            switch (Parity)
            {
                case Parity.None: sb.Append("N-"); break;
                case Parity.Odd: sb.Append("O-"); break;
                case Parity.Even: sb.Append("E-"); break;
                case Parity.Mark: sb.Append("M-"); break;
                case Parity.Space: sb.Append("S-"); break;
            }

            switch (StopBits)
            {
                case StopBits.None: sb.Append("0"); break;
                case StopBits.One: sb.Append("1"); break;
                case StopBits.Two: sb.Append("2"); break;
                case StopBits.OnePointFive: sb.Append("1.5"); break;
            }

            return sb.ToString();
        }

        public readonly int DataBits;
        public readonly Parity Parity;
        public readonly StopBits StopBits;
    }
