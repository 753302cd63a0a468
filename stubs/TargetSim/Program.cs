// Stand-in for the target devices: console entry of the simulator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TargetSim
{
    public static class Program
    {
        /// <summary> TargetSim [settings file (Application.ini)] [--port N] [--serial DEVICE [--serial-peer DEVICE]] [--can NODE] [--coa DEVICE: the CANopen drive also on this serial line] [--release N: firmware release N in every target's flash] </summary>
        public static int Main(string[] args)
        {
            string file = "Application.ini";
            int? port = null;
            int release = -1;
            string serial = null, peer = null, can = null, coa = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--release" && i + 1 < args.Length) release = Convert.ToUInt16(args[++i], args[i].StartsWith("0x") ? 16 : 10);
                else if (args[i] == "--serial" && i + 1 < args.Length) serial = args[++i];
                else if (args[i] == "--serial-peer" && i + 1 < args.Length) peer = args[++i];
                else if (args[i] == "--can" && i + 1 < args.Length) can = args[++i];
                else if (args[i] == "--coa" && i + 1 < args.Length) coa = args[++i];
                else file = args[i];
            }
            using (Simulator sim = new Simulator(file, port))
            {
                foreach (SimTarget t in sim.Targets.Values)
                {
                    if (release >= 0) t.SetRelease((ushort)release);
                    Console.WriteLine("Target '{0}' at address {1}, V{2} repo {3}", t.Name, t.Address, t.AplRel, t.AplRepo);
                }
                Console.WriteLine("Listening on udp 127.0.0.1:{0} (Ctrl+C to stop)", sim.Port);
                // the CANopen drive on the loopback CAN bus, with the node ID of CanOpenViewer.ini beside the settings
                Dictionary<string, string> ini = Simulator.ReadIni(file);
                string co_file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), "CanOpenViewer.ini");
                if (Simulator.Get(ini, "Working\\UseCanOpenViewer", "0") != "0")
                {
                    Dictionary<string, string> co = File.Exists(co_file) ? Simulator.ReadIni(co_file) : new Dictionary<string, string>();
                    byte node = byte.Parse(Simulator.Get(co, "Canbus\\NodeID", "1"));
                    CanNode drive = new CanNode(node);
                    Console.WriteLine("CANopen node {0} on the CAN bus udp 127.0.0.1:{1}", node, Stubs.CanBus.BusPort);
                    if (coa != null)
                    {
                        // the radio channel and address of the viewer's [Coa] (defaults as CanOpenSettings)
                        string ch = Simulator.Get(co, "Coa\\Channel", "18"), addr = Simulator.Get(co, "Coa\\NetAddress", "61166");
                        drive.ServeSerial(coa, int.Parse(Simulator.Get(co, "Coa\\Baudrate", "9600")), Simulator.Get(co, "Coa\\Config", "8-N-1"),
                            Convert.ToByte(ch, ch.StartsWith("0x") ? 16 : 10), Convert.ToUInt16(addr, addr.StartsWith("0x") ? 16 : 10));
                        Console.WriteLine("CANopen node {0} on the serial line {1} (CoA channel {2}, address {3})", node, coa, ch, addr);
                    }
                }
                if (serial != null) new SerialLink(sim, serial, peer, ini);
                if (serial != null) Console.WriteLine("Serial line on {0}", serial);
                if (can != null) new CanLink(sim, ini, byte.Parse(can));
                if (can != null) Console.WriteLine("CAN node {0} on the CAN bus udp 127.0.0.1:{1}", can, Stubs.CanBus.LinkPort);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
