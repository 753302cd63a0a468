/*
 * Writes one parameter as a Param element with Number, Table, Value and Access attributes, which
 * the ParamData XElement constructor parses back. Value is written as hex with 8 digits for 32-bit
 * parameters and 4 otherwise, and Name is optional.
 */
namespace Norlania.Com
{
	public partial class ComV3
	{
		public partial class ParamData
		{
			/// <summary> Writes the Param element that the XElement constructor reads back </summary>
			public void WriteToXml(System.Xml.XmlWriter xw, ushort par_n, ParamDesc desc, bool save_name)
			{
				xw.WriteStartElement("Param");
				xw.WriteAttributeString("Number", par_n.ToString());
				xw.WriteAttributeString("Table", Table.ToString());
				xw.WriteAttributeString("Value", string.Format(Use32bit ? "0x{0:X8}" : "0x{0:X4}", Value));
				xw.WriteAttributeString("Access", Access.ToString());
				if (save_name && desc != null) xw.WriteAttributeString("Name", desc.Name);
				xw.WriteEndElement();
			}
		}
	}
}
