/*
 * Records the outcome of invoice generation and mailing steps through stored procedures, writes
 * serialized comprobante objects to XML files in year-month folders, and renders those XML files
 * to PDF with Crystal Reports. The status methods share the class-level objConn, objCmd and
 * objParam fields. They open the connection only when it is closed, log through
 * Configuracion.CargarError, and report success as the string "OK" or "ERROR" instead of throwing.
 * The XML writers serialize with a chosen set of namespace prefixes, then read the whole file back
 * and rewrite it with text replacements. CrearArchivoPDF reads one of those XML files back and can
 * chain to a remission PDF. Both it and CrearArchivoXMLi report through the shared Respuesta
 * field.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Xsl;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

/// Clase que permite generar Comprobantes Fiscales Digitales
/// </summary>
namespace x
{
    partial class ClasseVellaro
    {
        //Error en sistema al crear el xml
        public string GeneraCFD_Error_VerificandoFactura(int NumTransaccion, string Mensaje)
        {
            // Each status method builds a new command into the shared objCmd and objParam fields,
            // replacing whatever command the previous call built.
            objCmd = new SqlCommand("FE_GeneraCFD_Error_VerificandoFactura", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
            objParam.Value = NumTransaccion;
            objCmd.Parameters.Add(objParam);
            // The Char type with no size, together with the null-to-DBNull conversion, applies
            // only here; the other status methods pass Mensaje as VarChar without converting null.
            objParam = new SqlParameter("@Mensaje", SqlDbType.Char);
            objParam.Value = (object)Mensaje ?? DBNull.Value;
            objCmd.Parameters.Add(objParam);

            try
            {
                // The connection string is assigned only while the connection is closed, because
                // SqlConnection rejects changes to it while open. The connection is then left open
                // for later calls on this instance.
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                objCmd.ExecuteNonQuery();
                // Callers learn the outcome only from this string. Database failures are logged
                // and turned into "ERROR" instead of propagating.
                return "OK";
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_Error_VerificandoFactura: NumTransaccion " + NumTransaccion.ToString() + " " + ex.Message, false);
                return "ERROR";
            }
        }

        /// <summary>
        /// Returns the full path of the written file on success and the exception message on
        /// failure. Both are plain strings, so a caller cannot tell them apart by type.
        /// </summary>
        protected string CrearArchivoXML(Comprobante Comprobante, string NombreArchivoXML, bool BuzonFiscal)
        {
            try
            {
                DateTime FechaEmision = Comprobante.fecha;
                string PathArchivoXML;
                System.Xml.Serialization.XmlSerializerNamespaces spaces; 
                System.IO.StreamWriter file;
                System.Xml.Serialization.XmlSerializer serializer; 
                System.IO.StreamReader lectura;
                string textarchivo;
                System.IO.FileStream salida;
                System.IO.StreamWriter escritura; 

                // The folder is the four-digit year followed by the zero-padded month. Month 3
                // pads to "03", giving RutaXML, a separator, the year followed by 03, and a
                // trailing separator.
                PathArchivoXML = Configuracion.RutaXML + System.IO.Path.DirectorySeparatorChar + FechaEmision.Year.ToString() + FechaEmision.Month.ToString().PadLeft(2, '0') + System.IO.Path.DirectorySeparatorChar; 

                    //validar si no existen el path para almacenar los archivos si no existen crearlos
                    if (!System.IO.Directory.Exists(Configuracion.RutaXML)) System.IO.Directory.CreateDirectory(Configuracion.RutaXML); 
                    // The month folder is created on demand, so the first invoice of a month
                    // creates its folder.
                    if (!System.IO.Directory.Exists(PathArchivoXML)) System.IO.Directory.CreateDirectory(PathArchivoXML);

                    //  definir el namespace para la Addenda
                    spaces = new System.Xml.Serialization.XmlSerializerNamespaces();
                    spaces.Add("ns6", "http://www.facturas.example/fec/addenda/1");
                    spaces.Add("schemaLocation", "http://www.sat.gob.mx/cfd/2 http://www.sat.gob.mx/sitio_internet/cfd/2/cfdv22.xsd http://www.facturas.example/fec/addenda/1 http://www.facturas.example/fec/addenda/1/Addenda_FEC_v1.0.xsd");
                    spaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    // BuzonFiscal decides which addenda namespace is bound to ns6 and whether ns13
                    // is declared at all.
                    if (BuzonFiscal)
                    {
                        spaces.Add("ns6", "http://www.buzonfiscal.com/ns/addenda/bf/2");
                        spaces.Add("ns13", "http://www.buzonfiscal.com/bf/ws/bfcorp/2");
                    }
                    else
                        spaces.Add("ns6", "http://www.facturas.example/fec/addenda/1");
                    spaces.Add("ns7", "http://www.sat.gob.mx/psgecfd");
                    spaces.Add("ns8", "http://www.sat.gob.mx/detallista");
                    spaces.Add("ns9", "http://www.sat.gob.mx/terceros");
                    spaces.Add("ns10", "http://www.sat.gob.mx/ecc");
                    spaces.Add("ns12", "http://www.sat.gob.mx/implocal");

                    
                    // The parameter is reused to hold the full path, and that full path is the
                    // value returned at the end.
                    NombreArchivoXML = PathArchivoXML + NombreArchivoXML;
                    // Passing false makes the writer overwrite any existing file of the same name
                    // instead of appending to it.
                    file = new System.IO.StreamWriter(NombreArchivoXML, false);
                    // Using the runtime type means a subclass of Comprobante is serialized with
                    // its own members as well.
                    serializer = new System.Xml.Serialization.XmlSerializer(Comprobante.GetType());
                    // The using block closes the writer and flushes it to disk before the file is
                    // reopened below, so the reread sees the complete document.
                    using (file)
                        serializer.Serialize(file, Comprobante, spaces);

                    lectura = new System.IO.StreamReader(NombreArchivoXML);
                    textarchivo = ""; 

                    // The whole document is held in memory as one string so it can be patched and
                    // written back.
                    textarchivo = lectura.ReadToEnd();
                    lectura.Close(); 

                    // FileMode.Create truncates the existing file, so the patched text replaces
                    // the serialized text entirely. WriteLine adds a trailing newline.
                    salida = new System.IO.FileStream(NombreArchivoXML, System.IO.FileMode.Create, System.IO.FileAccess.Write); 
                    escritura = new System.IO.StreamWriter(salida);
                    escritura.WriteLine(textarchivo.Replace("xmlns:schemaLocation", "xsi:schemaLocation"));
                    escritura.Close();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return NombreArchivoXML;
        }

        //Cargar Error CFat
        public string EnviarCFD_Error(int NumTransaccion, string Mensaje, int NumFactura, int NumSerie, int Estado)
        {
            // The failure is logged before the database call, so the log entry exists even when
            // the stored procedure call fails. A failed call adds a second entry from the catch
            // block.
            Configuracion.CargarError("EnviarCFD", "Error", "Correo NO Enviado: NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString() + " " + Mensaje, false);

            objCmd = new SqlCommand("FE_EnviarCFD_Error", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            // Only NumTransaccion, Estado and Mensaje reach the stored procedure. NumFactura and
            // NumSerie appear only in the log text.
            objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
            objParam.Value = NumTransaccion;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Estado", SqlDbType.Int);
            objParam.Value = Estado;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Mensaje", SqlDbType.VarChar);
            objParam.Value = Mensaje;
            objCmd.Parameters.Add(objParam);

            try
            {
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                objCmd.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("EnviarCFD", "Error", "EnviarCFD_Error: NumTransaccion " + NumTransaccion.ToString() + " " + ex.Message, false);
                return "ERROR";
            }
        }

        /// <summary>
        /// Works like EnviarCFD_Error but under the "Mensaje" log category, without an Estado
        /// parameter, and with a different stored procedure.
        /// </summary>
        public string EnviarCFD_Mensaje(int NumTransaccion, int NumFactura, int NumSerie, string Mensaje)
        {
            Configuracion.CargarError("EnviarCFD", "Mensaje", "NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString() + " Mensaje:" + Mensaje, false);

            // NumFactura and NumSerie are used only in the log line above. The procedure receives
            // NumTransaccion and Mensaje.
            objCmd = new SqlCommand("FE_EnviarCFD_Mensaje", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
            objParam.Value = NumTransaccion;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Mensaje", SqlDbType.VarChar);
            objParam.Value = Mensaje;
            objCmd.Parameters.Add(objParam);

            try
            {
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                objCmd.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("EnviarCFD", "Mensaje", "EnviarCFD_Mensaje: NumTransaccion " + NumTransaccion.ToString() + " " + ex.Message, false);
                return "ERROR";
            }
        }
        
        //Terminar peticion OK
        public string GeneraCFD_OK(int NumTransaccion, int NumFactura, int NumSerie)
        {
            // The success log is written before the stored procedure runs. If the database update
            // then fails, the log shows both the completion entry and the error entry.
            Configuracion.CargarError("GeneraCFD", "OK", "Peticion Terminada: NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString(), false);
            objCmd = new SqlCommand("FE_GeneraCFD_OK", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
            objParam.Value = NumTransaccion;
            objCmd.Parameters.Add(objParam);
            try
            {
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                objCmd.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_OK: NumTransaccion " + NumTransaccion.ToString() + " " + ex.Message, false);
                return "ERROR";
            }
        }

        public string EnviarCFD_OK(int NumTransaccion, int NumFactura, int NumSerie)
        {
            // The mail-sent entry is logged before the database is updated, as in GeneraCFD_OK.
            // Only NumTransaccion is sent to the procedure.
            Configuracion.CargarError("EnviarCFD", "OK", "Correo Enviado: NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString(), false);

            objCmd = new SqlCommand("FE_EnviarCFD_OK", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
            objParam.Value = NumTransaccion;
            objCmd.Parameters.Add(objParam);
            try
            {
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                objCmd.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("EnviarCFD", "Error", "EnviarCFD_OK: NumTransaccion " + NumTransaccion.ToString() + " " + ex.Message, false);
                return "ERROR";
            }
        }

        //Error para terminar peticion
        public string GeneraCFD_Error(int NumTransaccion, string Mensaje, int NumFactura, int NumSerie)
        {
            // Logs the failure with the invoice identifiers, then passes only NumTransaccion and
            // Mensaje to the stored procedure.
            Configuracion.CargarError("GeneraCFD", "Error", "Error al Terminar la Peticion: NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString() + " " + Mensaje, false);

            objCmd = new SqlCommand("FE_GeneraCFD_Error", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
            objParam.Value = NumTransaccion;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Mensaje", SqlDbType.VarChar);
            objParam.Value = Mensaje;
            objCmd.Parameters.Add(objParam);

            try
            {
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }
                objCmd.ExecuteNonQuery();
                return "OK";
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_Error: NumTransaccion " + NumTransaccion.ToString() + " " + ex.Message, false);
                return "ERROR";
            }
        }

        //Metodo que crear el XML para el comprobante serializado
        protected string CrearArchivoXMLi(CFDi.Comprobante Comprobante, string NombreArchivoXML, string TipoTimbrado, bool IncluirNamespaces, bool IncluirAddenda)
        {
            // Builds the same year-month folder as CrearArchivoXML and then hands the actual
            // writing to ComprobanteI_Archivo. It returns either the full path or an error text,
            // following the same convention as CrearArchivoXML.
            try
            {
                DateTime FechaEmision = Comprobante.fecha; 
                string PathArchivoXML;
                PathArchivoXML = Configuracion.RutaXML + System.IO.Path.DirectorySeparatorChar + FechaEmision.Year.ToString() + FechaEmision.Month.ToString().PadLeft(2, '0') + System.IO.Path.DirectorySeparatorChar;
                    
                //validar si no existen el path para almacenar los archivos si no existen crearlos
                if (!System.IO.Directory.Exists(Configuracion.RutaXML)) System.IO.Directory.CreateDirectory(Configuracion.RutaXML);
                if (!System.IO.Directory.Exists(PathArchivoXML)) System.IO.Directory.CreateDirectory(PathArchivoXML);

                NombreArchivoXML = PathArchivoXML + NombreArchivoXML;

                // The shared Respuesta field is replaced by the result object, so other methods
                // that later read Respuesta see this call's outcome.
                Respuesta = ComprobanteI_Archivo(Comprobante, NombreArchivoXML, TipoTimbrado, IncluirNamespaces, IncluirAddenda);
                
                // A nonzero NumError returns the description instead of the path.
                // ComprobanteI_Archivo sets NumError to 1 only when it catches an exception.
                if (Respuesta.NumError != 0)
                {
                    return Respuesta.Descripcion;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return NombreArchivoXML;
        }

        public RespuestaFuncion ComprobanteI_Archivo(CFDi.Comprobante ComprobanteI, string NombreArchivo, string TipoTimbrado, bool IncluirNamespaces, bool IncluirAddenda)
        {
            // A fresh result object is returned on every call. On success this method does not
            // touch NumError or Descripcion.
            RespuestaFuncion Funcion = new RespuestaFuncion();

            try
            {
                if (!System.IO.Directory.Exists(@"C:\temp\")) System.IO.Directory.CreateDirectory(@"C:\temp\");

                System.Xml.Serialization.XmlSerializer serializer;
                System.IO.StreamWriter file;
                System.IO.StreamReader lectura;
                string textarchivo;
                System.IO.FileStream salida;
                System.IO.StreamWriter escritura; 
                System.Xml.Serialization.XmlSerializerNamespaces spaces; 

                serializer = new System.Xml.Serialization.XmlSerializer(ComprobanteI.GetType());
                // This StreamWriter constructor overwrites an existing file at NombreArchivo.
                file = new System.IO.StreamWriter(NombreArchivo);
                spaces = new System.Xml.Serialization.XmlSerializerNamespaces();
                // The cfdi and xsi prefixes are declared in every variant. The remaining
                // declarations depend on IncluirNamespaces, TipoTimbrado and IncluirAddenda.
                spaces.Add("cfdi", "http://www.sat.gob.mx/cfd/3");
                spaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                // There are three schemaLocation variants. With IncluirNamespaces and TipoTimbrado
                // exactly "TF" (a case-sensitive comparison), the full complement-prefix set is
                // declared. With IncluirNamespaces and any other type, only implocal, detallista
                // and ecc are declared, each with its schema listed. Without IncluirNamespaces,
                // only the base comprobante schema is listed.
                if (IncluirNamespaces)
                {
                    if (TipoTimbrado == "TF")
                    {
                        spaces.Add("schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv32.xsd http://www.facturas.example/fec/addenda/1 http://www.facturas.example/fec/addenda/1/Addenda_FEC_v1.0.xsd");
                        spaces.Add("psgecfd", "http://www.sat.gob.mx/psgecfd");
                        spaces.Add("detallista", "http://www.sat.gob.mx/detallista");
                        spaces.Add("terceros", "http://www.sat.gob.mx/terceros");
                        spaces.Add("ecc", "http://www.sat.gob.mx/ecc");
                        spaces.Add("implocal", "http://www.sat.gob.mx/implocal");
                    }
                    else
                    {
                        spaces.Add("implocal", "http://www.sat.gob.mx/implocal");
                        spaces.Add("detallista", "http://www.sat.gob.mx/detallista");
                        spaces.Add("ecc", "http://www.sat.gob.mx/ecc");
                        spaces.Add("schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv32.xsd http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd http://www.sat.gob.mx/implocal http://www.sat.gob.mx/sitio_internet/cfd/implocal/implocal.xsd http://www.sat.gob.mx/ecc http://www.sat.gob.mx/sitio_internet/cfd/ecc/ecc.xsd http://www.facturas.example/fec/addenda/1 http://www.facturas.example/fec/addenda/1/Addenda_FEC_v1.0.xsd");
                    }
                }
                else
                    spaces.Add("schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv32.xsd");

                // The addenda prefix is declared only on request, so documents without an addenda
                // carry no ns6 declaration.
                if (IncluirAddenda)
                    spaces.Add("ns6", "http://www.facturas.example/fec/addenda/1");

                // Closing the writer here flushes the file before it is read back below.
                using (file)
                    serializer.Serialize(file, ComprobanteI, spaces);

                lectura = new System.IO.StreamReader(NombreArchivo);
                textarchivo = ""; 
                textarchivo = lectura.ReadToEnd();
                lectura.Close();

                salida = new System.IO.FileStream(NombreArchivo, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                escritura = new System.IO.StreamWriter(salida);
                // There are three text patches. The first renames the pseudo-prefix attribute to
                // xsi:schemaLocation. The second puts the cfdi prefix on the root start and end
                // tags. The third inserts a schema location for the timbre element in front of the
                // exact text version="1.0" UUID, so it takes effect only when those two attributes
                // are serialized adjacent and in that order.
                escritura.WriteLine(textarchivo.Replace("xmlns:schemaLocation", "xsi:schemaLocation")
                    .Replace("<Comprobante", "<cfdi:Comprobante").Replace("</Comprobante>", "</cfdi:Comprobante>")
                    .Replace("version=\"1.0\" UUID", "xsi:schemaLocation=\"http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/TimbreFiscalDigital/TimbreFiscalDigital.xsd\" version=\"1.0\" UUID"));
                escritura.Close();

            }
            catch (Exception ex)
            {
                Funcion.NumError = 1;
                Funcion.Descripcion = ex.Message;
            }

            return Funcion;
        }

        /// <summary>
        /// Opens the XML file, deserializes it into the plain or the CFDi model depending on
        /// TimbreFiscal, loads a report, exports a PDF, and optionally chains to a remission PDF.
        /// Failures are written to the shared Respuesta field and returned early.
        /// </summary>
        public RespuestaFuncion CrearArchivoPDF(string PathOrigenArchivoXML, string PathDestinoArchivoPDF, bool BuzonFiscal, bool TimbreFiscal, bool CrearRemision, int NumTransaccion)
        {
            string Serie = "";
            // The file is opened before the try block, so a missing or locked XML file raises an
            // exception to the caller instead of setting Respuesta.
            System.IO.FileStream objArchivo = new System.IO.FileStream(PathOrigenArchivoXML, System.IO.FileMode.Open);
            // Drops the last four characters and appends "R.pdf". For example, "F100.pdf" becomes
            // "F100R.pdf". The name must be at least four characters long or Substring throws.
            string PathArchivoRemision = PathDestinoArchivoPDF.Substring(0, PathDestinoArchivoPDF.Length - 4) + "R.pdf";
            try
            {
                System.Xml.Serialization.XmlSerializer myserializer, myserializerTimbreFiscal;
                Comprobante Compro;
                CFDi.Comprobante ComproTimbreFiscal;
                CrystalDecisions.CrystalReports.Engine.ReportDocument Report = null;
                int Folio;
                SerieElectronica SerieElectronica;
                string NombreCarpeta;

                try
                {
                    myserializer = new System.Xml.Serialization.XmlSerializer(typeof(Comprobante));
                    // The CFDi serializer is given the cfd/3 default namespace so that it can read
                    // the prefixed root written by ComprobanteI_Archivo.
                    myserializerTimbreFiscal = new System.Xml.Serialization.XmlSerializer(typeof(CFDi.Comprobante), "http://www.sat.gob.mx/cfd/3");
                    Compro = null;
                    ComproTimbreFiscal = null;

                    // After this step only one of Compro and ComproTimbreFiscal is non-null. Every
                    // later use has to be guarded by the same TimbreFiscal flag.
                    if (!TimbreFiscal)
                        Compro = (Comprobante)myserializer.Deserialize(objArchivo);
                    else
                        ComproTimbreFiscal = (CFDi.Comprobante)myserializerTimbreFiscal.Deserialize(objArchivo);

                    Report = new CrystalDecisions.CrystalReports.Engine.ReportDocument();

                    //Buscar el archivo rpt para cada serie
                    if (!BuzonFiscal)
                    {
                        SerieElectronica = new SerieElectronica();
                        // The folio is parsed with int.Parse. A missing or non-numeric folio
                        // throws and ends in the inner catch. Serie stays empty when the
                        // comprobante has no serie.
                        if (!TimbreFiscal)
                        {
                            if (Compro.serie != null)
                            Serie = Compro.serie.ToString().Trim();
                            Folio = int.Parse(Compro.folio);
                        }
                        else
                        {
                            if (ComproTimbreFiscal.serie != null)
                            Serie = ComproTimbreFiscal.serie.ToString().Trim();
                            Folio = int.Parse(ComproTimbreFiscal.folio);
                        }
                        // The report file depends on the folio and serie through
                        // CargarSerieElectronica, so different series can render with different
                        // layouts.
                        SerieElectronica = CargarSerieElectronica(Folio, Serie.Trim());
                        Report.Load(SerieElectronica.RutaRPT);
                    }
                    else
                        Report.Load(Configuracion.RutaAplicacion + "\\FacturaElectronica.rpt");

                    //Definir el datasource
                    if (!TimbreFiscal)
                        Report.SetDataSource(CreateDataSource(Compro, BuzonFiscal));
                    else
                        Report.SetDataSource(CreateDataSourcei(ComproTimbreFiscal, BuzonFiscal));

                    // The PDF's month folder comes from the comprobante's own date, using the same
                    // year-month scheme as the XML folders.
                    DateTime FechaComprobante = TimbreFiscal ? ComproTimbreFiscal.fecha : Compro.fecha;
                    NombreCarpeta = FechaComprobante.Year.ToString() + FechaComprobante.Month.ToString().PadLeft(2, '0');

                    if (!System.IO.Directory.Exists(Configuracion.RutaPDF + System.IO.Path.DirectorySeparatorChar + NombreCarpeta)) System.IO.Directory.CreateDirectory(Configuracion.RutaPDF + System.IO.Path.DirectorySeparatorChar + NombreCarpeta); 

                    // The PDF is written to RutaPDF, a separator, the year-month folder, and then
                    // the name given as PathDestinoArchivoPDF.
                    Report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, Configuracion.RutaPDF + System.IO.Path.DirectorySeparatorChar + NombreCarpeta + System.IO.Path.DirectorySeparatorChar + PathDestinoArchivoPDF);
                    Report.Close(); 
                    Report = null;
                    // Only Compro is cleared. The PDF stream objArchivo is still open until the
                    // finally block runs.
                    Compro = null;
                          
                        
                    // The comparison trims and upper-cases both sides, so it ignores case and
                    // surrounding spaces.
                    if (Serie.Trim().ToUpper() == Configuracion.SerieElectronicaPistas.Trim().ToUpper())
                    {
                        // A ticket failure is only logged. It does not change Respuesta and does
                        // not stop the remission step.
                        try
                        {
                            GeneraCFD_Ticket(NumTransaccion, Configuracion.RutaPDF + "\\" + PathDestinoArchivoPDF);
                        }
                        catch (Exception ex)
                        {
                            Configuracion.CargarError("GeneraCFD_Ticket", "Error", ex.Message, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The report is closed on failure too. The early return skips the remission
                    // step, while the finally block still closes the XML stream.
                    if (Report != null) Report.Close();
                    Configuracion.CargarError("CrearPDF", "Error", ex.Message, false);
                    Respuesta.NumError = 1;
                    // The description combines the exception message with both paths, so one log
                    // or response line identifies the files involved.
                    Respuesta.Descripcion = ex.Message + " XML:" + PathOrigenArchivoXML + " PDF:" + PathDestinoArchivoPDF;

                    return Respuesta;
                }
            }
            finally
            {
                // Closing here releases the file before the remission methods open the same XML
                // with FileMode.Open again. A second open for writing would fail while this handle
                // is held.
                objArchivo.Close();
                objArchivo = null;
            }
            //Crear el archivo de Remision
            if (CrearRemision)
                if (TimbreFiscal)
                    CrearArchivoPDFRemisioni(PathOrigenArchivoXML, PathArchivoRemision);
                else
                    CrearArchivoPDFRemision(PathOrigenArchivoXML, PathArchivoRemision, BuzonFiscal);

            // On the success path this method never writes Respuesta, so the caller receives
            // whatever the shared field held after earlier calls.
            return Respuesta;
        }

        //Metodo que crea el archivo pdf de la remision para Comprobantes NO timbrados
        public RespuestaFuncion CrearArchivoPDFRemision(string PathOrigenArchivoXML, string PathDestinoArchivoPDF, bool BuzonFiscal)
        {
            System.IO.FileStream objArchivo = new System.IO.FileStream(PathOrigenArchivoXML, System.IO.FileMode.Open);
            try
            {
                try
                {
                    System.Xml.Serialization.XmlSerializer myserializer;
                    Comprobante Compro = null;
                    myserializer = new System.Xml.Serialization.XmlSerializer(typeof(Comprobante));
                    // Deserialization throws if the file holds the CFDi form, and the catch below
                    // turns that into a failure result.
                    Compro = (Comprobante)myserializer.Deserialize(objArchivo);

                    //Nombre del reporte
                    CrystalDecisions.CrystalReports.Engine.ReportDocument Report = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
                    Report.Load(Configuracion.RutaAplicacion + "\\RemisionElectronica.rpt");
                    //Definir el datasource
                    Report.SetDataSource(CreateDataSource(Compro, BuzonFiscal));
                    // The destination name is appended to RutaPDF with a backslash, so the
                    // remission lands beside the month folders rather than inside one.
                    Report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, Configuracion.RutaPDF + "\\" + PathDestinoArchivoPDF);
                    Report.Close();
                    Report = null;
                    Compro = null;
                }
                catch (Exception ex)
                {
                    Configuracion.CargarError("CrearPDFRemision", "Error", ex.Message, false);
                    Respuesta.NumError = 1;
                    // The failure is recorded in the shared Respuesta field, which CrearArchivoPDF
                    // returns to its own caller.
                    Respuesta.Descripcion = ex.Message + " XML:" + PathOrigenArchivoXML + " PDFRemision:" + PathDestinoArchivoPDF;
                    return Respuesta;
                }
            }
            finally
            {
                objArchivo.Close();
                objArchivo = null;
            }

            return Respuesta;
        }

        /// <summary>
        /// This is the CFDi counterpart of CrearArchivoPDFRemision. It reads the XML with the cfd/3
        /// default namespace and always builds the data source with BuzonFiscal set to false.
        /// </summary>
        public RespuestaFuncion CrearArchivoPDFRemisioni(string PathOrigenArchivoXML, string PathDestinoArchivoPDF)
        {
            System.IO.FileStream objArchivo = new System.IO.FileStream(PathOrigenArchivoXML, System.IO.FileMode.Open);
            try
            {
                try
                {
                    System.Xml.Serialization.XmlSerializer myserializer;
                    CFDi.Comprobante Compro = null;
                    myserializer = new System.Xml.Serialization.XmlSerializer(typeof(CFDi.Comprobante), "http://www.sat.gob.mx/cfd/3");
                    Compro = (CFDi.Comprobante)myserializer.Deserialize(objArchivo);

                    //Nombre del reporte
                    CrystalDecisions.CrystalReports.Engine.ReportDocument Report = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
                    Report.Load(Configuracion.RutaAplicacion + "\\RemisionElectronica.rpt");

                    //Definir el datasource
                    Report.SetDataSource(CreateDataSourcei(Compro, false));
                    Report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, Configuracion.RutaPDF + "\\" + PathDestinoArchivoPDF);
                    
                    Report.Close();
                    Report = null;
                    Compro = null;
                }
                catch (Exception ex)
                {
                    Configuracion.CargarError("CrearPDFRemisionI", "Error", ex.Message, false);
                    // As in the non-timbrado version, the failure goes into the shared Respuesta
                    // field, and the early return still runs the finally block.
                    Respuesta.NumError = 1;
                    Respuesta.Descripcion = ex.Message + " XML:" + PathOrigenArchivoXML + " PDFRemisionI:" + PathDestinoArchivoPDF;
                    return Respuesta;
                }
            }
            finally
            {
                // The XML stream is closed whether the export succeeded or failed, which releases
                // the file for any later reader.
                objArchivo.Close();
                objArchivo = null;
            }
            return Respuesta;
        }
    }
}
