// SOAP client of the "PR" stamping provider: the project's own client in the style of wsdl.exe output,
// with only the operations the code calls. Served here by the stand-in in stubs/Proveedores.
// Both operations return an XML document as text, which the caller parses itself.
// Wrappers and parameters are in http://timbrado.example/pr.
//   timbrado   document/literal, Wrapped, SOAPAction "http://timbrado.example/pr/timbrado"
//     request  <timbrado><contrato/><usuario/><passwd/><xml>CFDI as text</xml></timbrado>
//     response <timbradoResponse><timbradoResult>XML text</timbradoResult></timbradoResponse>
//   cancelar   document/literal, Wrapped, SOAPAction "http://timbrado.example/pr/cancelar"
//     request  <cancelar><contrato/><usuario/><passwd/><rfcEmisor/><uuids/>...(one per UUID)
//              <cert>base64</cert><llave>base64</llave><passLlave/></cancelar>
//     response <cancelarResponse><cancelarResult>XML text</cancelarResult></cancelarResponse>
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
 WebServiceBinding(Name = "TimbradoServiceBinding", Namespace = "http://timbrado.example/pr")]
public class TimbradoService : SoapHttpClientProtocol {

    public TimbradoService() {
        this.Url = "http://timbrado.example/pr/TimbradoService";
    }

    [SoapDocumentMethod("http://timbrado.example/pr/timbrado",
        RequestNamespace = "http://timbrado.example/pr",
        ResponseNamespace = "http://timbrado.example/pr",
        Use = SoapBindingUse.Literal,
        ParameterStyle = SoapParameterStyle.Wrapped)]
    public string timbrado(string contrato, string usuario, string passwd, string xml) {
        object[] results = this.Invoke("timbrado", new object[] {
                    contrato,
                    usuario,
                    passwd,
                    xml});
        return ((string)(results[0]));
    }

    [SoapDocumentMethod("http://timbrado.example/pr/cancelar",
        RequestNamespace = "http://timbrado.example/pr",
        ResponseNamespace = "http://timbrado.example/pr",
        Use = SoapBindingUse.Literal,
        ParameterStyle = SoapParameterStyle.Wrapped)]
    public string cancelar(string contrato, string usuario, string passwd, string rfcEmisor, [XmlElement("uuids")] string[] uuids, [XmlElement(DataType = "base64Binary")] byte[] cert, [XmlElement(DataType = "base64Binary")] byte[] llave, string passLlave) {
        object[] results = this.Invoke("cancelar", new object[] {
                    contrato,
                    usuario,
                    passwd,
                    rfcEmisor,
                    uuids,
                    cert,
                    llave,
                    passLlave});
        return ((string)(results[0]));
    }
}
