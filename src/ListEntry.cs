using System;
using System.Collections.Generic;

// Standardized lists (technical tables).
// Lists are described by a dedicated xml file describing values, value labels and
// record formats, ex:
// <ListDescription ListInfos="List_Rdef, ShortDesc, Desc">
//	 <RecordFormatList>
//	   <RecordFormat FormatId="R0"> 
//       <DataType Name="List_Rdef" UType="ListValue" HexSize="7" />
//       </RecordFormat>
//	   <RecordFormat FormatId="R1">
//       <DataType Name="List_Rdef" UType="ListValue" HexSize="7" />
//       <DataType Name="Woffset"   UType="i5" />
//       <DataType Name="DataType"  UType="ListValue+R0" HexSize="7" />
//       <DataType Name="Value"     UType="DataValue" HexSize="7" />
//     </RecordFormat>
//   </RecordFormatList>
//   <EntryList>
//     <Entry FormatId="R0" KeyValue=".."><ShortDesc/><Desc/></Entry>
//     <Entry FormatId="R1" KeyValue=".."><ShortDesc/><Desc/></Entry>
//   </EntryList>
// </ListDescription>

public class ListEntry
{
    public object                 Value;       // list entry code
    public List<BufferDataFormat> FmtList;     // list record format
    public string                 ShortDesc;
    public string                 Desc;
    public byte[]                 Data;        // binary entry data

    /// <summary>
    /// Compares names exactly and case-sensitively; returns false on an empty format list.
    /// </summary>
    public bool ContainsFormatByName(string name)
    {
        for (int i = 0; i < FmtList.Count; i++)
        {
            if (FmtList[i].Name == name)
                return true;
        }
        return false;
    }

    public BufferDataFormat FindFormatByName(string name)
    {
        for (int i = 0; i < FmtList.Count; i++)
        {
            if (FmtList[i].Name == name)
                return FmtList[i];
        }
        // Unlike ContainsFormatByName, a missing name throws instead of returning a result.
        throw new Exception("Cannot find format " + name);
    }

    /// <summary>
    /// Returns the bit offset of the named field as the sum of the sizes of all fields before it;
    /// e.g. sizes 8 and 5 before it give 13.
    /// </summary>
    public uint FieldBitOffset(string name)
    {
        uint ofs = 0;
        for (int i = 0; i < FmtList.Count; i++)
        {
            if (FmtList[i].Name == name)
                return ofs;
            ofs += FmtList[i].BitSize();
        }
        // Throws when the name is absent, so an offset of 0 always means the first field.
        throw new Exception("Cannot find format " + name);
    }

    /// <summary>
    /// Builds an entry with empty descriptions and an empty format list, so any name lookup on it
    /// fails or throws.
    /// </summary>
    public static ListEntry CreateWithNoDesc(object code, byte[] data)
    {
        return new ListEntry
        {
            Desc = "",
            ShortDesc = "",
            Value = code,
            Data = data,
            FmtList = new List<BufferDataFormat>()
        };
    }
}
