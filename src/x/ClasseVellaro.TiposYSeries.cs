/*
 * Builds the data sets, lookups and writes for electronic invoice series and movement reports
 * through stored procedures, and declares the plain data holders that carry configuration, series,
 * invoice and stamping-reply values between them. Every query method puts a new SqlCommand into
 * the shared objCmd field, adds typed parameters through objParam, and runs it on the shared
 * objConn. Several methods first close objConn and rebuild its connection string for a database
 * name BD, also storing it in Configuracion.strConn; others reopen with strConn or reuse whatever
 * connection is already open, so the order of calls decides which database a method reaches.
 * Failures are rethrown, logged and swallowed, or returned in a RespuestaFuncion, depending on the
 * method.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace x
{
    partial class ClasseVellaro
    {
        /// <summary>
        /// Runs FE_ReporteMovimientos for one invoice number and series and copies every returned
        /// row into a "Movimientos" table inside a DataSet named "ReporteMovimientos". Unlike the
        /// other query methods, it never opens objConn, so an earlier call must leave the
        /// connection open on the right database; on a closed connection ExecuteReader throws, and
        /// that error is logged and rethrown below.
        /// </summary>
        protected DataSet CreateDataSourceRM(int NumFactura, int NumSerie)
        {           
            DataTable dtMovimientos = new DataTable("Movimientos");
            DataTable dtGenerales = new DataTable("Generales");
            DataRow drn = null;
            DataSet dsr = new DataSet("ReporteMovimientos");
            // The fill loop writes by position (drn[0] to drn[20]), so this column order is a
            // contract: adding, removing or reordering a column here needs the same change to the
            // indexes below.
            dtMovimientos.Columns.Add(new DataColumn("NumMov", typeof(int)));
            dtMovimientos.Columns.Add(new DataColumn("TipoMov", typeof(int)));            
            dtMovimientos.Columns.Add(new DataColumn("Fecha", typeof(DateTime)));
            dtMovimientos.Columns.Add(new DataColumn("FechaFact", typeof(DateTime)));            
            dtMovimientos.Columns.Add(new DataColumn("Vehiculo", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("Placas", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("Conductor", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("SobreNombre", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("Descripcion", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("Producto", typeof(string)));
            // Volumen and Monto are single precision floats, which hold about seven significant
            // digits, so longer decimal amounts from the reader are rounded when parsed below.
            dtMovimientos.Columns.Add(new DataColumn("Volumen", typeof(float)));
            dtMovimientos.Columns.Add(new DataColumn("Monto", typeof(float)));            
            dtMovimientos.Columns.Add(new DataColumn("Factura", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("RazonSocial", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("Siglas", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("Direccion", typeof(string)));            
            dtMovimientos.Columns.Add(new DataColumn("Colonia", typeof(string)));
            
            dtMovimientos.Columns.Add(new DataColumn("Ciudad", typeof(string)));
            dtMovimientos.Columns.Add(new DataColumn("Estado", typeof(string)));            
            dtMovimientos.Columns.Add(new DataColumn("RFC", typeof(string)));            
            // Reporte_id is not read from the procedure; the loop sets it to the constant 1 on
            // every row.
            dtMovimientos.Columns.Add(new DataColumn("Reporte_id", typeof(int)));            
            
            // objCmd and objParam are fields shared by all methods in this class, so each call
            // replaces the command the previous one left there.
            objCmd = new SqlCommand("FE_ReporteMovimientos", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
            objParam.Value = NumFactura;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
            objParam.Value = NumSerie;
            objCmd.Parameters.Add(objParam);            
            SqlDataReader sdr;
            try
            {
                sdr = objCmd.ExecuteReader();                
            }

            catch (Exception err)
            {
                // The failure is logged under the name "CreateDataSourceRM" before it is rethrown,
                // so the caller still sees the exception and gets no DataSet.
                Configuracion.CargarError("CreateDataSourceRM", "ERROR", err.Message, false);
                throw err;
            }

            // With no rows, the table keeps its 21 columns and is returned empty. The reader is
            // closed however the rows end, a parse error included.
            using (sdr)
            if (sdr.Read())
            {
                // A do/while is used because the Read in the if above has already moved onto the
                // first row; a plain while would skip that row.
                do
                {
                    drn = dtMovimientos.NewRow();
                    // Each typed value goes through ToString and then Parse, so a NULL column
                    // becomes "" and Parse throws a FormatException; numbers and dates are parsed
                    // under the current culture.
                    drn[0] = Int32.Parse(sdr["NumMov"].ToString());
                    drn[1] = Int32.Parse(sdr["TipoMov"].ToString());
                    drn[2] = DateTime.Parse(sdr["Fecha"].ToString());
                    drn[3] = DateTime.Parse(sdr["FechaFact"].ToString());
                    // Text columns are trimmed, so padded char values come out without trailing
                    // spaces, and NULL becomes "".
                    drn[4] = sdr["Vehiculo"].ToString().Trim();                    
                    drn[5] = sdr["Placas"].ToString().Trim();
                    drn[6] = sdr["Conductor"].ToString().Trim();                    
                    drn[7] = sdr["SobreNombre"].ToString().Trim();
                    drn[8] = sdr["Descripcion"].ToString().Trim();                    
                    drn[9] = sdr["Producto"].ToString().Trim();
                    drn[10] = Single.Parse(sdr["Volumen"].ToString());
                    drn[11] = Single.Parse(sdr["Monto"].ToString());                    
                    drn[12] = sdr["Factura"].ToString().Trim();
                    drn[13] = sdr["RazonSocial"].ToString().Trim();                    
                    drn[14] = sdr["Siglas"].ToString().Trim();
                    drn[15] = sdr["Direccion"].ToString().Trim();                    
                    drn[16] = sdr["Colonia"].ToString().Trim();
                    
                    drn[17] = sdr["Ciudad"].ToString().Trim();
                    drn[18] = sdr["Estado"].ToString().Trim();                    
                    drn[19] = sdr["RFC"].ToString().Trim();                    
                    // Every row gets Reporte_id 1, for example three movements all carry 1 in
                    // column 20.
                    drn[20] = 1;                  
                    dtMovimientos.Rows.Add(drn);
                }
                
                while (sdr.Read());
            }

            sdr.Close();
            sdr = null;
            
            // Only the Movimientos table is placed in the returned DataSet.
            dsr.Tables.Add(dtMovimientos);            
            
            
            return dsr;
        }

        /// <summary>
        /// Copies the code and text of the first entry of Resultado.Message into both the BF fields
        /// and the general error fields of Respuesta. Resultado.Message must hold at least one
        /// entry, otherwise the index throws; later entries are ignored.
        /// </summary>
        protected void CargarRespuesta(ref RespuestaFuncion Respuesta, ref Result Resultado)
        {
            Respuesta.NumErrorBF = Resultado.Message[0].code;
            Respuesta.DescripcionBF = Resultado.Message[0].message;
            
            // NumError and Descripcion mirror the BF values, so a caller that only checks NumError
            // sees the same code as one that checks NumErrorBF.
            Respuesta.NumError = Respuesta.NumErrorBF;
            Respuesta.Descripcion = Respuesta.DescripcionBF;
        }

        /// <summary>
        /// Holds invoicing settings as public fields, most of them strings even where they hold
        /// flags or numbers; no method in this class fills or reads it.
        /// </summary>
        public class ConfiguracionFE
        {
            public String MetodoFacturacion;
            public String RutaXML;
            public String RutaPDF;
            public String FuncionHASH;
            public String UrlWS;
            public String RutaCertificado;
            public String PassCertificado;
            public String UsuarioWS;
            public String PassWS;
            public String RutaBitacora;
            public String FacturacionContado;
            public String FacturacionCredito;
            public String AdjuntarReporte;
            public String MantenimientoFacturasCredito;
            public String DesgloseIEPS;
            public String ImprimirFacturasTicket;
            public String PagareEnTicket;
            public String SerieElectronicaPistas;
            public String SitioDescarga;
            public String SMTPHost;
            public String SMTPPort;
            public String SMTPssl;            
            public String eMail;
            public String eMailCC;            
            public String eMailNombre;
            public String eMailUser;
            public String eMailPass;
            /// <summary>
            /// TimeOutMail starts at 60 when nothing else sets it; the other fields start as null
            /// or 0.
            /// </summary>
            public int TimeOutMail = 60;
            public String AutoIniciarPrograma;
            public String RegimenesFiscales;
            public String Monedas;
            public int PERMITIRFACTURACIONINTERNET;
            public int PERMITIREDICIONEMPRESASINTERNET;
            public string SERIEELECTRONICAINTERNET;
            public int CADUCIDADINTERNET;
            public int PERMITIRFACTURACIONLOCALSINLOGUEARSE;
            public int PERMITIREDICIONEMPRESASSINLOGUEARSE;
            public string SERIEELECTRONICALOCALSINLOGUEARSE;
            public int CADUCIDADSINLOGUEARSE;
            public string NOTACREDITODEFAULT;
        }

        /// <summary>
        /// One electronic series record. The CargarSerieElectronica overloads fill it from the
        /// database, and ActualizarSerieElectronica and InsertarSerieElectronica send it back field
        /// by field.
        /// </summary>
        public class SerieElectronica
        {
            public int NumSerieE;
            public string SerieE;
            public int FolioInicial;
            public int FolioFinal;
            public int anoAprobacion;
            public int noAprobacion;
            /// <summary>
            /// noCertificado is set only by the two-argument CargarSerieElectronica, from the
            /// certificate file's serial number, and is never sent back by the update or insert
            /// methods.
            /// </summary>
            public string noCertificado;
            public string RutaCertificado;
            public string RutaKEY;
            public string PassKEY;
            public string RutaRPT;
            /// <summary>
            /// VersionCFD is sent as a TinyInt parameter, so it has to fit in 0 to 255.
            /// </summary>
            public int VersionCFD;
            public string AprobacionVELLARO;
            public string ExpedidoCalle;
            public string ExpedidoColonia;
            public string ExpedidoCiudad;
            public string ExpedidoMunicipio;
            public string ExpedidoEstado;
            public string ExpedidoCodigoPostal;
            public string ProveedorCFDi;
            public string urlWS;
            public string Usuario;
            public string Clave;
            public string Contrato;
        }

        /// <summary>
        /// Result holder for operations that report failure instead of throwing: NumError is 0 for
        /// success and IgualarFoliosConRefId sets 1 plus the message on failure; CargarRespuesta
        /// fills the BF pair.
        /// </summary>
        public class RespuestaFuncion
        {
            public int NumError = 0;
            public string Descripcion;
            public int NumErrorBF = 0;
            public string DescripcionBF;
        }

        /// <summary>
        /// Plain holder of the numbers, names and file names for sending an invoice; it has no
        /// logic of its own.
        /// </summary>
        public class DatosDeEnvio
        {
            public int NumFactura;
            public int NumSerie;
            public int NumFacturaE;
            public string SerieE;
            public string Factura;
            public int TipoFactura;
            public string RazonSocial;            
            public string email;
            public string PaginaWEB;
            public string NombreArchivoXML;
            public string NombreArchivoPDF;
            public string NombreArchivoEdoCta;
        }

        /// <summary>
        /// Plain holder of the data needed to build an invoice: customer, issuing station and place
        /// of issue, payment, totals, dates and the complex-type parts. It has no logic of its own.
        /// </summary>
        public class Factura
        {
            public int NumFactura;
            public int NumSerie;
            public int NumFacturaE;
            public string SerieE;
            public string Serie;
            public string RefID;
            public string RazonSocial;            
            public string Direccion;
            public string Colonia;
            public string Ciudad;
            public string Estado;
            public string Pais;
            public string Telefono;
            public string Fax;
            public string CodigoPostal;
            public string RFC;
            public string Email;
            public string RazonSocialGas;
            public string DireccionGas;
            public string ColoniaGas;
            public string CiudadGas;
            public string MunicipioGas;
            public string EstadoGas;
            public string PaisGas;
            public string CodigoPostalGas;
            public string ExpedidoCalle;
            public string ExpedidoColonia;
            public string ExpedidoCiudad;
            public string ExpedidoMunicipio;
            public string ExpedidoEstado;
            public string ExpedidoCodigoPostal;
            public string RFCGas;
            public string ClavePemexGas;
            public string NumEsGas;
            public string AliasGas;
            public string TelefonoGas;
            public string FaxGas;            
            public string FormaDePago;
            public string metodoDePago;
            public string NumCtaPago;
            public string Moneda;
            /// <summary>
            /// TipoComprobante and TipoComprobanteI have two distinct enum types, the second from
            /// the CFDi namespace, so each must be set from its own type.
            /// </summary>
            public ComprobanteTipoDeComprobante TipoComprobante;
            public CFDi.ComprobanteTipoDeComprobante TipoComprobanteI;
            /// <summary>
            /// Amounts are decimal here, while the movement report above uses float and FacturaE
            /// uses double.
            /// </summary>
            public decimal SubTotal;
            public decimal TotalIVA;
            public decimal IVA;
            public decimal Total;
            public decimal TotalIEPS;            
            public string NumerosDeFolio;
            public string InfoAdicional;
            public DateTime FechaEmision;
            public DateTime FechaVencimiento;
            public DateTime FechaE;            

            /// <summary>
            /// Conceptos is an array reference and starts as null until something assigns it.
            /// </summary>
            public ConceptoComplexType[] Conceptos;
            public ImpuestosComplexType Impuestos;
            public AddendaComplexType Addenda;            
            public CFDi.TimbreFiscalDigital Timbre;   
        }



        /// <summary>
        /// Plain holder of one electronic invoice record with its certificate number, original
        /// string, file name and amounts.
        /// </summary>
        public class FacturaE
        {
            public int NumFacturaE;
            public string SerieE;
            public string noCertificado;
            public DateTime Fecha;
            public string CadenaOriginal;
            public string NombreArchivo;
            public int NumFactura;
            public int NumEmpresa;
            public DateTime Fecha_Emision;
            public string Concepto;
            public int NumUsuario;
            public int Cancelada;
            public double Monto;
            public double MontoPagado;
            public string MetodoFacturacionE;
        }

        /// <summary>
        /// Holds a stamping reply: success flag, incidents, message, and the stamp data such as
        /// uuid, seals and the XML in base64.
        /// </summary>
        public class RespuestaPR
        {
            public String id;
            public bool timbradoOk;
            public String contrato;
            public String[] incidencias;
            public String mensaje;
            /// <summary>
            /// codigo starts as the text "CODIGO DE ERROR", so a reply that never sets it still
            /// carries that text instead of null.
            /// </summary>
            public String codigo = "CODIGO DE ERROR";
            public String version;
            public String uuid;
            public DateTime FechaTimbrado;
            public String selloCFD;
            public String noCertificadoSAT;
            public String selloSAT;
            public String xmlBase64;
        }

        /// <summary>
        /// Holds a cancellation reply: the overall status, one CancelacionesPR entry per cancelled
        /// uuid, and the acknowledgement in base64.
        /// </summary>
        public class RespuestaPRCancelacion
        {
            public bool statusOk;
            public String rfc;
            public String codigo;
            public String mensaje;
            public CancelacionesPR[] cancelaciones;
            public String acuseCancelBase64;
        }

        /// <summary>
        /// Per-uuid result inside a cancellation reply, with its own code and message.
        /// </summary>
        public class CancelacionesPR
        {
            public String uuid;
            public String codigo;
            public String mensaje;
        }

        /// <summary>
        /// Reads one series by its number through FE_CargarSerieElectronica and fills only the
        /// basic fields: series text, folio range, approval data, file paths, PassKEY and RutaRPT.
        /// With no row the caller gets a new SerieElectronica with 0 and null fields, not an
        /// exception.
        /// </summary>
        public SerieElectronica CargarSerieElectronica(int NumSerieE)
        {
            objCmd = new SqlCommand("FE_CargarSerieElectronica",objConn);
            objCmd.CommandType=CommandType.StoredProcedure;
            SqlDataReader sdr;
            SerieElectronica SE = new SerieElectronica();
            objParam = new SqlParameter("@NumSerieE",SqlDbType.Int);
            objParam.Value = NumSerieE;
            objCmd.Parameters.Add(objParam);

            // The connection is opened with strConn only when it is closed; an already open
            // connection is reused with whatever ConnectionString an earlier call set, so a
            // previous switch to another database stays in effect.
            if (objConn.State == ConnectionState.Closed)
            {
               objConn.ConnectionString = strConn;
               objConn.Open();
            }

            sdr=objCmd.ExecuteReader();
            
            // Only the first row is read; any further rows from the procedure are ignored.
            if(sdr.Read())
            {
                // NumSerieE comes from the argument, not from the row, so it is set only when a
                // row was found.
                SE.NumSerieE = NumSerieE;
                SE.SerieE = sdr["SerieE"].ToString().Trim();
                // The integer columns are parsed from trimmed text, so a NULL or non-numeric value
                // throws a FormatException.
                SE.FolioInicial = Int32.Parse(sdr["FolioInicial"].ToString().Trim());
                SE.FolioFinal = Int32.Parse(sdr["FolioFinal"].ToString().Trim());
                SE.anoAprobacion = Int32.Parse(sdr["anoAprobacion"].ToString().Trim());
                SE.noAprobacion = Int32.Parse(sdr["noAprobacion"].ToString().Trim());
                SE.RutaCertificado = sdr["RutaCertificado"].ToString().Trim();
                SE.RutaKEY = sdr["RutaKEY"].ToString().Trim();
                // PassKEY is kept as read here, while the two-argument overload passes it through
                // Configuracion.ConvertToSTR.
                SE.PassKEY = sdr["PassKEY"].ToString().Trim();
                SE.RutaRPT = sdr["RutaRPT"].ToString().Trim();
            }

            sdr.Close();

            return SE;
        }

        /// <summary>
        /// Finds the series by an electronic invoice number and series text through
        /// FE_CargarSerieElectronica2 and fills every field, including place of issue, stamping
        /// provider, web service access and the certificate number. With no row the caller gets an
        /// empty SerieElectronica.
        /// </summary>
        public SerieElectronica CargarSerieElectronica(int NumFacturaE, string SerieE)
        {
            objCmd = new SqlCommand("FE_CargarSerieElectronica2", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            SqlDataReader sdr;
            SerieElectronica SE = new SerieElectronica();
            objParam = new SqlParameter("@NumFacturaE", SqlDbType.Int);
            objParam.Value = NumFacturaE;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@SerieE", SqlDbType.VarChar);
            // SerieE.ToString() throws a NullReferenceException on a null argument before any
            // query is run.
            objParam.Value = SerieE.ToString();
            objCmd.Parameters.Add(objParam);


            // Same open rule as the first overload: the connection is reused if open and reopened
            // with strConn only if closed.
            if (objConn.State == ConnectionState.Closed)
            {
                objConn.ConnectionString = strConn;
                objConn.Open();
            }

            sdr = objCmd.ExecuteReader();

            // The reader is closed however the row ends, a missing certificate included.
            using (sdr)
            if (sdr.Read())
            {
                // Here NumSerieE comes from the row, not from an argument.
                SE.NumSerieE = Int32.Parse(sdr["NumSerieE"].ToString().Trim());
                SE.SerieE = sdr["SerieE"].ToString().Trim();
                SE.FolioInicial = Int32.Parse(sdr["FolioInicial"].ToString().Trim());
                SE.FolioFinal = Int32.Parse(sdr["FolioFinal"].ToString().Trim());
                SE.anoAprobacion = Int32.Parse(sdr["anoAprobacion"].ToString().Trim());
                SE.noAprobacion = Int32.Parse(sdr["noAprobacion"].ToString().Trim());
                SE.RutaCertificado = sdr["RutaCertificado"].ToString().Trim();
                SE.RutaKEY = sdr["RutaKEY"].ToString().Trim();
                // PassKEY and Clave are both passed through Configuracion.ConvertToSTR before
                // being stored.
                SE.PassKEY = Configuracion.ConvertToSTR(sdr["PassKEY"].ToString().Trim());
                SE.RutaRPT = sdr["RutaRPT"].ToString().Trim();
                SE.ExpedidoCalle = sdr["ExpedidoCalle"].ToString().Trim();
                SE.ExpedidoCiudad = sdr["ExpedidoCiudad"].ToString().Trim();
                SE.ExpedidoCodigoPostal = sdr["ExpedidoCodigoPostal"].ToString().Trim();
                SE.ExpedidoColonia = sdr["ExpedidoColonia"].ToString().Trim();
                SE.ExpedidoEstado = sdr["ExpedidoEstado"].ToString().Trim();
                SE.ExpedidoMunicipio = sdr["ExpedidoMunicipio"].ToString().Trim();
                SE.ProveedorCFDi = sdr["ProveedorCFDi"].ToString().Trim();
                SE.urlWS = sdr["urlWS"].ToString().Trim();
                SE.Usuario = sdr["Usuario"].ToString().Trim();
                SE.Clave = Configuracion.ConvertToSTR(sdr["Clave"].ToString().Trim());
                SE.Contrato = sdr["Contrato"].ToString().Trim();

                // The certificate file is read from RutaCertificado. A missing or unreadable file
                // throws a CryptographicException.
                System.Security.Cryptography.X509Certificates.X509Certificate2 Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(SE.RutaCertificado);
                // X509Certificate2.SerialNumber is the serial as a hexadecimal string; it also
                // goes through Configuracion.ConvertToSTR before being stored in noCertificado.
                SE.noCertificado = Configuracion.ConvertToSTR(Cert.SerialNumber);
            }

            sdr.Close();

            return SE;
        }

        /// <summary>
        /// Changes the connection to database BD and fills the dataset from
        /// FE_CargarSeriesElectronicas. Any error is logged, and the dataset is returned empty.
        /// </summary>
        public DataSet CargarSeriesElectronicas(String BD)
        {

            // The command is created before the connection string changes; the SqlCommand holds
            // the objConn reference, so it runs against the database set in the try block.
            objCmd = new SqlCommand("FE_CargarSeriesElectronicas", objConn);
            SqlDataAdapter ada = new SqlDataAdapter(objCmd);
            ada.SelectCommand.CommandType = CommandType.StoredProcedure;            
            DataSet ds = new DataSet();
            try
            {
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                }
                
                // The catalog is BD; the same string is written to Configuracion.strConn, so the
                // switch outlasts this call for any code that reads that field.
                objConn.ConnectionString = Configuracion.strConn = "data source=" + Configuracion.ServidorSQL + ";"
                + "initial catalog=" + BD + ";"
                + "persist security info=True;password=DB_PASSWORD_PLACEHOLDER;user id=SqlAdmin;packet size=4096";                

                objConn.Open();
                ada.Fill(ds);
            }       
            catch (Exception exe)
            {
                Configuracion.CargarError("ClasseVellaro", "ERROR", exe.Message, false);
            }

            return ds;
        }

        /// <summary>
        /// Same steps as CargarSeriesElectronicas but with FE_CargarIgualarFoliosConRefID, and
        /// errors are rethrown to the caller instead of being logged.
        /// </summary>
        public DataSet CargarIgualarFoliosConRefID(String BD)
        {

            objCmd = new SqlCommand("FE_CargarIgualarFoliosConRefID", objConn);
            SqlDataAdapter ada = new SqlDataAdapter(objCmd);
            ada.SelectCommand.CommandType = CommandType.StoredProcedure;            
            DataSet ds = new DataSet();
            try
            {
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                }
                // As in the other BD methods, the rebuilt string also replaces
                // Configuracion.strConn.
                objConn.ConnectionString = Configuracion.strConn = "data source=" + Configuracion.ServidorSQL + ";"
                + "initial catalog=" + BD + ";"
                + "persist security info=True;password=DB_PASSWORD_PLACEHOLDER;user id=SqlAdmin;packet size=4096";                

                objConn.Open();
                ada.Fill(ds);
            }
            catch (Exception exe)
            {
                throw exe;
            }

            return ds;
        }

        /// <summary>
        /// Records the given version string through the
        /// ActualizaVersionFacturacionElectronicaVELLARO procedure. Failures are only written to
        /// the log, and the caller is not told about them.
        /// </summary>
        public void VerificarVersionFacturacionElectronicaVELLARO(String Version)
        {                        
            objCmd = new SqlCommand("ActualizaVersionFacturacionElectronicaVELLARO", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;            
            // No Size is set, so the Char parameter takes its length from the value passed in.
            objParam = new SqlParameter("@Version", SqlDbType.Char);
            objParam.Value = Version;
            objCmd.Parameters.Add(objParam);

            try
            {
                // The connection is always closed and reopened with strConn, replacing any
                // ConnectionString an earlier BD method left on objConn.
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                }

                objConn.ConnectionString = strConn;
                objConn.Open();                
                objCmd.ExecuteNonQuery();
            }

            catch (Exception exe)
            {
                Configuracion.EscribirENBitacora(exe.Message);
            }                     
        }

        /// <summary>
        /// Sends every SerieElectronica field except noCertificado, NumSerieE included, to
        /// FE_ActualizarSerieElectronica on database BD. Errors are rethrown to the caller.
        /// </summary>
        public void ActualizarSerieElectronica(SerieElectronica SE, string BD)
        {
            objCmd = new SqlCommand("FE_ActualizarSerieElectronica", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@NumSerieE", SqlDbType.Int);
            objParam.Value = SE.NumSerieE;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@SerieE", SqlDbType.VarChar);
            objParam.Value = SE.SerieE;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@FolioInicial", SqlDbType.Int);
            objParam.Value = SE.FolioInicial;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@FolioFinal", SqlDbType.Int);
            objParam.Value = SE.FolioFinal;
            objCmd.Parameters.Add(objParam);
        
            objParam = new SqlParameter("@anoAprobacion", SqlDbType.Int);
            objParam.Value = SE.anoAprobacion;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@noAprobacion", SqlDbType.Int);
            objParam.Value = SE.noAprobacion;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@RutaCertificado", SqlDbType.VarChar);
            objParam.Value = SE.RutaCertificado;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@RutaKEY", SqlDbType.VarChar);
            objParam.Value = SE.RutaKEY;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@PassKEY", SqlDbType.VarChar);
            // PassKEY and Clave are sent as they are held, so a series loaded by the two-argument
            // overload sends the values already passed through ConvertToSTR.
            objParam.Value = SE.PassKEY;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@RutaRPT", SqlDbType.VarChar);
            objParam.Value = SE.RutaRPT;
            objCmd.Parameters.Add(objParam);
            // A VersionCFD outside 0 to 255 fails when the command runs, not here.
            objParam = new SqlParameter("@VersionCFD", SqlDbType.TinyInt);
            objParam.Value = SE.VersionCFD;
            objCmd.Parameters.Add(objParam);
            // A null AprobacionVELLARO is stored as "" here. The insert method uses a single
            // space instead.
            if (SE.AprobacionVELLARO == null) SE.AprobacionVELLARO = "";
            objParam = new SqlParameter("@AprobacionVELLARO", SqlDbType.VarChar);
            objParam.Value = SE.AprobacionVELLARO;
            objCmd.Parameters.Add(objParam);
            // The remaining strings are passed as they are; a parameter whose Value is null is
            // sent as not supplied, which fails unless the procedure gives that parameter a
            // default.
            objParam = new SqlParameter("@ExpedidoCalle", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoCalle;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoColonia", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoColonia;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoCiudad", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoCiudad;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoMunicipio", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoMunicipio;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoEstado", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoEstado;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoCodigoPostal", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoCodigoPostal;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ProveedorCFDi", SqlDbType.VarChar);
            objParam.Value = SE.ProveedorCFDi;
            objCmd.Parameters.Add(objParam);            
            objParam = new SqlParameter("@urlWS", SqlDbType.VarChar);
            objParam.Value = SE.urlWS;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Usuario", SqlDbType.VarChar);
            objParam.Value = SE.Usuario;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Clave", SqlDbType.VarChar);
            objParam.Value = SE.Clave;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Contrato", SqlDbType.VarChar);
            objParam.Value = SE.Contrato;
            objCmd.Parameters.Add(objParam);            
           
            try
            {
                // An open connection is closed first because the connection string cannot be
                // changed while it is open.
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                }
                                              
                // Switches objConn and Configuracion.strConn to database BD before running the
                // update.
                objConn.ConnectionString = Configuracion.strConn = "data source=" + Configuracion.ServidorSQL + ";"
                + "initial catalog=" + BD + ";"
                + "persist security info=True;password=DB_PASSWORD_PLACEHOLDER;user id=SqlAdmin;packet size=4096";                
                objConn.Open();
                
                objCmd.ExecuteNonQuery();     
            }
    
            catch (Exception exe)
            {
                throw exe;
            }     
        }

        /// <summary>
        /// Same field set as ActualizarSerieElectronica except NumSerieE, which is not sent to
        /// FE_InsertarSerieElectronica; no new number is read back into SE.
        /// </summary>
        public void InsertarSerieElectronica(SerieElectronica SE, string BD)
        {
            objCmd = new SqlCommand("FE_InsertarSerieElectronica", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;
            objParam = new SqlParameter("@SerieE", SqlDbType.VarChar);
            objParam.Value = SE.SerieE;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@FolioInicial", SqlDbType.Int);
            objParam.Value = SE.FolioInicial;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@FolioFinal", SqlDbType.Int);
            objParam.Value = SE.FolioFinal;
            objCmd.Parameters.Add(objParam);            
            objParam = new SqlParameter("@anoAprobacion", SqlDbType.Int);
            objParam.Value = SE.anoAprobacion;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@noAprobacion", SqlDbType.Int);
            objParam.Value = SE.noAprobacion;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@RutaCertificado", SqlDbType.VarChar);
            objParam.Value = SE.RutaCertificado;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@RutaKEY", SqlDbType.VarChar);
            objParam.Value = SE.RutaKEY;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@PassKEY", SqlDbType.VarChar);
            objParam.Value = SE.PassKEY;
            objCmd.Parameters.Add(objParam);            
            objParam = new SqlParameter("@RutaRPT", SqlDbType.VarChar);
            objParam.Value = SE.RutaRPT;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@VersionCFD", SqlDbType.TinyInt);
            objParam.Value = SE.VersionCFD;
            // The null check below changes SE itself, so after the call the caller's
            // AprobacionVELLARO holds " " instead of null.
            objCmd.Parameters.Add(objParam);
            // A null AprobacionVELLARO becomes a single space on insert, not "".
            if (SE.AprobacionVELLARO == null) SE.AprobacionVELLARO = " ";
            objParam = new SqlParameter("@AprobacionVELLARO", SqlDbType.VarChar);
            objParam.Value = SE.AprobacionVELLARO;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoCalle", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoCalle;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoColonia", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoColonia;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoCiudad", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoCiudad;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoMunicipio", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoMunicipio;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoEstado", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoEstado;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ExpedidoCodigoPostal", SqlDbType.VarChar);
            objParam.Value = SE.ExpedidoCodigoPostal;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@ProveedorCFDi", SqlDbType.VarChar);
            objParam.Value = SE.ProveedorCFDi;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@urlWS", SqlDbType.VarChar);
            objParam.Value = SE.urlWS;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Usuario", SqlDbType.VarChar);
            objParam.Value = SE.Usuario;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Clave", SqlDbType.VarChar);
            objParam.Value = SE.Clave;
            objCmd.Parameters.Add(objParam);
            objParam = new SqlParameter("@Contrato", SqlDbType.VarChar);
            objParam.Value = SE.Contrato;
            objCmd.Parameters.Add(objParam);

            try
            {
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                }

                // Switches objConn and Configuracion.strConn to database BD before running the
                // insert.
                objConn.ConnectionString = Configuracion.strConn = "data source=" + Configuracion.ServidorSQL + ";"
                + "initial catalog=" + BD + ";"
                + "persist security info=True;password=DB_PASSWORD_PLACEHOLDER;user id=SqlAdmin;packet size=4096";
                objConn.Open();

                objCmd.ExecuteNonQuery();
            }

            catch (Exception exe)
            {
                throw exe;
            }
        }

        /// <summary>
        /// Runs FE_IgualarFoliosConRefId without parameters on strConn and reports the outcome in a
        /// RespuestaFuncion instead of throwing: NumError 0 on success, or 1 with the exception
        /// message in Descripcion after logging through CargarError.
        /// </summary>
        public RespuestaFuncion IgualarFoliosConRefId()
        {
            RespuestaFuncion Respuesta = new RespuestaFuncion();

            objCmd = new SqlCommand("FE_IgualarFoliosConRefId", objConn);
            objCmd.CommandType = CommandType.StoredProcedure;

            try
            {
                if (objConn.State == ConnectionState.Open)
                {
                    objConn.Close();
                }

                // Reopens with strConn, so a database switch made by an earlier BD method applies
                // here only if it also reached strConn.
                objConn.ConnectionString = strConn;
                objConn.Open();

                objCmd.ExecuteNonQuery();

                // NumError is already 0 from the constructor; setting it again marks success only
                // after ExecuteNonQuery returned.
                Respuesta.NumError = 0;                
            }

            catch (Exception exe)
            {
                Configuracion.CargarError("IgualarFoliosConRefId", "Error", exe.Message, false);
                Respuesta.NumError = 1;
                Respuesta.Descripcion = exe.Message;
            }

               return Respuesta;    
    }

    }
}
