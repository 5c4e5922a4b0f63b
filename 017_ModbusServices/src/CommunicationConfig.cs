namespace ModbusServices {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class CommunicationConfig {
        
        private string m_protocolField;

        private string m_baudrateField;

        private string m_dataFormatField;

        private string m_parityField;

        private string m_stopBitsField;

        private string m_serialMdbAddrField;

        private string m_comPortField;

        private string m_ipv6AddrField;

        private string m_ipv6MdbAddrField;

        private string m_ipv4PortField;

        private string m_ipv4AddrField;

        private string m_ipv4MdbAddrField;

        private string m_ipv6PortField;

        private string m_setCP2102NMode;

        private string m_CP2102NMode;

        /// <remarks/>
        public CommunicationConfig() {
            this.m_protocolField = "SERIAL";
            this.m_baudrateField = "19200";
            this.m_dataFormatField = "8";
            this.m_parityField = "Even";
            this.m_stopBitsField = "One";
            this.m_serialMdbAddrField = "248";
            this.m_ipv4AddrField = "192.168.0.10";
            this.m_ipv4PortField = "502";
            this.m_ipv4MdbAddrField = "248";
            this.m_ipv6AddrField = "0000:000:000:0000::1%1";
            this.m_ipv6PortField = "502";
            this.m_ipv6MdbAddrField = "248";
            this.m_setCP2102NMode = "false";
            this.m_CP2102NMode = "0";
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        [System.ComponentModel.DefaultValueAttribute("SERIAL")]
        public string Protocol {
            get {
                return this.m_protocolField;
            }
            set {
                this.m_protocolField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        [System.ComponentModel.DefaultValueAttribute("19200")]
        public string Baudrate {
            get {
                return this.m_baudrateField;
            }
            set {
                this.m_baudrateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        [System.ComponentModel.DefaultValueAttribute("8")]
        public string DataFormat {
            get {
                return this.m_dataFormatField;
            }
            set {
                this.m_dataFormatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        [System.ComponentModel.DefaultValueAttribute("Even")]
        public string Parity {
            get {
                return this.m_parityField;
            }
            set {
                this.m_parityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        [System.ComponentModel.DefaultValueAttribute("One")]
        public string StopBits {
            get {
                return this.m_stopBitsField;
            }
            set {
                this.m_stopBitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        [System.ComponentModel.DefaultValueAttribute("248")]
        public string SerialMdbAddress {
            get {
                return this.m_serialMdbAddrField;
            }
            set {
                this.m_serialMdbAddrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public string ComPort {
            get {
                return this.m_comPortField;
            }
            set {
                this.m_comPortField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        [System.ComponentModel.DefaultValueAttribute("0000:000:000:0000::1%1")]
        public string Ipv6Address {
            get {
                return this.m_ipv6AddrField;
            }
            set {
                this.m_ipv6AddrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=8)]
        [System.ComponentModel.DefaultValueAttribute("248")]
        public string Ipv6MdbAddress {
            get {
                return this.m_ipv6MdbAddrField;
            }
            set {
                this.m_ipv6MdbAddrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=9)]
        [System.ComponentModel.DefaultValueAttribute("502")]
        public string Ipv6Port {
            get {
                return this.m_ipv6PortField;
            }
            set {
                this.m_ipv6PortField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=10)]
        [System.ComponentModel.DefaultValueAttribute("192.168.0.10")]
        public string Ipv4Address {
            get {
                return this.m_ipv4AddrField;
            }
            set {
                this.m_ipv4AddrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=11)]
        [System.ComponentModel.DefaultValueAttribute("248")]
        public string Ipv4MdbAddress {
            get {
                return this.m_ipv4MdbAddrField;
            }
            set {
                this.m_ipv4MdbAddrField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=12)]
        [System.ComponentModel.DefaultValueAttribute("502")]
        public string Ipv4Port {
            get {
                return this.m_ipv4PortField;
            }
            set {
                this.m_ipv4PortField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 13)]
        [System.ComponentModel.DefaultValueAttribute("false")]
        public string SetCP2102NMode
        {
            get
            {
                return this.m_setCP2102NMode;
            }
            set
            {
                this.m_setCP2102NMode = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 14)]
        [System.ComponentModel.DefaultValueAttribute("0")]
        public string CP2102NMode
        {
            get
            {
                return this.m_CP2102NMode;
            }
            set
            {
                this.m_CP2102NMode = value;
            }
        }
    }

}
