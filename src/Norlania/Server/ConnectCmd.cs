/*
 * Implements the connect console command. Exec refuses to run while the shared ServerData already
 * holds a channel. Connect_GetParams then turns the tokens into a ChannelSelector.Params and two
 * update flags. The channel is created through the network, stored in data.ModbusCom, and the
 * targets are connected. A plain successful connect reports each target's versions through
 * FormatConnectedInfo. Otherwise ArmUpdate runs when both the local flags and Net.UpdEnable allow
 * it, and the targets are reconnected afterwards. Every other path releases the channel and clears
 * data.ModbusCom.
 */
using System;
using System.Net;
using System.Text;
using Norlania.Com;

namespace Norlania.Server
{
    /// <summary>
    /// Console command that opens a channel, connects the targets and, when allowed, updates
    /// firmware a device asks for.
    /// </summary>
    public class ConnectCmd : AbstractCmd
    {
        /// <summary>
        /// MainServer builds every command through this (Network, AppSettings) signature with
        /// Activator.CreateInstance, and the name "connect" becomes the key the command table looks
        /// up.
        /// </summary>
        public ConnectCmd(Target.Network net, AppSettings set)
            : base("connect", net, set)
        {
        }
        /// <summary>
        /// tokens[0] is the command name itself, so arguments start at index 1. Success is true
        /// only when the targets end up connected, whether or not an update ran. The channel stays
        /// in data.ModbusCom on those paths and also when an update succeeded but the reconnect did
        /// not.
        /// </summary>
        public override CmdResult Exec(string[] tokens, ServerData data)
        {
            try
            {
                // Only one channel at a time; disconnect must come first.
                if (data.ModbusCom != null)
                {
                    return new CmdResult(false, "Already connected");
                }
                // Parsing runs before any channel exists, so a bad token throws while
                // data.ModbusCom is still null and nothing has to be released.
                Connect_GetParams(tokens,
                    out ChannelSelector.Params sel,
                    out bool do_update,
                    out bool force_update);
                // The new channel goes straight into the shared state, where later commands such
                // as write_par look for it.
                data.ModbusCom = Net.CreateComV3(sel, false);
                if (data.ModbusCom == null)
                {
                    // ModbusCom is already null here, so the next connect is not refused as
                    // "Already connected".
                    return new CmdResult(false, "Cannot create channel");
                }

                // force_update reaches the update path even when the connection succeeded.
                if (Net.Connect(data.ModbusCom).IsConnected() &&
                    !force_update)
                {
                    // OK - no update
                    return new CmdResult(true, FormatConnectedInfo(data));
                }
                else
                {
                    // Updating needs both a local request (do_update or force_update) and
                    // Net.UpdEnable; otherwise the channel is released.
                    if((do_update || force_update) && Net.UpdEnable)
                    {
                        // AVR or HR3+ or CMx (new)
                        if (
                            AppSet.ProjectUpdateFileFormat == UpdateFileFormat.Avr ||
                            AppSet.ProjectUpdateFileFormat == UpdateFileFormat.Hr3Plus ||
                            AppSet.ProjectUpdateFileFormat == UpdateFileFormat.CMx)
                        {
                            // The same ArmUpdate call serves all three formats. It receives the
                            // network, the open channel and the settings, and its status alone
                            // decides whether the channel is kept.
                            UpdateDialog.BaseUpdateDialog.UpdateStatusEnum upd_res =
                                UpdateDialog.CMxUpdateDialog.ArmUpdate(
                                    Net, data.ModbusCom, AppSet);
                            // Any status other than Success counts as a failed update and releases
                            // the channel.
                            if (upd_res == UpdateDialog.BaseUpdateDialog.UpdateStatusEnum.Success)
                            {
                                // The targets are connected again after an update so the reported
                                // versions come from the new firmware.
                                if (Net.Connect(data.ModbusCom).IsConnected())
                                {
                                    // Updated and connected
                                    return new CmdResult(true, FormatConnectedInfo(data, true));
                                }
                                else
                                {
                                    // Updated but error reconnecting
                                    return new CmdResult(false, "Unable to reconnect after successfull update");
                                }
                            }
                            else
                            {
                                // Error while updating
                                data.ModbusCom.Dispose();
                                // Clearing the field after Dispose lets a later connect pass the
                                // "Already connected" check. The message carries the enum member's
                                // name inside the parentheses.
                                data.ModbusCom = null;
                                return new CmdResult(false, "Update failed (" + upd_res.ToString() + ")");
                            }
                        }
                        else
                        {
                            // A format outside Avr, Hr3Plus and CMx cannot be updated by this
                            // command, so the channel is released before the error is reported.
                            data.ModbusCom.Dispose();
                            data.ModbusCom = null;
                            return new CmdResult(false, "Unknown file format");
                        }
                    }
                    else
                    {
                        // this PC doesn't want to update
                        // this device want to download
                        data.ModbusCom.Dispose();
                        // This branch also runs when the first connect succeeded: force_update
                        // with Net.UpdEnable false ends here.
                        data.ModbusCom = null;
                        return new CmdResult(false, "Local/remote mismatch: stop");
                    }
                }
            }
            catch (Exception ex)
            {
                // The channel is cleared here but not disposed.
                data.ModbusCom = null;
                // Exceptions from Net.Connect, CreateComV3 or ArmUpdate also end here, and their
                // text appears inside the parentheses.
                return new CmdResult(false, "Cannot connect (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// MainServer's help listing shows this text as one "#  - " line.
        /// </summary>
        public override string BriefHelp()
        {
            return "connect <channel> [<parameters>]";
        }

        /// <summary>
        /// This is the text returned by "help connect". Connect_GetParams also accepts force_update
        /// in the same position as do_update.
        /// </summary>
        public override string FullHelp()
        {
            return ""
                + "# connect <channel> [<parameter>] [do_update]\r\n"
                + "#  available channels: serial usb udp fdcan\r\n"
                + "#  if specified, do_update allows automatic update of target\r\n"
                + "#  connect serial <com_port>    (e.g. connect serial com1)\r\n"
                + "#  connect usb [port_n]         (e.g. connect usb 0)\r\n"
                + "#                               (if port_n omitted, first port will be used)\r\n"
                + "#  connect udp <ip_address>     (e.g. connect udp 192.168.80.1)\r\n"
                + "#  connect fdcan <node_id>      (e.g. connect fdcan 2)";
        }

        /// <summary>
        /// Turns the connect tokens into channel parameters; any usage or parse error is thrown as
        /// an exception and shown by Exec as "Cannot connect (...)".
        /// </summary>
        private void Connect_GetParams(string[] tok, out ChannelSelector.Params par, out bool do_update, out bool force_update)
        {
            // The outputs are set first, so every normal return has them assigned and both flags
            // default to no update.
            par = new ChannelSelector.Params();
            do_update = false;
            force_update = false;
            if (tok.Length >= 2)
            {
                // The medium is matched after lower-casing, so "USB" and "usb" both select USB.
                string medium = tok[1].ToLower();
                switch (medium)
                {
                    case "serial":
                        if (tok.Length < 3)
                        {
                            throw new System.Exception("Usage: connect serial <com_port>");
                        }
                        else
                        {
                            par.SelectedMedium = ChannelSelector.Params.Medium.Serial;
                            // The port name is passed on exactly as typed, with no case change or
                            // check here.
                            par.ComPort = tok[2];
                            // Only the single token after the port is checked, so "do_update" and
                            // "force_update" cannot be combined.
                            if (tok.Length > 3)
                            {
                                if (tok[3].ToLower() == "do_update")
                                {
                                    do_update = true;
                                }
                                if (tok[3].ToLower() == "force_update")
                                {
                                    force_update = true;
                                }
                            }
                        }
                        break;
                    case "usb":
                        // usbPortN defaults to 0. tokPortN marks the token to examine next and
                        // moves from 2 to 3 only when a port number parsed.
                        int usbPortN = 0;
                        int tokPortN = 2;
                        if (tok.Length > tokPortN)
                        {
                            try
                            {
                                // A non-numeric token here is not an error: it is treated as the
                                // update option and port 0 is used.
                                usbPortN = int.Parse(tok[tokPortN]);
                                tokPortN++;
                            }
                            catch
                            {
                            }
                        }
                        // For "connect usb 1 do_update" the option is read from token 3. For
                        // "connect usb do_update" the parse at token 2 fails, so the option is
                        // read from token 2 and port 0 is used.
                        if (tok.Length > tokPortN)
                        {
                            if (tok[tokPortN].ToLower() == "do_update")
                            {
                                do_update = true;
                            }
                            if (tok[tokPortN].ToLower() == "force_update")
                            {
                                force_update = true;
                            }
                        }

                        var devices = MsgUsbChannel.ActiveDevices(
                            AppSet.UsbVid, 
                            AppSet.UsbPid);
                        // usbPortN indexes the active devices with the configured VID/PID; with 2
                        // devices only 0 and 1 are valid.
                        if (devices.Count <= usbPortN)
                        {
                            throw new System.Exception($"Error opening usb port n.{usbPortN}");
                        }
                        var reg = devices[usbPortN];
                        // Both the device entry and its location string go into the parameters for
                        // channel creation.
                        string usbLoc = MsgUsbChannel.DeviceLocation(reg);

                        par.SelectedMedium = ChannelSelector.Params.Medium.Usb;
                        par.UsbLocation = usbLoc;
                        par.UsbReg = reg;
                        break;
                    case "udp":
                        if (tok.Length < 3)
                        {
                            throw new System.Exception("Usage: connect udp <ip_address>");
                        }
                        else
                        {
                            IPAddress ip_address = null;
                            try
                            {
                                // IPAddress.Parse accepts IPv4 and IPv6 text. The catch replaces
                                // its exception with a message that names the offending token.
                                ip_address = IPAddress.Parse(tok[2]);
                            }
                            catch
                            {
                                throw new System.Exception("Connect: cannot parse ip address '" + tok[2] + "'");
                            }
                            par.SelectedMedium = ChannelSelector.Params.Medium.Udp;
                            par.UdpAddress = ip_address;
                            if (tok.Length > 3)
                            {
                                if (tok[3].ToLower() == "do_update")
                                {
                                    do_update = true;
                                }
                                if (tok[3].ToLower() == "force_update")
                                {
                                    force_update = true;
                                }
                            }
                        }                       
                        break;
                    case "fdcan":
                        if (tok.Length < 3)
                        {
                            throw new System.Exception("Usage: connect fdcan <node_id>");
                        }
                        else
                        {
                            byte node_id = 0;
                            try
                            {
                                // byte.Parse limits the node id to 0..255. "256" or "-1" overflow
                                // and are reported through the same "cannot parse nodeid" message.
                                node_id = byte.Parse(tok[2]);
                            }
                            catch
                            {
                                throw new System.Exception("Connect: cannot parse nodeid '" + tok[2] + "'");
                            }
                            par.SelectedMedium = ChannelSelector.Params.Medium.FdCan;
                            par.NodeID = node_id;
                            if (tok.Length > 3)
                            {
                                if (tok[3].ToLower() == "do_update")
                                {
                                    do_update = true;
                                }
                                if (tok[3].ToLower() == "force_update")
                                {
                                    force_update = true;
                                }
                            }
                        }                       
                        break;
                    default:
                        // Any other medium, for example "tcp", is rejected with the general usage
                        // text.
                        throw new System.Exception("usage: connect <channel> [<parameters>]");
                }
            }
            else
            {
                // A bare "connect" with no channel token ends here.
                throw new System.Exception("usage: connect <channel> [<parameters>]");
            }
        }

        /// <summary>
        /// Builds the one-line status list of every target after connect.
        /// </summary>
        private string FormatConnectedInfo(ServerData data, bool was_updated = false)
        {
            // btlv%02X_btlr%02d_aplv%02X_aplr%02X_pid%04X_crc%04X_j%s

            StringBuilder sb = new StringBuilder();

            // was_updated changes only the leading word; the per-target part is the same either
            // way.
            if (was_updated)
            {
                sb.Append("Connected/Updated ");
            }
            else
            {
                sb.Append("Connected ");
            }

            // Each target in Net.Targets order adds one bracketed entry followed by a space, so
            // the result ends with a trailing space.
            for (int i = 0; i < Net.Targets.Length; i++)
            {
                Target.Target targetComV3 = Net.Targets[i];
                string v_btl = "";
                string v_apl = "";

                // A VersionFmt other than DEC1000 or HEX8BIT leaves both version strings empty,
                // producing for example "btlv_btlr...".
                if (targetComV3.Settings.VersionFmt == Target.VersionFormat.DEC1000)
                {
                    // In DEC1000 the boot release is printed unsplit, so 7 prints as "7".
                    v_btl = string.Format("{0}", targetComV3.ConfData.BtlRel);
                    // DEC1000 splits a decimal release: AplRel 12034 prints as "12.034".
                    v_apl = string.Format("{0}.{1:d3}", targetComV3.ConfData.AplRel / 1000, targetComV3.ConfData.AplRel % 1000);
                }
                else if (targetComV3.Settings.VersionFmt == Target.VersionFormat.HEX8BIT)
                {
                    // HEX8BIT prints high and low bytes: 0x0203 prints as "2.3".
                    v_btl = string.Format("{0}.{1}", targetComV3.ConfData.BtlRel >> 8, targetComV3.ConfData.BtlRel & 0xFF);
                    v_apl = string.Format("{0}.{1}", targetComV3.ConfData.AplRel >> 8, targetComV3.ConfData.AplRel & 0xFF);
                }

                // NO = JTAG switch unsupported, EN = enabled, DI = disabled.
                string jsw = "NO";
                // JtagEnabled is read only when the device reports the switch as supported;
                // otherwise jsw stays "NO".
                if (targetComV3.ConfData.JtagSwSupported)
                {
                    if (targetComV3.ConfData.JtagEnabled)
                    {
                        jsw = "EN";
                    }
                    else
                    {
                        jsw = "DI";
                    }
                }

                // pid and crc are printed as four upper-case hex digits, so ProductID 0x1A becomes
                // "pid001A". BtlRepo is printed in decimal and AplRepo with its default
                // formatting.
                sb.AppendFormat("{0}=[btlv{1}_btlr{2:d}_aplv{3}_aplr{4}_pid{5:X4}_crc{6:X4}_j{7}] ",
                    targetComV3.Name,
                    v_btl, targetComV3.ConfData.BtlRepo,
                    v_apl, targetComV3.ConfData.AplRepo,
                    targetComV3.ConfData.ProductID,
                    targetComV3.ConfData.AplCrc,
                    jsw);
            }
            // The caller wraps this string in a successful CmdResult, and Execute logs it as info.
            return sb.ToString();
        }
    }
}
