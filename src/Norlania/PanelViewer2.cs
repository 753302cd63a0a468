using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Web.WebView2.Core;
using Norlania.Com;
using Microsoft.Win32;

namespace Norlania
{
    partial class PanelViewer2 : Viewer2
    {
        /// <summary>
        /// Fixed at construction; enables extra message logging, browser dev tools and accelerator
        /// keys, and shows the status label.
        /// </summary>
        readonly bool Debug;
        /// <summary>
        /// Starts false and is changed only through VisibilityChanged; while false, incoming web
        /// messages are dropped without a reply.
        /// </summary>
        bool IsVisible;
        readonly string HtmlFile;
        /// <summary>
        /// Built once in the constructor and attached to every response, so the page always
        /// receives host and target version data.
        /// </summary>
        readonly PanelCmd.AppInfo CmdAppInfo;

        /// <summary>
        /// Static, so every viewer shares one archive, opened by the first instance; while null,
        /// LoadResource reads loose files under AppSet.StartPath.
        /// </summary>
        static ZipArchive ResArchive = null;

        /// <summary>
        /// Only prepares data here; the browser is started later by InitAsync, because it is hooked
        /// to the Load event.
        /// </summary>
        public PanelViewer2(MainForm2 root, string html_file, bool debug) : base(root)
        {
            InitializeComponent();
            this.Dock = DockStyle.Fill;

            Debug = debug;
            HtmlFile = html_file;

            // InitAsync is async void, so an exception escaping it cannot be awaited by Load; its
            // own try blocks cover the runtime start.
            Load += (sender, args) => InitAsync();

            // Targets has the same length as root.Net.Targets, so the target index sent by the
            // page selects matching entries in both arrays.
            CmdAppInfo = new PanelCmd.AppInfo
            {
                HostRev = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version,
                Targets = new PanelCmd.TargetInfo[root.Net.Targets.Length],
            };
            for (int i = 0; i < root.Net.Targets.Length; i++)
            {
                Target.Target tg = root.Net.Targets[i];
                // TargetRepo is turned into a List<byte> because System.Text.Json writes a
                // List<byte> as a JSON array of numbers, whereas a byte[] would become a Base64
                // string.
                CmdAppInfo.Targets[i] = new PanelCmd.TargetInfo
                {
                    TargetVer = tg.LocalVersion,
                    TargetCrc = tg.LocalCrc,
                    TargetRepo = U32_To_LE_ByteList(tg.LocalRepo),
                    TargetVerId = tg.LocalId,
                };
            }

            // The null check on ResArchive ensures that a second viewer reuses the archive opened
            // by the first one instead of reopening the file.
            if (AppSet.ProjectPanelArchive != null && ResArchive == null)
            {
                try
                {
                    if (AppSet.ProjectPanelArchiveCrypted == true)
                    {
                        // Two decryptors are tried in turn: when CrUA returns null, CrUD is tried
                        // on the same file, and its stream is read as a zip.
                        Stream stm = CrUA.Decrypt(AppSet.ProjectPanelArchive);
                        if (stm == null) stm = CrUD.Decrypt(AppSet.ProjectPanelArchive);
                        ResArchive = new ZipArchive(stm, ZipArchiveMode.Read);
                    }
                    else
                    {
                        ResArchive = ZipFile.Open(AppSet.ProjectPanelArchive, ZipArchiveMode.Read);
                    }
                }
                catch (Exception ex)
                {
                    // On failure ResArchive stays null, and Application.Exit only asks the message
                    // loop to stop, so the constructor still returns normally.
                    MessageBox.Show("Cannot open panel archive '" + AppSet.ProjectPanelArchive + "'\r\n" + ex.Message + "\r\n\r\nPlease check installation folder",
                        "Startup problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Packs u into a 4-byte array with Binutils.SetU32 and wraps it in a list; the last
        /// argument of SetU32 chooses how the bytes are ordered.
        /// </summary>
        List<byte> U32_To_LE_ByteList(uint u)
        {
            byte[] b = new byte[4];
            Binutils.SetU32(b, 0, u, false);
            return new List<byte>(b);
        }

        /// <summary>
        /// Three steps in order: pick the runtime, create the environment and core, then wire the
        /// handlers and set Source; the handlers use CoreWebView2, so they can only follow the
        /// await.
        /// </summary>
        async void InitAsync()
        {
            string browser_path = null;

            // A configured fixed folder is resolved against AppSet.StartPath and must contain
            // msedgewebview2.exe, otherwise the app quits before any browser work.
            if (string.IsNullOrEmpty(AppSet.ProjectWebView2Path) == false)
            {
                browser_path = Path.Combine(AppSet.StartPath, AppSet.ProjectWebView2Path);
                if (File.Exists(Path.Combine(browser_path, "msedgewebview2.exe")) == false)
                {
                    StatusLabel.Text = "Cannot load webview2";
                    StatusLabel.Visible = true;
                    MessageBox.Show("Cannot find webview2 install folder, stop", "Startup problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    return;
                }
                LOG.Info("WebView2 fixed deployment (" + browser_path + ")");
            }
            // The evergreen runtime is registered in the Windows registry only; elsewhere the
            // WebView2 stand-in (stubs/WebView2.cs) is in use and needs no installed runtime.
            else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                /* GRUPPO D'ACCESSO / CHIAVE NELL' HKEY IN CUI STA CERCANDO LA KEY */
                string msOfLM = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node";
                string ofCU = "HKEY_CURRENT_USER\\Software";
                /* CHIAVE */
                string chiaveMediaUNIVERSALE = "\\Microsoft\\EdgeUpdate\\Clients\\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
                // Registry.GetValue returns the supplied default, null, when the key or value is
                // missing, so a null pv means no machine-wide install was found.
                object pv = Registry.GetValue(msOfLM + chiaveMediaUNIVERSALE, "pv", null);
                if (pv != null)
                {
                    LOG.Info($"WebView2 evergreen deployment: v{pv} (HKLM)");
                }
                else
                {
                    // A per-user install is checked only after the machine-wide lookup fails; pv
                    // holds the runtime version text that is logged.
                    pv = Registry.GetValue(ofCU + chiaveMediaUNIVERSALE, "pv", null);
                    if (pv == null)
                    {
                        if (MessageBox.Show("Microsoft WebView2 seems not installed in your computer.\r\n\r\n" +
                            " - Press YES to download the installer\r\n" +
                            "  from Microsoft site and install it.\r\n\r\n" +
                            "- Press NO to abort; program will close.\r\n", "WebView2 Install",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                        {
                            // UseShellExecute lets the operating system open the address with the
                            // default browser instead of trying to run it as a program.
                            var P = new Process();
                            P.StartInfo = new ProcessStartInfo("https://go.microsoft.com/fwlink/p/?LinkId=2124703")
                            {
                                UseShellExecute = true
                            };
                            P.Start();
                            MessageBox.Show("Dopo aver installato WebView2, riavviare l'applicazione.", "WebView2 Install",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Application.Exit();
                        }
                        else
                        {
                            Application.Exit();
                        }
                    }
                    else
                    {
                        LOG.Info($"WebView2 evergreen deployment: v{pv} (HKCU)");
                    }
                }
            }


            /* PASSAGGIO FONDAMENTALE: FACCIAMO ATTIVARE WEBVIEW2
             * USANDO WebView2 FIXED DEPLOYMENT (A PAROLE) */
            try
            {
                // Browser profile data goes to a fixed folder under the user's local application
                // data, so it is shared by every viewer and every run.
                string userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MyApp", "WebView2Data");

                // When browser_path is still null, CreateAsync uses the runtime installed on the
                // machine instead of a fixed folder.
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(browser_path, userDataFolder);

                // Once this completes, PanelView.CoreWebView2 is available; the settings and
                // handlers below rely on it.
                await PanelView.EnsureCoreWebView2Async(env);
            }
            catch (Exception ex)
            {
                StatusLabel.Text = "Cannot start webview2";
                StatusLabel.Visible = true;
                MessageBox.Show("Error starting WebView2 component.\r\nPlease check installation and try again.\r\n\r\n(Reason: " + ex.Message + ")",
                    "Startup problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }
            // Host objects are allowed and scripts enabled; the default context menu is always
            // off, while dev tools and accelerator keys follow the Debug flag.
            PanelView.CoreWebView2.Settings.IsScriptEnabled = true;
            PanelView.CoreWebView2.Settings.AreHostObjectsAllowed = true;
            PanelView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            PanelView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = Debug;
            PanelView.CoreWebView2.Settings.AreDevToolsEnabled = Debug;

            // Only requests to the app.local host reach the handler below, for every kind of
            // resource, which makes that host a virtual site backed by local content.
            PanelView.CoreWebView2.AddWebResourceRequestedFilter("https://app.local/*", CoreWebView2WebResourceContext.All);
            PanelView.CoreWebView2.WebResourceRequested +=
                (sender, args) =>
                {
                    /* Gestione risorse da @/res */
                    Uri Url = new Uri(args.Request.Uri);
                    string res_name = Url.AbsolutePath.TrimStart(new[] { '/' });
                    string contentType = GetContentType(res_name);
                    try
                    {
                        LOG.Info(string.Format("Resource '{0}' requested ({1})", Url, contentType));
                        // The whole resource is loaded into memory and wrapped in a stream, then
                        // returned with status 200 and the content type derived from its
                        // extension.
                        MemoryStream stream = new MemoryStream(LoadResource(res_name));
                        args.Response = PanelView.CoreWebView2.Environment.CreateWebResourceResponse(stream, 200, "OK", "Content-Type: " + contentType);
                    }
                    catch (Exception ex)
                    {
                        LOG.Error(string.Format("Cannot load '{0}' ({1})", Url, ex.Message));
                        // Any load failure, such as a missing file or a missing archive entry,
                        // returns a small HTML page with status 404 instead of leaving the request
                        // unanswered.
                        args.Response = CreateErrorResponse(404, string.Format("Cannot load {0}<br>{1}", Url, ex.Message));
                    }
                };

            PanelView.WebMessageReceived +=
                (sender, args) =>
                {
                    string msg = "";
                    // Messages arriving while the viewer is hidden are dropped, so the page gets
                    // no response for them.
                    if (IsVisible == false) return;
                    try
                    {
                        /* Ricevuto messaggio da web view */
                        msg = args.TryGetWebMessageAsString();
                        if (Debug == true) LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, "Webview2: Received " + msg);

                        /* PASSA COMANDO AL THREAD, E TORNA PER RISPONDERE!!!
                         * 
                         * ***************
                         * ATTENZIONE
                         * ***************
                         * 
                         * SE L'ELABORAZIONE DEL COMANDO AVVIENE NEL MAIN THREAD
                         * NON VIENE ESEGUITO IL REFRESH DELL'INTERFACCIA UTENTE
                         * E L'ELABORAZIONE SI BLOCCA
                         * 
                         * */
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true };
                        // Case-insensitive matching lets the page use camelCase keys such as cmd
                        // or targetN, and IncludeFields is needed because PanelCmd exposes public
                        // fields, not properties.
                        PanelCmd cmd = JsonSerializer.Deserialize<PanelCmd>(msg, options);

                        // The command runs on a thread-pool thread; PostResponse later returns to
                        // the UI thread to reach the browser.
                        Task.Run(() =>
                        {
                            try
                            {
                                HandlePanelCommand(cmd);
                            }
                            catch (Exception e)
                            {
                                // A command that throws is only logged, and no reply is posted for
                                // it.
                                LOG.Error("Panel command failed", e);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Malformed JSON ends here, so no command runs and nothing is sent back to
                        // the page.
                        LOG.Error("Format error in received command '" + ex.Message + "'\r\n" + msg);
                    }
                };

            PanelView.NavigationCompleted +=
                (sender, args) =>
                {
                    LOG.Info("Panel " + HtmlFile + " is ready");
                };

            LOG.Info("Panel hosting ready: loading file '" + HtmlFile + "' ");
            // Setting Source starts navigation through the app.local filter, so even the start
            // page comes from LoadResource.
            PanelView.Source = new Uri("https://app.local/" + HtmlFile);
            StatusLabel.Text = PanelView.Source.ToString();
            // The label always holds the loaded address but is shown only in debug mode.
            StatusLabel.Visible = Debug;
        }

        /// <summary>
        /// Matching ignores case because of ToLower; for example Main.HTML gives text/html, while
        /// an unlisted type such as .json falls back to application/octet-stream.
        /// </summary>
        static string GetContentType(string filename)
        {
            switch (Path.GetExtension(filename).ToLower())
            {
                case ".html": return "text/html";
                case ".js": return "application/javascript";
                case ".css": return "text/css";
                case ".png": return "image/png";
                case ".svg": return "image/svg+xml";
            }
            return "application/octet-stream";
        }

        /// <summary>
        /// Reads a file relative to AppSet.StartPath when no archive is open, otherwise the archive
        /// entry with that exact name; GetEntry returns null for an unknown name, so Open throws
        /// and the caller answers with 404.
        /// </summary>
        byte[] LoadResource(string path)
        {
            byte[] content = null;
            if (ResArchive == null)
            {
                content = File.ReadAllBytes(Path.Combine(AppSet.StartPath, path));
            }
            else
            {
                using (Stream css_stream = ResArchive.GetEntry(path).Open())
                using (MemoryStream mem_stream = new MemoryStream())
                {
                    css_stream.CopyTo(mem_stream);
                    content = mem_stream.ToArray();
                }
            }
            return content;
        }

        /* Costruisce una risposta di errore HTTP */
        CoreWebView2WebResourceResponse CreateErrorResponse(int statusCode, string statusText)
        {
            // The status code is shown as a heading and the text as a paragraph; the same text
            // also becomes the HTTP reason phrase in the response.
            var html = string.Format(
                    "\r\n<!doctype html>" +
                    "\r\n<html>" +
                    "\r\n  <head><meta charset='utf-8'></head>" +
                    "\r\n  <body>" +
                    "\r\n    <h1>{0}</h1>" +
                    "\r\n    <p>{1}</p>" +
                    "\r\n  </body>" +
                    "\r\n</html>", statusCode, statusText);

            // Encoded as UTF-8 to match the charset declared both in the page head and in the
            // Content-Type header.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(html));

            return PanelView.CoreWebView2.Environment.CreateWebResourceResponse(
                stream,
                statusCode,
                statusText,
                "Content-Type: text/html; charset=utf-8"
            );
        }

        /* INTERFACCIA VIEWER BASE */
        public override ToolStrip ViewerToolBar { get { return ViewerTS; } }
        /// <summary>
        /// Called from outside this class; IsVisible gates the web message handler.
        /// </summary>
        public override void VisibilityChanged(bool visible)
        {
            IsVisible = visible;
        }

        /*
         * Panel command management
         * 
         * il pannello web manda le richieste, il comando viene gestito
         * e la risposta viene inviata al pannello
         */
        void HandlePanelCommand(PanelCmd cmd)
        {
            // TargetN selects both Net.Targets and the parameter data tables; the index is not
            // checked against their length.
            uint t_n = cmd.TargetN;

            if (Debug == true) LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, string.Format("WebView: Serving ID=0x{0:x4}", cmd.Id));

            // The connection state is stored on the command before processing, so every response
            // tells the page whether a link was up.
            cmd.Connected = Com3Obj.IsConnected();

            switch (cmd.Cmd)
            {
                /*
                 * ReadVars
                 * 
                 * Legge una lista di variabili mediante il loro nome (nella symtab)
                 * e restituisce il loro valore
                 */
                case "ReadVars":
                    {
                        // All symbols are resolved before any read; a single unknown name sends
                        // the response with success false and reads nothing.
                        uint var_n = (uint)cmd.Vars.Length;
                        ISymbolTable symTab = Net.Targets[t_n].SymTable;
                        bool success = true;

                        Symbol.Field[] data_fields = new Symbol.Field[var_n];
                        object[] data_raw_values = new object[var_n];

                        /* Acquisisce Symbol.Field relativi a ogni sym richiesto */
                        for (int i = 0; i < var_n; i++)
                        {
                            /* Cerca sym */
                            data_fields[i] = symTab.GetSymbolField(cmd.Vars[i].Sym, false);
                            if (data_fields[i] == null)
                            {
                                LOG.Error("Cannot find symbol " + cmd.Vars[i].Sym + ", aborting ReadVars");
                                success = false;
                            }
                        }
                        /* Acquisisce raw value nelle variabili richieste */
                        if (success == true)
                        {
                            // All fields are read in one MemoryRead call inside the locked
                            // section, so the values come from a single exchange.
                            Norlania.Com.ReplyResult res = Com3Obj.ExecLockedEx(
                            (com) =>
                            {
                                return Net.Targets[t_n].MemoryRead(com, data_fields, data_raw_values, 0, var_n);
                            },
                            () =>
                            {
                                return Com.ReplyResult.OK;
                            });

                            if (res != Com.ReplyResult.OK)
                            {
                                LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.WARNING, string.Format("Webview2: MemoryRead result:{0}", res));
                                success = false;
                            }
                        }
                        /* Converte in uint */
                        if (success == true)
                        {
                            for (int i = 0; i < var_n; i++)
                            {
                                // Values are copied back only when both the lookup and the read
                                // succeeded; on failure the Value fields keep what the page sent.
                                cmd.Vars[i].Value = Convert.ToUInt32(data_raw_values[i]);
                            }
                        }
                        /* Invia risposta al panel, segna il comando come eseguito */
                        PostResponse(cmd, success);
                    }
                    break;
                /*
                 * WriteVar
                 * 
                 * Scrive una variabile mediante il suo nome (nella symtab)
                 * impostandole il relativo valore raw
                 */
                case "WriteVar":
                    {
                        // Each symbol is written in its own locked exchange, so symbols written
                        // before a failure stay written.
                        uint var_n = (uint)cmd.Vars.Length;
                        ISymbolTable symTab = Net.Targets[t_n].SymTable;
                        bool success = true;

                        Symbol.Field[] data_fields = new Symbol.Field[var_n];
                        object[] data_raw_values = new object[var_n];

                        /* Per ogni sym richiesto... */
                        for (int i = 0; i < var_n; i++)
                        {
                            /* Cerca sym */
                            data_fields[i] = symTab.GetSymbolField(cmd.Vars[i].Sym, false);
                            if (data_fields[i] == null)
                            {
                                LOG.Error("Cannot find sym " + cmd.Vars[i].Sym + ", aborting WriteVar");
                                success = false;
                                // An unknown symbol stops the loop, so later symbols are not
                                // written at all.
                                break;
                            }

                            uint size = data_fields[i].GetByteSize();
                            // The page value is cast to the field width; in an unchecked context
                            // 0x1234 sent to a 1-byte symbol writes 0x34.
                            switch (size)
                            {
                                case 1:
                                    data_raw_values[i] = (byte)cmd.Vars[i].Value;
                                    break;
                                case 2:
                                    data_raw_values[i] = (ushort)cmd.Vars[i].Value;
                                    break;
                                case 4:
                                    data_raw_values[i] = (uint)cmd.Vars[i].Value;
                                    break;
                                default:
                                    LOG.Error("Cannot handle symbol bytesize > 4'" + cmd.Vars[i].Sym + "'");
                                    success = false;
                                    // Wider fields are skipped with success false, and the loop
                                    // moves on to the next symbol.
                                    continue;
                            }
                            Norlania.Com.ReplyResult res = Com3Obj.ExecLockedEx(
                                (com) =>
                                {
                                    return Net.Targets[t_n].MemoryWrite(com, data_fields[i], data_raw_values[i]);
                                },
                                () =>
                                {
                                    return Com.ReplyResult.OK;
                                });

                            /* Errore scrittura telegramma */
                            if (res != Com.ReplyResult.OK)
                            {
                                LOG.Error(string.Format("Cannot write sym '{0}' (res={1})", cmd.Vars[i].Sym, res));
                                success = false;
                            }
                        }
                        /* Invia risposta al panel, segna il comando come eseguito */
                        PostResponse(cmd, success);
                    }
                    break;
                /*
                 * WritePar
                 * 
                 * Scrive uno o piu param 
                 * comando precotto: SaveAll == true la scrittura
                 * è contestuale al comando di memorizzazione
                 */
                case "WritePar":
                    {
                        // Idx and Value are paired by position, so Value needs at least as many
                        // entries as Idx.
                        uint par_n = (uint)cmd.Pars.Idx.Length;
                        bool success = true;

                        /* Per ogni param richiesto... */
                        for (int i = 0; i < par_n; i++)
                        {
                            // With 16-bit parameters the value is cast to ushort, so only the low
                            // 16 bits are sent.
                            var PAR_IDX = (ushort)cmd.Pars.Idx[i];
                            var PAR_VAL = cmd.Pars.Value[i];

                            Norlania.Com.ReplyResult res = Com3Obj.ExecLockedEx(
                            (com) =>
                            {
                                if (AppSet.WorkingUse32bitPar == false)
                                {
                                    // The save flag is true only on the last write, when SaveAll
                                    // is set; for three parameters only the third write carries
                                    // it.
                                    return Net.Targets[t_n].Param16_WriteValue(com, PAR_IDX, (ushort)PAR_VAL, 
                                        (cmd.Pars.SaveAll == true && i == (par_n - 1)), cmd.Pars.Table);
                                }
                                else
                                {
                                    return Net.Targets[t_n].Param32_WriteValue(com, PAR_IDX, PAR_VAL, 
                                        (cmd.Pars.SaveAll == true && i == (par_n - 1)), cmd.Pars.Table);
                                }
                            },
                            () =>
                            {
                                return Com.ReplyResult.OK;
                            });

                            /* Errore scrittura telegramma */
                            if (res != Com.ReplyResult.OK)
                            {
                                // A failed write is logged and marks the command failed, but later
                                // parameters are still attempted.
                                LOG.Error(string.Format("Cannot write P'{0:d3}' (res={1})", cmd.Pars.Idx[i], res));
                                success = false;
                            }
                        }
                        /* Invia risposta al panel, segna il comando come eseguito */
                        PostResponse(cmd, success);
                    }
                    break;
                /*
                 * ReadPars
                 * 
                 * Legge una lista di parametri dalla lista dei param
                 * corrente (targetN) e da essa acquisisce il loro valore RAW
                 * le vars sono PARnnn dove nnn è il numero del parametro
                 * scritto in decimali
                 */
                case "ReadPars":
                    {
                        /* Converte la lista di parametri richiesti */
                        List<Tuple<ushort, byte>> chunk = ConvertToParChunk(new List<uint>(cmd.Pars.Idx));
                        // Results are stored in request order, even though the reads go through
                        // sorted chunks.
                        cmd.Pars.Value = new uint[cmd.Pars.Idx.Length];

                        Dictionary<int,int> pos_list = new Dictionary<int, int>();
                        for (int i=0; i< cmd.Pars.Idx.Length; i++)
                        {
                            // Maps each requested index to its request position; a repeated index
                            // makes Add throw, so the command ends in the worker's catch without a
                            // reply.
                            pos_list.Add((int)cmd.Pars.Idx[i], i);
                        }

                        /* Legge tutti i chunk richiesti */
                        bool success = true;
                        foreach (Tuple<ushort, byte> chk in chunk)
                        {
                            var LOCAL_chk_start_par = chk.Item1;
                            var LOCAL_chk_n_par = chk.Item2;
                            byte info_kind = 1;
                            // Param_ReadData fills this shared table, and the values are copied
                            // from it afterwards.
                            var data = Root.ParManager.Datas[t_n][cmd.Pars.Table];

                            // When not connected no read happens; the values stay zero and success
                            // stays true, with Connected false telling the page.
                            if (Com3Obj.IsConnected() == true)
                            {
                                Norlania.Com.ReplyResult res = Com3Obj.ExecLockedEx(
                                (com) =>
                                {
                                    return Net.Targets[t_n].Param_ReadData(
                                        com, info_kind, LOCAL_chk_start_par, LOCAL_chk_n_par, cmd.Pars.Table, data);
                                },
                                () =>
                                {
                                    // The second delegate yields ERROR_CHANNEL here, while the
                                    // write cases use OK, so when ExecLockedEx falls back to it
                                    // the read counts as failed.
                                    return Com.ReplyResult.ERROR_CHANNEL;
                                });

                                if (res != Com.ReplyResult.OK)
                                {
                                    if (LOCAL_chk_n_par == 1) LOG.Error(string.Format("Cannot read P{0:d3} (res={1})", LOCAL_chk_start_par, res));
                                    else LOG.Error(string.Format("Cannot read P{0:d3}..P{1:d3} (res={2})",
                                            LOCAL_chk_start_par, LOCAL_chk_start_par + LOCAL_chk_n_par - 1, res));
                                    // On a failed chunk, values are cleared to null and the
                                    // remaining chunks are skipped.
                                    cmd.Pars.Value = null;
                                    success = false;
                                    break;
                                }

                                // INVIARE DATI ALLA WEBVIEW
                                for (int i=0; i< LOCAL_chk_n_par; i++)
                                {
                                    int par_idx = LOCAL_chk_start_par + i;
                                    // Example: a request for 12, 10, 11 reads the chunk (10, 3);
                                    // value 10 goes to position 1, value 11 to position 2 and
                                    // value 12 to position 0.
                                    cmd.Pars.Value[pos_list[par_idx]] = data[par_idx].Value;
                                }
                            }
                        }
                        /* Invia risposta al panel, segna il comando come eseguito */
                        PostResponse(cmd, success);
                    }
                    break;
                // Unknown commands return before PostResponse, so the page never receives a reply
                // for them.
                default:
                    LOG.Warning("Unmanaged cmd '" + cmd.Cmd + "', request ignored");
                    return;
            }
        }

        /* Scorporatore lista uint indirizzi uint di parametri
         * NOTA: SI SCORPORANO I CHUNK ANCHE SE NON SONO CONSECUTIVI
         * IL DATA TX DIVENTA PIU' GRANDE, MA NON INFICIA IL DATA RX
         * E IL COSTO COMPLESSIVO E' LO STESSO;
         */
        List<Tuple<ushort, byte>> ConvertToParChunk(List<uint> idxs)
        {
            // Each tuple holds a start index and a count of consecutive indices; for example 9, 3,
            // 5, 4 sorts to 3, 4, 5, 9 and gives (3, 3) and (9, 1).
            List<Tuple<ushort, byte>> chunk = new List<Tuple<ushort, byte>>();

            /* Ordina lista */
            idxs.Sort();

            ushort i = 0;
            while (i < idxs.Count)
            {
                ushort start = (ushort)idxs[i];
                byte count = 1;
                uint v = idxs[i];

                i++;
                while (i < idxs.Count)
                {
                    if (idxs[i] != v + 1) break;
                    count++;
                    v = idxs[i];
                    // Runs grow by one while each index equals the previous plus one, and stop at
                    // a count of 250, which keeps the count within a byte.
                    if (count >= 250) break;
                    i++;
                }
                chunk.Add(new Tuple<ushort, byte>(start, count));
            }
            return chunk;
        }

        /* 
         * Post response/event to web page 
         */
        void PostResponse(PanelCmd cmd, bool success)
        {
            /* Aggiunge gli stati */
            cmd.CmdSuccess = success;
            // The command object is sent back with its Id and request fields unchanged, plus the
            // results, status and app info.
            cmd.App = CmdAppInfo;

            /* Serializza messaggio json */
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true };
            // Uses the same options as parsing, and no naming policy is set, so the JSON keys keep
            // the PascalCase field names.
            string json = JsonSerializer.Serialize(cmd, options);
            // CoreWebView2 is used only on the thread that created it, so posting is moved to the
            // UI thread when called from the worker.
            ControlUtils.InvokeIfReq(this, () =>
            {
                if (Debug == true) LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, "Webview2: Sent " + json);
                try
                {
                    PanelView.CoreWebView2.PostWebMessageAsString(json);
                }
                catch (Exception ex)
                {
                    LOG.Error("WebView2: Cannot send post message", ex);
                }
            });
        }
    }

    /// <summary>
    /// The shape of the JSON messages in both directions; the page fills Cmd, Id, TargetN and Vars
    /// or Pars, and the host adds CmdSuccess, Connected and App.
    /// </summary>
    public class PanelCmd
    {
        public string Cmd;
        public bool CmdSuccess;

        public VarData[] Vars;
        public ParData Pars;

        public bool Connected;
        public uint Id;
        public uint TargetN;
        /* App status */
        public AppInfo App;

        public class VarData
        {
            public string Sym;
            public uint Value;
        }
        public class ParData
        {
            /// <summary>
            /// In ReadPars, Value is replaced by the host with an array the same length as Idx, or
            /// with null when a read fails.
            /// </summary>
            public uint[] Idx;
            public uint[] Value;
            /// <summary>
            /// Only the last write in a WritePar request uses this flag.
            /// </summary>
            public bool SaveAll;
            public byte Table;
        }
        public class TargetInfo
        {
            public uint TargetVer;
            public uint TargetCrc;
            public string TargetVerId;
            public List<byte> TargetRepo;
        }
        public class AppInfo
        {
            public Version HostRev;
            public TargetInfo[] Targets;
        }
    }
}
