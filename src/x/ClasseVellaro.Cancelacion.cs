/*
 * Cancels electronic invoices and supports related work: schema-checking a CFDi comprobante,
 * moving a cancelled invoice's XML and PDF files into a parallel folder, printing a ticket,
 * requesting a monthly report and loading invoice data. CancelaCFD is the entry point; it either
 * calls the BuzonFiscalCorporativoWS service directly, or loads the invoice and hands it to
 * CancelaCFD_0 (a stored procedure) or CancelaCFDi_0 (the provider chosen by TipoTimbrado). The
 * methods share the class fields Respuesta, objConn, objCmd and objParam. Each step writes
 * NumError and Descripcion into Respuesta and the next step reads them, so MoverFacturaCancelada
 * runs first and its result decides whether the cancellation request is made at all. Outcomes are
 * recorded through CancelaCFD_OK_WS or CancelaCFD_Error_WS and logged with
 * Configuracion.CargarError.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Xml.Schema;
using CrystalDecisions.CrystalReports.Engine;
using System.Web;
using CrystalDecisions.Shared;
using ThoughtWorks.QRCode.Codec;

namespace x
{
    public partial class ClasseVellaro
    {
        /// <summary>
        /// Serializes the comprobante to a fixed temp file, rewrites the schemaLocation
        /// declaration, and reads the file back through a schema-validating reader built on
        /// cfdv32.xsd. The result goes into a fresh Respuesta: NumError 0 when valid, 1 with the
        /// schema message when not. The caller's object keeps the changes made here: a placeholder
        /// sello when it was null, and Complemento and Addenda set to null.
        /// </summary>
        protected void ValidarFacturai(ref CFDi.Comprobante Comprobante)
        {
            // Replaces the shared Respuesta, so anything an earlier call left in it is discarded.
            Respuesta = new RespuestaFuncion();

            Respuesta.NumError = 0;
            Respuesta.Descripcion = "OK";

            // XmlSerializer leaves out attributes whose string value is null, so the placeholder
            // makes sure a sello attribute is written.
            if (Comprobante.sello == null)
            {
                Comprobante.sello = "xxx";
            }
            // Only the cfdv32 schema is loaded below, so the complement and addenda are removed
            // and only the base comprobante is validated.
            Comprobante.Complemento = null;
            Comprobante.Addenda = null;
            if (Directory.Exists(@"C:\temp\") == false) { Directory.CreateDirectory(@"C:\temp\"); }
            // The second argument sets the default namespace, so the root and its unprefixed
            // children are written in the cfd/3 namespace that the schema set is keyed on.
            XmlSerializer serializer = new XmlSerializer(Comprobante.GetType(),"http://www.sat.gob.mx/cfd/3");
            StreamWriter myWriter = new StreamWriter(@"C:\temp\ValidandoFacturai.xml");
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // These are prefix declarations only. The schemaLocation entry is emitted as
            // xmlns:schemaLocation and then turned into an attribute by the rewrite below.
            namespaces.Add("ns6", "http://addenda.example/fec/addenda/1");
            namespaces.Add("schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/2/cfdv32.xsd http://addenda.example/fec/addenda/1 http://addenda.example/fec/addenda/1/Addenda_FEC_v1.0.xsd");
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            namespaces.Add("ns7", "http://www.sat.gob.mx/psgecfd");
            namespaces.Add("ns8", "http://www.sat.gob.mx/detallista");
            namespaces.Add("ns9", "http://www.sat.gob.mx/terceros");
            namespaces.Add("ns10", "http://www.sat.gob.mx/ecc");
            namespaces.Add("ns12", "http://www.sat.gob.mx/implocal");
            serializer.Serialize(myWriter, Comprobante, namespaces);
            myWriter.Close();
            // The whole serialized file is read into memory so the text replacement can run on it
            // before the file is rewritten.
            StreamReader lector = new StreamReader(@"C:\temp\ValidandoFacturai.xml");
            string contenido = "";
            contenido = lector.ReadToEnd();
            lector.Close();
            FileStream escritura = new FileStream(@"C:\temp\ValidandoFacturai.xml", FileMode.Create, 
                FileAccess.Write);
            StreamWriter escritor = new StreamWriter(escritura);
            // The serializer emits schemaLocation as a declared namespace prefix
            // ("xmlns:schemaLocation"); rewriting it to "xsi:schemaLocation" turns it into the
            // schema-location attribute under the xsi prefix added above. FileMode.Create
            // truncates, as the rewritten text is shorter than the original.
            escritor.WriteLine(contenido.Replace("xmlns:schemaLocation", "xsi:schemaLocation"));
            escritor.Close();

            try
            {
                XmlSchemaSet XmlSchemaSet = new XmlSchemaSet();
                // The schema is read from the application folder. A missing file raises an IO
                // exception, which the XmlSchemaException handler below does not catch, so it
                // reaches the caller.
                using (StreamReader esquema = new StreamReader(Configuracion.RutaAplicacion + @"\cfdv32.xsd"))
                    XmlSchemaSet.Add("http://www.sat.gob.mx/cfd/3", XmlReader.Create(esquema));
                // Set the validation settings.

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas = XmlSchemaSet;
                settings.ValidationType = ValidationType.Schema;
                string xml = ModuloSeguridad.GetFileString(@"C:\temp\ValidandoFacturai.xml");
                // With ValidationType.Schema and no handler attached, the first validation error
                // is thrown as XmlSchemaValidationException, a subclass of XmlSchemaException,
                // while the empty loop reads the document to its end. If the loop finishes, the
                // document is valid.
                XmlReader xmlReader = XmlReader.Create(new StringReader(xml), settings);
                while (xmlReader.Read()) ; 
                Respuesta.NumError = 0;
                Respuesta.Descripcion = "Documento XML Valido";
            }
            catch (XmlSchemaException ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = "Documento XML no valido:" + ex.Message;
                Respuesta.Descripcion = Respuesta.Descripcion.Replace("'", "");
            }
        }
        
        /// <summary>
        /// Writes validation warnings and errors to the console, each with its severity as a
        /// prefix. It only prints and changes no state.
        /// </summary>
        static void ValidacionEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Warning)
            {
                Console.Write("WARNING: ");
                Console.WriteLine(e.Message);
            }
            else if (e.Severity == XmlSeverityType.Error)
            {
                Console.Write("ERROR: ");
                Console.WriteLine(e.Message);
            }
        }


        /// <summary>
        /// Cancels one invoice and returns the shared Respuesta. BuzonFiscal picks the direct
        /// web-service path; otherwise Timbrado picks between the CFD path (CancelaCFD_0) and the
        /// CFDi path (CancelaCFDi_0 with TipoTimbrado). Every path ends by recording the
        /// transaction as OK or as an error.
        /// </summary>
        public RespuestaFuncion CancelaCFD(int NumFactura, int NumSerie, int NumTransaccion, bool BuzonFiscal, 
            bool Timbrado, string TipoTimbrado, string TipoComprobante)
        {
            // The transaction is marked as in progress before any work starts, so a failure after
            // this point still leaves a record for NumTransaccion.
            CancelaCFD_Procesando(NumTransaccion);
            Configuracion.CargarError("CancelaCFD", "", "Procesando: NumFactura " + NumFactura.ToString() + ", Serie " +
                NumSerie.ToString(), false);
            Respuesta = new RespuestaFuncion();
            string RefID = "";

            if (BuzonFiscal)
            {
                // The client authenticates with the certificate file and password from
                // Configuracion. GeneraReporteMensual builds the same client the same way.
                BuzonFiscalCorporativoWS Cliente = new BuzonFiscalCorporativoWS();
                Cliente.Url = Configuracion.UrlWS;
                X509Certificate cer = new X509Certificate(Configuracion.RutaCertificado, Configuracion.PassCertificado);
                Cliente.ClientCertificates.Add(cer);
                RequestCancelaCFDType Factura = new RequestCancelaCFDType();
                // Fills the cancellation request for this invoice and series. The folio and serie
                // it sets are what CancelaCFD_OK_WS records below.
                CargarDatosFactura(NumFactura, NumSerie, ref Factura, TipoComprobante);
                DateTime FechaInicial = DateTime.Now;
                Configuracion.CargarError("CancelaCFD", "INFO", "Empezando a consumir WS", false);
                ResponseCancelaCFDType Respuestai;
                try
                {
                    // A failing call is recorded as an error for the transaction and returned at
                    // once, so none of the steps below run.
                    Respuestai = Cliente.CancelaCFD(Factura);
                }
                catch (Exception ex)
                {
                    Respuesta.NumError = 1;
                    Respuesta.Descripcion = ex.Message;
                    CancelaCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
                    Configuracion.CargarError("CancelaCFD", "Error", "WS Respuesta de BF: " + Respuesta.Descripcion + " NumFactura " +
                            NumFactura.ToString() + ", Serie " + NumSerie.ToString(), false);
                    return Respuesta;
                }
                DateTime FechaFinal = DateTime.Now;
                Configuracion.CargarError("CancelaCFD", "INFO", "Terminando de consumir WS", false);
                TimeSpan Trancurrido = FechaFinal.Subtract(FechaInicial);
                // A null serie becomes "", so CancelaCFD_OK_WS never receives null for it.
                if (Factura.serie == null) Factura.serie = "";
                

                // A non-null Result carries messages from the service. Only the first message is
                // read, so at least one message is expected. Its code and text go into NumErrorBF
                // and DescripcionBF and are recorded as an error first.
                if (Respuestai.Result != null)
                {
                    Respuesta.NumErrorBF = Respuestai.Result.Message[0].code;
                    Respuesta.DescripcionBF = Respuestai.Result.Message[0].message;
                    CancelaCFD_Error_WS(NumTransaccion, Respuesta.DescripcionBF);
                    Configuracion.CargarError("CancelaCFD", "Error", "WS Respuesta de BF: " + Respuesta.DescripcionBF + " NumFactura " +
                        NumFactura.ToString() + ", Serie " + NumSerie.ToString(), false);

                    // Code 19 is the only Result code that still leads to recording the invoice as
                    // cancelled, here with the local time instead of a date from the service. The
                    // transaction then gets both the error record above and the OK record.
                    if (Respuesta.NumErrorBF == 19)
                    {
                        CancelaCFD_OK_WS(NumTransaccion, int.Parse(Factura.folio.ToString()), Factura.serie, DateTime.Now,
                            NumFactura, NumSerie);
                        Configuracion.CargarError("CancelaCFD", "OK", "WS: NumFactura " + NumFactura.ToString() + ", Serie " +
           NumSerie.ToString(), false);
                        // Descripcion is overwritten only while NumError is still 0; any other
                        // Result code returns with the service's text only in DescripcionBF.
                        if (Respuesta.NumError == 0) Respuesta.Descripcion = "Factura Cancelada Correctamente";
                    }
                    return Respuesta;
                }
                try
                {
                    // The stored cancellation date is the one the web service returns, not local
                    // time. A failure while recording it is returned as an error.
                    CancelaCFD_OK_WS(NumTransaccion, int.Parse(Factura.folio.ToString()), Factura.serie, Respuestai.fecha,
                    NumFactura, NumSerie);
                    Configuracion.CargarError("CancelaCFD", "OK", "WS: NumFactura " + NumFactura.ToString() + ", Serie " +
                        NumSerie.ToString(), false);
                }
                catch (Exception ex)
                {
                    Respuesta.NumError = 1;
                    Respuesta.Descripcion = ex.Message;
                }
            }
            else
            {
                // Any exception on this path, including a folio that int.Parse rejects or a
                // Descripcion that DateTime.Parse rejects, ends in the catch below.
                try
                {
                    string serie = "";
                    int folio;

                    if (!Timbrado)
                    {
                        ClasseVellaro.Comprobante Factura = new Comprobante();
                        // The true argument is Cancelacion, so the loader skips concepts and taxes
                        // and fills only what identifies the invoice.
                        CargarDatosFactura(NumFactura, NumSerie, ref Factura, ref RefID, true, TipoComprobante);
                        folio = int.Parse(Factura.folio);
                        if (Factura.serie != null) serie = Factura.serie;
                        // The return value is not needed, because CancelaCFD_0 writes its outcome
                        // into the shared Respuesta read below.
                        CancelaCFD_0(Factura);


                    }
                    else
                    {
                        CFDi.Comprobante Factura = new CFDi.Comprobante();
                        CargarDatosFacturai(NumFactura, NumSerie, ref Factura, ref RefID, true, TipoComprobante);
                        folio = int.Parse(Factura.folio);
                        if (Factura.serie != null) serie = Factura.serie;
                        // TipoTimbrado is passed unchanged; CancelaCFDi_0 trims it and converts it
                        // to upper case before choosing the provider.
                        CancelaCFDi_0(Factura, TipoTimbrado);
                    }

                    // Respuesta is the shared field filled in by CancelaCFD_0 / CancelaCFDi_0. On
                    // success its Descripcion holds a date string, which is why it is parsed as
                    // the cancellation date. A folio the provider had already cancelled (NumError
                    // 0 with that text) is recorded as cancelled now.
                    if (Respuesta.NumError == 0)
                    {
                        CancelaCFD_OK_WS(NumTransaccion, folio, serie, Respuesta.Descripcion == "El folio ya se había cancelado previamente" ? DateTime.Now : DateTime.Parse(Respuesta.Descripcion), NumFactura, NumSerie);
                        return Respuesta;
                    }
                    else
                    {
                        // A failed cancellation is recorded with the provider's or the database's
                        // text, and Respuesta is returned as it is.
                        CancelaCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is appended to what was already there. For example, if
                    // Descripcion held "No se encuentra el folio del CFDI para su cancelación" and
                    // a later step threw, the result is that text, a space, and the exception
                    // message.
                    Respuesta.NumError = 1;
                    Respuesta.Descripcion = Respuesta.Descripcion + " " + ex.Message;
                    CancelaCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
                }

            }
            return Respuesta;
        }

        /// <summary>
        /// CFD cancellation: moves the invoice files aside, then runs FE_CancelaCFD_0 for the folio
        /// and serie. On success Descripcion holds the FechaCancelacion column of the first row,
        /// which CancelaCFD parses as the cancellation date.
        /// </summary>
        protected RespuestaFuncion CancelaCFD_0(ClasseVellaro.Comprobante Comprobante)
        {
            string Serie;
            // int.Parse is outside any try here, so a non-numeric folio throws to CancelaCFD,
            // whose catch records it.
            int Folio = int.Parse(Comprobante.folio);
            if (Comprobante.serie == null)
                Serie = "";
            else
                Serie = Comprobante.serie;

            MoverFacturaCancelada(Folio, Serie);
            // When moving the files failed, no database call is made and Respuesta keeps the move
            // error.
            if (Respuesta.NumError == 0)
            {
                // The command and parameters are kept in shared fields, so each call replaces the
                // previous command before it runs.
                objCmd = new SqlCommand("FE_CancelaCFD_0", objConn);
                objCmd.CommandType = CommandType.StoredProcedure;
                objParam = new SqlParameter("@NumFacturaE", SqlDbType.Int);
                objParam.Value = Folio;
                objCmd.Parameters.Add(objParam);
                objParam = new SqlParameter("@SerieE", SqlDbType.Char);
                objParam.Value = Serie;
                objCmd.Parameters.Add(objParam);

                try
                {
                    // The connection is opened only when closed and is not closed here, so later
                    // database calls reuse it.
                    if (objConn.State == ConnectionState.Closed)
                    {
                        objConn.ConnectionString = strConn;
                        objConn.Open();
                    }
                    // Only the first row is read. An empty result gives NumError 1 with a fixed
                    // message instead of a date.
                    SqlDataReader objReader = objCmd.ExecuteReader();
                    if (objReader.Read())
                    {
                        Respuesta.NumError = 0;
                        Respuesta.Descripcion = objReader["FechaCancelacion"].ToString();
                        objReader.Close();
                    }
                    else
                    {
                        Respuesta.NumError = 1;
                        Respuesta.Descripcion = "NO SE ENCONTRO FECHA DE CANCELACION";
                        objReader.Close();
                    }
                }
                catch (Exception ex)
                {
                    Respuesta.NumError = 1;
                    Respuesta.Descripcion = ex.Message;
                }
            }
            
            return Respuesta;
        }

        /// <summary>
        /// CFDi cancellation: moves the files aside, then sends the invoice's UUID to the provider
        /// chosen by TipoTimbrado, signing with the certificate and key of its SerieElectronica.
        /// Every branch leaves its outcome in the shared Respuesta. NumError 0 with a date string
        /// or the already-cancelled text means success, and 203 to 205 or 1 mean failure.
        /// </summary>
        protected RespuestaFuncion CancelaCFDi_0(CFDi.Comprobante Comprobante, string TipoTimbrado)
        {
            string Serie;
            int Folio = int.Parse(Comprobante.folio);
            if (Comprobante.serie == null)
                Serie = "";
            else
                Serie = Comprobante.serie;

            // A move failure sets NumError to 1, which skips every provider call below.
            MoverFacturaCancelada(Folio, Serie);

            if (Respuesta.NumError == 0)
            {
                CFDi.TimbreFiscalDigital Timbre = new CFDi.TimbreFiscalDigital();
                // The UUID is taken from the comprobante's stamp and sent as a one-element array.
                // Each provider below reads only the first result entry.
                ObtenerTimbreComprobante(Comprobante, ref Timbre);
                string[] folios = { Timbre.UUID };
                ClasseVellaro.SerieElectronica SerieE = new SerieElectronica();
                // Provider credentials, service URL and the certificate and key paths are loaded
                // for this folio and the trimmed serie.
                SerieE = CargarSerieElectronica(Folio, Serie.Trim());
                string clave = SerieE.PassKEY;
                MemoryStream streamCER = FileToMemory(SerieE.RutaCertificado);
                MemoryStream streamKEY = FileToMemory(SerieE.RutaKEY);
                // The certificate and key files are passed as raw bytes, with PassKEY as the key
                // password.
                byte[] cer_der = streamCER.ToArray();
                byte[] key_der = streamKEY.ToArray();
                streamCER.Close();
                streamKEY.Close();

                // The value is upper-cased and trimmed, so " sf" selects "SF". "TF" and any value
                // with no case send nothing and leave Respuesta as MoverFacturaCancelada set it.
                switch (TipoTimbrado.ToUpper().Trim())
                {
                    case "TF":
                        break;
                    case "SF":
                        Timbrado ws = new Timbrado();
                        ws.Url = SerieE.urlWS;
                        Configuracion.CargarError("CancelaCFD_0", "INFO", "Empezando a consumir WS, SF", false);
                        try
                        {
                            // The SF reply is checked on three levels: overall status 200, then
                            // status 200 on the first result, then its statusUUID. A failure at
                            // either of the first two levels returns the provider's message with
                            // NumError 1.
                            CFDICancelacion Respuestai = ws.cancelar(SerieE.Usuario, SerieE.Clave, folios, cer_der, key_der, clave);
                            CFDIResultadoCancelacion[] Resultado = Respuestai.resultados;
                            if (Respuestai.status == 200)
                            {
                                if (Resultado[0].status == 200)
                                {
                                    // A statusUUID other than 201 to 205 matches no case, so
                                    // Respuesta keeps NumError 0 from the file move.
                                    switch (Resultado[0].statusUUID.Trim())
                                    {
                                        case "201":
                                            Respuesta.NumError = 0;
                                            // The date is written as text in the current culture,
                                            // and CancelaCFD reads it back with DateTime.Parse,
                                            // which uses the same culture.
                                            Respuesta.Descripcion = DateTime.Now.ToString();
                                            break;
                                        case "202":
                                            Respuesta.NumError = 0;
                                            // CancelaCFD compares against this exact text to
                                            // record the date as now instead of parsing it, so the
                                            // wording must stay identical in every provider
                                            // branch.
                                            Respuesta.Descripcion = "El folio ya se había cancelado previamente";
                                            break;
                                        case "203":
                                            Respuesta.NumError = 203;
                                            Respuesta.Descripcion = "El comprobante que intenta cancelar no corresponde al contribuyente con el que se ha firmado la solicitud de cancelación";
                                            break;
                                        case "204":
                                            Respuesta.NumError = 204;
                                            Respuesta.Descripcion = "El CFDI no aplica para cancelación";
                                            break;
                                        case "205":
                                            Respuesta.NumError = 205;
                                            Respuesta.Descripcion = "No se encuentra el folio del CFDI para su cancelación";
                                            break;
                                    }
                                }
                                else
                                {
                                    Configuracion.CargarError("TimbrandoCFD", "ERROR", Resultado[0].mensaje, false);
                                    Respuesta.NumError = 1;
                                    Respuesta.Descripcion = Resultado[0].mensaje;
                                }
                            }
                            else
                            {
                                Configuracion.CargarError("TimbrandoCFD", "ERROR", Respuestai.mensaje, false);
                                Respuesta.NumError = 1;
                                Respuesta.Descripcion = Respuestai.mensaje;
                            }
                        }
                        catch (Exception ex)
                        {
                            Configuracion.CargarError("TimbrandoCFD", "ERROR", ex.Message, false);
                            Respuesta.NumError = 1;
                            Respuesta.Descripcion = ex.Message;
                        }
                        Configuracion.CargarError("TimbrandoCFD", "INFO", "Terminando de consumir WS, SF", false);
                        break;
                    case "PR":
                        TimbradoService ws2 = new TimbradoService();
                        ws2.Url = SerieE.urlWS;
                        Configuracion.CargarError("CancelaCFD_0", "INFO", "Empezando a consumir WS, PR", false);
                        try
                        {
                            // PR returns its answer as an XML string. The call also needs the
                            // contract and the emitter's RFC.
                            string RespuestaWS = ws2.cancelar(SerieE.Contrato, SerieE.Usuario, SerieE.Clave,
                                Comprobante.Emisor.rfc, folios, cer_der, key_der, clave);

                            XmlDocument Respuestai = new XmlDocument();
                            // A null XmlResolver stops LoadXml from fetching any external DTD or
                            // entity that the reply refers to.
                            Respuestai.XmlResolver = null;
                            Respuestai.LoadXml(RespuestaWS);
                            XmlNodeList lst = Respuestai.GetElementsByTagName("servicioCancel");
                            // Only the first servicioCancel element is read. If none exists, nodo
                            // is null and the foreach throws, which the catch reports with
                            // NumError 1.
                            XmlNode nodo = lst[0];
                            ClasseVellaro.RespuestaPRCancelacion R2 = new RespuestaPRCancelacion();

                            foreach (XmlNode childrenNode in nodo)
                            {
                                // Child names are matched after trimming and upper-casing, and
                                // each simple value is the first child node's text.
                                switch (childrenNode.Name.Trim().ToUpper())
                                {
                                    case "STATUSOK":
                                        // bool.Parse accepts "true" or "false" in any case. Any
                                        // other text throws and ends in the catch.
                                        R2.statusOk = bool.Parse(childrenNode.ChildNodes[0].Value.ToString());
                                        break;
                                    case "RFC":
                                        R2.rfc = ModuloSeguridad.VerificarNulos(childrenNode.ChildNodes[0].Value);
                                        break;
                                    case "CODIGO":
                                        R2.codigo = ModuloSeguridad.VerificarNulos(childrenNode.ChildNodes[0].Value);
                                        break;
                                    case "MENSAJE":
                                        R2.mensaje = ModuloSeguridad.VerificarNulos(childrenNode.ChildNodes[0].Value);
                                        break;
                                    case "CANCELACIONES":
                                        R2.cancelaciones = new CancelacionesPR[1];
                                        R2.cancelaciones[0] = new CancelacionesPR();
                                        // Only the first cancellation is read, and its first three
                                        // children are taken in order as uuid, codigo and mensaje,
                                        // each from its last child node.
                                        R2.cancelaciones[0].uuid = ModuloSeguridad.VerificarNulos(childrenNode.ChildNodes[0].ChildNodes[0].LastChild.Value);
                                        R2.cancelaciones[0].codigo = ModuloSeguridad.VerificarNulos(childrenNode.ChildNodes[0].ChildNodes[1].LastChild.Value);
                                        R2.cancelaciones[0].mensaje = ModuloSeguridad.VerificarNulos(childrenNode.ChildNodes[0].ChildNodes[2].LastChild.Value);
                                        break;
                                    case "ACUSECANCELBASE64":
                                        R2.acuseCancelBase64 = ModuloSeguridad.VerificarNulos(childrenNode.ChildNodes[0].Value);
                                        break;
                                }
                            }

                            if (R2.statusOk)
                            {
                                // When statusOk is true but no CANCELACIONES element was seen, no
                                // case runs and Respuesta is left unchanged.
                                if (R2.cancelaciones != null)
                                {
                                    // This branch has no case for 204, so that code falls to the
                                    // default and returns NumError 1 with the provider's own
                                    // message.
                                    switch (R2.cancelaciones[0].codigo)
                                    {
                                        case "201":
                                            Respuesta.NumError = 0;
                                            Respuesta.Descripcion = DateTime.Now.ToString();
                                            break;
                                        case "202":
                                            Respuesta.NumError = 0;
                                            Respuesta.Descripcion = "El folio ya se había cancelado previamente";
                                            break;
                                        case "203":
                                            Respuesta.NumError = 203;
                                            Respuesta.Descripcion = "El comprobante que intenta cancelar no corresponde al contribuyente con el que se ha firmado la solicitud de cancelación";
                                            break;
                                        case "205":
                                            Respuesta.NumError = 205;
                                            Respuesta.Descripcion = "No se encuentra el folio del CFDI para su cancelación";
                                            break;
                                        default:
                                            Configuracion.CargarError("TimbrandoCFD", "ERROR", R2.cancelaciones[0].mensaje, false);
                                            Respuesta.NumError = 1;
                                            Respuesta.Descripcion = R2.cancelaciones[0].mensaje;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                Configuracion.CargarError("TimbrandoCFD", "ERROR", R2.mensaje, false);
                                Respuesta.NumError = 1;
                                Respuesta.Descripcion = R2.mensaje;
                            }
                        }
                        catch (Exception ex)
                        {
                            Configuracion.CargarError("TimbrandoCFD", "ERROR", ex.Message, false);
                            Respuesta.NumError = 1;
                            Respuesta.Descripcion = ex.Message;
                        }
                        Configuracion.CargarError("TimbrandoCFD", "INFO", "Terminando de consumir WS, SF", false);
                        break;
                    case "FK":
                        // The code later reads RutaCertificado + ".pem" and RutaKEY + ".enc".
                        // FabricaPEM is called only while the ".enc" file is absent, so after the
                        // first run the existing files are reused.
                        if (!File.Exists(SerieE.RutaKEY + ".enc"))
                            ModuloSeguridad.FabricaPEM(SerieE.RutaCertificado, SerieE.RutaKEY, clave, SerieE.Clave);
                        CancelSOAP webservice = new CancelSOAP();
                        // The base URL from the series gets "/cancel.wsdl" appended, so urlWS must
                        // not end with a slash.
                        webservice.Url = SerieE.urlWS + "/cancel.wsdl";
                        Configuracion.CargarError("CancelaCFD_0", "INFO", "Empezando a consumir WS, FK", false);
                        try
                        {
                            cancel cli = new cancel();
                            UUIDS uuids = new UUIDS();
                            uuids.uuids = folios;
                            MemoryStream cer = FileToMemory(SerieE.RutaCertificado + ".pem");
                            MemoryStream key = FileToMemory(SerieE.RutaKEY + ".enc");
                            cli.cer = cer.ToArray();
                            cli.key = key.ToArray();
                            cli.password = SerieE.Clave;
                            cli.username = SerieE.Usuario;
                            cli.UUIDS = uuids;
                            cli.taxpayer_id = Comprobante.Emisor.rfc;
                            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(cli.GetType());
                            // The request and the response are saved as XML in C:\temp, named by
                            // serie, before and after the call. If that folder does not exist, the
                            // writer throws before anything is sent and the catch reports it.
                            System.IO.StreamWriter r = new System.IO.StreamWriter(@"C:\temp\StampToCancelRequest" + Comprobante.serie + ".xml");
                            x.Serialize(r, cli);
                            r.Close();
                            cancelResponse Respuestai = webservice.cancel(cli);
                            x = new System.Xml.Serialization.XmlSerializer(Respuestai.GetType());
                            r = new System.IO.StreamWriter(@"C:\temp\StampToCancelResponse" + Comprobante.serie + ".xml");
                            x.Serialize(r, Respuestai);
                            r.Close();
                            // A non-null CodEstatus is a request-level failure. The method returns
                            // at once with the code and the Acuse text, which skips the closing
                            // log line below.
                            if (Respuestai.cancelResult.CodEstatus != null)
                            {
                                Configuracion.CargarError("CancelaCFD_0", "ERROR", "CODIGO:" + Respuestai.cancelResult.CodEstatus, false);
                                Respuesta.NumError = 1;
                                Respuesta.Descripcion = "CODIGO:" + Respuestai.cancelResult.CodEstatus + " " + Respuestai.cancelResult.Acuse;
                                return Respuesta;
                            }
                            // In this branch 200 and 201 both count as cancelled now.
                            switch (Respuestai.cancelResult.Folios[0].EstatusUUID.Trim())
                            {
                                case "200":
                                case "201":
                                    Respuesta.NumError = 0;
                                    Respuesta.Descripcion = DateTime.Now.ToString();
                                    break;
                                case "202":
                                    Respuesta.NumError = 0;
                                    Respuesta.Descripcion = "El folio ya se había cancelado previamente";
                                    break;
                                case "203":
                                    Respuesta.NumError = 203;
                                    Respuesta.Descripcion = "El comprobante que intenta cancelar no corresponde al contribuyente con el que se ha firmado la solicitud de cancelación";
                                    break;
                                case "204":
                                    Respuesta.NumError = 204;
                                    Respuesta.Descripcion = "El CFDI no aplica para cancelación";
                                    break;
                                case "205":
                                    Respuesta.NumError = 205;
                                    Respuesta.Descripcion = "No se encuentra el folio del CFDI para su cancelación";
                                    break;
                                default:
                                    // Any other code becomes NumError as a number. For example
                                    // "301" gives NumError 301 and a Descripcion ending in " 301".
                                    // A non-numeric code makes int.Parse throw, which the catch
                                    // turns into NumError 1.
                                    Respuesta.NumError = int.Parse(Respuestai.cancelResult.Folios[0].EstatusUUID);
                                    Respuesta.Descripcion = "No se encuentra el folio del CFDI para su cancelación " +
                                        Respuestai.cancelResult.Folios[0].EstatusUUID;
                                    break;

                            }
                        }
                        catch (Exception ex)
                        {
                            Configuracion.CargarError("TimbrandoCFD", "ERROR", ex.Message, false);
                            Respuesta.NumError = 1;
                            Respuesta.Descripcion = ex.Message;
                        }
                        Configuracion.CargarError("TimbrandoCFD", "INFO", "Terminando de consumir WS, SF", false);
                        break;
                }
            }
            return Respuesta;
        }        

        /// <summary>
        /// Loads the stored XML of the invoice and prints a ticket only for invoices whose billing
        /// method is "VELLARO". For other methods it only fills DescripcionBF and Descripcion with
        /// the file name and full path.
        /// </summary>
        public RespuestaFuncion ImprimirCFDTicket(int NumFactura, int NumSerie, int NumTransaccion,
            bool BuzonFiscal, bool Timbrado, string TipoTimbrado, string TipoComprobante)
        {
            ClasseVellaro.FacturaE Comprobante = CargarDatosFacturaElectronica(NumFactura, NumSerie);
            // Respuesta is not recreated here, so NumError keeps whatever an earlier call left.
            // Only the two descriptions are set.
            Respuesta.DescripcionBF = Comprobante.NombreArchivo.Trim();
            Respuesta.Descripcion = BuscarNombreCompletoArchivo(
                Configuracion.RutaXML, 
                Respuesta.DescripcionBF + ".xml");
            if (Comprobante.MetodoFacturacionE == "VELLARO")
            {
                ClasseVellaro.Comprobante Factura = new ClasseVellaro.Comprobante();

                // The file is opened and deserialized outside the try, so a missing file or
                // malformed XML throws to the caller instead of being recorded for the
                // transaction.
                using (Stream stream = new FileStream(Respuesta.Descripcion, FileMode.Open))
                {
                    XmlSerializer xmlF = new XmlSerializer(typeof(ClasseVellaro.Comprobante));
                    Factura = (ClasseVellaro.Comprobante)xmlF.Deserialize(stream);
                }
                try
                {
                    GeneraCFD_Ticket(Factura, NumTransaccion);
                    // A reply of "ERROR" from ImprimirCFDTicket_OK is recorded as an error for the
                    // same transaction.
                    if (ImprimirCFDTicket_OK(NumTransaccion, "OK") == "ERROR")
                        ImprimirCFDTicket_Error(NumTransaccion, "ERROR EN ImprimirCFDTicket_OK");
                }
                catch (Exception ex)
                {
                    ImprimirCFDTicket_Error(NumTransaccion, ex.Message);
                }
            }
            return Respuesta;
        }

        /// <summary>
        /// Moves every XML and PDF file of one invoice from the configured folders into the folder
        /// named RutaXML + "X", keeping each XML file's subfolder. Success sets NumError 0 and an
        /// empty Descripcion. Any failure stops the loop with NumError 1 and the exception text,
        /// and files already moved stay moved.
        /// </summary>
        public RespuestaFuncion MoverFacturaCancelada(int NumFacturaE, string SerieE)
        {
            try
            {
                // Example: SerieE "A " and NumFacturaE 123 give "*_SA_00000123*_*". Serie is
                // trimmed and the number is padded to eight digits, and the search adds ".xml" or
                // ".pdf".
                string Patron = "*_S" + SerieE.Trim() + "_" + NumFacturaE.ToString().Trim().PadLeft(8, '0') + "*_*";
                string[] ficheros = Directory.GetFiles(Configuracion.RutaXML, Patron + ".xml", SearchOption.AllDirectories);
                foreach (string Archivo in ficheros)
                {
                    // The folder is rebuilt from the path's parts, less the file name.
                    string Carpeta = "";
                    string[] CadenaC = Archivo.Split(Path.DirectorySeparatorChar);
                    Array.Resize<string>(ref CadenaC, CadenaC.Length - 1);
                    foreach (string ele in CadenaC) Carpeta = Carpeta + ele + Path.DirectorySeparatorChar;
                    // Replace swaps the RutaXML prefix for RutaXML + "X", so with RutaXML "R" a
                    // file in "R\sub" goes to "RX\sub".
                    Carpeta = Carpeta.Replace(Configuracion.RutaXML, Configuracion.RutaXML + "X");
                    if (Directory.Exists(Carpeta) == false) { Directory.CreateDirectory(Carpeta); }
                    string NuevoArchivo = Archivo.Replace(Configuracion.RutaXML, Configuracion.RutaXML + "X");
                    // File.Move throws if the target already exists, which ends in the catch with
                    // NumError 1.
                    File.Move(Archivo, NuevoArchivo);
                }
                string[] ficherosPDF = Directory.GetFiles(Configuracion.RutaPDF, Patron + ".pdf", SearchOption.AllDirectories);
                foreach (string Archivo in ficherosPDF)
                {
                    // PDFs are found under RutaPDF but moved into RutaXML + "X", with the RutaPDF
                    // part of their path replaced by it.
                    if (Directory.Exists(Configuracion.RutaXML + "X") == false) { Directory.CreateDirectory(Configuracion.RutaXML + "X"); }
                    File.Move(Archivo, Archivo.Replace(Configuracion.RutaPDF, Configuracion.RutaXML + "X"));
                }
                // Clearing Descripcion matters: callers read NumError 0 from here as leave to go
                // on and overwrite Descripcion only in some branches.
                Respuesta.NumError = 0;
                Respuesta.Descripcion = "";
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message;
            }
            return Respuesta;
        }

        /// <summary>
        /// Asks the web service for the monthly report of the emitter RFC for the given year and
        /// month and returns its Value. There is no try here, so service or certificate errors
        /// reach the caller.
        /// </summary>
        public string GeneraReporteMensual(int anio, int mes)
        {
            BuzonFiscalCorporativoWS Cliente = new BuzonFiscalCorporativoWS();
            Cliente.Url = Configuracion.UrlWS;
            X509Certificate cer = new X509Certificate(Configuracion.RutaCertificado, Configuracion.PassCertificado);
            Cliente.ClientCertificates.Add(cer);
            RequestReporteMensualType _RequestReporteMensual = new RequestReporteMensualType();
            _RequestReporteMensual.rfcEmisor = CargarRFCEmisor();
            _RequestReporteMensual.anio = anio;
            _RequestReporteMensual.mes = mes;
            ResponseReporteMensualType RespuestaWS = Cliente.GeneraReporteMensual(_RequestReporteMensual);
            
            return RespuestaWS.Value;
        }

        /// <summary>
        /// Runs FE_CargarFacturaImprimirCFD for the invoice and closes the reader without reading
        /// it. Respuesta changes only when an exception occurs; otherwise it is returned as earlier
        /// calls left it.
        /// </summary>
        public RespuestaFuncion ImprimirCFDx(int NumFactura, int NumSerie, int NumTransaccion)
        {
            objCmd = new SqlCommand("FE_CargarFacturaImprimirCFD", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
            objParam.Value = NumFactura;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);

            try
            {
                // Same rule as in CancelaCFD_0: the shared connection is opened only when closed
                // and stays open afterwards.
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                SqlDataReader objReader = objCmd.ExecuteReader();
                objReader.Close();
            }
            catch (Exception ex)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = ex.Message;
            }
            return Respuesta;
        }
        
        /// <summary>
        /// Builds a RequestGeneraCFDType by calling CargarFacturaVellaro with Cancelacion false and
        /// then filling each part of Remision from its loader. The loaders receive no invoice
        /// numbers, so CargarFacturaVellaro is called before all of them.
        /// </summary>
        protected void CargarDatosFactura(int NumFactura, int NumSerie,
            ref RequestGeneraCFDType Factura, ref string RefID, string TipoComprobante)
        {
            ClasseVellaro.Factura FactF = new ClasseVellaro.Factura();

            CargarFacturaVellaro(NumFactura, NumSerie, ref RefID, false, TipoComprobante);
            
            Factura.Remision = new RemisionComplexType();

            Factura.Remision.InfoBasica = new InfoBasicaComplexType();
            // Each part is replaced by the loader's return value, so what ends up in Remision is
            // exactly what the loader returned.
            Factura.Remision.InfoBasica = CargarInfoBasica();
            Factura.Remision.InfoAdicional = new InfoAdicionalComplexType();
            Factura.Remision.InfoAdicional = CargarInfoAdicional();
            Factura.Remision.Emisor = new EmisorComplexType();
            Factura.Remision.Emisor = CargarEmisor();
            Factura.Remision.DomicilioFiscal = new UbicacionFiscalComplexType();
            Factura.Remision.DomicilioFiscal = CargarDomicilioFiscal();
            Factura.Remision.ExpedidoEn = new UbicacionComplexType();
            Factura.Remision.ExpedidoEn = CargarExpedidoEn();
            Factura.Remision.Receptor = new ReceptorComplexType();
            Factura.Remision.Receptor = CargarReceptor();
            Factura.Remision.DomicilioReceptor = new UbicacionComplexType();
            Factura.Remision.DomicilioReceptor = CargarDomicilioReceptor();
            Factura.Remision.Conceptos =  CargarConceptos();
            Factura.Remision.Impuestos = new ImpuestosComplexType();
            Factura.Remision.Impuestos = CargarImpuestos();

            Factura.Remision.Addenda = new AddendaComplexType();
            Factura.Remision.Addenda = CargarAddenda();
            FactF = null;
        }
        /// <summary>
        /// Fills a ClasseVellaro.Comprobante in place through the ref loaders after
        /// CargarFacturaVellaro. With Cancelacion true, concepts and taxes are skipped, which is
        /// the form CancelaCFD uses. The addenda and Cargar22 run in both cases.
        /// </summary>
        protected void CargarDatosFactura(int NumFactura, int NumSerie, 
            ref Comprobante Comprobante, ref string RefID, bool Cancelacion, string TipoComprobante)
        {
            ClasseVellaro.Factura FactF = new Factura();

            CargarFacturaVellaro(NumFactura, NumSerie, ref RefID, Cancelacion, TipoComprobante);

            CargarInfoBasica(ref Comprobante);
            CargarInfoAdicional(ref Comprobante);
            CargarEmisor(ref Comprobante);
            CargarDomicilioFiscal(ref Comprobante);
            CargarExpedidoEn(ref Comprobante);
            CargarReceptor(ref Comprobante);
            CargarDomicilioReceptor(ref Comprobante);
            if (!Cancelacion)
            {
                CargarConceptos(ref Comprobante);
                CargarImpuestos(ref Comprobante);
            }
            CargarAddenda(ref Comprobante);
            Cargar22(ref Comprobante);
            FactF = null;
        }
    }
}
