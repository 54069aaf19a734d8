/*
 * Fills parts of a CFDi Comprobante from the FacturaVellaro and Configuracion data and builds its
 * FEC addenda. It also records each stage of an electronic-invoice transaction (generation,
 * cancellation, ticket printing, XML and PDF creation, verification, folio assignment) by calling
 * one stored procedure per event. Every database method shares the objCmd, objParam and objConn
 * fields. Each one builds a new command on objConn, opens the connection when it finds it closed
 * and leaves it open, so consecutive calls reuse one connection. Most return "OK" on success; on
 * failure they log through Configuracion.CargarError and return "ERROR", while the verification
 * and folio methods return the exception text instead.
 */
using System;
using Vellaro_Comprobante_Fiscal_Digital;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Net.Sockets;
using System.Data.Common;
using System.Xml;
using Cantidad_a_Letra;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace x
{
	partial class ClasseVellaro
	{
		#region SQL
		/// <summary>
		/// Fills the issue place, payment account, currency and issuer tax regimes from
		/// FacturaVellaro and Configuracion. Comprobante.Emisor.ExpedidoEn must already be set.
		/// </summary>
		public void Cargar32(ref CFDi.Comprobante Comprobante)
		{
			// Builds "localidad, estado" from trimmed parts: a localidad of "Centro " and an
			// estado of " Norte" give "Centro, Norte". A null localidad or estado throws here,
			// because ToString is called on it.
			Comprobante.LugarExpedicion = Comprobante.Emisor.ExpedidoEn.localidad.ToString().Trim() + ", " + Comprobante.Emisor.ExpedidoEn.estado.ToString().Trim();
			// Must run before the check below, which relies on NumCtaPago holding the value from
			// FacturaVellaro.
			Comprobante.NumCtaPago = FacturaVellaro.NumCtaPago;
			// Moneda is copied unchanged. CargarAddendai later uses the same FacturaVellaro.Moneda
			// for the amount in words, so both stay consistent.
			Comprobante.Moneda = FacturaVellaro.Moneda;
			//Si no es efectivo y la cuenta es null, dejar mensaje predeterminado de "NO IDENTIFICADO"
			if (Comprobante.metodoDePago.Trim().ToUpper() != "EFECTIVO" && Comprobante.NumCtaPago == null)
				Comprobante.NumCtaPago = "NO IDENTIFICADO";
			// Split always returns at least one element, so an empty RegimenesFiscales still
			// produces one regime whose Regimen is an empty string. A null RegimenesFiscales
			// throws here.
			if (Configuracion.RegimenesFiscales.Split(',').Length > 0)
			{
				// The array gets one slot per comma-separated entry and replaces any regimes
				// already on the Emisor. For example, "A, B" gives two slots.
				Comprobante.Emisor.RegimenFiscal = new CFDi.ComprobanteEmisorRegimenFiscal[Configuracion.RegimenesFiscales.Split(',').Length];
				for (int i = 0; i <= Configuracion.RegimenesFiscales.Split(',').Length - 1; i++)
				{

					Comprobante.Emisor.RegimenFiscal[i] = new CFDi.ComprobanteEmisorRegimenFiscal();
					// Each entry is trimmed, so "A, B" yields "A" and "B". Empty entries, as in
					// "A,,B", are kept as empty strings.
					Comprobante.Emisor.RegimenFiscal[i].Regimen = Configuracion.RegimenesFiscales.Split(',')[i].Trim();

				}
			}
		}
		/// <summary>
		/// Builds an AddendaFEC from FacturaVellaro, serializes it to a fixed file, reloads that
		/// file as an XmlDocument and attaches its root as the only element of
		/// Comprobante.Addenda.Any. Any addenda already on the Comprobante is replaced. Each call
		/// overwrites the same file, C:\temp\complementoAddenda.xml.
		/// </summary>
		public void CargarAddendai(ref CFDi.Comprobante Comprobante)
		{
			//Definimos la variable de Addenda
			AddendaFEC Addenda = new AddendaFEC();

			//Asignamos los objetos a la instancia.
			Addenda.CFD_FEC = new AddendaFECCFD_FEC();
			// The three child objects must exist before any of their fields are assigned below;
			// otherwise those assignments throw.
			Addenda.Emisor_FEC = new AddendaFECEmisor_FEC();
			Addenda.Receptor_FEC = new AddendaFECReceptor_FEC();

			//Ahora si asignamos las variables
			//CFD_FEC
			CantidadLetra Convertidor = new CantidadLetra();
			// The total is converted to words in the invoice currency. FacturaVellaro.Moneda is
			// passed so the currency name matches the Moneda set on the invoice.
			Addenda.CFD_FEC.totalConLetra = ModuloSeguridad.VerificarNulos(Convertidor.ConvertirCadena(FacturaVellaro.Total.ToString(), FacturaVellaro.Moneda));
			// Each string field goes through ModuloSeguridad.VerificarNulos before it is stored in
			// the addenda.
			Addenda.CFD_FEC.NumerosDeFolio = ModuloSeguridad.VerificarNulos(FacturaVellaro.NumerosDeFolio);
			Addenda.CFD_FEC.FechaVencimiento = FacturaVellaro.FechaVencimiento;
			// XmlSerializer writes a value-type member that has a matching ...Specified flag only
			// when that flag is true, so FechaVencimiento is always emitted.
			Addenda.CFD_FEC.FechaVencimientoSpecified = true;

			// Every invoice gets the same pagaré number, "1".
			Addenda.CFD_FEC.NumeroPagare = "1";
			
			Addenda.CFD_FEC.RefID = ModuloSeguridad.VerificarNulos(FacturaVellaro.RefID);

			Addenda.CFD_FEC.InformacionAdicional = ModuloSeguridad.VerificarNulos(FacturaVellaro.InfoAdicional);


			//Agregados a medias por la iplementación de Gas
			Addenda.CFD_FEC.ClavePemex = ModuloSeguridad.VerificarNulos(FacturaVellaro.ClavePemexGas);
			// ClavePemex and NumEs come from the Gas-specific fields of FacturaVellaro.
			Addenda.CFD_FEC.NumEs = ModuloSeguridad.VerificarNulos(FacturaVellaro.NumEsGas);
			try
			{
				// When no IEPS total is given, IEPS is derived as SubTotal minus the base implied
				// by the IVA. With TotalIVA 160 and IVA 16, the base is 160*100/16 = 1000, so a
				// SubTotal of 1050 gives a TotalIEPS of 50.
				if (FacturaVellaro.TotalIEPS == 0)
					Addenda.CFD_FEC.TotalIEPS = FacturaVellaro.SubTotal - ((FacturaVellaro.TotalIVA * 100) / FacturaVellaro.IVA);
				else
					Addenda.CFD_FEC.TotalIEPS = FacturaVellaro.TotalIEPS;
			}
			catch (Exception ex)
			{
				// Any exception from the IEPS computation is only logged. The addenda is still
				// built, with TotalIEPS left as it was.
				Configuracion.CargarError("CargarAddendai", "Error", ex.Message);
			}
			/*Fin de la implementación*/

			//Emisor_FEC
			Addenda.Emisor_FEC.Telefono = ModuloSeguridad.VerificarNulos(FacturaVellaro.TelefonoGas);
			// The issuer's phone and fax come from the Gas fields, while the receiver's contact
			// data below comes from the general ones.
			Addenda.Emisor_FEC.Fax = ModuloSeguridad.VerificarNulos(FacturaVellaro.FaxGas);

			//Receptor_FEC
			Addenda.Receptor_FEC.Telefono = ModuloSeguridad.VerificarNulos(FacturaVellaro.Telefono);
			Addenda.Receptor_FEC.Fax = ModuloSeguridad.VerificarNulos(FacturaVellaro.Fax);
			// Email is the last addenda field set; everything after this only serializes and
			// attaches the object.
			Addenda.Receptor_FEC.email = ModuloSeguridad.VerificarNulos(FacturaVellaro.Email);
			//---Fin de la asignación de variables

			//Comenzamos con la serialización
			//Creamos un directorio temporal
			if (!Directory.Exists(@"C:\temp\"))
				Directory.CreateDirectory(@"C:\temp\");

			//Creamos el serializador
			XmlSerializer xser = new XmlSerializer(Addenda.GetType());

			//Creamos un stream en donde se guardará el Serializador
			StreamWriter Sw = new StreamWriter(@"C:\temp\complementoAddenda.xml");

			//Escribimos al stream el objeto Addenda (serializado) y cerramos el stream (stram es corriente)
			xser.Serialize(Sw, Addenda);
			// Closing flushes and releases the file. This must happen before it is loaded back
			// below.
			Sw.Close();

			//Cargamos el XML del archivo
			XmlDocument Addendad = new XmlDocument();
			// Reloading the file turns the serialized addenda into an XmlElement, the type that
			// Comprobante.Addenda.Any holds.
			Addendad.Load(@"C:\temp\complementoAddenda.xml");
			
			//Creamos la instancia de la addenda
			Comprobante.Addenda = new CFDi.ComprobanteAddenda();

			//Asignamos la instancia un arreglo de XML, ya que este será el tipo de dato que tomará
			//Any.
			Comprobante.Addenda.Any = new System.Xml.XmlElement[1];
			
			//Asigamos la "XML-Cabecera" al elemento 0 del arreglo.
			Comprobante.Addenda.Any[0] = Addendad.DocumentElement;
			
			//Con este pedazo de código modificamos el prefijo del elemento 0 del arreglo a ns6
			//Ya que cuando se realiza todo el proceso queda una declaración "xmlns:schemaLocation" que detecta como incorrecta el PAC y elimina la factura
			Comprobante.Addenda.Any[0].Prefix = "ns6";
		}
		/// <summary>
		/// Marks the transaction as being processed by running FE_GeneraCFD_Procesando with its
		/// NumTransaccion. The other status methods below follow the same pattern: build the
		/// command on the shared fields, open the connection only if it is closed, execute, and
		/// translate the outcome into a string. The exception is never rethrown.
		/// </summary>
		public string GeneraCFD_Procesando(int NumTransaccion)
		{
			// objCmd is replaced on every call, so any command built by a previous call is
			// discarded here.
			objCmd = new SqlCommand("FE_GeneraCFD_Procesando", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);
			try
			{
				// ConnectionString can only be changed while a SqlConnection is closed, so it is
				// assigned just before Open. A connection in any other state is used as is.
				if (objConn.State ==  System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				// Only the absence of an exception is checked; any result set or return value of
				// the procedure is ignored.
				objCmd.ExecuteNonQuery();
				// The connection is left open for the next status call.
				return "OK";
			}
			catch(Exception e)
			{
				// The failure is logged with the transaction number. The caller only gets "ERROR".
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_Procesando: NumTransaccion" + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Marks a cancellation as in progress through FE_CancelaCFD_Procesando, using the same
		/// open-if-closed pattern.
		/// </summary>
		public string CancelaCFD_Procesando(int NumTransaccion)
		{
			objCmd = new SqlCommand("FE_CancelaCFD_Procesando", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("CancelaCFD", "Error", "CancelaCFD_Procesando: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Records a successful generation by the web service, linking the transaction to the
		/// internal invoice (NumFactura, NumSerie) and the electronic folio (NumFacturaE, SerieE).
		/// </summary>
		public string GeneraCFD_OK_WS(int NumTransaccion, int NumFactura, int NumSerie, int NumFacturaE, string SerieE)
		{
			// The "OK" entry is written before the procedure runs, so it appears in the log even
			// when the database call fails.
			Configuracion.CargarError("GeneraCFD_WS", "OK", "NumFactura:" + NumFactura.ToString() + ", NumSerie:" + NumSerie.ToString() + " NumFacturaE:" + NumFacturaE.ToString() + " SerieE:" + SerieE);
			// With CommandType.StoredProcedure, parameters are matched by name, so the order of
			// the Add calls below does not matter.
			objCmd = new SqlCommand("FE_GeneraCFD_OK_WS", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
			objParam.Value = NumFactura;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
			objParam.Value = NumSerie;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumFacturaE", SqlDbType.Int);
			objParam.Value = NumFacturaE;
			objCmd.Parameters.Add(objParam);

			// SerieE is sent as a fixed-length Char parameter.
			objParam = new SqlParameter("@SerieE", SqlDbType.Char);
			objParam.Value = SerieE;
			objCmd.Parameters.Add(objParam);

			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_OK_WS: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Records a successful cancellation. NumFactura and NumSerie only appear in the log entry;
		/// the procedure receives NumTransaccion, NumFacturaE, SerieE and Fecha.
		/// </summary>
		public string CancelaCFD_OK_WS(int NumTransaccion, int NumFacturaE, string SerieE, DateTime Fecha, int NumFactura, int NumSerie)
		{
			Configuracion.CargarError("CancelaCFD_WS", "OK", "NumFactura:" + NumFactura.ToString() + ", NumSerie:" + NumSerie.ToString() + " NumFacturaE:" + NumFacturaE.ToString() + " SerieE:" + SerieE);

			objCmd = new SqlCommand("FE_CancelaCFD_OK_WS", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumFacturaE", SqlDbType.Int);
			objParam.Value = NumFacturaE;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@SerieE", SqlDbType.Char);
			objParam.Value = SerieE;
			objCmd.Parameters.Add(objParam);

			// Fecha is the cancellation date passed by the caller.
			objParam = new SqlParameter("@Fecha", SqlDbType.DateTime);
			objParam.Value = Fecha;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("CancelaCFD", "Error", "CancelaCFD_OK_WS: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				// The caller's response carries the failure, so a cancel that was not recorded is
				// not reported as done.
				Respuesta.NumError = 1;
				// Descripcion carries the database error text, and NumError 1 marks the failure.
				Respuesta.Descripcion = e.Message;
				return "ERROR";
			}
		}
		/// <summary>
		/// Stores the web-service error message for a generation attempt and logs it first with the
		/// transaction number.
		/// </summary>
		public string GeneraCFD_Error_WS(int NumTransaccion, string Mensaje)
		{
			Configuracion.CargarError("GeneraCFD_WS", "Error", "NumTransaccion:" + NumTransaccion.ToString() + ", Mensaje:" + Mensaje);
			objCmd = new SqlCommand("FE_GeneraCFD_Error_WS", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Mensaje", SqlDbType.Char);
			objParam.Value = Mensaje;
			objCmd.Parameters.Add(objParam);

			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_Error_WS: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Records a failed ticket print and its message through FE_ImprimirCFDTicket_Error.
		/// </summary>
		public string ImprimirCFDTicket_Error(int NumTransaccion, string Mensaje)
		{
			Configuracion.CargarError("ImprimirCFDTicket", "Error", "NumTransaccion:" + NumTransaccion.ToString() + ", Mensaje:" + Mensaje);
			objCmd = new SqlCommand("FE_ImprimirCFDTicket_Error", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Mensaje", SqlDbType.Char);
			objParam.Value = Mensaje;
			objCmd.Parameters.Add(objParam);

			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("ImprimirCFDTicket", "Error", "ImprimirCFDTicket_Error: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		public string ImprimirCFDTicket_OK(int NumTransaccion, string Mensaje)
		{
			// CargarError is also used for success entries; the second argument ("OK" or "Error")
			// tells them apart.
			Configuracion.CargarError("ImprimirCFDTicket", "OK", "NumTransaccion:" + NumTransaccion.ToString() + ", Mensaje:" + Mensaje);
			objCmd = new SqlCommand("FE_ImprimirCFDTicket_OK", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Mensaje", SqlDbType.Char);
			objParam.Value = Mensaje;
			objCmd.Parameters.Add(objParam);

			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("ImprimirCFDTicket", "Error", "ImprimirCFDTicket_OK: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Records a failed cancellation and its message. The log entry is written before the
		/// database call, so it exists even if that call fails.
		/// </summary>
		public string CancelaCFD_Error_WS(int NumTransaccion, string Mensaje)
		{
			Configuracion.CargarError("CancelaCFD_WS", "Error", "NumTransaccion:" + NumTransaccion + " " + Mensaje);
			objCmd = new SqlCommand("FE_CancelaCFD_Error_WS", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Mensaje", SqlDbType.Char);
			objParam.Value = Mensaje;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("CancelaCFD", "Error", "CancelaCFD_Error_WS: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Stores the path of the generated ticket PDF for the transaction. RutaPDF is sent as
		/// SqlDbType.Text, so it has no declared length limit.
		/// </summary>
		public string GeneraCFD_Ticket(int NumTransaccion, string RutaPDF)
		{
			objCmd = new SqlCommand("FE_GeneraCFD_Ticket", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@RutaPDF", SqlDbType.Text);
			objParam.Value = RutaPDF;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_Ticket: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Records that the XML was created, storing its original string, file name, certificate
		/// number and date. NumFactura and NumSerie are used only in the log entry.
		/// </summary>
		public string GeneraCFD_OK_CreandoXML(int NumTransaccion, int NumFactura, int NumSerie, string CadenaOriginal, string NombreArchivo, string noCertificado, DateTime Fecha)
		{
			Configuracion.CargarError("GeneraCFD", "OK", "Archivo XML Creado: NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString());
			objCmd = new SqlCommand("FE_GeneraCFD_OK_CreandoXML", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@CadenaOriginal", SqlDbType.VarChar);
			objParam.Value = CadenaOriginal;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NombreArchivo", SqlDbType.VarChar);
			objParam.Value = NombreArchivo;
			objCmd.Parameters.Add(objParam);
			
			objParam = new SqlParameter("@noCertificado", SqlDbType.VarChar);
			objParam.Value = noCertificado;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Fecha", SqlDbType.DateTime);
			objParam.Value = Fecha;
			objCmd.Parameters.Add(objParam);

			// The date goes to the log in the current culture's short date format before the
			// procedure runs.
			Configuracion.EscribirENBitacora("FECHA " + Fecha.ToShortDateString());
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_OK_CreandoXML: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Records that the PDF was created. There is no try/catch here, so an exception from Open
		/// or ExecuteNonQuery reaches the caller, and "OK" is the only value this method returns.
		/// </summary>
		public string GeneraCFD_OK_CreandoPDF(int NumTransaccion, int NumFactura, int NumSerie)
		{
			Configuracion.CargarError("GeneraCFD", "OK", "Archivo PDF Creado: NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString());

			objCmd = new SqlCommand("FE_GeneraCFD_OK_CreandoPDF", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);
			
			if (objConn.State == System.Data.ConnectionState.Closed)
			{
				objConn.ConnectionString = strConn;
				objConn.Open();
			}
			objCmd.ExecuteNonQuery();
			return "OK";
		}
		/// <summary>
		/// Stores the message of a failed XML creation. NumFactura and NumSerie are used only in
		/// the log entry.
		/// </summary>
		public string GeneraCFD_Error_CreandoXML(int NumTransaccion, string Mensaje, int NumFactura , int NumSerie)
		{
			Configuracion.CargarError("GeneraCFD", "Error", "Archivo XML : NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString() + " " + Mensaje);
			objCmd = new SqlCommand("FE_GeneraCFD_Error_CreandoXML", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Mensaje", SqlDbType.Char);
			objParam.Value = Mensaje;
			objCmd.Parameters.Add(objParam);
			try
			{
				// This method uses different connection handling: it closes an open connection and
				// reopens it, and it relies on the ConnectionString objConn already holds.
				if (objConn.State == System.Data.ConnectionState.Open  )
				{
					objConn.Close();
				}
				objConn.Open();
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_Error_CreandoXML: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Stores the message of a failed PDF creation, using the usual open-if-closed pattern.
		/// </summary>
		public string GeneraCFD_Error_CreandoPDF(int NumTransaccion, string Mensaje, int NumFactura, int NumSerie)
		{
			Configuracion.CargarError("GeneraCFD", "Error", "Archivo PDF : NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() + " NumSerie:" + NumSerie.ToString() + " " + Mensaje);
			objCmd = new SqlCommand("FE_GeneraCFD_Error_CreandoPDF", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Mensaje", SqlDbType.Char);
			objParam.Value = Mensaje;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_Error_CreandoPDF: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		/// <summary>
		/// Sends the full invoice data for verification by FE_GeneraCFD_VerificarFactura. Callers
		/// should compare the result with "OK", because a failure returns the exception text rather
		/// than "ERROR".
		/// </summary>
		public string GeneraCFD_VerificarFactura(int NumTransaccion, int NumFactura, int NumSerie, long NumFacturaE, string SerieE, string noCertificado, DateTime Fecha, string CadenaOriginal, string NombreArchivo)
		{
			objCmd = new SqlCommand("FE_GeneraCFD_VerificarFactura", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
			objParam.Value = NumFactura;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
			objParam.Value = NumSerie;
			objCmd.Parameters.Add(objParam);

			// NumFacturaE is a long but is sent as Int, so a value outside the Int range fails
			// when the command runs and ends in the catch.
			objParam = new SqlParameter("@NumFacturaE", SqlDbType.Int);
			objParam.Value = NumFacturaE;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@SerieE", SqlDbType.Char);
			objParam.Value = SerieE;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@noCertificado", SqlDbType.Char);
			objParam.Value = noCertificado;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@Fecha", SqlDbType.DateTime);
			objParam.Value = Fecha;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@CadenaOriginal", SqlDbType.VarChar);
			objParam.Value = CadenaOriginal;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NombreArchivo", SqlDbType.VarChar);
			objParam.Value = NombreArchivo;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_VerificarFactura: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				// The database error text is returned to the caller.
				return e.Message;
			}
		}
		/// <summary>
		/// Assigns the electronic folio (NumFacturaE, SerieE) to the internal invoice, along with
		/// certificate, RFC, amount, IVA and document type.
		/// </summary>
		public string GeneraCFD_AsignarFolioElectronico(int NumFactura, int NumSerie, int NumFacturaE, string SerieE, int NumTransaccion, string noCertificado, string RFC, double Monto, decimal IVA, string TipoComprobante)
		{
			objCmd = new SqlCommand("FE_GeneraCFD_AsignarFolioElectronico", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumFactura", SqlDbType.Int);
			objParam.Value = NumFactura;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumSerie", SqlDbType.Int);
			objParam.Value = NumSerie;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumFacturaE", SqlDbType.Int);
			objParam.Value = NumFacturaE;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@SerieE", SqlDbType.Char);
			objParam.Value = SerieE;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@noCertificado", SqlDbType.Char);
			objParam.Value = noCertificado;
			objCmd.Parameters.Add(objParam);
			
			objParam = new SqlParameter("@RFC", SqlDbType.Char);
			objParam.Value = RFC;
			objCmd.Parameters.Add(objParam);

			// Monto is a double while IVA is a decimal; both are sent as Money.
			objParam = new SqlParameter("@Monto", SqlDbType.Money);
			objParam.Value = Monto;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@IVA", SqlDbType.Money);
			objParam.Value = IVA;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);

			objParam = new SqlParameter("@TipoComprobante", SqlDbType.Char);
			objParam.Value = TipoComprobante;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				// Respuesta is filled as well as the returned text, so the error reaches the
				// caller's reply even if the return value is ignored.
				Respuesta.NumError = 1;
				Respuesta.Descripcion = e.Message;
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_AsignarFolioElectronico: NumTransaccion:" + NumTransaccion.ToString() + " NumFactura:" + NumFactura.ToString() +
					" NumSerie:" + NumSerie.ToString() + e.Message);
				return e.Message;
			}
		}
		/// <summary>
		/// Records that the invoice verification succeeded, through
		/// FE_GeneraCFD_OK_VerificandoFactura.
		/// </summary>
		public string GeneraCFD_OK_VerificandoFactura(int NumTransaccion)
		{
			objCmd = new SqlCommand("FE_GeneraCFD_OK_VerificandoFactura", objConn);
			objCmd.CommandType = CommandType.StoredProcedure;

			objParam = new SqlParameter("@NumTransaccion", SqlDbType.Int);
			objParam.Value = NumTransaccion;
			objCmd.Parameters.Add(objParam);
			try
			{
				if (objConn.State == System.Data.ConnectionState.Closed)
				{
					objConn.ConnectionString = strConn;
					objConn.Open();
				}
				objCmd.ExecuteNonQuery();
				return "OK";
			}
			catch (Exception e)
			{
				Configuracion.CargarError("GeneraCFD", "Error", "GeneraCFD_OK_VerificandoFactura: NumTransaccion " + NumTransaccion.ToString() + " " + e.Message);
				return "ERROR";
			}
		}
		#endregion

		
	}
}
