/*
 * Holds the setup of a data logger with up to sixteen channel slots, each of which may point at a
 * DataSetting variable with its own min/max graph range, plus task, decimation, CSV file and graph
 * length. SaveXml writes this state as XML, and LoadXml rebuilds it by matching each saved
 * variable name against per-target lists of DataSetting. GetMemSizes and GetAddrs turn the
 * occupied slots into parallel sixteen-entry arrays of access sizes and resolved addresses. Both
 * arrays are indexed by slot, so a null slot still takes a position in each array.
 */
using System;
using System.Xml;

namespace Norlania {
    using static Norlania.Com.ComV3;

    public class LoggerSettings {
        /// <summary>
        /// Fixes the length of every per-channel array; slot i is written to XML as element "Ch" +
        /// (i + 1).
        /// </summary>
        const int NChannelMax = 16;

        /// <summary>
        /// Counts occupied slots rather than the highest used index, so slots may be sparse: with
        /// only slot 5 set the result is 1.
        /// </summary>
        public byte ChNumber {
            get {
                byte n = 0;
                for (int i = 0; i < this.ChVars.Length; i++)
                    if (this.ChVars[i] != null)
                        n++;
                return n;
            }
        }
        public uint Task = 0;
        public uint Decimation = 1;
        /// <summary>
        /// A null entry marks an unused slot, and every method here skips or fills in such slots.
        /// </summary>
        public DataSetting[] ChVars = new DataSetting[NChannelMax];
        public double[] ChMin = new double[NChannelMax];
        /// <summary>
        /// ChMin starts at 0 and ChMax at +1, so an unconfigured channel has the range 0..1.
        /// </summary>
        public double[] ChMax = new double[] { +1, +1, +1, +1, +1, +1, +1, +1, +1, +1, +1, +1, +1, +1, +1, +1 };
        public string CsvFile = "";
        public uint GraphSamples = 1000;

        public LoggerSettings() {

        }

        /// <summary>
        /// Copies the scalars and all sixteen slots into the new instance's own arrays, so changing
        /// a slot or range on the clone leaves this instance's arrays as they were.
        /// </summary>
        public LoggerSettings Clone() {
            var var = new LoggerSettings();
            var.Task = this.Task;
            var.Decimation = this.Decimation;
            var.CsvFile = this.CsvFile;
            var.GraphSamples = this.GraphSamples;
            for (int i = 0; i < NChannelMax; i++) {
                var.ChVars[i] = this.ChVars[i];
                var.ChMin[i] = this.ChMin[i];
                var.ChMax[i] = this.ChMax[i];
            }
            return var;
        }
        /// <summary>
        /// Accepts only settings with at least one occupied slot, a decimation of at least 1 and a
        /// non-empty CSV path.
        /// </summary>
        public bool Valid() {
            if (this.ChNumber < 1)
                return false;
            if (this.Decimation < 1)
                return false;
            if (string.IsNullOrEmpty(this.CsvFile))
                return false;
            return true;
        }

        /// <summary>
        /// Each of the sixteen positions gets a value; empty slots are filled with u8 so the array
        /// stays aligned with the slot numbering.
        /// </summary>
        public MemoryAccessSize[] GetMemSizes() {
            MemoryAccessSize[] r = new MemoryAccessSize[NChannelMax];
            for (int i = 0; i < NChannelMax; i++) {
                if (this.ChVars[i] != null) {
                    var ds = this.ChVars[i];
                    r[i] = Target.Target.FieldMemorySize(ds.Field);
                } else {
                    r[i] = MemoryAccessSize.u8;
                }
            }
            return r;
        }
        /// <summary>
        /// Resolves each used slot's field address through the target; the first failed resolution
        /// makes the whole call return null instead of a partial array.
        /// </summary>
        public uint[] GetAddrs(Com.ComV3 com, Target.Target target) {
            uint[] addrs = new uint[NChannelMax];
            for (int i = 0; i < NChannelMax; i++) {
                if (this.ChVars[i] != null) {
                    var ds = this.ChVars[i];
                    var err = target.ResolveAddress(com, ds.Field, out addrs[i]);
                    if (err != Com.ReplyResult.OK)
                        return null;
                } else {
                    // Unused slots get 0xFFFFFFFF so the array length and slot positions stay
                    // fixed.
                    addrs[i] = 0xFFFFFFFF;
                }
            }
            return addrs;
        }

        public void SaveXml(XmlWriter w) {
            // Count is written for information only; LoadXml reads the channel elements themselves
            // and never reads this attribute.
            uint ch_num = this.ChNumber;
            w.WriteStartElement(this.GetType().ToString());
            w.WriteAttributeString("Task", this.Task.ToString());
            w.WriteAttributeString("Decimation", this.Decimation.ToString());
            // The path and variable names pass through XmlConvert.EncodeName, and LoadXml reverses
            // this with DecodeName.
            w.WriteAttributeString("CsvFile", XmlConvert.EncodeName(this.CsvFile));
            w.WriteAttributeString("GraphSamples", this.GraphSamples.ToString());
            w.WriteStartElement("Channels");
            w.WriteAttributeString("Count", ch_num.ToString());
            for (int i = 0; i < NChannelMax; i++) {
                if (this.ChVars[i] == null)
                    continue;
                w.WriteStartElement("Ch" + (i + 1).ToString());
                w.WriteAttributeString("Var", XmlConvert.EncodeName(this.ChVars[i].Field.GetName()));
                w.WriteAttributeString("TargetN", this.ChVars[i].TargetN.ToString());
                w.WriteAttributeString("Min", this.ChMin[i].ToString(StrUtils.UsNF));
                w.WriteAttributeString("Max", this.ChMax[i].ToString(StrUtils.UsNF));
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }
        /// <summary>
        /// vars is indexed by each channel's TargetN, and the first DataSetting whose field name
        /// equals the decoded Var is used; slots that have no element in the XML keep their current
        /// values.
        /// </summary>
        public void LoadXml(System.Xml.Linq.XElement el, System.Collections.Generic.List<DataSetting>[] vars) {
            if (el.Name != this.GetType().ToString())
                throw new XmlException("Malformed xml, node is not " + this.GetType().ToString());
            this.Task = uint.Parse((string)el.Attribute("Task"));
            this.Decimation = uint.Parse((string)el.Attribute("Decimation"));
            this.CsvFile = XmlConvert.DecodeName((string)el.Attribute("CsvFile"));
            this.GraphSamples = uint.Parse((string)el.Attribute("GraphSamples"));
            var ch_node = el.Element("Channels");
            if (ch_node == null)
                throw new XmlException("Node is not 'Channels'");
            foreach (var var_node in ch_node.Elements()) {
                // Removes the "Ch" prefix and converts to a zero-based slot: "Ch3" gives 2.
                uint z = (uint)int.Parse(var_node.Name.LocalName.Substring(2)) - 1;
                this.ChMin[z] = StrUtils.ParseDouble((string)var_node.Attribute("Min"));
                this.ChMax[z] = StrUtils.ParseDouble((string)var_node.Attribute("Max"));
                int target_n = int.Parse((string)var_node.Attribute("TargetN"));
                string var_name = XmlConvert.DecodeName((string)var_node.Attribute("Var"));
                bool found = false;
                for (int i = 0; i < vars[target_n].Count; i++) {
                    if (vars[target_n][i].Field.GetName() == var_name) {
                        this.ChVars[z] = vars[target_n][i];
                        found = true;
                        break;
                    }
                }
                // If no variable matches, the error is logged and the slot keeps its previous
                // variable, while Min and Max have already been overwritten.
                if (!found)
                    LOG.Error($"Error loading settings: CH{z} variable '{var_name}' not found");
            }
        }
    }
}
