/*
 * Builds an XML-serializable snapshot of every target in a network. For each target it copies the
 * release numbers, application identity and checksum, machine status, alarm code, user level and
 * the valid part of the raw status bytes. NetStatusData carries a save timestamp and the list of
 * per-target records.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Compression;
namespace Norlania
{
    public class NetStatusData
    {
        [System.Xml.Serialization.XmlAttribute]
        public string SaveTime;
        public List<TargetStatusData> Targets = new List<TargetStatusData>();
        public static NetStatusData CreateFromNetwork(Target.Network n)
        {
            var data = new NetStatusData();
            // Local time as two-digit year, month, day, a dash, then hour, minute, second.
            data.SaveTime = DateTime.Now.ToString("yyMMdd-HHmmss");
            foreach (var t in n.Targets)
            {
                var cd = new TargetStatusData();
                // A nonzero type on any target aborts the whole snapshot, so no partial list is
                // returned.
                if (t.StatusData.DataType != 0) throw new Exception("Status data type not valid");

                cd.Name = t.Name;
                cd.BtlVer = t.ConfData.BtlRel;
                cd.AplVer = t.ConfData.AplRel;
                cd.AplRepo = t.ConfData.AplRepo;
                cd.AplId = t.ConfData.Apl_ID;
                cd.AplCrc = t.ConfData.AplCrc;
                cd.Status = t.StatusData.MachineStatus;
                cd.Alarm = t.StatusData.AlarmCode;
                cd.UserLevel = t.StatusData.UserLevel;
                // Only the first DataLen bytes are kept; when DataLen is zero, RawStatusData stays
                // null and the XML serializer leaves the element out.
                if (t.StatusData.DataLen > 0)
                {
                    byte[] rawData = new byte[t.StatusData.DataLen];
                    Array.Copy(t.StatusData.Data, rawData, rawData.Length);
                    cd.RawStatusData = rawData;
                }
                data.Targets.Add(cd);
            }
            return data;
        }
    }

    public class TargetStatusData
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name;
        [System.Xml.Serialization.XmlAttribute]
        public UInt16 BtlVer;
        [System.Xml.Serialization.XmlAttribute]
        public UInt16 AplVer;
        [System.Xml.Serialization.XmlAttribute]
        public UInt32 AplRepo;
        [System.Xml.Serialization.XmlAttribute]
        public string AplId;
        [System.Xml.Serialization.XmlAttribute]
        public UInt32 AplCrc;
        /// <summary>
        /// Without XmlAttribute, these three are written as child elements.
        /// </summary>
        public UInt16 Status;
        public UInt16 Alarm;
        public UInt16 UserLevel;
        [System.Xml.Serialization.XmlElement(DataType = "hexBinary")]
        public byte[] RawStatusData;
    }
}
