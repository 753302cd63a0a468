/*
 * Hosts the console command loop and the state its commands share. The constructor builds the
 * target network, then loads parameter and status descriptions per target and language. It sizes
 * the parameter value tables from those descriptions and registers commands found by reflection in
 * this assembly and in the configured plug-in DLLs. Data.Running is set only after every step
 * succeeds. Execute reads console lines, and ExecuteCmd dispatches each one by its first token. A
 * single ServerData instance is passed to every command, so a channel opened by one command is
 * seen by the ones that follow.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using Norlania.Com;

namespace Norlania.Server
{
    /// <summary>
    /// State shared by all commands; ModbusCom is null while disconnected.
    /// </summary>
    public class ServerData
    {
        /// <summary>
        /// Keeps Execute looping. It becomes true only as the last step of a complete start-up.
        /// </summary>
        public bool Running = false;
        /// <summary>
        /// Indexed [target, language]; a target or language without a file gets an empty list.
        /// </summary>
        public ParamDescList[,] ParamDesc = null;
        /// <summary>
        /// Indexed [target][table][par_n]; each table holds FindMaxParN(table)+1 entries.
        /// </summary>
        public ComV3.ParamData[][][] ParamDatas = null;
        /// <summary>
        /// Language index; it is 0 at construction, so the network is named from ProjectNames[0].
        /// </summary>
        public int Language = 0;
        /// <summary>
        /// Indexed [target, language], like ParamDesc, whose entry of the same language each status
        /// description is built against.
        /// </summary>
        public StatusDescription[,] StatusDesc = null;
        /// <summary>
        /// Set by connect. Commands such as write_par refuse to run while it is null.
        /// </summary>
        public Norlania.Com.ComV3 ModbusCom = null;
    }
    
    /// <summary>
    /// Execute logs Output as info on success and as an error on failure, except that an empty
    /// failure output is not logged.
    /// </summary>
    public class CmdResult
    {
        public bool Success;
        public string Output;
        public CmdResult(bool success, string output)
        {
            this.Success = success;
            this.Output = output;
        }
    }

    /// <summary>
    /// Owns the command table and the single ServerData instance handed to every command.
    /// </summary>
    public class MainServer
    {
        private Target.Network Net;
        public AppSettings AppSet;

        private ServerData Data = new ServerData();
        /// <summary>
        /// The dictionary is sorted by name, so the help overview lists commands in name order.
        /// </summary>
        private SortedDictionary<string, IServerCmd> CmdTable =
        new SortedDictionary<string, IServerCmd>();

        /// <summary>
        /// Loads descriptions and registers commands; any failure logs and returns early with
        /// Running still false, so Execute handles one command and exits.
        /// </summary>
        public MainServer(AppSettings app_set, bool debug)
        {
            this.AppSet = app_set;
            // The network takes its name from the current language's project name, and its target
            // count sizes every per-target array below.
            this.Net = new Target.Network(AppSet.ProjectNames[Data.Language], AppSet, debug);

            LOG.Info("Network '" + Net.Name + "' created");

            // Read PAR descriptions from files
            this.Data.ParamDesc = new ParamDescList[this.Net.Targets.Length, AppSet.ProjectLanguages.Length];
            // This is a jagged array because each target gets its own table count from its own
            // description.
            this.Data.ParamDatas = new ComV3.ParamData[this.Net.Targets.Length][][];
            for (int i = 0; i < this.Net.Targets.Length; i++)
            {
                /* Retrieve file names from Network */
                string[] sa_apl_fname = this.AppSet.Targets[i].ParamFileName;
                bool[] ba_apl_encrypted = this.AppSet.Targets[i].ParamFileCrypted;
                this.Data.ParamDatas[i] = new ComV3.ParamData[0][]; // no tables until a description is read
                for (int j = 0; j < AppSet.ProjectLanguages.Length; j++)
                {
                    // A null file-name array means no description for any language, while an empty
                    // entry skips just that language.
                    if ((sa_apl_fname == null) || (string.IsNullOrEmpty(sa_apl_fname[j])))
                    {
                        LOG.Info("No param description for target '" + Net.Targets[i].Name + "'");
                        // A target without a description file gets an empty list.
                        this.Data.ParamDesc[i, j] = new ParamDescList();
                        continue;
                    }
                    // Names are relative to AppSet.StartPath; Path.Combine keeps an absolute name
                    // unchanged.
                    string file_name = System.IO.Path.Combine(AppSet.StartPath, sa_apl_fname[j]);
                    if (!System.IO.File.Exists(file_name))
                    {
                        LOG.Error("Unable to find parameter file\r\n'" + file_name +
                            "'\r\n\r\nPlease check installation package");
                        // Returning here leaves later targets with null entries in ParamDatas and
                        // ParamDesc, and no status descriptions or commands are loaded.
                        return;
                    }
                    try
                    {
                        // The flag array is indexed by language as well. A shorter array throws
                        // inside this try and is logged as a failed open.
                        this.Data.ParamDesc[i, j] = new ParamDescList(
                            file_name, i, AppSet.WorkingUse32bitPar, ba_apl_encrypted[j]);
                    }
                    catch (Exception ex)
                    {
                        LOG.Error("Unable to open parameter file\r\n'" + file_name +
                            "'\r\n\r\n" + ex.Message + 
                            "\r\n\r\nPlease check installation package");
                        return;
                    }
                    // The table count comes only from the first language's file; the other
                    // languages are assumed to match.
                    if (j == 0)
                    {
                        uint n_tables = this.Data.ParamDesc[i, j].GetTableN();
                        this.Data.ParamDatas[i] = new ComV3.ParamData[n_tables][];
                    }
                }

                // Tables come from the first language's description. If that language had no file
                // name, ParamDatas[i] is still the empty array and this loop does nothing.
                for (byte pl = 0; pl < Data.ParamDatas[i].Length; pl++)
                {
                    // Tables are sized by the highest parameter number: max 41 gives 42 entries,
                    // indices 0..41.
                    uint par_n = this.Data.ParamDesc[i, 0].FindMaxParN(pl) + 1;
                    this.Data.ParamDatas[i][pl] = new ComV3.ParamData[par_n];
                    for (int j = 0; j < par_n; j++)
                    {
                        // Every slot gets its own ParamData built with the WorkingUse32bitPar and
                        // WorkingUseExtUl settings, so unused numbers below the maximum still have
                        // an entry.
                        this.Data.ParamDatas[i][pl][j] = new ComV3.ParamData(AppSet.WorkingUse32bitPar, AppSet.WorkingUseExtUl);
                    }
                }
            }

            // Read STAT descriptions from files
            this.Data.StatusDesc = new StatusDescription[this.Net.Targets.Length, AppSet.ProjectLanguages.Length];
            for (int i = 0; i < Net.Targets.Length; i++)
            {
                /* Retrieve file name from Network */
                string[] sa_apl_fname = AppSet.Targets[i].StatusFileName;
                bool[] ba_apl_encrypted = AppSet.Targets[i].StatusFileCrypted;
                for (int j = 0; j < AppSet.ProjectLanguages.Length; j++)
                {
                    if ((sa_apl_fname == null) || (string.IsNullOrEmpty(sa_apl_fname[j])))
                    {
                        LOG.Info("No status description for target '" + Net.Targets[i].Name + "'");
                        // A missing status file name leaves an empty description rather than a
                        // null entry.
                        this.Data.StatusDesc[i, j] = new StatusDescription();
                        continue;
                    }
                    string file_name = System.IO.Path.Combine(AppSet.StartPath, sa_apl_fname[j]);
                    if (!System.IO.File.Exists(file_name))
                    {
                        LOG.Error("Unable to find status description\r\n'" + file_name +
                            "'\r\nPlease check installation package");
                        // As with parameter files, a missing status file stops start-up with
                        // Running false and no commands registered.
                        return;
                    }
                    try
                    {
                        // Each language's status description is built against the parameter
                        // description of the same language.
                        this.Data.StatusDesc[i, j] = StatusDescription.LoadFromXml(
                            file_name, this.Data.ParamDesc[i, j],
                            ba_apl_encrypted[j]);
                    }
                    catch (Exception ex)
                    {
                        LOG.Error("Unable to open status description file\r\n'" + file_name +
                            "'\r\n\r\n" + ex.Message +
                            "\r\n\r\nPlease check installation package");
                        return;
                    }
                }
            }

            //
            // Register commands
            //

            Assembly a = Assembly.GetAssembly(typeof(MainServer));
            try
            {
                // Commands of the main assembly are registered first. A plug-in command whose name
                // is already taken makes CmdTable.Add throw, which stops start-up in the catch
                // below.
                LOG.Info(string.Format("Reading commands from {0} V{1}", 
                    a.GetName().FullName, a.GetName().Version.ToString()));
                RegisterCmdsFromAssembly(a);
            }
            catch (Exception ex)
            {
                LOG.Error("Unable to register commands from main assembly", ex);
                // A ReflectionTypeLoadException from GetTypes carries the per-type loader errors,
                // and each one is logged with its index.
                if (ex is ReflectionTypeLoadException)
                {
                    var ex_loader = ex as ReflectionTypeLoadException;
                    var ex_loader_sub = ex_loader.LoaderExceptions;
                    for (int i = 0; i < ex_loader_sub.Length; i++)
                    {
                        LOG.Error(string.Format("LoaderException[{0}]", i), ex_loader_sub[i]);
                    }                    
                }
                return;
            }          

            for (int i = 0; i < Net.Targets.Length; i++)
            {
                for (int k = 0; k < AppSet.Targets[i].ExtViewersDll.Length; k++)
                {
                    string path = AppSet.Targets[i].ExtViewersDll[k];
                    // GetFullPath resolves ".." segments before the check below. The separator
                    // appended to the start path keeps a sibling directory such as "C:\App2" from
                    // matching a start path of "C:\App".
                    string fullPath = System.IO.Path.GetFullPath(
                        System.IO.Path.Combine(AppSet.StartPath, path));
                    // Plug-ins are taken only from .dll files resolved under the start directory;
                    // "..\\x.dll" resolving outside it is skipped.
                    if (!fullPath.StartsWith(
                        System.IO.Path.GetFullPath(AppSet.StartPath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar,
                        StringComparison.OrdinalIgnoreCase) ||
                        !fullPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        LOG.Error("Rejected plugin outside application directory or not a DLL: " + fullPath);
                        continue;
                    }
                    try
                    {
                        // Variable a is reused, so its earlier main-assembly value is replaced.
                        a = System.Reflection.Assembly.LoadFile(fullPath);
                        LOG.Info(string.Format("Reading commands from {0} V{1}",
                            a.GetName().FullName, a.GetName().Version.ToString()));
                        RegisterCmdsFromAssembly(a);
                    }
                    catch (Exception ex)
                    {
                        LOG.Error("Unable to register commands from '" + fullPath + "'", ex);
                        if (ex is ReflectionTypeLoadException)
                        {
                            var ex_loader = ex as ReflectionTypeLoadException;
                            var ex_loader_sub = ex_loader.LoaderExceptions;
                            for (int l = 0; l < ex_loader_sub.Length; l++)
                            {
                                LOG.Error(string.Format("LoaderException[{0}]", l), ex_loader_sub[l]);
                            }
                        }
                        // One failing plug-in stops start-up, leaving Running false.
                        return;
                    }
                }
            }

            // Reached only when every description file loaded and every assembly registered
            // without an exception.
            Data.Running = true;
        }

        /// <summary>
        /// GetTypes throws ReflectionTypeLoadException when some types cannot load, and the callers
        /// log its loader errors. Any exception from a constructor or from RegisterCmd ends
        /// registration for the rest of the assembly.
        /// </summary>
        private void RegisterCmdsFromAssembly(System.Reflection.Assembly a)
        {
            var ts = a.GetTypes();
            for (int i = 0; i < ts.Length; i++)
            {
                // Only direct subclasses of AbstractCmd are registered, each built with the
                // (Network, AppSettings) constructor.
                if (ts[i].BaseType == typeof(AbstractCmd))
                {
                    AbstractCmd c = (AbstractCmd)Activator.CreateInstance(
                        ts[i], Net, AppSet);
                    RegisterCmd(c);
                }
            }
        }

        private void RegisterCmd(IServerCmd cmd)
        {
            // The key is the name the command passed to its base constructor, for example
            // "connect".
            string name = cmd.GetName();
            // Add throws on a duplicate command name, which aborts registration for that assembly.
            CmdTable.Add(name, cmd);
        }

        public void Execute()
        {
            // Runs at least one command even if start-up failed.
            do
            {
                // When WorkingServerCmdSep is set, it is logged before each input line is read.
                if (!String.IsNullOrEmpty(AppSet.WorkingServerCmdSep))
                {
                    LOG.Info(AppSet.WorkingServerCmdSep);
                }
                // ReadLine returns null at the end of input, for example when redirected input
                // runs out, and that ends the loop whatever Running holds.
                string input = Console.ReadLine(); if (input == null) break;
                CmdResult result = ExecuteCmd(input);
                if (result.Success)
                {
                    LOG.Info(result.Output);
                }
                else
                {
                    // A failure with empty output, such as a blank input line, produces no log
                    // entry.
                    if (!string.IsNullOrEmpty(result.Output))
                    {
                        LOG.Error(result.Output);
                    }
                }
            } while (Data.Running);
        }

        /// <summary>
        /// Runs one line without the console loop. Null or empty input returns a failed result with
        /// empty output.
        /// </summary>
        public CmdResult ExecuteCmd(string s)
        {
            if ((s == null) || (s.Length <= 0))
            {
                return new CmdResult(false, "");
            }

            // Splitting on single spaces means doubled spaces yield empty tokens, so "read_par  0
            // 1" fails to parse the target.
            string[] tok = s.Split(' ');
            if ((tok == null) || (tok.Length < 1))
            {
                return new CmdResult(false, "");
            }

            CmdResult res;
            // Lookup is case-sensitive; "help" is handled only if no command took that name.
            if (CmdTable.ContainsKey(tok[0]))
            {
                // The whole token array, command name included, is passed on, so commands read
                // their arguments from index 1.
                res = CmdTable[tok[0]].Exec(tok, Data);
            }
            else
            {
                if (tok[0] == "help")
                {
                    res = HandleHelp(tok);
                }
                else
                {
                    // The unknown name is echoed exactly as typed, including its case.
                    res = new CmdResult(false, "Unknown command '" + tok[0] + "'");
                }
            }

            return res;
        }

        private CmdResult HandleHelp(string[] tok)
        {
            CmdResult res;
            // "help" alone lists each registered command's BriefHelp in name order, followed by
            // the help line itself.
            if (tok.Length < 2)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The version shown is the running application's product version from Windows
                // Forms.
                sb.AppendFormat("# NORLANIA v{0}, available commands:", 
                    Application.ProductVersion);
                sb.AppendLine();
                foreach (KeyValuePair<string, IServerCmd> kv in CmdTable)
                {
                    sb.AppendLine("#  - " + kv.Value.BriefHelp());
                }
                sb.AppendLine("#  - help [command]");
                res = new CmdResult(true, sb.ToString());
            }
            else
            {
                // Help lowercases its argument, so commands with capitals in their names cannot be
                // found here.
                string search_key = tok[1].ToLower();
                if (CmdTable.ContainsKey(search_key))
                {
                    res = new CmdResult(true, CmdTable[search_key].FullHelp());
                }
                else
                {
                    // The name in this message is the lower-cased key, not the text as typed.
                    res = new CmdResult(false, "Command '" + search_key + "' not exists");
                }
            }
            return res;
        }
    }
}
