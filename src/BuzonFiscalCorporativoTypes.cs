// Types of the BUZONFISCAL corporate web service (BuzonFiscalCorporativoWS), the BF addenda and the
// provider complement (PrestadoresDeServiciosDeCFD), written in the style of xsd.exe/wsdl.exe output
// with only the members the code uses.
//   requests/responses:   http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2
//   remision and parts:   http://www.buzonfiscal.com/ns/xsd/bf/remision/4
//   returned CFD 2.2:     http://www.sat.gob.mx/cfd/2 (x.ClasseVellaro.Comprobante)
//   addenda:              http://www.buzonfiscal.com/ns/addenda/bf/2
//   provider complement:  http://www.sat.gob.mx/psgecfd
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

// ---------------------------------------------------------------- bfcorp/2: requests and responses

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class RequestGeneraCFDType
{
    /// <summary>
    /// The explicit namespace puts the Remision element itself in remision/4. Without it, that
    /// element would take this type's bfcorp/2 namespace while its children, which follow
    /// RemisionComplexType's own namespace, stay in remision/4.
    /// </summary>
    [XmlElement(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
    public RemisionComplexType Remision { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class ResponseGeneraCFDType
{
    /// <summary>
    /// The Comprobante element is matched only in the cfd/2 namespace. XmlSerializer skips unknown
    /// elements without throwing, so a Comprobante in any other namespace leaves this property
    /// null.
    /// </summary>
    [XmlElement(Namespace = "http://www.sat.gob.mx/cfd/2")]
    public x.ClasseVellaro.Comprobante Comprobante { get; set; }

    /// <summary>
    /// With no namespace override, InfoCFD and Result are matched as elements in bfcorp/2, the
    /// namespace of the containing type.
    /// </summary>
    public InfoCFD InfoCFD { get; set; }

    public Result Result { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class InfoCFD
{
    /// <summary>
    /// A plain XmlAttribute is unqualified, so serie and folio are read from attributes that have
    /// no prefix. A null serie is left out of the output.
    /// </summary>
    [XmlAttribute]
    public string serie { get; set; }

    /// <summary>
    /// Because folio is a long value type, it is always written, as 0 when never set. An attribute
    /// that is not a whole number within long range makes deserialization throw
    /// InvalidOperationException.
    /// </summary>
    [XmlAttribute]
    public long folio { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class Result
{
    /// <summary>
    /// XmlElement on an array flattens it. Each ResultMessage is a sibling Message element directly
    /// under Result, with no wrapper element, in document order.
    /// </summary>
    [XmlElement("Message")]
    public ResultMessage[] Message { get; set; }
}

/// <summary>
/// AnonymousType marks ResultMessage as the inline type of the Message element rather than a named
/// schema type.
/// </summary>
[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class ResultMessage
{
    /// <summary>
    /// A missing code attribute leaves 0, and a non-numeric one fails deserialization. The string
    /// attributes message and location stay null when absent.
    /// </summary>
    [XmlAttribute]
    public int code { get; set; }

    [XmlAttribute]
    public string message { get; set; }

    [XmlAttribute]
    public string location { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class RequestCancelaCFDType
{
    /// <summary>
    /// rfcEmisor, rfcReceptor and serie are left out when null. Only folio, a value type, is
    /// written in every case.
    /// </summary>
    [XmlAttribute]
    public string rfcEmisor { get; set; }

    [XmlAttribute]
    public string rfcReceptor { get; set; }

    [XmlAttribute]
    public string serie { get; set; }

    /// <summary>
    /// This folio has the same long type as InfoCFD.folio, so the serie and folio from a generation
    /// response can be copied into a cancel request without conversion.
    /// </summary>
    [XmlAttribute]
    public long folio { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class ResponseCancelaCFDType
{
    /// <summary>
    /// This is the same Result type the generation response uses, so its Message elements are read
    /// the same way for both calls.
    /// </summary>
    public Result Result { get; set; }

    /// <summary>
    /// fecha is a non-nullable DateTime, so an absent attribute leaves DateTime.MinValue. A present
    /// one is parsed as an xs:dateTime, and an unparsable value throws.
    /// </summary>
    [XmlAttribute]
    public DateTime fecha { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class RequestReporteMensualType
{
    [XmlAttribute]
    public string rfcEmisor { get; set; }

    /// <summary>
    /// anio and mes are plain ints written as given. Nothing in this type limits mes to 1–12 or
    /// anio to any range.
    /// </summary>
    [XmlAttribute]
    public int anio { get; set; }

    [XmlAttribute]
    public int mes { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2")]
public class ResponseReporteMensualType
{
    /// <summary>
    /// XmlText maps the element's text content to Value. The report arrives as one string, and this
    /// type does not parse it further.
    /// </summary>
    [XmlText]
    public string Value { get; set; }
}

// ---------------------------------------------------------------- remision/4

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class RemisionComplexType
{
    /// <summary>
    /// Properties without attributes serialize as child elements named after the property, in
    /// remision/4, in declaration order. Reordering these properties changes the element order in
    /// the request.
    /// </summary>
    public InfoBasicaComplexType InfoBasica { get; set; }

    public InfoAdicionalComplexType InfoAdicional { get; set; }

    public EmisorComplexType Emisor { get; set; }

    /// <summary>
    /// DomicilioFiscal uses UbicacionFiscalComplexType, while ExpedidoEn and DomicilioReceptor
    /// share UbicacionComplexType. Both types have the same ten attributes but map to separate
    /// schema types.
    /// </summary>
    public UbicacionFiscalComplexType DomicilioFiscal { get; set; }

    public UbicacionComplexType ExpedidoEn { get; set; }

    public ReceptorComplexType Receptor { get; set; }

    public UbicacionComplexType DomicilioReceptor { get; set; }

    /// <summary>
    /// XmlArrayItem makes Conceptos a wrapper element with one Concepto child per array entry. A
    /// null array omits the wrapper, and an empty array writes it with no children.
    /// </summary>
    [XmlArrayItem("Concepto", IsNullable = false)]
    public ConceptoComplexType[] Conceptos { get; set; }

    public ImpuestosComplexType Impuestos { get; set; }

    /// <summary>
    /// A null Addenda is left out of the request entirely.
    /// </summary>
    public AddendaComplexType Addenda { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class InfoBasicaComplexType
{
    [XmlAttribute]
    public string rfcEmisor { get; set; }

    [XmlAttribute]
    public string rfcReceptor { get; set; }

    /// <summary>
    /// InfoBasica has no folio attribute. Among these generation types, folio appears only in the
    /// response's InfoCFD.
    /// </summary>
    [XmlAttribute]
    public string serie { get; set; }

    [XmlAttribute]
    public string refID { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class InfoAdicionalComplexType
{
    [XmlAttribute]
    public string formaDePago { get; set; }

    [XmlAttribute]
    public string condicionesDePago { get; set; }

    [XmlAttribute]
    public string metodoDePago { get; set; }

    /// <summary>
    /// The decimals are written with invariant formatting and keep their scale; for example,
    /// 100.50m is written as "100.50". descuento has no Specified flag, so it is written even when
    /// 0.
    /// </summary>
    [XmlAttribute]
    public decimal subTotal { get; set; }

    [XmlAttribute]
    public decimal descuento { get; set; }

    [XmlAttribute]
    public decimal total { get; set; }

    /// <summary>
    /// The enum is written as its member name, or its XmlEnum value if one is set. Reading a value
    /// that matches no member throws during deserialization.
    /// </summary>
    [XmlAttribute]
    public InfoAdicionalComplexTypeTipoDeComprobante tipoDeComprobante { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class EmisorComplexType
{
    [XmlAttribute]
    public string nombre { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class ReceptorComplexType
{
    [XmlAttribute]
    public string nombre { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class UbicacionFiscalComplexType
{
    [XmlAttribute]
    public string calle { get; set; }

    [XmlAttribute]
    public string noExterior { get; set; }

    [XmlAttribute]
    public string noInterior { get; set; }

    [XmlAttribute]
    public string colonia { get; set; }

    [XmlAttribute]
    public string localidad { get; set; }

    [XmlAttribute]
    public string referencia { get; set; }

    [XmlAttribute]
    public string municipio { get; set; }

    [XmlAttribute]
    public string estado { get; set; }

    [XmlAttribute]
    public string pais { get; set; }

    [XmlAttribute]
    public string codigoPostal { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class UbicacionComplexType
{
    [XmlAttribute]
    public string calle { get; set; }

    [XmlAttribute]
    public string noExterior { get; set; }

    [XmlAttribute]
    public string noInterior { get; set; }

    [XmlAttribute]
    public string colonia { get; set; }

    [XmlAttribute]
    public string localidad { get; set; }

    [XmlAttribute]
    public string referencia { get; set; }

    [XmlAttribute]
    public string municipio { get; set; }

    [XmlAttribute]
    public string estado { get; set; }

    [XmlAttribute]
    public string pais { get; set; }

    [XmlAttribute]
    public string codigoPostal { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class ConceptoComplexType
{
    [XmlAttribute]
    public decimal cantidad { get; set; }

    [XmlAttribute]
    public string unidad { get; set; }

    [XmlAttribute]
    public string noIdentificacion { get; set; }

    [XmlAttribute]
    public string descripcion { get; set; }

    [XmlAttribute]
    public decimal valorUnitario { get; set; }

    /// <summary>
    /// importe is stored separately, not computed. For example, cantidad 2 and valorUnitario 10.00
    /// give importe 20.00 only if the caller sets that value.
    /// </summary>
    [XmlAttribute]
    public decimal importe { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class ImpuestosComplexType
{
    [XmlArrayItem("Retencion", IsNullable = false)]
    public RetencionComplexType[] Retenciones { get; set; }

    [XmlArrayItem("Traslado", IsNullable = false)]
    public TrasladoComplexType[] Traslados { get; set; }

    [XmlAttribute]
    public decimal totalImpuestosRetenidos { get; set; }

    /// <summary>
    /// The serializer writes totalImpuestosRetenidos only when this flag is true, and it defaults
    /// to false. An unset flag drops the total even when it is nonzero. On reading, the flag
    /// becomes true if the attribute was present.
    /// </summary>
    [XmlIgnore]
    public bool totalImpuestosRetenidosSpecified { get; set; }

    /// <summary>
    /// totalImpuestosTrasladados has no Specified partner, so it is always written, as 0 when
    /// unset.
    /// </summary>
    [XmlAttribute]
    public decimal totalImpuestosTrasladados { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class RetencionComplexType
{
    [XmlAttribute]
    public impuestoRetencionSimpleType impuesto { get; set; }

    [XmlAttribute]
    public decimal importe { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class TrasladoComplexType
{
    [XmlAttribute]
    public impuestoTrasladoSimpleType impuesto { get; set; }

    /// <summary>
    /// tasa is written as given. Nothing here checks that importe matches tasa applied to any base.
    /// </summary>
    [XmlAttribute]
    public decimal tasa { get; set; }

    [XmlAttribute]
    public decimal importe { get; set; }
}

[Serializable, GeneratedCode("wsdl", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public class AddendaComplexType
{
    /// <summary>
    /// XmlAnyElement collects every child element of Addenda, whatever its name or namespace.
    /// Addenda content of any schema is carried as raw XmlElement nodes and written back as is.
    /// </summary>
    [XmlAnyElement]
    public XmlElement[] Any { get; set; }
}

// ---------------------------------------------------------------- addenda bf/2 (parts of AddendaBuzonFiscalType)

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class EmisorType
{
    [XmlAttribute]
    public string telefono { get; set; }

    /// <summary>
    /// Null strings are left out, so telefono and fax can each be present or absent independently.
    /// </summary>
    [XmlAttribute]
    public string fax { get; set; }
}

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class RemitenteType
{
    /// <summary>
    /// Like DestinoType, this type carries only an rfc attribute, which is omitted when null.
    /// </summary>
    [XmlAttribute]
    public string rfc { get; set; }
}

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class ExpedidoEnType
{
    [XmlAttribute]
    public string alias { get; set; }

    [XmlAttribute]
    public string telefono { get; set; }
}

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class ReceptorType
{
    [XmlAttribute]
    public string email { get; set; }

    [XmlAttribute]
    public string telefono { get; set; }

    [XmlAttribute]
    public string fax { get; set; }
}

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class DestinoType
{
    [XmlAttribute]
    public string rfc { get; set; }
}

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class TipoDocumentoType
{
    /// <summary>
    /// Both attributes are enum-typed, so only text that matches an enum member round-trips. Any
    /// other value fails on reading.
    /// </summary>
    [XmlAttribute]
    public DescripcionType descripcion { get; set; }

    [XmlAttribute]
    public NombreCortoType nombreCorto { get; set; }
}

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class CFDType
{
    /// <summary>
    /// totalConLetra is free text. Nothing in these types derives it from a numeric total.
    /// </summary>
    [XmlAttribute]
    public string totalConLetra { get; set; }
}

// Element type of AddendaBuzonFiscalType.Retenciones; the code reads none of its members.
[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class RetencionType
{
}

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class ExtraType
{
    /// <summary>
    /// Each ExtraType is a name/value pair held in two attributes. atributo is data, not an XML
    /// attribute name, so any text is allowed in it.
    /// </summary>
    [XmlAttribute]
    public string atributo { get; set; }

    [XmlAttribute]
    public string valor { get; set; }
}

// ---------------------------------------------------------------- psgecfd

[Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/psgecfd")]
[XmlRoot(Namespace = "http://www.sat.gob.mx/psgecfd", IsNullable = false)]
public class PrestadoresDeServiciosDeCFD
{
    /// <summary>
    /// XmlRoot lets XmlSerializer read or write this type as a top-level psgecfd element on its
    /// own. That lets it be parsed from, or produced as, a single XmlElement such as one held in a
    /// complement's Any array.
    /// </summary>
    [XmlAttribute]
    public string nombre { get; set; }

    [XmlAttribute]
    public string rfc { get; set; }

    [XmlAttribute]
    public string noCertificado { get; set; }

    /// <summary>
    /// fechaAutorizacion is a non-nullable DateTime. It is written as an xs:dateTime whose offset
    /// depends on the value's Kind, and an absent attribute leaves DateTime.MinValue.
    /// </summary>
    [XmlAttribute]
    public DateTime fechaAutorizacion { get; set; }

    [XmlAttribute]
    public string noAutorizacion { get; set; }

    /// <summary>
    /// selloDelPSGECFD keeps the raw attribute text. This type does not verify or decode it.
    /// </summary>
    [XmlAttribute]
    public string selloDelPSGECFD { get; set; }
}
