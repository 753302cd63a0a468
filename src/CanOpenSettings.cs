/*
 * Loads viewer settings for the CAN bus, CiA 402 profiles, the serial CoA link and CANopen display
 * from an INI file next to the application, and can write them back. The constructor parses the
 * file once and ReadIni copies each recognised key into a public field, keeping the field's
 * default when the key is absent. Every key read is also recorded with its final value in
 * setting_values, which ToString dumps. Save rebuilds the whole file from the current fields, so
 * edits made to the fields after loading end up on disk.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

public class CanOpenSettings
{
	/// <summary>
	/// Null when the INI file was not found; ReadIni must not run in that case.
	/// </summary>
	readonly IniFile Ini;
	public readonly string Filename;
	public readonly string StartPath;

    // Ini file 'Canbus' section
    public UInt32 CanbusBitrate = 500;
    public byte   CanbusNodeID = 1;

    // Ini file 'Cia402' section
    public Boolean Cia402EnProfilePosition = true;
    public Boolean Cia402EnProfileVelocity = true;
    public Boolean Cia402EnProfileTorque = true;
    public Boolean Cia402EnHoming = true;

    // Ini file 'CanOpen' section
    public CanOpenLoggerMedium CanOpenMedium = CanOpenLoggerMedium.Canbus;
    public DisplayMode CanOpenDisplayMode;
    public Boolean CanOpenEnCia402;

    // Ini file 'Coa'section
    public byte   CoaChannel = 18;
    public UInt16 CoaNetAddress = 61166;
    public string CoaComPort = "COM1";
    public UInt32 CoaBaudrate = 9600;
	public SerialSettings CoaConfig = new SerialSettings ("8-N-1");

	/// <summary>
	/// Keyed by "Section\\Name" in reading order; Add throws on a duplicate key, so ReadIni can run
	/// at most once per instance.
	/// </summary>
	Dictionary<string, object> setting_values = new Dictionary<string,object> ();

	public CanOpenSettings (string appfile)
    {
		StartPath = Path.GetDirectoryName (appfile);
		Filename = Path.Combine (StartPath, "CanOpenViewer.ini");

		// A missing file is not an error: a warning is logged, Ini stays null and every field
		// keeps its default, so ToString returns an empty string.
		if (File.Exists (Filename)) {
			try {
				Ini = new IniFile (Filename);
			} catch (Exception e) {
				// Parse failures are rethrown with the file path prepended so the user can tell
				// which file is broken.
				throw new Exception ("Error parsing '" + Filename + "': " + e.Message);
			}
		} else {
			LOG.Add (LOG.Level.D0_ALWAYS, LOG.Kind.WARNING, string.Format ("Cannot find '{0}', using defaults", Filename));
			return;
		}

		ReadIni ();
	}

	/// <summary>
	/// Fields are re-read from the shared INI data rather than copied from src, so changes made to
	/// src's fields after loading are not carried over.
	/// </summary>
	public CanOpenSettings (CanOpenSettings src)
    {
		StartPath = src.StartPath;
		Filename = src.Filename;

		// we can reuse the Ini data, no need to parse it again
		Ini = src.Ini;

		if (Ini != null) ReadIni ();
	}

	void ReadIni ()
    {
		// Tracks the key being processed so the catch block below can name the key that failed to
		// parse.
		String key = "";

		try {
			// Process Canbus section
			key = "Canbus\\Bitrate";
			if (Ini.Contains (key)) {
				CanbusBitrate = UInt16.Parse (Ini.Value (key));
			}
			setting_values.Add (key, CanbusBitrate);

			key = "Canbus\\NodeID";
			if (Ini.Contains (key)) {
				CanbusNodeID = byte.Parse (Ini.Value (key));
			}
			setting_values.Add (key, CanbusNodeID);

			// Process Cia402 section
			key = "Cia402\\EnProfilePosition";
			if (Ini.Contains (key)) {
				// Flags are stored as numbers; any value from 1 to 255 counts as true, and text
				// such as "true" or a value above 255 throws.
				Cia402EnProfilePosition = (byte.Parse (Ini.Value (key)) > 0);
			}
			setting_values.Add (key, Cia402EnProfilePosition);

			key = "Cia402\\EnProfileVelocity";
			if (Ini.Contains (key)) {
				Cia402EnProfileVelocity = (byte.Parse (Ini.Value (key)) > 0);
			}
			setting_values.Add (key, Cia402EnProfileVelocity);

			key = "Cia402\\EnProfileTorque";
			if (Ini.Contains (key)) {
				Cia402EnProfileTorque = (byte.Parse (Ini.Value (key)) > 0);
			}
			setting_values.Add (key, Cia402EnProfileTorque);

			key = "Cia402\\EnHoming";
			if (Ini.Contains (key)) {
				Cia402EnHoming = (byte.Parse (Ini.Value (key)) > 0);
			}
			setting_values.Add (key, Cia402EnHoming);

            // Process CoA section
			key = "Coa\\Channel";
			if (Ini.Contains (key)) {
				// Lowercasing makes the hex prefix case-insensitive: "0x12" and "0X12" both give
				// 18, while "18" is read as decimal.
				string s = Ini.Value (key).ToLower ();
				if (s.StartsWith ("0x")) 
					CoaChannel = byte.Parse (s.Substring (2), NumberStyles.HexNumber);
				else
					CoaChannel = byte.Parse (s);
			}
			setting_values.Add (key, CoaChannel);

			key = "Coa\\NetAddress";
			if (Ini.Contains (key)) {
				string s = Ini.Value (key).ToLower ();
				if (s.StartsWith ("0x")) 
					CoaNetAddress = UInt16.Parse (s.Substring (2), NumberStyles.HexNumber);
				else
					CoaNetAddress = UInt16.Parse (s);
			}
			setting_values.Add (key, CoaNetAddress);

			key = "Coa\\ComPort";
			if (Ini.Contains (key)) {
				string s = Ini.Value (key).ToUpper ();
				// A device path (/dev/ttyUSB0 under Mono) keeps its case.
				if (s.StartsWith ("/")) s = Ini.Value (key);
				CoaComPort = s; 
			}
			setting_values.Add (key, CoaComPort);

			key = "Coa\\Baudrate";
			if (Ini.Contains (key)) {
				string s = Ini.Value (key).ToLower ();
				CoaBaudrate = UInt32.Parse (s);
			}
			setting_values.Add (key, CoaBaudrate);

			key = "Coa\\Config";
			if (Ini.Contains (key)) {
				CoaConfig = new SerialSettings (Ini.Value (key));
			}
			setting_values.Add (key, CoaConfig);

            // Process CanOpen section
			key = "CanOpen\\Medium";
			if (Ini.Contains (key)) {
				string s = Ini.Value (key);
				// An unrecognised medium string is ignored and leaves the previous value.
				if (s.ToLower () == "canbus") CanOpenMedium = CanOpenLoggerMedium.Canbus;
				if (s.ToLower () == "coa") CanOpenMedium = CanOpenLoggerMedium.Coa;
			}
			setting_values.Add (key, CanOpenMedium);

			key = "CanOpen\\DisplayMode";
			if (Ini.Contains (key)) {
				string s = Ini.Value (key);
				if (s.ToLower () == "log") CanOpenDisplayMode = DisplayMode.Log;
				// "append" is an alias for Log and "overlap" an alias for Overlay; any other text
				// keeps the enum's default.
				if (s.ToLower () == "append") CanOpenDisplayMode = DisplayMode.Log;
				if (s.ToLower () == "overlay") CanOpenDisplayMode = DisplayMode.Overlay;
				if (s.ToLower () == "overlap") CanOpenDisplayMode = DisplayMode.Overlay;
			}
			setting_values.Add (key, CanOpenDisplayMode);

			key = "CanOpen\\EnCia402";
			if (Ini.Contains (key)) {
				CanOpenEnCia402 = (UInt32.Parse (Ini.Value (key)) > 0);
			}
			setting_values.Add (key, CanOpenEnCia402);
        }
		catch (Exception e) {
			// Wrapping loses the original exception type; only its message survives, prefixed with
			// the offending key.
			throw new Exception ("Key '" + key + "' malformed (" + e.Message +")");
		}
	}

	/// <summary>
	/// Writes every value to Filename in the form ReadIni reads back (flags as 1/0, the CoA
	/// channel and net address in hex).
	/// </summary>
	public void Save ()
	{
		StringBuilder sb = new StringBuilder ();
		// CRLF line endings and section order match what ReadIni expects; Ini and setting_values
		// are not updated by saving.
		sb.AppendFormat ("[Canbus]\r\nBitrate={0}\r\nNodeID={1}\r\n", CanbusBitrate, CanbusNodeID);
		sb.AppendFormat ("[Cia402]\r\nEnProfilePosition={0}\r\nEnProfileVelocity={1}\r\nEnProfileTorque={2}\r\nEnHoming={3}\r\n",
			Cia402EnProfilePosition ? 1 : 0, Cia402EnProfileVelocity ? 1 : 0, Cia402EnProfileTorque ? 1 : 0, Cia402EnHoming ? 1 : 0);
		sb.AppendFormat ("[Coa]\r\nChannel=0x{0:X2}\r\nNetAddress=0x{1:X4}\r\nComPort={2}\r\nBaudrate={3}\r\nConfig={4}\r\n",
			CoaChannel, CoaNetAddress, CoaComPort, CoaBaudrate, CoaConfig);
		sb.AppendFormat ("[CanOpen]\r\nMedium={0}\r\nDisplayMode={1}\r\nEnCia402={2}\r\n",
			CanOpenMedium == CanOpenLoggerMedium.Coa ? "coa" : "canbus", CanOpenDisplayMode == DisplayMode.Overlay ? "overlay" : "log", CanOpenEnCia402 ? 1 : 0);
		File.WriteAllText (Filename, sb.ToString ());
	}

	public override string ToString ()
    {
        StringBuilder sb = new StringBuilder ();
		// Unsigned 32-bit values print as 8-digit hex (a bitrate of 500 becomes 0x000001f4),
		// 16-bit ones as 4-digit hex, booleans as 1 or 0, and anything else, such as bytes and
		// enums, through its default string form.
		foreach (var item in setting_values) {
			if (item.Value is Array) {
				Array array = (Array)item.Value; 
				sb.AppendFormat ("\t{0} = ", item.Key);
				for (int i = 0; i < array.Length; i++) {
					var val = array.GetValue (i);
					if (val is uint) sb.AppendFormat ("0x{0:x8}", (uint)val);
					else if (val is ushort) sb.AppendFormat ("0x{0:x4}", (ushort)val);
					else if (val is Boolean) sb.AppendFormat ("{0}", ((Boolean)val == true) ? 1 : 0);
					else sb.Append (val);
					// A separator is added after every element except the last.
					if (i < (array.Length - 1)) sb.Append (", ");
				}
				sb.Append ("\r\n");
			} else {
				sb.AppendFormat ("\t{0} = ", item.Key);
				var val = item.Value;
				if (val is uint) sb.AppendFormat ("0x{0:x8}", (uint)val);
				else if (val is ushort) sb.AppendFormat ("0x{0:x4}", (ushort)val);
				else if (val is Boolean) sb.AppendFormat ("{0}", ((Boolean)val == true) ? 1 : 0);
				else sb.Append (val);
				sb.Append ("\r\n");
			}
		}
		return sb.ToString ();
    }
}
