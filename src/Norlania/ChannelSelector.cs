/*
 * A dialog that lets the user pick how to connect: a serial port, a USB device, a UDP address or a
 * CAN node ID, plus a language, or start offline. The constructor only sets up the logo, the title
 * and which controls are visible; the channel lists are filled when RefreshPorts runs, and
 * device-change messages in WndProc run it again. RefreshPorts reads the last choices from the
 * current user's registry, probes each enabled channel, restores or falls back the radio
 * selection, and fills the language list. ValidateForm runs after every radio or text change,
 * enables the connect button and stores the parsed UDP address and node ID in fields that
 * GetParams reads. RegisterLastSettings and RegisterLastSettings_NoConn write the chosen Params
 * back to the registry for the next RefreshPorts to read.
 */
#pragma warning disable SYSLIB0037 // Type or member is obsolete
#pragma warning disable CA1416

using LibUsbDotNet.Main;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace Norlania
{
    public class ChannelSelector : Form
    {
        /// <summary>
        /// Project settings passed to the constructor; they decide which channels are shown, probed
        /// and counted in the warning.
        /// </summary>
        AppSettings Settings;
        /// <summary>
        /// Ports that opened during the last InitComPorts; its count also decides whether PortCombo
        /// is locked in SerialRadio_CheckedChanged.
        /// </summary>
        List<string> serial_names = new List<string>();
        /// <summary>
        /// Kept in the same order as the UsbDevCombo items, because GetParams indexes it with the
        /// combo's selected index.
        /// </summary>
        List<UsbRegistry> UsbDevList = new List<UsbRegistry>();
        /// <summary>
        /// Written only by ValidateForm while the UDP radio is checked, and null after a failed
        /// parse; GetParams copies it unchanged.
        /// </summary>
        System.Net.IPAddress UdpAddress;
        /// <summary>
        /// Written by ValidateForm's byte.TryParse, which sets it to 0 on failure; GetParams copies
        /// it when a node ID is asked for.
        /// </summary>
        byte NodeID;
        /// <summary>
        /// Opened under HKEY_CURRENT_USER; values written directly here are shared by every
        /// project, and per-project values sit in bracketed CRC subkeys below it.
        /// </summary>
        const string RegKey = "Software\\Dranotra Tecnologie\\NorlaniaV3";

        #region V3 Windows Xp

#region USB	DEVICE	NOTIFICATIONS

        /// <summary>
        /// Windows message for device changes; the event code comes in WParam and the broadcast
        /// header, when there is one, in LParam.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;

        /// <summary>
        /// Event codes compared against WParam; WndProc acts only on DEVNODES_CHANGED,
        /// DEVICEARRIVAL and DEVICEREMOVECOMPLETE.
        /// </summary>
        private enum DBT : int
        {
            DEVICEARRIVAL = 0x8000,
            DEVICEQUERYREMOVE = 0x8001,
            DEVICEREMOVECOMPLETE = 0x8004,
            DEVICEREMOVEPENDING = 0x8003,
            DEVNODES_CHANGED = 0x0007
        }

        /// <summary>
        /// Device types found at offset 4 of the broadcast header; WndProc compares with the
        /// literal 3, which is PORT here.
        /// </summary>
        private enum DBT_DEVTYP : int
        {
            OEM = 0x00000000,
            VOLUME = 0x00000002,
            PORT = 0x00000003,
            DEVICEINTERFACE = 0x00000005,
            HANDLE = 0x00000006
        }
#endregion

        /// <summary>
        /// Each handled notification runs a full RefreshPorts, which opens and closes every serial
        /// port and lists USB devices again.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                switch (m.WParam.ToInt32())
                {
                    case (int)DBT.DEVNODES_CHANGED:
                        LOG.Info(string.Format("DevNodesChanged event recv"));
                        // This event carries no broadcast header, so nothing is read from LParam
                        // before the rescan.
                        RefreshPorts();
                        break;
                    case (int)DBT.DEVICEARRIVAL:
                    case (int)DBT.DEVICEREMOVECOMPLETE:
                        {
                            // The broadcast header holds size at offset 0 and device type at
                            // offset 4; only type 3 (port) is handled, so volume or interface
                            // notifications do not trigger a rescan.
                            int deviceType = System.Runtime.InteropServices.Marshal.ReadInt32(m.LParam, 4);
                            if (deviceType != 3)
                                break;
                            // For a port broadcast the port name string starts at offset 12, right
                            // after the three 32-bit header fields.
                            string s = System.Runtime.InteropServices.Marshal.PtrToStringAuto(new IntPtr(m.LParam.ToInt64() + 12));
                            // Arrival and removal differ only in this log text; both lead to the
                            // same rescan.
                            LOG.Info(string.Format("DeviceChange event recv: {0} {1}", s, (m.WParam.ToInt32() == (int)DBT.DEVICEARRIVAL) ? "plugged" : "unplugged" ));
                            RefreshPorts();
                            break;
                        }
                }
            }
            // Always passed on to the base form, whether or not the message was handled here, so
            // normal window processing continues.
            base.WndProc(ref m);
        }
        #endregion

        /// <summary>
        /// No channel is probed here, so the combos stay empty until RefreshPorts is called.
        /// </summary>
        public ChannelSelector(AppSettings s)
        {
            InitializeComponent();
            this.Icon = ControlUtils.GuiIcon();
            Settings = s;

            // The embedded logo is the default; it is replaced only when a project logo is
            // configured and loads to a non-null bitmap.
            Bitmap img = Norlania.Properties.Resources.Norlania_160x160;
            if (!String.IsNullOrEmpty(Settings.ProjectAboutLogoFile))
            {
                // The logo path is relative to the project's start path, and the crypted flag is
                // passed on to the loader.
                Bitmap pic = ControlUtils.LoadProjectImage(
                    System.IO.Path.Combine(Settings.StartPath, Settings.ProjectAboutLogoFile), Settings.ProjectAboutLogoFileCrypted);
                if (pic != null)
                    img = pic;
            }
            // Only an image larger than the box in either dimension is scaled; for example a
            // 160x160 image in a 427x250 box is centered at its own size.
            if (img.Width > LogoBox.Width || img.Height > LogoBox.Height)
                LogoBox.SizeMode = PictureBoxSizeMode.Zoom;
            else
                LogoBox.SizeMode = PictureBoxSizeMode.CenterImage;
            LogoBox.Image = img;
            string ver = string.Format(" - v{0}", typeof(Norlania.Com.ComV3).Assembly.GetName().Version);
            this.Text = Settings.ProjectWinTitle + ver;

            LOG.Info("Opening channel selector");


            // Adapt window to only visible and enabled channels
            SerialRadio.Visible = s.SerialEnable;
            PortLabel.Visible = s.SerialEnable;
            PortCombo.Visible = s.SerialEnable;
            UsbRadio.Visible = s.UsbEnable;
            UsbDevCombo.Visible = s.UsbEnable;
            UdpRadio.Visible = s.UdpEnable;
            UdpLabel.Visible = s.UdpEnable;
            UdpAddressBox.Visible = s.UdpEnable;
            CanRadio.Visible = s.FdCanEnable;
            // The node ID box appears only when CAN is enabled and the project asks for a node ID;
            // otherwise GetParams sends 0.
            NodeIdLabel.Visible = (s.FdCanEnable && s.FdCanAskForNodeId);
            NodeIdTB.Visible = (s.FdCanEnable && s.FdCanAskForNodeId);
        }

        /// <summary>
        /// Can run many times, from the caller and from WndProc; every list is rebuilt, and it
        /// throws when the project defines no language.
        /// </summary>
        public void RefreshPorts()
        {
            // Never returns null, so the par != null checks below always pass; an empty registry
            // just yields default Params with medium Offline and language 0.
            Params par = GetParamsFromRegistry();
            // A disabled channel keeps its flag false, because its Init method is never called.
            bool SerialActive = false;
            bool UsbActive = false;
            bool UdpActive = false;
            bool FdCanActive = false;
            if (Settings.SerialEnable)
                SerialActive = InitComPorts(par);
            if (Settings.UsbEnable)
                UsbActive = InitUsbPorts(par);
            if (Settings.UdpEnable)
                UdpActive = InitUdpPorts(par);
            if (Settings.FdCanEnable)
                FdCanActive = InitCanPorts(par);
            if (par != null)
            {
                // The saved medium is restored only when that channel is usable now; a saved USB
                // choice with no device plugged in selects nothing here.
                if (par.SelectedMedium == Params.Medium.Serial && SerialActive)
                    SerialRadio.Checked = true;
                else if (par.SelectedMedium == Params.Medium.Usb && UsbActive)
                    UsbRadio.Checked = true;
                else if (par.SelectedMedium == Params.Medium.Udp && UdpActive)
                    UdpRadio.Checked = true;
                else if (par.SelectedMedium == Params.Medium.FdCan && FdCanActive)
                    CanRadio.Checked = true;
            }

            // Clears a selection that a previous refresh made on a channel that has since
            // disappeared, for example an unplugged USB adapter.
            if (!SerialActive)
                SerialRadio.Checked = false;
            // UdpRadio is not cleared here, since InitUdpPorts reports UDP active whenever it is
            // enabled.
            if (!UsbActive)
                UsbRadio.Checked = false;
            if (!FdCanActive)
                CanRadio.Checked = false;

            // Fallback order when nothing is checked: serial, USB, UDP, CAN. UDP needs no detected
            // hardware, so it is picked whenever enabled.
            if(!SerialRadio.Checked && !UsbRadio.Checked && !UdpRadio.Checked && !CanRadio.Checked)
            {
                // Example: serial enabled with no port opening, USB with one device found, gives
                // the USB radio.
                if (Settings.SerialEnable && SerialActive)
                    SerialRadio.Checked = true;
                else if (Settings.UsbEnable && UsbActive)
                    UsbRadio.Checked = true;
                else if (Settings.UdpEnable)
                    UdpRadio.Checked = true;
                else if (Settings.FdCanEnable && FdCanActive)
                    CanRadio.Checked = true;
            }

            // Languages
            if (Settings.ProjectLanguages.Length < 1)
                throw new Exception("No language defined, stop");
            // The group is hidden but the list is still filled, so SelectedIndex 0 stays valid and
            // GetParams reports language 0.
            if (Settings.ProjectLanguages.Length == 1)
                LanguageGroup.Visible = false;
            LanguageSelBox.Items.Clear();
            // Items keep the order of ProjectLanguages, so the selected index is the language
            // index saved in Params.Language; item 1 reads "1 - " followed by the second name.
            for (int i = 0; i < Settings.ProjectLanguages.Length; i++)
                LanguageSelBox.Items.Add(string.Format("{0} - {1}", i, Settings.ProjectLanguages[i]));
            // A saved index past the end of the current language list falls back to the first
            // entry, e.g. index 3 with only two languages gives 0.
            if (par != null && par.Language < LanguageSelBox.Items.Count)
                LanguageSelBox.SelectedIndex = par.Language;
            else
                LanguageSelBox.SelectedIndex = 0;


            // UDP and CAN always report active when enabled, so the button gets focus even without
            // any detected hardware.
            if (SerialActive || UsbActive || FdCanActive || UdpActive)
            {
                // If any channel enabled, focus on CONNECT button
                OkButton.Select();
                // Select and Focus both target the button so that Enter, handled through
                // AcceptButton, connects at once.
                OkButton.Focus();
            }

            // Runs even when no radio changed, so the button state and warning match the refreshed
            // combos.
            ValidateForm();
        }

        /// <summary>
        /// CreateSubKey creates the shared key if it is missing; an absent value leaves the
        /// matching Params field at its default.
        /// </summary>
        Params GetParamsFromRegistry()
        {
            // One moniker per project (not per project version!)
            Params pars = new Params();

            RegistryKey AppMonikerKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegKey);

            object ob;

            // The moniker has to be built exactly as in RegisterLastSettings, or the CRC names a
            // different subkey and saved values are not found.
            string moniker = CreateAppMoniker();
            // The per-project subkey is named by the CRC of the moniker in eight hex digits; when
            // it does not exist yet, values fall back to those stored directly under the shared
            // key.
            RegistryKey MonoWithPath = AppMonikerKey.OpenSubKey(string.Format("[{0:X8}]", CreateAppMonikerCrc(moniker)));
            // OpenSubKey only opens, so reading never creates a per-project subkey.
            if (MonoWithPath != null)
                AppMonikerKey = MonoWithPath;

            ob = AppMonikerKey.GetValue("LastLanguage");
            // The stored values are DWords, which read back as int, so these casts hold only while
            // RegisterLastSettings writes them with the same kinds.
            if(ob != null)
                pars.Language = (int)ob;

            // The stored int is cast to the enum without a range check; a number with no member,
            // such as 4, matches no branch in RefreshPorts, so the fallback order decides.
            ob = AppMonikerKey.GetValue("LastMedium");
            if (ob != null)
                pars.SelectedMedium = (Params.Medium)ob;

            // Stored uppercased by RegisterLastSettings, which matters for the case-sensitive
            // match in InitComPorts.
            ob = AppMonikerKey.GetValue("LastComPort");
            if (ob != null)
                pars.ComPort = (string)ob;

            ob = AppMonikerKey.GetValue("LastUsbLocation");
            if (ob != null)
                pars.UsbLocation = (string)ob;

            // IPAddress.Parse throws on text that is not an address, so a malformed stored value
            // makes RefreshPorts throw.
            ob = AppMonikerKey.GetValue("LastUdpAddress");
            if (ob != null)
                pars.UdpAddress = System.Net.IPAddress.Parse((string)ob);
            
            ob = AppMonikerKey.GetValue("LastNodeID");
            // NodeID is stored as a string, not a DWord, so it is parsed here; a value above 255
            // or non-numeric text throws.
            if (ob != null)
                pars.NodeID = byte.Parse((string)ob);
            return pars;
        }

        /// <summary>
        /// Each port is actually opened and closed; only ports that open without an exception are
        /// listed, so ports held by other programs are left out.
        /// </summary>
        private bool InitComPorts(Params par)
        {
            // Cleared on each call so ports that disappeared since the last refresh drop out of
            // the list.
            serial_names.Clear();
            bool SerialActive;
            if (SerialPort.GetPortNames().Length >= 1)
            {
                LOG.Info("Testing COM ports");
                string[] ports = SerialPort.GetPortNames();
                for (int i = 0; i < ports.Length; i++)
                {
                    try
                    {
                        // Runs on each port before the test open; an exception here also drops the
                        // port from the list.
                        Norlania.Com.SerialPortFixer.Execute(ports[i]);
                        Norlania.Com.SafeSerialPort s = new Norlania.Com.SafeSerialPort(ports[i]);
                        // A successful open and close is the only test of availability; the port
                        // is not kept open.
                        s.Open();
                        s.Close();
                        serial_names.Add(ports[i]);
                    }
                    catch (Exception ex)
                    {
                        LOG.Add(LOG.Level.D0_ALWAYS, LOG.Kind.WARNING,
                        string.Format("Unable to open {0} ({1})", ports[i], ex.Message));
                    }
                }
            }
            if (serial_names.Count >= 1)
            {
                SerialActive = true;
                PortCombo.Items.Clear();
                // Builds a space-separated list for the log, such as "COM1 COM3 ".
                string str = "";
                for (int i = 0; i < serial_names.Count; i++)
                {
                    PortCombo.Items.Add(serial_names[i]);
                    str += serial_names[i] + " ";
                }
                LOG.Info(string.Format("Detected COM ports: {0}", str.ToString()));
                // With a single port the combo is locked, since there is nothing to choose.
                if (serial_names.Count == 1)
                {
                    PortCombo.Enabled = false;
                    // Setting Text on a drop-down-list combo selects the matching item, so the
                    // only port becomes the selection.
                    PortCombo.Text = (string)PortCombo.Items[0];
                }
                else
                {
                    PortCombo.Enabled = true;
                    // The first port is the default until the saved one is found among the
                    // detected ports.
                    PortCombo.Text = (string)PortCombo.Items[0];
                    if (par != null)
                    {
                        // Try to select para.ComPort if in the list
                        for (int i = 0; i < serial_names.Count; i++)
                        {
                            // The match is case-sensitive against the uppercased stored name; a
                            // port reported as "com3" would not match "COM3", and the first port
                            // would stay selected.
                            if (serial_names[i] == par.ComPort)
                            {
                                PortCombo.Text = par.ComPort;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                LOG.Info(string.Format("No COM ports detected"));
                SerialActive = false;
                PortLabel.Enabled = false;
                PortCombo.Enabled = false;
            }
            // A disabled radio cannot be picked, so Serial is only selectable when at least one
            // port opened.
            SerialRadio.Enabled = SerialActive;
            return SerialActive;
        }

        /// <summary>
        /// Nothing is probed for UDP; it is active whenever enabled, and the box keeps its text
        /// unless a saved address exists.
        /// </summary>
        private bool InitUdpPorts(Params par)
        {
            if (!Settings.UdpEnable)
                return false;
            if(par != null && par.UdpAddress != null )
                UdpAddressBox.Text = par.UdpAddress.ToString();
            return true;
        }

        /// <summary>
        /// CAN is also not probed; it is active whenever enabled, and the node ID box is refilled
        /// on every refresh.
        /// </summary>
        bool InitCanPorts(Params par)
        {
            if (!Settings.FdCanEnable)
                return false;
            // Default node ID used without a saved value or with one out of range; for example a
            // saved 200 gives 1.
            byte nodeId = 1;
            if(par != null)
            {
                // Only node IDs 0..126 are accepted, matching the check in ValidateForm; anything
                // else resets to 1.
                if (par.NodeID >= 0 && par.NodeID < 127)
                    nodeId = par.NodeID;
            }
            // Setting the text raises NodeIdTb_TextChanged; the box has no focus then, so only
            // ValidateForm runs.
            NodeIdTB.Text = nodeId.ToString();
            return true;
        }

        private bool InitUsbPorts(Params par)
        {
            if (!Settings.UsbEnable)
                return false;
            LOG.Info("Testing USB ports");
            // Only devices matching the configured VID and PID are listed, and the list is
            // replaced, not added to.
            UsbDevList = Com.MsgUsbChannel.ActiveDevices(Settings.UsbVid, Settings.UsbPid);
            bool UsbActive;
            int lastdevindex = -1;
            UsbDevCombo.Items.Clear();
            for (int i = 0; i < UsbDevList.Count; i++)
            {
                // The location string is both the combo text and the value saved as
                // LastUsbLocation, and it identifies the device across runs.
                string devStr = Norlania.Com.MsgUsbChannel.DeviceLocation(UsbDevList[i]);
                UsbDevCombo.Items.Add(devStr);
                LOG.Add(LOG.Level.D2_MIDDBG, LOG.Kind.INFO, "Found Usb device: " + devStr);
                if (par != null && par.UsbLocation != null)
                {
                    // The loop does not stop at a match, so if two devices report the same
                    // location the later one is selected.
                    if (par.UsbLocation == devStr)
                        lastdevindex = i;
                }
            }
            LOG.Info(string.Format("Detected {0} usb ports", UsbDevList.Count));
            if (UsbDevList.Count > 0)
            {
                // UsbRadio and the combo are enabled again here, since an earlier refresh with no
                // device disabled them.
                UsbRadio.Enabled = true;
                UsbDevCombo.Enabled = true;
                // When the saved location is no longer present, the first detected device is
                // selected.
                if (lastdevindex < 0)
                    UsbDevCombo.SelectedIndex = 0;
                else
                    UsbDevCombo.SelectedIndex = lastdevindex;
                UsbActive = true;
            }
            else
            {
                // With no device the radio is disabled, so the user cannot pick USB until a rescan
                // finds one.
                UsbRadio.Enabled = false;
                UsbDevCombo.Enabled = false;
                UsbActive = false;
            }
            return UsbActive;
        }

        /// <summary>
        /// Built from title, working directory, settings file and target binaries, so the same
        /// project run from another folder or with other targets gets its own registry subkey.
        /// </summary>
        private string CreateAppMoniker()
        {
            // Create univoque string
            string LwTitle = "Prj:" + Settings.ProjectWinTitle;
            // The current directory is used, not StartPath, so starting the same project from
            // another working folder gives another moniker; for one target the text reads
            // "Prj:XEnv:D:\WorkApp:s.ini T0:a.bin".
            LwTitle += "Env:" + Environment.CurrentDirectory;
            LwTitle += "App:" + Settings.Filename;
            for(int i=0; i<Settings.Targets.Length; i++)
                LwTitle += string.Format(" T{0}:{1}", i, Settings.Targets[i].BinaryFileName);
            return LwTitle;
        }

        /// <summary>
        /// The returned CRC becomes the subkey name as eight uppercase hex digits in brackets; for
        /// example 0x1A2B3C4D gives "[1A2B3C4D]".
        /// </summary>
        private uint CreateAppMonikerCrc(string moniker)
        {
            // Non-ASCII characters in paths or titles become '?', so monikers differing only in
            // those characters share a CRC.
            byte[] chr = System.Text.Encoding.ASCII.GetBytes(moniker);
            return Com.MsgBaseChannel.CalculateCrc32(chr, (uint)chr.Length);
        }

        /// <summary>
        /// Writes the choice twice: to the shared key, used as fallback by any project, and to the
        /// per-moniker subkey, which GetParamsFromRegistry prefers.
        /// </summary>
        public void RegisterLastSettings(Params par)
        {
            // The caller passes the Params returned by GetParams; the shared key is created if it
            // is missing.
            RegistryKey AppMonikerKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegKey);

            string moniker = CreateAppMoniker();

            // Write moniker and update registry
            RegistryKey RkMoniker;
            {
                // Unlike the read path, CreateSubKey creates the per-project subkey, so the first
                // save of a project makes it.
                RegistryKey MonoWithPath = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    string.Format("{0}\\[{1:X8}]", RegKey, CreateAppMonikerCrc(moniker)));
                // The full moniker text is stored beside its CRC so the subkey can be traced back
                // to a project.
                MonoWithPath.SetValue("Str", moniker);
                RkMoniker = MonoWithPath;
            }

            {
                // GLOBAL Dword "LastLanguage"
                AppMonikerKey.SetValue("LastLanguage", (uint)par.Language,
                    Microsoft.Win32.RegistryValueKind.DWord);
                // Only the value for the selected medium is written; the others keep their earlier
                // content, so switching media does not erase previous choices.
                AppMonikerKey.SetValue("LastMedium", (uint)par.SelectedMedium,
                    Microsoft.Win32.RegistryValueKind.DWord);
                // Offline matches no case, so only the language and medium are stored for it.
                switch (par.SelectedMedium)
                {
                    case Params.Medium.Serial:
                        // Serial and UDP entries dereference ComPort and UdpAddress, so a Params
                        // with the matching field null throws here.
                        AppMonikerKey.SetValue("LastComPort", par.ComPort.ToUpper(),
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                    case Params.Medium.Usb:
                        // RegistryKey.SetValue throws on a null value, so a USB Params needs
                        // UsbLocation set.
                        AppMonikerKey.SetValue("LastUsbLocation", par.UsbLocation,
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                    case Params.Medium.Udp:
                        AppMonikerKey.SetValue("LastUdpAddress", par.UdpAddress.ToString(),
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                    case Params.Medium.FdCan:
                        // The node ID is saved as text, which GetParamsFromRegistry reads back
                        // with byte.Parse.
                        AppMonikerKey.SetValue("LastNodeID", par.NodeID.ToString(),
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                }
            }

            {
                // LOCAL per moniker
                RkMoniker.SetValue("LastLanguage", (uint)par.Language,
                    Microsoft.Win32.RegistryValueKind.DWord);
                RkMoniker.SetValue("LastMedium", (uint)par.SelectedMedium,
                    Microsoft.Win32.RegistryValueKind.DWord);
                // Same values as the shared block, so the per-project subkey reads back exactly
                // what was chosen.
                switch (par.SelectedMedium)
                {
                    case Params.Medium.Serial:
                        RkMoniker.SetValue("LastComPort", par.ComPort.ToUpper(),
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                    case Params.Medium.Usb:
                        RkMoniker.SetValue("LastUsbLocation", par.UsbLocation,
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                    case Params.Medium.Udp:
                        RkMoniker.SetValue("LastUdpAddress", par.UdpAddress.ToString(),
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                    case Params.Medium.FdCan:
                        RkMoniker.SetValue("LastNodeID", par.NodeID.ToString(),
                            Microsoft.Win32.RegistryValueKind.String);
                        break;
                }
            }
        }

        /// <summary>
        /// Offline start stores only the language, and only in the shared key; the medium and the
        /// per-project subkey are left as they were.
        /// </summary>
        public void RegisterLastSettings_NoConn(Params par)
        {
            // Only the shared key is touched; the per-project subkey, if any, still holds the
            // older language and is read in preference on the next run.
            RegistryKey AppMonikerKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegKey);

            // GLOBAL Dword "LastLanguage"
            if(par.Language >= 0)
            {
                AppMonikerKey.SetValue("LastLanguage", (uint)par.Language,
                    Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Fires on both check and uncheck; with a single port the combo stays locked either way.
        /// </summary>
        private void SerialRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (serial_names.Count == 1)
                PortCombo.Enabled = false;
            else
                PortCombo.Enabled = true;
            ValidateForm();
        }

        /// <summary>
        /// Without devices the combo stays disabled even when USB is checked.
        /// </summary>
        private void UsbRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (UsbDevList.Count < 1)
                UsbDevCombo.Enabled = false;
            else
                UsbDevCombo.Enabled = true;
            ValidateForm();
        }

        /// <summary>
        /// Checking UDP reparses the address box, so the connect button follows its current text.
        /// </summary>
        private void UdpRadio_CheckedChanged(object sender, EventArgs e)
        {
            ValidateForm();
        }

        private void CanRadio_CheckedChanged(object sender, EventArgs e)
        {
            ValidateForm();
        }

        /// <summary>
        /// Each keystroke reparses, so UdpAddress always reflects the latest text while UDP is
        /// checked.
        /// </summary>
        private void UdpAddressBox_TextChanged(object sender, EventArgs e)
        {
            ValidateForm();
        }

        private void NodeIdTb_TextChanged(object sender, EventArgs e)
        {
            // Editing the node ID selects the CAN option; a fill by InitCanPorts during a refresh,
            // while the box has no focus, leaves the selection alone.
            if (NodeIdTB.Focused)
                CanRadio.Checked = true;
            ValidateForm();
        }

        /// <summary>
        /// The radios share one container, so at most one is checked; the first checked one in this
        /// order decides the medium.
        /// </summary>
        public Params GetParams()
        {
            Params pTmp = new Params();
            if (SerialRadio.Checked)
            {
                pTmp.SelectedMedium = Params.Medium.Serial;
                // For a drop-down list the text is the selected port name, which
                // RegisterLastSettings uppercases when saving.
                pTmp.ComPort = PortCombo.Text;
            }
            else if (UsbRadio.Checked)
            {
                pTmp.SelectedMedium = Params.Medium.Usb;
                // The combo text is the DeviceLocation string, so it can be saved and matched on
                // the next run.
                pTmp.UsbLocation = UsbDevCombo.Text;
                int ii = UsbDevCombo.SelectedIndex;
                // Relies on the combo items being in the same order as UsbDevList, as InitUsbPorts
                // fills them together; a selected index of -1 would throw.
                pTmp.UsbReg = UsbDevList[ii];
            }
            else if (UdpRadio.Checked)
            {
                pTmp.SelectedMedium = Params.Medium.Udp;
                // This is the address parsed by the last ValidateForm call, not a fresh parse of
                // the text box.
                pTmp.UdpAddress = UdpAddress;
            }
            else if (CanRadio.Checked)
            {
                // When CAN is checked but disabled in settings, the medium stays Offline while
                // NodeID is still set.
                if(Settings.FdCanEnable)
                    pTmp.SelectedMedium = Params.Medium.FdCan;
                // When the node ID is not asked for, 0 is sent regardless of the text box.
                if (Settings.FdCanEnable && Settings.FdCanAskForNodeId)
                    pTmp.NodeID = NodeID;
                else
                    pTmp.NodeID = 0;
            }
            else
            {
                // Reached when no radio is checked, for example when no enabled channel was
                // usable.
                pTmp.SelectedMedium = Params.Medium.Offline;
            }
            // The language index is always taken, whichever medium was chosen.
            pTmp.Language = LanguageSelBox.SelectedIndex;
            return pTmp;
        }

        /// <summary>
        /// Besides enabling the connect button, this also parses the UDP address and node ID into
        /// the fields that GetParams reads, so it must run after every edit to those boxes.
        /// </summary>
        void ValidateForm()
        {
            // Starts false, so with no radio checked the connect button is disabled.
            bool PreconditionsFulfilled = false;
            if (SerialRadio.Checked)
                PreconditionsFulfilled = true;
            if (UsbRadio.Checked)
                PreconditionsFulfilled = true;
            if (UdpRadio.Checked)
            {
                // TryParse writes the field even on failure; it is nulled explicitly so GetParams
                // never returns a stale address.
                if (System.Net.IPAddress.TryParse(UdpAddressBox.Text, out UdpAddress))
                    PreconditionsFulfilled = true;
                else
                {
                    PreconditionsFulfilled = false;
                    UdpAddress = null;
                }
            }
            if (CanRadio.Checked)
            {
                // CAN is checked last and overrides any earlier result, although the radio buttons
                // normally allow only one checked.
                PreconditionsFulfilled = false;
                // byte.TryParse rejects anything outside 0..255 and the second check limits the
                // range to 0..126; for example "126" passes, while "127" and "300" both turn the
                // box red.
                if (byte.TryParse(NodeIdTB.Text, out NodeID)
                   && NodeID >= 0 && NodeID < 127)
                    PreconditionsFulfilled = true;
                if(PreconditionsFulfilled)
                    NodeIdTB.BackColor = SystemColors.Window;
                else
                    NodeIdTB.BackColor = System.Drawing.Color.Red;

            }
            // With OkButton disabled, AcceptButton does not fire, so Enter cannot connect with
            // invalid input.
            if (PreconditionsFulfilled)
                OkButton.Enabled = true;
            else
                OkButton.Enabled = false;

            // When both serial and USB lack devices, the USB message wins because it is written
            // last.
            if (Settings.SerialEnable)
                if (PortCombo.Items.Count < 1)
                    WarnLabel.Text = "No serial port detected";
            // The label text is set even when the warning stays hidden; only the visibility below
            // decides whether it shows.
            if (Settings.UsbEnable)
                if (UsbDevCombo.Items.Count < 1)
                    WarnLabel.Text = "No USB device detected";

            // The warning shows only when no enabled channel can be used; enabling UDP or CAN
            // always hides it.
            bool Warning = true;
            // Example: serial enabled with no ports and USB disabled leaves Warning true, showing
            // "No serial port detected".
            if (Settings.SerialEnable)
                if (PortCombo.Items.Count >= 1)
                    Warning = false;
            if (Settings.UsbEnable)
                if (UsbDevCombo.Items.Count >= 1)
                    Warning = false;
            if (Settings.FdCanEnable)
                Warning = false;
            if (Settings.UdpEnable)
                Warning = false;
            WarnImage.Visible = Warning;
            WarnLabel.Visible = Warning;
        }

        /// <summary>
        /// A plain data holder; which fields matter depends on SelectedMedium, and the others keep
        /// their defaults.
        /// </summary>
        public class Params
        {
            public Medium SelectedMedium;
            /// <summary>
            /// Used for Serial only; saved uppercased.
            /// </summary>
            public string ComPort;
            /// <summary>
            /// Index into the project's language list; -1 when no item is selected.
            /// </summary>
            public int Language;
            public string UsbLocation;
            /// <summary>
            /// Filled only by GetParams from UsbDevList; it is never read from the registry.
            /// </summary>
            public UsbRegistry UsbReg;
            public System.Net.IPAddress UdpAddress;
            /// <summary>
            /// Used for FdCan only; ValidateForm allows 0..126.
            /// </summary>
            public byte NodeID;
            /// <summary>
            /// Values are stored as DWords in the registry; 4 is unused, so renumbering would
            /// misread saved settings.
            /// </summary>
            public enum Medium
            {
                Offline = 0,
                Serial = 1,
                Usb = 2,
                Udp = 3,
                FdCan = 5
            }

            /// <summary>
            /// Gives short labels such as "SER:COM3", "USB:" plus the location, or "FDCAN:5".
            /// </summary>
            public override string ToString()
            {
                switch (SelectedMedium)
                {
                    case Medium.Offline: return "OFFLINE";
                    case Medium.Serial: return "SER:" + ComPort;
                    case Medium.Usb: return "USB:" + UsbLocation;
                    // Throws if a UDP Params has no address.
                    case Medium.Udp: return "UDP:" + UdpAddress.ToString();
                    case Medium.FdCan: return "FDCAN:" + NodeID.ToString();
                    // A medium number with no enum member, such as 4, throws here.
                    default:
                        throw new Exception(string.Format("Unknown medium {0}", SelectedMedium));
                }
            }

            /// <summary>
            /// Offline and any unknown medium never allow updates.
            /// </summary>
            public bool UpdateAllowed(AppSettings AppSet)
            {
                // Each channel has its own update permission in AppSettings.
                switch (SelectedMedium)
                {
                    case Medium.Serial: return AppSet.SerialAllowUpdate;
                    case Medium.Usb: return AppSet.UsbAllowUpdate;
                    case Medium.Udp: return AppSet.UdpAllowUpdate;
                    case Medium.FdCan: return AppSet.FdCanAllowUpdate;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// KeyPreview, set in InitializeComponent, lets the form see keys before the focused
        /// control does.
        /// </summary>
        private void ChannelSelector_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Handled through KeyPreview on the form, so Escape cancels even when a child
                // control has focus.
                this.DialogResult = DialogResult.Cancel;
                e.Handled = true;
                // Closing with Cancel lets the caller tell Escape apart from OK and Ignore.
                this.Close();
            }
        }

        #region Designer

        /// <summary>
        /// Container for designer-created components; disposed with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Has DialogResult OK and is the form's AcceptButton, so a click or Enter closes the
        /// dialog with OK; ValidateForm enables it.
        /// </summary>
        private Button OkButton;
        /// <summary>
        /// Has DialogResult Ignore, so the caller can tell an offline start from a connect or a
        /// cancel.
        /// </summary>
        private Button OfflineButt;
        private TableLayoutPanel OuterTable;
        private TableLayoutPanel tableLayoutPanel1;
        private RadioButton SerialRadio;
        /// <summary>
        /// Editing it while it has focus checks the CAN radio.
        /// </summary>
        private TextBox NodeIdTB;
        private Label PortLabel;
        private Label NodeIdLabel;
        private RadioButton CanRadio;
        private TextBox UdpAddressBox;
        /// <summary>
        /// A drop-down list, so only detected port names can be chosen.
        /// </summary>
        private ComboBox PortCombo;
        private RadioButton UsbRadio;
        private ComboBox UsbDevCombo;
        private RadioButton UdpRadio;
        private Label UdpLabel;
        private FlowLayoutPanel flowLayoutPanel1;
        private PictureBox pictureBox1;
        private Label label1;
        private FlowLayoutPanel flowLayoutPanel2;
        private PictureBox WarnImage;
        private Label WarnLabel;
        /// <summary>
        /// Hidden by RefreshPorts when the project has exactly one language.
        /// </summary>
        private FlowLayoutPanel LanguageGroup;
        private PictureBox pictureBox2;
        private Label label2;
        private ComboBox LanguageSelBox;
        private PictureBox LogoBox;

        /// <summary>
        /// Disposes the designer components before the base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: logo on top, the channel table with one row per medium, then the
        /// warning and language rows, and the two buttons at the bottom. All radios share
        /// tableLayoutPanel1, so checking one unchecks the others, and each radio, the UDP box and
        /// the node ID box are wired to handlers that end in ValidateForm.
        /// </summary>
        private void InitializeComponent()
        {
            this.OkButton = new Button();
            this.OfflineButt = new Button();
            this.OuterTable = new TableLayoutPanel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.SerialRadio = new RadioButton();
            this.NodeIdTB = new TextBox();
            this.PortLabel = new Label();
            this.NodeIdLabel = new Label();
            this.CanRadio = new RadioButton();
            this.UdpAddressBox = new TextBox();
            this.PortCombo = new ComboBox();
            this.UsbRadio = new RadioButton();
            this.UsbDevCombo = new ComboBox();
            this.UdpRadio = new RadioButton();
            this.UdpLabel = new Label();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.WarnImage = new PictureBox();
            this.WarnLabel = new Label();
            this.LanguageGroup = new FlowLayoutPanel();
            this.pictureBox2 = new PictureBox();
            this.label2 = new Label();
            this.LanguageSelBox = new ComboBox();
            this.LogoBox = new PictureBox();
            this.OuterTable.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.WarnImage)).BeginInit();
            this.LanguageGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
            this.SuspendLayout();
            //
            // OkButton
            //
            this.OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.OkButton.AutoSize = true;
            this.OkButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.OkButton.Image = Norlania.Properties.Resources.Refresh2;
            this.OkButton.Location = new Point(5, 580);
            this.OkButton.Margin = new Padding(5, 6, 5, 6);
            this.OkButton.Name = "OkButton";
            this.OkButton.Padding = new Padding(9);
            this.OkButton.Size = new Size(158, 56);
            this.OkButton.TabIndex = 9;
            this.OkButton.Text = "&CONNECT";
            this.OkButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.OkButton.UseVisualStyleBackColor = true;
            //
            // OfflineButt
            //
            this.OfflineButt.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.OfflineButt.AutoSize = true;
            this.OfflineButt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.OfflineButt.DialogResult = DialogResult.Ignore;
            this.OfflineButt.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.OfflineButt.Image = Norlania.Properties.Resources.Clear;
            this.OfflineButt.Location = new Point(263, 580);
            this.OfflineButt.Margin = new Padding(5, 6, 5, 6);
            this.OfflineButt.Name = "OfflineButt";
            this.OfflineButt.Padding = new Padding(9);
            this.OfflineButt.Size = new Size(159, 56);
            this.OfflineButt.TabIndex = 10;
            this.OfflineButt.Text = "Start &Offline";
            this.OfflineButt.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.OfflineButt.UseVisualStyleBackColor = true;
            //
            // OuterTable
            //
            this.OuterTable.ColumnCount = 2;
            this.OuterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.OuterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.OuterTable.Controls.Add(this.tableLayoutPanel1, 0, 1);
            this.OuterTable.Controls.Add(this.OkButton, 0, 2);
            this.OuterTable.Controls.Add(this.OfflineButt, 1, 2);
            this.OuterTable.Controls.Add(this.LogoBox, 0, 0);
            this.OuterTable.Dock = DockStyle.Fill;
            this.OuterTable.Location = new Point(0, 0);
            this.OuterTable.Margin = new Padding(4, 5, 4, 5);
            this.OuterTable.Name = "OuterTable";
            this.OuterTable.RowCount = 3;
            this.OuterTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 250F));
            this.OuterTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.OuterTable.RowStyles.Add(new RowStyle());
            this.OuterTable.Size = new Size(427, 642);
            this.OuterTable.TabIndex = 15;
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.ColumnCount = 3;
            this.OuterTable.SetColumnSpan(this.tableLayoutPanel1, 2);
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.SerialRadio, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.NodeIdTB, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.PortLabel, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.NodeIdLabel, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.CanRadio, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.UdpAddressBox, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.PortCombo, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.UsbRadio, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.UsbDevCombo, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.UdpRadio, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.UdpLabel, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.LanguageGroup, 0, 7);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 250);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(427, 324);
            this.tableLayoutPanel1.TabIndex = 17;
            //
            // SerialRadio
            //
            this.SerialRadio.Anchor = AnchorStyles.Left;
            this.SerialRadio.AutoSize = true;
            this.SerialRadio.Location = new Point(5, 54);
            this.SerialRadio.Margin = new Padding(5, 6, 5, 6);
            this.SerialRadio.Name = "SerialRadio";
            this.SerialRadio.Padding = new Padding(10, 6, 0, 6);
            this.SerialRadio.Size = new Size(77, 36);
            this.SerialRadio.TabIndex = 0;
            this.SerialRadio.TabStop = true;
            this.SerialRadio.Text = "&Serial";
            this.SerialRadio.UseVisualStyleBackColor = true;
            this.SerialRadio.CheckedChanged += new EventHandler(this.SerialRadio_CheckedChanged);
            //
            // NodeIdTB
            //
            this.NodeIdTB.Anchor = AnchorStyles.Left;
            this.NodeIdTB.Location = new Point(262, 202);
            this.NodeIdTB.Margin = new Padding(5, 6, 5, 6);
            this.NodeIdTB.Name = "NodeIdTB";
            this.NodeIdTB.Size = new Size(160, 27);
            this.NodeIdTB.TabIndex = 7;
            this.NodeIdTB.TextAlign = HorizontalAlignment.Center;
            this.NodeIdTB.TextChanged += new EventHandler(this.NodeIdTb_TextChanged);
            //
            // PortLabel
            //
            this.PortLabel.Anchor = AnchorStyles.Right;
            this.PortLabel.AutoSize = true;
            this.PortLabel.Location = new Point(180, 62);
            this.PortLabel.Margin = new Padding(5, 0, 5, 0);
            this.PortLabel.Name = "PortLabel";
            this.PortLabel.Size = new Size(72, 20);
            this.PortLabel.TabIndex = 4;
            this.PortLabel.Text = "COM Port";
            this.PortLabel.TextAlign = ContentAlignment.TopRight;
            //
            // NodeIdLabel
            //
            this.NodeIdLabel.Anchor = AnchorStyles.Right;
            this.NodeIdLabel.AutoSize = true;
            this.NodeIdLabel.Location = new Point(187, 206);
            this.NodeIdLabel.Margin = new Padding(5, 0, 5, 0);
            this.NodeIdLabel.Name = "NodeIdLabel";
            this.NodeIdLabel.Size = new Size(65, 20);
            this.NodeIdLabel.TabIndex = 4;
            this.NodeIdLabel.Text = "Node ID";
            this.NodeIdLabel.TextAlign = ContentAlignment.TopRight;
            //
            // CanRadio
            //
            this.CanRadio.Anchor = AnchorStyles.Left;
            this.CanRadio.AutoSize = true;
            this.CanRadio.Location = new Point(5, 198);
            this.CanRadio.Margin = new Padding(5, 6, 5, 6);
            this.CanRadio.Name = "CanRadio";
            this.CanRadio.Padding = new Padding(10, 6, 0, 6);
            this.CanRadio.Size = new Size(65, 36);
            this.CanRadio.TabIndex = 6;
            this.CanRadio.TabStop = true;
            this.CanRadio.Text = "C&an";
            this.CanRadio.UseVisualStyleBackColor = true;
            this.CanRadio.CheckedChanged += new EventHandler(this.CanRadio_CheckedChanged);
            //
            // UdpAddressBox
            //
            this.UdpAddressBox.Anchor = AnchorStyles.Left;
            this.UdpAddressBox.Location = new Point(262, 154);
            this.UdpAddressBox.Margin = new Padding(5, 6, 5, 6);
            this.UdpAddressBox.Name = "UdpAddressBox";
            this.UdpAddressBox.Size = new Size(160, 27);
            this.UdpAddressBox.TabIndex = 5;
            this.UdpAddressBox.TextChanged += new EventHandler(this.UdpAddressBox_TextChanged);
            //
            // PortCombo
            //
            this.PortCombo.Anchor = AnchorStyles.Left;
            this.PortCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.PortCombo.FormattingEnabled = true;
            this.PortCombo.Location = new Point(262, 58);
            this.PortCombo.Margin = new Padding(5, 6, 5, 6);
            this.PortCombo.Name = "PortCombo";
            this.PortCombo.Size = new Size(160, 28);
            this.PortCombo.TabIndex = 1;
            //
            // UsbRadio
            //
            this.UsbRadio.Anchor = AnchorStyles.Left;
            this.UsbRadio.AutoSize = true;
            this.UsbRadio.Location = new Point(5, 102);
            this.UsbRadio.Margin = new Padding(5, 6, 5, 6);
            this.UsbRadio.Name = "UsbRadio";
            this.UsbRadio.Padding = new Padding(10, 6, 0, 6);
            this.UsbRadio.Size = new Size(65, 36);
            this.UsbRadio.TabIndex = 2;
            this.UsbRadio.TabStop = true;
            this.UsbRadio.Text = "&Usb";
            this.UsbRadio.UseVisualStyleBackColor = true;
            this.UsbRadio.CheckedChanged += new EventHandler(this.UsbRadio_CheckedChanged);
            //
            // UsbDevCombo
            //
            this.UsbDevCombo.Anchor = AnchorStyles.Left;
            this.tableLayoutPanel1.SetColumnSpan(this.UsbDevCombo, 2);
            this.UsbDevCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.UsbDevCombo.FormattingEnabled = true;
            this.UsbDevCombo.Location = new Point(92, 106);
            this.UsbDevCombo.Margin = new Padding(5, 6, 5, 6);
            this.UsbDevCombo.Name = "UsbDevCombo";
            this.UsbDevCombo.Size = new Size(329, 28);
            this.UsbDevCombo.TabIndex = 3;
            //
            // UdpRadio
            //
            this.UdpRadio.Anchor = AnchorStyles.Left;
            this.UdpRadio.AutoSize = true;
            this.UdpRadio.Location = new Point(5, 150);
            this.UdpRadio.Margin = new Padding(5, 6, 5, 6);
            this.UdpRadio.Name = "UdpRadio";
            this.UdpRadio.Padding = new Padding(10, 6, 0, 6);
            this.UdpRadio.Size = new Size(68, 36);
            this.UdpRadio.TabIndex = 4;
            this.UdpRadio.TabStop = true;
            this.UdpRadio.Text = "U&dp";
            this.UdpRadio.UseVisualStyleBackColor = true;
            this.UdpRadio.CheckedChanged += new EventHandler(this.UdpRadio_CheckedChanged);
            //
            // UdpLabel
            //
            this.UdpLabel.Anchor = AnchorStyles.Right;
            this.UdpLabel.AutoSize = true;
            this.UdpLabel.Location = new Point(174, 158);
            this.UdpLabel.Margin = new Padding(5, 0, 5, 0);
            this.UdpLabel.Name = "UdpLabel";
            this.UdpLabel.Size = new Size(78, 20);
            this.UdpLabel.TabIndex = 14;
            this.UdpLabel.Text = "IP Address";
            this.UdpLabel.TextAlign = ContentAlignment.TopRight;
            //
            // flowLayoutPanel1
            //
            this.flowLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 3);
            this.flowLayoutPanel1.Controls.Add(this.pictureBox1);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Dock = DockStyle.Fill;
            this.flowLayoutPanel1.Location = new Point(0, 0);
            this.flowLayoutPanel1.Margin = new Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new Padding(0, 8, 0, 8);
            this.flowLayoutPanel1.Size = new Size(427, 48);
            this.flowLayoutPanel1.TabIndex = 15;
            //
            // pictureBox1
            //
            this.pictureBox1.Anchor = AnchorStyles.Left;
            this.pictureBox1.Image = Norlania.Properties.Resources.Network;
            this.pictureBox1.Location = new Point(13, 8);
            this.pictureBox1.Margin = new Padding(13, 0, 13, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(32, 32);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            //
            // label1
            //
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 13.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(58, 9);
            this.label1.Margin = new Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(225, 29);
            this.label1.TabIndex = 9;
            this.label1.Text = "Connection channel";
            //
            // flowLayoutPanel2
            //
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel2, 3);
            this.flowLayoutPanel2.Controls.Add(this.WarnImage);
            this.flowLayoutPanel2.Controls.Add(this.WarnLabel);
            this.flowLayoutPanel2.Dock = DockStyle.Fill;
            this.flowLayoutPanel2.Location = new Point(0, 240);
            this.flowLayoutPanel2.Margin = new Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new Size(427, 44);
            this.flowLayoutPanel2.TabIndex = 16;
            //
            // WarnImage
            //
            this.WarnImage.Anchor = AnchorStyles.Left;
            this.WarnImage.Image = Norlania.Properties.Resources.Warning;
            this.WarnImage.Location = new Point(13, 0);
            this.WarnImage.Margin = new Padding(13, 0, 13, 0);
            this.WarnImage.Name = "WarnImage";
            this.WarnImage.Padding = new Padding(0, 6, 0, 6);
            this.WarnImage.Size = new Size(32, 44);
            this.WarnImage.SizeMode = PictureBoxSizeMode.AutoSize;
            this.WarnImage.TabIndex = 13;
            this.WarnImage.TabStop = false;
            this.WarnImage.Visible = false;
            //
            // WarnLabel
            //
            this.WarnLabel.Anchor = AnchorStyles.Left;
            this.WarnLabel.AutoSize = true;
            this.WarnLabel.Font = new Font("Microsoft Sans Serif", 10.2F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.WarnLabel.ForeColor = Color.Red;
            this.WarnLabel.Location = new Point(58, 6);
            this.WarnLabel.Margin = new Padding(0);
            this.WarnLabel.Name = "WarnLabel";
            this.WarnLabel.Padding = new Padding(0, 6, 0, 6);
            this.WarnLabel.Size = new Size(115, 32);
            this.WarnLabel.TabIndex = 9;
            this.WarnLabel.Text = "Warning text";
            this.WarnLabel.Visible = false;
            //
            // LanguageGroup
            //
            this.LanguageGroup.AutoSize = true;
            this.LanguageGroup.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this.LanguageGroup, 3);
            this.LanguageGroup.Controls.Add(this.pictureBox2);
            this.LanguageGroup.Controls.Add(this.label2);
            this.LanguageGroup.Controls.Add(this.LanguageSelBox);
            this.LanguageGroup.Dock = DockStyle.Bottom;
            this.LanguageGroup.Location = new Point(0, 284);
            this.LanguageGroup.Margin = new Padding(0);
            this.LanguageGroup.Name = "LanguageGroup";
            this.LanguageGroup.Size = new Size(427, 40);
            this.LanguageGroup.TabIndex = 17;
            //
            // pictureBox2
            //
            this.pictureBox2.Anchor = AnchorStyles.Left;
            this.pictureBox2.Image = Norlania.Properties.Resources.Flag;
            this.pictureBox2.Location = new Point(8, 4);
            this.pictureBox2.Margin = new Padding(8, 0, 8, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(32, 32);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 12;
            this.pictureBox2.TabStop = false;
            //
            // label2
            //
            this.label2.Anchor = AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(53, 10);
            this.label2.Margin = new Padding(5, 0, 5, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(74, 20);
            this.label2.TabIndex = 10;
            this.label2.Text = "Language";
            this.label2.TextAlign = ContentAlignment.TopRight;
            //
            // LanguageSelBox
            //
            this.LanguageSelBox.Anchor = AnchorStyles.Left;
            this.LanguageSelBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.LanguageSelBox.FormattingEnabled = true;
            this.LanguageSelBox.Location = new Point(137, 6);
            this.LanguageSelBox.Margin = new Padding(5, 6, 5, 6);
            this.LanguageSelBox.Name = "LanguageSelBox";
            this.LanguageSelBox.Size = new Size(284, 28);
            this.LanguageSelBox.TabIndex = 8;
            //
            // LogoBox
            //
            this.LogoBox.BackColor = Color.White;
            this.OuterTable.SetColumnSpan(this.LogoBox, 2);
            this.LogoBox.Dock = DockStyle.Fill;
            this.LogoBox.Image = Norlania.Properties.Resources.Norlania_160x160;
            this.LogoBox.Location = new Point(0, 0);
            this.LogoBox.Margin = new Padding(0);
            this.LogoBox.Name = "LogoBox";
            this.LogoBox.Size = new Size(427, 250);
            this.LogoBox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.LogoBox.TabIndex = 12;
            this.LogoBox.TabStop = false;
            //
            // ChannelSelector
            //
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(427, 642);
            this.Controls.Add(this.OuterTable);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new Padding(5, 6, 5, 6);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChannelSelector";
            this.StartPosition = FormStartPosition.CenterParent;
            this.KeyDown += new KeyEventHandler(this.ChannelSelector_KeyDown);
            this.OuterTable.ResumeLayout(false);
            this.OuterTable.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.WarnImage)).EndInit();
            this.LanguageGroup.ResumeLayout(false);
            this.LanguageGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
#pragma warning restore CA1416
#pragma warning restore SYSLIB0037 // Type or member is obsolete
