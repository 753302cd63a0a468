/*
 * Tests parameter reading, writing, file save and load, and configuration save without any screen,
 * against the simulator seeded from the sample. The constructor copies the sample into a temp
 * folder, rewrites the ini port, connects over UDP loopback and builds a MainFormParamManager
 * whose Desc and Datas the tests fill and inspect. The working directory is never changed, so
 * files are given full paths in Dir. D finds a description, Sp reaches the simulator's stored
 * parameter directly, and Shown and Values turn what a read put in Pm.Datas into text or raw
 * words. Most tests call ReadAll first so that Datas reflects the target.
 */
extern alias sim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Norlania.Com;
using Xunit;

namespace Norlania.Tests
{
    /// <summary>
    /// The parameter jobs through the project's code (MainFormParamManager, Param read/write and
    /// files, ConfigSaveForm) against the target stand-in seeded from sample/Params.xml.
    /// </summary>
    public class ParamTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance; Dispose deletes it with everything the tests wrote.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "norlania-param-" + Guid.NewGuid().ToString("N"));
        private readonly sim::TargetSim.Simulator Sim;
        private readonly AppSettings Set;
        private readonly Target.Network Net;
        private readonly ComV3 Com;
        private readonly MainFormParamManager Pm;

        public ParamTests()
        {
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sample"));
            Directory.CreateDirectory(Dir);
            foreach (string f in Directory.GetFiles(sample)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            string ini = Path.Combine(Dir, "Application.ini");
            Sim = new sim::TargetSim.Simulator(ini, 0);
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Port=25113", "Port=" + Sim.Port));
            Set = new AppSettings(ini);
            Net = new Target.Network("Test", Set, false);
            var par = new ChannelSelector.Params { SelectedMedium = ChannelSelector.Params.Medium.Udp, UdpAddress = IPAddress.Loopback };
            Com = Net.CreateComV3(par, false);
            Assert.True(Net.Connect(Com).IsConnected());
            Pm = new MainFormParamManager(Set, Net);
        }

        public void Dispose()
        {
            Com.Dispose();
            Sim.Dispose();
            Directory.Delete(Dir, true);
        }

        private ParamDesc D(string name) { return Pm.Desc[0, 0].FindByName(name); }
        /// <summary>
        /// Simulator parameter of target 1, table 0, keyed by number; Sp(1) is Speed, as the 1500
        /// asserts show.
        /// </summary>
        private sim::TargetSim.SimTarget.SimPar Sp(int n) { return Sim.Targets[1].Params[(0, (ushort)n)]; }
        /// <summary>
        /// Formats only the word at the description's low number; multi-word parameters go through
        /// Values instead.
        /// </summary>
        private string Shown(string name) { return D(name).FormatValue(Pm.Datas[0][0][D(name).NumberLo].Value); }
        /// <summary>
        /// One raw word for each number the parameter spans, e.g. four for the torque curve: 100,
        /// 90, 70, 50.
        /// </summary>
        private uint[] Values(ParamDesc d) { return d.GetNumbers().Select(n => Pm.Datas[0][0][n].Value).ToArray(); }

        private bool ReadAll(byte ul = 3)
        {
            // One list slot per table of the description, so a read can record numbers for every
            // table.
            var lists = new[] { new List<ushort>[Pm.Desc[0, 0].GetTableN()] };
            return Param.ReadParamsFromTarget(Set, Net, Pm.Datas, Pm.Desc, Com, 0, -1, ul, lists, null);
        }

        /// <summary>
        /// One data word per value, each marked Valid, which is the form WriteParList takes; a test
        /// can null a word to make data missing.
        /// </summary>
        private Param P(string name, params uint[] values)
        {
            return new Param { Desc = D(name), Data = values.Select(v => new ComV3.ParamData(false, false) { Value = v, Valid = true }).ToArray() };
        }

        [Fact]
        public void ReadAllGetsValueRangeAndAccessOfEveryParameter()
        {
            Assert.True(ReadAll());
            Assert.Equal("1500", Shown("Motor\\Speed"));
            Assert.Equal("Forward", Shown("Motor\\Direction"));
            Assert.Equal("__, Fan, __, __", Shown("Motor\\Options"));
            Assert.Equal("Sample01", D("Identity\\Machine name").FormatValueStr(Values(D("Identity\\Machine name"))));
            Assert.Equal(new uint[] { 100, 90, 70, 50 }, Values(D("Curves\\Torque curve")));
            // Number 5 is Motor\Max current (see the refused write below); its max and access
            // level come back from the same read as the values.
            Assert.Equal(500u, Pm.Datas[0][0][5].Max);
            Assert.Equal(2, Pm.Datas[0][0][5].Access);
        }

        [Fact]
        public void WrittenNumericListBitfieldAndStringValuesAreReadBack()
        {
            // ParseValue turns display text into the raw value: a number, an enum name, or a list
            // of bit names.
            var pars = new List<Param> {
                P("Motor\\Speed", D("Motor\\Speed").ParseValue("2000")),
                P("Motor\\Direction", D("Motor\\Direction").ParseValue("Reverse")),
                P("Motor\\Options", D("Motor\\Options").ParseValue("Brake, Log")),
                P("Identity\\Machine name", 0x694C, 0x656E, 0x3720, 0) };
            // The last argument is null here, where the file tests pass Pm.Datas.
            Param.WriteParListRes res = Param.WriteParList(Set, Net, Com, pars, null);
            Assert.Equal(4, res.UserParsOk.Count);

            Assert.True(ReadAll());
            Assert.Equal("2000", Shown("Motor\\Speed"));
            Assert.Equal("Reverse", Shown("Motor\\Direction"));
            // Bits appear in bit order with __ for each clear bit, so "Brake, Log" reads back with
            // two gaps between them.
            Assert.Equal("Brake, __, __, Log", Shown("Motor\\Options"));
            // The four words are expected to read back as the string asserted here, the trailing
            // zero word giving two NULs.
            Assert.Equal("Line 7\0\0", D("Identity\\Machine name").FormatValueStr(Values(D("Identity\\Machine name"))));
        }

        [Fact]
        public void OutOfRangeAndAboveUserLevelWritesAreRefused()
        {
            // Parameter number 1 with 3001, one above its max of 3000; the true argument makes the
            // result ask for a dialog.
            Param.WriteBasicParRes range = Param.WriteBasicPar(Set, Net, Com, D("Motor\\Speed"), 1, 3001, true);
            Assert.Equal(ReplyResult.ERROR_PAR_VALUE_ERROR, range.Res);
            Assert.Equal("Wrong value", range.ToString());
            Assert.True(range.DialogShow);

            // Max current needs a higher user level than the simulator has at this point, so the
            // write is refused.
            Param.WriteBasicParRes access = Param.WriteBasicPar(Set, Net, Com, D("Motor\\Max current"), 5, 200, true);
            Assert.Equal(ReplyResult.ERROR_PAR_ACCESS, access.Res);
            Assert.Equal("Wrong user level", access.ToString());
            // Neither refused write changed the simulator: Speed keeps 1500 and Max current keeps
            // 120.
            Assert.Equal(1500u, Sp(1).Value);
            Assert.Equal(120u, Sp(5).Value);
        }

        [Fact]
        public void WriteListStopsOnTargetTimeout()
        {
            // With target 1 gone nothing answers, so the first write times out.
            Sim.Targets.Remove(1);
            Param.WriteParListRes res = Param.WriteParList(Set, Net, Com, new List<Param> { P("Motor\\Speed", 10), P("Motor\\Ramp", 10) }, null);
            Assert.True(res.BasicError);
            Assert.Equal(ReplyResult.ERROR_TIMEOUT, res.BasicParsRes[1].Res);
            // A total of 1 shows the list stopped after Speed and never tried Ramp;
            // BasicParsRes[1] is Speed's entry, parameter number 1.
            Assert.Equal(1, res.BasicTotalCount);
        }

        [Fact]
        public void WriteListSavesWithTheLastParameterThatHasData()
        {
            Param ramp = P("Motor\\Ramp", 10);
            // A null word makes Ramp a parameter with missing data, so the save goes with Speed,
            // the last one that has data.
            ramp.Data[0] = null;
            Param.WriteParListRes res = Param.WriteParList(Set, Net, Com, new List<Param> { P("Motor\\Speed", 2000), ramp }, null);
            Assert.Single(res.DataMissUserPars);
            Assert.EndsWith("Write+save OK", res.BasicParsRes[1].LogMsg);
        }

        [Fact]
        public void DescriptionLoadsAParameterOutsideFoldersWhoseTableIsNotTheFirst()
        {
            // One parameter in table 1 outside any folder; FindByNumber finds it by table and
            // number.
            File.WriteAllText(Path.Combine(Dir, "Params.xml"), "<ParameterDescription><Param Name=\"Mode\" Table=\"1\" DisplayUL=\"0\" Kind=\"Numeric\" Number=\"1\" NumericMode=\"Unsigned\"/></ParameterDescription>");
            // A new manager is built after the overwrite so that it is made from the replaced
            // file.
            ParamDescList desc = new MainFormParamManager(Set, Net).Desc[0, 0];
            Assert.Equal("Mode", desc.FindByNumber(1, 1).FormatPathName());
        }

        [Fact]
        public void SavedParameterFileIsWrittenBackWhenLoaded()
        {
            var lists = new[] { new List<ushort>[Pm.Desc[0, 0].GetTableN()] };
            Assert.True(Param.ReadParamsFromTarget(Set, Net, Pm.Datas, Pm.Desc, Com, 0, -1, 3, lists, null));
            string file = Path.Combine(Dir, "saved.bp3");
            // 21 parameters are written at user level 3, one more than the configuration save
            // below.
            Assert.Equal(21, Param.SaveParamXmlFile(Net, Pm.Datas, Pm.Desc, 0, file, lists, Param.ParamFileEncryptMode.NO_ENCRYPT, "before", false));
            Sp(1).Value = 42;
            Sp(20).Value = 1;
            // Raising the simulator's level lets the loaded Max current, access 2, be written
            // back.
            Sim.Targets[1].UserLevel = 3;

            string comment;
            List<Param> loaded = Param.LoadParamXmlFile(Set, Net, 0, -1, file, Pm.Desc, Param.ParamFileEncryptMode.NO_ENCRYPT, out comment);
            // Passing Pm.Datas also records the written values in the manager's data.
            Param.WriteParListRes res = Param.WriteParList(Set, Net, Com, loaded, Pm.Datas);
            Assert.Equal("before", comment);
            // The access level saved in the file comes back on load.
            Assert.Equal(2, loaded.First(p => p.Desc.Name == "Max current").Data[0].Access);
            Assert.Equal(res.UserPars.Count, res.UserParsOk.Count);
            Assert.Equal(1500u, Sp(1).Value);
            Assert.Equal(100u, Sp(20).Value);
        }

        [Fact]
        public void LoadedFileKeepsTheTargetsMinMaxAndDefault()
        {
            var lists = new[] { new List<ushort>[Pm.Desc[0, 0].GetTableN()] };
            Assert.True(Param.ReadParamsFromTarget(Set, Net, Pm.Datas, Pm.Desc, Com, 0, -1, 3, lists, null));
            string file = Path.Combine(Dir, "saved.bp3");
            Param.SaveParamXmlFile(Net, Pm.Datas, Pm.Desc, 0, file, lists, Param.ParamFileEncryptMode.NO_ENCRYPT, "", false);
            Sp(1).Value = 2500;

            string comment;
            Param.WriteParList(Set, Net, Com, Param.LoadParamXmlFile(Set, Net, 0, -1, file, Pm.Desc, Param.ParamFileEncryptMode.NO_ENCRYPT, out comment), Pm.Datas);
            ComV3.ParamData speed = Pm.Datas[0][0][1];
            // The value returns to the file's 1500 while Default and Max stay as the target
            // reported them, 1500 and 3000.
            Assert.Equal(new uint[] { 1500, 1500, 3000 }, new[] { speed.Value, speed.Default, speed.Max });
            Assert.Equal(1u, Pm.Datas[0][0][14].Default);
        }

        [Fact]
        public void ConfigurationLeavesLockedGroupsOutAndLoadsBack()
        {
            string file = Path.Combine(Dir, "conf.bcfg");
            // The save needs the Com3Obj connection, which this class otherwise never sets up; the
            // finally below undoes it even when an assert fails.
            var form = new ConfigSaveForm(Set, Net, null, new[] { "0", "1", "2", "3" }, 0, Pm.LockedPath, Pm.Desc, Pm.Datas, -1);
            Com3Obj.Initialize(Com);
            Com3Obj.SetConnected();
            try
            {
                // Saved at user level 3; 20 parameters, because the locked group holding Sensor
                // offset is left out.
                Assert.Equal(20, form.Save(file, 3, "line 1"));
                Assert.DoesNotContain("Sensor offset", File.ReadAllText(file));
                // Changed after the save so that loading the file has to write 50 back.
                Sp(2).Value = 7;

                string comment;
                // Configuration files are read with CFG_CRYPT, the mode the save used.
                List<Param> loaded = Param.LoadParamXmlFile(Set, Net, 0, -1, file, Pm.Desc, Param.ParamFileEncryptMode.CFG_CRYPT, out comment);
                Assert.Equal("line 1", comment);
                Assert.DoesNotContain(loaded, p => p.Desc.Name == "Sensor offset");
                Param.WriteParList(Set, Net, Com, loaded, Pm.Datas);
                Assert.Equal(50u, Sp(2).Value);
            }
            finally { Com3Obj.Disconnect(); }
        }
    }
}
