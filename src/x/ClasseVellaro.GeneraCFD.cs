/*
 * Drives an invoice record through electronic voucher generation, stamping, file lookup, queueing
 * and email delivery, and checks the signing certificate and key used along the way. GeneraCFD
 * chooses which steps to run from Estado; GeneraCFD_0 either calls the BuzonFiscal web service or
 * assigns a folio locally through DameSiguienteFolio and VerificarKEY. Every step reports through
 * the shared Respuesta field, and each later step runs only while Respuesta.NumError is still
 * zero. Database calls reuse the shared objConn, objCmd and objParam fields and open the
 * connection only when it is closed. GeneraCFD_0 also replaces FacturaVellaro, which the later
 * steps of GeneraCFD read.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ThoughtWorks.QRCode.Codec;
using System.Xml.Schema;

namespace x
{
	partial class ClasseVellaro
	{
		/// <summary>
		/// Runs the pipeline from the step that Estado names and returns the shared Respuesta.
		/// Cases 0, 1 and 3 run GeneraCFD_0, GeneraCFD_2 (skipped for BuzonFiscal), GeneraCFD_4 and
		/// GeneraCFD_6. Cases 2 and 5 start at GeneraCFD_2, cases 4 and 7 at GeneraCFD_4, and cases
		/// 6 and 9 at GeneraCFD_6. Each step runs only if the one before it left NumError at 0. If
		/// EnviarEmail is set, a successful run ends by queueing the invoice with
		/// EnviarCFDBandejaSalida.
		/// </summary>
		public RespuestaFuncion 	GeneraCFD(int NumFactura, int NumSerie, int NumTransaccion, bool BuzonFiscal, bool Timbrado, string TipoTimbrado, int Estado, bool EnviarEmail, bool CrearRemision, string TipoComprobante)
		{
			SerieElectronica SerieE;
			// With BuzonFiscal, Estado 2 is handled as 0. Case 2 skips GeneraCFD_0, but with
			// BuzonFiscal that method is the one that calls the web service.
			if (BuzonFiscal == true && Estado == 2 )
				Estado = 0;

			// Estado 8, and any value without a case, runs no step and returns Respuesta
			// unchanged.
			switch (Estado) 
			{
				case(0):
				case(1):
				case(3):
					// GeneraCFD_0 replaces Respuesta and FacturaVellaro with new objects. The
					// checks that follow therefore read only the results of this run.
					GeneraCFD_0(NumFactura, NumSerie, NumTransaccion, BuzonFiscal, Timbrado, TipoTimbrado, TipoComprobante);
					if (Respuesta.NumError == 0) 
					{
						if (BuzonFiscal == false)
							GeneraCFD_2(NumFactura, NumSerie, NumTransaccion, Timbrado, TipoTimbrado, TipoComprobante);
						
						if (Respuesta.NumError == 0) 
						{
							// The XML path comes from Respuesta.Descripcion and the base file name
							// from DescripcionBF, as the previous step left them. The PDF name is
							// that base name plus ".pdf".
							GeneraCFD_4(Respuesta.Descripcion, Respuesta.DescripcionBF + ".pdf", BuzonFiscal, Timbrado, NumTransaccion, NumFactura, NumSerie, CrearRemision);
							if (Respuesta.NumError == 0) 
							{
                                SerieE = new SerieElectronica();
                                // The series record is looked up by the folio and series that the
                                // earlier steps stored in FacturaVellaro. Its noCertificado is
                                // then passed to GeneraCFD_6.
                                SerieE = CargarSerieElectronica(FacturaVellaro.NumFacturaE, FacturaVellaro.SerieE.Trim());
                                if (BuzonFiscal == true) SerieE.noCertificado = "00000000000000000000";
                                GeneraCFD_6(NumFactura, NumSerie, FacturaVellaro.NumFacturaE, FacturaVellaro.SerieE, NumTransaccion, SerieE.noCertificado, FacturaVellaro.FechaE, "", "");
								if (Respuesta.NumError == 0) 
								{
									// EnviarCFDBandejaSalida rethrows database errors, so a
									// failure here reaches the caller as an exception instead of
									// through Respuesta.
									if (EnviarEmail == true)
                                        EnviarCFDBandejaSalida(NumFactura, NumSerie, TipoComprobante);
								}
								else {}
							}
							else {}
						}
						else {}
					}
					else {}
					
					break;
				
				case(2):
				case(5):
					// These cases do not run GeneraCFD_0, so Respuesta and FacturaVellaro keep
					// whatever an earlier call left in them.
					GeneraCFD_2(NumFactura, NumSerie, NumTransaccion, Timbrado, TipoTimbrado, TipoComprobante);
					if (Respuesta.NumError == 0) 
					{
						GeneraCFD_4(Respuesta.Descripcion, Respuesta.DescripcionBF + ".pdf", BuzonFiscal, Timbrado, NumTransaccion, NumFactura, NumSerie, CrearRemision);
						if (Respuesta.NumError == 0) 
						{
                            SerieE = new SerieElectronica();
                            SerieE = CargarSerieElectronica(FacturaVellaro.NumFacturaE, FacturaVellaro.SerieE.Trim());
                            if (BuzonFiscal == true) SerieE.noCertificado = "00000000000000000000";
                            GeneraCFD_6(NumFactura, NumSerie, FacturaVellaro.NumFacturaE, FacturaVellaro.SerieE, NumTransaccion, SerieE.noCertificado, FacturaVellaro.FechaE, "", "");
							if (Respuesta.NumError == 0) 
							{
								if (EnviarEmail == true) 
                                    EnviarCFDBandejaSalida(NumFactura, NumSerie, TipoComprobante);
							}
							else {}
						}
						else {}
					}
					else {}
					break;
				
				case(4): //si ponen estado = 4, es porque existe el archivo para buzon fiscal, pero no existe la transaccion o se borro la transaccion
				case(7): //si ponen estado = 7, es porque existe el archivo del VELLARO, pero no existe la transaccion o se borro la transaccion
					FacturaE FacturaElectronica;
					// Without a transaction, the file names and the folio are reloaded from the
					// stored electronic invoice rather than from FacturaVellaro.
					FacturaElectronica = CargarDatosFacturaElectronica(NumFactura, NumSerie);
					Respuesta.DescripcionBF = FacturaElectronica.NombreArchivo.Trim();
					// BuscarNombreCompletoArchivo returns the full path and also sets Respuesta.
					// When no file matches, it returns "ERROR" and sets NumError to 3.
					Respuesta.Descripcion = BuscarNombreCompletoArchivo(Configuracion.RutaXML, Respuesta.DescripcionBF + ".xml");
					
					GeneraCFD_4(Respuesta.Descripcion, Respuesta.DescripcionBF + ".pdf", BuzonFiscal, Timbrado, NumTransaccion, NumFactura, NumSerie, CrearRemision);
					if (Respuesta.NumError == 0) 
					{
                        SerieE = new SerieElectronica();
                        SerieE = CargarSerieElectronica(FacturaElectronica.NumFacturaE, FacturaElectronica.SerieE.Trim());
                        if (BuzonFiscal == true) SerieE.noCertificado = "00000000000000000000";
                        GeneraCFD_6(NumFactura, NumSerie, FacturaElectronica.NumFacturaE, FacturaElectronica.SerieE, NumTransaccion, SerieE.noCertificado, FacturaElectronica.Fecha, "", "");
						if (Respuesta.NumError == 0) 
						{
							if (EnviarEmail == true) 
                                EnviarCFDBandejaSalida(NumFactura, NumSerie, TipoComprobante);
						}
						else {}
					}
					else {}
					break;

				case(6): //si ponen estado = 6, es porque existe la transaccion de buzon fiscal, y ya fue enviado, pero no se hizo un PDF
                case(9): //si ponen estado = 9, es porque existe la transaccion de VELLARO, y ya fue enviado, pero no se hizo un PDF
					// Only GeneraCFD_6 runs, using the folio, series and date of the stored
					// electronic invoice.
					FacturaE FacturaElectronica2 = CargarDatosFacturaElectronica(NumFactura, NumSerie);
                    SerieElectronica SerieE2 = new SerieElectronica();
                    SerieE2 = CargarSerieElectronica(FacturaElectronica2.NumFacturaE, FacturaElectronica2.SerieE.Trim());
                    if (BuzonFiscal == true) SerieE2.noCertificado = "00000000000000000000";
                    GeneraCFD_6(NumFactura, NumSerie, FacturaElectronica2.NumFacturaE, FacturaElectronica2.SerieE, NumTransaccion, SerieE2.noCertificado, FacturaElectronica2.Fecha, "", "");
					if (Respuesta.NumError == 0) 
					{
						if (EnviarEmail == true) 
                            EnviarCFDBandejaSalida(NumFactura, NumSerie, TipoComprobante);
					}
					else {}
					break;

				case(8):
					break;
			}
			
			// Callers read the outcome from the returned NumError and Descripcion; 0 means every
			// step that ran succeeded.
			return Respuesta;
		}
		/// <summary>
		/// Sends the invoice email and records the outcome against NumTransaccion. If data loading
		/// fails, a send-data row is missing, a file is not found or EnviarMail leaves NumError
		/// non-zero, the flow ends in EnviarCFD_Error. Respuesta is not reset here, so NumError
		/// must be 0 on entry for any mail to go out.
		/// </summary>
		public RespuestaFuncion EnviarCFD(int NumFactura, int NumSerie, int NumTransaccion, string TipoComprobante)
		{
			DatosDeEnvio DeEnvio_Email = new DatosDeEnvio();
			try 
			{
				DeEnvio_Email = CargarDatosDeEnvio(NumFactura, NumSerie, TipoComprobante);
			} 
			catch (Exception e)
			{
				// CargarDatosDeEnvio sets NumError to 3 before it rethrows; this handler replaces
				// that code with 1.
				Respuesta.NumError = 1;
				Respuesta.Descripcion = e.Message;
			}

            if (Respuesta.NumError == 0)
            {

                bool AdjuntaReporte = false;

                // The movements report is attached only for TipoFactura 2, 4 or 6 with
                // AdjuntarReporte set to "SI". AdjuntaReporte becomes true only if the PDF export
                // succeeds.
                if ((DeEnvio_Email.TipoFactura == 2 || DeEnvio_Email.TipoFactura == 4 || DeEnvio_Email.TipoFactura == 6) && Configuracion.AdjuntarReporte == "SI")
                {
                    AdjuntaReporte = CrearReporteMovimientosFactura(NumFactura, NumSerie);
                }
                
                //Mandar email...
				EnviarMail(
					"Factura Electronica " + DeEnvio_Email.Factura,
					DeEnvio_Email.RazonSocial,
					DeEnvio_Email.Factura,
					DeEnvio_Email.email,
					DeEnvio_Email.NombreArchivoPDF.Trim(),
					DeEnvio_Email.NombreArchivoXML.Trim(),
					"",
                    AdjuntaReporte
					);

				// On success, two records are written in order: first the "EMAIL ENVIADO" message,
				// then the OK status.
				if (Respuesta.NumError == 0)
				{
					EnviarCFD_Mensaje(NumTransaccion, NumFactura, NumSerie, "EMAIL ENVIADO");
					EnviarCFD_OK(NumTransaccion, NumFactura, NumSerie);
					return Respuesta;
				}
			}
				
			//Hubo un error
			EnviarCFD_Error(NumTransaccion, Respuesta.Descripcion, NumFactura, NumSerie, Respuesta.NumError);
			return Respuesta;
		}

        /// <summary>
        /// Loads ReporteMovimientosFactura.rpt from the application folder, binds it to
        /// CreateDataSourceRM's data for the invoice and exports it as a PDF. It returns false
        /// after logging any exception from those steps, and true otherwise.
        /// </summary>
        protected bool CrearReporteMovimientosFactura(int NumFactura, int NumSerie)
        { 
            CrystalDecisions.CrystalReports.Engine.ReportDocument Report = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
            try {

                Report.Load(Configuracion.RutaAplicacion + "\\ReporteMovimientosFactura.rpt");

				Report.SetDataSource(CreateDataSourceRM(NumFactura, NumSerie));

				// Every call writes to the same output path, so each export replaces the previous
				// one.
				Report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, "C:\\temp\\ReporteMovimientosFactura.pdf");

            }
            catch (Exception e)
            {
                Configuracion.CargarError("CrearReporteMovimientosFactura", "Error", e.Message, false);
                return false;
            }
            finally
            {
                // The report is closed whether the export succeeded or not.
                Report.Close();
                Report = null;
            }

            return true;
        }

		/// <summary>
		/// Runs the FE_EnviarCFDBandejaSalida stored procedure for the invoice and voucher type. On
		/// error it logs, sets NumError to 1 and rethrows, so a normal return always carries the
		/// Respuesta it was given.
		/// </summary>
		public RespuestaFuncion EnviarCFDBandejaSalida(int NumFactura, int NumSerie, string TipoComprobante)
		{
			objCmd = new SqlCommand("FE_EnviarCFDBandejaSalida", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
			objParam.Value = NumFactura;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
			objParam.Value = NumSerie;
			objCmd.Parameters.Add(objParam);

            objParam = new SqlParameter("@TipoComprobante", SqlDbType.Char); 
            objParam.Value = TipoComprobante;
            objCmd.Parameters.Add(objParam);

			try 
			{
				
				// An open connection is reused as it is; the connection string is assigned only
				// before opening a closed one.
				if (objConn.State == ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				
			} 
			catch (Exception e)
			{
				Configuracion.CargarError("EnviarCFDBandejaSalida", "ERROR", e.Message, false);
				Respuesta.NumError = 1;
				Respuesta.Descripcion = e.Message;
				throw(e);
			}

			return Respuesta;
		}

        /// <summary>
        /// Sends the same email as the four-parameter EnviarCFD, but writes no transaction message
        /// or status. It returns Respuesta exactly as EnviarMail leaves it.
        /// </summary>
        public RespuestaFuncion EnviarCFD(int NumFactura, int NumSerie, string TipoComprobante)
        {
            DatosDeEnvio DeEnvio_Email = new DatosDeEnvio();
            try
            {
                DeEnvio_Email = CargarDatosDeEnvio(NumFactura, NumSerie, TipoComprobante);
            }
            catch (Exception e)
            {
                Respuesta.NumError = 1;
                Respuesta.Descripcion = e.Message;
            }

            if (Respuesta.NumError == 0)
            {

                bool AdjuntaReporte = false;

                if ((DeEnvio_Email.TipoFactura == 2 || DeEnvio_Email.TipoFactura == 4 || DeEnvio_Email.TipoFactura == 6) && Configuracion.AdjuntarReporte == "SI")
                {
                    AdjuntaReporte = CrearReporteMovimientosFactura(NumFactura, NumSerie);
                }

                //Mandar email...
                EnviarMail(
                    "Factura Electronica " + DeEnvio_Email.Factura,
                    DeEnvio_Email.RazonSocial,
                    DeEnvio_Email.Factura,
                    DeEnvio_Email.email,
                    DeEnvio_Email.NombreArchivoPDF.Trim(),
                    DeEnvio_Email.NombreArchivoXML.Trim(),
                    "",
                    AdjuntaReporte
                    );

            }

            return Respuesta;
        }

		/// <summary>
		/// Reads one row of send data for the invoice and resolves the PDF and XML names to full
		/// paths under RutaPDF and RutaXML. When no row comes back, it returns an empty
		/// DatosDeEnvio and sets NumError to 4.
		/// </summary>
		protected DatosDeEnvio CargarDatosDeEnvio(int NumFactura, int NumSerie, string TipoComprobante)
		{
			// Only "I" selects the FE_EnviarCFD_CargarDatosDeEnvio procedure. Any other value,
			// including null, selects the NC procedure.
			if (TipoComprobante == "I")
				objCmd = new SqlCommand("FE_EnviarCFD_CargarDatosDeEnvio", objConn);
			else
				objCmd = new SqlCommand("FE_EnviarCFD_CargarDatosDeEnvioNC", objConn);

			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
			objParam.Value = NumFactura;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
			objParam.Value = NumSerie;
			objCmd.Parameters.Add(objParam);
			SqlDataReader Datos;

			try 
			{
				
				if (objConn.State == ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				Datos =  objCmd.ExecuteReader();
			} 
			catch (Exception e)
			{
				Configuracion.CargarError("EnviarCFD", "ERROR", e.Message, false);
				Respuesta.NumError = 3;
				Respuesta.Descripcion = e.Message;
				throw(e);
			}

			DatosDeEnvio Mail = new DatosDeEnvio();
			// Only the first row is read; any further rows are ignored.
			if (Datos.Read())
			{
				Mail.email = Datos["email"].ToString();
				Mail.Factura = Datos["Factura"].ToString();
                Mail.NombreArchivoPDF = BuscarNombreCompletoArchivo(Configuracion.RutaPDF, Datos["NombreArchivoPDF"].ToString().Trim() + ".pdf");
                // A missing PDF keeps its error: the XML is only looked up once the PDF is found.
                if (Respuesta.NumError == 0) Mail.NombreArchivoXML = BuscarNombreCompletoArchivo(Configuracion.RutaXML, Datos["NombreArchivoXML"].ToString().Trim() + ".xml");
				Mail.NumFactura = int.Parse(Datos["NumFactura"].ToString());
				Mail.NumFacturaE = int.Parse(Datos["NumFacturaE"].ToString());
				Mail.NumSerie = int.Parse(Datos["NumSerie"].ToString());
                // A missing or non-numeric TipoFactura is ignored, leaving the field at its
                // default, so the report attachment rule does not match. The int.Parse calls above
                // it throw on such values.
                try
                {
                    Mail.TipoFactura = int.Parse(Datos["TipoFactura"].ToString());
                }
                catch { }
                Mail.PaginaWEB = Datos["PaginaWEB"].ToString();
				Mail.RazonSocial = Datos["RazonSocial"].ToString();
				Mail.SerieE = Datos["SerieE"].ToString();
			}
			else
			{
				Respuesta.NumError = 4;
				Respuesta.Descripcion = "EMAIL NO ENVIADO, NO SE ENCONTRADON DATOS PARA EL ENVIO";
			}
			Datos.Close();

			return Mail;
		}

		/// <summary>
		/// Resolves a bare file name to a full path by searching Path and all of its subfolders,
		/// and sets Respuesta to match the outcome. For example, "ABC.xml" stored in a subfolder of
		/// RutaXML yields that file's full path, with NumError 0.
		/// </summary>
		protected string BuscarNombreCompletoArchivo(string Path, string NombreArchivo)
		{
            //si no se especifico el archivo, se regresa Vacio
            if (NombreArchivo.Trim() == "" || NombreArchivo.Trim().ToUpper() == "VACIO.XML")
            {
                Respuesta.NumError = 0;
                Respuesta.Descripcion = "";
                return "";
            }

			DirectoryInfo dir = new DirectoryInfo(Path);
			// GetFiles treats * and ? in NombreArchivo as wildcards. It throws if Path does not
			// exist.
			FileInfo[] fileN = dir.GetFiles(NombreArchivo, SearchOption.AllDirectories);

			// The loop returns on its first pass, so only the first match GetFiles returns is
			// used.
			foreach(FileInfo fname in fileN)
			{
				Respuesta.NumError = 0;
				Respuesta.Descripcion = fname.FullName;
				return fname.FullName;
			}

			// Callers get the text "ERROR" instead of a path, together with NumError 3 and a
			// message that starts with "NO SE ENCONTRO".
			Respuesta.NumError = 3;
			Respuesta.Descripcion = "NO SE ENCONTRO EL ARCHIVO " + NombreArchivo;
			return "ERROR";
		}

		/// <summary>
		/// Produces the voucher and assigns its electronic folio, logging the outcome through
		/// GeneraCFD_OK_WS or GeneraCFD_Error_WS. With BuzonFiscal, the folio and series come from
		/// the web service reply. Otherwise DameSiguienteFolio supplies them, the voucher is built
		/// as CFD or, when Timbrado is set, as CFDi, validated and, for CFDi, stamped with
		/// TimbrarVELLARO. The folio is stored only when the invoice did not already have one.
		/// </summary>
		protected RespuestaFuncion GeneraCFD_0(int NumFactura, int NumSerie, int NumTransaccion, bool BuzonFiscal, bool Timbrado, string TipoTimbrado, string TipoComprobante)
		{
			int FolioE;
			string SerieE = "";
			string anoAprobacion = "";
			string noAprobacion = "";
			string noCertificado = "";
			string InfoAdicional = "";

			FacturaVellaro = new Factura();
			GeneraCFD_Procesando(NumTransaccion);
			Configuracion.CargarError("GeneraCFD", "", "Procesando: NumFactura " + NumFactura.ToString() + ", Serie " + NumSerie.ToString(), false);
			// Respuesta is replaced only after the transaction is marked as processing, so each
			// NumError check below sees only this run's results.
			Respuesta = new RespuestaFuncion();

			if (BuzonFiscal == true)
			{
				RequestGeneraCFDType Solicitud = new RequestGeneraCFDType();
				CargarDatosFactura(NumFactura, NumSerie, ref Solicitud, ref InfoAdicional, TipoComprobante);
				ResponseGeneraCFDType RespuestaWS = null;
				try
				{
					BuzonFiscalCorporativoWS ServicioWS = new BuzonFiscalCorporativoWS();
					ServicioWS.Url = Configuracion.UrlWS;
					X509Certificate CertificadoCliente = new X509Certificate(Configuracion.RutaCertificado, Configuracion.PassCertificado);
					ServicioWS.ClientCertificates.Add(CertificadoCliente);

					DateTime Inicio = DateTime.Now;
					Configuracion.CargarError("GeneraCFD", "INFO", "Empezando a consumir WS", false);
					// The service call is tried twice; only the second failure ends the run with
					// NumError 1.
					try
					{
						RespuestaWS = ServicioWS.GeneraCFD(Solicitud);
					}
					catch (Exception errPrimero)
					{
						Configuracion.CargarError("GeneraCFD", "INFO", "Reintentando GeneraCFD: NumFactura " + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString() + " err." + errPrimero.Message, false);
						try
						{
							RespuestaWS = ServicioWS.GeneraCFD(Solicitud);
						}
						catch (Exception errSegundo)
						{
							Respuesta.NumError = 1;
							Respuesta.Descripcion = errSegundo.Message;
							GeneraCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
							return Respuesta;
						}
					}
					DateTime Fin = DateTime.Now;
					Configuracion.CargarError("GeneraCFD", "INFO", "Terminando de consumir WS", false);
					TimeSpan Duracion = Fin.Subtract(Inicio);
					Configuracion.CargarError("GeneraCFD", "INFO", "Tiempo de WS " + Math.Round(Duracion.TotalSeconds, 2).ToString() + " seg", false);

					// Without a returned voucher, the first result message, plus its location when
					// there is one, becomes the error text in both Descripcion and DescripcionBF.
					if (RespuestaWS.Comprobante == null)
					{
						Respuesta.NumError = 1;
						Respuesta.Descripcion = RespuestaWS.Result.Message[0].message;
						if (RespuestaWS.Result.Message[0].location != null)
							Respuesta.Descripcion = Respuesta.Descripcion + RespuestaWS.Result.Message[0].location;
						Respuesta.DescripcionBF = Respuesta.Descripcion;
						GeneraCFD_Error_WS(NumTransaccion, Respuesta.DescripcionBF);
						return Respuesta;
					}

					// FacturaVellaro.FechaE is filled here because GeneraCFD later reads it when
					// it calls GeneraCFD_6.
					FacturaVellaro.FechaE = RespuestaWS.Comprobante.fecha;
					FolioE = int.Parse(RespuestaWS.InfoCFD.folio.ToString());
					SerieE = RespuestaWS.InfoCFD.serie;
					Respuesta.NumError = 0;
					Respuesta.Descripcion = "OK";
					GeneraCFD_OK_WS(NumTransaccion, NumFactura, NumSerie, FolioE, SerieE);
					GeneraCFD_2(RespuestaWS.Comprobante, NumFactura, NumSerie, NumTransaccion);
					return Respuesta;
				}
				catch (Exception e)
				{
					Respuesta.NumError = 1;
					Respuesta.Descripcion = e.Message.ToString() + "...";
					GeneraCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
					return Respuesta;
				}
			}

			try
			{
				// Returns -1 when there is no folio row, or when the key check or the folio
				// authorization check fails.
				FolioE = DameSiguienteFolio(NumSerie, ref SerieE, ref anoAprobacion, ref noAprobacion, ref noCertificado, Timbrado, TipoComprobante);
				if (FolioE == -1)
				{
					// NumError 2 keeps the certificate or authorization message set by
					// DameSiguienteFolio. Any other code is replaced by the generic no-series
					// message.
					if (Respuesta.NumError != 2)
					{
						Respuesta.NumError = 1;
						Respuesta.Descripcion = "NO SE PUEDE ASIGNAR EL FOLIO ELECTRONICO PORQUE NO HAY SERIES ELECTRONICAS QUE INCLUYAN EL SIGUIENTE FOLIO ELECTRONICO";
					}
					GeneraCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
					return Respuesta;
				}

				Comprobante ComprobanteCFD = new Comprobante();
				CFDi.Comprobante ComprobanteCFDi = new CFDi.Comprobante();
				bool AsignarFolio = true;
				SerieElectronica SerieElect;

				if (Timbrado == false)
				{
					CargarDatosFactura(NumFactura, NumSerie, ref ComprobanteCFD, ref InfoAdicional, false, TipoComprobante);
					// A null or zero folio means the invoice has no folio yet, so it takes the new
					// one. A non-numeric folio makes int.Parse throw, and the outer handler
					// catches it.
					if (ComprobanteCFD.folio == null || int.Parse(ComprobanteCFD.folio) == 0)
					{
						ComprobanteCFD.folio = FolioE.ToString();
						if (SerieE.Trim() != "") ComprobanteCFD.serie = SerieE;
						ComprobanteCFD.anoAprobacion = anoAprobacion;
						ComprobanteCFD.noAprobacion = noAprobacion;
						ComprobanteCFD.noCertificado = noCertificado.Trim();
					}
					else
					{
						// An invoice that already has a folio keeps it, and its approval data and
						// certificate come from the series record for that folio.
						SerieElect = CargarSerieElectronica(int.Parse(ComprobanteCFD.folio), SerieE);
						ComprobanteCFD.anoAprobacion = SerieElect.anoAprobacion.ToString().Trim();
						ComprobanteCFD.noAprobacion = SerieElect.noAprobacion.ToString().Trim();
						ComprobanteCFD.noCertificado = SerieElect.noCertificado.Trim();
						AsignarFolio = false;
					}
					ValidarFactura(ref ComprobanteCFD);
				}
				else
				{
					CargarDatosFacturai(NumFactura, NumSerie, ref ComprobanteCFDi, ref InfoAdicional, false, TipoComprobante);
					//si no hay lugar de expedicion se toma el domicilio fiscal
					if (ComprobanteCFDi.Emisor.ExpedidoEn.calle == null && ComprobanteCFDi.Emisor.ExpedidoEn.colonia == null && ComprobanteCFDi.Emisor.ExpedidoEn.municipio == null && ComprobanteCFDi.Emisor.ExpedidoEn.estado == null)
					{
						// This copy applies only when calle, colonia, municipio and estado are all
						// null. VerificarNulos is applied to each copied field, and the country is
						// always set to "MEXICO".
						ComprobanteCFDi.Emisor.ExpedidoEn = new CFDi.t_Ubicacion();
						ComprobanteCFDi.Emisor.ExpedidoEn.calle = ModuloSeguridad.VerificarNulos(ComprobanteCFDi.Emisor.DomicilioFiscal.calle);
						ComprobanteCFDi.Emisor.ExpedidoEn.codigoPostal = ModuloSeguridad.VerificarNulos(ComprobanteCFDi.Emisor.DomicilioFiscal.codigoPostal);
						ComprobanteCFDi.Emisor.ExpedidoEn.colonia = ModuloSeguridad.VerificarNulos(ComprobanteCFDi.Emisor.DomicilioFiscal.colonia);
						ComprobanteCFDi.Emisor.ExpedidoEn.estado = ModuloSeguridad.VerificarNulos(ComprobanteCFDi.Emisor.DomicilioFiscal.estado);
						ComprobanteCFDi.Emisor.ExpedidoEn.localidad = ModuloSeguridad.VerificarNulos(ComprobanteCFDi.Emisor.DomicilioFiscal.localidad);
						ComprobanteCFDi.Emisor.ExpedidoEn.municipio = ModuloSeguridad.VerificarNulos(ComprobanteCFDi.Emisor.DomicilioFiscal.municipio);
						ComprobanteCFDi.Emisor.ExpedidoEn.pais = "MEXICO";
					}
					if (ComprobanteCFDi.folio == null || int.Parse(ComprobanteCFDi.folio) == 0)
					{
						ComprobanteCFDi.folio = FolioE.ToString();
						if (SerieE.Trim() != "") ComprobanteCFDi.serie = SerieE;
					}
					else
					{
						AsignarFolio = false;
					}
					// For CFDi, the certificate number and the certificate content are always
					// taken from the series of the final folio, whether new or existing.
					SerieElect = CargarSerieElectronica(int.Parse(ComprobanteCFDi.folio), SerieE);
					ComprobanteCFDi.noCertificado = SerieElect.noCertificado.Trim();
					ComprobanteCFDi.certificado = ModuloSeguridad.Certificado(SerieElect.RutaCertificado);
					ValidarFacturai(ref ComprobanteCFDi);
				}

				// This stops the run if the loading or validation steps above left an error in
				// Respuesta.
				if (Respuesta.NumError != 0)
				{
					GeneraCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
					return Respuesta;
				}

				decimal TotalIVA;
				int Folio;
				string RFCReceptor;
				double Total;
				// Tax total, folio, receiver RFC and total are read from whichever voucher type
				// was built. They are used both for the folio record and for the OK log.
				if (Timbrado == false)
				{
					TotalIVA = TotalDeIVA(ComprobanteCFD);
					Folio = int.Parse(ComprobanteCFD.folio);
					RFCReceptor = ComprobanteCFD.Receptor.rfc.Trim();
					Total = double.Parse(ComprobanteCFD.total.ToString());
				}
				else
				{
					TotalIVA = TotalDeIVA(ComprobanteCFDi);
					Folio = int.Parse(ComprobanteCFDi.folio);
					RFCReceptor = ComprobanteCFDi.Receptor.rfc.Trim();
					Total = double.Parse(ComprobanteCFDi.total.ToString());
				}

				// Stamping runs before the folio is recorded, so a stamping error leaves the folio
				// unassigned.
				if (AsignarFolio == true)
				{
					if (Timbrado == true)
						TimbrarVELLARO(ComprobanteCFDi, InfoAdicional, TipoTimbrado);
					if (Respuesta.NumError == 0)
						GeneraCFD_AsignarFolioElectronico(NumFactura, NumSerie, Folio, SerieE.Trim(), NumTransaccion, noCertificado, RFCReceptor, Total, TotalIVA, TipoComprobante);
				}

				if (Respuesta.NumError == 0)
					GeneraCFD_OK_WS(NumTransaccion, NumFactura, NumSerie, Folio, SerieE.Trim());
				else
					GeneraCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
				return Respuesta;
			}
			catch (Exception e)
			{
				Respuesta.NumError = 1;
				// A "NO SE ENCONTRO" message is kept instead of the exception text, so the name of
				// the missing file is reported.
				if (Respuesta.Descripcion.IndexOf("NO SE ENCONTRO") == -1)
					Respuesta.Descripcion = e.Message;
				GeneraCFD_Error_WS(NumTransaccion, Respuesta.Descripcion);
				return Respuesta;
			}
		}

		/// <summary>
		/// Builds the name as RFCEmisor, "_S" plus the series, the folio padded with zeros to eight
		/// digits, and RFCReceptor. For example, EMI, A, 123 and REC give "EMI_SA_00000123_REC".
		/// Folios of eight digits or more are not padded.
		/// </summary>
		protected string GenerarNombreArchivo(int NumFacturaE, string SerieE, string RFCEmisor, string RFCReceptor)
		{
			return RFCEmisor + "_S" + SerieE + "_" + NumFacturaE.ToString().PadLeft(8, '0') + "_" + RFCReceptor;
		}

		/// <summary>
		/// Adds up the importe of every transferred tax whose type is IVA, ignoring the other
		/// types. For example, an IVA traslado of 16.00 plus a traslado of another type give 16.00.
		/// When Traslados is null the result is 0.
		/// </summary>
		protected decimal TotalDeIVA(Comprobante Comprobante)
		{
			decimal Total = 0;
			if (Comprobante.Impuestos.Traslados != null)
			{
				foreach (ComprobanteImpuestosTraslado Traslado in Comprobante.Impuestos.Traslados)
				{
					if (Traslado.impuesto == ComprobanteImpuestosTrasladoImpuesto.IVA)
						Total += Traslado.importe;
				}
			}
			return Total;
		}

		/// <summary>
		/// Does the same IVA sum for the CFDi voucher types.
		/// </summary>
		protected decimal TotalDeIVA(CFDi.Comprobante Comprobante)
		{
			decimal Total = 0;
			if (Comprobante.Impuestos.Traslados != null)
			{
				foreach (CFDi.ComprobanteImpuestosTraslado Traslado in Comprobante.Impuestos.Traslados)
				{
					if (Traslado.impuesto == CFDi.ComprobanteImpuestosTrasladoImpuesto.IVA)
						Total += Traslado.importe;
				}
			}
			return Total;
		}

		/// <summary>
		/// Reads the next folio and its series, approval and certificate data from
		/// FE_GeneraCFD_DameSiguienteFolio, and returns the folio or -1. The ref arguments are
		/// written only when a row exists. Any exception while reading the row closes the reader
		/// and is rethrown after NumError is set to 1.
		/// </summary>
		protected int DameSiguienteFolio(int NumSerie, ref string SerieE, ref string anoAprobacion, ref string noAprobacion, ref string noCertificado, bool Timbrado, string TipoComprobante)
		{
			int Folio = 0;
			objCmd = new SqlCommand("FE_GeneraCFD_DameSiguienteFolio", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
			objParam.Value = NumSerie;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@TipoComprobante", SqlDbType.Char);
			objParam.Value = TipoComprobante;
			objCmd.Parameters.Add(objParam);

			SqlDataReader Datos;
			try
			{
				if (objConn.State == ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				Datos = objCmd.ExecuteReader();
			}
			catch (Exception e)
			{
				Respuesta.NumError = 1;
				Respuesta.Descripcion = e.Message;
				Configuracion.CargarError("DameSiguienteFolio", "ERROR", e.Message, false);
				throw(e);
			}

			// When no row is returned, the result is -1 and Respuesta is left untouched, so
			// GeneraCFD_0 reports its generic no-series message.
			if (Datos.Read())
			{
				try
				{
					Folio = int.Parse(Datos["NumFacturaE"].ToString());
					SerieE = Datos["SerieE"].ToString().Trim();
					anoAprobacion = Datos["anoAprobacion"].ToString().Trim();
					noAprobacion = Datos["noAprobacion"].ToString().Trim();
					string AprobacionTimbrado = Datos["AprobacionVELLARO"].ToString().Trim();
					int FolioInicial = int.Parse(Datos["FolioInicial"].ToString().Trim());
					int FolioFinal = int.Parse(Datos["FolioFinal"].ToString().Trim());
					string RutaCertificado = Datos["RutaCertificado"].ToString().Trim();
					string RutaKEY = Datos["RutaKEY"].ToString().Trim();
					string PassKEY = Configuracion.ConvertToSTR(Datos["PassKEY"].ToString().Trim());

					// noCertificado comes from the serial number of the certificate file, passed
					// through ConvertToSTR, and not from a database column.
					X509Certificate2 Certificado = new X509Certificate2(RutaCertificado);
					noCertificado = Configuracion.ConvertToSTR(Certificado.SerialNumber);

					// Respuesta is replaced by the object VerificarKEY returns, so the key check
					// sets the error code that the folio check below reads.
					Respuesta = VerificarKEY(RutaCertificado, RutaKEY, PassKEY);

					if (Timbrado == true)
					{
						// The stored AprobacionVELLARO must equal getMd5Hash of the client number,
						// "AUTORIZACIONTIMBRADO", the series and the folio range. For example,
						// client 15, series A and folios 1 to 500 hash
						// "15AUTORIZACIONTIMBRADOA1-500".
						if (Configuracion.getMd5Hash(Configuracion.NumCliente.ToString().Trim() + "AUTORIZACIONTIMBRADO" + SerieE + FolioInicial.ToString() + "-" + FolioFinal.ToString()) != AprobacionTimbrado)
						{
							Respuesta.NumError = 2;
							Respuesta.Descripcion = "NO TIENE AUTORIZADOS ESTOS FOLIOS POR VELLARO";
						}
					}

					// Any error, whether from the key check or from authorization, turns the folio
					// into -1 even though the row was read.
					if (Respuesta.NumError != 0)
						Folio = -1;
				}
				catch (Exception e)
				{
					Datos.Close();
					Respuesta.NumError = 1;
					Respuesta.Descripcion = e.Message;
					Configuracion.CargarError("DameSiguienteFolio", "ERROR", e.Message, false);
					throw(e);
				}
			}
			else
				Folio = -1;

			// The reader is closed here on the normal path; the exception path closes it before
			// rethrowing.
			Datos.Close();
			return Folio;
		}

		/// <summary>
		/// Checks that the .key file, decrypted with Pass, and the .cer file form a valid pair. The
		/// certificate must have an OU in its subject and be within its validity dates. It returns
		/// a new RespuestaFuncion that has NumError 0 and "OK" on success, and NumError 2 with a
		/// reason for each failure.
		/// </summary>
		public RespuestaFuncion VerificarKEY(string NombreArchivoCER, string NombreArchivoKEY, string Pass)
		{
			string LlavePublicaCER;
			string LlavePublicaKEY;
			RespuestaFuncion Resultado = new RespuestaFuncion();
			RSACryptoServiceProvider LlavePrivada = null;

			byte[] BytesKEY = ModuloSeguridad.GetFileBytes(NombreArchivoKEY);
			if (BytesKEY == null)
			{
				Resultado.NumError = 2;
				Resultado.Descripcion = "NO SE PUDO ABRIR EL ARCHIVO .KEY";
				return Resultado;
			}

			// A null result means the key could not be decoded, for example because of a wrong
			// password; that case is reported separately.
			LlavePrivada = Seguridad.DecodeEncryptedPrivateKeyInfo(BytesKEY, Pass);
			if (LlavePrivada != null)
			{
				try
				{
					Seguridad.ProcessRSA(LlavePrivada);
				}
				catch (Exception e)
				{
					Resultado.NumError = 2;
					Resultado.Descripcion = "NO SE PUDO PROCESAR EL OBJETO RSA. " + e.Message;
					return Resultado;
				}
			}
			else
			{
				Resultado.NumError = 2;
				Resultado.Descripcion = "NO SE PUDO DECODIFICAR EL ARCHIVO .KEY, VERIFIQUE LA CLAVE DEL CERTIFICADO DE SELLO";
				return Resultado;
			}

			try
			{
				X509Certificate2 Certificado = new X509Certificate2(NombreArchivoCER);
				LlavePublicaCER = Certificado.PublicKey.Key.ToXmlString(false);
				string NombreCertificado = Certificado.GetName().ToUpper();
				// A subject without "OU=" is rejected as not being a seal certificate.
				if (NombreCertificado.IndexOf("OU=") == -1)
				{
					Resultado.NumError = 2;
					Resultado.Descripcion = "NO ES ARCHIVO DE CERTIFICADO DE SELLO";
					return Resultado;
				}
				// Both validity dates are compared with the local DateTime.Now.
				if (Certificado.NotBefore > DateTime.Now)
				{
					Resultado.NumError = 2;
					Resultado.Descripcion = "CERTIFICADO NO ENTRA EN VIGOR";
					return Resultado;
				}
				if (Certificado.NotAfter < DateTime.Now)
				{
					Resultado.NumError = 2;
					Resultado.Descripcion = "CERTIFICADO CADUCADO";
					return Resultado;
				}
			}
			catch (Exception e)
			{
				Resultado.NumError = 2;
				Resultado.Descripcion = "NO SE PUDO ABRIR EL ARCHIVO .CER : " + e.Message;
				return Resultado;
			}

			try
			{
				// ToXmlString(false) exports only the public modulus and exponent, so both sides
				// hold public data in the same format.
				LlavePublicaKEY = LlavePrivada.ToXmlString(false);
			}
			catch (Exception e)
			{
				Resultado.NumError = 2;
				Resultado.Descripcion = "NO SE PUDO OBTENER LA LLAVE PUBLICA DEL ARCHIVO .KEY : " + e.Message;
				return Resultado;
			}

			// Equal public keys mean the private key belongs to the certificate. Any difference
			// gives the not-a-pair error.
			if (LlavePublicaCER == LlavePublicaKEY)
			{
				Resultado.NumError = 0;
				Resultado.Descripcion = "OK";
				return Resultado;
			}

			Resultado.NumError = 2;
			Resultado.Descripcion = "LOS ARCHIVOS NO SON LA PAREJA";
			return Resultado;
		}

	}

}
