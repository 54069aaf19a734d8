// SOAP client of the "FK" stamping provider (stamping endpoint; the code sets Url to the series' urlWS
// + "/stamp.wsdl"): the project's own client in the style of wsdl.exe output, with only the operation
// the code calls. Served here by the stand-in in stubs/Proveedores.
// Everything (elements and members) is in http://timbrado.example/fk.
//   stamp      document/literal, Bare, SOAPAction "http://timbrado.example/fk/stamp"
//     request  <stamp><xml>base64</xml><username/><password/></stamp>
//     response <stampResponse><stampResult><UUID/><Fecha/><CodEstatus/><SatSeal/><NoCertificadoSAT/>
//              <Incidencias><Incidencia><MensajeIncidencia/></Incidencia>...</Incidencias></stampResult></stampResponse>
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
 WebServiceBinding(Name = "StampSOAP", Namespace = "http://timbrado.example/fk")]
public class StampSOAP : SoapHttpClientProtocol {

    public StampSOAP() {
        this.Url = "http://timbrado.example/fk/stamp.wsdl";
    }

    [SoapDocumentMethod("http://timbrado.example/fk/stamp",
        Use = SoapBindingUse.Literal,
        ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("stampResponse", Namespace = "http://timbrado.example/fk")]
    public stampResponse stamp([XmlElement("stamp", Namespace = "http://timbrado.example/fk")] stamp stamp1) {
        object[] results = this.Invoke("stamp", new object[] {
                    stamp1});
        return ((stampResponse)(results[0]));
    }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://timbrado.example/fk")]
[XmlRoot(Namespace = "http://timbrado.example/fk", IsNullable = false)]
public class stamp {

    [XmlElement(DataType = "base64Binary")]
    public byte[] xml { get; set; }

    public string username { get; set; }

    public string password { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://timbrado.example/fk")]
[XmlRoot(Namespace = "http://timbrado.example/fk", IsNullable = false)]
public class stampResponse {

    public AcuseRecepcion stampResult { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/fk")]
public class AcuseRecepcion {

    public string UUID { get; set; }

    public string Fecha { get; set; }

    public string CodEstatus { get; set; }

    public string SatSeal { get; set; }

    public string NoCertificadoSAT { get; set; }

    [XmlArrayItem("Incidencia")]
    public Incidencia[] Incidencias { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/fk")]
public class Incidencia {

    public string MensajeIncidencia { get; set; }
}
