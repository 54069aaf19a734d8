/*
 * Turns stored invoice data into either a signed XML voucher or a receipt string for a ticket
 * printer. GeneraCFD_2 fills a plain Comprobante or a CFDi.Comprobante, depending on Timbrado. It
 * then takes certificate and key data from the matching electronic series, builds and signs the
 * original chain, writes the XML, and reports through the shared Respuesta object and the
 * GeneraCFD_OK_CreandoXML or GeneraCFD_Error_CreandoXML calls. The two GeneraCFD_Ticket overloads
 * lay out a 45-column receipt line by line, using Centrar, Derecha and Izquierda to wrap, align
 * and hex-encode text between hex printer command strings. Both overloads hand the finished string
 * to the GeneraCFD_Ticket(int, string) overload.
 */
using System;
using System.Web;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
namespace x
{
    partial class ClasseVellaro
    {
        /// <summary>
        /// Returns the shared Respuesta field itself and never resets it at the start. On success
        /// NumError stays 0, Descripcion holds what CrearArchivoXML or CrearArchivoXMLi returned,
        /// and DescripcionBF holds the base file name. On failure NumError is set and Descripcion
        /// carries the message. Timbrado false takes the plain CFD path, true takes the CFDi path,
        /// and TipoTimbrado is only read on the CFDi path.
        /// </summary>
        protected ClasseVellaro.RespuestaFuncion GeneraCFD_2(int NumFactura,int NumSerie,int NumTransaccion,bool Timbrado,string TipoTimbrado, string TipoComprobante)
        {            
            try
            {
                FacturaVellaro = new ClasseVellaro.Factura();
                // Both objects are created up front because the sello check after the branch reads
                // both, even though only the one chosen by Timbrado gets filled.
                Comprobante Comprobante = new Comprobante();
                CFDi.Comprobante Comprobantei = new CFDi.Comprobante();
                
                // Filled by ref from the CargarCadenaOriginal call on the chosen path, then signed
                // and later passed to GeneraCFD_OK_CreandoXML.
                String Cadenaoriginal = "";
                String NombreArchivo = "";
                // Starts empty so that a null series on the comprobante leaves "" here, and the
                // file name then gets only the "S" prefix.
                String serie = "";
                String RFC;
                String RFCReceptor;
                String FolioArchivo;
                String NoCertificado;
            	SerieElectronica s;                
                String RefID = "";

                if (Timbrado == false)
                {
                    // Loads the invoice chosen by NumFactura and NumSerie into Comprobante and
                    // RefID by ref. Every later step reads from this object, so this call must
                    // come first.
                    CargarDatosFactura(NumFactura,NumSerie,ref Comprobante, ref RefID,false,TipoComprobante);
                    // ExpedidoEn is replaced only when all four of calle, colonia, municipio and
                    // estado are null. If any one of them is set, the loaded issued-in address is
                    // kept as it is, even when it is partial. A null ExpedidoEn throws here and
                    // ends up in the catch block.
                    if (Comprobante.Emisor.ExpedidoEn.calle == null && Comprobante.Emisor.ExpedidoEn.colonia == null && Comprobante.Emisor.ExpedidoEn.municipio == null && Comprobante.Emisor.ExpedidoEn.estado == null)
                    {
                        // A fresh t_Ubicacion drops anything else already on ExpedidoEn. Each
                        // field is copied from the fiscal address through VerificarNulos, while
                        // pais is set to a fixed value rather than copied.
                        Comprobante.Emisor.ExpedidoEn = new t_Ubicacion();
                        Comprobante.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.calle);
                        Comprobante.Emisor.ExpedidoEn.codigoPostal = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.codigoPostal);
                        Comprobante.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.colonia);
                        Comprobante.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.estado);
                        Comprobante.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.localidad);
                        Comprobante.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(Comprobante.Emisor.DomicilioFiscal.municipio);
                        Comprobante.Emisor.ExpedidoEn.pais = "MEXICO";
                    }        
                    s = new SerieElectronica();
                    if (Comprobante.serie != null) serie = Comprobante.serie;
                    // The folio must parse as an int, otherwise int.Parse throws and the catch
                    // reports the message. The folio and the trimmed series pick the
                    // SerieElectronica that supplies the approval data, certificate number,
                    // certificate path, key path and key password.
                    s = CargarSerieElectronica(int.Parse(Comprobante.folio), serie.Trim());
                    // Approval year and number are set only on this plain CFD path; the CFDi
                    // branch never copies them.
                    Comprobante.anoAprobacion = s.anoAprobacion.ToString().Trim();
                    Comprobante.noAprobacion = s.noAprobacion.ToString().Trim();
                    Comprobante.noCertificado = s.noCertificado.Trim();
                    NoCertificado = Comprobante.noCertificado;
                    // Certificate number and certificate contents are placed on the comprobante
                    // before CargarCadenaOriginalVellaro reads it to build the chain.
                    Comprobante.certificado = ModuloSeguridad.Certificado(s.RutaCertificado);                    
                    CargarCadenaOriginalVellaro(Comprobante, ref Cadenaoriginal);
                    // Signs the chain with the key at RutaKEY, using PassKEY and the comprobante
                    // date. A returned literal "NULL" is treated further down as a failure to open
                    // the key file.
                    Comprobante.sello = ModuloSeguridad.FirmarCadenaOriginal(Cadenaoriginal, s.RutaKEY, s.PassKEY, Comprobante.fecha);
                    RFC = Comprobante.Emisor.rfc.ToString().Trim();
                    // Zero-pads the folio to eight characters for the file name, e.g. "42" becomes
                    // "00000042".
                    FolioArchivo = Comprobante.folio.ToString().Trim().PadLeft(8, '0');
                    RFCReceptor = Comprobante.Receptor.rfc.ToString().Trim();
                }
                else
                {
                    // CFDi path: the same steps run on a CFDi.Comprobante, plus an error check
                    // after the chain is built.
                    CargarDatosFacturai(NumFactura,NumSerie,ref Comprobantei, ref RefID,false, TipoComprobante);
                    if (Comprobantei.Emisor.ExpedidoEn.calle == null && Comprobantei.Emisor.ExpedidoEn.colonia == null && Comprobantei.Emisor.ExpedidoEn.municipio == null && Comprobantei.Emisor.ExpedidoEn.estado == null)
                    {
                        Comprobantei.Emisor.ExpedidoEn = new CFDi.t_Ubicacion();
                        Comprobantei.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(Comprobantei.Emisor.DomicilioFiscal.calle);
                        Comprobantei.Emisor.ExpedidoEn.codigoPostal = ModuloSeguridad.VerificarNulos(Comprobantei.Emisor.DomicilioFiscal.codigoPostal);
                        Comprobantei.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(Comprobantei.Emisor.DomicilioFiscal.colonia);
                        Comprobantei.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(Comprobantei.Emisor.DomicilioFiscal.estado);
                        Comprobantei.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(Comprobantei.Emisor.DomicilioFiscal.localidad);
                        Comprobantei.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(Comprobantei.Emisor.DomicilioFiscal.municipio);
                        Comprobantei.Emisor.ExpedidoEn.pais = "MEXICO";
                    }        
                    s = new SerieElectronica();
                    if (Comprobantei.serie != null) serie = Comprobantei.serie;
                    s = CargarSerieElectronica(int.Parse(Comprobantei.folio), serie.Trim());
                    // Unlike the plain path, only the certificate number and certificate are taken
                    // from the series here.
                    Comprobantei.noCertificado = s.noCertificado.Trim();                    
                    NoCertificado = Comprobantei.noCertificado;
                    Comprobantei.certificado = ModuloSeguridad.Certificado(s.RutaCertificado);                    
                    // CargarCadenaOriginalCadisai reports failure through the shared Respuesta.
                    // NumError is therefore checked before signing, and on error the failure is
                    // logged and Respuesta returned without signing or writing any file.
                    CargarCadenaOriginalCadisai(Comprobantei, ref Cadenaoriginal);
                    if (Respuesta.NumError != 0)
                    {
                        GeneraCFD_Error_CreandoXML(NumTransaccion, Respuesta.Descripcion,NumFactura,NumSerie);
                        return Respuesta;
                    }
                    Comprobantei.sello = ModuloSeguridad.FirmarCadenaOriginal(Cadenaoriginal, s.RutaKEY, s.PassKEY, Comprobantei.fecha);
                    RFC = Comprobantei.Emisor.rfc.ToString().Trim();
                    FolioArchivo = Comprobantei.folio.ToString().Trim().PadLeft(8, '0');
                    RFCReceptor = Comprobantei.Receptor.rfc.ToString().Trim();
                }
                // Only the comprobante filled above received a sello; the other one's sello was
                // never assigned here. Checking both in one condition lets a single error path
                // serve both branches.
                if (Comprobante.sello == "NULL" || Comprobantei.sello == "NULL")
                {
                    Respuesta.NumError = 1;
                    Respuesta.Descripcion = "NO SE PUDO ABRIR EL ARCHIVO .KEY, REVISE LA BITACORA";

                    GeneraCFD_Error_CreandoXML(NumTransaccion, Respuesta.Descripcion,NumFactura,NumSerie);
                    return Respuesta;
                }

                // The "S" prefix is added only for the file name, after the series was used to
                // look up the SerieElectronica.
                serie = "S" + serie;

                // Example: emitter RFC "E", series "B", folio "42" and receptor RFC "R" give
                // "E_SB_00000042_R".
                NombreArchivo = RFC + "_" + serie + "_" + FolioArchivo + "_" + RFCReceptor;
                // Any ampersand in the RFCs becomes 'Y', so the file name carries no '&'.
                NombreArchivo = NombreArchivo.Replace('&', 'Y');
                string Archivo;
                DateTime FechaTimbrado;
    
                    if (Timbrado == false)
                    {
                        // Plain path: writes the XML under the built name plus ".xml". The date
                        // passed on as FechaTimbrado is the comprobante's own date on both paths.
                        Archivo = CrearArchivoXML(Comprobante, NombreArchivo + ".xml", false);
                        FechaTimbrado = Comprobante.fecha;
                    }
                    else
                    {
                        // CFDi path passes TipoTimbrado and two true flags on to CrearArchivoXMLi.
                        Archivo = CrearArchivoXMLi(Comprobantei, NombreArchivo + ".xml", TipoTimbrado, true, true);
                        FechaTimbrado = Comprobantei.fecha;
                    }
                    // Success is judged from the shared NumError after file creation, so errors
                    // that the XML writers record in Respuesta are caught here.
                    if (Respuesta.NumError == 0)
                    {
                        Respuesta.Descripcion = Archivo;
                        Respuesta.DescripcionBF = NombreArchivo;
                        // Logs the transaction as successful, together with the original chain,
                        // file name, certificate number and date used.
                        GeneraCFD_OK_CreandoXML(NumTransaccion, NumFactura, NumSerie, Cadenaoriginal, NombreArchivo, NoCertificado, FechaTimbrado);
                    }
                    else GeneraCFD_Error_CreandoXML(NumTransaccion, Respuesta.Descripcion,NumFactura,NumSerie);
                    return Respuesta;
            }
            catch (System.Exception e)
            {
                // Any exception in the steps above ends here: a bad folio, a null address part, or
                // a failure while loading, signing or writing. The message is copied into
                // Respuesta with NumError 1 and logged before returning.
                Respuesta.NumError = 1;
                Respuesta.Descripcion = e.Message;

                GeneraCFD_Error_CreandoXML(NumTransaccion, Respuesta.Descripcion,NumFactura,NumSerie);
                return Respuesta;
            }
        }

        /// <summary>
        /// Centres Cadena in a field of Tamaño columns and returns hex text from ConvertToHex. Text
        /// longer than Tamaño is cut into Tamaño-character chunks joined by the hex line break
        /// "0D0A". A null Cadena throws because Length is read first.
        /// </summary>
        protected string Centrar(string Cadena, int Tamaño)
        {
            string CadenaDevuelta;
            string retorno = "0D0A";
            int NuevaLongitud = Cadena.Length;

            // Example: 50 characters at width 45 give the first 45 characters, recursed with no
            // padding, then "0D0A", then the last 5 characters centred with 20 leading spaces. A
            // remainder that is still too long is split again by the same recursion.
            if (NuevaLongitud > Tamaño)
            {
                CadenaDevuelta = Cadena.Substring(0, Tamaño);
                NuevaLongitud = NuevaLongitud - Tamaño;
                return (Centrar(CadenaDevuelta, Tamaño) + retorno + Centrar(Cadena.Substring(Tamaño, NuevaLongitud), Tamaño));
            }
            else
            {
                //Calculamos el numero de espacios en blanco a la izquierda de la cadena:
                int cantidadEspacios = (Tamaño - NuevaLongitud) / 2;
                // Only left padding is added, so the centred line is shorter than Tamaño. Odd
                // slack rounds down: "FIRMA" (5) at width 45 gets 20 spaces, 25 characters in all.
                CadenaDevuelta = Cadena.PadLeft(cantidadEspacios + NuevaLongitud, ' ');
                // Every caller adds this hex text directly to hex command strings, so the whole
                // receipt stays in one encoding.
                return Configuracion.ConvertToHex(CadenaDevuelta);
            }

        }

        /// <summary>
        /// Right-aligns Cadena so each line is exactly Tamaño characters, e.g. "--------------"
        /// (14) at width 45 gets 31 leading spaces. Longer text wraps like Centrar, and the last
        /// chunk is right-aligned on its own line.
        /// </summary>
        protected string Derecha(string Cadena, int Tamaño)
        {
            string CadenaDevuelta;
            string retorno = "0D0A";
            int NuevaLongitud = Cadena.Length;

            if (NuevaLongitud > Tamaño)
            {
                CadenaDevuelta = Cadena.Substring(0, Tamaño);
                NuevaLongitud = NuevaLongitud - Tamaño;
                return (Derecha(CadenaDevuelta, Tamaño) + retorno + Derecha(Cadena.Substring(Tamaño, NuevaLongitud), Tamaño));
            }
            else
            {
                int cantidadEspacios = Tamaño - NuevaLongitud;
                CadenaDevuelta = Cadena.PadLeft(cantidadEspacios + NuevaLongitud, ' ');
                return Configuracion.ConvertToHex(CadenaDevuelta);
            }

        }

        /// <summary>
        /// Left-aligns without padding, so Tamaño only sets the wrap width. Each chunk is trimmed
        /// separately, so spaces that fall at a chunk boundary are dropped.
        /// </summary>
        protected string Izquierda(string Cadena, int Tamaño)
        {
            string CadenaDevuelta;
            string retorno = "0D0A";
            int NuevaLongitud = Cadena.Length;

            if (NuevaLongitud > Tamaño)
            {
                CadenaDevuelta = Cadena.Substring(0, Tamaño);
                NuevaLongitud = NuevaLongitud - Tamaño;
                return (Izquierda(CadenaDevuelta, Tamaño) + retorno + Izquierda(Cadena.Substring(Tamaño, NuevaLongitud), Tamaño));
            }
            else
            {
				// Trim also removes trailing spaces, so a label such as "No. Certificado: " is
				// printed without its final space. Izquierda("", n) returns empty hex, which
				// together with the following CR prints a blank line.
				CadenaDevuelta = Cadena.Trim();
				
                return Configuracion.ConvertToHex(CadenaDevuelta);
            }
        }

        /// <summary>
        /// Builds the receipt for a plain CFD and returns nothing. Every text piece goes through
        /// Centrar, Derecha or Izquierda, so the whole string is hex, mixed with the command
        /// constants and CR. Only the concept table is guarded by try/catch, so a null name or
        /// address part used elsewhere throws out of this method.
        /// </summary>
        public void GeneraCFD_Ticket(Comprobante Comprobante, int NumTransaccion)
        {
            Configuracion.CargarError("GeneraCFD_Ticket", "Info", "NumTransaccion:" + NumTransaccion.ToString() + " Empezando a generar Factura en Ticket", false);
            // Full-width lines wrap at 45 columns; the label/value pairs further down use smaller
            // widths that add up to 40.
            int Longitud = 45;

            // These command strings are already hex and are joined as they are. They must stay
            // outside the Centrar, Derecha and Izquierda calls, or they would be encoded a second
            // time.
            string NegritasON="1B45";
            string NegritasOFF = "1B46";
            string AmpliarON = "1B0E1B341B45";
            string AmpliarOFF = "1B141B35";
            string AvanzarLineas = "1B6431";
            string Enter = "0A";
            string LetraChica = "1B0E";
            string LetraGrande = "1B14";
            string Separador = "1B4D";
            string Separador1 = "1B3A";

            String ComprobanteEnTicket = "";    
            String CR = "0D0A";

            // The BD name gets 20 spaces on each side before centring. A 10-character name makes
            // 50 characters, so Centrar prints 45 of them and then a second line holding the last
            // 5 spaces, indented by 20.
            ComprobanteEnTicket = ComprobanteEnTicket + AmpliarON + Centrar("                    " + Configuracion.BD.ToUpper() + "                    ", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + AmpliarOFF + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraChica + Centrar(Comprobante.Emisor.nombre, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraGrande + NegritasON + Centrar("R.F.C. " + Comprobante.Emisor.rfc, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Emisor.DomicilioFiscal.calle, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("Col. " + Comprobante.Emisor.DomicilioFiscal.colonia, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Emisor.DomicilioFiscal.municipio.Trim() + " " + Comprobante.Emisor.DomicilioFiscal.estado.Trim(), Longitud)+ CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Emisor.DomicilioFiscal.pais + " CP " + Comprobante.Emisor.DomicilioFiscal.codigoPostal, Longitud) + CR;
            // Closes the bold started on the emitter RFC line, which also covers the address lines
            // in between.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraChica + Centrar("Factura: " + Comprobante.serie + Comprobante.folio.ToString(), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraGrande + Centrar("Fecha Emision:" + Comprobante.fecha.ToString("dd/MM/yyyy HH:mm"), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("DATOS DEL CLIENTE", Longitud)+ CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraChica + Centrar(Comprobante.Receptor.nombre, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraGrande + Centrar("R.F.C. " + Comprobante.Receptor.rfc, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Receptor.Domicilio.calle.Trim() + " Col. " + Comprobante.Receptor.Domicilio.colonia.Trim(), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Receptor.Domicilio.municipio.Trim() + " " + Comprobante.Receptor.Domicilio.estado.Trim(), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Receptor.Domicilio.pais + " CP " + Comprobante.Receptor.Domicilio.codigoPostal, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("---------------------------------------------", Longitud) + CR;
            // The header row is exactly 45 characters, so it never wraps and its inner spacing
            // lines up with the concept columns below.
            ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("CLAVE  PRODUCTO   CANTIDAD   PRECIO     MONTO", Longitud) + CR;




            // Any exception in the table, such as a null Conceptos array, ends the table silently.
            // Lines already added are kept and the rest of the receipt is still built.
            try
            {
                for (int NumConcepto = 0; NumConcepto <= Comprobante.Conceptos.Length - 1; NumConcepto++)
                {
                    // Column widths are 5+2+10+2+6+3+7+2+8 = 45. PadLeft and PadRight never
                    // truncate, so a description longer than 10 characters pushes the line past 45
                    // and Derecha wraps it. A null code or description is printed as blanks.
                    ComprobanteEnTicket = ComprobanteEnTicket + Derecha((Comprobante.Conceptos[NumConcepto].noIdentificacion ?? "").PadLeft(5, ' ') + "  " + (Comprobante.Conceptos[NumConcepto].descripcion ?? "").PadRight(10, ' ') + "  " + Comprobante.Conceptos[NumConcepto].cantidad.ToString().PadLeft(6, ' ') + "   " + Comprobante.Conceptos[NumConcepto].valorUnitario.ToString().PadLeft(7, ' ') + "  " + Comprobante.Conceptos[NumConcepto].importe.ToString().PadLeft(8, ' '), Longitud) + CR;
                }
            }
            catch { }
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("--------------", Longitud) + CR;
            // Each label plus a 13-wide amount is right-aligned, e.g. "SUBTOTAL:" plus 13
            // characters is 22 characters and gets 23 leading spaces.
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("SUBTOTAL:" + Comprobante.subTotal.ToString().PadLeft(13, ' '), Longitud)+ CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("TOTAL IVA:" + Comprobante.Impuestos.totalImpuestosTrasladados.ToString().PadLeft(13, ' '), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("TOTAL:" + Comprobante.total.ToString().PadLeft(13, ' '), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;

          
            Cantidad_a_Letra.CantidadLetra c = new Cantidad_a_Letra.CantidadLetra();
            // The total in words, in the comprobante's currency, is wrapped at 45 columns between
            // asterisks, and each wrapped piece is trimmed.
            ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("*" + c.ConvertirCadena(Comprobante.total.ToString(), Comprobante.Moneda) + "*", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;


            string CadenaOriginal = ""; 
            // Rebuilds the chain from the comprobante with the same CargarCadenaOriginalVellaro
            // that GeneraCFD_2 uses before signing.
            CargarCadenaOriginalVellaro(Comprobante, ref CadenaOriginal);
            
                        
            ComprobanteEnTicket = ComprobanteEnTicket + "" + Separador + NegritasON + Izquierda("Cadena Original:", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + Izquierda(CadenaOriginal, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Sello Digital:", Longitud) + CR;
            // The seal is printed in 45-character pieces, one per line.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + Izquierda(Comprobante.sello, Longitud) + CR;

            // Each label width equals the label's length, so the label fits on one line while the
            // value wraps every 23 characters. The label/value pairs total 40 columns, e.g. 17+23
            // here, 19+21 and 16+24 below.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("No. Certificado: ", 17) + NegritasOFF + Izquierda(Comprobante.noCertificado, 23) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Año de Aprobacion: ", 19) + NegritasOFF + Izquierda(Comprobante.anoAprobacion, 21) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("No. de Aprobacion: ", 19) + NegritasOFF + Izquierda(Comprobante.noAprobacion, 21) + CR;

            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Metodo de Pago: ", 16) + NegritasOFF + Izquierda(Comprobante.metodoDePago, 24) + CR;
            // Normalises a null account to "" on the caller's own comprobante so the Trim check
            // below cannot throw.
            if (Comprobante.NumCtaPago == null) Comprobante.NumCtaPago = "";
            if (Comprobante.NumCtaPago.Trim() != "")
            {
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Num Cuenta Pago: ", 17) + NegritasOFF + Izquierda(Comprobante.NumCtaPago, 4) + CR;
            }
            else
            {
                // With no account, any method other than "EFECTIVO" (case and spaces ignored)
                // prints "NO IDENTIFICADO", while cash prints no account line. A null metodoDePago
                // throws here.
                if (Comprobante.metodoDePago.ToString().ToUpper().Trim() != "EFECTIVO")
                {
                    ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Num Cuenta Pago: ", 17) + NegritasOFF + Izquierda("NO IDENTIFICADO", 15) + CR;
                }
            }
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.formaDePago, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("POR NUESTRO FUTURO,", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("!!!CUIDA EL AGUA!!!", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Centrar("ESTE DOCUMENTO ES UNA REPRESENTACION", Longitud)+ CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("IMPRESA DE UN CFD", Longitud) + NegritasOFF + CR;
            // SitioDescarga is split on spaces and each word is centred on its own line; a word
            // longer than 45 characters wraps.
            if (Configuracion.SitioDescarga.Trim() != "")
            {
                ComprobanteEnTicket = ComprobanteEnTicket + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Centrar("Descargue esta Factura en el Sitio", Longitud) + NegritasOFF + CR;
                string[] Direccion = Configuracion.SitioDescarga.Split(' ');
                for (int NumDireccion = 0; NumDireccion< Direccion.Length; NumDireccion++)
                {
                    ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Direccion[NumDireccion], Longitud) + NegritasOFF + CR;
                }
            }
            ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("", Longitud)+ CR;
            // The promissory-note block is added only when PagareEnTicket, trimmed, equals "1".
            if (Configuracion.PagareEnTicket.Trim() == "1")
            {
                // These fixed lines are spaced out to 45 characters so each one fills exactly one
                // line; Izquierda trims only the ends, so the inner spaces stay.
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("Por    este    pagaré   prometo(emos)   pagar", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("incondicionalmente    a    la    orden     de", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda(Comprobante.Emisor.nombre.Trim(), Longitud) + NegritasOFF + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("al    vencimiento    arriba    indicado,   en", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda(Comprobante.Emisor.DomicilioFiscal.municipio.Trim() + ", " + Comprobante.Emisor.DomicilioFiscal.estado.Trim() + ", o en el domicilio", Longitud) + NegritasOFF + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("de  los  deudores a elección de la acreedora.", Longitud) + CR;
                // The total is placed inside the sentence, and a long total pushes the line past
                // 45 so that it wraps.
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("La cantidad de $" + Comprobante.total.ToString().Trim() + ". La falta de pago de", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("este  documento a su vencimiento dara derecho", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("a:" + Comprobante.Emisor.nombre.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("a cobrar el _ mensual de intereses moratorios", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("hasta su total liquidación.", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Nombre: " + Comprobante.Receptor.nombre.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("Domicilio: " + Comprobante.Receptor.Domicilio.calle.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda(Comprobante.Receptor.Domicilio.colonia.Trim() + " C.P. " + Comprobante.Receptor.Domicilio.codigoPostal.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda(Comprobante.Receptor.Domicilio.municipio.Trim() + ", " + Comprobante.Receptor.Domicilio.estado, Longitud) + NegritasOFF + CR;
                // Two line breaks leave space above the signature rule.
                ComprobanteEnTicket = ComprobanteEnTicket + CR + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Centrar("___________________________________", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Centrar("FIRMA", Longitud) + CR;
            }
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("GRACIAS POR SU PREFERENCIA", Longitud) + CR;

            // Four blank lines, then the AvanzarLineas command, end the receipt.
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;

            ComprobanteEnTicket = ComprobanteEnTicket + AvanzarLineas;
            // Hands the transaction number and the finished hex string to the
            // GeneraCFD_Ticket(int, string) overload.
            GeneraCFD_Ticket(NumTransaccion, ComprobanteEnTicket);

        }

        /// <summary>
        /// CFDi version of the receipt with the same layout helpers and widths. It adds the UUID
        /// and stamp data read from the TimbreFiscalDigital and leaves out the approval year and
        /// number. It splits SitioDescarga on backslashes instead of spaces and uses a different
        /// footer.
        /// </summary>
        public void GeneraCFD_Ticket(CFDi.Comprobante Comprobante, int NumTransaccion)
        {
            Configuracion.CargarError("GeneraCFD_Ticket", "Info", "NumTransaccion:" + NumTransaccion.ToString() + " Empezando a generar Factura en Ticket", false);
            int Longitud = 45;

            string NegritasON = "1B45";
            string NegritasOFF = "1B46";
            string AmpliarON = "1B0E1B341B45";
            string AmpliarOFF = "1B141B35";
            string AvanzarLineas = "1B6431";
            string Enter = "0A";
            string LetraChica = "1B0E";
            string LetraGrande = "1B14";
            string Separador = "1B4D";
            string Separador1 = "1B3A";

            String ComprobanteEnTicket = "";
            String CR = "0D0A";

            CFDi.TimbreFiscalDigital timbre = new CFDi.TimbreFiscalDigital();
            // Fills timbre by ref from the comprobante. This must run before the layout, because
            // the UUID, certificate numbers, date and seals are read from timbre throughout.
            ObtenerTimbreComprobante(Comprobante, ref timbre);

            string CadenaOriginal = "";
            // On this receipt the printed chain is built from the stamp complement in timbre, not
            // from the comprobante itself as in the plain overload.
            CargarCadenaOriginalTFD(timbre, ref CadenaOriginal);

            ComprobanteEnTicket = ComprobanteEnTicket + AmpliarON + Centrar("                    " + Configuracion.BD.ToUpper() + "                    ", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + AmpliarOFF + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraChica + Centrar(Comprobante.Emisor.nombre, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraGrande + NegritasON + Centrar("R.F.C. " + Comprobante.Emisor.rfc, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Emisor.DomicilioFiscal.calle, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("Col. " + Comprobante.Emisor.DomicilioFiscal.colonia, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Emisor.DomicilioFiscal.municipio.Trim() + " " + Comprobante.Emisor.DomicilioFiscal.estado.Trim(), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Emisor.DomicilioFiscal.pais + " CP " + Comprobante.Emisor.DomicilioFiscal.codigoPostal, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraChica + Centrar("Factura: " + Comprobante.serie + Comprobante.folio.ToString(), Longitud) + CR;
            // The UUID line is centred at 45 columns and wraps when the label and UUID together
            // are longer than that.
            ComprobanteEnTicket = ComprobanteEnTicket + LetraChica + Centrar("UUID: " + timbre.UUID, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraGrande + Centrar("Fecha Emision:" + Comprobante.fecha.ToString("dd/MM/yyyy HH:mm"), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("DATOS DEL CLIENTE", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraChica + Centrar(Comprobante.Receptor.nombre, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + LetraGrande + Centrar("R.F.C. " + Comprobante.Receptor.rfc, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Receptor.Domicilio.calle.Trim() + " Col. " + Comprobante.Receptor.Domicilio.colonia.Trim(), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Receptor.Domicilio.municipio.Trim() + " " + Comprobante.Receptor.Domicilio.estado.Trim(), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.Receptor.Domicilio.pais + " CP " + Comprobante.Receptor.Domicilio.codigoPostal, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("---------------------------------------------", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("CLAVE  PRODUCTO   CANTIDAD   PRECIO     MONTO", Longitud) + CR;




            try
            {
                for (int NumConcepto = 0; NumConcepto <= Comprobante.Conceptos.Length - 1; NumConcepto++)
                {
                    ComprobanteEnTicket = ComprobanteEnTicket + Derecha((Comprobante.Conceptos[NumConcepto].noIdentificacion ?? "").PadLeft(5, ' ') + "  " + (Comprobante.Conceptos[NumConcepto].descripcion ?? "").PadRight(10, ' ') + "  " + Comprobante.Conceptos[NumConcepto].cantidad.ToString().PadLeft(6, ' ') + "   " + Comprobante.Conceptos[NumConcepto].valorUnitario.ToString().PadLeft(7, ' ') + "  " + Comprobante.Conceptos[NumConcepto].importe.ToString().PadLeft(8, ' '), Longitud) + CR;
                }
            }
            catch { }
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("--------------", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("SUBTOTAL:" + Comprobante.subTotal.ToString().PadLeft(13, ' '), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("TOTAL IVA:" + Comprobante.Impuestos.totalImpuestosTrasladados.ToString().PadLeft(13, ' '), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Derecha("TOTAL:" + Comprobante.total.ToString().PadLeft(13, ' '), Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;


            Cantidad_a_Letra.CantidadLetra c = new Cantidad_a_Letra.CantidadLetra();
            ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("*" + c.ConvertirCadena(Comprobante.total.ToString(), Comprobante.Moneda) + "*", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;

            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Centrar("Datos del Timbrado", Longitud) + CR;

            // The 21-column label is exactly the length of "No. Certificado SAT: ", and the SAT
            // certificate number wraps every 23 characters.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("No. Certificado SAT: ", 21) + NegritasOFF + Izquierda(timbre.noCertificadoSAT, 23) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("No. Certificado: ", 17) + NegritasOFF + Izquierda(Comprobante.noCertificado, 23) + CR;
            // The short date follows the current culture, while the time is zero-padded by hand to
            // HH:mm:ss. With a 10-character short date the text is 19 characters, so the last 3
            // wrap onto the next line at width 16.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Fecha Timbrado: ", 16) + NegritasOFF + Izquierda(timbre.FechaTimbrado.ToShortDateString() + " " + timbre.FechaTimbrado.Hour.ToString().PadLeft(2, '0') + ":" + timbre.FechaTimbrado.Minute.ToString().PadLeft(2, '0') + ":" + timbre.FechaTimbrado.Second.ToString().PadLeft(2, '0'), 16) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + "" + Separador + NegritasON + Izquierda("Sello Digital Emisor:", Longitud) + CR;
            // Prints the emitter seal as stored in the stamp, wrapped at 45.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + Izquierda(timbre.selloCFD, Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + "" + Separador + NegritasON + Izquierda("Sello Digital del Proveedor:", Longitud) + CR;
            // Prints the stamp's own seal from selloSAT under the provider label.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + Izquierda(timbre.selloSAT, Longitud) + CR;

            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Cadena Original del Complemento de", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("certificacion digital:", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + Izquierda(CadenaOriginal, Longitud) + CR;

            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Sello Digital:", Longitud) + CR;
            // The comprobante's own sello is printed as well, after the seal values taken from the
            // stamp.
            ComprobanteEnTicket = ComprobanteEnTicket + NegritasOFF + Izquierda(Comprobante.sello, Longitud) + CR;

            ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Metodo de Pago: ", 16) + NegritasOFF + Izquierda(Comprobante.metodoDePago, 24) + CR;
            if (Comprobante.NumCtaPago == null) Comprobante.NumCtaPago = "";
            if (Comprobante.NumCtaPago.Trim() != "")
            {
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Num Cuenta Pago: ", 17) + NegritasOFF + Izquierda(Comprobante.NumCtaPago, 4) + CR;
            }
            else
            {
                // Same account rule as the plain receipt: without an account, only a non-cash
                // method prints "NO IDENTIFICADO".
                if (Comprobante.metodoDePago.ToString().ToUpper().Trim() != "EFECTIVO")
                {
                    ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Num Cuenta Pago: ", 17) + NegritasOFF + Izquierda("NO IDENTIFICADO", 15) + CR;
                }
            }
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Comprobante.formaDePago, Longitud) + CR;
            if (Configuracion.SitioDescarga.Trim() != "")
            {
                ComprobanteEnTicket = ComprobanteEnTicket + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Centrar("Descargue su Factura en el Sitio", Longitud) + NegritasOFF + CR;
                // Here the download address is split on backslashes, so each backslash-separated
                // piece gets its own centred line.
                string[] Direccion = Configuracion.SitioDescarga.Split('\\');
                for (int NumDireccion = 0; NumDireccion < Direccion.Length; NumDireccion++)
                {
                    ComprobanteEnTicket = ComprobanteEnTicket + Centrar(Direccion[NumDireccion], Longitud) + NegritasOFF + CR;
                }
            }
            ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("ESTA NO ES UNA REPRESENTACION", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("IMPRESA DE UN CFDi", Longitud) + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("", Longitud) + CR;
            // The promissory-note block matches the plain receipt and is added only when
            // PagareEnTicket is "1".
            if (Configuracion.PagareEnTicket.Trim() == "1")
            {
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("Por    este    pagaré   prometo(emos)   pagar", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("incondicionalmente    a    la    orden     de", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda(Comprobante.Emisor.nombre.Trim(), Longitud) + NegritasOFF + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("al    vencimiento    arriba    indicado,   en", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda(Comprobante.Emisor.DomicilioFiscal.municipio.Trim() + ", " + Comprobante.Emisor.DomicilioFiscal.estado.Trim() + ", o en el domicilio", Longitud) + NegritasOFF + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("de  los  deudores a elección de la acreedora.", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("La cantidad de $" + Comprobante.total.ToString().Trim() + ". La falta de pago de", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("este  documento a su vencimiento dara derecho", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("a:" + Comprobante.Emisor.nombre.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("a cobrar el _ mensual de intereses moratorios", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("hasta su total liquidación.", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + NegritasON + Izquierda("Nombre: " + Comprobante.Receptor.nombre.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda("Domicilio: " + Comprobante.Receptor.Domicilio.calle.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda(Comprobante.Receptor.Domicilio.colonia.Trim() + " C.P. " + Comprobante.Receptor.Domicilio.codigoPostal.Trim(), Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Izquierda(Comprobante.Receptor.Domicilio.municipio.Trim() + ", " + Comprobante.Receptor.Domicilio.estado, Longitud) + NegritasOFF + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + CR + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Centrar("___________________________________", Longitud) + CR;
                ComprobanteEnTicket = ComprobanteEnTicket + Centrar("FIRMA", Longitud) + CR;
            }
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + Centrar("GRACIAS POR SU PREFERENCIA", Longitud) + CR;

            // Four blank lines, then the AvanzarLineas command, end the receipt as in the plain
            // overload.
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;
            ComprobanteEnTicket = ComprobanteEnTicket + CR;

            ComprobanteEnTicket = ComprobanteEnTicket + AvanzarLineas;
            // Passes the finished hex receipt to the same (int, string) overload the plain version
            // uses.
            GeneraCFD_Ticket(NumTransaccion, ComprobanteEnTicket);

        }
        
    }
}
