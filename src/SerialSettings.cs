/*
 * Parses and formats serial line settings written as data bits, parity and stop bits joined by
 * '-', such as "8-N-1". The constructor accepts only 8 or 9 data bits, N, E or O parity, and 0, 1,
 * 1.5 or 2 stop bits, and throws on anything else. ToString writes the same form back. It also has
 * M and S for Mark and Space parity, which the constructor does not accept.
 */
using Norlania.Com;
using System;
using System.Text;
using System.IO.Ports;

public class SerialSettings {
    public readonly int DataBits;
    public readonly Parity Parity;
    public readonly StopBits StopBits;

    public SerialSettings(string format) {
        // The string must split into exactly three parts, so "8-N" or "8-N-1-x" throws.
        string[] comps = format.Split('-');
        if (comps.Length != 3) {
            throw new Exception("SerialSettings: malformed string");
        }
        if (comps[0] == "8") {
            DataBits = 8;
        }
        else if (comps[0] == "9") {
            DataBits = 9;
        }
        else {
            throw new Exception("SerialSettings: wrong data bit (use 8,9)");
        }
        // Tokens are compared exactly and case-sensitively, so "n" or "1.0" throw.
        if (comps[1] == "N") {
            Parity = Parity.None;
        }
        else if (comps[1] == "E") {
            Parity = Parity.Even;
        }
        else if (comps[1] == "O") {
            Parity = Parity.Odd;
        }
        else {
            throw new Exception("SerialSettings: wrong parity (use N/E/O)");
        }
        // "0" is accepted and maps to StopBits.None, even though the error text lists only 1, 1.5
        // and 2.
        if (comps[2] == "0") {
            StopBits = StopBits.None;
        }
        else if (comps[2] == "1") {
            StopBits = StopBits.One;
        }
        else if (comps[2] == "1.5") {
            StopBits = StopBits.OnePointFive;
        }
        else if (comps[2] == "2") {
            StopBits = StopBits.Two;
        }
        else {
            throw new Exception("SerialSettings: wrong stop bits (use 1/1.5/2)");
        }
    }
    public override string ToString() {
        StringBuilder sb = new StringBuilder();
        // For example, 8 data bits with Even parity and One stop bit give "8-E-1".
        sb.AppendFormat("{0}-", DataBits);
        switch (Parity) {
            case Parity.None:
                sb.Append("N-");
                break;
            case Parity.Odd:
                sb.Append("O-");
                break;
            case Parity.Even:
                sb.Append("E-");
                break;
            case Parity.Mark:
                sb.Append("M-");
                break;
            case Parity.Space:
                sb.Append("S-");
                break;
        }
        switch (StopBits) {
            case StopBits.None:
                sb.Append("0");
                break;
            case StopBits.One:
                sb.Append("1");
                break;
            case StopBits.Two:
                sb.Append("2");
                break;
            case StopBits.OnePointFive:
                sb.Append("1.5");
                break;
        }
        return sb.ToString();
    }
}
