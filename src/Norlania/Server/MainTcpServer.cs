/*
 * Hosts a TCP command server for a network of targets. The constructor builds the network, loads
 * each target's parameter and status descriptions for every project language, sizes the parameter
 * storage, and fills a command table from classes deriving directly from AbstractCmd in this
 * assembly and in each target's plugin DLLs. Data.Running is set only at the end; a missing or
 * unreadable file or a registration error logs and returns early. Execute then starts one thread
 * that serves clients one at a time, reading lines, dispatching each by its first word and
 * answering with one "<I> " or "<E> " line. The shared ServerData goes to every command.
 */
using Norlania.Com;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Norlania.Server
{
    class MainTcpServer
    {
        private Target.Network Net;
        public AppSettings AppSet;
        /// <summary>
        /// Passed to every command's Exec; its Running flag controls both the per-client loop and
        /// the accept loop.
        /// </summary>
        private ServerData Data = new ServerData();

        private ushort TcpPort;
        private TcpListener Listener;

        /// <summary>
        /// Because the dictionary is sorted by name, the help listing comes out in name order.
        /// </summary>
        private SortedDictionary<string, IServerCmd> CmdTable = new SortedDictionary<string, IServerCmd>();

        public MainTcpServer(AppSettings app_set, bool debug, ushort port)
        {
            AppSet = app_set;

            // Data.Language is read here, before anything in this constructor sets it.
            Net = new Target.Network(AppSet.ProjectNames[Data.Language], AppSet, debug);
            LOG.Info("Network '" + Net.Name + "' created");

            TcpPort = port;
            Data.ParamDesc = new ParamDescList[Net.Targets.Length, AppSet.ProjectLanguages.Length];
            Data.ParamDatas = new ComV3.ParamData[Net.Targets.Length][][];
            //load param files
            for (int t = 0; t < Net.Targets.Length; t++)
            {
                string[] param_filename = AppSet.Targets[t].ParamFileName;
                bool[] param_crypted = AppSet.Targets[t].ParamFileCrypted;
                // An empty array means no parameter tables, so a target whose descriptions are
                // absent gets no parameter data.
                Data.ParamDatas[t] = new ComV3.ParamData[0][]; // no tables until a description is read
                for (int i = 0; i < AppSet.ProjectLanguages.Length; i++)
                {
                    // A null file list or an empty name for a language gives an empty description
                    // instead of an error.
                    if ((param_filename == null) || (String.IsNullOrEmpty(param_filename[i])))
                    {
                        LOG.Info("No param description for target '" + Net.Targets[t].Name + "'");
                        Data.ParamDesc[t, i] = new ParamDescList();
                    }
                    else
                    {
                        //load parameter list from xml
                        string fname = Path.Combine(AppSet.StartPath, param_filename[i]);
                        if (!File.Exists(fname))
                        {
                            LOG.Error("Unable to find parameter file\r\n'" + fname + "'\r\n\r\nPlease check installation package");
                            // Returning here leaves Data.Running false, so the server thread
                            // accepts one client, answers one line, and then stops.
                            return;
                        }
                        try { Data.ParamDesc[t, i] = new ParamDescList(fname, t, AppSet.WorkingUse32bitPar, param_crypted[i]); }
                        catch (Exception e)
                        {
                            LOG.Error("Unable to open parameter file\r\n'" + fname + "'\r\n\r\n" + e.Message + "\r\n\r\nPlease check installation package");
                            return;
                        }

                        //create parameter data
                        if (i == 0)
                        {
                            // Only the language-0 description sets the table count; descriptions
                            // for other languages are not used for sizing.
                            uint tn = Data.ParamDesc[t, i].GetTableN();
                            Data.ParamDatas[t] = new ComV3.ParamData[tn][];
                        }
                    }
                }

                //create parameter dataset
                for (byte s = 0; s < Data.ParamDatas[t].Length; s++)
                {
                    // Each table gets one entry per parameter number from 0 to the highest found,
                    // so a highest number of 41 gives 42 entries indexed directly by parameter
                    // number.
                    uint pMax = Data.ParamDesc[t, 0].FindMaxParN(s) + 1;
                    Data.ParamDatas[t][s] = new ComV3.ParamData[pMax];

                    for (int i = 0; i < pMax; i++)
                    {
                        Data.ParamDatas[t][s][i] = new ComV3.ParamData(AppSet.WorkingUse32bitPar, this.AppSet.WorkingUseExtUl);
                    }
                }
            }

            //load status files
            Data.StatusDesc = new StatusDescription[Net.Targets.Length, AppSet.ProjectLanguages.Length];
            for (int t = 0; t < Net.Targets.Length; t++)
            {
                string[] sfile_name = AppSet.Targets[t].StatusFileName;
                bool[] sfile_crypted = AppSet.Targets[t].StatusFileCrypted;

                for (int i = 0; i < AppSet.ProjectLanguages.Length; i++)
                {
                    if ((sfile_name == null) || (String.IsNullOrEmpty(sfile_name[i])))
                    {
                        LOG.Info("No status description for target '" + Net.Targets[t].Name + "'");
                        Data.StatusDesc[t, i] = new StatusDescription();
                    }
                    else
                    {
                        //load from xml
                        string fname = Path.Combine(AppSet.StartPath, sfile_name[i]);
                        if (!File.Exists(fname))
                        {
                            LOG.Error("Unable to find status description\r\n'" + fname + "'\r\nPlease check installation package");
                            return;
                        }
                        // Each status description is loaded against the parameter description of
                        // the same target and language, which is why parameters are loaded first.
                        try { Data.StatusDesc[t, i] = StatusDescription.LoadFromXml(fname, Data.ParamDesc[t, i], sfile_crypted[i]); }
                        catch (Exception e)
                        {
                            LOG.Error("Unable to open status description file\r\n'" + fname + "'\r\n\r\n" + e.Message + "\r\n\r\nPlease check installation package");
                            return;
                        }
                    }
                }
            }

            //create command table
            //this application assembly
            Assembly assembly = Assembly.GetExecutingAssembly();
            try { RegisterCmdsFromAssembly(assembly); } catch (Exception e) { LOG.Error("Unable to register commands from main assembly", e); return; }

            //plugins
            for (int t = 0; t < Net.Targets.Length; t++)
            {
                for (int j = 0; j < AppSet.Targets[t].ExtViewersDll.Length; j++)
                {
                    //security check, only DLLs inside the application directory
                    //load assembly
                    string fileDll = AppSet.Targets[t].ExtViewersDll[j];
                    // GetFullPath resolves ".." segments, so the check below tests where the file
                    // really lands rather than how its name is written.
                    string fullPath = Path.GetFullPath(Path.Combine(AppSet.StartPath, fileDll));

                    // The start folder is compared with its closing separator, so a sibling folder
                    // whose name starts with the start folder's name does not pass.
                    if (!fullPath.StartsWith(Path.GetFullPath(AppSet.StartPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
                         !fullPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        LOG.Error("Rejected plugin outside application directory or not a DLL: " + fullPath);
                        continue;
                    }

                    // A load or registration failure aborts the rest of the constructor, whereas a
                    // rejected path only skips that entry.
                    try { assembly = Assembly.LoadFile(fullPath); LOG.Info(String.Format("{0} V{1} loaded", assembly.GetName().FullName, assembly.GetName().Version)); RegisterCmdsFromAssembly(assembly); } catch (Exception e) { LOG.Error("Unable to register commands from '" + fullPath + "'", e); return; }
                }
            }

            //all right!
            Data.Running = true;
        }

        private void RegisterCmdsFromAssembly(Assembly a)
        {
            Type[] assemblyTypes = a.GetTypes();

            for (int j = 0; j < assemblyTypes.Length; j++)
            {
                // Only direct subclasses qualify; a class derived from another command class is
                // not registered.
                if (assemblyTypes[j].BaseType == typeof(AbstractCmd))
                {
                    // Each command needs a public constructor taking the network and the settings,
                    // or CreateInstance throws and the caller logs the error.
                    AbstractCmd cmd = (AbstractCmd)Activator.CreateInstance(assemblyTypes[j], Net, AppSet);
                    RegisterCmd(cmd);
                }
            }
        }

        private void RegisterCmd(IServerCmd cmd)
        {
            string name = cmd.GetName();
            // Add throws on a duplicate name, so two assemblies defining the same command make the
            // constructor stop with an error.
            CmdTable.Add(name, cmd);
        }

        public void Execute()
        {
            Listener = new TcpListener(IPAddress.Parse("127.0.0.1"), TcpPort);

            // Start Listening at the specified port
            Listener.Start();
            // A single thread serves one client at a time; after that client leaves, it accepts
            // the next, until a command stops the server.
            Thread Thread = new Thread(() => { do Service(); while (Data.Running); });
            Thread.Start();
            LOG.Info(String.Format("Server started, listening to port {0}", TcpPort));
        }

        public void Service()
        {
            Socket Socket = Listener.AcceptSocket();
            LOG.Info(String.Format("Connected: {0}", Socket.RemoteEndPoint));

            try
            {
                Stream networkStream = new NetworkStream(Socket);
                StreamReader r = new StreamReader(networkStream);
                StreamWriter s = new StreamWriter(networkStream);
                s.AutoFlush = true;

                do
                {
                    // The configured separator, if any, is logged before each read to mark where
                    // each command starts in the log.
                    if (!String.IsNullOrEmpty(AppSet.WorkingServerCmdSep)) LOG.Info(AppSet.WorkingServerCmdSep);

                    // A null line means the client closed its side, which ends the session.
                    string str = r.ReadLine(); if (str == null) break;
                    if (str.Length > 0)
                    {
                        // Splitting on single spaces keeps empty tokens, so two spaces in a row
                        // shift every later argument.
                        string[] tok = str.Split(' ');

                        if ((tok == null) || (tok.Length < 1)) continue;

                        CmdResult ret;
                        // Lookup is case-sensitive, and a registered command named help would take
                        // precedence over the built-in help.
                        if (CmdTable.ContainsKey(tok[0])) ret = CmdTable[tok[0]].Exec(tok, Data);
                        else if (tok[0] == "help") ret = HandleHelp(tok);
                        else ret = new CmdResult(false, "Unknown command '" + tok[0] + "'");

                        if (ret.Success) s.WriteLine("<I> " + ret.Output);
                        else s.WriteLine("<E> " + ret.Output);
                    }

                } while (Data.Running);

                networkStream.Close();
            }
            catch (Exception e)
            {
                // Any exception in the session, including one thrown by a command, is logged and
                // ends only this client's connection.
                LOG.Error("Exception: " + e.Message);
            }

            LOG.Info(String.Format("Disconnected: {0}", Socket.RemoteEndPoint));
            Socket.Close();
        }

        private CmdResult HandleHelp(string[] tok)
        {
            // With no argument the reply lists each registered command's brief help, then the help
            // entry itself.
            if (tok.Length < 2)
            {
                StringBuilder help = new StringBuilder();

                help.AppendFormat("# NORLANIA v{0}, available commands:", Application.ProductVersion); help.AppendLine();

                foreach (var pair in CmdTable)
                {
                    help.AppendLine("#  - " + pair.Value.BriefHelp());
                }

                help.AppendLine("#  - help [command]");

                return new CmdResult(true, help.ToString());
            }

            // The argument is lowercased before lookup, so a command registered with uppercase
            // letters cannot be found here.
            string helpFor = tok[1].ToLower();
            if (CmdTable.ContainsKey(helpFor)) return new CmdResult(true, CmdTable[helpFor].FullHelp());
            return new CmdResult(false, "Command '" + helpFor + "' not exists");
        }
    }
}
