/*
 * Holds the attribute-only data of addenda elements so XmlSerializer can read and write them: one
 * class for document-level values, and two same-shaped classes for issuer and recipient contact
 * data. Each property is a plain get/set over its backing field with no checks, so values pass
 * through unchanged. Every property except the Specified flag maps to an XML attribute of the same
 * name, and a null string attribute is left out of the output. The classes share no state and need
 * no call order.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

/// <summary>
/// Anonymous type: XmlSerializer gives it no XML type name of its own, so the element name comes
/// from the member that holds an instance.
/// </summary>
[Serializable, DebuggerStepThrough, DesignerCategory("code"), GeneratedCode("xsd", "2.0.50727.3038"), XmlType(AnonymousType = true, Namespace = "http://www.facturas.example/fec/addenda/1")]
public class AddendaFECCFD_FEC
{
    private string totalConLetraField;
    private string numerosDeFolioField;
    private DateTime fechaVencimientoField;
    private bool fechaVencimientoFieldSpecified;
    private string numeroPagareField;
    private string refIDField;
    private string informacionAdicionalField;
    private string clavePemexField;
    private string numEsField;
    private decimal totalIEPSField;

    /// <summary>
    /// The attribute name copies the property name exactly, lowercase t included, so renaming the
    /// property changes the XML it reads and writes.
    /// </summary>
    [XmlAttribute]
    public string totalConLetra {
        get { return totalConLetraField; }
        set { totalConLetraField = value; }
    }

    [XmlAttribute]
    public string NumerosDeFolio {
        get { return numerosDeFolioField; }
        set { numerosDeFolioField = value; }
    }

    /// <summary>
    /// Written as an xs:dateTime attribute only while FechaVencimientoSpecified is true; with the
    /// flag false, the attribute is omitted even if a date was assigned.
    /// </summary>
    [XmlAttribute]
    public DateTime FechaVencimiento {
        get { return fechaVencimientoField; }
        set { fechaVencimientoField = value; }
    }

    /// <summary>
    /// XmlSerializer pairs this flag with FechaVencimiento through the Specified suffix: reading
    /// sets it true when the attribute is present, and writing checks it. XmlIgnore keeps the flag
    /// itself out of the XML.
    /// </summary>
    [XmlIgnore]
    public bool FechaVencimientoSpecified {
        get { return fechaVencimientoFieldSpecified; }
        set { fechaVencimientoFieldSpecified = value; }
    }

    [XmlAttribute]
    public string NumeroPagare {
        get { return numeroPagareField; }
        set { numeroPagareField = value; }
    }

    [XmlAttribute]
    public string RefID {
        get { return refIDField; }
        set { refIDField = value; }
    }

    [XmlAttribute]
    public string InformacionAdicional {
        get { return informacionAdicionalField; }
        set { informacionAdicionalField = value; }
    }

    [XmlAttribute]
    public string ClavePemex {
        get { return clavePemexField; }
        set { clavePemexField = value; }
    }

    [XmlAttribute]
    public string NumEs {
        get { return numEsField; }
        set { numEsField = value; }
    }

    /// <summary>
    /// This value type has no Specified companion, so the attribute is always written; an unset
    /// value goes out as TotalIEPS="0".
    /// </summary>
    [XmlAttribute]
    public decimal TotalIEPS {
        get { return totalIEPSField; }
        set { totalIEPSField = value; }
    }
}

/// <summary>
/// Has the same four attributes as AddendaFECReceptor_FEC, but the two are separate types, so one
/// cannot be passed where the other is expected.
/// </summary>
[Serializable, DebuggerStepThrough, DesignerCategory("code"), GeneratedCode("xsd", "2.0.50727.3038"), XmlType(AnonymousType = true, Namespace = "http://www.facturas.example/fec/addenda/1")]
public class AddendaFECEmisor_FEC
{
    private string telefonoField;
    private string faxField;
    private string emailField;
    private string webField;

    [XmlAttribute]
    public string Telefono {
        get { return telefonoField; }
        set { telefonoField = value; }
    }

    [XmlAttribute]
    public string Fax {
        get { return faxField; }
        set { faxField = value; }
    }

    /// <summary>
    /// XML attribute names are case-sensitive, so the lowercase email and web must stay as written
    /// to match the XML.
    /// </summary>
    [XmlAttribute]
    public string email {
        get { return emailField; }
        set { emailField = value; }
    }

    [XmlAttribute]
    public string web {
        get { return webField; }
        set { webField = value; }
    }
}

[Serializable, DebuggerStepThrough, DesignerCategory("code"), GeneratedCode("xsd", "2.0.50727.3038"), XmlType(AnonymousType = true, Namespace = "http://www.facturas.example/fec/addenda/1")]
public class AddendaFECReceptor_FEC
{
    private string telefonoField;
    private string faxField;
    private string emailField;
    private string webField;

    [XmlAttribute]
    public string Telefono {
        get { return telefonoField; }
        set { telefonoField = value; }
    }

    [XmlAttribute]
    public string Fax {
        get { return faxField; }
        set { faxField = value; }
    }

    [XmlAttribute]
    public string email {
        get { return emailField; }
        set { emailField = value; }
    }

    [XmlAttribute]
    public string web {
        get { return webField; }
        set { webField = value; }
    }
}
