/*
 * Runs the sample's web panel in a PanelViewer2 held by a plain host form, with a main window
 * connected to the simulated target over UDP. The constructor connects first and registers the
 * connection in the shared Com3Obj. It then builds MainForm2 and sets its Net and ParManager
 * before the viewer is made, and shows the host so that the browser loads the page. Each test
 * hands the page's JSON commands to the WebView2's CoreWebView2 and reads the message the viewer
 * posts back. The answers are checked against the simulator's memory and parameters.
 */
extern alias sim;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The panel job as the program runs it: the sample's panel in a PanelViewer2 of a MainForm2
    /// connected to the target stand-in; the page's JSON commands are delivered through the
    /// WebView2 stand-in and the answers the viewer posts back are read.
    /// </summary>
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// Dir itself is created by the first file's CreateDirectory below.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-panel-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly ComV3 Com;
        private readonly Form Host = new Form();
        private readonly WebView2 Web;

        public PanelTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            foreach (string f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(Dir, f.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            // The sample's fixed UDP port is replaced by the simulator's port before the settings
            // are loaded.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            AppSettings set = new AppSettings(ini);

            Target.Network net = new Target.Network("Test", set, false);
            ChannelSelector.Params par = new ChannelSelector.Params();
            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
            par.UdpAddress = IPAddress.Loopback;
            Com = net.CreateComV3(par, false);
            Assert.True(net.Connect(Com).IsConnected());
            // The shared connection object is set and marked connected; Dispose undoes this with
            // Disconnect.
            Com3Obj.Initialize(Com);
            Com3Obj.SetConnected();

            // The main window is only created and never shown; the viewer takes its network and
            // parameter manager from it.
            MainForm2 main = new MainForm2(set, false, false);
            main.Net = net;
            main.ParManager = new MainFormParamManager(set, net);
            // Uses the first source of the project's first panel entry.
            PanelViewer2 panel = new PanelViewer2(main, set.ProjectPanelEntries[0].Source[0], false);
            Web = panel.Controls.OfType<WebView2>().Single();
            Host.Controls.Add(panel);
            Host.Show(); // Load starts the browser and navigates to the page
            panel.VisibilityChanged(true);
        }

        public void Dispose()
        {
            // Disposing the host also disposes the viewer inside it, and this happens before the
            // connection and the simulator are shut down.
            Host.Dispose();
            Com3Obj.Disconnect();
            Com.Dispose();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        /// <summary> Delivers a message of the page and waits for the viewer's answer </summary>
        private JsonElement Send(string json)
        {
            // The count taken before delivery marks where the answer will be: the first message
            // posted after it.
            int n = Web.CoreWebView2.PostedMessages.Count;
            Web.CoreWebView2.DeliverWebMessage(json);
            DateTime end = DateTime.Now.AddSeconds(10);
            while (Web.CoreWebView2.PostedMessages.Count == n && DateTime.Now < end) Application.DoEvents();
            Assert.True(Web.CoreWebView2.PostedMessages.Count > n, "no answer to " + json);
            JsonElement r = JsonDocument.Parse(Web.CoreWebView2.PostedMessages[n]).RootElement;
            // Every answer must report the connection as up.
            Assert.True(r.GetProperty("Connected").GetBoolean());
            return r;
        }

        [Fact]
        public void PanelPageIsServedByTheViewer()
        {
            Assert.Equal("https://app.local/panel/index.html", Web.Source.ToString());
            Assert.Contains("window.chrome.webview.postMessage", Web.CoreWebView2.DocumentText);
            // A file that is missing from the panel folder is answered with a 404 page.
            Web.CoreWebView2.Navigate("https://app.local/panel/missing.js");
            Assert.Contains("<h1>404</h1>", Web.CoreWebView2.DocumentText);
        }

        [Fact]
        public void ReadVarsAnswersTheTargetValues()
        {
            // Writes a 4-byte value at the symbol's address in target 1; the request's TargetN 0
            // reaches this simulated target.
            Sim.Targets[1].Poke(Sim.Targets[1].SymbolAddr["sw_repo"], 4, 0x12345678);
            JsonElement r = Send("{\"Cmd\":\"ReadVars\",\"Id\":1,\"TargetN\":0,\"Vars\":[{\"Sym\":\"sw_version\"},{\"Sym\":\"sw_repo\"}]}");
            Assert.True(r.GetProperty("CmdSuccess").GetBoolean());
            Assert.Equal(1u, r.GetProperty("Id").GetUInt32());
            // The first value comes from the simulator's own sw_version, and the second is the
            // poked value.
            Assert.Equal(0x0102u, r.GetProperty("Vars")[0].GetProperty("Value").GetUInt32());
            Assert.Equal(0x12345678u, r.GetProperty("Vars")[1].GetProperty("Value").GetUInt32());
        }

        [Fact]
        public void WriteVarWritesTheTargetMemory()
        {
            JsonElement r = Send("{\"Cmd\":\"WriteVar\",\"Id\":2,\"TargetN\":0,\"Vars\":[{\"Sym\":\"state\",\"Value\":7}]}");
            Assert.True(r.GetProperty("CmdSuccess").GetBoolean());
            Assert.Equal(7ul, Sim.Targets[1].Peek(Sim.Targets[1].SymbolAddr["state"], 4));
        }

        [Fact]
        public void WriteParWritesTheTargetParameter()
        {
            JsonElement r = Send("{\"Cmd\":\"WritePar\",\"Id\":4,\"TargetN\":0,\"Pars\":{\"Idx\":[1],\"Value\":[2000],\"Table\":0}}");
            Assert.True(r.GetProperty("CmdSuccess").GetBoolean());
            // Table 0 and index 1 in the request are key (0, 1) in the simulator's parameters.
            Assert.Equal(2000u, Sim.Targets[1].Params[(0, 1)].Value);
        }

        [Fact]
        public void ReadParsAnswersInRequestOrder()
        {
            Sim.Targets[1].Params[(0, 2)].Value = 77;
            JsonElement r = Send("{\"Cmd\":\"ReadPars\",\"Id\":5,\"TargetN\":0,\"Pars\":{\"Idx\":[2,1],\"Table\":0}}");
            Assert.True(r.GetProperty("CmdSuccess").GetBoolean());
            Assert.Equal(77u, r.GetProperty("Pars").GetProperty("Value")[0].GetUInt32());
            // Values follow the order of Idx: parameter 2 first, then parameter 1 with its
            // unchanged value.
            Assert.Equal(1500u, r.GetProperty("Pars").GetProperty("Value")[1].GetUInt32());
        }

        [Fact]
        public void UnknownSymbolIsAnsweredAsFailed()
        {
            JsonElement r = Send("{\"Cmd\":\"ReadVars\",\"Id\":6,\"TargetN\":0,\"Vars\":[{\"Sym\":\"sw_version\"},{\"Sym\":\"no_such_var\"}]}");
            // One unknown symbol fails the whole command, and the known symbol before it is
            // answered with 0.
            Assert.False(r.GetProperty("CmdSuccess").GetBoolean());
            Assert.Equal(0u, r.GetProperty("Vars")[0].GetProperty("Value").GetUInt32());
        }
    }
}
