/*
 * Loads and saves electronic invoicing settings, kept as Variable/Valor rows in a SQL Server
 * database, sends invoice notification emails, and runs the stored procedures that fetch or reset
 * pending transactions. All database methods share one SqlConnection, and each call replaces the
 * SqlCommand field. Settings are read from and written to Configuracion, and errors go through
 * Configuracion.CargarError. CargarConfiguracion must run before EnviarMail, because it builds the
 * sender, credentials and SMTP values that EnviarMail uses; EnviarMail also reloads it before
 * sending. EnviarMail reports its outcome through the Respuesta field, not a return value.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Data.SqlClient;

namespace x
{    
    partial class ClasseVellaro
    {
        // Variables Base de Datos
        SqlParameter objParam; 
        /// <summary>
        /// Replaced by every database method before use, so a new call never carries parameters
        /// left over from an earlier one.
        /// </summary>
        SqlCommand objCmd; 
        /// <summary>
        /// The one connection used by every method of an instance. CargarConfiguracion and
        /// GuardarConfiguracion close and reopen it with a rebuilt connection string. The
        /// transaction methods open it only when it is closed, and otherwise reuse it as it stands.
        /// </summary>
        SqlConnection objConn = new SqlConnection();
        /// <summary>
        /// This initial value is overwritten by the constructor. From then on the transaction
        /// methods use it whenever they have to open a closed connection.
        /// </summary>
        string strConn = "data source=sqlserver.example;initial catalog=radec;persist security info=True;password=<password>;user id=SqlAdmin;packet size=4096";
        ClasseVellaro.Factura FacturaVellaro = new ClasseVellaro.Factura();
        /// <summary>
        /// //clase RespuestaFuncion que muestra el estatus de la respuesta de las funciones
        /// </summary>
        ClasseVellaro.RespuestaFuncion Respuesta = new ClasseVellaro.RespuestaFuncion();

        /// <summary>
        /// Takes the connection string currently held in Configuracion.strConn. That string is the
        /// one CargarConfiguracion or GuardarConfiguracion last built, so an instance created after
        /// either call points at that database.
        /// </summary>
        public ClasseVellaro()
        {           
            strConn = Configuracion.strConn;
        }
        /// <summary>
        /// Closes the shared connection if it is open. Any reader returned by
        /// TransaccionesPendientes or TransaccionesPendientesEnviar stops working once this runs.
        /// </summary>
        public void Destruir()
        {
            if (objConn.State == System.Data.ConnectionState.Open) objConn.Close();
        }
        /// <summary>
        /// Reads every configuration row for database BD into Configuracion, applies defaults for
        /// three values, and then builds the mail sender and credentials. It returns true on every
        /// path that does not throw. Errors from opening the connection or running the procedure
        /// are reported and then rethrown.
        /// </summary>
        public bool CargarConfiguracion(string BD)
        {
            Configuracion.CargarError("", "","", false);
            objCmd = new SqlCommand("FE_CargarConfiguracion", objConn);
            objCmd.CommandType = System.Data.CommandType.StoredProcedure;

            SqlDataReader drConfig;
            try
            {
                if (objConn.State == System.Data.ConnectionState.Open)
                {
                    objConn.Close();
                }
                // Rebuilds the connection string from Configuracion.ServidorSQL and BD and stores
                // it back in Configuracion.strConn. Instances created later therefore connect to
                // this same database.
                objConn.ConnectionString = Configuracion.strConn = "data source=" + Configuracion.ServidorSQL + ";initial catalog=" + BD + ";persist security info=True;password=<password>;user id=SqlAdmin;packet size=4096";
                objConn.Open();

                // The reader keeps the shared connection busy until the using block below closes
                // it.
                drConfig = objCmd.ExecuteReader(); 
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }
            // Rows are read outside the try, so an error while reading is not logged before it
            // propagates. The reader is closed however the rows end.
            using (drConfig)
            while (drConfig.Read())
            {
                // Keys are trimmed and matched case-insensitively, unknown keys are ignored, and a
                // repeated key keeps its last value. USUARIOWS and PASSWS are written by
                // GuardarConfiguraciones but have no case here. CODIGOPRODUCTO and MONEDAS are
                // read here but not written there.
                switch (drConfig["Variable"].ToString().Trim().ToUpper())
                {
                    case "1METODOFACTURACION":
                        Configuracion.MetodoFacturacion = drConfig["Valor"].ToString().Trim();
                        break;
                    case "CODIGOPRODUCTO":
                        Configuracion.CodigoProducto = drConfig["Valor"].ToString().Trim();
                        // Removes the dashes and keeps the first five characters. For example, a
                        // code "AB-12-345" becomes "AB12345" and then "AB123". A code shorter than
                        // five characters after the dashes are removed makes Substring throw,
                        // which ends the read loop and propagates out of this method.
                        Configuracion.NumCliente = Configuracion.CodigoProducto.Replace("-", "").Substring(0, 5);
                        break;
                    case "RUTAXML":
                        Configuracion.RutaXML = drConfig["Valor"].ToString().Trim();
                        // A failed directory check is reported, but the path is still stored and
                        // loading continues.
                        if (Configuracion.VerificarDirectorio(Configuracion.RutaXML) == false)
                        {
                            Configuracion.CargarError("", "", "Ruta XMl no es Valida", true);
                        }
                        break;
                    case "RUTAPDF":
                        Configuracion.RutaPDF = drConfig["Valor"].ToString().Trim();
                        if (Configuracion.VerificarDirectorio(Configuracion.RutaPDF) == false)
                        {
                            Configuracion.CargarError("", "", "Ruta PDF no es Valida", true);
                        }
                        break;
                    case "URLWS":
                        Configuracion.UrlWS = drConfig["Valor"].ToString().Trim();
                        break;
                    case "RUTACERTIFICADO":
                        Configuracion.RutaCertificado = drConfig["Valor"].ToString().Trim();
                        break;
                    case "FUNCIONHASH":
                        Configuracion.FuncionHASH = drConfig["Valor"].ToString().Trim();
                        break;
                    case "PASSCERTIFICADO":
                        // Passed through ConvertToSTR before it is stored. GuardarConfiguraciones
                        // writes objConfiguracion.PassCertificado unchanged, so the stored text
                        // and the loaded value can differ.
                        Configuracion.PassCertificado = Configuracion.ConvertToSTR(drConfig["Valor"].ToString().Trim());
                        break;
                    case "RUTABITACORA":
                        Configuracion.RutaBitacora = drConfig["Valor"].ToString().Trim();
                        if (Configuracion.VerificarDirectorio(Configuracion.RutaBitacora) == false)
                        {
                            Configuracion.CargarError("", "", "Ruta BITACORA no es Valida", true);
                        }
                     break;
                    case "FACTURACIONCONTADO":
                        Configuracion.FacturacionContado = drConfig["Valor"].ToString().Trim();
                        break;
                    case "FACTURACIONCREDITO":
                        Configuracion.FacturacionCredito = drConfig["Valor"].ToString().Trim();
                        break;
                    case "ADJUNTARREPORTE":
                        Configuracion.AdjuntarReporte = drConfig["Valor"].ToString().Trim();
                        break;
                    case "MANTENIMIENTOFACTURASCREDITO":
                        Configuracion.MantenimientoFacturasCredito = drConfig["Valor"].ToString().Trim();
                        break;
                    case "DESGLOSEIEPS":
                        Configuracion.DesgloseIEPS = drConfig["Valor"].ToString().Trim();
                        break;
                    case "IMPRIMIRFACTURASTICKET":
                        Configuracion.ImprimirFacturasTicket = drConfig["Valor"].ToString().Trim();
                        break;
                    case "PAGAREENTICKET":
                        Configuracion.PagareEnTicket = drConfig["Valor"].ToString().Trim();
                        break;
                    case "SERIEELECTRONICAPISTAS":
                        Configuracion.SerieElectronicaPistas = drConfig["Valor"].ToString().Trim();
                        break;
                    case "SITIODESCARGA":
                        Configuracion.SitioDescarga = drConfig["Valor"].ToString().Trim();
                        break;
                    case "SMTPHOST":
                        Configuracion.SMTPHost = drConfig["Valor"].ToString().Trim();
                        break;
                    case "SMTPPORT":
                        try
                        {
                            // A missing or non-numeric value falls back to 0. EnviarMail then
                            // leaves SmtpClient's default port in place.
                            Configuracion.SMTPPort = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            Configuracion.SMTPPort = 0;
                        }
                        break;
                    case "SMTPSSL":
                        try
                        {
                            // 0 disables SSL in EnviarMail, and any other number enables it. Text
                            // that cannot be parsed counts as 0.
                            Configuracion.SMTPSSL = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            Configuracion.SMTPSSL = 0;
                        }
                        break;
                    case "EMAIL":
                        Configuracion.eMail = drConfig["Valor"].ToString().Trim();
                        break;
                    case "EMAILCC":
                        Configuracion.eMailCC = drConfig["Valor"].ToString().Trim();
                        break;
                    case "EMAILNOMBRE":
                        Configuracion.eMailNombre = drConfig["Valor"].ToString().Trim();
                        break;
                    case "EMAILPASS":
                        // Passed through ConvertToSTR, like PASSCERTIFICADO. The result becomes
                        // Configuracion.PassEmail below.
                        Configuracion.eMailPass = Configuracion.ConvertToSTR(drConfig["Valor"].ToString().Trim());
                        break;
                    case "EMAILUSER":
                        Configuracion.eMailUser = drConfig["Valor"].ToString().Trim();
                        break;
                    case "TIMEOUTMAIL":
                        try
                        {
                            // Read in seconds; EnviarMail multiplies it by 1000. Text that cannot
                            // be parsed falls back to 60, which gives a 60000 ms timeout.
                            Configuracion.TimeOutMail = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            Configuracion.TimeOutMail = 60;
                        }
                        break;
                    case "AUTOINICIARPROGRAMA":
                        Configuracion.AutoIniciarPrograma = drConfig["Valor"].ToString().Trim();
                        break;
                    case "REGIMENESFISCALES":
                        Configuracion.RegimenesFiscales = drConfig["Valor"].ToString().Trim();
                        break;
                    case "MONEDAS":
                        Configuracion.Monedas = drConfig["Valor"].ToString().Trim();
                        break;
                    case "PERMITIRFACTURACIONINTERNET":
                        try
                        {
                            Configuracion.PERMITIRFACTURACIONINTERNET = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            Configuracion.PERMITIRFACTURACIONINTERNET = 0;
                        }
                        break;
                    case "PERMITIREDICIONEMPRESASINTERNET":
                        try
                        {
                            Configuracion.PERMITIREDICIONEMPRESASINTERNET = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            // Unlike most numeric settings, this one falls back to 1 rather than 0
                            // when the text cannot be parsed.
                            Configuracion.PERMITIREDICIONEMPRESASINTERNET = 1;
                        }
                        break;
                    case "SERIEELECTRONICAINTERNET":
                        Configuracion.SERIEELECTRONICAINTERNET = drConfig["Valor"].ToString().Trim();
                        break;
                    case "CADUCIDADINTERNET":
                        try
                        {
                            Configuracion.CADUCIDADINTERNET = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            Configuracion.CADUCIDADINTERNET = 0;
                        }
                        break;
                    case "PERMITIRFACTURACIONLOCALSINLOGUEARSE":
                        try
                        {
                            Configuracion.PERMITIRFACTURACIONLOCALSINLOGUEARSE = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            Configuracion.PERMITIRFACTURACIONLOCALSINLOGUEARSE = 0;
                        }
                        break;
                    case "PERMITIREDICIONEMPRESASSINLOGUEARSE":
                        try
                        {
                            Configuracion.PERMITIREDICIONEMPRESASSINLOGUEARSE = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            // Also falls back to 1, matching PERMITIREDICIONEMPRESASINTERNET.
                            Configuracion.PERMITIREDICIONEMPRESASSINLOGUEARSE = 1;
                        }
                        break;
                    case "SERIEELECTRONICALOCALSINLOGUEARSE":
                        Configuracion.SERIEELECTRONICALOCALSINLOGUEARSE = drConfig["Valor"].ToString().Trim();
                        break;
                    case "CADUCIDADSINLOGUEARSE":
                        try
                        {
                            Configuracion.CADUCIDADSINLOGUEARSE = int.Parse(drConfig["Valor"].ToString().Trim());
                        }
                        catch
                        {
                            Configuracion.CADUCIDADSINLOGUEARSE = 0;
                        }
                        break;
                    case "NOTACREDITODEFAULT":
                        Configuracion.NOTACREDITODEFAULT = drConfig["Valor"].ToString().Trim();
                        break;
                }
            }
            // Defaults are applied only after every row has been read, so a blank stored value and
            // a missing row both end up with the default.
            if (Configuracion.RegimenesFiscales.Trim() == "") Configuracion.RegimenesFiscales = "REGIMEN GENERAL";
            if (Configuracion.Monedas.Trim() == "") Configuracion.Monedas = "PESOS";
            if (Configuracion.FuncionHASH.Trim() == "") Configuracion.FuncionHASH = "MD5";
            drConfig.Close();
            drConfig = null;
            // The empty catch means a failure here, for example MailAddress rejecting a blank or
            // malformed eMail, leaves Remitente as it was. If it was never set, EnviarMail reports
            // that email is not configured.
            try
            {
                string eMailNombre = Configuracion.eMailNombre;
                string eMailPass = Configuracion.eMailPass;
                if (Configuracion.eMailUser.Trim() == "")
                {
                    // With no explicit user, the login is the part of the sender address before
                    // the first "@". For an address of the form name@domain, that is "name".
                    Configuracion.UsuarioEmail = Configuracion.eMail.Split('@')[0];
                }
                else Configuracion.UsuarioEmail = Configuracion.eMailUser;
                // Assigned before Remitente is built, so the password is updated even when
                // MailAddress throws on the next line.
                Configuracion.PassEmail = eMailPass;
                Configuracion.Remitente = new MailAddress(Configuracion.eMail, Configuracion.eMailNombre);
            }
            catch { }
            // Success is signalled by returning true; failures arrive as exceptions instead of
            // false.
            return true;
        }
        /// <summary>
        /// Sends an HTML notification for invoice Factura, with optional PDF, XML, account
        /// statement and report attachments, to one or more addresses. Respuesta.NumError ends as 0
        /// on success, 3 for a mail failure or missing configuration, and 4 for a blank address. A
        /// null eMail throws from the Trim check before any handler is reached.
        /// </summary>
        public void EnviarMail(string Subject,string NombreCliente,string Factura, string eMail,string ArchivoPDF,string ArchivoXML,string EdoCta,bool AdjuntarReporte)
        {
            // Remitente is set only by a successful run of the last step of CargarConfiguracion.
            if (Configuracion.Remitente != null)
            {
                if (eMail.Trim()!="")
                {
                    try
                    {
                        MailMessage Mensaje = new MailMessage();
                        SmtpClient smtpClient = new SmtpClient(Configuracion.SMTPHost);
                        string htmlBody = null;
                        // Commas and semicolons are both accepted as separators. For example,
                        // "a,b;c" becomes "a;b;c" and splits into three recipients, all shown with
                        // NombreCliente as their display name.
                        eMail = eMail.Replace(',', ';');
                        Mensaje.From = Configuracion.Remitente;
                        string[] mails = eMail.Split(';');
                        for (int i = 0; i <= mails.Length - 1; i++)
                        {
                            // An empty entry, as after a trailing separator, is skipped.
                            if (mails[i].Trim() != "") Mensaje.To.Add(new MailAddress(mails[i].ToString().Trim(), NombreCliente));
                        }
                        // The CC address comes from configuration and is added only when it is
                        // non-blank.
                        if (Configuracion.eMailCC != null)
                            if (Configuracion.eMailCC.Trim() != "")
                                Mensaje.CC.Add(new MailAddress(Configuracion.eMailCC.Trim(), "Sistema Facturacion Electronica"));
                        Mensaje.Subject = Subject;
                        Mensaje.IsBodyHtml = true;
                        // The cid: names in this markup must match the ContentId values given to
                        // the linked images below, or the images will not display.
                        htmlBody = "<html>" +
                           "    <head>" +
                           "        <title></title>" +
                           "   </head><body>" +
                           "   <table>" +
                           "       <tr>" +
                           "           <td valign=\"middle\"><img src='cid:logo' /></td>" +
                           "           <td valign=\"middle\">&nbsp;</td>" +
                           "       </tr>" +
                           "   </table>" +
                           "   <table width=\"691\" cellpadding=\"0\" cellspacing=\"0\">" +
                           "       <tr>" +
                           "           <td colspan=\"3\"><img src='cid:redondeo' /></td>" +
                           "       </tr>" +
                           "       <tr>" +
                           "           <td style=\"width:6px;background-image: url('cid:lateral2');\">&nbsp;</td>" +
                           "           <td style=\"width:679px;\"><b>Estimado (a): " + NombreCliente + "</b>" +
                           "               <br />" +
                           "               <br />" +
                           "               Notificaciones de Facturacion Electronica te envía la Factura :<b>" + Factura + "</b>" + 
                           "               <br />" +
                           "               <br />" +
                           "           </td>" +
                           "           <td style=\"width:6px;background-image: url('cid:lateral');\"></td>" +
                           "       </tr>" +
                           "       <tr>" +
                           "           <td colspan=\"3\"><img src='cid:redondeo2' /></td>" +
                           "       </tr>" +
                           "   </table></body></html>";
                        // The body is sent only as this alternate view. The image files are loaded
                        // from the application folder when each LinkedResource is created.
                        var htmlView = AlternateView.CreateAlternateViewFromString(htmlBody, null, "text/html");

                        htmlView.LinkedResources.Add(new LinkedResource(Configuracion.RutaAplicacion + "\\LogoEmail.gif", "image/gif"));
                        // The indexes 0 to 4 follow the order of the Add calls, so adding or
                        // reordering an image requires renumbering the ContentId lines that follow
                        // it.
                        htmlView.LinkedResources[0].ContentId = "logo"; 
                        htmlView.LinkedResources.Add(new LinkedResource(Configuracion.RutaAplicacion + "\\redondeo2.gif", "image/gif"));
                        htmlView.LinkedResources[1].ContentId = "redondeo2";
                        htmlView.LinkedResources.Add(new LinkedResource(Configuracion.RutaAplicacion + "\\redondeo.gif", "image/gif"));
                        htmlView.LinkedResources[2].ContentId = "redondeo";
                        htmlView.LinkedResources.Add(new LinkedResource(Configuracion.RutaAplicacion + "\\lateral2.gif", "image/gif"));
                        htmlView.LinkedResources[3].ContentId = "lateral2";
                        htmlView.LinkedResources.Add(new LinkedResource(Configuracion.RutaAplicacion + "\\lateral.gif", "image/gif"));
                        htmlView.LinkedResources[4].ContentId = "lateral";
                        Mensaje.AlternateViews.Add(htmlView);
                        // Blank paths are skipped. A path that cannot be opened makes the
                        // Attachment constructor throw, and the outer catch records it as ERROR1.
                        if (ArchivoPDF.Trim() != "") Mensaje.Attachments.Add(new Attachment(ArchivoPDF));
                        if (ArchivoXML.Trim() != "") Mensaje.Attachments.Add(new Attachment(ArchivoXML));
                        // When AdjuntarReporte is true the report is always taken from the same
                        // fixed file path.
                        if (AdjuntarReporte == true) Mensaje.Attachments.Add(new Attachment(@"C:\temp\ReporteMovimientosFactura.pdf"));
                        if (EdoCta.Trim() != "") Mensaje.Attachments.Add(new Attachment(EdoCta));
                        smtpClient.Credentials = new NetworkCredential(Configuracion.UsuarioEmail, Configuracion.PassEmail);
                        if (Configuracion.SMTPPort != 0) smtpClient.Port = Configuracion.SMTPPort;
                        // Converts TimeOutMail from seconds to milliseconds; the default 60
                        // becomes 60000.
                        smtpClient.Timeout = Configuracion.TimeOutMail * 1000;
                        if (Configuracion.SMTPSSL == 0) smtpClient.EnableSsl = false;
                        else smtpClient.EnableSsl = true;
                        try
                        {
                            // A separate instance reloads configuration for Configuracion.BD on
                            // its own connection and then closes it. The sender, port, timeout,
                            // SSL and credentials were already copied into the message and the
                            // client above, so the reload affects only the check below and later
                            // sends. If the reload throws, the error is not an SmtpException and
                            // reaches the outer catch.
                            ClasseVellaro FEVellaro = new ClasseVellaro();
                            FEVellaro.CargarConfiguracion(Configuracion.BD);
                            FEVellaro.Destruir();
                            FEVellaro = null;
                            // When the reloaded PassCertificado is exactly "30", nothing is sent
                            // and the fixed text below is recorded as error 3 with tag ERROR3.
                            if (Configuracion.PassCertificado != "30")
                            {
                                Configuracion.CargarError("EnvioCorreo", "Info", "TimeOut: "+smtpClient.Timeout, false);
								smtpClient.Send(Mensaje);
                                // This is a process-wide ServicePointManager setting. It is
                                // changed only after a successful send and affects later HTTP
                                // requests, not this message.
                                System.Net.ServicePointManager.Expect100Continue = false;
                                Respuesta.NumError = 0;
                                Respuesta.Descripcion = "OK";
                            }
                            else
                            {
                                string ErrorMacro = "Se superó la asignación de almacenamiento. La respuesta del servidor fue: 5.3.4 Requested action aborted; Our daily message limit was meant to stop spammers--we're sorry that it's getting in your way. You can wait a day to send your message.";
                                Respuesta.NumError = 3;
                                // Single quotes are removed and backslashes become spaces in the
                                // stored description, the same treatment given to the other EMAIL
                                // errors.
                                Respuesta.Descripcion = ("EMAIL " + ErrorMacro.Trim()).Replace("'", "").Replace(@"\", " ");
                                Configuracion.CargarError("EnvioCorreo", "ERROR3", "EMAIL No se Pudo Enviar el Correo a " + NombreCliente.Trim() + "(" + eMail.Trim() + "):" + ErrorMacro, false);
                            }
                        }
                        catch (SmtpException ex)
                        {
                            // SMTP failures are tagged ERROR2, and the log also includes the inner
                            // exception message when there is one.
                            Respuesta.NumError = 3;
                            Respuesta.Descripcion = ("EMAIL " + ex.Message.Trim()).Replace("'", "").Replace(@"\", " ");
                            Configuracion.CargarError("EnvioCorreo", "ERROR2", "EMAIL No se Pudo Enviar el Correo a " + NombreCliente.Trim() + "(" + eMail.Trim() + "):" + ex.Message + ":" + (ex.InnerException != null ? ex.InnerException.Message : ""), false);
                        }
                        finally
                        {
                            // Runs after a successful send and after any exception. The attachments
                            // are disposed with the message, which releases their open files. A
                            // non-SMTP exception still reaches the outer catch afterwards.
                            foreach (Attachment Adjunto in Mensaje.Attachments) Adjunto.Dispose();
                            Mensaje.Dispose();
                            Mensaje = null;
                            htmlView.Dispose();
                            htmlView = null;
                            smtpClient = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other exception, from building the message, loading attachments or
                        // reloading configuration, is tagged ERROR1.
                        Respuesta.NumError = 3;
                        Respuesta.Descripcion = ("EMAIL " + ex.Message.Trim()).Replace("'", "").Replace(@"\", " ");
                        Configuracion.CargarError("EnvioCorreo", "ERROR1", "EMAIL No se Pudo Enviar el Correo a " + NombreCliente.Trim() + "(" + eMail.Trim() + "):" + ex.Message, false);
                    }
                }
                else 
                {
                    // A blank address fails with code 4 without contacting the server.
                    Respuesta.NumError = 4;
                    Respuesta.Descripcion = "Email Vacio, no Valido";
                }
            }
            else 
            {
                // Returned when CargarConfiguracion never produced a sender.
                Respuesta.NumError = 3;
                Respuesta.Descripcion = "EMAIL No Esta configurado el sistema para Enviar emails. Verifique que la Configuracion este Completa";
            }
        }
        /// <summary>
        /// Writes each setting of objConfiguracion as one Variable/Valor row in database BD. The
        /// key names are the ones CargarConfiguracion switches on, so a renamed key here will not
        /// be read back there.
        /// </summary>
        public void GuardarConfiguraciones(ClasseVellaro.ConfiguracionFE objConfiguracion,string BD)
        {
            try
            {
                // GuardarConfiguracion handles its own errors, so one failed row does not stop the
                // others. This outer catch sees only exceptions from reading objConfiguracion,
                // such as a null SERIEELECTRONICAINTERNET making Trim throw, and in that case
                // every key after the failing one is left unwritten.
                GuardarConfiguracion("1METODOFACTURACION", objConfiguracion.MetodoFacturacion,BD);
                GuardarConfiguracion("RUTAXML", objConfiguracion.RutaXML,BD);
                GuardarConfiguracion("RUTAPDF", objConfiguracion.RutaPDF,BD);
                GuardarConfiguracion("URLWS", objConfiguracion.UrlWS,BD);
                GuardarConfiguracion("RUTACERTIFICADO", objConfiguracion.RutaCertificado,BD);
                GuardarConfiguracion("PASSCERTIFICADO", objConfiguracion.PassCertificado,BD);
                GuardarConfiguracion("USUARIOWS", objConfiguracion.UsuarioWS,BD);
                GuardarConfiguracion("PASSWS", objConfiguracion.PassWS,BD);
                GuardarConfiguracion("RUTABITACORA", objConfiguracion.RutaBitacora,BD);
                GuardarConfiguracion("FACTURACIONCONTADO", objConfiguracion.FacturacionContado,BD);
                GuardarConfiguracion("FACTURACIONCREDITO", objConfiguracion.FacturacionCredito,BD);
                GuardarConfiguracion("ADJUNTARREPORTE", objConfiguracion.AdjuntarReporte,BD);
                GuardarConfiguracion("MANTENIMIENTOFACTURASCREDITO", objConfiguracion.MantenimientoFacturasCredito,BD);
                GuardarConfiguracion("DESGLOSEIEPS", objConfiguracion.DesgloseIEPS,BD);
                GuardarConfiguracion("IMPRIMIRFACTURASTICKET", objConfiguracion.ImprimirFacturasTicket,BD);
                GuardarConfiguracion("PAGAREENTICKET", objConfiguracion.PagareEnTicket,BD);
                GuardarConfiguracion("SERIEELECTRONICAPISTAS", objConfiguracion.SerieElectronicaPistas,BD);
                GuardarConfiguracion("SITIODESCARGA", objConfiguracion.SitioDescarga,BD);
                GuardarConfiguracion("SMTPHOST", objConfiguracion.SMTPHost,BD);
                GuardarConfiguracion("SMTPPORT", objConfiguracion.SMTPPort,BD);
                GuardarConfiguracion("SMTPSSL", objConfiguracion.SMTPssl,BD);
                GuardarConfiguracion("EMAIL", objConfiguracion.eMail,BD);
                GuardarConfiguracion("EMAILCC", objConfiguracion.eMailCC,BD);
                GuardarConfiguracion("EMAILNOMBRE", objConfiguracion.eMailNombre,BD);
                GuardarConfiguracion("EMAILUSER", objConfiguracion.eMailUser, BD);
                GuardarConfiguracion("EMAILPASS", objConfiguracion.eMailPass,BD);
                // Numeric settings are stored as text, which CargarConfiguracion turns back into
                // numbers with int.Parse and its fallbacks.
                GuardarConfiguracion("TIMEOUTMAIL", objConfiguracion.TimeOutMail.ToString(),BD);
                GuardarConfiguracion("AUTOINICIARPROGRAMA", objConfiguracion.AutoIniciarPrograma,BD);
                GuardarConfiguracion("REGIMENESFISCALES", objConfiguracion.RegimenesFiscales,BD);
                GuardarConfiguracion("PERMITIRFACTURACIONINTERNET", objConfiguracion.PERMITIRFACTURACIONINTERNET.ToString(), BD);
                GuardarConfiguracion("PERMITIREDICIONEMPRESASINTERNET", objConfiguracion.PERMITIREDICIONEMPRESASINTERNET.ToString(), BD);
                GuardarConfiguracion("SERIEELECTRONICAINTERNET", objConfiguracion.SERIEELECTRONICAINTERNET.Trim(), BD);
                GuardarConfiguracion("CADUCIDADINTERNET", objConfiguracion.CADUCIDADINTERNET.ToString(), BD);
                GuardarConfiguracion("PERMITIRFACTURACIONLOCALSINLOGUEARSE", objConfiguracion.PERMITIRFACTURACIONLOCALSINLOGUEARSE.ToString(), BD);
                GuardarConfiguracion("PERMITIREDICIONEMPRESASSINLOGUEARSE", objConfiguracion.PERMITIREDICIONEMPRESASSINLOGUEARSE.ToString(), BD);
                GuardarConfiguracion("SERIEELECTRONICALOCALSINLOGUEARSE", objConfiguracion.SERIEELECTRONICALOCALSINLOGUEARSE.ToString().Trim(), BD);
                GuardarConfiguracion("CADUCIDADSINLOGUEARSE", objConfiguracion.CADUCIDADSINLOGUEARSE.ToString(), BD);
                GuardarConfiguracion("NOTACREDITODEFAULT", objConfiguracion.NOTACREDITODEFAULT.ToString(), BD);
            }
            catch (Exception ex)
            {
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
            }
        }
        /// <summary>
        /// Stores one Variable/Valor pair through FE_GuardarConfiguracion. Each call closes and
        /// reopens the shared connection with a string rebuilt from Configuracion.ServidorSQL and
        /// BD, and it also updates Configuracion.strConn.
        /// </summary>
        protected void GuardarConfiguracion(string Variable, string Valor,string BD)
        {
            // A new command is created for each call, so the two parameters below do not pile up
            // across calls.
            objCmd = new SqlCommand("FE_GuardarConfiguracion", objConn);
            objCmd.CommandType = System.Data.CommandType.StoredProcedure;

            objParam = new SqlParameter("@Variable", System.Data.SqlDbType.Char);
            objParam.Value = Variable;
            objCmd.Parameters.Add(objParam);

            objParam = new SqlParameter("@Valor", System.Data.SqlDbType.Char);
            objParam.Value = Valor;
            objCmd.Parameters.Add(objParam);
            try
            {
                if (objConn.State == System.Data.ConnectionState.Open)
                {
                    objConn.Close();
                }
                objConn.ConnectionString = Configuracion.strConn = "data source=" + Configuracion.ServidorSQL + ";initial catalog=" + BD + ";persist security info=True;password=<password>;user id=SqlAdmin;packet size=4096";
                objConn.Open();
                objCmd.ExecuteNonQuery(); 
            }
            catch (Exception ex)
            {
                // The error is reported and swallowed, so the caller cannot tell from this method
                // whether the row was saved.
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
            }
        }
        /// <summary>
        /// Obtiene las transacciones con el estatus P==pendiente y R==Reintentar, y las actualiza a S==sellar
        /// </summary>
        /// <returns>Regresa un DataReader</returns>
        public SqlDataReader TransaccionesPendientes()
        {
            objCmd = new SqlCommand("FE_TransaccionesPendientes", objConn);
            objCmd.CommandType = System.Data.CommandType.StoredProcedure;

            SqlDataReader drTransaccionesPendientes;

            try
            {
                // An already open connection is reused as it is, including whatever database
                // CargarConfiguracion or GuardarConfiguracion last pointed it at. A closed one is
                // opened with the string taken in the constructor.
                if (objConn.State == System.Data.ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }

                drTransaccionesPendientes = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {                
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }
            return drTransaccionesPendientes;
        }
        /// <summary>
        /// Follows the same pattern as TransaccionesPendientes but runs
        /// FE_TransaccionesPendientesEnviar. The returned reader likewise holds the shared
        /// connection until the caller closes it.
        /// </summary>
        public SqlDataReader TransaccionesPendientesEnviar()
        {
            objCmd = new SqlCommand("FE_TransaccionesPendientesEnviar", objConn);
            objCmd.CommandType = System.Data.CommandType.StoredProcedure;

            SqlDataReader drTransaccionesPendientes;

            try
            {
                if (objConn.State == System.Data.ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }

                drTransaccionesPendientes = objCmd.ExecuteReader();
            }
            catch (Exception ex)
            {                
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }
            return drTransaccionesPendientes;
        }
        /// <summary>
        /// Runs FE_ReactivarTransaccionesProceso without reading results. Errors are reported and
        /// then rethrown.
        /// </summary>
        public void ReactivarTransaccionesProceso()
        {
            objCmd = new SqlCommand("FE_ReactivarTransaccionesProceso", objConn);
            objCmd.CommandType = System.Data.CommandType.StoredProcedure;

            try
            {
                if (objConn.State == System.Data.ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }

                objCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {                
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }
        }
        /// <summary>
        /// Runs FE_VerificarFacturasConError for its effect inside the database only; any rows it
        /// returns are never read.
        /// </summary>
        public void VerificarFacturasConError()
        {
            objCmd = new SqlCommand("FE_VerificarFacturasConError", objConn);
            objCmd.CommandType = System.Data.CommandType.StoredProcedure;

            try
            {
                if (objConn.State == System.Data.ConnectionState.Closed)
                {
                    objConn.ConnectionString = strConn;
                    objConn.Open();
                }

                SqlDataReader drFacturasConError = objCmd.ExecuteReader();
                // Closing the reader right away frees the shared connection for the next command.
                drFacturasConError.Close();
            }
            catch (Exception ex)
            {                
                Configuracion.CargarError("ClasseVellaro", "ERROR", ex.Message, false);
                throw ex;
            }
        }
    }
}
