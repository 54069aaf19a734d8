/*
 * Loads electronic-invoice data into the structures that are later serialized as fiscal XML. One
 * method reads a stored invoice row from SQL Server, and the rest copy issuer, receiver, address,
 * tax and addenda values out of the shared FacturaVellaro object. Most loaders come in up to three
 * forms: one returns a standalone complex-type object, one fills a Comprobante passed by ref, and
 * one with a trailing i fills a CFDi.Comprobante the same way. The ref overloads depend on call
 * order: the expedition-address fallback reads Emisor.DomicilioFiscal, and Cargar22 reads
 * Emisor.ExpedidoEn and metodoDePago, so those must be filled first. Both addenda builders
 * serialize through the same temp file and reload it as an XmlElement.
 */
using System;
using Vellaro_Comprobante_Fiscal_Digital;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data;

using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace x
{
    partial class ClasseVellaro
    {
        /// <summary>
        /// Runs the stored procedure FE_CargarDatosFacturaElectronica for one invoice number and
        /// series, and maps only the first returned row to a FacturaE. When no row comes back it
        /// does not return null. It returns an empty FacturaE and reports the miss through
        /// Respuesta, so callers must check Respuesta.NumError.
        /// </summary>
        public FacturaE CargarDatosFacturaElectronica(int NumFactura, int NumSerie)
        {
            // objCmd, objParam, objConn and strConn are fields shared across ClasseVellaro, so
            // this call replaces whatever command and parameter those fields held before.
            objCmd = new SqlCommand("FE_CargarDatosFacturaElectronica", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
            objParam.Value = NumFactura;
            objCmd.Parameters.Add(objParam);

            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);

            SqlDataReader reader;

            try
            {
                // The connection is opened only when it is Closed, and this method never closes
                // it. An already open connection is reused, and after the call it stays open for
                // later callers.
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                reader = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                // Failures while opening or executing are logged under the ClasseVellaro source
                // and then rethrown, so the caller still receives the exception.
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }

            // The instance is created before the row check so that the not-found branch can return
            // it with every field left at its default.
            FacturaE item = new FacturaE();
            // The reader is closed on every way out, a parse error or a missing row included.
            using (reader)
            if (reader.Read())
            {
                // Each numeric and date column goes through ToString and then Parse. A NULL column
                // therefore produces empty text and throws FormatException instead of yielding
                // zero. DateTime.Parse and Double.Parse follow the current culture, so the date
                // and amount text must match the machine's format.
                item.NumFacturaE = Int32.Parse(reader["NumFacturaE"].ToString());
                item.SerieE = reader["SerieE"].ToString();
                item.noCertificado = reader["noCertificado"].ToString();
                item.Fecha = DateTime.Parse(reader["Fecha"].ToString());
                item.CadenaOriginal = reader["CadenaOriginal"].ToString();
                item.NombreArchivo = reader["NombreArchivo"].ToString();
                item.NumFactura = Int32.Parse(reader["NumFactura"].ToString());
                item.NumEmpresa = Int32.Parse(reader["NumEmpresa"].ToString());
                item.Fecha_Emision = DateTime.Parse(reader["Fecha_Emision"].ToString());
                item.Concepto = reader["Concepto"].ToString();
                item.NumUsuario = Int32.Parse(reader["NumUsuario"].ToString());
                item.Cancelada = Int32.Parse(reader["Cancelada"].ToString());
                item.Monto = Double.Parse(reader["Monto"].ToString());
                item.MontoPagado = Double.Parse(reader["MontoPagado"].ToString());
                // Only this column is trimmed; the other string columns keep any surrounding
                // spaces they have in the database.
                item.MetodoFacturacionE = reader["MetodoFacturacionE"].ToString().Trim();

                reader.Close();

                return item;
            }
            else
            {
                // NumError 1 with this description is the signal that no invoice matched the given
                // NumFactura and NumSerie.
                Respuesta.NumError = 1;
                Respuesta.Descripcion = "NO SE ENCONTRO DATOS DE FACTURA ELECTRONICA";
                return item;
            }
        }

        /// <summary>
        /// Builds the issuer's fiscal address from the FacturaVellaro fields ending in Gas. It
        /// copies the values as they are, without the VerificarNulos pass that the ref overloads
        /// apply.
        /// </summary>
        public UbicacionFiscalComplexType CargarDomicilioFiscal()
        {
            UbicacionFiscalComplexType item = new UbicacionFiscalComplexType();

            item.calle = FacturaVellaro.DireccionGas;
            item.colonia = FacturaVellaro.ColoniaGas;
            item.localidad = FacturaVellaro.CiudadGas;
            item.municipio = FacturaVellaro.MunicipioGas;
            item.estado = FacturaVellaro.EstadoGas;
            item.pais = FacturaVellaro.PaisGas;
            // PadLeft brings shorter codes up to five characters and leaves longer ones unchanged,
            // so 6400 becomes 06400. CodigoPostalGas must not be null, because the call is made on
            // it directly.
            item.codigoPostal = FacturaVellaro.CodigoPostalGas.PadLeft(5, '0');

            return item;
        }
        /// <summary>
        /// Comprobante.Emisor must already exist, since only DomicilioFiscal is created here, and
        /// it is replaced on every call. The expedition-address overload reads this object as its
        /// fallback, so this method has to run before it.
        /// </summary>
        public void CargarDomicilioFiscal(ref Comprobante Comprobante)
        {
            Comprobante.Emisor.DomicilioFiscal = new t_UbicacionFiscal();
            
            Comprobante.Emisor.DomicilioFiscal.calle = ModuloSeguridad.VerificarNulos(FacturaVellaro.DireccionGas);
            Comprobante.Emisor.DomicilioFiscal.colonia = ModuloSeguridad.VerificarNulos(FacturaVellaro.ColoniaGas);
            Comprobante.Emisor.DomicilioFiscal.localidad = ModuloSeguridad.VerificarNulos(FacturaVellaro.CiudadGas);
            Comprobante.Emisor.DomicilioFiscal.municipio = ModuloSeguridad.VerificarNulos(FacturaVellaro.MunicipioGas);
            Comprobante.Emisor.DomicilioFiscal.estado = ModuloSeguridad.VerificarNulos(FacturaVellaro.EstadoGas);
            Comprobante.Emisor.DomicilioFiscal.pais = ModuloSeguridad.VerificarNulos(FacturaVellaro.PaisGas);
            Comprobante.Emisor.DomicilioFiscal.codigoPostal = FacturaVellaro.CodigoPostalGas.PadLeft(5, '0');

        }
        /// <summary>
        /// Same mapping as the Comprobante overload but aimed at the CFDi types, so a field change
        /// needs to be made in both.
        /// </summary>
        public void CargarDomicilioFiscali(ref CFDi.Comprobante Comprobante)
        {
            Comprobante.Emisor.DomicilioFiscal = new CFDi.t_UbicacionFiscal();

            Comprobante.Emisor.DomicilioFiscal.calle = ModuloSeguridad.VerificarNulos(FacturaVellaro.DireccionGas);
            Comprobante.Emisor.DomicilioFiscal.colonia = ModuloSeguridad.VerificarNulos(FacturaVellaro.ColoniaGas);
            Comprobante.Emisor.DomicilioFiscal.localidad = ModuloSeguridad.VerificarNulos(FacturaVellaro.CiudadGas);
            Comprobante.Emisor.DomicilioFiscal.municipio = ModuloSeguridad.VerificarNulos(FacturaVellaro.MunicipioGas);
            Comprobante.Emisor.DomicilioFiscal.estado = ModuloSeguridad.VerificarNulos(FacturaVellaro.EstadoGas);
            Comprobante.Emisor.DomicilioFiscal.pais = ModuloSeguridad.VerificarNulos(FacturaVellaro.PaisGas);
            Comprobante.Emisor.DomicilioFiscal.codigoPostal = FacturaVellaro.CodigoPostalGas.PadLeft(5, '0');

        }

        /// <summary>
        /// Builds the place-of-issue address from the Expedido fields, except the country, which
        /// comes from PaisGas, the same source as the fiscal address. ExpedidoCodigoPostal is
        /// padded without a null check here.
        /// </summary>
        public UbicacionComplexType CargarExpedidoEn()
        {
            UbicacionComplexType item = new UbicacionComplexType();

            item.calle = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoCalle);
            item.colonia = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoColonia);
            item.localidad = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoCiudad);
            item.municipio = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoMunicipio);
            item.estado = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoEstado);
            item.pais = ModuloSeguridad.VerificarNulos(FacturaVellaro.PaisGas);
            item.codigoPostal = FacturaVellaro.ExpedidoCodigoPostal.PadLeft(5, '0');

            return item;
        }
        /// <summary>
        /// Fills Emisor.ExpedidoEn from the Expedido fields and, when they come back empty, falls
        /// back to a copy of Emisor.DomicilioFiscal. CargarDomicilioFiscal must therefore have run
        /// first, or the fallback dereferences a null DomicilioFiscal.
        /// </summary>
        public void CargarExpedidoEn(ref Comprobante Comprobante)
        {
            Comprobante.Emisor.ExpedidoEn = new t_Ubicacion();

            Comprobante.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoCalle);
            Comprobante.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoColonia);
            Comprobante.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoCiudad);
            Comprobante.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoMunicipio);
            Comprobante.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoEstado);
            Comprobante.Emisor.ExpedidoEn.pais = ModuloSeguridad.VerificarNulos(FacturaVellaro.PaisGas);
            // Unlike the returning overload, a null postal code is tolerated here: codigoPostal is
            // simply left unset.
            if (FacturaVellaro.ExpedidoCodigoPostal != null)
                Comprobante.Emisor.ExpedidoEn.codigoPostal = FacturaVellaro.ExpedidoCodigoPostal.PadLeft(5, '0');

            //Si el domicilio expedido quedo vacio en todos los campos
            //Cargar todo con los datos del domicilio fiscal
            if (Comprobante.Emisor.ExpedidoEn.calle == null &&
                Comprobante.Emisor.ExpedidoEn.colonia == null &&
                Comprobante.Emisor.ExpedidoEn.municipio == null &&
                Comprobante.Emisor.ExpedidoEn.estado == null)
            {

                // The fallback test checks only calle, colonia, municipio and estado. If all four
                // are null, any localidad, pais or codigoPostal that was set is discarded, because
                // a fresh t_Ubicacion replaces the whole object.
                Comprobante.Emisor.ExpedidoEn = new t_Ubicacion();
                Comprobante.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.calle);
                // The fiscal postal code was already padded to five characters when
                // DomicilioFiscal was loaded, so it is copied here without padding again.
                Comprobante.Emisor.ExpedidoEn.codigoPostal = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.codigoPostal);
                Comprobante.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.colonia);
                Comprobante.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.estado);
                Comprobante.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.localidad);
                Comprobante.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.municipio);
                // In the fallback the country is fixed to MEXICO rather than copied from
                // DomicilioFiscal.pais.
                Comprobante.Emisor.ExpedidoEn.pais = "MEXICO";
            }

        }
        /// <summary>
        /// Mirrors the Comprobante overload for CFDi types, with the same null-postal-code handling
        /// and the same four-field fallback. It therefore also needs Emisor.DomicilioFiscal loaded
        /// beforehand.
        /// </summary>
        public void CargarExpedidoEni(ref CFDi.Comprobante Comprobante)
        {
            Comprobante.Emisor.ExpedidoEn = new CFDi.t_Ubicacion();

            Comprobante.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoCalle);
            Comprobante.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoColonia);
            Comprobante.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoCiudad);
            Comprobante.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoMunicipio);
            Comprobante.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(FacturaVellaro.ExpedidoEstado);
            Comprobante.Emisor.ExpedidoEn.pais = ModuloSeguridad.VerificarNulos(FacturaVellaro.PaisGas);
            if (FacturaVellaro.ExpedidoCodigoPostal != null)
                Comprobante.Emisor.ExpedidoEn.codigoPostal = FacturaVellaro.ExpedidoCodigoPostal.PadLeft(5, '0');

            //Si el domicilio expedido quedo vacio en todos los campos
            //Cargar todo con los datos del domicilio fiscal
            if (Comprobante.Emisor.ExpedidoEn.calle == null &&
                Comprobante.Emisor.ExpedidoEn.colonia == null &&
                Comprobante.Emisor.ExpedidoEn.municipio == null &&
                Comprobante.Emisor.ExpedidoEn.estado == null)
            {

                Comprobante.Emisor.ExpedidoEn = new CFDi.t_Ubicacion();
                Comprobante.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.calle);
                Comprobante.Emisor.ExpedidoEn.codigoPostal = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.codigoPostal);
                Comprobante.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.colonia);
                Comprobante.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.estado);
                Comprobante.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.localidad);
                Comprobante.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.municipio);
                Comprobante.Emisor.ExpedidoEn.pais = "MEXICO";
            }

        }

        /// <summary>
        /// Only the receiver's name is mapped; the receiver's address is built separately by
        /// CargarDomicilioReceptor.
        /// </summary>
        public ReceptorComplexType CargarReceptor()
        {
            ReceptorComplexType item = new ReceptorComplexType();

            item.nombre = FacturaVellaro.RazonSocial;

            return item;
        }
        /// <summary>
        /// Comprobante.Receptor must already exist, since only its nombre is assigned here.
        /// </summary>
        public void CargarReceptor(ref Comprobante Comprobante)
        {
            Comprobante.Receptor.nombre = ModuloSeguridad.VerificarNulos(FacturaVellaro.RazonSocial);
        }
        public void CargarReceptori(ref CFDi.Comprobante Comprobante)
        {
            Comprobante.Receptor.nombre = ModuloSeguridad.VerificarNulos( FacturaVellaro.RazonSocial);
        }

        /// <summary>
        /// Maps the receiver's address from the unsuffixed FacturaVellaro fields. Ciudad feeds both
        /// localidad and municipio, so those two always carry the same value.
        /// </summary>
        public UbicacionComplexType CargarDomicilioReceptor()
        {
            UbicacionComplexType item = new UbicacionComplexType();

            item.calle = FacturaVellaro.Direccion;
            item.colonia = FacturaVellaro.Colonia;
            item.localidad = FacturaVellaro.Ciudad;
            item.municipio = FacturaVellaro.Ciudad;
            item.estado = FacturaVellaro.Estado;
            item.pais = FacturaVellaro.Pais;
            item.codigoPostal = FacturaVellaro.CodigoPostal.PadLeft(5, '0');

            return item;
        }
        /// <summary>
        /// Replaces Receptor.Domicilio on each call. CodigoPostal is padded to five characters
        /// without a null check, so it must be set before this runs.
        /// </summary>
        public void CargarDomicilioReceptor(ref Comprobante Comprobante)
        {
            Comprobante.Receptor.Domicilio = new t_Ubicacion();

            Comprobante.Receptor.Domicilio.calle = ModuloSeguridad.VerificarNulos(FacturaVellaro.Direccion);
            Comprobante.Receptor.Domicilio.colonia = ModuloSeguridad.VerificarNulos(FacturaVellaro.Colonia);
            Comprobante.Receptor.Domicilio.localidad = ModuloSeguridad.VerificarNulos(FacturaVellaro.Ciudad);
            Comprobante.Receptor.Domicilio.municipio = ModuloSeguridad.VerificarNulos(FacturaVellaro.Ciudad);
            Comprobante.Receptor.Domicilio.estado = ModuloSeguridad.VerificarNulos(FacturaVellaro.Estado);
            Comprobante.Receptor.Domicilio.pais = ModuloSeguridad.VerificarNulos(FacturaVellaro.Pais);
            Comprobante.Receptor.Domicilio.codigoPostal = FacturaVellaro.CodigoPostal.PadLeft(5, '0');
        }
        /// <summary>
        /// CFDi twin of the Comprobante overload, with the same Ciudad reuse and the same
        /// requirement that CodigoPostal be non-null.
        /// </summary>
        public void CargarDomicilioReceptori(ref CFDi.Comprobante Comprobante)
        {
            Comprobante.Receptor.Domicilio = new CFDi.t_Ubicacion();

            Comprobante.Receptor.Domicilio.calle = ModuloSeguridad.VerificarNulos(FacturaVellaro.Direccion);
            Comprobante.Receptor.Domicilio.colonia = ModuloSeguridad.VerificarNulos(FacturaVellaro.Colonia);
            Comprobante.Receptor.Domicilio.localidad = ModuloSeguridad.VerificarNulos(FacturaVellaro.Ciudad);
            Comprobante.Receptor.Domicilio.municipio = ModuloSeguridad.VerificarNulos(FacturaVellaro.Ciudad);
            Comprobante.Receptor.Domicilio.estado = ModuloSeguridad.VerificarNulos(FacturaVellaro.Estado);
            Comprobante.Receptor.Domicilio.pais = ModuloSeguridad.VerificarNulos(FacturaVellaro.Pais);
            Comprobante.Receptor.Domicilio.codigoPostal = FacturaVellaro.CodigoPostal.PadLeft(5, '0');
        }


        /// <summary>
        /// Hands back FacturaVellaro.Impuestos directly instead of building a new object, so the
        /// result is null when no taxes were loaded.
        /// </summary>
        public ImpuestosComplexType CargarImpuestos()
        {
            return FacturaVellaro.Impuestos;
        }
        /// <summary>
        /// Rebuilds Comprobante.Impuestos from FacturaVellaro.Impuestos, translating each retention
        /// and transfer into the Comprobante's own element and enum types and copying the totals.
        /// Any Impuestos the Comprobante held is discarded first, so with no source taxes the
        /// result is an empty ComprobanteImpuestos, not null.
        /// </summary>
        public void CargarImpuestos(ref Comprobante Comprobante)
        {
            // index tracks the next free slot in the array being built. It is reset before the
            // transfer loop because the two arrays are filled independently.
            var index = 0;
            Comprobante.Impuestos = new ComprobanteImpuestos();

            if (FacturaVellaro.Impuestos != null)
            {
                if (FacturaVellaro.Impuestos.Retenciones != null)
                {
                    #region Impuestos Retención

                    ComprobanteImpuestosRetencion[] arrComprobanteImpuestos = null;

                    foreach (var retencion in FacturaVellaro.Impuestos.Retenciones)
                    {
                        // The array grows by one slot per retention. The first item allocates
                        // length 1, and each later one makes Array.Resize copy into an array one
                        // longer. After three retentions the length is 3 and index is 3.
                        if (arrComprobanteImpuestos == null)
                        {
                            arrComprobanteImpuestos = new ComprobanteImpuestosRetencion[1];
                        }
                        else
                        {
                            Array.Resize(ref arrComprobanteImpuestos, arrComprobanteImpuestos.Length + 1);
                        }

                        arrComprobanteImpuestos[index] = new ComprobanteImpuestosRetencion();
                        // Only ISR and IVA are mapped; any other source value leaves impuesto at
                        // its enum default.
                        switch (retencion.impuesto)
                        {
                            case impuestoRetencionSimpleType.ISR:
                                arrComprobanteImpuestos[index].impuesto = ComprobanteImpuestosRetencionImpuesto.ISR;
                                break;
                            case impuestoRetencionSimpleType.IVA:
                                arrComprobanteImpuestos[index].impuesto = ComprobanteImpuestosRetencionImpuesto.IVA;
                                break;
                        }
                        arrComprobanteImpuestos[index].importe = retencion.importe;
                        index++;
                    }
                    if (Comprobante.Impuestos == null) Comprobante.Impuestos = new ComprobanteImpuestos();
                    // XmlSerializer writes totalImpuestosRetenidos only when this Specified flag
                    // is true. The flag is set even when Retenciones was an empty collection, in
                    // which case the array stays null.
                    Comprobante.Impuestos.totalImpuestosRetenidosSpecified = true;
                    Comprobante.Impuestos.Retenciones = arrComprobanteImpuestos;
                    // The total is copied from the source rather than summed from the items, so
                    // nothing here checks it against the individual importe values.
                    Comprobante.Impuestos.totalImpuestosRetenidos = FacturaVellaro.Impuestos.totalImpuestosRetenidos;
                    #endregion
                }

                if (FacturaVellaro.Impuestos.Traslados != null)
                {
                    #region Impuestos Traslado

                    ComprobanteImpuestosTraslado[] arrComprobanteImpuestos = null;
                    index = 0;
                    foreach (var traslado in FacturaVellaro.Impuestos.Traslados)
                    {
                        if (arrComprobanteImpuestos == null)
                        {
                            arrComprobanteImpuestos = new ComprobanteImpuestosTraslado[1];
                        }
                        else
                        {
                            Array.Resize(ref arrComprobanteImpuestos, arrComprobanteImpuestos.Length + 1);
                        }

                        // Transfers carry a tasa as well as an importe, which retentions do not.
                        arrComprobanteImpuestos[index] = new ComprobanteImpuestosTraslado();
                        switch (traslado.impuesto)
                        {
                            // IEPS and IVA are the only transfer taxes mapped; any other value
                            // keeps the enum default.
                            case impuestoTrasladoSimpleType.IEPS:
                                arrComprobanteImpuestos[index].impuesto = ComprobanteImpuestosTrasladoImpuesto.IEPS;
                                break;
                            case impuestoTrasladoSimpleType.IVA:
                                arrComprobanteImpuestos[index].impuesto = ComprobanteImpuestosTrasladoImpuesto.IVA;
                                break;
                        }
                        arrComprobanteImpuestos[index].importe = traslado.importe;
                        arrComprobanteImpuestos[index].tasa = traslado.tasa;
                        index++;
                    }
                    if (Comprobante.Impuestos == null) Comprobante.Impuestos = new ComprobanteImpuestos();
                    // As with retentions, this flag is what makes XmlSerializer emit the
                    // transferred total.
                    Comprobante.Impuestos.totalImpuestosTrasladadosSpecified = true;
                    Comprobante.Impuestos.Traslados = arrComprobanteImpuestos;
                    Comprobante.Impuestos.totalImpuestosTrasladados = FacturaVellaro.Impuestos.totalImpuestosTrasladados;
                    #endregion
                }
            }
        }
        /// <summary>
        /// CFDi counterpart of CargarImpuestos, with identical growth, mapping and total-copying
        /// rules. The source enums are the same; only the target types differ.
        /// </summary>
        public void CargarImpuestosi(ref CFDi.Comprobante Comprobante)
        {
            var index = 0;
            Comprobante.Impuestos = new CFDi.ComprobanteImpuestos();

            if (FacturaVellaro.Impuestos != null)
            {
                if (FacturaVellaro.Impuestos.Retenciones != null)
                {
                    #region Impuestos Retención

                    CFDi.ComprobanteImpuestosRetencion[] arrComprobanteImpuestos = null;

                    foreach (var retencion in FacturaVellaro.Impuestos.Retenciones)
                    {
                        if (arrComprobanteImpuestos == null)
                        {
                            arrComprobanteImpuestos = new CFDi.ComprobanteImpuestosRetencion[1];
                        }
                        else
                        {
                            Array.Resize(ref arrComprobanteImpuestos, arrComprobanteImpuestos.Length + 1);
                        }

                        arrComprobanteImpuestos[index] = new CFDi.ComprobanteImpuestosRetencion();
                        switch (retencion.impuesto)
                        {
                            case impuestoRetencionSimpleType.ISR:
                                arrComprobanteImpuestos[index].impuesto = CFDi.ComprobanteImpuestosRetencionImpuesto.ISR;
                                break;
                            case impuestoRetencionSimpleType.IVA:
                                arrComprobanteImpuestos[index].impuesto = CFDi.ComprobanteImpuestosRetencionImpuesto.IVA;
                                break;
                        }
                        arrComprobanteImpuestos[index].importe = retencion.importe;
                        index++;
                    }
                    if (Comprobante.Impuestos == null) Comprobante.Impuestos = new CFDi.ComprobanteImpuestos();
                    Comprobante.Impuestos.totalImpuestosRetenidosSpecified = true;
                    Comprobante.Impuestos.Retenciones = arrComprobanteImpuestos;
                    Comprobante.Impuestos.totalImpuestosRetenidos = FacturaVellaro.Impuestos.totalImpuestosRetenidos;
                    #endregion
                }

                if (FacturaVellaro.Impuestos.Traslados != null)
                {
                    #region Impuestos Traslado

                    CFDi.ComprobanteImpuestosTraslado[] arrComprobanteImpuestos = null;
                    index = 0;
                    foreach (var traslado in FacturaVellaro.Impuestos.Traslados)
                    {
                        if (arrComprobanteImpuestos == null)
                        {
                            arrComprobanteImpuestos = new CFDi.ComprobanteImpuestosTraslado[1];
                        }
                        else
                        {
                            Array.Resize(ref arrComprobanteImpuestos, arrComprobanteImpuestos.Length + 1);
                        }

                        arrComprobanteImpuestos[index] = new CFDi.ComprobanteImpuestosTraslado();
                        switch (traslado.impuesto)
                        {
                            case impuestoTrasladoSimpleType.IEPS:
                                arrComprobanteImpuestos[index].impuesto = CFDi.ComprobanteImpuestosTrasladoImpuesto.IEPS;
                                break;
                            case impuestoTrasladoSimpleType.IVA:
                                arrComprobanteImpuestos[index].impuesto = CFDi.ComprobanteImpuestosTrasladoImpuesto.IVA;
                                break;
                        }
                        arrComprobanteImpuestos[index].importe = traslado.importe;
                        arrComprobanteImpuestos[index].tasa = traslado.tasa;
                        index++;
                    }
                    if (Comprobante.Impuestos == null) Comprobante.Impuestos = new CFDi.ComprobanteImpuestos();
                    Comprobante.Impuestos.totalImpuestosTrasladadosSpecified = true;
                    Comprobante.Impuestos.Traslados = arrComprobanteImpuestos;
                    Comprobante.Impuestos.totalImpuestosTrasladados = FacturaVellaro.Impuestos.totalImpuestosTrasladados;
                    #endregion
                }
            }
        }
        /// <summary>
        /// Builds the addenda, serializes it to a temp file and reloads it so that it can be
        /// attached as a raw XmlElement. It also stores the result on FacturaVellaro.Addenda.
        /// </summary>
        public AddendaComplexType CargarAddenda()
        {
            // The addenda is filled field by field from FacturaVellaro. Issuer and sender data
            // come from the Gas fields, and receiver and destination data come from the unsuffixed
            // ones.
            AddendaBuzonFiscalType ABFT = new AddendaBuzonFiscalType();

            ABFT.Emisor = new EmisorType();
            ABFT.Emisor.telefono = FacturaVellaro.TelefonoGas;
            ABFT.Emisor.fax = FacturaVellaro.FaxGas;

            ABFT.Remitente = new RemitenteType();
            ABFT.Remitente.rfc = FacturaVellaro.RFCGas;

            ABFT.ExpedidoEn = new ExpedidoEnType();
            ABFT.ExpedidoEn.alias = FacturaVellaro.AliasGas;
            ABFT.ExpedidoEn.telefono = FacturaVellaro.TelefonoGas;

            ABFT.Receptor = new ReceptorType();
            ABFT.Receptor.email = FacturaVellaro.Email;
            ABFT.Receptor.telefono = FacturaVellaro.Telefono;
            ABFT.Receptor.fax = FacturaVellaro.Fax;

            ABFT.Destino = new DestinoType();
            ABFT.Destino.rfc = FacturaVellaro.RFC;

            ABFT.TipoDocumento = new TipoDocumentoType();
            ABFT.TipoDocumento.descripcion = DescripcionType.Factura;
            ABFT.TipoDocumento.nombreCorto = NombreCortoType.FAC;

            Cantidad_a_Letra.CantidadLetra objLetra = new Cantidad_a_Letra.CantidadLetra();

            ABFT.CFD = new CFDType();
            // Total is turned into text in the current culture's number format before
            // ConvertirCadena converts it to words together with Moneda. The same conversion is
            // run again for the TotalConLetra extra below.
            ABFT.CFD.totalConLetra = objLetra.ConvertirCadena(FacturaVellaro.Total.ToString(), FacturaVellaro.Moneda);


            // Twenty slots are allocated but only indexes 0 to 7 are filled, so the remaining
            // twelve stay null.
            ABFT.Extra = new ExtraType[20];

            // Valor de Número de Folio
            // Se utiliza cuando se utilizan puntos de folio pero no tienen un número consecutivo con rango definido de inicio y fin
            ExtraType objExtra0 = new ExtraType();
            objExtra0.atributo = "NumerosDeFolio";
            objExtra0.valor = FacturaVellaro.NumerosDeFolio;
            ABFT.Extra[0] = objExtra0;

            ExtraType objExtra1 = new ExtraType();
            objExtra1.atributo = "TotalConLetra";
            objExtra1.valor = objLetra.ConvertirCadena(FacturaVellaro.Total.ToString(), FacturaVellaro.Moneda);
            ABFT.Extra[1] = objExtra1;

            ExtraType objExtra2 = new ExtraType();
            objExtra2.atributo = "FechaVencimiento";
            // ToShortDateString follows the current culture, so this text changes with the
            // machine's regional settings.
            objExtra2.valor = FacturaVellaro.FechaVencimiento.ToShortDateString().ToString();
            ABFT.Extra[2] = objExtra2;

            ExtraType objExtra3 = new ExtraType();
            objExtra3.atributo = "NumeroPagare";
            // NumeroPagare is always written as 1.
            objExtra3.valor = "1";
            ABFT.Extra[3] = objExtra3;

            ExtraType objExtra4 = new ExtraType();
            objExtra4.atributo = "RefID";
            objExtra4.valor = FacturaVellaro.RefID;
            ABFT.Extra[4] = objExtra4;

            ExtraType objExtra5 = new ExtraType();
            objExtra5.atributo = "InformacionAdicional";
            objExtra5.valor = FacturaVellaro.InfoAdicional;
            ABFT.Extra[5] = objExtra5;

            ExtraType objExtra6 = new ExtraType();
            objExtra6.atributo = "ClavePemex";
            objExtra6.valor = FacturaVellaro.ClavePemexGas;
            ABFT.Extra[6] = objExtra6;

            ExtraType objExtra7 = new ExtraType();
            objExtra7.atributo = "NumEs";
            objExtra7.valor = FacturaVellaro.NumEsGas;
            ABFT.Extra[7] = objExtra7;

            // The addenda is written to a fixed path under C:\temp, which is created if missing.
            // The file is overwritten on every call, and the ref overload uses the same path, so
            // calls to the two builders must not overlap.
            if (!Directory.Exists("C:\\temp\\")) Directory.CreateDirectory("C:\\temp\\");

            // The serializer is given the implocal namespace as its default, so elements with no
            // namespace of their own are written under it.
            XmlSerializer seria = new XmlSerializer(ABFT.GetType(), "http://www.sat.gob.mx/implocal");
            StreamWriter writer = new StreamWriter("C:\\temp\\complementoAddenda.xml");

            seria.Serialize(writer, ABFT);
            // The writer is closed before the load below so the content is flushed to disk and the
            // file is released.
            writer.Close();

            XmlDocument XmlAddenda = new XmlDocument();
            // With XmlResolver set to null, loading does not fetch any external DTDs or entities
            // the file refers to.
            XmlAddenda.XmlResolver = null;
            XmlAddenda.Load("C:\\temp\\complementoAddenda.xml");

            // The loaded root element becomes the single Any entry. The same object is both stored
            // on FacturaVellaro.Addenda and returned, so later readers of FacturaVellaro see it.
            FacturaVellaro.Addenda = new AddendaComplexType();
            FacturaVellaro.Addenda.Any = new XmlElement[1];
            FacturaVellaro.Addenda.Any[0] = XmlAddenda.DocumentElement;

            return FacturaVellaro.Addenda;
        }
        /// <summary>
        /// Builds an AddendaFEC instead of the buzon fiscal addenda and runs the text values
        /// through VerificarNulos. It then attaches the serialized root to Comprobante.Addenda,
        /// replacing any addenda already there.
        /// </summary>
        public void CargarAddenda(ref Comprobante Comprobante)
        {
            //Creando Estructura de Addenda
            AddendaFEC oAddenda = new AddendaFEC();
            oAddenda.CFD_FEC = new AddendaFECCFD_FEC();
            oAddenda.Emisor_FEC = new AddendaFECEmisor_FEC();
            oAddenda.Receptor_FEC = new AddendaFECReceptor_FEC();

            Cantidad_a_Letra.CantidadLetra objLetra = new Cantidad_a_Letra.CantidadLetra();

            oAddenda.CFD_FEC.totalConLetra = ModuloSeguridad.VerificarNulos(objLetra.ConvertirCadena(FacturaVellaro.Total.ToString(), FacturaVellaro.Moneda));
            oAddenda.CFD_FEC.NumerosDeFolio = ModuloSeguridad.VerificarNulos(FacturaVellaro.NumerosDeFolio);
            oAddenda.CFD_FEC.FechaVencimiento = FacturaVellaro.FechaVencimiento;
            // Setting FechaVencimientoSpecified to true makes XmlSerializer write the date even
            // when it holds a default value.
            oAddenda.CFD_FEC.FechaVencimientoSpecified = true;
            oAddenda.CFD_FEC.NumeroPagare = "1";
            oAddenda.CFD_FEC.RefID = ModuloSeguridad.VerificarNulos(FacturaVellaro.RefID);
            oAddenda.CFD_FEC.InformacionAdicional = ModuloSeguridad.VerificarNulos(FacturaVellaro.InfoAdicional);
            oAddenda.CFD_FEC.ClavePemex = ModuloSeguridad.VerificarNulos(FacturaVellaro.ClavePemexGas);
            oAddenda.CFD_FEC.NumEs = ModuloSeguridad.VerificarNulos(FacturaVellaro.NumEsGas);

            #region Calculo TotalIEPS
            try
            {
                // When no IEPS total is stored, it is derived by taking the IVA base out of the
                // subtotal. TotalIVA * 100 / IVA gives the amount IVA was charged on, so SubTotal
                // 1000, TotalIVA 16 and IVA 16 give 1000 - 100 = 900. This treats IVA as a
                // percentage, not a fraction.
                if (FacturaVellaro.TotalIEPS == 0)
                    oAddenda.CFD_FEC.TotalIEPS = FacturaVellaro.SubTotal - (FacturaVellaro.TotalIVA * 100) / FacturaVellaro.IVA;
                else
                    oAddenda.CFD_FEC.TotalIEPS = FacturaVellaro.TotalIEPS;
            }
            catch(Exception ex){
                // If the calculation throws, the error is logged and TotalIEPS keeps the value the
                // new AddendaFECCFD_FEC started with. Building the addenda continues.
                Configuracion.CargarError("CargarAddenda", "Error", ex.Message, false);
            }
            #endregion

            //TAG Emisor
            oAddenda.Emisor_FEC.Telefono = ModuloSeguridad.VerificarNulos(FacturaVellaro.TelefonoGas);
            oAddenda.Emisor_FEC.Fax = ModuloSeguridad.VerificarNulos(FacturaVellaro.FaxGas);

            //TAG Receptor
            oAddenda.Receptor_FEC.Telefono = ModuloSeguridad.VerificarNulos(FacturaVellaro.Telefono);
            oAddenda.Receptor_FEC.Fax = ModuloSeguridad.VerificarNulos(FacturaVellaro.Fax);
            oAddenda.Receptor_FEC.email = ModuloSeguridad.VerificarNulos(FacturaVellaro.Email);

            if (!Directory.Exists("C:\\temp\\")) Directory.CreateDirectory("C:\\temp\\");

            // Unlike the other overload, no default namespace is passed here, so namespaces come
            // only from the AddendaFEC type itself.
            XmlSerializer seria = new XmlSerializer(oAddenda.GetType());
            StreamWriter writer = new StreamWriter("C:\\temp\\complementoAddenda.xml");

            seria.Serialize(writer, oAddenda);
            writer.Close();

            XmlDocument XmlAddenda = new XmlDocument();
            XmlAddenda.XmlResolver = null;
            XmlAddenda.Load("C:\\temp\\complementoAddenda.xml");

            Comprobante.Addenda = new ComprobanteAddenda();
            Comprobante.Addenda.Any = new XmlElement[1];
            Comprobante.Addenda.Any[0] = XmlAddenda.DocumentElement;
            // The root element's prefix is changed to ns6 after loading, which controls how that
            // element is written when the Comprobante is serialized.
            Comprobante.Addenda.Any[0].Prefix = "ns6";
        }
        /// <summary>
        /// Sets LugarExpedicion, NumCtaPago, Moneda and the issuer's tax regimes. It reads
        /// Emisor.ExpedidoEn and metodoDePago, so CargarExpedidoEn and whatever sets the payment
        /// method must run first. A null localidad, estado or metodoDePago throws.
        /// </summary>
        public void Cargar22(ref Comprobante Comprobante)
        {
            // Joins the trimmed locality and state with a comma, so localidad " Puebla " and
            // estado "Puebla" give "Puebla, Puebla".
            Comprobante.LugarExpedicion = Comprobante.Emisor.ExpedidoEn.localidad.ToString().Trim() + ", " + Comprobante.Emisor.ExpedidoEn.estado.ToString().Trim();
            Comprobante.NumCtaPago = FacturaVellaro.NumCtaPago;
            Comprobante.Moneda = FacturaVellaro.Moneda;

            // Any payment method other than EFECTIVO, compared after trimming and upper-casing,
            // gets NO IDENTIFICADO when NumCtaPago is null. Cash payments keep a null account.
            if (Comprobante.metodoDePago.Trim().ToUpper() != "EFECTIVO" && Comprobante.NumCtaPago == null) Comprobante.NumCtaPago = "NO IDENTIFICADO";

            #region RegimenesFiscales
                // Configuracion.RegimenesFiscales is read as a comma-separated list, and each
                // entry becomes one RegimenFiscal after trimming. For example, "A, B" yields two
                // regimes, A and B.
                string strRegimenesFiscales = Configuracion.RegimenesFiscales;
                if (strRegimenesFiscales.Split(',').Length > 0)
                {
                    // The array length equals the number of comma-separated entries. The existing
                    // Emisor.RegimenFiscal is replaced by it rather than extended.
                    ComprobanteEmisorRegimenFiscal[] RegimenFiscal = new ComprobanteEmisorRegimenFiscal[Configuracion.RegimenesFiscales.Split(',').Length];

                    for (int i = 0; i < Configuracion.RegimenesFiscales.Split(',').Length; i++)
                    {
                        RegimenFiscal[i] = new ComprobanteEmisorRegimenFiscal();
                        RegimenFiscal[i].Regimen = Configuracion.RegimenesFiscales.Split(',')[i].Trim();
                    }
                    Comprobante.Emisor.RegimenFiscal = RegimenFiscal;
                }
            #endregion
        }
    }
}
