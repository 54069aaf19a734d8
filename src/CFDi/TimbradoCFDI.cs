// SOAP client of the "TF" stamping provider: the project's own client in the style of wsdl.exe output,
// with only the operation the code calls. Served here by the stand-in in stubs/Proveedores.
//   binding namespace   http://timbrado.example/tf
//   timbradoCFD         document/literal, Bare, SOAPAction "http://timbrado.example/tf/timbradoCFD"
//     request  element  RequestTimbradoCFD   (http://www.buzonfiscal.com/ns/xsd/bf/RequestTimbraCFDI, the
//                       namespace of the existing DocumentoTypeTipo), type RequestTimbradoCFDType
//     response element  TimbreFiscalDigital  (http://www.sat.gob.mx/TimbreFiscalDigital), type TimbreFiscalDigital
namespace CFDi
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [GeneratedCode("wsdl", "2.0.50727.3038"),
     DebuggerStepThrough,
     DesignerCategory("code"),
     WebServiceBinding(Name = "TimbradoCFDIBinding", Namespace = "http://timbrado.example/tf")]
    public class TimbradoCFDI : SoapHttpClientProtocol
    {
        public TimbradoCFDI()
        {
            this.Url = "http://timbrado.example/tf/TimbradoCFDI";
        }

        [SoapDocumentMethod("http://timbrado.example/tf/timbradoCFD",
            Use = SoapBindingUse.Literal,
            ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("TimbreFiscalDigital", Namespace = "http://www.sat.gob.mx/TimbreFiscalDigital")]
        public TimbreFiscalDigital timbradoCFD([XmlElement(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/RequestTimbraCFDI")] RequestTimbradoCFDType RequestTimbradoCFD)
        {
            object[] results = this.Invoke("timbradoCFD", new object[] {
                        RequestTimbradoCFD});
            return ((TimbreFiscalDigital)(results[0]));
        }
    }

    [Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
    [XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/RequestTimbraCFDI")]
    public class RequestTimbradoCFDType
    {
        [XmlElement(Namespace = "http://www.sat.gob.mx/cfd/3")]
        public Comprobante Comprobante { get; set; }

        public DocumentoType Documento { get; set; }

        public InfoBasicaType InfoBasica { get; set; }

        [XmlAttribute]
        public string RefID { get; set; }
    }

    [Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
    [XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/RequestTimbraCFDI")]
    public class DocumentoType
    {
        [XmlElement(DataType = "base64Binary")]
        public byte[] Archivo { get; set; }
    }

    [Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
    [XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/RequestTimbraCFDI")]
    public class InfoBasicaType
    {
        [XmlAttribute]
        public string RfcEmisor { get; set; }

        [XmlAttribute]
        public string RfcReceptor { get; set; }

        [XmlAttribute]
        public string Serie { get; set; }
    }
}
