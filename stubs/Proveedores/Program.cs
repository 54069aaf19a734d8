// Stand-in for the outside web services LanbeTro calls, for its tests and runs: the BUZONFISCAL
// corporate web service (GeneraCFD, CancelaCFD, GeneraReporteMensual) and the stamping providers
// TF (timbradoCFD), SF (timbrar, cancelar), PR (timbrado, cancelar) and FK (stamp, cancel).
// SOAP 1.1 over HTTP on 127.0.0.1, any path, routed by SOAPAction (or the request element).
// It does the work: it issues and seals CFD 2.2 with folios of its own series, checks the seal of
// the CFDI 3.2 it stamps, stamps them with its own key, cancels what it issued or stamped, and
// keeps all of it in estado.json in its state folder (with its key, sat.key, and certificate, sat.cer).
// Usage: Proveedores [port (PROVEEDORES_PORT, 8090)] [state folder (PROVEEDORES_DATOS, run/proveedores)]
//                    [ConfigFE folder with the cadena original stylesheets (PROVEEDORES_CONFIGFE, src/ConfigFE)]
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
string Opcion(int i, string env, string defecto) => args.Length > i ? args[i] : Environment.GetEnvironmentVariable(env) ?? defecto;
int port = int.Parse(Opcion(0, "PROVEEDORES_PORT", "8090"));
var servicio = new Servicio(Opcion(1, "PROVEEDORES_DATOS", "run/proveedores"), Opcion(2, "PROVEEDORES_CONFIGFE", "src/ConfigFE"));
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Prefixes.Add("http://localhost:" + port + "/");
listener.Start();
Console.WriteLine("BUZONFISCAL/TF/SF/PR/FK stand-in on 127.0.0.1:" + port);
while (true)
{
    var ctx = listener.GetContext();
    try { servicio.Atender(ctx); }
    catch (Exception ex) { Console.Error.WriteLine(ex); try { ctx.Response.Abort(); } catch { } }
}

// A refusal: the code and message each provider sends back in its own shape.
class Rechazo : Exception
{
    public readonly string Codigo;
    public Rechazo(string codigo, string mensaje) : base(mensaje) { Codigo = codigo; }
}

class Serie { public long Folio; public int NoAprobacion, AnoAprobacion; }
class Cfd { public string RfcEmisor, RfcReceptor, Serie, Fecha, Total, Iva, Tipo, NoAprobacion, AnoAprobacion; public long Folio; public DateTime? Cancelado; }
class Timbre { public string Uuid, Proveedor, Rfc, NoCertificado, Fecha, SelloCFD, SelloSAT; public DateTime? Cancelado; }
class Estado
{
    public Dictionary<string, Serie> Series = new();
    public List<Cfd> Cfds = new();
    public List<Timbre> Timbres = new();
}

class Servicio
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Bc = "http://www.buzonfiscal.com/ns/xsd/bf/bfcorp/2",
        Cfd2 = "http://www.sat.gob.mx/cfd/2", Cfd3 = "http://www.sat.gob.mx/cfd/3", Psg = "http://www.sat.gob.mx/psgecfd",
        Tfd = "http://www.sat.gob.mx/TimbreFiscalDigital", Sf = "http://timbrado.example/sf", Pr = "http://timbrado.example/pr",
        Fk = "http://timbrado.example/fk";
    static readonly string[] Domicilio = { "calle", "noExterior", "noInterior", "colonia", "localidad", "referencia", "municipio", "estado", "pais", "codigoPostal" };
    static readonly JsonSerializerOptions Json = new() { IncludeFields = true, WriteIndented = true };
    // Who this service is as a PSGECFD (the complement of the CFD it issues); the Remision carries no
    // fiscal regime nor currency, so every CFD gets the ones below.
    const string NombrePS = "BUZON FISCAL DE PRUEBA", RfcPS = "BFP080101AB1", NoAutorizacionPS = "1",
        Regimen = "Regimen General de Ley Personas Morales", Moneda = "MXN", NoCertificadoPropio = "20001000000300022815";
    readonly string rutaEstado;
    readonly RSA llave = RSA.Create();
    readonly X509Certificate2 certificado;
    readonly string noCertificado;
    readonly XslCompiledTransform xslt22 = new(), xslt32 = new();
    readonly Estado estado;

    public Servicio(string datos, string configFE)
    {
        Directory.CreateDirectory(datos);
        xslt22.Load(Path.Combine(configFE, "cadenaoriginal_2_2.xslt"));
        xslt32.Load(Path.Combine(configFE, "cadenaoriginal_3_2.xslt"));
        string rutaLlave = Path.Combine(datos, "sat.key"), rutaCer = Path.Combine(datos, "sat.cer");
        if (!File.Exists(rutaLlave) || !File.Exists(rutaCer))
        {
            // Made once: an RSA key and a self-signed certificate whose serial is the ASCII of its number.
            var nombre = new X500DistinguishedNameBuilder();
            nombre.AddCommonName(NombrePS);
            nombre.Add("2.5.4.45", RfcPS);
            nombre.AddOrganizationalUnitName("PRUEBAS");
            var solicitud = new CertificateRequest(nombre.Build(), llave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The certificate is self-signed with this service's own key, and this one key both
            // seals the CFD and stands for the SAT in the stamps, whereas a real CSD and the SAT's
            // stamp certificate are issued by the SAT.
            var cer = solicitud.Create(solicitud.SubjectName, X509SignatureGenerator.CreateForRSA(llave, RSASignaturePadding.Pkcs1),
                DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10), Encoding.ASCII.GetBytes(NoCertificadoPropio));
            File.WriteAllBytes(rutaCer, cer.RawData);
            File.WriteAllText(rutaLlave, llave.ExportPkcs8PrivateKeyPem());
        }
        llave.ImportFromPem(File.ReadAllText(rutaLlave));
        certificado = X509CertificateLoader.LoadCertificate(File.ReadAllBytes(rutaCer));
        noCertificado = NumeroCertificado(certificado);
        rutaEstado = Path.Combine(datos, "estado.json");
        estado = File.Exists(rutaEstado) ? JsonSerializer.Deserialize<Estado>(File.ReadAllText(rutaEstado), Json) : new Estado();
    }

    public void Atender(HttpListenerContext ctx)
    {
        XElement respuesta;
        int status = 200;
        try
        {
            var sobre = XDocument.Load(ctx.Request.InputStream);
            var pedido = Hijo(sobre.Root, "Body")?.Elements().FirstOrDefault() ?? throw new Rechazo("Client", "Falta el cuerpo SOAP");
            string accion = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"', ' ');
            string clave = accion != "" ? string.Join("/", accion.Split('/').TakeLast(2)) : pedido.Name.LocalName switch
            {
                "RequestGeneraCFD" => "2/GeneraCFDv2",
                "RequestCancelaCFD" => "2/CancelaCFD",
                "RequestReporteMensual" => "2/GeneraReporteMensual",
                "RequestTimbradoCFD" => "tf/timbradoCFD",
                var n => pedido.Name.NamespaceName.Split('/').Last() + "/" + n,
            };
            lock (this)
            {
                respuesta = clave switch
                {
                    "2/GeneraCFDv2" => GeneraCFD(pedido),
                    "2/CancelaCFD" => CancelaCFD(pedido),
                    "2/GeneraReporteMensual" => ReporteMensual(pedido),
                    "tf/timbradoCFD" => TimbradoTF(pedido),
                    "sf/timbrar" => TimbrarSF(pedido),
                    "sf/cancelar" => CancelarSF(pedido),
                    "pr/timbrado" => TimbradoPR(pedido),
                    "pr/cancelar" => CancelarPR(pedido),
                    "fk/stamp" => StampFK(pedido),
                    "fk/cancel" => CancelFK(pedido),
                    _ => throw new Rechazo("Client", "Operación desconocida: " + (accion != "" ? accion : pedido.Name.ToString())),
                };
            }
        }
        catch (Exception ex)
        {
            status = 500;
            respuesta = new XElement(Soap + "Fault",
                new XElement("faultcode", "soap:" + (ex is Rechazo r && r.Codigo == "Client" || ex is XmlException ? "Client" : "Server")),
                new XElement("faultstring", ex.Message), new XElement("detail"));
        }
        var envio = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", respuesta));
        var ms = new MemoryStream();
        using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) })) envio.Save(w);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "text/xml; charset=utf-8";
        ctx.Response.ContentLength64 = ms.Length;
        ctx.Response.OutputStream.Write(ms.ToArray());
        ctx.Response.Close();
    }

    // ------------------------------------------------------------------ BUZONFISCAL

    XElement GeneraCFD(XElement pedido)
    {
        var rem = Hijo(pedido, "Remision");
        XElement ib = Hijo(rem, "InfoBasica"), ia = Hijo(rem, "InfoAdicional"), conceptos = Hijo(rem, "Conceptos");
        string falta = rem == null ? "Remision" : ib == null ? "Remision/InfoBasica"
            : Atr(ib, "rfcEmisor") == null ? "Remision/InfoBasica/@rfcEmisor" : Atr(ib, "rfcReceptor") == null ? "Remision/InfoBasica/@rfcReceptor"
            : ia == null ? "Remision/InfoAdicional" : new[] { "formaDePago", "subTotal", "total", "tipoDeComprobante" }.Where(a => Atr(ia, a) == null).Select(a => "Remision/InfoAdicional/@" + a).FirstOrDefault()
            ?? (conceptos == null || !Hijos(conceptos, "Concepto").Any() ? "Remision/Conceptos/Concepto"
            : Hijos(conceptos, "Concepto").SelectMany(c => new[] { "cantidad", "descripcion", "valorUnitario", "importe" }.Where(a => Atr(c, a) == null))
                .Select(a => "Remision/Conceptos/Concepto/@" + a).FirstOrDefault());
        if (falta != null)
            return new XElement(Bc + "ResponseGeneraCFD", Resultado(301, "Falta un dato requerido de la remisión: ", falta));

        string rfcEmisor = Rfc(Atr(ib, "rfcEmisor")), serieTexto = Atr(ib, "serie")?.Trim() ?? "";
        if (!estado.Series.TryGetValue(rfcEmisor + "|" + serieTexto, out var serie))
            estado.Series[rfcEmisor + "|" + serieTexto] = serie = new Serie { NoAprobacion = estado.Series.Count + 1, AnoAprobacion = DateTime.Now.Year };
        long folio = serie.Folio + 1;
        string fecha = Ahora();
        XElement expedido = Hijo(rem, "ExpedidoEn"), fiscal = Hijo(rem, "DomicilioFiscal"), lugar = Atr(expedido, "municipio") != null ? expedido : fiscal;
        var impuestos = Hijo(rem, "Impuestos");
        var comp = new XElement(Cfd2 + "Comprobante",
            A("version", "2.2"), A("serie", serieTexto), A("folio", folio.ToString()), A("fecha", fecha), A("sello", "-"),
            A("noAprobacion", serie.NoAprobacion.ToString()), A("anoAprobacion", serie.AnoAprobacion.ToString()), A("formaDePago", Atr(ia, "formaDePago")),
            A("noCertificado", noCertificado), A("certificado", Convert.ToBase64String(certificado.RawData)),
            A("condicionesDePago", Atr(ia, "condicionesDePago")), A("subTotal", Atr(ia, "subTotal")), A("descuento", Atr(ia, "descuento") ?? "0"), A("Moneda", Moneda),
            A("total", Atr(ia, "total")), A("tipoDeComprobante", Atr(ia, "tipoDeComprobante")), A("metodoDePago", Atr(ia, "metodoDePago") ?? "No identificado"),
            A("LugarExpedicion", string.Join(", ", new[] { Atr(lugar, "municipio"), Atr(lugar, "estado") }.Where(v => v != null)) is var l && l != "" ? l : "No identificado"),
            new XElement(Cfd2 + "Emisor", A("rfc", rfcEmisor), A("nombre", Atr(Hijo(rem, "Emisor"), "nombre")),
                Ubicacion("DomicilioFiscal", fiscal), Ubicacion("ExpedidoEn", expedido), new XElement(Cfd2 + "RegimenFiscal", A("Regimen", Regimen))),
            new XElement(Cfd2 + "Receptor", A("rfc", Rfc(Atr(ib, "rfcReceptor"))), A("nombre", Atr(Hijo(rem, "Receptor"), "nombre")),
                Ubicacion("Domicilio", Hijo(rem, "DomicilioReceptor"))),
            new XElement(Cfd2 + "Conceptos", Hijos(conceptos, "Concepto").Select(c => new XElement(Cfd2 + "Concepto",
                new[] { "cantidad", "unidad", "noIdentificacion", "descripcion", "valorUnitario", "importe" }.Select(a => A(a, Atr(c, a)))))),
            new XElement(Cfd2 + "Impuestos", A("totalImpuestosRetenidos", Atr(impuestos, "totalImpuestosRetenidos")),
                A("totalImpuestosTrasladados", Atr(impuestos, "totalImpuestosTrasladados")),
                Hijos(Hijo(impuestos, "Retenciones"), "Retencion").Any() ? new XElement(Cfd2 + "Retenciones", Hijos(Hijo(impuestos, "Retenciones"), "Retencion")
                    .Select(t => new XElement(Cfd2 + "Retencion", A("impuesto", Atr(t, "impuesto")), A("importe", Atr(t, "importe"))))) : null,
                Hijos(Hijo(impuestos, "Traslados"), "Traslado").Any() ? new XElement(Cfd2 + "Traslados", Hijos(Hijo(impuestos, "Traslados"), "Traslado")
                    .Select(t => new XElement(Cfd2 + "Traslado", A("impuesto", Atr(t, "impuesto")), A("tasa", Atr(t, "tasa")), A("importe", Atr(t, "importe"))))) : null));
        // The seal over the cadena original; the PSGECFD seal over the same cadena followed by the complement's data.
        string cadena = Cadena(xslt22, new XDocument(comp));
        comp.SetAttributeValue("sello", Sellar(cadena));
        string fechaAutorizacion = certificado.NotBefore.ToString("s");
        comp.Add(new XElement(Cfd2 + "Complemento", new XElement(Psg + "PrestadoresDeServiciosDeCFD", new XAttribute(XNamespace.Xmlns + "psgecfd", Psg),
            A("nombre", NombrePS), A("rfc", RfcPS), A("noCertificado", noCertificado), A("fechaAutorizacion", fechaAutorizacion),
            A("noAutorizacion", NoAutorizacionPS), A("selloDelPSGECFD",
                Sellar(cadena.Substring(0, cadena.Length - 1) + string.Join("|", NombrePS, RfcPS, noCertificado, fechaAutorizacion, NoAutorizacionPS) + "||")))));
        if (Hijo(rem, "Addenda")?.Elements().Any() == true)
            comp.Add(new XElement(Cfd2 + "Addenda", Hijo(rem, "Addenda").Elements()));

        serie.Folio = folio;
        estado.Cfds.Add(new Cfd
        {
            RfcEmisor = rfcEmisor, RfcReceptor = Rfc(Atr(ib, "rfcReceptor")), Serie = serieTexto, Folio = folio, Fecha = fecha,
            Total = Atr(ia, "total"), Iva = Hijos(Hijo(impuestos, "Traslados"), "Traslado").Where(t => Atr(t, "impuesto") == "IVA").Select(t => Atr(t, "importe")).FirstOrDefault() ?? "0",
            Tipo = Atr(ia, "tipoDeComprobante"), NoAprobacion = serie.NoAprobacion.ToString(), AnoAprobacion = serie.AnoAprobacion.ToString(),
        });
        Guardar();
        return new XElement(Bc + "ResponseGeneraCFD", comp, new XElement(Bc + "InfoCFD", new XAttribute("serie", serieTexto), A("folio", folio.ToString())));
    }

    XElement CancelaCFD(XElement pedido)
    {
        string rfcEmisor = Rfc(Atr(pedido, "rfcEmisor")), serie = Atr(pedido, "serie")?.Trim() ?? "";
        long.TryParse(Atr(pedido, "folio"), out long folio);
        var cfd = estado.Cfds.Find(c => c.RfcEmisor == rfcEmisor && c.Serie == serie && c.Folio == folio);
        if (cfd == null)
            return new XElement(Bc + "ResponseCancelaCFD", Resultado(401, "El comprobante no fue emitido por este servicio", rfcEmisor + " " + serie + folio));
        if (cfd.Cancelado != null)
            return new XElement(Bc + "ResponseCancelaCFD", Resultado(402, "El comprobante ya estaba cancelado desde " + cfd.Cancelado.Value.ToString("s"), rfcEmisor + " " + serie + folio));
        cfd.Cancelado = DateTime.Now;
        Guardar();
        return new XElement(Bc + "ResponseCancelaCFD", A("fecha", cfd.Cancelado.Value.ToString("s")));
    }

    // The monthly report of the SAT: one line per CFD issued in the month (estado 1) and one per CFD
    // cancelled in it (estado 0): |rfcReceptor|serie|folio|anoAprobacion+noAprobacion|fecha|total|IVA|estado|efecto|
    XElement ReporteMensual(XElement pedido)
    {
        string rfcEmisor = Rfc(Atr(pedido, "rfcEmisor"));
        int anio = int.Parse(Atr(pedido, "anio") ?? "0"), mes = int.Parse(Atr(pedido, "mes") ?? "0");
        bool EnMes(DateTime f) => f.Year == anio && f.Month == mes;
        string Linea(Cfd c, DateTime f, int estadoCfd) => "|" + string.Join("|", c.RfcReceptor, c.Serie, c.Folio, c.AnoAprobacion + c.NoAprobacion,
            f.ToString("dd/MM/yyyy HH:mm:ss"), c.Total, c.Iva, estadoCfd, c.Tipo?.Substring(0, 1).ToUpper()) + "|";
        var lineas = new List<string>();
        foreach (var c in estado.Cfds.Where(c => c.RfcEmisor == rfcEmisor))
        {
            if (EnMes(DateTime.Parse(c.Fecha))) lineas.Add(Linea(c, DateTime.Parse(c.Fecha), 1));
            if (c.Cancelado is DateTime f && EnMes(f)) lineas.Add(Linea(c, f, 0));
        }
        return new XElement(Bc + "ResponseReporteMensual", string.Join("\n", lineas.Prepend("|" + rfcEmisor + "|" + anio.ToString("0000") + "|" + mes.ToString("00") + "|" + lineas.Count + "|")) + "\n");
    }

    XElement Resultado(int codigo, string mensaje, string ubicacion) =>
        new XElement(Bc + "Result", new XElement(Bc + "Message", A("code", codigo.ToString()), A("message", mensaje), A("location", ubicacion)));

    // ------------------------------------------------------------------ stamping

    // Checks the seal of a CFDI 3.2 against the certificate it carries and stamps it (a CFDI already
    // stamped here, same seal, gets its stamp again). Returns the stamp and the stamped document.
    (Timbre, XDocument) Timbrar(byte[] xml, string proveedor)
    {
        XDocument doc;
        try { doc = XDocument.Load(new MemoryStream(xml), LoadOptions.PreserveWhitespace); }
        catch (Exception ex) { throw new Rechazo("301", "XML mal formado: " + ex.Message); }
        var comp = doc.Root;
        // The only checks are the root element, version 3.2, and the seal against the certificate
        // the CFDI carries. A real stamping provider also requires that certificate to be a CSD
        // issued by the SAT and the CFDI to be valid against the schema, and neither is checked
        // here.
        if (comp.Name != Cfd3 + "Comprobante" || Atr(comp, "version") != "3.2")
            throw new Rechazo("301", "El documento no es un CFDI versión 3.2");
        string sello = Atr(comp, "sello"), certificadoCfd = Atr(comp, "certificado");
        if (sello == null || certificadoCfd == null) throw new Rechazo("302", "El CFDI no trae sello o certificado");
        X509Certificate2 cer;
        try { cer = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(certificadoCfd)); }
        catch { throw new Rechazo("308", "El certificado del CFDI no es válido"); }
        bool valido;
        try { valido = cer.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(Cadena(xslt32, doc)), Convert.FromBase64String(sello), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1); }
        catch { valido = false; }
        if (!valido) throw new Rechazo("302", "Sello mal formado o inválido");
        var timbre = estado.Timbres.Find(t => t.SelloCFD == sello);
        if (timbre == null)
        {
            timbre = new Timbre
            {
                Uuid = Guid.NewGuid().ToString().ToUpper(), Proveedor = proveedor, Rfc = Rfc(Atr(Hijo(comp, "Emisor"), "rfc")),
                NoCertificado = NumeroCertificado(cer), Fecha = Ahora(), SelloCFD = sello,
            };
            // The selloSAT follows the TFD 1.0 cadena original but is signed with this service's
            // key, so it verifies only against sat.cer here, not against a certificate of the SAT.
            timbre.SelloSAT = Sellar("||1.0|" + timbre.Uuid + "|" + timbre.Fecha + "|" + sello + "|" + noCertificado + "||");
            estado.Timbres.Add(timbre);
            Guardar();
        }
        var complemento = comp.Element(Cfd3 + "Complemento");
        if (complemento == null)
        {
            complemento = new XElement(Cfd3 + "Complemento");
            if (comp.Element(Cfd3 + "Addenda") is XElement addenda) addenda.AddBeforeSelf(complemento); else comp.Add(complemento);
        }
        complemento.Add(new XElement(Tfd + "TimbreFiscalDigital", new XAttribute(XNamespace.Xmlns + "tfd", Tfd), AtributosTimbre(timbre)));
        return (timbre, doc);
    }

    object[] AtributosTimbre(Timbre t) => new object[] { A("version", "1.0"), A("UUID", t.Uuid), A("FechaTimbrado", t.Fecha), A("selloCFD", t.SelloCFD),
        A("noCertificadoSAT", noCertificado), A("selloSAT", t.SelloSAT) };

    static byte[] Bytes(XDocument doc)
    {
        var ms = new MemoryStream();
        using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) })) doc.Save(w);
        return ms.ToArray();
    }

    XElement TimbradoTF(XElement pedido)
    {
        string archivo = Hijo(Hijo(pedido, "Documento"), "Archivo")?.Value;
        var comp = Hijo(pedido, "Comprobante");
        byte[] xml = !string.IsNullOrWhiteSpace(archivo) ? Convert.FromBase64String(archivo)
            : comp != null ? Bytes(new XDocument(comp)) : throw new Rechazo("Client", "La solicitud no trae el comprobante");
        try { return new XElement(Tfd + "TimbreFiscalDigital", AtributosTimbre(Timbrar(xml, "TF").Item1)); }
        catch (Rechazo r) when (r.Codigo != "Client") { throw new Rechazo("Server", r.Codigo + " " + r.Message); }
    }

    XElement TimbrarSF(XElement pedido)
    {
        XElement resultado;
        try
        {
            var (_, doc) = Timbrar(Convert.FromBase64String(Hijo(pedido, "cfdi")?.Value ?? ""), "SF");
            resultado = new XElement(Sf + "resultados", new XElement(Sf + "status", 200), new XElement(Sf + "mensaje", "Comprobante timbrado satisfactoriamente"),
                Hijo(pedido, "regresarXml")?.Value == "false" ? null : new XElement(Sf + "cfdiTimbrado", Convert.ToBase64String(Bytes(doc))));
        }
        catch (Rechazo r) { resultado = new XElement(Sf + "resultados", new XElement(Sf + "status", r.Codigo), new XElement(Sf + "mensaje", r.Message)); }
        return new XElement(Sf + "timbrarResponse", new XElement(Sf + "timbrarResult", new XElement(Sf + "status", 200),
            new XElement(Sf + "mensaje", "Solicitud procesada"), resultado));
    }

    XElement TimbradoPR(XElement pedido)
    {
        XElement r;
        string id = Guid.NewGuid().ToString("N"), contrato = Hijo(pedido, "contrato")?.Value is string c && c != "" ? c : "-";
        try
        {
            var (t, doc) = Timbrar(Encoding.UTF8.GetBytes(Hijo(pedido, "xml")?.Value ?? ""), "PR");
            r = new XElement("servicioTimbrado", new XElement("id", id), new XElement("timbradoOk", "true"), new XElement("contrato", contrato),
                new XElement("codigo", "0"), new XElement("mensaje", "Timbrado exitoso"), new XElement("version", "1.0"), new XElement("uuid", t.Uuid),
                new XElement("FechaTimbrado", t.Fecha), new XElement("selloCFD", t.SelloCFD), new XElement("noCertificadoSAT", noCertificado),
                new XElement("selloSAT", t.SelloSAT), new XElement("xmlBase64", Convert.ToBase64String(Bytes(doc))));
        }
        catch (Rechazo e)
        {
            r = new XElement("servicioTimbrado", new XElement("id", id), new XElement("timbradoOk", "false"), new XElement("contrato", contrato),
                new XElement("codigo", e.Codigo), new XElement("mensaje", e.Message));
        }
        return new XElement(Pr + "timbradoResponse", new XElement(Pr + "timbradoResult", Texto(r)));
    }

    XElement StampFK(XElement pedido)
    {
        XElement r;
        try
        {
            var (t, _) = Timbrar(Convert.FromBase64String(Hijo(pedido, "xml")?.Value ?? ""), "FK");
            r = new XElement(Fk + "stampResult", new XElement(Fk + "UUID", t.Uuid), new XElement(Fk + "Fecha", t.Fecha),
                new XElement(Fk + "CodEstatus", "Comprobante timbrado satisfactoriamente"), new XElement(Fk + "SatSeal", t.SelloSAT),
                new XElement(Fk + "NoCertificadoSAT", noCertificado));
        }
        catch (Rechazo e)
        {
            r = new XElement(Fk + "stampResult", new XElement(Fk + "Incidencias", new XElement(Fk + "Incidencia",
                new XElement(Fk + "CodigoError", e.Codigo), new XElement(Fk + "MensajeIncidencia", e.Message))));
        }
        return new XElement(Fk + "stampResponse", r);
    }

    // ------------------------------------------------------------------ cancelling

    // The certificate and key must belong together. Who may cancel a UUID: when the certificate has
    // the RFC in its subject (x500UniqueIdentifier, 2.5.4.45: "RFC" or "RFC / RFC of the representative"),
    // the issuer RFC of the stamped CFDI must be that RFC; without it, the certificate must be the one
    // that sealed the CFDI (same certificate number). Per UUID: 201 cancelled now, 202 already
    // cancelled, 203 another issuer's, 205 not stamped here.
    List<(string Uuid, string Codigo, string Mensaje)> Cancelar(X509Certificate2 cer, RSA clave, IEnumerable<string> uuids)
    {
        if (!cer.GetRSAPublicKey().ExportParameters(false).Modulus.AsSpan().SequenceEqual(clave.ExportParameters(false).Modulus))
            throw new Rechazo("310", "El certificado no corresponde con la llave privada");
        string rfc = RfcCertificado(cer), numero = NumeroCertificado(cer);
        var fecha = DateTime.Now;
        var salida = new List<(string, string, string)>();
        foreach (string u in uuids.Select(u => u.Trim().ToUpper()))
        {
            // Only stamps held in estado.json can be found, so a UUID stamped anywhere else gets
            // 205. Cancelling through the SAT reaches any stamped UUID, whichever provider stamped
            // it.
            var t = estado.Timbres.Find(x => x.Uuid == u);
            if (t == null) salida.Add((u, "205", "UUID no existe"));
            else if (rfc != null ? t.Rfc != rfc : t.NoCertificado != numero) salida.Add((u, "203", "UUID no corresponde al emisor"));
            else if (t.Cancelado != null) salida.Add((u, "202", "UUID previamente cancelado"));
            else { t.Cancelado = fecha; salida.Add((u, "201", "UUID cancelado")); }
        }
        Guardar();
        return salida;
    }

    string Acuse(X509Certificate2 cer, List<(string Uuid, string Codigo, string Mensaje)> res)
    {
        string fecha = Ahora(), rfc = RfcCertificado(cer) ?? NumeroCertificado(cer);
        return Texto(new XElement("Acuse", A("Fecha", fecha), A("RfcEmisor", rfc), res.Select(r => new XElement("Folios",
            new XElement("UUID", r.Uuid), new XElement("EstatusUUID", r.Codigo))),
            new XElement("Sello", Sellar("||" + fecha + "|" + rfc + "|" + string.Join("|", res.Select(r => r.Uuid + "|" + r.Codigo)) + "||"))));
    }

    (X509Certificate2, RSA) CertificadoYLlaveDer(string cer, string llaveDer, string clave)
    {
        try
        {
            var rsa = RSA.Create();
            rsa.ImportEncryptedPkcs8PrivateKey(clave ?? "", Convert.FromBase64String(llaveDer ?? ""), out _);
            return (X509CertificateLoader.LoadCertificate(Convert.FromBase64String(cer ?? "")), rsa);
        }
        catch (Exception ex) { throw new Rechazo("311", "No se pudo abrir el certificado o la llave privada con su contraseña: " + ex.Message); }
    }

    XElement CancelarSF(XElement pedido)
    {
        var resp = new XElement(Sf + "cancelarResult");
        try
        {
            var (cer, rsa) = CertificadoYLlaveDer(Hijo(pedido, "derCertCSD")?.Value, Hijo(pedido, "derKeyCSD")?.Value, Hijo(pedido, "contrasenaCSD")?.Value);
            var res = Cancelar(cer, rsa, Hijos(pedido, "uuids").Select(e => e.Value));
            resp.Add(new XElement(Sf + "status", 200), new XElement(Sf + "mensaje", "Solicitud procesada"), res.Select(r => new XElement(Sf + "resultados",
                new XElement(Sf + "status", 200), new XElement(Sf + "statusUUID", r.Codigo), new XElement(Sf + "uuid", r.Uuid), new XElement(Sf + "mensaje", r.Mensaje))));
        }
        catch (Rechazo r) { resp.Add(new XElement(Sf + "status", r.Codigo), new XElement(Sf + "mensaje", r.Message)); }
        return new XElement(Sf + "cancelarResponse", resp);
    }

    XElement CancelarPR(XElement pedido)
    {
        XElement r;
        string rfcPedido = Hijo(pedido, "rfcEmisor")?.Value is string s && s.Trim() != "" ? Rfc(s) : "-";
        try
        {
            var (cer, rsa) = CertificadoYLlaveDer(Hijo(pedido, "cert")?.Value, Hijo(pedido, "llave")?.Value, Hijo(pedido, "passLlave")?.Value);
            var res = Cancelar(cer, rsa, Hijos(pedido, "uuids").Select(e => e.Value));
            r = new XElement("servicioCancel", new XElement("statusOk", "true"), new XElement("rfc", RfcCertificado(cer) ?? rfcPedido),
                new XElement("codigo", "0"), new XElement("mensaje", "Solicitud procesada"),
                new XElement("cancelaciones", res.Select(c => new XElement("cancelacion", new XElement("uuid", c.Uuid), new XElement("codigo", c.Codigo), new XElement("mensaje", c.Mensaje)))),
                new XElement("acuseCancelBase64", Convert.ToBase64String(Encoding.UTF8.GetBytes(Acuse(cer, res)))));
        }
        catch (Rechazo e)
        {
            r = new XElement("servicioCancel", new XElement("statusOk", "false"), new XElement("rfc", rfcPedido),
                new XElement("codigo", e.Codigo), new XElement("mensaje", e.Message));
        }
        return new XElement(Pr + "cancelarResponse", new XElement(Pr + "cancelarResult", Texto(r)));
    }

    // FK takes PEM files: the certificate, and the key encrypted with the password sent as "password"
    // (OpenSSL's "Proc-Type: 4,ENCRYPTED" with DES-EDE3-CBC, as FabricaPEM writes it, or PKCS#8).
    XElement CancelFK(XElement pedido)
    {
        XElement r;
        try
        {
            X509Certificate2 cer;
            var rsa = RSA.Create();
            try
            {
                cer = X509Certificate2.CreateFromPem(Encoding.UTF8.GetString(Convert.FromBase64String(Hijo(pedido, "cer")?.Value ?? "")));
                string pem = Encoding.UTF8.GetString(Convert.FromBase64String(Hijo(pedido, "key")?.Value ?? "")), clave = Hijo(pedido, "password")?.Value ?? "";
                if (pem.Contains("Proc-Type: 4,ENCRYPTED")) rsa.ImportRSAPrivateKey(PemCifrado(pem, clave), out _);
                else if (pem.Contains("ENCRYPTED PRIVATE KEY")) rsa.ImportFromEncryptedPem(pem, clave);
                else rsa.ImportFromPem(pem);
            }
            catch (Exception ex) { throw new Rechazo("311", "No se pudo abrir el certificado o la llave privada con su contraseña: " + ex.Message); }
            var res = Cancelar(cer, rsa, Hijos(Hijo(pedido, "UUIDS"), "uuids").Select(e => e.Value));
            r = new XElement(Fk + "cancelResult", new XElement(Fk + "Folios", res.Select(c => new XElement(Fk + "Folio",
                new XElement(Fk + "UUID", c.Uuid), new XElement(Fk + "EstatusUUID", c.Codigo)))), new XElement(Fk + "Acuse", Acuse(cer, res)));
        }
        catch (Rechazo e) { r = new XElement(Fk + "cancelResult", new XElement(Fk + "CodEstatus", e.Codigo + " " + e.Message)); }
        return new XElement(Fk + "cancelResponse", r);
    }

    // PKCS#1 key out of an OpenSSL-encrypted PEM: key = EVP_BytesToKey(MD5, salt = first 8 bytes of the IV).
    static byte[] PemCifrado(string pem, string clave)
    {
        var lineas = pem.Split('\n').Select(l => l.Trim()).ToList();
        string[] dek = lineas.First(l => l.StartsWith("DEK-Info:")).Substring(9).Trim().Split(',');
        if (dek[0] != "DES-EDE3-CBC") throw new CryptographicException("Cifrado no soportado: " + dek[0]);
        byte[] iv = Convert.FromHexString(dek[1]), pass = Encoding.UTF8.GetBytes(clave), bloque = Array.Empty<byte>();
        var llave = new List<byte>();
        while (llave.Count < 24) llave.AddRange(bloque = MD5.HashData(bloque.Concat(pass).Concat(iv.Take(8)).ToArray()));
        using var des = TripleDES.Create();
        des.Key = llave.Take(24).ToArray();
        return des.DecryptCbc(Convert.FromBase64String(string.Concat(lineas.Where(l => l != "" && !l.StartsWith("-----") && !l.Contains(':')))), iv);
    }

    // ------------------------------------------------------------------ helpers

    string Sellar(string cadena) => Convert.ToBase64String(llave.SignData(Encoding.UTF8.GetBytes(cadena), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

    static string Cadena(XslCompiledTransform xslt, XDocument doc)
    {
        var sw = new StringWriter();
        using (var r = doc.CreateReader()) xslt.Transform(r, null, sw);
        return sw.ToString();
    }

    // The certificate number as the SAT writes it: the serial's bytes as ASCII digits (hex otherwise).
    static string NumeroCertificado(X509Certificate2 cer)
    {
        byte[] serie = Convert.FromHexString(cer.SerialNumber);
        return serie.All(b => b >= '0' && b <= '9') ? Encoding.ASCII.GetString(serie) : cer.SerialNumber;
    }

    static string RfcCertificado(X509Certificate2 cer) => cer.SubjectName.EnumerateRelativeDistinguishedNames()
        .Where(r => !r.HasMultipleElements && r.GetSingleElementType().Value == "2.5.4.45").Select(r => Rfc(r.GetSingleElementValue().Split('/')[0])).FirstOrDefault();

    static string Rfc(string rfc) => rfc?.Trim().ToUpper();
    static string Ahora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
    static string Texto(XElement e) => "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + e.ToString(SaveOptions.DisableFormatting);
    static XAttribute A(string nombre, string valor) => string.IsNullOrWhiteSpace(valor) ? null : new XAttribute(nombre, valor);
    static string Atr(XElement e, string nombre) => e?.Attribute(nombre)?.Value is string v && v.Trim() != "" ? v : null;
    static XElement Hijo(XElement e, string local) => Hijos(e, local).FirstOrDefault();
    static IEnumerable<XElement> Hijos(XElement e, string local) => e?.Elements().Where(h => h.Name.LocalName == local) ?? Enumerable.Empty<XElement>();
    XElement Ubicacion(string nombre, XElement origen) => origen == null ? null : new XElement(Cfd2 + nombre, Domicilio.Select(a => A(a, Atr(origen, a))));

    void Guardar()
    {
        File.WriteAllText(rutaEstado + ".tmp", JsonSerializer.Serialize(estado, Json));
        File.Move(rutaEstado + ".tmp", rutaEstado, true);
    }
}
