/*
 * Turns an invoice Comprobante into signed XML, sends it to a stamping web service chosen by a
 * short code, and saves the returned stamp in the database through a stored procedure.
 * TimbrarVELLARO drives the main path. It loads the series' certificate, key and service settings,
 * builds and signs the original chain, and writes the XML file. It then calls the selected service
 * and maps that service's reply into one TimbreFiscalDigital, which AsignarTimbrado saves. The
 * other methods read a stamp back out of XML, attach it as a complement, create the PDF, verify
 * the invoice and validate XML against a schema. Results pass through the shared Respuesta object,
 * where a NumError of 0 means success, and several steps exchange data through fixed files under
 * C:\temp\.
 */
namespace x
{
    using CFDi;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Net.Security;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    public partial class ClasseVellaro
    {
        /// <summary>
        /// Builds the original chain and writes the invoice XML under a name made of the issuer
        /// RFC, series, padded folio and receiver RFC. It reports the outcome through
        /// GeneraCFD_OK_CreandoXML or GeneraCFD_Error_CreandoXML. Success leaves NumError 0, the
        /// written file name in Descripcion and the name without extension in DescripcionBF. Any
        /// exception sets NumError 1 with its message instead.
        /// </summary>
        protected RespuestaFuncion GeneraCFD_2(Comprobante Comprobante, int NumFactura, int NumSerie, int NumTransaccion)
        {
            try
            {
                string cadenaOriginal = "";
                // CargarCadenaOriginalVellaro fills the chain through the ref argument; the chain
                // is only used later, when it is passed to GeneraCFD_OK_CreandoXML.
                this.CargarCadenaOriginalVellaro(Comprobante, ref cadenaOriginal);
                string descripcionBF = "";
                string rfcEmisor = Comprobante.Emisor.rfc.ToString().Trim();
                string serieTexto;
                // A missing series still yields the prefix "S", so the name always has four
                // underscore-separated parts: series "A" gives "SA", and no series gives just "S".
                if (Comprobante.serie != null)
                {
                    serieTexto = "S" + Comprobante.serie.ToString().Trim();
                }
                else
                {
                    serieTexto = "S";
                }
                // The folio is left-padded with zeros to 8 characters, e.g. "123" becomes
                // "00000123"; a folio already longer than 8 characters is kept whole, because
                // PadLeft never truncates.
                string folioTexto = Comprobante.folio.ToString().Trim().PadLeft(8, '0');
                string rfcReceptor = Comprobante.Receptor.rfc.ToString().Trim();
                // Example: issuer "EMI", series "A", folio "123" and receiver "REC" give
                // "EMI_SA_00000123_REC.xml", and DescripcionBF gets the same text without ".xml".
                string nombreArchivo = rfcEmisor + "_" + serieTexto + "_" + folioTexto + "_" + rfcReceptor + ".xml";
                descripcionBF = rfcEmisor + "_" + serieTexto + "_" + folioTexto + "_" + rfcReceptor;
                // The name returned by CrearArchivoXML replaces the one built above, and it is
                // this returned value that Descripcion reports to the caller.
                nombreArchivo = this.CrearArchivoXML(Comprobante, nombreArchivo, true);
                this.Respuesta.NumError = 0;
                this.Respuesta.Descripcion = nombreArchivo;
                this.Respuesta.DescripcionBF = descripcionBF;
                // Runs only after the file has been written; if this call or anything earlier
                // throws, the catch reports a creation error through GeneraCFD_Error_CreandoXML
                // instead.
                this.GeneraCFD_OK_CreandoXML(NumTransaccion, NumFactura, NumSerie, cadenaOriginal, descripcionBF, Comprobante.noCertificado, Comprobante.fecha);
                return this.Respuesta;
            }
            catch (Exception exception)
            {
                this.Respuesta.NumError = 1;
                this.Respuesta.Descripcion = exception.Message;
                this.GeneraCFD_Error_CreandoXML(NumTransaccion, this.Respuesta.Descripcion, NumFactura, NumSerie);
                return this.Respuesta;
            }
        }

        /// <summary>
        /// Signs the invoice and stamps it with the service selected by TipoTimbrado ("TF", "SF",
        /// "PR" or "FK"), then saves the stamp through AsignarTimbrado. The folio must parse as an
        /// int, because it identifies the electronic series configuration together with the series
        /// text. Each branch fills timbre and reports failure through Respuesta, and the save runs
        /// only while Respuesta.NumError is 0. RefID is sent only in the "TF" request. On success
        /// the method returns AsignarTimbrado's result; otherwise it returns Respuesta.
        /// </summary>
        protected RespuestaFuncion TimbrarVELLARO(CFDi.Comprobante Comprobante, string RefID, string TipoTimbrado)
        {
            int numeroFactura;
            SerieElectronica serieElectronica;
            string serie;
            TimbreFiscalDigital timbre;
            try
            {
                numeroFactura = 0;
                serie = "";
                // A non-numeric folio throws here, and the outer catch returns NumError 1 with the
                // parse message.
                numeroFactura = int.Parse(Comprobante.folio);
                if (Comprobante.serie != null)
                {
                    serie = Comprobante.serie;
                }
                serieElectronica = new SerieElectronica();
                // Loads the certificate and key paths, key password, service URL and credentials
                // for this folio and trimmed series; every branch below takes its URL and login
                // from this object.
                serieElectronica = this.CargarSerieElectronica(numeroFactura, serie.Trim());
                // The certificate number and content are placed on the Comprobante before
                // CargarCadenaOriginalCadisai receives it.
                Comprobante.noCertificado = serieElectronica.noCertificado.Trim();
                Comprobante.certificado = ModuloSeguridad.Certificado(serieElectronica.RutaCertificado);
                string cadenaOriginalCadisai = "";
                this.CargarCadenaOriginalCadisai(Comprobante, ref cadenaOriginalCadisai);
                // CargarCadenaOriginalCadisai reports failure through this.Respuesta rather than
                // by throwing, so NumError is checked right after it; on error the message is
                // logged and nothing is signed or sent.
                if (this.Respuesta.NumError != 0)
                {
                    Configuracion.CargarError("TimbrarVELLARO", "Error", this.Respuesta.Descripcion, false);
                    return this.Respuesta;
                }
                // The seal is computed from the chain using the series' key file, its password and
                // the invoice date. It is stored on the Comprobante before the XML is written, so
                // the file sent out carries it.
                Comprobante.sello = ModuloSeguridad.FirmarCadenaOriginal(cadenaOriginalCadisai, serieElectronica.RutaKEY, serieElectronica.PassKEY, Comprobante.fecha);
                string nombreArchivoXML = this.GenerarNombreArchivo(numeroFactura, serie, Comprobante.Emisor.rfc, Comprobante.Receptor.rfc) + ".xml";
                timbre = new TimbreFiscalDigital();
                // CrearArchivoXMLi writes the signed invoice and returns the path that each branch
                // reads back, as bytes or as text, for its request.
                string nombreArchivoTimbrado = this.CrearArchivoXMLi(Comprobante, nombreArchivoXML, TipoTimbrado, false, false);
                // A null or unlisted code runs no branch. timbre then stays the empty object
                // created above, and the check at the end still decides whether it is saved.
                if (TipoTimbrado != null)
                {
                    switch (TipoTimbrado)
                    {
                        case "TF":
                            #region TF

                            // The "TF" request carries the file bytes, the whole Comprobante
                            // object, both RFCs, the series and RefID.
                            CFDi.TimbradoCFDI timbradoWS = new CFDi.TimbradoCFDI();
                            TimbreFiscalDigital timbreFiscalDigital = new TimbreFiscalDigital();
                            RequestTimbradoCFDType requestTimbradoCFD = new RequestTimbradoCFDType();

                            requestTimbradoCFD.Comprobante = new CFDi.Comprobante();
                            requestTimbradoCFD.Documento = new DocumentoType();
                            MemoryStream ms = FileToMemory(nombreArchivoTimbrado);
                            requestTimbradoCFD.Documento.Archivo = ms.ToArray();
                            requestTimbradoCFD.Comprobante = Comprobante;
                            requestTimbradoCFD.InfoBasica = new InfoBasicaType();
                            requestTimbradoCFD.InfoBasica.RfcEmisor = Comprobante.Emisor.rfc;
                            requestTimbradoCFD.InfoBasica.RfcReceptor = Comprobante.Receptor.rfc;
                            requestTimbradoCFD.InfoBasica.Serie = Comprobante.serie;
                            requestTimbradoCFD.RefID = RefID;
                            timbradoWS.Url = serieElectronica.urlWS;
                            // A client certificate from the application configuration is attached
                            // to the service call; a wrong path or password throws here and ends
                            // in the outer catch.
                            X509Certificate miCertificado = new X509Certificate(Configuracion.RutaCertificado, Configuracion.PassCertificado);
                            timbradoWS.ClientCertificates.Add(miCertificado);

                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Empezando a consumir WS, TF", false);
                            // A failed call is recorded in Respuesta but the method does not
                            // return. Execution continues, timbre becomes the empty object, and
                            // the NumError check at the end keeps that object from being saved.
                            try
                            {
                                timbreFiscalDigital = timbradoWS.timbradoCFD(requestTimbradoCFD);
                            }
                            catch (Exception ex)
                            {
                                Respuesta.NumError = 1;
                                Respuesta.Descripcion = ex.Message;
                                Configuracion.CargarError("TimbrandoCFD", "Error", ex.Message, false);
                            }
                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Terminando de consumir WS, TF", false);
                            timbre = timbreFiscalDigital;
                            #endregion
                            break;

                        case "SF":
                            #region SF_TIMBRADO
                            // "SF" sends the file bytes with the series user and key; the two
                            // boolean arguments are fixed values.
                            Timbrado timbrado = new Timbrado();
                            timbrado.Url = serieElectronica.urlWS;
                            MemoryStream xmlAnexo = this.FileToMemory(nombreArchivoTimbrado);
                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Empezando a consumir WS, SF", false);
                            try
                            {
                                byte[] archivoSF = xmlAnexo.ToArray();
                                CFDICertificacion objCertificacion = timbrado.timbrar(serieElectronica.Usuario, serieElectronica.Clave, archivoSF, false, true);
                                CFDIResultadoCertificacion[] resultSF = objCertificacion.resultados;
                                // Two status levels are checked: the call's own status and the
                                // status of the first result. Anything other than 200 at either
                                // level returns that level's message with NumError 1.
                                if (objCertificacion.status != 200)
                                {
                                    Configuracion.CargarError("TimbrandoCFD", "ERROR", objCertificacion.mensaje, false);
                                    this.Respuesta.NumError = 1;
                                    this.Respuesta.Descripcion = objCertificacion.mensaje;
                                    return this.Respuesta;
                                }
                                // Only resultSF[0] is read; a reply whose results array is empty
                                // or null throws here, and the catch below reports it.
                                if (resultSF[0].status != 200)
                                {
                                    Configuracion.CargarError("TimbrandoCFD", "ERROR", resultSF[0].mensaje, false);
                                    this.Respuesta.NumError = 1;
                                    this.Respuesta.Descripcion = resultSF[0].mensaje;
                                    return this.Respuesta;
                                }
                                // A stamp that can't be read from the stamped XML is an error, and
                                // nothing is saved.
                                this.Respuesta = this.CargarTimbradoSF(resultSF[0].cfdiTimbrado, ref timbre);
                            }
                            catch (Exception exception)
                            {
                                Configuracion.CargarError("TimbrandoCFD", "ERROR", exception.Message, false);
                                this.Respuesta.NumError = 1;
                                this.Respuesta.Descripcion = exception.Message;
                            }
                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Terminando de consumir WS, SF", false);
                            #endregion
                            break;

                        case "PR":
                            #region PR_TIMBRADO
                            // "PR" sends the XML as text together with the contract, user and key,
                            // and gets back an XML string that is parsed by hand below.
                            TimbradoService timbradoWS_PR = new TimbradoService();
                            timbradoWS_PR.Url = serieElectronica.urlWS;
                            StreamReader streamPR = new StreamReader(nombreArchivoTimbrado);
                            string XMLAnexoPR = streamPR.ReadToEnd();
                            streamPR.Close();
                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Empezando a consumir WS, PR", false);
                            try
                            {
                                string resultadoPR = timbradoWS_PR.timbrado(serieElectronica.Contrato, serieElectronica.Usuario, serieElectronica.Clave, XMLAnexoPR);
                                XmlDocument xmlresultadoPR = new XmlDocument();
                                // With no resolver set, external references in the reply, such as
                                // a DTD, are not fetched while the string is loaded.
                                xmlresultadoPR.XmlResolver = null;
                                xmlresultadoPR.LoadXml(resultadoPR);
                                // ChildNodes[1] is taken as the result element. That holds when
                                // one node, such as an XML declaration, comes before the root
                                // element.
                                XmlNode xmlTimbrado = xmlresultadoPR.ChildNodes[1];
                                RespuestaPR respuestaPR = new RespuestaPR();
                                foreach (XmlNode nodo in xmlTimbrado)
                                {
                                    // Names are trimmed and upper-cased, so "fechaTimbrado" and
                                    // "FECHATIMBRADO" both match; unlisted element names fall
                                    // through with no effect.
                                    switch (nodo.Name.Trim().ToUpper())
                                    {
                                        case "ID":
                                            // Each field reads the element's first child. An empty
                                            // element has no child, and the resulting exception is
                                            // swallowed, so that field keeps whatever RespuestaPR
                                            // holds and the loop goes on.
                                            try
                                            {
                                                respuestaPR.id = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "TIMBRADOOK":
                                            try
                                            {
                                                // bool.Parse accepts "true" or "false" in any letter
                                                // case. Any other text leaves timbradoOk as
                                                // RespuestaPR holds it, and the success check after
                                                // the loop reads that value.
                                                respuestaPR.timbradoOk = bool.Parse(nodo.ChildNodes[0].Value.ToString());
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "CONTRATO":
                                            try
                                            {
                                                respuestaPR.contrato = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "CODIGO":
                                            try
                                            {
                                                respuestaPR.codigo = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "INCIDENCIAS":
                                            // Incidence details are skipped; only codigo and
                                            // mensaje ever reach the error text.
                                            break;
                                        case "MENSAJE":
                                            try
                                            {
                                                respuestaPR.mensaje = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "VERSION":
                                            try
                                            {
                                                respuestaPR.version = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "UUID":
                                            try
                                            {
                                                respuestaPR.uuid = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "FECHATIMBRADO":
                                            try
                                            {
                                                // DateTime.Parse follows the current culture; a date
                                                // it cannot read leaves FechaTimbrado as RespuestaPR
                                                // holds it rather than failing the call.
                                                respuestaPR.FechaTimbrado = DateTime.Parse(nodo.ChildNodes[0].Value.ToString());
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "SELLOCFD":
                                            try
                                            {
                                                respuestaPR.selloCFD = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "NOCERTIFICADOSAT":
                                            try
                                            {
                                                respuestaPR.noCertificadoSAT = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "SELLOSAT":
                                            try
                                            {
                                                respuestaPR.selloSAT = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "XMLBASE64":
                                            try
                                            {
                                                respuestaPR.xmlBase64 = ModuloSeguridad.VerificarNulos(nodo.ChildNodes[0].Value);
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                    }
                                }
                                // Success needs both a true timbradoOk and a trimmed code of "0".
                                // A false flag reports "CODIGO:" plus the code and message. A
                                // nonzero code puts only the trimmed code in Descripcion, though
                                // the log line also keeps the message.
                                if (!respuestaPR.timbradoOk)
                                {
                                    Configuracion.CargarError("TimbrandoCFD", "ERROR", "CODIGO:" + respuestaPR.codigo + " " + respuestaPR.mensaje.Trim(), false);
                                    this.Respuesta.NumError = 1;
                                    this.Respuesta.Descripcion = "CODIGO:" + respuestaPR.codigo + " " + respuestaPR.mensaje.Trim();
                                    return this.Respuesta;
                                }
                                if (respuestaPR.codigo.Trim() != "0")
                                {
                                    Configuracion.CargarError("TimbrandoCFD", "ERROR", "CODIGO:" + respuestaPR.codigo + " " + respuestaPR.mensaje.Trim(), false);
                                    this.Respuesta.NumError = 1;
                                    this.Respuesta.Descripcion = respuestaPR.codigo.Trim();
                                    return this.Respuesta;
                                }
                                // The result object from CargarTimbradoPR is not assigned to
                                // Respuesta, unlike in the SF and FK branches, so Respuesta keeps
                                // the NumError it held before.
                                this.CargarTimbradoPR(respuestaPR, ref timbre);
                            }
                            catch (Exception exception)
                            {
                                Configuracion.CargarError("TimbrandoCFD", "ERROR", exception.Message, false);
                                this.Respuesta.NumError = 1;
                                this.Respuesta.Descripcion = exception.Message;
                            }
                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Terminando de consumir WS, SF", false);
                            #endregion
                            break;

                        case "FK":
                            #region FK
                            StampSOAP timbradoWS_FK = new StampSOAP();
                            // The series URL gets "/stamp.wsdl" appended, e.g. a base ending in
                            // "/ws" becomes ".../ws/stamp.wsdl".
                            timbradoWS_FK.Url = serieElectronica.urlWS + "/stamp.wsdl";
                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Empezando a consumir WS, FK", false);
                            try
                            {
                                stamp objStamp = new stamp();
                                objStamp.username = serieElectronica.Usuario;
                                objStamp.password = serieElectronica.Clave;
                                objStamp.xml = this.FileToMemory(nombreArchivoTimbrado).ToArray();
                                stampResponse objstampResponse = timbradoWS_FK.stamp(objStamp);
                                // A null CodEstatus is treated as a rejection and the first
                                // incidence message is reported; if Incidencias is empty, reading
                                // [0] throws and the catch reports that instead.
                                if (objstampResponse.stampResult.CodEstatus == null)
                                {
                                    Configuracion.CargarError("TimbrandoCFD", "ERROR", "CODIGO:" + objstampResponse.stampResult.CodEstatus + " " + objstampResponse.stampResult.Incidencias[0].MensajeIncidencia, false);
                                    this.Respuesta.NumError = 1;
                                    this.Respuesta.Descripcion = "CODIGO:" + objstampResponse.stampResult.CodEstatus + " " + objstampResponse.stampResult.Incidencias[0].MensajeIncidencia;
                                    return this.Respuesta;
                                }
                                // CargarTimbradoFK never sets selloCFD, so the invoice's own seal
                                // computed above is copied into the stamp before it is saved.
                                this.Respuesta = this.CargarTimbradoFK(objstampResponse, ref timbre);
                                timbre.selloCFD = Comprobante.sello;
                            }
                            catch (Exception exception)
                            {
                                Configuracion.CargarError("TimbrandoCFD", "ERROR", exception.Message, false);
                                this.Respuesta.NumError = 1;
                                this.Respuesta.Descripcion = exception.Message;
                            }
                            Configuracion.CargarError("TimbrandoCFD", "INFO", "Terminando de consumir WS, SF", false);
                            #endregion
                            break;
                    }
                }
                // The save runs whenever NumError is 0 at this point, whichever branch ran or did
                // not run.
                if (this.Respuesta.NumError == 0)
                {
                    return AsignarTimbrado(timbre, numeroFactura, serie, Comprobante.fecha);
                }
                return this.Respuesta;
            }
            catch (Exception exception)
            {
                this.Respuesta.NumError = 1;
                this.Respuesta.Descripcion = exception.Message;
                return this.Respuesta;
            }
        }

        /// <summary>
        /// Saves the stamp for an electronic folio and series by running the FE_AsignarTimbrado
        /// stored procedure with nine parameters: folio, series, UUID, stamp date, invoice date,
        /// both seals, stamp version and the SAT certificate number. The command, parameter and
        /// connection objects are instance fields shared with the rest of the class. A failure sets
        /// NumError 1 with the message. Success leaves Respuesta unchanged, so the caller sees
        /// whatever it held before.
        /// </summary>
        protected RespuestaFuncion AsignarTimbrado(TimbreFiscalDigital Timbre, int NumFacturaE, string SerieE, DateTime FechaFactura)
        {
            try
            {
                this.objCmd = new SqlCommand("FE_AsignarTimbrado", this.objConn);
                this.objCmd.CommandType = CommandType.StoredProcedure;
                this.objParam = new SqlParameter("@NumFacturaE", SqlDbType.Int);
                this.objParam.Value = NumFacturaE;
                this.objCmd.Parameters.Add(this.objParam);
                // The Char parameters are given no size, so SqlClient sizes each one from the
                // length of the value it carries.
                this.objParam = new SqlParameter("@SerieE", SqlDbType.Char);
                this.objParam.Value = SerieE;
                this.objCmd.Parameters.Add(this.objParam);
                this.objParam = new SqlParameter("@UUID", SqlDbType.Char);
                this.objParam.Value = Timbre.UUID;
                this.objCmd.Parameters.Add(this.objParam);
                this.objParam = new SqlParameter("@FechaTimbrado", SqlDbType.DateTime);
                this.objParam.Value = Timbre.FechaTimbrado;
                this.objCmd.Parameters.Add(this.objParam);
                this.objParam = new SqlParameter("@FechaFactura", SqlDbType.DateTime);
                this.objParam.Value = FechaFactura;
                this.objCmd.Parameters.Add(this.objParam);
                this.objParam = new SqlParameter("@SelloCFD", SqlDbType.Char);
                this.objParam.Value = Timbre.selloCFD;
                this.objCmd.Parameters.Add(this.objParam);
                this.objParam = new SqlParameter("@SelloSAT", SqlDbType.Char);
                this.objParam.Value = Timbre.selloSAT;
                this.objCmd.Parameters.Add(this.objParam);
                this.objParam = new SqlParameter("@Version", SqlDbType.Char);
                this.objParam.Value = Timbre.version;
                this.objCmd.Parameters.Add(this.objParam);
                this.objParam = new SqlParameter("@noCertificadoSAT", SqlDbType.Char);
                this.objParam.Value = Timbre.noCertificadoSAT;
                this.objCmd.Parameters.Add(this.objParam);
                try
                {
                    // The connection is opened only when closed, because an open SqlConnection
                    // refuses a new ConnectionString. It is left open afterwards, so later
                    // commands on objConn reuse it.
                    if (this.objConn.State == ConnectionState.Closed)
                    {
                        this.objConn.ConnectionString = this.strConn;
                        this.objConn.Open();
                    }
                    // The row count is not read; only an exception marks the save as failed.
                    this.objCmd.ExecuteNonQuery();
                }
                catch (Exception exception)
                {
                    this.Respuesta.NumError = 1;
                    this.Respuesta.Descripcion = exception.Message;
                }
            }
            catch (Exception exception)
            {
                this.Respuesta.NumError = 1;
                this.Respuesta.Descripcion = exception.Message;
            }
            return this.Respuesta;
        }

        /// <summary>
        /// Reads the stamp out of the stamped XML returned by the "SF" service. It saves the bytes
        /// to C:\temp\ComprobanteTimbrado.xml, then copies the attributes of the first
        /// tfd:TimbreFiscalDigital element into TimbreRegresado. It returns a new result object,
        /// set to NumError 1 with the message when any step throws, such as a missing element or
        /// attribute, an unreadable date or an unwritable file. Each call overwrites the same temp
        /// file.
        /// </summary>
        protected RespuestaFuncion CargarTimbradoSF(byte[] ComprobanteTimbrado, ref TimbreFiscalDigital TimbreRegresado)
        {
            RespuestaFuncion funcion = new RespuestaFuncion();
            try
            {
                if (!Directory.Exists(@"C:\temp\"))
                {
                    Directory.CreateDirectory(@"C:\temp\");
                }
                File.WriteAllBytes(@"C:\temp\ComprobanteTimbrado.xml", ComprobanteTimbrado);
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(@"C:\temp\ComprobanteTimbrado.xml");
                // The lookup uses the qualified name, so the element must carry the "tfd" prefix;
                // when none is found, [0] is null and the next line throws. Attribute names below
                // are matched case-sensitively, e.g. "version" but not "Version".
                XmlNode node = document.GetElementsByTagName("tfd:TimbreFiscalDigital")[0];
                TimbreRegresado.FechaTimbrado = DateTime.Parse(node.Attributes["FechaTimbrado"].Value);
                TimbreRegresado.noCertificadoSAT = node.Attributes["noCertificadoSAT"].Value;
                TimbreRegresado.selloCFD = node.Attributes["selloCFD"].Value;
                TimbreRegresado.selloSAT = node.Attributes["selloSAT"].Value;
                TimbreRegresado.UUID = node.Attributes["UUID"].Value;
                TimbreRegresado.version = node.Attributes["version"].Value;
            }
            catch (Exception exception)
            {
                funcion.NumError = 1;
                funcion.Descripcion = exception.Message;
            }
            return funcion;
        }

        /// <summary>
        /// Copies the fields of the parsed reply one by one into the stamp, with uuid going to
        /// UUID. Nothing is parsed here, so the catch fires only when an argument is null.
        /// </summary>
        protected RespuestaFuncion CargarTimbradoPR(RespuestaPR objRespuestaPR, ref TimbreFiscalDigital TimbreRegresado)
        {
            RespuestaFuncion funcion = new RespuestaFuncion();
            try
            {
                TimbreRegresado.FechaTimbrado = objRespuestaPR.FechaTimbrado;
                TimbreRegresado.noCertificadoSAT = objRespuestaPR.noCertificadoSAT;
                TimbreRegresado.selloCFD = objRespuestaPR.selloCFD;
                TimbreRegresado.selloSAT = objRespuestaPR.selloSAT;
                TimbreRegresado.UUID = objRespuestaPR.uuid;
                TimbreRegresado.version = objRespuestaPR.version;
            }
            catch (Exception exception)
            {
                funcion.NumError = 1;
                funcion.Descripcion = exception.Message;
            }
            return funcion;
        }

        /// <summary>
        /// Maps the "FK" reply into the stamp: Fecha is parsed as a date, SatSeal becomes selloSAT,
        /// and version is always set to "1.0" rather than read from the reply. selloCFD is left for
        /// the caller to fill. A date DateTime.Parse cannot read, or a null stampResult, gives
        /// NumError 1.
        /// </summary>
        protected RespuestaFuncion CargarTimbradoFK(stampResponse RespuestaFK, ref TimbreFiscalDigital TimbreRegresado)
        {
            RespuestaFuncion funcion = new RespuestaFuncion();
            try
            {
                TimbreRegresado.FechaTimbrado = DateTime.Parse(RespuestaFK.stampResult.Fecha);
                TimbreRegresado.noCertificadoSAT = RespuestaFK.stampResult.NoCertificadoSAT;
                TimbreRegresado.selloSAT = RespuestaFK.stampResult.SatSeal;
                TimbreRegresado.UUID = RespuestaFK.stampResult.UUID;
                TimbreRegresado.version = "1.0";
            }
            catch (Exception exception)
            {
                funcion.NumError = 1;
                funcion.Descripcion = exception.Message;
            }
            return funcion;
        }

        /// <summary>
        /// Attaches the stamp as a complement through AgregarTimbreComprobante and reports "OK".
        /// The helper's own result object is ignored, so only an exception counts as failure; it is
        /// logged under "CargarTimbrado" and returned with NumError 1.
        /// </summary>
        protected RespuestaFuncion CargarTimbradoTF(TimbreFiscalDigital Timbre, ref CFDi.Comprobante Comprobante)
        {
            RespuestaFuncion funcion = new RespuestaFuncion();
            try
            {
                this.AgregarTimbreComprobante(ref Comprobante, Timbre);
                funcion.NumError = 0;
                funcion.Descripcion = "OK";
                return funcion;
            }
            catch (Exception exception)
            {
                funcion.NumError = 1;
                funcion.Descripcion = exception.Message;
                Configuracion.CargarError("CargarTimbrado", "Error", exception.Message, false);
                return funcion;
            }
        }

        /// <summary>
        /// Serializes Timbre in the TimbreFiscalDigital namespace to C:\temp\complementoTimbre.xml,
        /// then loads the file back. Its root element becomes the single element of a new
        /// Complemento, with the prefix "tfd", replacing any complement the invoice already had. A
        /// null Timbre leaves the Comprobante untouched. Exceptions are not caught here, and the
        /// C:\temp folder must already exist, because this method does not create it.
        /// </summary>
        protected RespuestaFuncion AgregarTimbreComprobante(ref CFDi.Comprobante Comprobante, TimbreFiscalDigital Timbre)
        {
            RespuestaFuncion funcion = new RespuestaFuncion();
            if (Timbre != null)
            {
                XmlSerializer serializer = new XmlSerializer(Timbre.GetType(), "http://www.sat.gob.mx/TimbreFiscalDigital");
                StreamWriter writer = new StreamWriter(@"C:\temp\complementoTimbre.xml");
                serializer.Serialize(writer, Timbre);
                writer.Close();
                XmlDocument document = new XmlDocument();
                document.Load(@"C:\temp\complementoTimbre.xml");
                Comprobante.Complemento = new CFDi.ComprobanteComplemento();
                Comprobante.Complemento.Any = new XmlElement[1];
                Comprobante.Complemento.Any[0] = document.DocumentElement;
                Comprobante.Complemento.Any[0].Prefix = "tfd";
            }
            return funcion;
        }

        /// <summary>
        /// Reads the stamp attributes from the named file the same way CargarTimbradoSF does. The
        /// same rules apply: the element needs the tfd prefix, attribute names are case-sensitive,
        /// and any failure gives NumError 1 with the message.
        /// </summary>
        protected RespuestaFuncion ObtenerTimbreComprobante(string NombreArchivo, ref TimbreFiscalDigital Timbre)
        {
            RespuestaFuncion funcion = new RespuestaFuncion();
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(NombreArchivo);
                XmlNode node = document.GetElementsByTagName("tfd:TimbreFiscalDigital")[0];
                Timbre.FechaTimbrado = DateTime.Parse(node.Attributes["FechaTimbrado"].Value);
                Timbre.noCertificadoSAT = node.Attributes["noCertificadoSAT"].Value;
                Timbre.selloCFD = node.Attributes["selloCFD"].Value;
                Timbre.selloSAT = node.Attributes["selloSAT"].Value;
                Timbre.UUID = node.Attributes["UUID"].Value;
                Timbre.version = node.Attributes["version"].Value;
            }
            catch (Exception exception)
            {
                funcion.NumError = 1;
                funcion.Descripcion = exception.Message;
            }
            return funcion;
        }

        /// <summary>
        /// Writes the Comprobante to C:\temp\ObtenerTimbreComprobante.xml through
        /// ComprobanteI_Archivo, then reads the stamp from that file with the file-based overload
        /// and returns that overload's result.
        /// </summary>
        protected RespuestaFuncion ObtenerTimbreComprobante(CFDi.Comprobante Comprobante, ref TimbreFiscalDigital Timbre)
        {
            RespuestaFuncion funcion = new RespuestaFuncion();
            try
            {
                this.ComprobanteI_Archivo(Comprobante, @"C:\temp\ObtenerTimbreComprobante.xml", "", true, false);
                funcion = this.ObtenerTimbreComprobante(@"C:\temp\ObtenerTimbreComprobante.xml", ref Timbre);
            }
            catch (Exception exception)
            {
                funcion.NumError = 1;
                funcion.Descripcion = exception.Message;
            }
            return funcion;
        }

        /// <summary>
        /// Copies a whole file into a new MemoryStream. It uses a buffer sized to the file length
        /// and a single Read, and leaves the stream positioned at its end; every caller shown uses
        /// ToArray, which ignores the position. FileMode.Open throws when the file does not exist.
        /// </summary>
        private MemoryStream FileToMemory(string Filename)
        {
            FileStream stream = new FileStream(Filename, FileMode.Open);
            MemoryStream memoryStream = new MemoryStream();
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            stream.Close();
            memoryStream.Write(buffer, 0, buffer.Length);
            return memoryStream;
        }

        /// <summary>
        /// Creates the PDF with CrearArchivoPDF, which reports its outcome through this.Respuesta.
        /// With NumError 0, Descripcion becomes the PDF name and GeneraCFD_OK_CreandoPDF records
        /// success. Otherwise the existing error text goes to GeneraCFD_Error_CreandoPDF. A thrown
        /// exception takes that same error path with NumError 1.
        /// </summary>
        protected RespuestaFuncion GeneraCFD_4(string ArchivoXML, string NombreArchivoPDF, bool BuzonFiscal, bool TimbreFiscal, int NumTransaccion, int NumFactura, int NumSerie, bool CrearRemision)
        {
            try
            {
                this.CrearArchivoPDF(ArchivoXML, NombreArchivoPDF, BuzonFiscal, TimbreFiscal, CrearRemision, NumTransaccion);
                if (this.Respuesta.NumError == 0)
                {
                    this.Respuesta.NumError = 0;
                    this.Respuesta.Descripcion = NombreArchivoPDF;
                    this.GeneraCFD_OK_CreandoPDF(NumTransaccion, NumFactura, NumSerie);
                    return this.Respuesta;
                }
                this.GeneraCFD_Error_CreandoPDF(NumTransaccion, this.Respuesta.Descripcion, NumFactura, NumSerie);
                return this.Respuesta;
            }
            catch (Exception exception)
            {
                this.Respuesta.NumError = 1;
                this.Respuesta.Descripcion = exception.Message;
                this.GeneraCFD_Error_CreandoPDF(NumTransaccion, this.Respuesta.Descripcion, NumFactura, NumSerie);
                return this.Respuesta;
            }
        }

        /// <summary>
        /// GeneraCFD_VerificarFactura returns text, and only an exact "OK" counts as success. Any
        /// other text is kept as Descripcion, NumError is set to 1, and the same text is passed to
        /// GeneraCFD_Error.
        /// </summary>
        protected RespuestaFuncion GeneraCFD_6(int NumFactura, int NumSerie, int NumFacturaE, string SerieE, int NumTransaccion, string noCertificado, DateTime Fecha, string CadenaOriginal, string NombreArchivo)
        {
            this.Respuesta.Descripcion = this.GeneraCFD_VerificarFactura(NumTransaccion, NumFactura, NumSerie, NumFacturaE, SerieE, noCertificado, Fecha, CadenaOriginal, NombreArchivo);
            if (this.Respuesta.Descripcion == "OK")
            {
                this.Respuesta.NumError = 0;
                this.Respuesta.Descripcion = "OK";
                this.GeneraCFD_OK(NumTransaccion, NumFactura, NumSerie);
                return this.Respuesta;
            }
            this.Respuesta.NumError = 1;
            this.GeneraCFD_Error(NumTransaccion, this.Respuesta.Descripcion, NumFactura, NumSerie);
            return this.Respuesta;
        }

        /// <summary>
        /// Validates the invoice against cfdv22.xsd from the application folder. It resets
        /// Respuesta to OK, serializes the invoice to C:\temp\ValidandoFactura.xml, corrects the
        /// schemaLocation attribute, then reads the file through with schema validation. The
        /// outcome is left in Respuesta, either "Documento XML Valido" or NumError 1 with the
        /// schema message. Changes to the Comprobante reach the caller through ref: a placeholder
        /// seal when none is set, and the Addenda is always removed. Exceptions other than schema
        /// errors are not caught here.
        /// </summary>
        protected void ValidarFactura(ref Comprobante Comprobante)
        {
            this.Respuesta = new RespuestaFuncion();
            this.Respuesta.NumError = 0;
            this.Respuesta.Descripcion = "OK";
            if (Comprobante.sello == null)
            {
                // XmlSerializer omits attributes whose value is null, so the placeholder makes a
                // sello attribute appear in the validated XML.
                Comprobante.sello = "xxx";
            }
            Comprobante.Addenda = null;
            if (!Directory.Exists(@"C:\temp\"))
            {
                Directory.CreateDirectory(@"C:\temp\");
            }
            // The serializer's default namespace is the same cfd/2 namespace under which the
            // schema is added below, so the root element is validated against it.
            XmlSerializer serializer = new XmlSerializer(Comprobante.GetType(), "http://www.sat.gob.mx/cfd/2");
            StreamWriter writer = new StreamWriter(@"C:\temp\ValidandoFactura.xml");
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // XmlSerializerNamespaces can only declare prefixes, so "schemaLocation" is added as a
            // prefix whose namespace text is the location list. It comes out as
            // xmlns:schemaLocation="...", and the text replacement below turns it into
            // xsi:schemaLocation, which relies on the xsi prefix declared next.
            namespaces.Add("ns6", "http://www.proveedor-addenda.example/fec/addenda/1");
            namespaces.Add("schemaLocation", "http://www.sat.gob.mx/cfd/2 http://www.sat.gob.mx/sitio_internet/cfd/2/cfdv22.xsd http://www.proveedor-addenda.example/fec/addenda/1 http://www.proveedor-addenda.example/fec/addenda/1/Addenda_FEC_v1.0.xsd");
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            namespaces.Add("ns7", "http://www.sat.gob.mx/psgecfd");
            namespaces.Add("ns8", "http://www.sat.gob.mx/detallista");
            namespaces.Add("ns9", "http://www.sat.gob.mx/terceros");
            namespaces.Add("ns10", "http://www.sat.gob.mx/ecc");
            namespaces.Add("ns12", "http://www.sat.gob.mx/implocal");
            serializer.Serialize(writer, Comprobante, namespaces);
            writer.Close();
            StreamReader reader = new StreamReader(@"C:\temp\ValidandoFactura.xml");
            string xml = "";
            xml = reader.ReadToEnd();
            reader.Close();
            // Create truncates the file: the rewritten text is two characters shorter, which the
            // longer Windows line end made up for only there.
            FileStream stream = new FileStream(@"C:\temp\ValidandoFactura.xml", FileMode.Create, FileAccess.Write);
            StreamWriter escritor = new StreamWriter(stream);
            // Replace rewrites every occurrence of "xmlns:schemaLocation" in the text, and
            // WriteLine adds a trailing line break after the document.
            escritor.WriteLine(xml.Replace("xmlns:schemaLocation", "xsi:schemaLocation"));
            escritor.Close();
            try
            {
                XmlSchemaSet schemas = new XmlSchemaSet();
                // Only the cfd/2 schema is added, so elements in the other namespaces declared
                // above have no schema of their own to be checked against.
                using (StreamReader esquema = new StreamReader(Configuracion.RutaAplicacion + @"\cfdv22.xsd"))
                    schemas.Add("http://www.sat.gob.mx/cfd/2", XmlReader.Create(esquema));
                XmlReaderSettings rs = new XmlReaderSettings();
                rs.Schemas = schemas;
                rs.ValidationType = ValidationType.Schema;
                string xmlValidar = ModuloSeguridad.GetFileString(@"C:\temp\ValidandoFactura.xml");
                XmlReader lector = XmlReader.Create(new StringReader(xmlValidar), rs);
                // Validation happens as the reader advances, so the empty loop exists to visit
                // every node. With no ValidationEventHandler set, the first error throws an
                // XmlSchemaValidationException, which the XmlSchemaException catch below receives.
                while (lector.Read())
                {
                }
                this.Respuesta.NumError = 0;
                this.Respuesta.Descripcion = "Documento XML Valido";
            }
            catch (XmlSchemaException exception)
            {
                this.Respuesta.NumError = 1;
                this.Respuesta.Descripcion = "Documento XML no valido:" + exception.Message;
                // Apostrophes are removed from the message, e.g. "The 'total' attribute..."
                // becomes "The total attribute...".
                this.Respuesta.Descripcion = this.Respuesta.Descripcion.Replace("'", "");
            }
        }
    }
}
