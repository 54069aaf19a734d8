/*
 * Loads one invoice or credit note from SQL Server through a chain of stored procedures into the
 * shared FacturaVellaro object, then copies that object into the comprobante models the rest of
 * the class builds. CargarFacturaVellaro must run first: it fills the header, stamp and issuing
 * place and, unless cancelling, the line items, taxes and folio numbers, reporting failure through
 * Respuesta. The Cargar* methods after it only read FacturaVellaro; those ending in "i" fill the
 * CFDi-qualified Comprobante and the others the unqualified one. Every query reuses the shared
 * objConn, objCmd and objParam fields, and each reader is closed before the next command runs on
 * that connection.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using CFDi;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;


namespace x
{
    partial class ClasseVellaro
    {

        /// <summary>
        /// Runs up to six stored procedures in a fixed order and writes their rows into
        /// FacturaVellaro; all but the issuing-place one are keyed by NumFactura and NumSerie. A
        /// database error on any ExecuteReader sets Respuesta.NumError to 1, copies the message to
        /// Respuesta.Descripcion, logs it and rethrows. A missing header row sets NumError to 1 and
        /// returns without throwing.
        /// </summary>
        protected void CargarFacturaVellaro(int NumFactura, int NumSerie, ref string RefID, bool Cancelacion, string TipoComprobante)
        {
            // Credit notes ("E") have their own procedures; every other type, traslado ("T")
            // among them, is read from the invoices.
            if (TipoComprobante != "E") objCmd = new SqlCommand("FE_CargarFactura", objConn);
            else objCmd = new SqlCommand("FE_CargarNotaCredito", objConn);

            objCmd.CommandType = CommandType.StoredProcedure;

            // objParam is reassigned for each parameter, so each instance must be added to
            // Parameters before the field is overwritten.
            objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
            objParam.Value = NumFactura;
            objCmd.Parameters.Add(objParam);

            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);

            SqlDataReader dr;
            try
            {
                // The connection string is assigned only while the connection is closed, since
                // SqlConnection rejects a new string while open; the later queries here assume the
                // connection stays open.
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                    Configuracion.CargarError("ClasseVellaro", "Info", "Conectando BD.", false);
                }

                dr = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message;
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }

            // When no header row comes back, the method returns early with NumError set to 1 and
            // loads nothing else. The reader is closed however the header ends, a parse error
            // included.
            using (dr)
            if (dr.Read())
            {
                Configuracion.CargarError("ClasseVellaro", "Info", "Factura Vellaro Leida", false);
                // Int32.Parse runs on the column's text, so a null column (empty text) throws
                // FormatException here, which nothing in this block catches.
                FacturaVellaro.NumFactura = Int32.Parse(dr["NumFactura"].ToString());
                FacturaVellaro.NumSerie = Int32.Parse(dr["NumSerie"].ToString());
                FacturaVellaro.RefID = dr["RefID"].ToString().Trim();
                // RefID is written through the ref parameter at once, so the caller keeps it even
                // if a later column fails to parse.
                RefID = FacturaVellaro.RefID;
                FacturaVellaro.NumFacturaE = Int32.Parse(dr["NumFacturaE"].ToString());
                FacturaVellaro.SerieE = dr["SerieE"].ToString().Trim();
                FacturaVellaro.Serie = dr["Serie"].ToString().Trim();
                string RazonSocial = dr["RazonSocial"].ToString().Trim();
                try
                {
                    // Keeps only the text before the first double space: "ABC  XYZ" becomes "ABC".
                    // With no double space IndexOf returns -1, Substring throws, and the catch
                    // keeps the whole name.
                    FacturaVellaro.RazonSocial = RazonSocial.Substring(0, RazonSocial.IndexOf("  "));
                }
                catch { FacturaVellaro.RazonSocial = RazonSocial; }


                // These address parts go through CargarNodoFacturaVellaro, so a blank column
                // becomes null rather than the empty string that the plainly assigned fields below
                // keep.
                CargarNodoFacturaVellaro(dr["Direccion"].ToString().Trim(), ref FacturaVellaro.Direccion);
                CargarNodoFacturaVellaro(dr["Colonia"].ToString().Trim(), ref FacturaVellaro.Colonia);
                CargarNodoFacturaVellaro(dr["Ciudad"].ToString().Trim(), ref FacturaVellaro.Ciudad);
                CargarNodoFacturaVellaro(dr["Estado"].ToString().Trim(), ref FacturaVellaro.Estado);

                FacturaVellaro.Telefono = dr["Telefono"].ToString().Trim();
                // A stored "0" means no number and is blanked; Fax follows the same rule on the
                // next lines.
                if (FacturaVellaro.Telefono.Trim() == "0") FacturaVellaro.Telefono = "";
                FacturaVellaro.Fax = dr["Fax"].ToString().Trim();
                if (FacturaVellaro.Fax.Trim() == "0") FacturaVellaro.Fax = "";
                CargarNodoFacturaVellaro(dr["Pais"].ToString().Trim(), ref FacturaVellaro.Pais);




                FacturaVellaro.CodigoPostal = dr["CodigoPostal"].ToString().Trim();
                FacturaVellaro.RFC = dr["RFC"].ToString().Trim();
                FacturaVellaro.Email = dr["Email"].ToString().Trim();


                // The *Gas fields describe the issuer: CargarInfoBasica and CargarEmisor use
                // RFCGas and RazonSocialGas for the emisor, while RFC is used for the receptor.
                FacturaVellaro.RazonSocialGas = dr["RazonSocialGas"].ToString().Trim();
                FacturaVellaro.DireccionGas = dr["DireccionGas"].ToString().Trim();
                FacturaVellaro.ColoniaGas = dr["ColoniaGas"].ToString().Trim();
                FacturaVellaro.CiudadGas = dr["CiudadGas"].ToString().Trim();
                FacturaVellaro.MunicipioGas = dr["MunicipioGas"].ToString().Trim();
                FacturaVellaro.EstadoGas = dr["EstadoGas"].ToString().Trim();
                FacturaVellaro.PaisGas = dr["PaisGas"].ToString().Trim();
                FacturaVellaro.CodigoPostalGas = dr["CodigoPostalGas"].ToString().Trim();
                FacturaVellaro.RFCGas = dr["RFCGas"].ToString().Trim();
                FacturaVellaro.TelefonoGas = dr["TelefonoGas"].ToString().Trim();
                FacturaVellaro.FaxGas = dr["FaxGas"].ToString().Trim();
                FacturaVellaro.ClavePemexGas = dr["ClavePemexGas"].ToString().Trim();
                FacturaVellaro.NumEsGas = dr["NumEsGas"].ToString().Trim();
                FacturaVellaro.AliasGas = dr["AliasGas"].ToString().Trim();


                // The payment form is fixed text for every document and is not read from the row.
                FacturaVellaro.FormaDePago = "Pago en una sola exhibición";
                FacturaVellaro.metodoDePago = dr["metodoDePago"].ToString().Trim();
                CargarNodoFacturaVellaro(dr["NumCtaPago"].ToString().Trim(), ref FacturaVellaro.NumCtaPago);

                CargarNodoFacturaVellaro(dr["Moneda"].ToString().Trim(), ref FacturaVellaro.Moneda);
                // CargarNodoFacturaVellaro turns an empty or whitespace currency into null, and
                // that null is then defaulted to "PESOS".
                if (FacturaVellaro.Moneda == null)
                {
                    FacturaVellaro.Moneda = "PESOS";
                }
                // A TipoComprobante other than "I", "E" or "T" matches no case and leaves both
                // type fields as they were.
                switch (TipoComprobante)
                {
                    case ("I"):
                        FacturaVellaro.TipoComprobante = ComprobanteTipoDeComprobante.ingreso;
                        FacturaVellaro.TipoComprobanteI = CFDi.ComprobanteTipoDeComprobante.ingreso;
                        break;


                    case ("E"):
                        FacturaVellaro.TipoComprobante = ComprobanteTipoDeComprobante.egreso;
                        FacturaVellaro.TipoComprobanteI = CFDi.ComprobanteTipoDeComprobante.egreso;
                        break;
                    case ("T"):
                        FacturaVellaro.TipoComprobante = ComprobanteTipoDeComprobante.traslado;
                        FacturaVellaro.TipoComprobanteI = CFDi.ComprobanteTipoDeComprobante.traslado;
                        break;
                }




                // Amounts are rounded to two places with Math.Round's default banker's rounding,
                // so 10.125 becomes 10.12 while 10.135 becomes 10.14.
                FacturaVellaro.SubTotal = Math.Round(Decimal.Parse(dr["SubTotal"].ToString()), 2);
                FacturaVellaro.IVA = Math.Round(Decimal.Parse(dr["IVA"].ToString()), 2);
                FacturaVellaro.TotalIVA = Math.Round(Decimal.Parse(dr["TotalIVA"].ToString()), 2);
                FacturaVellaro.Total = Math.Round(Decimal.Parse(dr["Total"].ToString()), 2);
                FacturaVellaro.TotalIEPS = Math.Round(Decimal.Parse(dr["TotalIEPS"].ToString()), 2);


                // FechaEmision has no fallback, so an unparseable value throws here;
                // FechaVencimiento falls back to FechaEmision when its own value does not parse.
                FacturaVellaro.FechaEmision = DateTime.Parse(dr["FechaEmision"].ToString());
                try
                {
                    FacturaVellaro.FechaVencimiento = DateTime.Parse(dr["FechaVencimiento"].ToString());
                }
                catch { FacturaVellaro.FechaVencimiento = DateTime.Parse(dr["FechaEmision"].ToString()); }
                try
                {
                    // A parse failure is swallowed and FechaE keeps whatever value it held;
                    // CargarInfoBasicai checks for the 0001-01-01 default and then builds a date
                    // from FechaEmision.
                    FacturaVellaro.FechaE = DateTime.Parse(dr["FechaE"].ToString());
                }
                catch (Exception ex)
                {
                    string MensajeError = ex.Message;
                }


                FacturaVellaro.InfoAdicional = dr["InfoAdicional"].ToString().Trim();
            }
            else
            {
                Configuracion.CargarError("ClasseVellaro", "Info", "Factura NO Leida Factura." + NumFactura.ToString() + " Serie." + NumSerie.ToString(), false);
                Respuesta.NumError = 1;
                dr.Close();
                return;
            }

            // The reader must be closed before the next ExecuteReader on objConn, because
            // SqlClient allows one open reader per connection unless multiple active result sets
            // are enabled.
            dr.Close();
            //*************************************************************************************
            if (TipoComprobante != "E") objCmd = new SqlCommand("FE_CargarFacturaTimbre", objConn);
            else objCmd = new SqlCommand("FE_CargarNotaCreditoTimbre", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
            objParam.Value = NumFactura;
            objCmd.Parameters.Add(objParam);

            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);


            try
            {
                dr = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message;
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }


            // Only the first stamp row is read; with no row FacturaVellaro.Timbre is left as it
            // was.
            if (dr.Read())
            {
                FacturaVellaro.Timbre = new CFDi.TimbreFiscalDigital();
                FacturaVellaro.Timbre.UUID = dr["UUID"].ToString().Trim();
                FacturaVellaro.Timbre.FechaTimbrado = DateTime.Parse(dr["FechaTimbrado"].ToString());
                FacturaVellaro.Timbre.selloCFD = dr["selloCFD"].ToString().Trim();
                FacturaVellaro.Timbre.selloSAT = dr["selloSAT"].ToString().Trim();
                FacturaVellaro.Timbre.version = dr["version"].ToString().Trim();
                FacturaVellaro.Timbre.noCertificadoSAT = dr["noCertificadoSAT"].ToString().Trim();
            }
            dr.Close();
            //*************************************************************************************
            objCmd = new SqlCommand("FE_CargarFacturaExpedidoEn", objConn);
            // The issuing-place procedure is shared by invoices and credit notes and is looked up
            // by series alone, so documents of one series get the same address.
            objCmd.CommandType = CommandType.StoredProcedure;

            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);

            try
            {
                dr = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message;
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }


            if (dr.Read())
            {
                FacturaVellaro.ExpedidoCalle = ModuloSeguridad.VerificarNulos(dr["ExpedidoCalle"].ToString().Trim());
                FacturaVellaro.ExpedidoColonia = ModuloSeguridad.VerificarNulos(dr["ExpedidoColonia"].ToString());
                FacturaVellaro.ExpedidoMunicipio = ModuloSeguridad.VerificarNulos(dr["ExpedidoMunicipio"].ToString().Trim());
                FacturaVellaro.ExpedidoCiudad = ModuloSeguridad.VerificarNulos(dr["ExpedidoCiudad"].ToString().Trim());
                FacturaVellaro.ExpedidoEstado = ModuloSeguridad.VerificarNulos(dr["ExpedidoEstado"].ToString().Trim());
                FacturaVellaro.ExpedidoCodigoPostal = ModuloSeguridad.VerificarNulos(dr["ExpedidoCodigoPostal"].ToString().Trim());
            }

            dr.Close();


            // A cancellation needs only the header, stamp and issuing place; line items, taxes and
            // folio numbers are not loaded, so those FacturaVellaro fields keep whatever they
            // held.
            if (Cancelacion) return;

            //*************************************************************************************
            if (TipoComprobante != "E") objCmd = new SqlCommand("FE_CargarFacturaConceptos", objConn);
            else objCmd = new SqlCommand("FE_CargarNotaCreditoConceptos", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
            objParam.Value = NumFactura;
            objCmd.Parameters.Add(objParam);

            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);


            try
            {
                dr = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message;
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }


            // i names the slot for the current row; FacturaVellaro.Conceptos is created or grown
            // by one element per row before that slot is filled.
            int i = 0;
            ConceptoComplexType Concepto = new ConceptoComplexType();
            if (dr.Read())
            {
                do
                {
                    // Both Cantidad and PrecioUnitario null marks a lump-sum line: quantity 1 and
                    // unit price equal to the amount, so an Importe of 250 gives 1 × 250. If only
                    // one of the two is null the row goes to the else branch, where parsing the
                    // empty text throws.
                    if (dr["Cantidad"] is System.DBNull && dr["PrecioUnitario"] is System.DBNull)
                    {
                        Concepto = new ConceptoComplexType();
                        Concepto.cantidad = 1;
                        Concepto.descripcion = Concepto.descripcion + " " + dr["Descripcion"].ToString().Trim();
                        Concepto.importe = Math.Round(Decimal.Parse(dr["Importe"].ToString()), 6);
                        Concepto.valorUnitario = Concepto.importe;
                        // ClavePemex is copied to noIdentificacion only when not blank, and a
                        // blank Unidad defaults to "SERV"; both branches apply the same two rules.
                        if (dr["ClavePemex"].ToString().Trim().Length > 0)
                            Concepto.noIdentificacion = dr["ClavePemex"].ToString().Trim();
                        if (dr["Unidad"].ToString().Trim().Length > 0) Concepto.unidad = dr["Unidad"].ToString().Trim(); else Concepto.unidad = "SERV";
                        if (FacturaVellaro.Conceptos == null)
                        {
                            FacturaVellaro.Conceptos = new ConceptoComplexType[1];
                            FacturaVellaro.Conceptos[i] = Concepto;
                        }
                        else
                        {
                            Array.Resize(ref FacturaVellaro.Conceptos, FacturaVellaro.Conceptos.Length + 1);
                            FacturaVellaro.Conceptos[i] = Concepto;
                        }
                    }
                    else
                    {
                        Concepto = new ConceptoComplexType();
                        decimal CantidadLeida = Decimal.Parse(dr["Cantidad"].ToString());
                        // Formatting with N4 and parsing back fixes the quantity at four decimals:
                        // 2.5 becomes "2.5000" and then 2.5000. N adds group separators
                        // ("1,234.5000" under en-US), which Decimal.Parse accepts under the same
                        // current culture.
                        Concepto.cantidad = Decimal.Parse(CantidadLeida.ToString("N4"));
                        Concepto.descripcion = dr["Descripcion"].ToString().Trim();
                        // The unit price is rounded to six places and given a six-decimal scale
                        // the same way; the amount on the next line is rounded to six places and
                        // then formatted with N2, so 99.999 ends as 100.00.
                        Concepto.valorUnitario = Decimal.Parse(Math.Round(Decimal.Parse(dr["PrecioUnitario"].ToString()), 6).ToString("N6"));
                        Concepto.importe = Decimal.Parse(Math.Round(Decimal.Parse(dr["Importe"].ToString()), 6).ToString("N2"));
                        if (dr["ClavePemex"].ToString().Trim().Length > 0)
                            Concepto.noIdentificacion = dr["ClavePemex"].ToString().Trim();
                        if (dr["Unidad"].ToString().Trim().Length > 0) Concepto.unidad = dr["Unidad"].ToString().Trim(); else Concepto.unidad = "SERV";
                        if (FacturaVellaro.Conceptos == null)
                        {
                            FacturaVellaro.Conceptos = new ConceptoComplexType[1];
                            FacturaVellaro.Conceptos[i] = Concepto;
                        }
                        else
                        {
                            Array.Resize(ref FacturaVellaro.Conceptos, FacturaVellaro.Conceptos.Length + 1);
                            FacturaVellaro.Conceptos[i] = Concepto;
                        }
                    }



                    i++;
                } while (dr.Read());
            }
            dr.Close();
            //*************************************************************************************
            if (TipoComprobante != "E") objCmd = new SqlCommand("FE_CargarFacturaImpuestos", objConn);
            else objCmd = new SqlCommand("FE_CargarNotaCreditoImpuestos", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
            objParam.Value = NumFactura;
            objCmd.Parameters.Add(objParam);

            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);


            try
            {
                dr = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message;
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }

            // Impuesto is assigned to FacturaVellaro even when the query returns no rows, in which
            // case it is this new object with no lists or totals set.
            ImpuestosComplexType Impuesto = new ImpuestosComplexType();
            TrasladoComplexType[] Traslado = null;
            RetencionComplexType[] Retencion = null;
            TrasladoComplexType ItemTraslado = new TrasladoComplexType();
            RetencionComplexType ItemRetencion = new RetencionComplexType();
            decimal TotalTraslado = 0;
            decimal TotalRetencion = 0;

            i = 0;
            int it = 0;
            int ir = 0;
            if (dr.Read())
            {
                do
                {
                    // TipoAplicacionImpuesto 1 marks a transferred tax and any other value a
                    // withholding. For transfers every type but "IEPS" becomes IVA; for
                    // withholdings every type but "IVA" becomes ISR.
                    if (int.Parse(dr["TipoAplicacionImpuesto"].ToString()) == 1)
                    {
                        ItemTraslado = new TrasladoComplexType();
                        if (dr["TipoImpuesto"].ToString().Trim() == "IEPS")
                            ItemTraslado.impuesto = impuestoTrasladoSimpleType.IEPS;
                        else ItemTraslado.impuesto = impuestoTrasladoSimpleType.IVA;
                        ItemTraslado.importe = Math.Round(Decimal.Parse(dr["Total"].ToString()), 2);
                        ItemTraslado.tasa = Math.Round(Decimal.Parse(dr["Tasa"].ToString()), 4);
                        ItemTraslado.importe = Configuracion.FormatoDecimal(ItemTraslado.importe);
                        ItemTraslado.tasa = Configuracion.FormatoDecimal(ItemTraslado.tasa);
                        // The running total adds each amount after FormatoDecimal, so rows of
                        // 16.00 and 2.40 give a transferred total of 18.40.
                        TotalTraslado += ItemTraslado.importe;

                        // Traslado and Retencion grow by one element per matching row, indexed by
                        // their own counters it and ir, so the two lists never share slots.
                        if (Traslado == null)
                        {
                            Traslado = new TrasladoComplexType[1];
                        }
                        else
                        {
                            Array.Resize(ref Traslado, Traslado.Length + 1);
                        }

                        Traslado[it] = ItemTraslado;
                        it++;
                    }
                    else
                    {
                        ItemRetencion = new RetencionComplexType();
                        if (dr["TipoImpuesto"].ToString().Trim() == "IVA")
                            ItemRetencion.impuesto = impuestoRetencionSimpleType.IVA;
                        else ItemRetencion.impuesto = impuestoRetencionSimpleType.ISR;
                        // Withholdings carry only tax and amount; no rate is read for them.
                        ItemRetencion.importe = Math.Round(Decimal.Parse(dr["Total"].ToString()), 2);
                        ItemRetencion.importe = Configuracion.FormatoDecimal(ItemRetencion.importe);
                        TotalRetencion += ItemRetencion.importe;
                        if (Retencion == null)
                        {
                            Retencion = new RetencionComplexType[1];
                        }
                        else
                        {
                            Array.Resize(ref Retencion, Retencion.Length + 1);
                        }
                        Retencion[ir] = ItemRetencion;
                        ir++;
                    }
                } while (dr.Read());

                Impuesto.Traslados = Traslado;
                Impuesto.Retenciones = Retencion;
                // Both totals are rounded again and formatted. totalImpuestosRetenidosSpecified is
                // set whenever any tax row exists, so under XmlSerializer's Specified convention
                // the retained total is written even when it is 0.
                Impuesto.totalImpuestosTrasladados = Math.Round(TotalTraslado, 2);
                Impuesto.totalImpuestosTrasladados = Configuracion.FormatoDecimal(Impuesto.totalImpuestosTrasladados);
                Impuesto.totalImpuestosRetenidos = Math.Round(TotalRetencion, 2);
                Impuesto.totalImpuestosRetenidos = Configuracion.FormatoDecimal(Impuesto.totalImpuestosRetenidos);
                Impuesto.totalImpuestosRetenidosSpecified = true;
            }
            FacturaVellaro.Impuestos = Impuesto;
            dr.Close();

            // Folio numbers are loaded only for income documents ("I"); for "E" and "T"
            // NumerosDeFolio is left untouched.
            if (TipoComprobante == "I")
            {
                string NumerosFolio = "";

                //*************************************************************************************
                objCmd = new SqlCommand("FE_CargarFacturaNumerosFolio", objConn);
                objCmd.CommandType = CommandType.StoredProcedure;

                objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
                objParam.Value = NumFactura;
                objCmd.Parameters.Add(objParam);

                objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
                objParam.Value = NumSerie;
                objCmd.Parameters.Add(objParam);


                try
                {
                    dr = objCmd.ExecuteReader();
                }
                catch (Exception ex)
                {
                    Respuesta.NumError = 1;
                    Respuesta.Descripcion = ex.Message;
                    Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                    throw ex;
                }


                if (dr.Read())
                {
                    do
                    {
                        // NumMov values are joined with single spaces, so rows 101 and 205 give
                        // "101 205"; with no rows NumerosDeFolio is not assigned.
                        if (NumerosFolio != "") NumerosFolio += " ";
                        NumerosFolio += dr["NumMov"].ToString().Trim();
                        i++;
                    } while (dr.Read());
                    FacturaVellaro.NumerosDeFolio = NumerosFolio;
                }
                dr.Close();
            }

            dr = null;
        }

        //***********************************************************
        //Metodo para asignar un objeto en caso de null
        protected void CargarNodoFacturaVellaro(string Nodo, ref string Nodo1)
        {
            // Null, empty or whitespace text is stored as null through the ref parameter; anything
            // else is stored trimmed, so "  Centro " becomes "Centro".
            if (Nodo == null) Nodo1 = null;
            else if (Nodo.ToString().Trim() == "") Nodo1 = null;
            else Nodo1 = Nodo.ToString().Trim();
        }
        //***********************************************************

        //***********************************************************
        public InfoBasicaComplexType CargarInfoBasica()
        {
            // Builds the basic-information block from values already in FacturaVellaro; both RFCs
            // pass through CargarRFC, and the series is set only when Serie is not blank.
            InfoBasicaComplexType InfoBasica = new InfoBasicaComplexType();

            InfoBasica.rfcEmisor = CargarRFC(FacturaVellaro.RFCGas);
            InfoBasica.rfcReceptor = CargarRFC(FacturaVellaro.RFC);
            InfoBasica.refID = FacturaVellaro.RefID;
            if (FacturaVellaro.Serie.Trim() != "")
                InfoBasica.serie = FacturaVellaro.Serie;

            return InfoBasica;

        }
        public void CargarInfoBasica(ref Comprobante Comprobante)
        {
            // Descripcion is reset, then overwritten by each failing check in turn, so with both
            // the issuer RFC and the line items missing the line-items message is the one left;
            // neither check stops the method.
            Respuesta.Descripcion = "";
            if (FacturaVellaro.RFCGas == null) Respuesta.Descripcion = "NO SE ENCONTRO LA FACTURA EN LA BASE DE DATOS";
            if (FacturaVellaro.Conceptos == null) Respuesta.Descripcion = "NO SE ENCONTRO CONCEPTOS PARA LA FACTURA EN LA BASE DE DATOS";



            // The folio comes from NumFacturaE rather than NumFactura.
            Comprobante.folio = FacturaVellaro.NumFacturaE.ToString();

            Comprobante.Emisor = new ComprobanteEmisor();
            Comprobante.Receptor = new ComprobanteReceptor();
            Comprobante.Emisor.rfc = ModuloSeguridad.VerificarNulos(CargarRFC(FacturaVellaro.RFCGas));
            Comprobante.Receptor.rfc = ModuloSeguridad.VerificarNulos(CargarRFC(FacturaVellaro.RFC));
            // Rebuilding the DateTime from its parts keeps whole seconds only, dropping any
            // milliseconds, and gives Kind Unspecified.
            Comprobante.fecha = new DateTime(FacturaVellaro.FechaE.Year,
                FacturaVellaro.FechaE.Month, FacturaVellaro.FechaE.Day,
                FacturaVellaro.FechaE.Hour,
                FacturaVellaro.FechaE.Minute,
                FacturaVellaro.FechaE.Second);

            // The test is on Serie but the value written is SerieE, so a blank Serie leaves the
            // series unset even when SerieE has text.
            if (FacturaVellaro.Serie.Trim() != "")
                Comprobante.serie = ModuloSeguridad.VerificarNulos(FacturaVellaro.SerieE);
        }
		//***********************************************************






        public void CargarInfoBasicai(ref CFDi.Comprobante Comprobante)
        {
            // Same steps as CargarInfoBasica(ref Comprobante) but for the CFDi-qualified
            // Comprobante, plus a fallback for an unset FechaE.
            Respuesta.Descripcion = "";
            if (FacturaVellaro.RFCGas == null) Respuesta.Descripcion = "NO SE ENCONTRO LA FACTURA EN LA BASE DE DATOS";
            if (FacturaVellaro.Conceptos == null) Respuesta.Descripcion = "NO SE ENCONTRO CONCEPTOS PARA LA FACTURA EN LA BASE DE DATOS";

            Comprobante.folio = FacturaVellaro.NumFacturaE.ToString();

            Comprobante.Emisor = new CFDi.ComprobanteEmisor();
            Comprobante.Receptor = new CFDi.ComprobanteReceptor();
            Comprobante.Emisor.rfc = ModuloSeguridad.VerificarNulos(CargarRFC(FacturaVellaro.RFCGas));
            Comprobante.Receptor.rfc = ModuloSeguridad.VerificarNulos(CargarRFC(FacturaVellaro.RFC));
            // When FechaE never parsed it is 0001-01-01 00:00:00, and the check below swaps in
            // FechaEmision's date with the current clock time less five seconds: at 10:15:30 that
            // gives 10:15:25, while at 00:00:03 the subtraction falls into the previous day.
            Comprobante.fecha = new DateTime(FacturaVellaro.FechaE.Year,
                FacturaVellaro.FechaE.Month, FacturaVellaro.FechaE.Day,
                FacturaVellaro.FechaE.Hour,
                FacturaVellaro.FechaE.Minute,
                FacturaVellaro.FechaE.Second);

            //Se identifica el error de la fecha
            if (Comprobante.fecha == new DateTime(1, 1, 1)) Comprobante.fecha = new DateTime(FacturaVellaro.FechaEmision.Year, FacturaVellaro.FechaEmision.Month, FacturaVellaro.FechaEmision.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second).AddSeconds(-5);
            if (FacturaVellaro.Serie.Trim() != "")
                Comprobante.serie = ModuloSeguridad.VerificarNulos(FacturaVellaro.SerieE);
        }
        public string CargarRFC(string RFC)
        {
            // RFC must not be null, since Trim is called on it. Trimmed values of 12 or 13
            // characters come back unchanged, shorter ones are padded with '0' to 12 ("ABC12"
            // becomes "ABC120000000"), and longer ones are cut to 13.
            RFC = RFC.Trim();
            int LongRfc = 0;
            LongRfc = RFC.Length;

            if (LongRfc >= 12 && LongRfc <= 13)
            {
                return RFC.Substring(0, LongRfc);
            }
            else
            {
                if (LongRfc < 12)
                {
                    return RFC.PadRight(12, '0');
                }
                else
                {
                    // The second Trim removes a space left at the end when the thirteenth
                    // character of the value is a space.
                    return RFC.Substring(0, 13).Trim();
                }
            }

        }
        //***********************************************************
        // Informacion adicional
        public InfoAdicionalComplexType CargarInfoAdicional()
        {
            // Builds the additional-information block from the loaded totals and payment fields;
            // tipoDeComprobante is fixed to ingreso whatever type was loaded.
            InfoAdicionalComplexType InfoAdicional = new InfoAdicionalComplexType();

            InfoAdicional.formaDePago = FacturaVellaro.FormaDePago;
            InfoAdicional.subTotal = FacturaVellaro.SubTotal;
            InfoAdicional.total = FacturaVellaro.Total;

            InfoAdicional.metodoDePago = FacturaVellaro.metodoDePago;
            InfoAdicional.tipoDeComprobante = InfoAdicionalComplexTypeTipoDeComprobante.ingreso;

            return InfoAdicional;
        }
        //***********************************************************
        public void CargarInfoAdicional(ref Comprobante Comprobante)
        {
            // metodoDePago is copied only when not blank, otherwise the comprobante keeps its own
            // value; the type comes from TipoComprobante set by CargarFacturaVellaro.
            Comprobante.formaDePago = ModuloSeguridad.VerificarNulos(FacturaVellaro.FormaDePago);
            Comprobante.subTotal = FacturaVellaro.SubTotal;
            Comprobante.total = FacturaVellaro.Total;
            if (FacturaVellaro.metodoDePago.Trim() != "")
                Comprobante.metodoDePago = FacturaVellaro.metodoDePago;
            Comprobante.tipoDeComprobante = FacturaVellaro.TipoComprobante;

        }
        public void CargarInfoAdicionali(ref CFDi.Comprobante Comprobante)
        {
            // Unlike the overload above, this copies metodoDePago even when blank and takes the
            // type from TipoComprobanteI, the CFDi enum value.
            Comprobante.formaDePago = ModuloSeguridad.VerificarNulos(FacturaVellaro.FormaDePago);
            Comprobante.subTotal = FacturaVellaro.SubTotal;
            Comprobante.total = FacturaVellaro.Total;
            Comprobante.metodoDePago = FacturaVellaro.metodoDePago;
            Comprobante.tipoDeComprobante = FacturaVellaro.TipoComprobanteI;

        }

        //***********************************************************
        //Conceptos
        public ConceptoComplexType[] CargarConceptos()
        {
            // Returns the array instance held in FacturaVellaro, so a caller's changes to its
            // elements show up in later Cargar* calls.
            return FacturaVellaro.Conceptos;

        }

        public void CargarConceptos(ref Comprobante Comprobante)
        {
            // FacturaVellaro.Conceptos must not be null, or the foreach throws
            // NullReferenceException; an empty array leaves Comprobante.Conceptos null. Each item
            // is copied into a new ComprobanteConcepto, strings through
            // ModuloSeguridad.VerificarNulos and numbers as they are.
            ComprobanteConcepto[] Conceptos = null;
            int i = 0;

            foreach (ConceptoComplexType Concepto in FacturaVellaro.Conceptos)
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

            Comprobante.Conceptos = Conceptos;
        }

        public void CargarConceptosi(ref CFDi.Comprobante Comprobante)
        {
            // Same copy as CargarConceptos(ref Comprobante), but into CFDi.ComprobanteConcepto
            // items for the CFDi-qualified Comprobante.
            CFDi.ComprobanteConcepto[] Conceptos = null;
            int i = 0;

            foreach (ConceptoComplexType Concepto in FacturaVellaro.Conceptos)
            {
                if (Conceptos == null)
                {
                    Conceptos = new CFDi.ComprobanteConcepto[1];
                }
                else
                {
                    Array.Resize(ref Conceptos, Conceptos.Length + 1);
                }

                Conceptos[i] = new CFDi.ComprobanteConcepto();
                Conceptos[i].cantidad = Concepto.cantidad;
                Conceptos[i].unidad = ModuloSeguridad.VerificarNulos(Concepto.unidad);
                Conceptos[i].noIdentificacion = ModuloSeguridad.VerificarNulos(Concepto.noIdentificacion);
                Conceptos[i].descripcion = ModuloSeguridad.VerificarNulos(Concepto.descripcion);
                Conceptos[i].valorUnitario = Concepto.valorUnitario;
                Conceptos[i].importe = Concepto.importe;
                i++;
            }

            Comprobante.Conceptos = Conceptos;
        }

        //***********************************************************
        //Emisor
        public EmisorComplexType CargarEmisor()
        {
            // Only the issuer name is set, taken from RazonSocialGas.
            EmisorComplexType Emisor = new EmisorComplexType();

            Emisor.nombre = FacturaVellaro.RazonSocialGas;
            return Emisor;
        }
        //***********************************************************

        public void CargarEmisor(ref Comprobante Comprobante)
        {
            // Comprobante.Emisor must already exist, as CargarInfoBasica(ref Comprobante) creates
            // it; calling this first throws NullReferenceException.
            Comprobante.Emisor.nombre = ModuloSeguridad.VerificarNulos(FacturaVellaro.RazonSocialGas);
        }

        public void CargarEmisori(ref CFDi.Comprobante Comprobante)
        {
            // CargarInfoBasicai must have created Emisor on the CFDi Comprobante before this runs.
            Comprobante.Emisor.nombre = ModuloSeguridad.VerificarNulos(FacturaVellaro.RazonSocialGas);
        }

        public string CargarRFCEmisor()
        {
            // The procedure takes no parameters; only the first row's RFCEmisor is used, and it is
            // returned untrimmed.
            objCmd = new SqlCommand("FE_CargarRFCEmisor", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            SqlDataReader dr;
            try
            {
                // The connection is opened here only when closed, as in CargarFacturaVellaro, so
                // this method works whether or not that one ran before.
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                dr = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                // Failures here are logged and rethrown without setting Respuesta, unlike the
                // loading method.
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }


            if (dr.Read())
            {
                string RFCEmisor = dr["RFCEmisor"].ToString();
                dr.Close();
                dr = null;
                return RFCEmisor;

            }
            dr.Close();
            // With no row this fixed message comes back in place of an RFC, so callers can tell
            // the two cases apart only by this text.
            return "NO SE ENCONTRO RFC EMISOR";
        }



        //***********************************************************
    }
}
