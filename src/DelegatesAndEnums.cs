using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void CancelaCFDCompletedEventHandler(object sender, CancelaCFDCompletedEventArgs e);

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public enum DescripcionType
{
    Factura,
    [XmlEnum("Nota de Credito")]
    NotadeCredito,
    [XmlEnum("Nota de Cargo")]
    NotadeCargo,
    [XmlEnum("Recibo de Honorarios")]
    RecibodeHonorarios,
    [XmlEnum("Recibo de Arrendamiento")]
    RecibodeArrendamiento,
    [XmlEnum("Carta Porte")]
    CartaPorte,
    [XmlEnum("Comprobante Simplificado")]
    ComprobanteSimplificado,
    [XmlEnum("Donativo Deducible")]
    DonativoDeducible,
    [XmlEnum("Estado de Cuenta")]
    EstadodeCuenta,
    [XmlEnum("Comprobante Fiscal Digital para el Sector Primario")]
    ComprobanteFiscalDigitalparaelSectorPrimario,
}

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void GeneraCFDCompletedEventHandler(object sender, GeneraCFDCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void GeneraReporteMensualCompletedEventHandler(object sender, GeneraReporteMensualCompletedEventArgs e);

[Serializable]
[XmlType(AnonymousType = true, Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
[GeneratedCode("wsdl", "2.0.50727.3038")]
public enum InfoAdicionalComplexTypeTipoDeComprobante
{
    ingreso,
    egreso,
    traslado,
}

[Serializable]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
[GeneratedCode("xsd", "2.0.50727.3038")]
public enum NombreCortoType
{
    FAC,
    NCR,
    NCA,
    RHO,
    RAR,
    CPO,
    CSI,
    DDE,
    SP,
}

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[XmlType(AnonymousType = true, Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public enum RetencionTypeImpuesto
{
    ISR,
    IVA,
}

public struct TimeZoneTime
{
    public DateTimeOffset Time;
}

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void acuseCancelacionCompletedEventHandler(object sender, acuseCancelacionCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void acuseReciboCompletedEventHandler(object sender, acuseReciboCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void cancelCompletedEventHandler(object sender, cancelCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void cancelarBase64CompletedEventHandler(object sender, cancelarBase64CompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void cancelarCompletedEventHandler(object sender, cancelarCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void cancelarConOpcionesCompletedEventHandler(object sender, cancelarConOpcionesCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void cfdiPorUUIDCompletedEventHandler(object sender, cfdiPorUUIDCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void get_receiptCompletedEventHandler(object sender, get_receiptCompletedEventArgs e);

[Serializable]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
[GeneratedCode("wsdl", "2.0.50727.3038")]
public enum impuestoRetencionSimpleType
{
    ISR,
    IVA,
}

[Serializable]
[GeneratedCode("wsdl", "2.0.50727.3038")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/remision/4")]
public enum impuestoTrasladoSimpleType
{
    IVA,
    IEPS,
}

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void out_cancelCompletedEventHandler(object sender, out_cancelCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void query_pendingCompletedEventHandler(object sender, query_pendingCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void query_pending_cancellationCompletedEventHandler(object sender, query_pending_cancellationCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void quick_stampCompletedEventHandler(object sender, quick_stampCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void stampCompletedEventHandler(object sender, stampCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void stampedCompletedEventHandler(object sender, stampedCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void statusCompletedEventHandler(object sender, statusCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void timbradoCompletedEventHandler(object sender, timbradoCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void timbradoConOpcionesCompletedEventHandler(object sender, timbradoConOpcionesCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void timbradoPruebaCompletedEventHandler(object sender, timbradoPruebaCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void timbradoPruebaConOpcionesCompletedEventHandler(object sender, timbradoPruebaConOpcionesCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void timbrarBase64CompletedEventHandler(object sender, timbrarBase64CompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.3038")]
public delegate void timbrarCompletedEventHandler(object sender, timbrarCompletedEventArgs e);

namespace CFDi
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public enum ComprobanteImpuestosRetencionImpuesto
    {
        ISR,
        IVA,
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public enum ComprobanteTipoDeComprobante
    {
        ingreso,
        egreso,
        traslado,
    }

    [Serializable]
    [GeneratedCode("wsdl", "2.0.50727.3038")]
    [XmlType(AnonymousType = true, Namespace = "http://www.buzonfiscal.com/ns/xsd/bf/RequestTimbraCFDI")]
    public enum DocumentoTypeTipo
    {
        ZIP,
        XML,
    }

    [GeneratedCode("wsdl", "2.0.50727.3038")]
    public delegate void timbradoCFDCompletedEventHandler(object sender, timbradoCFDCompletedEventArgs e);
}
