using System;
using System.Xml;
using System.Xml.Serialization;

namespace SyviVik {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    public enum cap_bool {
        
        /// <remarks/>
        FALSE,
        
        /// <remarks/>
        TRUE,
        
        /// <remarks/>
        False,
        
        /// <remarks/>
        True,
        
        /// <remarks/>
        @false,
        
        /// <remarks/>
        @true,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("0")]
        Item0,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
    }
}
