/*
 * Builds invoice Comprobante objects and their pipe-delimited original strings.
 * CargarDatosFacturai and CargarDatosFactura first call CargarFacturaVellaro and then work from
 * the shared FacturaVellaro field. CargarRespuestaFacturaElectronica copies a generation request
 * into the response Comprobante field by field. The original string is produced in one of two
 * ways: fields are appended one by one through CargarNodoCadenaOriginal, or the Comprobante is
 * serialized to a temp XML file under C:\temp and an XSLT from Configuracion.RutaAplicacion is run
 * over it. The XSLT paths report failures through the Respuesta field, while the field-by-field
 * builders and the complement readers let exceptions propagate.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace x
{
    partial class ClasseVellaro
    {
        #region Funciones Principales

        /// <summary>
        /// Carga los datos de la factura.
        /// </summary>
        protected void CargarDatosFacturai(int NumFactura, int NumSerie, ref CFDi.Comprobante Comprobante, ref string RefID, bool Cancelacion, string TipoComprobante)
        {
            Factura DatosFactura = new Factura();

            // CargarFacturaVellaro runs before every other step, because CargarTimbre at the end
            // reads FacturaVellaro.Timbre. CargarDatosFactura also reads FacturaVellaro right
            // after this same call. RefID is passed on by reference, so whatever this call sets
            // reaches this method's caller.
            CargarFacturaVellaro(NumFactura, NumSerie, ref RefID, Cancelacion, TipoComprobante);

            // Each of the following steps receives the same Comprobante by reference and is called
            // in a fixed order.
            CargarInfoBasicai(ref Comprobante);

            CargarInfoAdicionali(ref Comprobante);

            CargarEmisori(ref Comprobante);

            CargarDomicilioFiscali(ref Comprobante);

            CargarExpedidoEni(ref Comprobante);

            CargarReceptori(ref Comprobante);

            CargarDomicilioReceptori(ref Comprobante);

            // For a cancellation, concept lines and taxes are not loaded, so those parts of the
            // Comprobante stay as the earlier steps left them.
            if (!Cancelacion)
            {
                CargarConceptosi(ref Comprobante);
                CargarImpuestosi(ref Comprobante);
            }

            CargarAddendai(ref Comprobante);

            Cargar32(ref Comprobante);

            // The stamp is read from FacturaVellaro.Timbre, the state loaded by
            // CargarFacturaVellaro above, and not from the Comprobante.
            CargarTimbre(ref Comprobante);

            DatosFactura = null;
        }

        /// <summary>
        /// Attaches FacturaVellaro.Timbre to the Comprobante through AgregarTimbreComprobante.
        /// FacturaVellaro must already be loaded, because its Timbre member is read directly.
        /// </summary>
        protected void CargarTimbre(ref CFDi.Comprobante Comprobante)
        {
            AgregarTimbreComprobante(ref Comprobante, FacturaVellaro.Timbre);
        }

        /// <summary>
        /// Carga los datos de la respuesta.
        /// </summary>
        protected void CargarRespuestaFacturaElectronica(ref ResponseGeneraCFDType Factura, ref RequestGeneraCFDType Remision)
        {
            Int32 i = 0;
            // Only the three listed kinds are mapped. Any other value leaves
            // Factura.Comprobante.tipoDeComprobante as it was.
            switch (Remision.Remision.InfoAdicional.tipoDeComprobante)
            {
                case InfoAdicionalComplexTypeTipoDeComprobante.egreso:
                    Factura.Comprobante.tipoDeComprobante = ComprobanteTipoDeComprobante.egreso;
                    break;
                case InfoAdicionalComplexTypeTipoDeComprobante.ingreso:
                    Factura.Comprobante.tipoDeComprobante = ComprobanteTipoDeComprobante.ingreso;
                    break;
                case InfoAdicionalComplexTypeTipoDeComprobante.traslado:
                    Factura.Comprobante.tipoDeComprobante = ComprobanteTipoDeComprobante.traslado;
                    break;
            }
            // Text fields pass through ModuloSeguridad.VerificarNulos, while the amounts subTotal,
            // descuento and total are copied as they are.
            Factura.Comprobante.formaDePago = ModuloSeguridad.VerificarNulos(Remision.Remision.InfoAdicional.formaDePago);
            Factura.Comprobante.condicionesDePago = ModuloSeguridad.VerificarNulos(Remision.Remision.InfoAdicional.condicionesDePago);
            Factura.Comprobante.subTotal = Remision.Remision.InfoAdicional.subTotal;
            Factura.Comprobante.descuento = Remision.Remision.InfoAdicional.descuento;
            Factura.Comprobante.total = Remision.Remision.InfoAdicional.total;
            // Emisor, its DomicilioFiscal and ExpedidoEn, and later Receptor and its Domicilio are
            // created fresh, replacing any objects already on the response. Each source section of
            // Remision.Remision must be non-null, because its members are read without a check.
            Factura.Comprobante.Emisor = new ComprobanteEmisor();
            Factura.Comprobante.Emisor.rfc = ModuloSeguridad.VerificarNulos(Remision.Remision.InfoBasica.rfcEmisor);
            Factura.Comprobante.Emisor.nombre = ModuloSeguridad.VerificarNulos(Remision.Remision.Emisor.nombre);
            Factura.Comprobante.Emisor.DomicilioFiscal = new t_UbicacionFiscal();
            Factura.Comprobante.Emisor.DomicilioFiscal.calle = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.calle);
            Factura.Comprobante.Emisor.DomicilioFiscal.noExterior = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.noExterior);
            Factura.Comprobante.Emisor.DomicilioFiscal.noInterior = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.noInterior);
            Factura.Comprobante.Emisor.DomicilioFiscal.colonia = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.colonia);
            Factura.Comprobante.Emisor.DomicilioFiscal.localidad = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.localidad);
            Factura.Comprobante.Emisor.DomicilioFiscal.referencia = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.referencia);
            Factura.Comprobante.Emisor.DomicilioFiscal.municipio = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.municipio);
            Factura.Comprobante.Emisor.DomicilioFiscal.estado = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.estado);
            Factura.Comprobante.Emisor.DomicilioFiscal.pais = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.pais);
            Factura.Comprobante.Emisor.DomicilioFiscal.codigoPostal = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioFiscal.codigoPostal);
            Factura.Comprobante.Emisor.ExpedidoEn = new t_Ubicacion();
            Factura.Comprobante.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.calle);
            Factura.Comprobante.Emisor.ExpedidoEn.noExterior = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.noExterior);
            Factura.Comprobante.Emisor.ExpedidoEn.noInterior = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.noInterior);
            Factura.Comprobante.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.colonia);
            Factura.Comprobante.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.localidad);
            Factura.Comprobante.Emisor.ExpedidoEn.referencia = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.referencia);
            Factura.Comprobante.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.municipio);
            Factura.Comprobante.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.estado);
            Factura.Comprobante.Emisor.ExpedidoEn.pais = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.pais);
            Factura.Comprobante.Emisor.ExpedidoEn.codigoPostal = ModuloSeguridad.VerificarNulos(Remision.Remision.ExpedidoEn.codigoPostal);
            Factura.Comprobante.Receptor = new ComprobanteReceptor();
            Factura.Comprobante.Receptor.rfc = ModuloSeguridad.VerificarNulos(Remision.Remision.InfoBasica.rfcReceptor);
            Factura.Comprobante.Receptor.nombre = ModuloSeguridad.VerificarNulos(Remision.Remision.Receptor.nombre);
            Factura.Comprobante.Receptor.Domicilio = new t_Ubicacion();
            Factura.Comprobante.Receptor.Domicilio.calle = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.calle);
            Factura.Comprobante.Receptor.Domicilio.noExterior = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.noExterior);
            Factura.Comprobante.Receptor.Domicilio.noInterior = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.noInterior);
            Factura.Comprobante.Receptor.Domicilio.colonia = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.colonia);
            Factura.Comprobante.Receptor.Domicilio.localidad = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.localidad);
            Factura.Comprobante.Receptor.Domicilio.referencia = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.referencia);
            Factura.Comprobante.Receptor.Domicilio.municipio = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.municipio);
            Factura.Comprobante.Receptor.Domicilio.estado = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.estado);
            Factura.Comprobante.Receptor.Domicilio.pais = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.pais);
            Factura.Comprobante.Receptor.Domicilio.codigoPostal = ModuloSeguridad.VerificarNulos(Remision.Remision.DomicilioReceptor.codigoPostal);
            // The array grows by one element per concept through Array.Resize, and i is the index
            // of the slot just added. With three concepts the length goes 1, 2, 3 while i goes 0,
            // 1, 2. If Remision.Remision.Conceptos is empty, Conceptos stays null and the response
            // gets no concepts.
            ComprobanteConcepto[] Conceptos = null;
            i = 0;
            foreach (ConceptoComplexType Concepto in Remision.Remision.Conceptos)
            {
                if (Conceptos == null)
                {
                    Conceptos = new ComprobanteConcepto[1];
                }
                else
                {
                    Array.Resize(ref Conceptos, Conceptos.Length + 1);
                }
                Conceptos[i] = new ComprobanteConcepto();
                Conceptos[i].cantidad = Concepto.cantidad;
                Conceptos[i].unidad = ModuloSeguridad.VerificarNulos(Concepto.unidad);
                Conceptos[i].noIdentificacion = ModuloSeguridad.VerificarNulos(Concepto.noIdentificacion);
                Conceptos[i].descripcion = ModuloSeguridad.VerificarNulos(Concepto.descripcion);
                Conceptos[i].valorUnitario = Concepto.valorUnitario;
                Conceptos[i].importe = Concepto.importe;
                i++;
            }
            Factura.Comprobante.Conceptos = Conceptos;
            // Remision.Remision.Impuestos itself is read without a check, so it must be present.
            // Only its Retenciones and Traslados lists may be null, and each one is copied only
            // when present.
            if (Remision.Remision.Impuestos.Retenciones != null)
            {
                ComprobanteImpuestosRetencion[] Retenciones = null;
                i = 0;
                foreach (RetencionComplexType Retencion in Remision.Remision.Impuestos.Retenciones)
                {
                    if (Retenciones == null)
                    {
                        Retenciones = new ComprobanteImpuestosRetencion[1];
                    }
                    else
                    {
                        Array.Resize(ref Retenciones, Retenciones.Length + 1);
                    }
                    Retenciones[i] = new ComprobanteImpuestosRetencion();
                    // Only ISR and IVA are mapped. Any other tax leaves impuesto at the enum's
                    // default value.
                    switch (Retencion.impuesto)
                    {
                        case impuestoRetencionSimpleType.ISR:
                            Retenciones[i].impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                            break;
                        case impuestoRetencionSimpleType.IVA:
                            Retenciones[i].impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                            break;
                    }
                    Retenciones[i].importe = Retencion.importe;
                    i++;
                }
                // Impuestos is created only if missing. This way the withholding block and the
                // transfer block share one object, and the second block does not discard the lists
                // set by the first.
                if (Factura.Comprobante.Impuestos == null)
                    Factura.Comprobante.Impuestos = new ComprobanteImpuestos();

                // XmlSerializer writes totalImpuestosRetenidos only when this Specified flag is
                // true, so the flag is set together with the total.
                Factura.Comprobante.Impuestos.totalImpuestosRetenidosSpecified = true;
                Factura.Comprobante.Impuestos.Retenciones = Retenciones;
                Factura.Comprobante.Impuestos.totalImpuestosRetenidos = Remision.Remision.Impuestos.totalImpuestosRetenidos;
            }
            if (Remision.Remision.Impuestos.Traslados != null)
            {
                ComprobanteImpuestosTraslado[] Traslados = null;
                i = 0;
                foreach (TrasladoComplexType Traslado in Remision.Remision.Impuestos.Traslados)
                {
                    if (Traslados == null)
                    {
                        Traslados = new ComprobanteImpuestosTraslado[1];
                    }
                    else
                    {
                        Array.Resize(ref Traslados, Traslados.Length + 1);
                    }
                    Traslados[i] = new ComprobanteImpuestosTraslado();
                    // IEPS and IVA are the only mapped transfer taxes. Any other tax leaves
                    // impuesto at its default value.
                    switch (Traslado.impuesto)
                    {
                        case impuestoTrasladoSimpleType.IEPS:
                            Traslados[i].impuesto = ComprobanteImpuestosTrasladoImpuesto.IEPS;
                            break;
                        case impuestoTrasladoSimpleType.IVA:
                            Traslados[i].impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA;
                            break;
                    }
                    Traslados[i].importe = Traslado.importe;
                    Traslados[i].tasa = Traslado.tasa;
                    i++;
                }
                if (Factura.Comprobante.Impuestos == null)
                    Factura.Comprobante.Impuestos = new ComprobanteImpuestos();

                // As with withholdings, this Specified flag makes the serializer emit
                // totalImpuestosTrasladados.
                Factura.Comprobante.Impuestos.totalImpuestosTrasladadosSpecified = true;
                Factura.Comprobante.Impuestos.Traslados = Traslados;
                Factura.Comprobante.Impuestos.totalImpuestosTrasladados = Remision.Remision.Impuestos.totalImpuestosTrasladados;
            }
        }

        /// <summary>
        /// Crea la cadena original de la factura.
        /// </summary>
        protected void CargarCadenaOriginalVellaroANT(Comprobante Factura, ref string CadenaOriginalVellaro)
        {
            // Fields are appended in this fixed order, so moving or adding a call changes the
            // resulting string. A last argument of false (used for amounts and dates) makes a
            // numeric zero count as empty and be left out, while true keeps zeros.
            // CadenaOriginalVellaro must be non-null on entry, because CargarNodoCadenaOriginal
            // trims it.
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.version, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.serie, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.folio, true);
            // The "s" format writes the date in sortable form, yyyy-MM-ddTHH:mm:ss, with no time
            // zone.
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.fecha.ToString("s"), false);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.noAprobacion, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.anoAprobacion, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.tipoDeComprobante, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.formaDePago, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.condicionesDePago, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.subTotal, false);
            // With EsString false, a descuento of 0 adds nothing, not even a separator, so an
            // invoice without a discount goes straight from subTotal to total.
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.descuento, false);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.total, false);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.rfc, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.nombre, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.calle, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.noExterior, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.noInterior, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.colonia, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.localidad, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.referencia, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.municipio, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.estado, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.pais, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.DomicilioFiscal.codigoPostal, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.calle, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.noExterior, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.noInterior, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.colonia, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.localidad, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.referencia, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.municipio, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.estado, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.pais, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Emisor.ExpedidoEn.codigoPostal, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.rfc, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.nombre, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.calle, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.noExterior, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.noInterior, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.colonia, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.localidad, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.referencia, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.municipio, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.estado, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.pais, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Receptor.Domicilio.codigoPostal, true);
            // Factura.Conceptos is enumerated directly, so it must be non-null. cantidad and
            // valorUnitario are passed as strings, so a zero quantity or unit value is still
            // written, while a zero importe is dropped.
            foreach (ComprobanteConcepto Concepto in Factura.Conceptos)
            {
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Concepto.cantidad, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Concepto.unidad, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Concepto.noIdentificacion, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Concepto.descripcion, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Concepto.valorUnitario, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Concepto.importe, false);
            }
            // Factura.Impuestos must be non-null here. The withholding total is passed as a string
            // and kept even when zero, while a zero transfer total below is dropped.
            if (Factura.Impuestos.Retenciones != null)
            {
                foreach (ComprobanteImpuestosRetencion Retencion in Factura.Impuestos.Retenciones)
                {
                    CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Retencion.impuesto, true);
                    CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Retencion.importe, true);
                }
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Impuestos.totalImpuestosRetenidos, true);
            }
            if (Factura.Impuestos.Traslados != null)
            {
                foreach (ComprobanteImpuestosTraslado Traslado in Factura.Impuestos.Traslados)
                {
                    CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Traslado.impuesto, true);
                    CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Traslado.tasa, false);
                    CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Traslado.importe, false);
                }
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, Factura.Impuestos.totalImpuestosTrasladados, false);
            }
            // The complement is read back as PrestadoresDeServiciosDeCFD through CargarPSCFD,
            // which uses only the first element of Complemento.Any. Errors there are not caught in
            // this method.
            if (Factura.Complemento != null)
            {
                PrestadoresDeServiciosDeCFD PSCFD = CargarPSCFD(Factura);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, PSCFD.nombre, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, PSCFD.rfc, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, PSCFD.noCertificado, true);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, PSCFD.fechaAutorizacion, false);
                CargarNodoCadenaOriginal(ref CadenaOriginalVellaro, PSCFD.noAutorizacion, true);
            }
            // The closing "||" is appended even when no field was written, so an empty start gives
            // just "||". Example: version "2.2", an empty serie and folio "15" start the string as
            // "||2.2|15", and the string ends in "||".
            CadenaOriginalVellaro = CadenaOriginalVellaro + "||";
        }

        /// <summary>
        /// Produces the original string in three steps. First it serializes the Comprobante in the
        /// cfd/2 default namespace to C:\temp\CargandoCadenaOriginal.xml. Then it runs
        /// cadenaoriginal_2_2.xslt over that file into C:\temp\CadenaOriginal.txt. Finally it reads
        /// the text back. Both files are overwritten on every call.
        /// </summary>
        protected void CargarCadenaOriginalVellaro(Comprobante Factura, ref string CadenaOriginalVellaro)
        {
            // Any failure is reported through Respuesta with NumError 1 rather than thrown. In
            // that case CadenaOriginalVellaro keeps whatever value the caller passed in.
            try
            {
                // The StreamWriter below needs the folder to exist, so it is created first.
                // CreateDirectory also succeeds when the folder is already there.
                if (!Directory.Exists(@"C:\temp\")) Directory.CreateDirectory(@"C:\temp\");
                XmlSerializer Serializador = new XmlSerializer(Factura.GetType(), "http://www.sat.gob.mx/cfd/2");
                StreamWriter Texto = new StreamWriter(@"C:\temp\CargandoCadenaOriginal.xml");
                // These prefixes are declared on the root element of the output, so elements and
                // attributes in those namespaces are written with them.
                XmlSerializerNamespaces names = new XmlSerializerNamespaces();
                names.Add("ns6", "http://www.proveedor-fec.example/fec/addenda/1");
                names.Add("schemaLocation", "http://www.sat.gob.mx/cfd/2 http://www.sat.gob.mx/sitio_internet/cfd/2/cfdv22.xsd http://www.proveedor-fec.example/fec/addenda/1 http://www.proveedor-fec.example/fec/addenda/1/Addenda_FEC_v1.0.xsd");
                names.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                names.Add("ns7", "http://www.sat.gob.mx/psgecfd");
                names.Add("ns8", "http://www.sat.gob.mx/detallista");
                names.Add("ns9", "http://www.sat.gob.mx/terceros");
                names.Add("ns10", "http://www.sat.gob.mx/ecc");
                names.Add("ns12", "http://www.sat.gob.mx/implocal");
                // The writer is closed before the transform so that the XML is fully flushed to
                // disk when the stylesheet reads it, and also when serializing fails.
                using (Texto)
                    Serializador.Serialize(Texto, Factura, names);

                // The stylesheet is compiled and loaded from Configuracion.RutaAplicacion on every
                // call; a missing or invalid file throws and ends up in Respuesta. The transform
                // reads the XML from disk and writes straight to the text file.
                XslCompiledTransform myXslTransform = new XslCompiledTransform();
                myXslTransform.Load(Configuracion.RutaAplicacion + "\\cadenaoriginal_2_2.xslt");
                myXslTransform.Transform(@"C:\temp\CargandoCadenaOriginal.xml", @"C:\temp\CadenaOriginal.txt");
                StreamReader Leer = new StreamReader(@"C:\temp\CadenaOriginal.txt");
                // The whole transform output becomes the result. It replaces the caller's value
                // only when every earlier step succeeded.
                CadenaOriginalVellaro = Leer.ReadToEnd();

                Leer.Close();
                Leer = null;
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Follows the same steps as CargarCadenaOriginalVellaro for a CFDi.Comprobante, with a few
        /// differences: the cfd/3 namespace, the cfdv32 schema location, cadenaoriginal_3_2.xslt,
        /// and temp files whose names end in i so that they do not overwrite the files of
        /// CargarCadenaOriginalVellaro. Errors likewise go to Respuesta with NumError 1 and leave
        /// CadenaOriginalVellaro unchanged.
        /// </summary>
        protected void CargarCadenaOriginalCadisai(CFDi.Comprobante Factura, ref string CadenaOriginalVellaro)
        {
            try
            {
                if (!Directory.Exists(@"C:\temp\")) Directory.CreateDirectory(@"C:\temp\");
                XmlSerializer Serializador = new XmlSerializer(Factura.GetType(), "http://www.sat.gob.mx/cfd/3");
                StreamWriter Texto = new StreamWriter(@"C:\temp\CargandoCadenaOriginali.xml");
                XmlSerializerNamespaces names = new XmlSerializerNamespaces();
                names.Add("ns6", "http://www.proveedor-fec.example/fec/addenda/1");
                names.Add("schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv32.xsd http://www.proveedor-fec.example/fec/addenda/1 http://www.proveedor-fec.example/fec/addenda/1/Addenda_FEC_v1.0.xsd");
                names.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                names.Add("ns7", "http://www.sat.gob.mx/psgecfd");
                names.Add("ns8", "http://www.sat.gob.mx/detallista");
                names.Add("ns9", "http://www.sat.gob.mx/terceros");
                names.Add("ns10", "http://www.sat.gob.mx/ecc");
                names.Add("ns12", "http://www.sat.gob.mx/implocal");
                using (Texto)
                    Serializador.Serialize(Texto, Factura, names);

                XslCompiledTransform myXslTransform = new XslCompiledTransform();
                myXslTransform.Load(Configuracion.RutaAplicacion + "\\cadenaoriginal_3_2.xslt");
                myXslTransform.Transform(@"C:\temp\CargandoCadenaOriginali.xml", @"C:\temp\CadenaOriginali.txt");
                StreamReader Leer = new StreamReader(@"C:\temp\CadenaOriginali.txt");
                CadenaOriginalVellaro = Leer.ReadToEnd();

                Leer.Close();
                Leer = null;
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Builds the stamp's original string with the same node rules as the invoice. The fields
        /// are version, UUID, FechaTimbrado in "s" form, selloCFD and noCertificadoSAT, in that
        /// order, followed by the closing "||". Null or blank fields are skipped without leaving an
        /// empty slot. CadenaOriginalTFD must be non-null on entry.
        /// </summary>
        protected void CargarCadenaOriginalTFD(CFDi.TimbreFiscalDigital Timbre, ref string CadenaOriginalTFD)
        {
            CargarNodoCadenaOriginal(ref CadenaOriginalTFD, Timbre.version, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalTFD, Timbre.UUID, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalTFD, Timbre.FechaTimbrado.ToString("s"), false);
            CargarNodoCadenaOriginal(ref CadenaOriginalTFD, Timbre.selloCFD, true);
            CargarNodoCadenaOriginal(ref CadenaOriginalTFD, Timbre.noCertificadoSAT, true);
            CadenaOriginalTFD = CadenaOriginalTFD + "||";
        }

        /// <summary>
        /// Cargar el complemento.
        /// </summary>
        protected PrestadoresDeServiciosDeCFD CargarPSCFD(Comprobante Factura)
        {
            // This instance is used only for its type, and the deserialized object replaces it.
            PrestadoresDeServiciosDeCFD PSCFD = new PrestadoresDeServiciosDeCFD();
            // Only Complemento.Any[0] is read, so Any must have at least one element. The element
            // is written with a serializer for its own runtime type and then read back as
            // PrestadoresDeServiciosDeCFD. This works only when its XML matches the root element
            // that type expects; otherwise Deserialize throws InvalidOperationException.
            XmlSerializer myObjectsSerializer = new XmlSerializer(Factura.Complemento.Any[0].GetType());
            // C:\temp is not created here, so the folder must already exist. CargarPSCFDi writes
            // to the same file name.
            StreamWriter _FileWriter = new StreamWriter(@"C:\temp\complementoAddenda3.xml");
            using (_FileWriter)
                myObjectsSerializer.Serialize(_FileWriter, Factura.Complemento.Any[0]);
            // The writer's using block has already closed the file, so it can be opened again for
            // reading. Exceptions are not caught here and reach the caller.
            FileStream _FileReader = new FileStream(@"C:\temp\complementoAddenda3.xml", FileMode.Open);
            myObjectsSerializer = new XmlSerializer(PSCFD.GetType());
            using (_FileReader)
                PSCFD = (PrestadoresDeServiciosDeCFD)myObjectsSerializer.Deserialize(_FileReader);
            _FileReader = null;
            return PSCFD;
        }

        /// <summary>
        /// Performs the same write-and-read round trip as CargarPSCFD for a CFDi.Comprobante. It
        /// uses the same complementoAddenda3.xml file and has the same requirement that
        /// Complemento.Any has a first element.
        /// </summary>
        protected PrestadoresDeServiciosDeCFD CargarPSCFDi(CFDi.Comprobante Factura)
        {
            PrestadoresDeServiciosDeCFD PSCFD = new PrestadoresDeServiciosDeCFD();
            XmlSerializer myObjectsSerializer = new XmlSerializer(Factura.Complemento.Any[0].GetType());
            StreamWriter _FileWriter = new StreamWriter(@"C:\temp\complementoAddenda3.xml");
            using (_FileWriter)
                myObjectsSerializer.Serialize(_FileWriter, Factura.Complemento.Any[0]);
            FileStream _FileReader = new FileStream(@"C:\temp\complementoAddenda3.xml", FileMode.Open);
            myObjectsSerializer = new XmlSerializer(PSCFD.GetType());
            using (_FileReader)
                PSCFD = (PrestadoresDeServiciosDeCFD)myObjectsSerializer.Deserialize(_FileReader);
            _FileReader = null;
            return PSCFD;
        }

        /// <summary>
        /// Carga los nodos de la cadena original que le pasen.
        /// </summary>
        protected void CargarNodoCadenaOriginal(ref string CadenaOriginalVellaro, object valor, bool EsString)
        {
            // Null values add nothing, not even a separator.
            if (valor != null)
            {
                String NodoCO = valor.ToString();

                // For non-string values, anything that ModuloSeguridad.IsNumeric accepts and
                // Double.Parse reads as zero is emptied and skipped. So 0, 0.00 and 0.000000 all
                // vanish, while 0.01 stays as written. Double.Parse here follows the current
                // culture.
                if (!EsString)
                    if (ModuloSeguridad.IsNumeric(NodoCO))
                    {
                        if (Double.Parse(NodoCO) == 0)
                        {
                            NodoCO = "";
                        }
                    }

                // Values made only of whitespace are skipped here.
                if (NodoCO.Trim() != "")
                {
                    // The pipe is the field separator, so any pipes inside the value are stripped.
                    NodoCO = NodoCO.Replace("|", "");
                    // The first field written opens the string with "||", and each later field is
                    // preceded by a single "|". The string passed in must not be null, because it
                    // is trimmed here.
                    if (CadenaOriginalVellaro.Trim() == "")
                        CadenaOriginalVellaro = "||";
                    else
                        CadenaOriginalVellaro = CadenaOriginalVellaro + "|";
                    // Line breaks and tabs become spaces, then the ends are trimmed and inner runs
                    // of spaces shrink to one. Example: "  Calle\tNorte  | 10 " loses its pipe,
                    // becomes "  Calle Norte   10 ", is trimmed, and then collapses to "Calle
                    // Norte 10".
                    NodoCO = NodoCO.Replace("\n", " ");
                    NodoCO = NodoCO.Replace("\r", " ");
                    NodoCO = NodoCO.Replace("\t", " ");
                    NodoCO = NodoCO.Trim();
                    NodoCO = QuitarEspaciosEnBlancoEnMedio(NodoCO);
                    CadenaOriginalVellaro = CadenaOriginalVellaro + NodoCO;
                } 
            }
        }

        /// <summary>
        /// Replace works on non-overlapping pairs, so one pass can leave doubled spaces, and the
        /// method calls itself until none remain. Five spaces become three, then two, then one,
        /// over three calls. Valor must be non-null.
        /// </summary>
        protected string QuitarEspaciosEnBlancoEnMedio(string Valor)
        {
            String Resultado = Valor.Replace("  ", " ");
            if (Resultado.IndexOf("  ") >= 0)
            {
                Resultado = QuitarEspaciosEnBlancoEnMedio(Resultado);
            }
            return Resultado;
        }

        /// <summary>
        /// Carga los datos de la factura.
        /// </summary>
        protected void CargarDatosFactura(Int32 NumFactura, Int32 NumSerie, ref RequestCancelaCFDType Factura, String TipoComprobante)
        {
            String RefID = "";
            // Loads with Cancelacion set to true, then copies the RFCs, folio and series from
            // FacturaVellaro into the cancellation request.
            CargarFacturaVellaro(NumFactura, NumSerie, ref RefID, true, TipoComprobante);
            Factura.rfcEmisor = FacturaVellaro.RFCGas;
            Factura.rfcReceptor = FacturaVellaro.RFC;
            Factura.folio = FacturaVellaro.NumFacturaE;
            // serie is set only when SerieE is non-blank; otherwise the request keeps whatever
            // serie it already had. SerieE must be non-null, because it is trimmed.
            if (FacturaVellaro.SerieE.Trim() != "")
                Factura.serie = FacturaVellaro.SerieE;

            // The shared FacturaVellaro is cleared here, so code that runs later sees null until
            // CargarFacturaVellaro loads it again.
            FacturaVellaro = null;
        }

        #endregion
    }
}
