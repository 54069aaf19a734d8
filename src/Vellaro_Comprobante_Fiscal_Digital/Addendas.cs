namespace Vellaro_Comprobante_Fiscal_Digital {
    using System.Xml.Serialization;
    using System;
    using System.Diagnostics;
    using System.Xml;
    using ThoughtWorks.QRCode.Codec;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.proveedor-cfd.example/fec/addenda/1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.proveedor-cfd.example/fec/addenda/1", IsNullable=false)]
    public class AddendaFEC {
        
        private AddendaFECCFD_FEC cFD_FECField;
        
        private AddendaFECEmisor_FEC emisor_FECField;
        
        private AddendaFECReceptor_FEC receptor_FECField;
        
        private decimal versionField;
        
        public AddendaFEC() {
            this.versionField = 1.0m;
        }
        
        public AddendaFECCFD_FEC CFD_FEC {
            get {
                return this.cFD_FECField;
            }
            set {
                this.cFD_FECField = value;
            }
        }
        
        public AddendaFECEmisor_FEC Emisor_FEC {
            get {
                return this.emisor_FECField;
            }
            set {
                this.emisor_FECField = value;
            }
        }
        
        public AddendaFECReceptor_FEC Receptor_FEC {
            get {
                return this.receptor_FECField;
            }
            set {
                this.receptor_FECField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.buzonfiscal.com/ns/addenda/bf/2")]
    [System.Xml.Serialization.XmlRootAttribute("AddendaBuzonFiscal", Namespace="http://www.buzonfiscal.com/ns/addenda/bf/2", IsNullable=false)]
    public class AddendaBuzonFiscalType {
        
        private EmisorType emisorField;
        
        private RemitenteType remitenteField;
        
        private ExpedidoEnType expedidoEnField;
        
        private ReceptorType receptorField;
        
        private DestinoType destinoField;
        
        private TipoDocumentoType tipoDocumentoField;
        
        private CFDType cFDField;
        
        private RetencionType[] retencionesField;
        
        private ExtraType[] extraField;
        
        private decimal versionField;
        
        public AddendaBuzonFiscalType() {
            this.versionField = 2.0m;
        }
        
        public EmisorType Emisor {
            get {
                return this.emisorField;
            }
            set {
                this.emisorField = value;
            }
        }
        
        public RemitenteType Remitente {
            get {
                return this.remitenteField;
            }
            set {
                this.remitenteField = value;
            }
        }
        
        public ExpedidoEnType ExpedidoEn {
            get {
                return this.expedidoEnField;
            }
            set {
                this.expedidoEnField = value;
            }
        }
        
        public ReceptorType Receptor {
            get {
                return this.receptorField;
            }
            set {
                this.receptorField = value;
            }
        }
        
        public DestinoType Destino {
            get {
                return this.destinoField;
            }
            set {
                this.destinoField = value;
            }
        }
        
        public TipoDocumentoType TipoDocumento {
            get {
                return this.tipoDocumentoField;
            }
            set {
                this.tipoDocumentoField = value;
            }
        }
        
        public CFDType CFD {
            get {
                return this.cFDField;
            }
            set {
                this.cFDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Retencion", IsNullable=false)]
        public RetencionType[] Retenciones {
            get {
                return this.retencionesField;
            }
            set {
                this.retencionesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Extra")]
        public ExtraType[] Extra {
            get {
                return this.extraField;
            }
            set {
                this.extraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
}
