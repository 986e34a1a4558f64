namespace FPMXLClient.BPCProxy.Common {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.sap.com/2010/02/bpc")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://xml.sap.com/2010/02/bpc", IsNullable=false)]
    public class CustomApplicationMessages {
        
        private CustomApplicationMessage[] customApplicationMessageField;
        
        [System.Xml.Serialization.XmlElementAttribute("CustomApplicationMessage")]
        public CustomApplicationMessage[] CustomApplicationMessage {
            get {
                return this.customApplicationMessageField;
            }
            set {
                this.customApplicationMessageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.sap.com/2010/02/bpc")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://xml.sap.com/2010/02/bpc", IsNullable=false)]
    public class CustomApplicationMessage {
        
        private string codeField;
        
        private string descriptionField;
        
        private string log_idField;
        
        private string severityField;
        
        private CustomApplicationMessageVariable[] variablesField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string log_id {
            get {
                return this.log_idField;
            }
            set {
                this.log_idField = value;
            }
        }
        
        public string severity {
            get {
                return this.severityField;
            }
            set {
                this.severityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("variable", IsNullable=false)]
        public CustomApplicationMessageVariable[] variables {
            get {
                return this.variablesField;
            }
            set {
                this.variablesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.sap.com/2010/02/bpc")]
    public class CustomApplicationMessageVariable {
        
        private string keyField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
