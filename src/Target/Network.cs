using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Timers;
using System.Threading;

using System.Linq;


namespace Target
{
  using Norlania;
  using Norlania.Com;
  using Nwl;
  using Xfer;

  
    /// <summary>
    /// Rappresenta una rete di Target
    /// </summary>
    public class Network
    {
        #region --- member ---

        /// <summary>
        /// Nome della rete
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// lo Settings della rete
        /// </summary>
        private AppSettings AppSet;

        /// <summary>
        /// Variabili dei target
        /// </summary>
        public readonly Target[] Targets;

        /// <summary>
        /// File di aggiornamento CM
        /// </summary>
        public UpdateDialog.CMxUpdateFile Cm4UpdFile;

        /// <summary>
        /// File di aggiornamento F28 (no settings format reads it: F28388 loads as SPKG)
        /// </summary>
        public UpdateDialog.F28UpdateFile F28UpdFile;

        /// <summary>
        /// Flag update abilitato
        /// </summary>
        public bool UpdEnable;

        /// <summary>
        /// Intervallo tra ReInit successive (mS)
        /// </summary>
        public const int REINIT_RETRY_MS = 1000;


        #endregion

        #region --- costruttore ---

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="name">Nome della rete</param>
        /// <param name="settings">Settings</param>
        /// <param name="symtab_debug">Abilitazione symtab per flag debug</param>
        public Network(string name, AppSettings settings, bool symtab_debug)
        {
            // The list of target names is built for the log line, which is written only when the
            // network has more than one target.
            StringBuilder s = new StringBuilder();

            // Salva i Settings
            Name = name;
            AppSet = settings;

            // Inizializza le variabili 
            Targets = new Target[settings.Targets.Length];
            s.AppendFormat("{0} = [", name);
            for (int i = 0; i < settings.Targets.Length; i++)
            {
                Settings t = settings.Targets[i];
                s.Append(t.Name);
                Targets[i] = new Target(settings, i, symtab_debug);
                if (i < settings.Targets.Length - 1) s.Append(",");
            }
            s.Append("]");

            // elenca i target se piu' di uno
            if (Targets.Length > 1) LOG.Info(s.ToString());

            // carica il path dell'update file
            ReadUpdateFile();
        }

        #endregion

        #region --- gestione update file ---

        /// <summary>
        /// Lettura update file
        /// </summary>
        public void ReadUpdateFile()
        {
            // Updating stays disabled unless the whole file is read. Any early return or exception
            // leaves UpdEnable false, and it is also reset on every reload.
            UpdEnable = false;

            // controlla se definito l'update file 
            if (AppSet.ProjectUpdateFileFormat == UpdateFileFormat.NONE || 
                string.IsNullOrEmpty(AppSet.ProjectUpdateFile)) return;

            // controlla se esiste il file
            string update_file_path = Path.Combine(AppSet.StartPath, AppSet.ProjectUpdateFile);
            if (!File.Exists(update_file_path))
            {
              LOG.Warning("Cannot find '" + update_file_path + "', update will be DISABLED");
              return;
            }

            // apre il file in lettura, se necessario decriptata
            StreamReader file;
            if (AppSet.ProjectUpdateFileCrypted)
            {
              Stream sm = CrUA.Decrypt(update_file_path);
              // A null result from CrUA makes the code retry with CrUD so older encrypted packages
              // still open. If both return null, the StreamReader constructor throws before the
              // try block and the error is not prefixed with the file path.
              if (sm == null)
              {
                // compatibilit <v3.13.2
                sm = CrUD.Decrypt(update_file_path);
              }

              file = new StreamReader(sm);
            }
            else
            {
              file = new StreamReader(update_file_path);
            }


            try
            {
              // legge il file di aggiornamento
              switch (AppSet.ProjectUpdateFileFormat)
              {
                // vecchia gestione CM4
                case UpdateFileFormat.ARM_PLATFORM:
                {
                    Cm4UpdFile = UpdateDialog.CMxUpdateFile.CreateFromSpkg(file, this, false);
                    ushort vers = Cm4UpdFile.Infos[0].RelNumber;
                    LOG.Info(string.Format("CM4 Update package '{0}': V{1}.{2:d3}", update_file_path, vers / 1000, vers % 1000));
                    break;
                }

                // nuova gestione unificata con modifica del formato dello spkg7
                case UpdateFileFormat.SPKG:
                {
                  Cm4UpdFile = UpdateDialog.CMxUpdateFile.CreateFromSpkg(file, this, true);
                  ushort vers = Cm4UpdFile.Infos[0].RelNumber;
                  ushort pid = Cm4UpdFile.Infos[0].ProductID;
                  string rid = Cm4UpdFile.Infos[0].RelID;
                  // ProductID carries two ASCII characters, high byte first, so 0x4142 logs as
                  // "AB".
                  LOG.Info(string.Format("CMx PKG '{0}': PID={1}{2}, V{3}.{4:d3} '{5}'", update_file_path, (char)(pid >> 8), (char)(pid & 0xff), vers / 1000, vers % 1000, rid));

                  for (int i = 0; i < Cm4UpdFile.Infos.Length; i++)
                  {
                    uint repo = Cm4UpdFile.Infos[i].RepoId;
                    uint crc = Cm4UpdFile.Infos[i].Crc;
                    LOG.Info(string.Format("CMx MICRO {0} - repo={1}, crc=0x{2:X8}", i + 1, repo, crc));

                    // Package values replace the local CRC, version, repo and id that Connect
                    // compares against. Infos is indexed together with Targets, so a package
                    // listing more micros than there are targets throws out of range, and the
                    // exception is reported with the file path.
                    if (AppSet.ProjectUseUpdateFileInfos)
                    {
                      // per la procedura di aggiornamento verranno utilizzati i dati del file di aggiornamento
                      Targets[i].LocalCrc = crc;
                      Targets[i].LocalVersion = Cm4UpdFile.Infos[i].RelNumber;
                      Targets[i].LocalRepo = Cm4UpdFile.Infos[i].RepoId;
                      Targets[i].LocalId = Cm4UpdFile.Infos[i].RelID;
                    }
                  } 
                  break;
                }

                case UpdateFileFormat.PKG2:
                {
                  Cm4UpdFile = UpdateDialog.CMxUpdateFile.CreateFromPkg2(file, this);
                  ushort vers = Cm4UpdFile.Infos[0].RelNumber;
                  ushort pid = Cm4UpdFile.Infos[0].ProductID;
                  string rid = Cm4UpdFile.Infos[0].RelID;
                  LOG.Info(string.Format("PKG2 '{0}': PID={1}{2}, V{3}.{4:d3} '{5}'", update_file_path, (char)(pid >> 8), (char)(pid & 0xff), vers / 1000, vers % 1000, rid));

                  for (int i = 0; i < Cm4UpdFile.Infos.Length; i++)
                  {
                    uint repo = Cm4UpdFile.Infos[i].RepoId;
                    uint crc = Cm4UpdFile.Infos[i].Crc;
                    // Blocks and MaxPayloadLen are indexed per micro, in the same order as Infos.
                    LOG.Info(string.Format("PKG2 MICRO {0} - repo={1}, crc=0x{2:X8}, cypher={3}, ", i + 1, repo, crc, Cm4UpdFile.Infos[i].Cypher) +
                            string.Format("{0} frames, max payload={1}", Cm4UpdFile.Blocks[i].Count, Cm4UpdFile.MaxPayloadLen[i]));

                    if (AppSet.ProjectUseUpdateFileInfos)
                    {
                      // per la procedura di aggiornamento verranno utilizzati i dati del file di aggiornamento
                      Targets[i].LocalCrc = crc;
                      Targets[i].LocalVersion = Cm4UpdFile.Infos[i].RelNumber;
                      Targets[i].LocalRepo = Cm4UpdFile.Infos[i].RepoId;
                      Targets[i].LocalId = Cm4UpdFile.Infos[i].RelID;
                    }
                  }
                  break;
                }

                case UpdateFileFormat.NONE:
                    break;
                
                default:
                    // The exception is caught below and raised again with the file path prefixed,
                    // so the caller sees "path: message".
                    throw new Exception("Unknown update file format, exiting");

              }

              // close update file stream
              file.Close();

              // mark update enabled
              UpdEnable = true;
            }
            catch (Exception e)
            {
              // close update file stream
              file.Close();

              // The new exception carries only the message, not the inner exception or its stack
              // trace.
              throw new Exception(update_file_path + ": " + e.Message);
            }


        }

        #endregion
        #region --- override ---

        /// <summary>
        /// Forza la stampa dell'oggetto
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            // Enumera i nodi
            s.AppendFormat("'{0}'", Name);
            for (int i = 0; i < Targets.Length; i++)
            {
                s.AppendFormat("\r\n{0})", (i + 1));
                s.Append(Targets[i].ToString());
            }

            return s.ToString();
        }

        #endregion
        #region --- metodi ---

        /// <summary>
        /// Stampa i dati della rete
        /// </summary>
        /// <returns>Stringa</returns>
        public string DumpData()
        {
            StringBuilder s = new StringBuilder();

            // Enumera i nodi
            s.AppendFormat("'{0}'", Name);
            for (int i = 0; i < Targets.Length; i++)
            {
                s.AppendFormat("\r\n{0})", (i + 1));
                s.Append(Targets[i].DumpData());
            }

            return s.ToString();
        }
      
        /// <summary>
        /// Cambia la velocit della ret, chiamandoun comando apposito che la svolge direttamente nel loop, e poi cambiando la velocit del channel com
        /// </summary>
        public ReplyResult ChangeBaudrate(ComV3 com, ComV3.BAUDRATE_CODE baud_code)
        {
            // reindirizza il baudrate
            ReplyResult r1 = ReplyResult.OK;
            for (int i = 0; i < Targets.Length; i++)
            {
                
                // Every target is sent the command even after one fails; r1 keeps the first
                // failure, so any failed target prevents the channel speed change.
                ReplyResult r = Targets[i].BTL_ChangeBauds(com, baud_code);
                if (r != ReplyResult.OK)
                {
                  if (r1 == ReplyResult.OK) r1 = r;
                  LOG.Error(string.Format("{0}: Can't switch network to {1}", Targets[i].Name, baud_code));
                }
            }

            // scrive la nuova velocit della rete sul channel di com 
            // (se una delle chiamate precedenti  andata in errore non viene cambiata locamente)
            int baudrate = ComV3.DecodeNomBaudrate(baud_code);
            // The local channel speed changes only after the targets accepted it; otherwise host
            // and devices would be left at different rates.
            if (r1 == ReplyResult.OK)
            {
                if (com.ChangeBaudrate(baud_code))
                {
                  LOG.Info(string.Format("Network switched to {0}kbps", baudrate / 1000.0));
                }
                else
                {
                  LOG.Error(string.Format("Cant't switch channel to {0}kbps", baudrate / 1000.0));
                  r1 = ReplyResult.ERROR_CHANNEL_BAUD;
                }
            }

            return r1;
        }

        /// <summary>
        /// Cambia la velocit della ret, chiamandoun comando apposito che la svolge direttamente nel loop, e poi cambiando la velocit del channel com
        /// </summary>
        public ReplyResult ChangeBaudrate(ComV3 com, int baudrate)
        {
            // codifica il codice baud
            ComV3.BAUDRATE_CODE baud_code = ComV3.EncodeBaudrate(baudrate);
            return ChangeBaudrate(com, baud_code);
        }
      
        /// <summary>
        /// Reboot di tutti i target
        /// </summary>
        /// <param name="com">Oggetto ComV3</param>
        /// <param name="stay">Flag di restare in btl</param>
        /// <param name="use_gobtl">Flag di uso commando gobtl</param>
        /// <param name="failed_name">Ritorna il nome del target fallito</param>
        /// <param name="only_target">Indice del target da trattare se >=0, altrimenti tutti</param>
        /// <param name="only_connected">Flag di inviare il comando solo se connesso</param>
        /// <param name="inter_cmd_ms">Millisecondi di attesa prima del comando successivo, 0=no wait</param>
        public ReplyResult Reboot(ComV3 com, bool stay, bool use_gobtl, out string failed_name, int only_target = -1, bool only_connected = false, int inter_cmd_ms = 0)
        {
            failed_name = "";
            // Targets are rebooted from the last index to the first, so index 0 is the last to get
            // the command.
            for (int i = Targets.Length - 1; i >= 0; i--)
            {
              // A negative only_target selects every target; an index past the end selects none
              // and the call returns OK.
              if (only_target < 0 || only_target == i)
              {
                Target tar = Targets[i];
                if (only_connected && !tar.Connected)
                {
                  LOG.Warning(tar.Name + " - not connected, reboot skipped");
                }
                else
                {
                  ReplyResult r;
                  if (stay)
                  {
                    if (use_gobtl)
                    {
                      // reset con rimango a btl usando il comando
                      r = tar.TargetCmd(com, Target.TargetCmdType.REBOOT_AND_STAY, 500);
                      if (r != ReplyResult.OK)
                      {
                        LOG.Error(string.Format("{0} - Go BTL problem (Err={1})", tar.Name, r));
                        failed_name = tar.Name;
                        // The first failure stops the loop and the remaining lower-index targets
                        // are not rebooted; failed_name holds the target that failed.
                        return r;
                      }

                    }
                    else
                    {
                      // reset con rimango a btl scrivendo sulla reg di sistema
                      ushort[] dataw = { 0xB007 };
                      // Writes the single value 0xB007 to register 45 with a 500 ms timeout; this
                      // is the path used to stay in the bootloader when use_gobtl is false.
                      r = tar.Modbus_WriteRegs(com, 45, 1, dataw, 500);
                      if (r != ReplyResult.OK)
                      {
                        LOG.Error(string.Format("{0} - Go BTL WriteReg problem (Err={1})", tar.Name, r));
                        failed_name = tar.Name;
                        return r;
                      }
                    }
                  }
                  else
                  {
                    r = tar.TargetCmd(com, Target.TargetCmdType.REBOOT);
                    if (r != ReplyResult.OK)
                    {
                      LOG.Error(string.Format("{0} - Reboot problem (Err={1})", tar.Name, r));
                      failed_name = tar.Name;
                      return r;
                    }
                    else
                    LOG.Info(tar.Name + " - Reboot OK");
                  }

                  // optional delay
                  if (inter_cmd_ms > 0) Thread.Sleep(inter_cmd_ms);
                }
              }
            }

            return ReplyResult.OK;
        }

        /// <summary>
        /// Reboot di tutti i target
        /// </summary>
        /// <param name="com">Oggetto ComV3</param>
        /// <param name="stay">Flag di restare in btl</param>
        /// <param name="use_gobtl">Flag di uso commando gobtl</param>
        /// <param name="only_target">Indice del target da trattare se >=0, altrimenti tutti</param>
        /// <param name="only_connected">Flag di inviare il comando solo se connesso</param>
        /// <param name="inter_cmd_ms">Millisecondi di attesa prima del comando successivo, 0=no wait</param>
        public ReplyResult Reboot(ComV3 com, bool stay, bool use_gobtl, int only_target = -1, bool only_connected = false, int inter_cmd_ms = 0)
        {
            string s;
            return Reboot(com, stay, use_gobtl, out s, only_target, only_connected, inter_cmd_ms);
        }

        /// <summary>
        /// Attesa ritorno dopo reboot (tempo massimo di ritorno in bootloader)
        /// </summary>
        public void WaitForRestart(Action pump = null)
        {
          LOG.Info("Wait for restart ...");

          // Sleeps in 250 ms steps so the pump can run between them; the total rounds up to the
          // next multiple of 250, e.g. 900 ms gives four steps, 1000 ms in all. A value of zero or
          // less gives no wait.
          for (int i = 0; i < AppSet.WorkingReinitMs; i += 250)
          {
            if (pump != null) pump();
            Thread.Sleep(250);
          }
        }

        /// <summary>
        /// Reinizializza eventuale porta segriale fino a 'ntry' attempts, per attendere i device dopo reboot/jump
        /// </summary>
        /// <param name="com">Il channel com</param>
        /// <param name="extra_ntry">Increments initial ntry</param>
        /// <param name="do_connect">False to reinit communication channel only and not contact target</param>
        /// <param name="pump">Optional delegate to PumpMessages()</param>
        public bool ReinitAfterReboot(ComV3 com, int extra_ntry = 0, bool do_connect = true, Action pump = null)
        {
          WaitForRestart(pump);
          
          // The restart wait above runs even when com is null, so a null channel still costs the
          // full wait before false is returned.
          if (com == null)
          {
            LOG.Error("No channel to reinit after reboot");
            return false;
          }

          // The attempt count is the configured retries plus extra_ntry. If the total is zero or
          // less no attempt is made and the method returns false after the restart wait.
          int ntry = AppSet.WorkingReinitNTry + extra_ntry;

          for (int i = 0; i < ntry; i++)
          {
            // aspetta prima del reinit
            Thread.Sleep(REINIT_RETRY_MS);
            if (pump != null) pump();

            // reinit
            LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, string.Format("Reinit channel, attempt {0}/{1}", i + 1, ntry));
            if (com.ReInit())
            {
              // contatta il target se richiesto
              if (do_connect)
              {
                var r = Connect(com);
                // Success needs Connected. BtlActive, WrongVer or WrongCrc also count as failures
                // here, and the next attempt reinitializes the channel again.
                if (!r.Error() && r.IsConnected())
                {
                    LOG.Info(string.Format("Comunication restored after reboot ({0})", i + 1));
                    return true;
                }
                else LOG.Warning("Channel reopened but target not contacted (" + r.ErrDesc + ")");
              }
              else
              {
                // OK, non serve il target
                LOG.Info(string.Format("Port reinit OK after reboot ({0})", i + 1));
                return true;
              }
            }
          }

          // fail
          LOG.Error(string.Format("Unable to reinit comunication after {0} attempts", ntry));
          return false;
        }

        /// <summary>
        /// Crea il canale di comunicazione
        /// </summary>
        /// <param name="par">Parametri selezione canale (aggiornati in uscita se la selezione li ha modificati nella dialog)</param>
        /// <param name="Retries">[out] Massimo numero tentativi comunicazione</param>
        /// <param name="TracingNbyte">[out] Massimo numero di byte per volta per data tracing</param>
        /// <param name="BtlDownloadNByte">[out] Massimo numero di byte per volta di grossi blocchi dati se in btl</param>
        /// <returns>Oggetto se creato</returns>
        private MsgBaseChannel CreateChannel(ChannelSelector.Params par, out Int16 Retries, out Int16 TracingNbyte, out Int16 BtlDownloadNByte)
        {
            MsgBaseChannel channel = null;

            switch (par.SelectedMedium)
            {
                // Channel Serial
                case ChannelSelector.Params.Medium.Serial:
                    try
                    {
                      channel = new MsgRs232Channel(par.ComPort, AppSet.SerialSpeed, AppSet.SerialConfig.DataBits, AppSet.SerialConfig.StopBits, AppSet.SerialConfig.Parity, AppSet.SerialMinWaitMs, AppSet.SerialInterNBit, AppSet.SerialPreLen);
                      LOG.Info(string.Format("{0} opened (@{1}-{2})", par.ComPort, AppSet.SerialSpeed, AppSet.SerialConfig));

                      Retries = AppSet.SerialRetries;
                      TracingNbyte = AppSet.SerialTracingNByte;
                      BtlDownloadNByte = AppSet.SerialBtlDownloadNByte;
                    }
                    catch (Exception ex)
                    {
                      throw new Exception("Error opening serial port " + par.ComPort + " (" + ex.Message + ")");
                    }
                    break;

                // Channel USB
                case ChannelSelector.Params.Medium.Usb:
                    try
                    {
                        MsgUsbChannel us = new MsgUsbChannel(AppSet.UsbVid, AppSet.UsbPid, par.UsbLocation, par.UsbReg, AppSet.UsbMinWaitMs);
                        // The USB location is written back into par so the dialog shows the device
                        // that was actually opened.
                        par.UsbLocation = us.Location;      // aggiorna la dialog con la locazione (ovvero nome driver)
                        channel = us;
                        LOG.Info(string.Format("Usb device {0} opened", par.UsbLocation));
                        Retries = AppSet.UsbRetries;
                        TracingNbyte = AppSet.UsbTracingNByte;
                        BtlDownloadNByte = AppSet.UsbBtlDownloadNByte;
                    }
                    catch (Exception ex)
                    {
                      throw new Exception(string.Format("Error opening usb port {0} ({1})", par.UsbLocation, ex.Message));
                    }
                    break;

                // Channel UDP
                case ChannelSelector.Params.Medium.Udp:
                    try
                    {
                      channel = new MsgUdpChannel(par.UdpAddress, AppSet.UdpPort, AppSet.UdpMinWaitMs);
                      LOG.Info(string.Format("Created connection to host {0}:{1}", par.UdpAddress, AppSet.UdpPort));
                      Retries = AppSet.UdpRetries;
                      TracingNbyte = AppSet.UdpTracingNByte;
                      BtlDownloadNByte = AppSet.UdpBtlDownloadNByte;
                    }
                    catch (Exception ex)
                    {
                      throw new Exception(string.Format("Error opening udp connection {0}:{1} ({2})", par.UdpAddress, AppSet.UdpPort, ex.Message));
                    }
                    break;

                // Channel FdCan
                case ChannelSelector.Params.Medium.FdCan:
                  // The node ID is ORed into the TX and RX base IDs, so the bases must leave the
                  // node bits clear.
                  uint msg_id_tx = AppSet.FdCanMsgBaseTx | par.NodeID;
                  uint msg_id_rx = AppSet.FdCanMsgBaseRx | par.NodeID;
                  string frame = AppSet.FdCanMsgBaseExt ? "EXT" : "STD";
                  
                  try
                  {
                    channel = new MsgFdCanChannel(AppSet.FdCanBaudrate, AppSet.FdCanMinWaitMs, msg_id_tx, msg_id_rx, AppSet.FdCanMsgBaseExt, AppSet.FdCanAdapter);
                    LOG.Info(string.Format("0x{0:x}-0x{1:x} / {2}@{3}baud opened", msg_id_tx, msg_id_rx, frame, AppSet.FdCanBaudrate));
                    Retries = AppSet.FdCanRetries;
                    TracingNbyte = AppSet.FdCanTracingNByte;
                    BtlDownloadNByte = AppSet.FdCanBtlDownloadNByte;
                  }
                  catch (Exception ex)
                  {
                    throw new Exception(string.Format("Error opening fdcan 0x{0:x}-0x{1:x} / {2}@{3} ({4})", msg_id_tx, msg_id_rx, frame, AppSet.FdCanBaudrate, ex.Message));
                  }
                  break;

                // offline
                case ChannelSelector.Params.Medium.Offline:
                    LOG.Info("Selected OFFLINE");
                    Retries = 1;
                    TracingNbyte = 1;
                    BtlDownloadNByte = 1;
                    break;

                default:
                    throw new Exception("Unknown channel selected, aborting");
            }

            return channel;
        }

        /// <summary>
        /// Result of a Connect
        /// </summary>
        public class ConnectResult
        {
            public ConnectResultCode Res;

            public bool Error() { return Res == ConnectResultCode.Error; }
            public bool IsConnected() { return Res == ConnectResultCode.Connected; }
            public bool BtlActive() { return Res == ConnectResultCode.BtlActive; }

            public string ErrDesc = "";
        }

        /// <summary>
        /// Result codes from Connect
        /// </summary>
        public enum ConnectResultCode
        {
          /// <summary>
          /// These numeric values are part of the enum contract; keep them stable if they are
          /// stored or compared as integers.
          /// </summary>
          Error = 0,
          Connected = 1,
          WrongVer = 10,
          WrongCrc = 11,
          BtlActive = 12
        }

        /// <summary>
        /// Crea il canale com e setta i parametri iniziali
        /// </summary>
        public ComV3 CreateComV3(ChannelSelector.Params par, bool com_debug)
        {
            ComV3 com = null;
            MsgBaseChannel channel;

            // crea il canale di comunicazione
            Int16 Retries, TracingNbyte;
            Int16 BtlDownloadNByte;
            channel = CreateChannel(par, out Retries, out TracingNbyte, out BtlDownloadNByte);

            // verifica che il channel sia OK
            if (channel != null)
            {
                // imposta "cifrato" se definito nei Settings
                if (AppSet.WorkingComCryptoMode == ComV3.CryptoMode.AES128_DH)
                {
                  // The encryption layer wraps the transport channel, so ComV3 sees only the
                  // wrapped channel. Any other crypto mode leaves the plain channel.
                  channel = new MsgCryptoChannel_AES128_DH(channel);
                }
                else if (AppSet.WorkingComCryptoMode == ComV3.CryptoMode.AES128_EC)
                {
                  channel = new MsgCryptoChannel_AES128_EC(channel);
                }

                // imposta il debug nel channel (abilitato in btl)
                channel.LogData = com_debug;

                // crea il com
                com = new ComV3(channel, Retries, TracingNbyte, BtlDownloadNByte, AppSet.WorkingBtlCmdExt);

                // ricarica l'update file 
                ReadUpdateFile();
            }

            return com;
        }

        /// <summary>
        /// Connette i target
        /// </summary>
        public ConnectResult Connect(ComV3 com)
        {
          bool allconn = true;

          bool found_wrong_ver = false;
          bool found_wrong_crc = false;
          bool found_btl_active = false;

          string wrong_targets = "";

          for (int i = 0; i < Targets.Length; i++)
          {
            var tgr = Targets[i].Connect(com);

            // "ERROR_TIMEOUT" qui  solo in caso di channel UDP, riprova per dare modo di TIMEOUT_UDP di andare a vuoto
            // questo solo se il target permette update
            // (questo perch la dialog di aggiornamento va aperta solo se il target c', altrimenti errore di comunicazione)
            if (tgr == ReplyResult.ERROR_TIMEOUT && com.GetChannel() is MsgUdpChannel && AppSet.UdpAllowUpdate)
            {
              tgr = Targets[i].Connect(com);
              if (tgr != ReplyResult.OK)
              {
                if (tgr == ReplyResult.ERROR_BTL_RUNNING)
                {
                  found_btl_active = true;
                  LOG.Info(Targets[i].Name + ": bootloader running, update required");
                  wrong_targets += "Remote target '" + Targets[i].Name + "' is running in BOOTLOADER MODE\r\n";
                }
                else
                {
                  LOG.Error(string.Format("Error contacting target {0}: {1}", Targets[i].Name, tgr));
                  wrong_targets += Targets[i].Name + " Unable to connect to target\r\n";
                  allconn = false;
                }
              }
            }

            // analizza l'errore
            if (tgr != ReplyResult.OK)
            {
              int local_minor_part = 0;
              int local_major_part = 0;

              int remote_minor_part = 0;
              int remote_major_part = 0;

              // A target whose first result was ERROR_APL_REPO is marked with found_wrong_ver as
              // well, so it is reported as WrongVer.
              switch (Targets[i].Settings.VersionFmt)
              {
                // v3.x, dec1000
                case VersionFormat.DEC1000:
                  // DEC1000 versions keep major * 1000 + minor: 4021 gives major 4 and minor 21,
                  // printed as 4.021.
                  local_minor_part  = Targets[i].LocalVersion % 1000;
                  local_major_part  = Targets[i].LocalVersion / 1000;

                  remote_minor_part = Targets[i].ConfData.AplRel % 1000;
                  remote_major_part = Targets[i].ConfData.AplRel / 1000;
                  break;

                // v4.x, hex
                case VersionFormat.HEX8BIT:
                  // HEX8BIT versions keep the major in the high byte and the minor in the low
                  // byte: 0x0415 gives major 4 and minor 21. For any other VersionFmt both parts
                  // stay 0.
                  local_minor_part = Targets[i].LocalVersion & 0xff;
                  local_major_part = Targets[i].LocalVersion >> 8;

                  remote_minor_part = Targets[i].ConfData.AplRel & 0xff;
                  remote_major_part = Targets[i].ConfData.AplRel >> 8;
                  break;
              }


              uint local_repo = Targets[i].LocalRepo;
              uint remote_repo = Targets[i].ConfData.AplRepo;

              if (tgr == ReplyResult.ERROR_APL_VER)
              {
                found_wrong_ver = true;
                LOG.Warning(string.Format("{0}: release mismatch, loc:V{1}.{2:d3} - rem:V{3}.{4:d3}", Targets[i].Name, local_major_part, local_minor_part, remote_major_part, remote_minor_part));

                wrong_targets += "Remote target release is not compatible\r\n" + "with this distribution of software.\r\n\r\n";
                wrong_targets += string.Format("{0} Release mismatch:\r\n", Targets[i].Name) +
                                            string.Format(" - LOCAL = {0:d1}.{1:d3}\r\n", local_major_part, local_minor_part) +
                                            string.Format(" - REMOTE = {0:d1}.{1:d3}\r\n", remote_major_part, remote_minor_part);
              }
              else
              if (tgr == ReplyResult.ERROR_APL_REPO)
              {
                found_wrong_ver = true;
                LOG.Warning(string.Format("{0}: repo mismatch, loc:V{1}.{2:d3}.{3} - rem:V{4}.{5:d3}.{6}", Targets[i].Name, local_major_part, local_minor_part, local_repo, remote_major_part, remote_minor_part, remote_repo));

                wrong_targets += "Remote target release is not compatible\r\n" + "with this distribution of software.\r\n\r\n";
                wrong_targets += string.Format("{0} Release mismatch:\r\n", Targets[i].Name) +
                                            string.Format(" - LOCAL = {0:d1}.{1:d3}.{2}\r\n", local_major_part, local_minor_part, local_repo) +
                                            string.Format(" - REMOTE = {0:d1}.{1:d3}.{2}\r\n", remote_major_part, remote_minor_part, remote_repo);
              }
              else
              if (tgr == ReplyResult.ERROR_APL_CRC)
              {
                found_wrong_crc = true;
                uint local_crc = Targets[i].LocalCrc;
                uint remote_crc = Targets[i].ConfData.AplCrc;

                // X4 sets a minimum width, not a maximum, so a full 32-bit CRC is printed with all
                // its digits.
                LOG.Warning(string.Format("{0}: CRC mismatch: LOC:V{1}.{2:d3}.{3} CRC=0x{4:X4}; REM:V{5}.{6:d3}.{7} CRC=0x{8:X4}", Targets[i].Name, local_major_part, local_minor_part, local_repo, local_crc, remote_major_part, remote_minor_part, remote_repo, remote_crc));

                wrong_targets += "Remote target release is not compatible\r\n" + "with this distribution of software.\r\n\r\n";
                wrong_targets += string.Format("{0} - V{1}.{2}.{3}\r\n\r\n", Targets[i].Name, remote_major_part, remote_minor_part, remote_repo) +
                                            string.Format("CRC mismatch:\r\n") +
                                            string.Format(" - LOCAL: CRC={0:X4}\r\n", local_crc) +
                                            string.Format(" - REMOTE: CRC={0:X4}\r\n", remote_crc);
              }
              else
              if (tgr == ReplyResult.ERROR_BTL_RUNNING)
              {
                found_btl_active = true;
                LOG.Warning(Targets[i].Name + ": bootoader running, update required");
                wrong_targets += "Remote target '" + Targets[i].Name + "' is running in BOOTLOADER MODE\r\n";
              }
              else
              {
                LOG.Error(string.Format("Error contacting target {0}: {1}", Targets[i].Name, tgr));
                wrong_targets += Targets[i].Name + " Unable to connect to target\r\n";
                allconn = false;
              }
            }
            else
            {
              LOG.Info("Target " + Targets[i].Name + " contacted");
            }
          }


          ConnectResult res = new ConnectResult();
          res.Res = ConnectResultCode.Error;
          res.ErrDesc = wrong_targets;

          // One unreachable target makes the whole result Error. Otherwise BtlActive takes
          // precedence over WrongVer, and WrongVer over WrongCrc. ErrDesc collects the messages
          // for every target in any case.
          if (allconn)
          {
            if (found_btl_active)
            {
              res.Res = ConnectResultCode.BtlActive;
            }
            else
            if (found_wrong_ver)
            {
              res.Res = ConnectResultCode.WrongVer;
            }
            else
            if (found_wrong_crc)
            {
              res.Res = ConnectResultCode.WrongCrc;
            }
            else
            {
              res.Res = ConnectResultCode.Connected;
            }
          }

          return res;
        }

        #endregion
    }
}
