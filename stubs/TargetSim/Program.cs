// Stand-in for the target devices: console entry of the simulator.
using System;
using System.Threading;

namespace TargetSim
{
    public static class Program
    {
        /// <summary> TargetSim [settings file (Application.ini)] [--port N] [--release N: firmware release N in every target's flash] </summary>
        public static int Main(string[] args)
        {
            string file = "Application.ini";
            int? port = null;
            int release = -1;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--release" && i + 1 < args.Length) release = Convert.ToUInt16(args[++i], args[i].StartsWith("0x") ? 16 : 10);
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
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
