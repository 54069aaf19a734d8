// SOAP client of the "SF" stamping provider: the project's own client in the style of wsdl.exe output,
// with only the operations the code calls. Served here by the stand-in in stubs/Proveedores.
// Everything (wrappers, parameters, result types and their members) is in http://timbrado.example/sf.
//   timbrar    document/literal, Wrapped, SOAPAction "http://timbrado.example/sf/timbrar"
//     request  <timbrar><usuario/><password/><cfdi>base64</cfdi><zip>bool</zip><regresarXml>bool</regresarXml></timbrar>
//     response <timbrarResponse><timbrarResult> CFDICertificacion </timbrarResult></timbrarResponse>
//   cancelar   document/literal, Wrapped, SOAPAction "http://timbrado.example/sf/cancelar"
//     request  <cancelar><usuario/><password/><uuids/>...(one per UUID)<derCertCSD>base64</derCertCSD>
//              <derKeyCSD>base64</derKeyCSD><contrasenaCSD/></cancelar>
//     response <cancelarResponse><cancelarResult> CFDICancelacion </cancelarResult></cancelarResponse>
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
 WebServiceBinding(Name = "TimbradoBinding", Namespace = "http://timbrado.example/sf")]
public class Timbrado : SoapHttpClientProtocol {

    public Timbrado() {
        this.Url = "http://timbrado.example/sf/Timbrado";
    }

    [SoapDocumentMethod("http://timbrado.example/sf/timbrar",
        RequestNamespace = "http://timbrado.example/sf",
        ResponseNamespace = "http://timbrado.example/sf",
        Use = SoapBindingUse.Literal,
        ParameterStyle = SoapParameterStyle.Wrapped)]
    public CFDICertificacion timbrar(string usuario, string password, [XmlElement(DataType = "base64Binary")] byte[] cfdi, bool zip, bool regresarXml) {
        object[] results = this.Invoke("timbrar", new object[] {
                    usuario,
                    password,
                    cfdi,
                    zip,
                    regresarXml});
        return ((CFDICertificacion)(results[0]));
    }

    [SoapDocumentMethod("http://timbrado.example/sf/cancelar",
        RequestNamespace = "http://timbrado.example/sf",
        ResponseNamespace = "http://timbrado.example/sf",
        Use = SoapBindingUse.Literal,
        ParameterStyle = SoapParameterStyle.Wrapped)]
    public CFDICancelacion cancelar(string usuario, string password, [XmlElement("uuids")] string[] uuids, [XmlElement(DataType = "base64Binary")] byte[] derCertCSD, [XmlElement(DataType = "base64Binary")] byte[] derKeyCSD, string contrasenaCSD) {
        object[] results = this.Invoke("cancelar", new object[] {
                    usuario,
                    password,
                    uuids,
                    derCertCSD,
                    derKeyCSD,
                    contrasenaCSD});
        return ((CFDICancelacion)(results[0]));
    }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/sf")]
public class CFDICertificacion {

    public int status { get; set; }

    public string mensaje { get; set; }

    [XmlElement("resultados")]
    public CFDIResultadoCertificacion[] resultados { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/sf")]
public class CFDIResultadoCertificacion {

    public int status { get; set; }

    public string mensaje { get; set; }

    [XmlElement(DataType = "base64Binary")]
    public byte[] cfdiTimbrado { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/sf")]
public class CFDICancelacion {

    public int status { get; set; }

    public string mensaje { get; set; }

    [XmlElement("resultados")]
    public CFDIResultadoCancelacion[] resultados { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://timbrado.example/sf")]
public class CFDIResultadoCancelacion {

    public int status { get; set; }

    public string statusUUID { get; set; }

    public string mensaje { get; set; }
}
