/*
 * Each test connects to a simulator over loopback UDP, working on its own copy of the sample
 * folder, as in the status tests. The UlSession cache is emptied on entry and again in Dispose, so
 * a key cached by one test never answers another test's challenge. Levels are checked on the
 * target itself, either through a status poll or through the simulator's UserLevel, not taken from
 * the client's return code alone.
 */
extern alias sim;
using System;
using System.IO;
using System.Net;
using Norlania;
using Norlania.Com;
using Norlania.Ul;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The challenge-response user level change of a target with credentials (sample/ULCred.json:
    /// BASIC and USER free, SERVICE "service", FACTORY "factory") through UlCredUi and Target,
    /// against the target stand-in, which checks the token from its own secrets.
    /// </summary>
    public class UlTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-ul-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly sim::TargetSim.SimTarget T;
        private readonly AppSettings Set;
        private readonly Target.Target Tg;
        private readonly ComV3 Com;

        public UlTests()
        {
            UlSession.ClearAll();
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            T = Sim.Targets[1];
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
            Target.Network net = new Target.Network("Test", Set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            Com = net.CreateComV3(par, false);
            Target.Network.ConnectResult res = net.Connect(Com);
            Assert.True(res.IsConnected(), res.ErrDesc);
            Tg = net.Targets[0];
        }

        public void Dispose()
        {
            Com.Dispose();
            Sim.Dispose();
            Directory.Delete(Dir, true);
            UlSession.ClearAll();
        }

        private byte StatusLevel()
        {
            Assert.Equal(ReplyResult.OK, Tg.StatusRefresh(Com, 0, Set.Targets[0].StatusDataLength, StatusDataFormat.StatusData));
            // Gives the level as the target reports it in a fresh status block, not as the client
            // last set it.
            return Tg.StatusData.UserLevel;
        }

        [Fact]
        public void EachLevelIsSetWithItsPassword()
        {
            Assert.True(Tg.UlCredEnabled);
            // Goes from 3 down to 0 and then up to 2 again, so both lowering and raising are
            // covered.
            foreach (byte ul in new byte[] { 3, 2, 1, 0, 2 })
            {
                bool known = false, cancel;
                string pwd = "";
                // as the main window with the configured passwords (no dialog)
                Assert.Equal(ReplyResult.OK, UlCredUi.ChangeOnline(Tg, Com, ul, "L" + ul, true, Set, ref known, ref pwd, out cancel));
                Assert.False(cancel);
                Assert.Equal(ul, StatusLevel());
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndNotKept()
        {
            // "service" is not the password for level 3, so the challenge fails and the level
            // stays at 0.
            Assert.Equal(ReplyResult.ERROR_WRONG_UL_PASSWORD, Tg.SetUserLevelCra(Com, 3, "service"));
            Assert.Equal(0, StatusLevel());
            // nothing cached: the next change asks the password again
            Assert.Equal(ReplyResult.ERROR_WRONG_UL_PASSWORD, Tg.SetUserLevelCraCached(Com, 3));
            // The cached call also left the simulator's own level unchanged.
            Assert.Equal(0, T.UserLevel);
        }

        [Fact]
        public void OfflineCheckIsLocalAndServesTheNextOnlineChange()
        {
            // Keeps the port so that the simulator restarted below listens where Com already
            // sends.
            int port = Sim.Port;
            // With the simulator gone, the offline checks below can only pass or fail locally.
            Sim.Dispose();
            Assert.Equal(ReplyResult.ERROR_WRONG_UL_PASSWORD, Tg.VerifyUserLevelOffline(2, "factory"));
            bool known = false, cancel;
            string pwd = "";
            // Checked through UlCredUi with the configured passwords; this is the check that
            // leaves a key for level 2.
            Assert.Equal(ReplyResult.OK, UlCredUi.VerifyOffline(Tg, 2, "SERVICE", true, Set, ref known, ref pwd, out cancel));
            // Level 1 needs no password, and level 4 has no credentials at all.
            Assert.Equal(ReplyResult.OK, Tg.VerifyUserLevelOffline(1, ""));
            Assert.Equal(ReplyResult.ERROR_UL_NO_CREDENTIALS, Tg.VerifyUserLevelOffline(4, ""));

            // back online, the key of the checked password answers the challenge
            using (sim::TargetSim.Simulator again = new sim::TargetSim.Simulator(Path.Combine(Dir, "Application.ini"), port))
            {
                Assert.Equal(ReplyResult.OK, Tg.SetUserLevelCraCached(Com, 2));
                // again.Targets[1] is the restarted simulator's target, the one that now receives
                // Com's commands.
                Assert.Equal(2, again.Targets[1].UserLevel);
            }
        }

        [Fact]
        public void MalformedCredentialsFileStopsTheStart()
        {
            // The SERVICE level keeps its user_level but lacks the pc section, which the loader
            // rejects.
            File.WriteAllText(Path.Combine(Dir, "ULCred.json"), "{ \"version\": 2, \"levels\": { \"SERVICE\": { \"user_level\": 2 } } }");
            // The credentials are loaded when a Target is built from the settings, so the
            // exception comes from the constructor, with no connection involved.
            UlCredentialsException ex = Assert.Throws<UlCredentialsException>(() => new Target.Target(Set, 0, false));
            Assert.Contains("ULCred.json': level 'SERVICE' has no 'pc' section", ex.Message);
        }
    }
}
