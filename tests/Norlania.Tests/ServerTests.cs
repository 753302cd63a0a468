extern alias sim;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Norlania;
using Norlania.Server;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The text servers as the start builds them (MainServer / MainTcpServer on the sample
    /// settings), each command family against the target stand-in started in-process.
    /// </summary>
    public class ServerTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-server-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly sim::TargetSim.SimTarget Target;
        private readonly AppSettings Set;

        public ServerTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            Target = Sim.Targets[1];
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
        }

        public void Dispose()
        {
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        private MainServer Connected()
        {
            MainServer srv = new MainServer(Set, false);
            Assert.True(srv.ExecuteCmd("connect udp 127.0.0.1").Success);
            return srv;
        }

        private static string Ok(MainServer srv, string cmd)
        {
            CmdResult r = srv.ExecuteCmd(cmd);
            Assert.True(r.Success, cmd + ": " + r.Output);
            return r.Output;
        }

        private static string Err(MainServer srv, string cmd)
        {
            CmdResult r = srv.ExecuteCmd(cmd);
            Assert.False(r.Success, cmd + ": " + r.Output);
            return r.Output;
        }

        [Fact]
        public void ConnectDisconnectHelpQuitAndTheRefusedCommands()
        {
            MainServer srv = new MainServer(Set, false);
            Assert.Equal("read_par: target is disconnected", Err(srv, "read_par 0 1"));
            Assert.Equal("Unknown command 'frobnicate'", Err(srv, "frobnicate 1"));
            Assert.StartsWith("Cannot connect (Usage: connect fdcan <node_id>)", Err(srv, "connect fdcan"));

            Assert.Matches(@"^Connected Sim1=\[btlv.*_aplr3735928559_pid4E4C_crc49A99579_jNO\] $", Ok(srv, "connect udp 127.0.0.1"));
            Assert.Equal("Already connected", Err(srv, "connect udp 127.0.0.1"));

            string help = Ok(srv, "help");
            foreach (string c in new[] { "connect", "disconnect", "get_status", "list_cmd", "load_par_file", "read_par", "write_par", "read_var", "write_var", "set_userlev", "target_cmd", "quit" })
                Assert.Contains("#  - " + c, help);
            Assert.Contains("connect fdcan <node_id>", Ok(srv, "help connect"));
            Assert.Equal("Command 'nothing' not exists", Err(srv, "help nothing"));

            Assert.Equal("Network disconnected", Ok(srv, "disconnect"));
            Assert.Equal("read_par: target is disconnected", Err(srv, "read_par 0 1"));
            Assert.Equal("Stop, goodbye.", Ok(srv, "quit"));
        }

        [Fact]
        public void TheServerOnStandardInputEndsWithItsInput()
        {
            TextReader old = Console.In;
            Console.SetIn(new StringReader("help\n"));
            try { Assert.True(System.Threading.Tasks.Task.Run(() => new MainServer(Set, false).Execute()).Wait(10000)); }
            finally { Console.SetIn(old); }
        }

        [Fact]
        public void StatusAlarmsAndUserLevel()
        {
            MainServer srv = Connected();
            Target.MachineStatus = 3;
            Assert.StartsWith("Status=00003, AlrCode=00000, UserLev=0,", Ok(srv, "get_status 0"));
            Assert.Equal("Max target number is 0", Err(srv, "get_status 1"));

            Assert.Equal("TargetCmd=SET_USER_ALARM OK", Ok(srv, "target_cmd 0 user_alr"));
            Assert.StartsWith("Status=00003, AlrCode=00256,", Ok(srv, "get_status 0"));
            Assert.Equal("TargetCmd=CLEAR_ALARMS OK", Ok(srv, "target_cmd 0 clear_alr"));
            Assert.Equal(0, Target.AlarmCode);
            Assert.Equal("target_cmd: unable to parse command", Err(srv, "target_cmd 0 explode"));
            string seed = Ok(srv, "target_cmd 0 gen_seed");
            Assert.Equal("TargetCmd=GEN_SEED OK ResData=" + Target.Seed.ToString("x"), seed);

            Assert.Equal("UserLev=1", Ok(srv, "set_userlev 0 1"));
            Assert.Equal("set_userlev error: ERROR_WRONG_UL_PASSWORD", Err(srv, "set_userlev 0 2 wrong"));
            Assert.Equal("UserLev=2", Ok(srv, "set_userlev 0 2 service"));
            Assert.Equal(2, Target.UserLevel);
        }

        [Fact]
        public void ParametersReadWriteAndLoadFromFile()
        {
            MainServer srv = Connected();
            Assert.Equal("P1=0x05DC Min=0x0000 Max=0x0BB8 Attr=0x0000", Ok(srv, "read_par 0 1 full"));
            Assert.Equal("P1=0x09C4 [WR+SAVE]", Ok(srv, "write_par 0 1 0x9C4 save"));
            Assert.Equal("P1=0x09C4", Ok(srv, "read_par 0 1"));
            Assert.Equal("write_par error: ERROR_PAR_VALUE_ERROR", Err(srv, "write_par 0 1 5000"));
            Assert.Equal("write_par: P099 is not used", Err(srv, "write_par 0 99 1"));

            string file = Path.Combine(Dir, "pars.bp3");
            File.WriteAllText(file, "<ParameterList><Target Number=\"0\"><List><Param Number=\"1\" Table=\"0\" Value=\"0x07D0\"/>" +
                "<Param Number=\"2\" Table=\"0\" Value=\"100\"/></List></Target></ParameterList>");
            Assert.Equal("Done (2 param written)", Ok(srv, "load_par_file " + file));
            Assert.Equal("P2=0x0064", Ok(srv, "read_par 0 2"));
            Assert.StartsWith("Cannot find file", Err(srv, "load_par_file " + file + ".none"));
        }

        [Fact]
        public void SixteenBitParameterKeepsTheValueTheTargetGot()
        {
            MainServer srv = Connected();
            Assert.Equal("P1=0x09C4 [WR]", Ok(srv, "write_par 0 1 0x109C4"));
            Assert.Equal("P1=0x09C4", Ok(srv, "read_par 0 1"));
        }

        [Fact]
        public void VariablesReadWriteBySymbol()
        {
            MainServer srv = Connected();
            Assert.Equal("offset = -3", Ok(srv, "read_var 0 offset"));
            Assert.Equal("offset = -5", Ok(srv, "write_var 0 offset -5"));
            Assert.Equal("offset = 0xFB", Ok(srv, "read_var 0 offset raw"));
            Assert.Equal("gain = 3.25", Ok(srv, "write_var 0 gain 3,25"));
            Assert.Equal("gain = 3.25", Ok(srv, "read_var 0 gain"));
            Assert.Equal("write_var: unable to parse value", Err(srv, "write_var 0 offset 300"));
            Assert.Equal("write_var: raw value should start with 0x", Err(srv, "write_var 0 offset 5 raw"));
            Assert.Equal("read_var: unknown identifier nothing", Err(srv, "read_var 0 nothing"));
        }

        [Fact]
        public void ListDumpAndFormat()
        {
            MainServer srv = Connected();
            Ok(srv, "target_cmd 0 user_alr");
            Ok(srv, "target_cmd 0 clear_alr");
            string dump = Ok(srv, "list_cmd 0 0 dump");
            Assert.Matches(@"^list_cmd=dump\r\n  Sim1\\Events\\0=\[(\w\w,){7}\w\w\]\r\n  Sim1\\Events\\1=\[(\w\w,){7}\w\w\]\r\n$", dump);
            Assert.Equal("Max list number is 0", Err(srv, "list_cmd 0 1 dump"));

            Assert.Equal("list_cmd=format - OK", Ok(srv, "list_cmd 0 0 format"));
            Assert.Equal("list_cmd=dump\r\n", Ok(srv, "list_cmd 0 0 dump"));
        }

        // A loopback TCP port that nothing listens on.
        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void TcpServerAnswersOneClientWithPrefixedReplies()
        {
            int port = FreePort();
            new MainTcpServer(Set, false, (ushort)port).Execute();
            using (TcpClient c = new TcpClient("127.0.0.1", port))
            using (StreamReader r = new StreamReader(c.GetStream()))
            using (StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true })
            {
                w.WriteLine("get_status 0 x");
                Assert.StartsWith("<E> ", r.ReadLine());
                w.WriteLine("connect udp 127.0.0.1");
                Assert.StartsWith("<I> Connected Sim1=", r.ReadLine());
                w.WriteLine("quit");
                Assert.Equal("<I> Stop, goodbye.", r.ReadLine());
                Assert.Null(r.ReadLine());
            }
        }

        [Fact]
        public void TcpServerServesTheNextClientAfterTheFirstLeaves()
        {
            int port = FreePort();
            new MainTcpServer(Set, false, (ushort)port).Execute();
            for (int n = 0; n < 2; n++)
                using (TcpClient c = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 })
                using (StreamReader r = new StreamReader(c.GetStream()))
                using (StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true })
                {
                    w.WriteLine(n == 0 ? "connect udp 127.0.0.1" : "get_status 0");
                    Assert.StartsWith(n == 0 ? "<I> Connected Sim1=" : "<I> Status=", r.ReadLine());
                    if (n == 1) w.WriteLine("quit");
                }
        }

        [Fact]
        public void PluginInASiblingFolderNamedLikeTheStartFolderIsNotLoaded()
        {
            string sibling = Dir + "-plugins";
            Directory.CreateDirectory(sibling);
            try
            {
                File.Copy(typeof(PluginCmd).Assembly.Location, Path.Combine(sibling, "Plugin.dll"));
                string ini = Path.Combine(Dir, "Application.ini");
                File.WriteAllText(ini, File.ReadAllText(ini).Replace("Name=Sim1", "Name=Sim1\nExtViewersDll=../" + Path.GetFileName(sibling) + "/Plugin.dll"));
                AppSettings set = new AppSettings(ini);
                Assert.Equal("Unknown command 'plugin_cmd'", Err(new MainServer(set, false), "plugin_cmd"));

                int port = FreePort();
                new MainTcpServer(set, false, (ushort)port).Execute();
                using (TcpClient c = new TcpClient("127.0.0.1", port))
                using (StreamReader r = new StreamReader(c.GetStream()))
                using (StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true })
                {
                    w.WriteLine("plugin_cmd");
                    w.WriteLine("quit");
                    Assert.Equal("<E> Unknown command 'plugin_cmd'", r.ReadLine());
                }
            }
            finally { Directory.Delete(sibling, true); }
        }
    }

    /// <summary>
    /// A server command as a plugin DLL brings it (ExtViewersDll); only the plugin tests load it.
    /// </summary>
    public class PluginCmd : AbstractCmd
    {
        public PluginCmd(Target.Network net, AppSettings set) : base("plugin_cmd", net, set) { }
    }
}
