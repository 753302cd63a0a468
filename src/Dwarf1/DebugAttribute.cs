/*
 * Holds one DWARF1 attribute: its name, its form, and a value in one of three fields picked by the
 * form (Data for fixed-size numbers, BData for blocks, SData for strings). ToString renders it as
 * "name=value, " so that a debug entry can chain its attributes one after another.
 */
using System.Text;
namespace Dwarf1
{
    class DebugAttribute
    {
        /// <summary>
        /// It's the FMT_TYPE
        /// </summary>
        public ATTRIB_FORM Format;
        /// <summary>
        /// FMT_ID: the 'ID' value
        /// </summary>
        public ATTRIB_NAME Attrib;
        /// <summary>
        /// Type is FORMAT_XXXXX: AT_DATA valid.
        /// </summary>
        public ulong Data;
        /// <summary>
        /// Type is FORMAT_BLOCKX AT_DATA valid.
        /// </summary>
        public byte[] BData;
        /// <summary>
        /// Type is FORMAT_STRING AT_DATA valid.
        /// </summary>
        public string SData;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Any form not listed here adds nothing, so the method returns an empty string.
            switch (Format)
            {
                case ATTRIB_FORM.FORM_DATA2:
                    // The hex width sets only a minimum digit count; a wider value is not cut, so
                    // Data 0x1234 still prints as 0x1234.
                    sb.AppendFormat("{0}=0x{1:x2}, ", Attrib, Data);
                    break;
                case ATTRIB_FORM.FORM_ADDR:
                case ATTRIB_FORM.FORM_REF:
                case ATTRIB_FORM.FORM_DATA4:
                    sb.AppendFormat("{0}=0x{1:x4}, ", Attrib, Data);
                    break;
                case ATTRIB_FORM.FORM_DATA8:
                    sb.AppendFormat("{0}=0x{1:x8}, ", Attrib, Data);
                    break;
                case ATTRIB_FORM.FORM_STRING:
                    sb.AppendFormat("{0}={1}, ", Attrib, SData);
                    break;
                case ATTRIB_FORM.FORM_BLOCK2:
                case ATTRIB_FORM.FORM_BLOCK4:
                    sb.AppendFormat("{0}=", Attrib);
                    sb.Append("{");
                    // A comma goes between bytes but not after the last one, so {0x03,0x10} is
                    // printed and an empty block gives {}.
                    for (int j = 0; j < BData.Length; j++)
                    {
                        sb.AppendFormat("0x{0:x2}", BData[j]);
                        if (j < BData.Length - 1)
                        { sb.Append(","); }
                    }
                    sb.Append("}, ");
                    break;
            }
            return sb.ToString();
        }
    }
}
