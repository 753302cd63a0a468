/*
 * Declares the two choices a logger offers: which medium carries the frames (CAN bus or CoA radio
 * link) and how frames are shown.
 */
using System.Windows.Forms;
using Ixxat.Vci4;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;
using System.Xml.XPath;
using System.IO.Ports;




public enum CanOpenLoggerMedium
{
    Canbus = 1,
    Coa = 2
}

public enum DisplayMode
{
    Log = 0,
    Overlay = 1
}
