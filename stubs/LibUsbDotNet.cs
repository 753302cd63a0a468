// Stand-in for LibUsbDotNet (UsbRegistry and the device list): this machine has no USB device, so the list is empty.
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// Registry entry of one USB device.
    /// </summary>
    public class UsbRegistry
    {
        public int Vid { get; }
        public int Pid { get; }
        public string SymbolicName { get; }

        public UsbRegistry(int vid, int pid, string symbolicName)
        {
            Vid = vid;
            Pid = pid;
            SymbolicName = symbolicName;
        }
    }
}

namespace LibUsbDotNet
{
    public static class UsbDevice
    {
        public static List<UsbRegistry> AllDevices => new List<UsbRegistry>();
    }
}
