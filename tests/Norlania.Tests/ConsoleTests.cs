/*
 * Exercises the Console window's commands by typing lines into a DebugTerminal subclass and
 * collecting the log messages each one produces. The constructor copies the sample settings,
 * starts the simulator, points the UDP port at it, gives the terminal the settings and a Network,
 * and creates a UDP ComV3 without connecting. It then switches the current directory to the
 * temporary folder, so file commands read and write there. Tests cover symbol printing, com stats,
 * the settings filter, the log level, file and string encryption round trips, the working folder,
 * the force-update flag and the crash command with its report file.
 */
extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Norlania;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The Console window's commands as a line typed in its entry runs them (Terminal's Return key
    /// handler -> DebugTerminal), with the settings and the network the main window hands it,
    /// connected to the target stand-in. Their answers are the log lines the window shows.
    /// </summary>
    public class ConsoleTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-console-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured when the object is built, before the constructor changes the current directory.
        /// Dispose restores it first.
        /// </summary>
        private readonly string Cwd = Environment.CurrentDirectory;
        private readonly sim::TargetSim.Simulator Sim;
        private readonly ComV3 Com;
        /// <summary>
        /// Built by the field initializer, so it exists before the constructor body sets its
        /// settings and network.
        /// </summary>
        private readonly Entry Con = new Entry();

        /// <summary>
        /// The subclass exists to reach DebugTerminal's entry box and key handler from the test.
        /// </summary>
        private class Entry : DebugTerminal
        {
            public List<string> Type(string line)
            {
                // LOG is a shared queue. Draining it first leaves only this command's output in
                // the returned list.
                while (LOG.Dequeue() != null) { }
                entry.Text = line;
                // A Return key press runs the typed line, as it does in the window.
                EntryKeyDown(entry, new KeyEventArgs(Keys.Return));
                List<string> log = new List<string>();
                // Dequeue returns null once the queue is empty.
                for (LOG.LogEntry e = LOG.Dequeue(); e != null; e = LOG.Dequeue()) log.Add(e.Message);
                return log;
            }
        }

        public ConsoleTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Con.AppSet = new AppSettings(ini);
            Con.Net = new Target.Network("Test", Con.AppSet, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            Com = Con.Net.CreateComV3(par, false);
            // Set last, so the sample's relative paths were already resolved while setting up.
            Environment.CurrentDirectory = Dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = Cwd;
            Com.Dispose();
            Sim.Dispose();
            Con.Dispose();
            Directory.Delete(Dir, true);
        }

        [Fact]
        public void PrintDumpsTheOneMatchingSymbolOrListsSeveral()
        {
            // A full name dumps one symbol, prefixed with the target name. The prefix sw_ matches
            // three symbols of the sample's symbol file.
            List<string> log = Con.Type("p sw_version");
            Assert.Contains(log, l => l.StartsWith("TARGET 'Sim1'") && l.Contains("sw_version"));
            Assert.Contains(" 1 symbols dumped", log);
            Assert.Contains(" 3 symbols dumped", Con.Type("p sw_"));
        }

        [Fact]
        public void StatsNeedAConnectionAndCountItsReplies()
        {
            // Before Connect the stats command refuses with an offline message.
            Assert.Contains("Offline, cannot access target", Con.Type("z"));
            Assert.True(Con.Net.Connect(Com).IsConnected());
            // Exactly one line, holding per-target counters. After the connect, Ok must be nonzero
            // and Error zero.
            string stats = Con.Type("z").Single();
            Assert.StartsWith("Com stats: Sim1: Ok=", stats);
            Assert.DoesNotContain("Ok=0", stats);
            Assert.Contains("Error=0", stats);
        }

        [Fact]
        public void SettingsArePrintedByFilter()
        {
            // The filter udp keeps keys of the Udp section and leaves out the others.
            string printout = string.Join("\n", Con.Type("s udp"));
            Assert.Contains("Udp\\Port", printout);
            Assert.DoesNotContain("Target1\\Name", printout);
        }

        [Fact]
        public void LogLevelIsSetOrItsUsageShown()
        {
            // VerbLevel is static, so it is saved and restored to keep other tests unaffected.
            LOG.Level old = LOG.VerbLevel;
            try
            {
                Con.Type("d 2");
                Assert.Equal(LOG.Level.D2_MIDDBG, LOG.VerbLevel);
                // A bad argument prints the usage line and leaves the level as it was.
                Assert.Contains(Con.Type("d x"), l => l.StartsWith("Usage: d"));
                Assert.Equal(LOG.Level.D2_MIDDBG, LOG.VerbLevel);
            }
            finally { LOG.VerbLevel = old; }
        }

        /// <summary>
        /// Takes the text between the first and last single quote of the only log line. Single
        /// throws if the command logged more than one line.
        /// </summary>
        private static string Quoted(List<string> log)
        {
            string l = log.Single();
            // For x 'ab c' y the quotes are at 2 and 7, so Substring(3, 4) gives ab c.
            return l.Substring(l.IndexOf('\'') + 1, l.LastIndexOf('\'') - l.IndexOf('\'') - 1);
        }

        /// <summary>
        /// The two data rows select the crypt and crypt2 command variants.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("2")]
        public void CryptedFilesAndStringsComeBack(string v)
        {
            File.WriteAllText("plain.txt", "Key=Value with spaces");
            Assert.EndsWith("[OK]", Con.Type("crypt" + v + " plain.txt crypted.bin").Single());
            // The encrypted file must differ from the plain text.
            Assert.NotEqual(File.ReadAllBytes("plain.txt"), File.ReadAllBytes("crypted.bin"));
            Assert.EndsWith("[OK]", Con.Type("decrypt" + v + " crypted.bin back.txt").Single());
            Assert.Equal("Key=Value with spaces", File.ReadAllText("back.txt"));

            // The _str variants take the rest of the line, spaces included, and print their result
            // between quotes.
            string crypted = Quoted(Con.Type("crypt" + v + "_str two words"));
            Assert.Equal("two words", Quoted(Con.Type("decrypt" + v + "_str " + crypted)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("2")]
        public void AFileThatDoesNotDecryptLeavesTheDestinationAsItWas(string v)
        {
            File.WriteAllText("plain.txt", "Key=Value with spaces");
            File.WriteAllText("back.txt", "kept");
            Con.Type("crypt" + v + " plain.txt crypted.bin");
            byte[] crypted = File.ReadAllBytes("crypted.bin");
            // Flipping the last byte is enough to make decryption fail.
            crypted[crypted.Length - 1] ^= 0xFF;
            File.WriteAllBytes("crypted.bin", crypted);
            Assert.DoesNotContain("[OK]", string.Join("\n", Con.Type("decrypt" + v + " crypted.bin back.txt")));
            // The failed decrypt must not touch the existing destination file.
            Assert.Equal("kept", File.ReadAllText("back.txt"));
        }

        [Fact]
        public void PwdPrintsTheWorkingFolder()
        {
            // Dir is the current directory set by the constructor.
            Assert.Equal("Cwd: " + Dir, Con.Type("pwd").Single());
        }

        [Fact]
        public void ForceUpdateTogglesTheMainWindowsFlag()
        {
            // ForceUpdate is static. Toggling it twice leaves it as found.
            bool old = MainForm2.ForceUpdate;
            Con.Type("force_update");
            Assert.Equal(!old, MainForm2.ForceUpdate);
            Con.Type("force_update");
            Assert.Equal(old, MainForm2.ForceUpdate);
        }

        [Fact]
        public void CrashLeavesTheHandlerAndTheReportIsAppended()
        {
            // The exception escapes the key handler; nothing in the terminal catches it.
            Exception ex = Assert.Throws<Exception>(() => Con.Type("crash"));
            Assert.Equal("Test exception", ex.Message);
            // as the start hooks it when Project\EnableCrashReport is set: plain text in debug only
            DebugTerminal.SaveExceptionToLogFile(DateTime.Now, ex.GetType().ToString(), ex.Message, ex.StackTrace, ex.ToString(), true);
            // The last argument is true for the first report and false for the second.
            DebugTerminal.SaveExceptionToLogFile(DateTime.Now, ex.GetType().ToString(), ex.Message, ex.StackTrace, ex.ToString(), false);
            // Reports in the file are separated by a blank line. Only the first, written with
            // true, may contain the message as plain text.
            string[] report = File.ReadAllText("NorlaniaV3_CR_log.txt").Split(new[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.None);
            Assert.Contains("Exception type: System.Exception", report[0]);
            Assert.Contains("Test exception", report[0]);
            Assert.DoesNotContain("Test exception", report[1]);
        }
    }
}
