/*
 * Defines a description of machine status, built mainly from an XML file: machine code texts,
 * alarm code texts, user level names, tracing status names and lists of data formats for status
 * and OEM buffers. LoadFromXml opens the file, either directly or through a decryptor, and checks
 * the root and the required sections before filling a new instance; any failure surfaces as one
 * XmlException naming the file. SaveToXml writes the code tables and user levels back, using the
 * per-slot user level attributes that the loader reads when no Count is present. ShowUserLevel
 * reports whether more than one user level has a name.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public class StatusDescription
{
	public Dictionary<UInt16, string> MachineCodes = new Dictionary<UInt16, string>();
	public Dictionary<UInt16, string> AlarmCodes = new Dictionary<UInt16, string>();
	/// <summary>
	/// Keyed like AlarmCodes; records whether each alarm code was written in hex in the source
	/// file.
	/// </summary>
	public Dictionary<ushort, bool> AlarmCodesHex = new Dictionary<UInt16, bool>();
	/// <summary>
	/// Default before loading: only level 0 is named, so ShowUserLevel returns false.
	/// </summary>
	public string[] UserLevelNames = new string[4] { "BASIC", "", "", "" };
	public string[] TracingStatusNames = new string[8] { "", "Tracing OFF", "ARMED", "WAIT FOR TRIGGER", "TRIGGERED", "DONE", "", "" };

	public List<BufferDataFormat> StatusDataDesc = new List<BufferDataFormat>();
	public List<BufferDataFormat> OemDataDesc = new List<BufferDataFormat>();

	public void SaveToXml(string file)
	{
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		// Character 9 is a tab, so nested elements are indented with tabs.
		settings.IndentChars = (char)9 + "";
		XmlWriter writer = XmlWriter.Create(file, settings);

		writer.WriteStartElement(this.ToString());

		writer.WriteStartElement("MachineCodes");
		writer.WriteAttributeString("Count", MachineCodes.Count.ToString());
		foreach (var mc in MachineCodes)
		{
			writer.WriteStartElement("MachineCode");
			writer.WriteAttributeString("Code", mc.Key.ToString());
			writer.WriteAttributeString("String", mc.Value.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		writer.WriteStartElement("AlarmCodes");
		writer.WriteAttributeString("Count", AlarmCodes.Count.ToString());
		foreach (var alarm in AlarmCodes)
		{
			writer.WriteStartElement("AlarmCode");
			writer.WriteAttributeString("Code", alarm.Key.ToString());
			writer.WriteAttributeString("String", alarm.Value.ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		writer.WriteStartElement("UserLevels");

		for (int i = 0; i < UserLevelNames.Length; i++)
		{
			// Each name becomes an attribute UL0, UL1, … on UserLevels, with no Count attribute,
			// so LoadFromXml reads it back through its UL-attribute branch.
			writer.WriteAttributeString("UL" + i.ToString(), UserLevelNames[i]);
		}
		writer.WriteEndElement();

		writer.WriteStartElement("StatusDataDescription");
		// Written empty; the loader requires this element to exist but reads no DataType children
		// from it here.
		writer.WriteEndElement();

		writer.WriteEndElement();
		writer.Close();
	}

	public static StatusDescription LoadFromXml(string file, ParamDescList pdl, bool encrypt)
	{
		StatusDescription statusDescription = new StatusDescription();
		IEnumerable<XElement> res;
		var stream = default(Stream);

		try
		{
			if (encrypt)
			{
				// A null result means the first decryptor could not read the file, so the second
				// one is tried.
				stream = Norlania.CrUA.Decrypt(file);
				if (stream == null)
				{
					stream = Norlania.CrUD.Decrypt(file);
				}
			}
			else
			{
				stream = File.Open(file, FileMode.Open, FileAccess.Read);
			}
			XElement root = XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
			// The root element name must equal this object's ToString text, the same name
			// SaveToXml writes.
			if (root.Name != statusDescription.ToString())
			{
				throw new XmlException("unable to find root node '" + statusDescription.ToString() + "'");
			}
			XElement xMachineCodes = root.Element("MachineCodes");
			if (xMachineCodes == null)
			{
				throw new XmlException("unable to find node 'MachineCodes'");
			}
			res = xMachineCodes.Elements("MachineCode");
			foreach (XElement machineCode in res)
			{
				UInt16 code = UInt16.Parse((string)machineCode.Attribute("Code"));
				// Dictionary.Add throws on a repeated code, which the catch below turns into a
				// malformed-xml error.
				statusDescription.MachineCodes.Add(code, (string)machineCode.Attribute("String"));
			}
			XElement xAlarmCodes = root.Element("AlarmCodes");
			if (xAlarmCodes == null)
			{
				throw new XmlException("unable to find node 'AlarmCodes'");
			}
			foreach (XElement alarmCode in xAlarmCodes.Elements("AlarmCode"))
			{
				string strCode = (string)alarmCode.Attribute("Code");
				UInt16 code;
				bool isHex;
				// Example: "0x1A" parses as hex to 26 with isHex true, while "26" gives the same
				// key with isHex false.
				if (strCode.ToLower().StartsWith("0x"))
				{
					code = UInt16.Parse(strCode.Substring(2), NumberStyles.HexNumber);
					isHex = true;
				}
				else
				{
					code = UInt16.Parse(strCode);
					isHex = false;
				}
				statusDescription.AlarmCodes.Add(code, (string)alarmCode.Attribute("String"));
				statusDescription.AlarmCodesHex.Add(code, isHex);
			}
			XElement xUserLevels = root.Element("UserLevels");
			if (xUserLevels == null)
			{
				throw new XmlException("unable to find node 'UserLevels'");
			}
			// With Count, names come from UserLevel child elements placed by Level; slots no
			// element fills stay null.
			if (xUserLevels.Attribute("Count") != null)
			{
				IEnumerable<XElement> ulres = xUserLevels.Elements("UserLevel");
				uint UserLevelsCount = UInt32.Parse((string)xUserLevels.Attribute("Count"));

				statusDescription.UserLevelNames = new string[UserLevelsCount];

				foreach (XElement userLevel in ulres)
				{
					string ulName = (string)userLevel.Attribute("Name");
					// Byte.Parse limits a level to 0–255, and the check below limits it further to
					// below Count.
					byte ulLevel = Byte.Parse((string)userLevel.Attribute("Level"));
					if (ulLevel >= UserLevelsCount)
					{
						throw new XmlException(string.Format("error on parsing userlevel {0}: level should be less than {1}", ulName, UserLevelsCount));
					}
					statusDescription.UserLevelNames[ulLevel] = ulName;
				}
			}
			else
			{
				// Without Count, exactly four attributes UL0 to UL3 are required, as SaveToXml
				// writes them.
				uint UserLevelsCount = 4;
				statusDescription.UserLevelNames = new string[UserLevelsCount];
				for (int i = 0; i < 4; i++)
				{
					string strCode = (string)xUserLevels.Attribute("UL" + i.ToString());
					if (strCode == null)
					{
						throw new XmlException("unable to find description for UL" + i.ToString());
					}
					statusDescription.UserLevelNames[i] = strCode;
				}
			}

			// Caps the level table below 255 entries, so valid indexes stay within the byte range
			// used when parsing levels.
			if (statusDescription.UserLevelNames.Length >= 255)
			{
				throw new System.Exception("Cannot handle more than 255 user levels");
			}

			XElement xStatusDataDescription = root.Element("StatusDataDescription");
			if (xStatusDataDescription == null)
			{
				throw new XmlException("unable to find node 'StatusDataDescription'");
			}
			foreach (XElement xStatusDataType in xStatusDataDescription.Elements("DataType"))
			{
				// Read moves the new reader onto the DataType element itself before
				// BufferDataFormat parses it.
				var r = xStatusDataType.CreateReader();
				r.Read();
				statusDescription.StatusDataDesc.Add(BufferDataFormat.CreateFromXml(r, pdl));
			}

			// Optional section: without it OemDataDesc stays empty.
			XElement xOemDataDescription = root.Element("OemDataDescription");
			if (xOemDataDescription != null)
			{
				foreach (XElement xOemDataType in xOemDataDescription.Elements("DataType"))
				{
					var r = xOemDataType.CreateReader();
					r.Read();
					statusDescription.OemDataDesc.Add(BufferDataFormat.CreateFromXml(r, pdl));
				}
			}
		}
		catch (Exception e) 
		{
			// Every error, including parse, duplicate-key and decrypt failures, is rethrown as
			// XmlException with the file name and the original message.
			throw new XmlException(String.Format("{0}: Malformed xml ({1})", file, e.Message));
		}
		finally
		{
			// The stream is null if opening failed, so only an opened stream is closed.
			if (stream != null)
			{
				stream.Close();
			}
		}
		return statusDescription;
	}
	
	public bool ShowUserLevel()
	{
		int count = 0;

		for (int i = 0; i < UserLevelNames.Length; i++)
		{
			// Null and empty names both count as unnamed levels.
			if (!string.IsNullOrEmpty(UserLevelNames[i]))
			{
				count++;
			}
		}

		// Example: {"BASIC", "", "", ""} gives a count of 1, so false; a second name gives true.
		return count > 1;
	}

}
