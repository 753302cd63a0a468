namespace SyviVik {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DataViewerVariables {
        
        private VarsTargetType target0Field;
        
        private VarsTargetType target1Field;
        
        private VarsTargetType target2Field;
        
        private VarsTargetType target3Field;
        
        private VarsTargetType target4Field;
        
        private VarsTargetType target5Field;
        
        private VarsTargetType target6Field;
        
        private VarsTargetType target7Field;
        
        private uint countField;

        private bool countFieldSpecified;

        public VarsTargetType Target0 {
            get {
                return this.target0Field;
            }
            set {
                this.target0Field = value;
            }
        }

        public VarsTargetType Target1 {
            get {
                return this.target1Field;
            }
            set {
                this.target1Field = value;
            }
        }

        public VarsTargetType Target2 {
            get {
                return this.target2Field;
            }
            set {
                this.target2Field = value;
            }
        }

        public VarsTargetType Target3 {
            get {
                return this.target3Field;
            }
            set {
                this.target3Field = value;
            }
        }

        public VarsTargetType Target4 {
            get {
                return this.target4Field;
            }
            set {
                this.target4Field = value;
            }
        }

        public VarsTargetType Target5 {
            get {
                return this.target5Field;
            }
            set {
                this.target5Field = value;
            }
        }

        public VarsTargetType Target6 {
            get {
                return this.target6Field;
            }
            set {
                this.target6Field = value;
            }
        }

        public VarsTargetType Target7 {
            get {
                return this.target7Field;
            }
            set {
                this.target7Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class VarsTargetType {
        
        private VarsTargetTypeVarSettings[] varSettingsField;
        
        private uint countField;

        private bool countFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("VarSettings")]
        public VarsTargetTypeVarSettings[] VarSettings {
            get {
                return this.varSettingsField;
            }
            set {
                this.varSettingsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class VarsTargetTypeVarSettings {
        
        private string fieldField;
        
        private byte targetNField;

        private bool targetNFieldSpecified;

        private string nameField;

        private string umField;

        private byte minULField;

        private bool minULFieldSpecified;

        private byte valueModeField;

        private bool valueModeFieldSpecified;

        private byte nDecimalField;

        private bool nDecimalFieldSpecified;

        private cap_bool readonlyField;

        private bool readonlyFieldSpecified;

        private int rowIdxField;

        private bool rowIdxFieldSpecified;

        private cap_bool expPtrField;

        private bool expPtrFieldSpecified;

        private double endScaleField;

        private bool endScaleFieldSpecified;

        private byte qFactorField;

        private bool qFactorFieldSpecified;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Field {
            get {
                return this.fieldField;
            }
            set {
                this.fieldField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte TargetN {
            get {
                return this.targetNField;
            }
            set {
                this.targetNField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TargetNSpecified {
            get {
                return this.targetNFieldSpecified;
            }
            set {
                this.targetNFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Um {
            get {
                return this.umField;
            }
            set {
                this.umField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte MinUL {
            get {
                return this.minULField;
            }
            set {
                this.minULField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinULSpecified {
            get {
                return this.minULFieldSpecified;
            }
            set {
                this.minULFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte ValueMode {
            get {
                return this.valueModeField;
            }
            set {
                this.valueModeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueModeSpecified {
            get {
                return this.valueModeFieldSpecified;
            }
            set {
                this.valueModeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte NDecimal {
            get {
                return this.nDecimalField;
            }
            set {
                this.nDecimalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NDecimalSpecified {
            get {
                return this.nDecimalFieldSpecified;
            }
            set {
                this.nDecimalFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public cap_bool Readonly {
            get {
                return this.readonlyField;
            }
            set {
                this.readonlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadonlySpecified {
            get {
                return this.readonlyFieldSpecified;
            }
            set {
                this.readonlyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RowIdx {
            get {
                return this.rowIdxField;
            }
            set {
                this.rowIdxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowIdxSpecified {
            get {
                return this.rowIdxFieldSpecified;
            }
            set {
                this.rowIdxFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public cap_bool ExpPtr {
            get {
                return this.expPtrField;
            }
            set {
                this.expPtrField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpPtrSpecified {
            get {
                return this.expPtrFieldSpecified;
            }
            set {
                this.expPtrFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Endscale")]
        public double EndScale {
            get {
                return this.endScaleField;
            }
            set {
                this.endScaleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EndScaleSpecified {
            get {
                return this.endScaleFieldSpecified;
            }
            set {
                this.endScaleFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte QFactor {
            get {
                return this.qFactorField;
            }
            set {
                this.qFactorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QFactorSpecified {
            get {
                return this.qFactorFieldSpecified;
            }
            set {
                this.qFactorFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PlotSettingsType {
        
        private PlotSettingsTypeChannels channelsField;
        
        private double tSampleBaseField;
        
        private byte decimationField;
        
        private uint nSamplesField;
        
        public PlotSettingsTypeChannels Channels {
            get {
                return this.channelsField;
            }
            set {
                this.channelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public double TSampleBase {
            get {
                return this.tSampleBaseField;
            }
            set {
                this.tSampleBaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Decimation {
            get {
                return this.decimationField;
            }
            set {
                this.decimationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint NSamples {
            get {
                return this.nSamplesField;
            }
            set {
                this.nSamplesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PlotSettingsTypeChannels {
        
        private TraceChType ch1Field;
        
        private TraceChType ch2Field;
        
        private TraceChType ch3Field;
        
        private TraceChType ch4Field;
        
        private TraceChType ch5Field;
        
        private TraceChType ch6Field;
        
        private TraceChType ch7Field;
        
        private TraceChType ch8Field;
        
        private byte countField;
        
        public TraceChType Ch1 {
            get {
                return this.ch1Field;
            }
            set {
                this.ch1Field = value;
            }
        }
        
        public TraceChType Ch2 {
            get {
                return this.ch2Field;
            }
            set {
                this.ch2Field = value;
            }
        }
        
        public TraceChType Ch3 {
            get {
                return this.ch3Field;
            }
            set {
                this.ch3Field = value;
            }
        }
        
        public TraceChType Ch4 {
            get {
                return this.ch4Field;
            }
            set {
                this.ch4Field = value;
            }
        }
        
        public TraceChType Ch5 {
            get {
                return this.ch5Field;
            }
            set {
                this.ch5Field = value;
            }
        }
        
        public TraceChType Ch6 {
            get {
                return this.ch6Field;
            }
            set {
                this.ch6Field = value;
            }
        }
        
        public TraceChType Ch7 {
            get {
                return this.ch7Field;
            }
            set {
                this.ch7Field = value;
            }
        }
        
        public TraceChType Ch8 {
            get {
                return this.ch8Field;
            }
            set {
                this.ch8Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
    }
}
