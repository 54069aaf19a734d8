// SOAP client of the "FK" stamping provider (cancelling endpoint; the code sets Url to the series'
// urlWS + "/cancel.wsdl"): the project's own client in the style of wsdl.exe output, with only the
// operation the code calls. Served here by the stand-in in stubs/Proveedores.
// Everything (elements and members) is in http://timbrado.example/fk.
//   cancel     document/literal, Bare, SOAPAction "http://timbrado.example/fk/cancel"
//     request  <cancel><UUIDS><uuids/>...(one per UUID)</UUIDS><username/><password/><taxpayer_id/>
//              <cer>base64</cer><key>base64</key></cancel>
//     response <cancelResponse><cancelResult><Folios><Folio><EstatusUUID/></Folio>...</Folios>
//              <Acuse/><CodEstatus/></cancelResult></cancelResponse>   (CodEstatus absent = accepted)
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
 WebServiceBinding(Name = "CancelSOAP", Namespace = "http://timbrado.example/fk")]
public class CancelSOAP : SoapHttpClientProtocol {

    public CancelSOAP() {
        this.Url = "http://timbrado.example/fk/cancel.wsdl";
    }

    [SoapDocumentMethod("http://timbrado.example/fk/cancel",
        Use = SoapBindingUse.Literal,
        ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("cancelResponse", Namespace = "http://timbrado.example/fk")]
    public cancelResponse cancel([XmlElement("cancel", Namespace = "http://timbrado.example/fk")] cancel cancel1) {
        object[] results = this.Invoke("cancel", new object[] {
                    cancel1});
        return ((cancelResponse)(results[0]));
    }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://timbrado.example/fk")]
[XmlRoot(Namespace = "http://timbrado.example/fk", IsNullable = false)]
public class cancel {

    public UUIDS UUIDS { get; set; }

    public string username { get; set; }

    public string password { get; set; }

    public string taxpayer_id { get; set; }

    [XmlElement(DataType = "base64Binary")]
    public byte[] cer { get; set; }

    [XmlElement(DataType = "base64Binary")]
    public byte[] key { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/fk")]
public class UUIDS {

    [XmlElement("uuids")]
    public string[] uuids { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://timbrado.example/fk")]
[XmlRoot(Namespace = "http://timbrado.example/fk", IsNullable = false)]
public class cancelResponse {

    public AcuseCancelacion cancelResult { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/fk")]
public class AcuseCancelacion {

    [XmlArrayItem("Folio")]
    public FolioCancelacion[] Folios { get; set; }

    public string Acuse { get; set; }

    public string CodEstatus { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/fk")]
public class FolioCancelacion {

    public string EstatusUUID { get; set; }
}
