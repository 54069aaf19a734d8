/*
 * A Windows service that polls a database, through the x.ClasseVellaro library, for pending
 * electronic-invoice transactions and runs each one on a background worker. Iniciar reads the SQL
 * server and database from the registry via VerificarBD, builds Configuracion.strConn, loads the
 * library configuration and starts two timers. Each tick switches its timer off, reads pending
 * rows and packs a row into a comma-separated string for its BackgroundWorker. The DoWork handler
 * splits that string back by position and calls the matching library method. The invoice timer and
 * worker form one pair and the mail timer and worker another; each timer is switched back on at
 * the end of its tick when nothing was dispatched, and otherwise by its worker's
 * RunWorkerCompleted.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace LanbeTro
{
    public class Service1 : ServiceBase
    {
        /// <summary>
        /// Last library response for each worker. Both are set to null after a pass that hands
        /// nothing to the worker, or when the worker completes.
        /// </summary>
        x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro.RespuestaFuncion();
        x.ClasseVellaro.RespuestaFuncion RespuestaCorreos = new x.ClasseVellaro.RespuestaFuncion();
        /// <summary>
        /// Each timer is switched off on entry to its Elapsed handler. It is switched on again
        /// either by that handler or by the completion handler of the worker it fed.
        /// </summary>
        private System.Timers.Timer TimerFacturas = new System.Timers.Timer();
        private System.Timers.Timer TimerCorreos = new System.Timers.Timer();
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Their DoWork and RunWorkerCompleted handlers are attached in InitializeComponent.
        /// ProcesoFacturas takes GeneraCFD, CancelaCFD, ImprimirCFDTicket and GeneraReporteMensual
        /// strings, and ProcesoCorreos takes EnviarCFD strings.
        /// </summary>
        private BackgroundWorker ProcesoFacturas = new BackgroundWorker();
        private BackgroundWorker ProcesoCorreos = new BackgroundWorker();
        public Service1()
        {
            // Sets ServiceName and wires both workers, so this must run before any RunWorkerAsync
            // call.
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Iniciar logs the reason and returns false when the registry settings or the library
            // configuration are missing; nothing below runs then.
            if (Iniciar())
            {
                Service1 myService = new Service1();
                Configuracion.EscribirENBitacora("ServiceName:" + myService.ServiceName.ToString());

                myService.TimerFacturas.Enabled = true;
                // The interval is in milliseconds, so 1000 means one tick per second.
                myService.TimerFacturas.Interval = 1000; //Number in milisecinds, 2000 = 2 Seconds       
                myService.TimerCorreos.Enabled = true;
                myService.TimerCorreos.Interval = 1000; //Number in milisecinds, 2000 = 2 Seconds       
                
                myService.TimerFacturas.Elapsed += new System.Timers.ElapsedEventHandler(myService.TimerFacturas_Elapsed);
                myService.TimerCorreos.Elapsed += new System.Timers.ElapsedEventHandler(myService.TimerCorreos_Elapsed);
                Console.ReadLine();
            }
        }

        protected override void OnStop()
        {

        }

        #region SERVICIO
        /// <summary>
        /// Returns a status string. "00" means the server and database were stored in
        /// Configuracion, "01 ..." means a registry value is missing or the server is blank, and
        /// "02 " plus the message means reading threw. Iniciar treats only "00" as success.
        /// </summary>
        protected string VerificarBD()
        {
            try
            {
                string descripcion = ServiceName;
                descripcion = "LANBETRO";
                Configuracion.CargarError("VerificarBD", "Info", "NombreServicio:" + descripcion, false);
                // Default read, kept when the switch below matches no case.
                string baseDatos = RegistroRegedit.Leer("BaseDatos");
                // The service name chooses the registry value that holds the database: LANBETRO
                // reads BaseDatos, and LANBETROA, B and C read BaseDatosA, B and C. Matching
                // ignores case.
                switch (descripcion.ToUpper())
                {
                    case "LANBETRO":
                        baseDatos = RegistroRegedit.Leer("BaseDatos");
                        break;
                    case "LANBETROA":
                        baseDatos = RegistroRegedit.Leer("BaseDatosA");
                        break;
                    case "LANBETROB":
                        baseDatos = RegistroRegedit.Leer("BaseDatosB");
                        break;
                    case "LANBETROC":
                        baseDatos = RegistroRegedit.Leer("BaseDatosC");
                        break;
                }
                string servidorSQL = RegistroRegedit.Leer("ServidorSQL");
                // The server is checked before the database. An empty database name passes here
                // and is rejected by Iniciar instead.
                if (servidorSQL == null) return "01 NO SE ENCONTRO LA LLAVE ServidorSQL";
                if (servidorSQL.Trim() == "") return "01 LA LLAVE ServidorSQL esta Vacia";
                if (baseDatos == null) return "01 NO SE ENCONTRO LA LLAVE BaseDatos";
                // Configuracion is written only after all checks pass, so on any failure BD keeps
                // the empty value Iniciar gave it.
                Configuracion.BD = baseDatos;
                Configuracion.ServidorSQL = servidorSQL;
                return "00";
            }
            catch (Exception e)
            {
                return "02 " + e.Message;
            }
        }

        protected bool Iniciar()
        {
            // BD is reset first so that a failed VerificarBD leaves it blank, which the test below
            // reads as failure.
            Configuracion.BD = "";
            Configuracion.RutaAplicacion = @"C:\ConfigFE";

            string verificarBD = VerificarBD();
            // This passes for any database name that is not blank after trimming.
            if (Configuracion.BD.ToString().Trim().ToUpper() != ""
                || Configuracion.BD.ToString().Trim().ToUpper() == "RADEC"
                || Configuracion.BD.ToString().Trim().ToUpper() == "CENTRORADEC"
                || Configuracion.BD.ToString().Trim().ToUpper() == "COVES")
            {
                // The connection string is built from the server and database values just read
                // from the registry, with SQL Server authentication.
                Configuracion.strConn = @"data source=" + Configuracion.ServidorSQL + @";initial catalog=" + Configuracion.BD
                    + @";persist security info=True;password=<password>;user id=SqlAdmin;packet size=4096";
                x.ClasseVellaro llamada_ClasseVellaro = new x.ClasseVellaro();

                // On false, the library instance is released, "PROGRAMA NO CONFIGURADO" is logged
                // and startup reports failure.
                if (llamada_ClasseVellaro.CargarConfiguracion(Configuracion.BD))
                {
                    string Version = "150407";
                    llamada_ClasseVellaro.VerificarVersionFacturacionElectronicaVELLARO(Version);
                    Configuracion.EscribirENBitacora("SERVICIO INICIADO SOBRE BD:" + Configuracion.BD + " " + Version);
                    // This is called before the timers start, so it finishes before any tick asks
                    // for pending transactions.
                    llamada_ClasseVellaro.ReactivarTransaccionesProceso();
                    llamada_ClasseVellaro.Destruir();
                    llamada_ClasseVellaro = null;
                    TimerFacturas.Start();
                    TimerCorreos.Start();
                    return true ;
                }
                else
                {
                    llamada_ClasseVellaro.Destruir();
                    llamada_ClasseVellaro = null;
                    Configuracion.EscribirENBitacora("PROGRAMA NO CONFIGURADO");
                    return false ;
                }
            }
            else
            {
                // VerificarBD can succeed with a blank database value. For example, BaseDatos
                // holding "" logs "BASE DE DATOS INCORRECTA ''" instead of "00".
                if (verificarBD.ToUpper().Trim() == "00")
                {
                    verificarBD = "BASE DE DATOS INCORRECTA '" + Configuracion.BD + "'";
                }
                Configuracion.EscribirENBitacora(verificarBD);
                return false ;
            }
        }

        private bool IntToBool(int Valor)
        {
            // Only 1 gives true; 0, 2 or -1 give false.
            if (Valor == 1) return true; else return false;
        }
        
        private void TimerFacturas_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Switching off first stops further ticks while this pass, and any worker it starts,
            // is running.
            TimerFacturas.Enabled = false;
            bool enviado = false;
            
            // Records the time of each tick under FE_Activo, before any database work, so it is
            // written even when the pass fails.
            InstallerLanbeTro.Escribir("FE_Activo", DateTime.Now.ToString());
            
            // Made before the try, so that the catch can release it (and with it the reader).
            x.ClasseVellaro llamada_ClasseVellaro = new x.ClasseVellaro();
            try
            {
                SqlDataReader drCascaron;
                drCascaron = llamada_ClasseVellaro.TransaccionesPendientes();

                // These are declared outside the loop, so a row whose method matches none of the
                // cases keeps the values the previous row set. For example, a BUZONFISCAL row
                // followed by a FINKOK row sends buzonFiscal true, timbreFiscal true and "FK" for
                // the second row.
                bool buzonFiscal = false;
                bool timbreFiscal = false;
                string metodoTF ="";
                if (drCascaron.Read())
                {
                    do
                    {
                        // The method is compared after trimming and upper-casing. TIMBREFISCAL
                        // maps to "TF", SOLUCIONFACTIBLE to "SF", PRODIGIA to "PR" and FINKOK to
                        // "FK"; all four set timbreFiscal.
                        if (drCascaron["MetodoFacturacionE"].ToString().Trim().ToUpper() == "BUZONFISCAL") buzonFiscal = true;
                        else if (drCascaron["MetodoFacturacionE"].ToString().Trim().ToUpper() == "TIMBREFISCAL")
                        {
                            timbreFiscal = true;
                            metodoTF = "TF";
                        }
                        else if (drCascaron["MetodoFacturacionE"].ToString().Trim().ToUpper() == "SOLUCIONFACTIBLE")
                        {
                            timbreFiscal = true;
                            metodoTF = "SF";
                        }
                        else if (drCascaron["MetodoFacturacionE"].ToString().Trim().ToUpper() == "PRODIGIA")
                        {
                            timbreFiscal = true;
                            metodoTF = "PR";
                        }
                        else if (drCascaron["MetodoFacturacionE"].ToString().Trim().ToUpper() == "FINKOK")
                        {
                            timbreFiscal = true;
                            metodoTF = "FK";
                        }
                        // int.Parse throws on an empty or non-numeric column. The catch below then
                        // ends the whole pass.
                        int NumFactura = int.Parse(drCascaron["NumFactura"].ToString());
                        int NumSerie = int.Parse(drCascaron["NumSerie"].ToString());
                        int NumTransaccion = int.Parse(drCascaron["NumTransaccion"].ToString());
                        int Estado = int.Parse(drCascaron["Estado"].ToString());
                        string strSistema = drCascaron["Sistema"].ToString();
                        int EnviarCorreo = int.Parse(drCascaron["EnviarCorreo"].ToString());
                        int CrearRemision = int.Parse(drCascaron["CrearRemision"].ToString());
                        string TipoComprobante = drCascaron["TipoComprobante"].ToString().Trim();
                        
                        switch (drCascaron["Operacion"].ToString().Trim())
                        {
                            case "GeneraCFD":
                                // The fields are positional and must match the indexes in
                                // ProcesoFacturas_DoWork. For example, factura 15, serie 2,
                                // transaction 7 with FINKOK gives
                                // "GeneraCFD,15,2,7,False,True,FK,1,1,0,I"; bool prints as
                                // True/False, which bool.Parse reads back.
                                var paramGeneraCFD = "GeneraCFD," + NumFactura.ToString() + 
                                    "," + NumSerie.ToString() + "," + NumTransaccion.ToString() + "," + buzonFiscal + 
                                    "," + timbreFiscal + "," + metodoTF +
                                    "," + Estado + "," + EnviarCorreo + "," + CrearRemision + "," + TipoComprobante;
                                ProcesoFacturas.RunWorkerAsync(paramGeneraCFD);
                                // Once a row is handed over, enviado stays true, so this tick
                                // leaves the timer off and ProcesoFacturas_RunWorkerCompleted
                                // turns it back on.
                                enviado = true;
                                break;
                            case "CancelaCFD":
                                // Eight fields: there is no Estado, EnviarCorreo or CrearRemision,
                                // so TipoComprobante sits at index 7.
                                var paramCancelaCFD = "CancelaCFD," + NumFactura.ToString() +
                                    "," + NumSerie.ToString() + "," + NumTransaccion.ToString() + "," + buzonFiscal +
                                    "," + timbreFiscal +"," + metodoTF +
                                    "," + TipoComprobante;
                                ProcesoFacturas.RunWorkerAsync(paramCancelaCFD);
                                enviado = true;
                                break;
                            case "ImprimirCFDTicket":
                                var paramImprimirTicket = "ImprimirCFDTicket," + NumFactura.ToString() +
                                   "," + NumSerie.ToString() + "," + NumTransaccion.ToString() + "," + buzonFiscal +
                                   "," + timbreFiscal +"," + metodoTF + 
                                   "," + TipoComprobante;
                                ProcesoFacturas.RunWorkerAsync(paramImprimirTicket);
                                enviado = true;
                                break;
                            // Handed to ProcesoFacturas, whose completion turns this timer back on.
                            case "GeneraReporteMensual":
                                // Only the three numbers follow the operation name.
                                var paramGeneraReporteMensual = "GeneraReporteMensual," + NumFactura.ToString() +
                                   "," + NumSerie.ToString() + "," + NumTransaccion.ToString();
                                ProcesoFacturas.RunWorkerAsync(paramGeneraReporteMensual);
                                enviado = true;
                                break;
                            // EnviarCFD rows are left to TimerCorreos_Elapsed.
                            case "EnviarCFD":
                                break;
                        }
                    }
                    while (drCascaron.Read());
                }
                // The reader is closed before the library instance that produced it is released.
                drCascaron.Close();
                drCascaron = null;
               
                llamada_ClasseVellaro.Destruir();
                llamada_ClasseVellaro = null;
                // A dispatched worker owns Respuesta until it completes.
                if (!enviado) Respuesta = null;

            }
            catch (Exception myError)
            {
                // The error is logged and the message is kept in Respuesta, which is created if a
                // previous pass cleared it.
                Configuracion.CargarError("Principal", "Error", myError.Message, false);
                llamada_ClasseVellaro.Destruir();
                if (Respuesta == null) Respuesta = new x.ClasseVellaro.RespuestaFuncion();
                Respuesta.Descripcion = myError.Message;
            }

            // After an exception with nothing dispatched, polling resumes on the next interval.
            if (!enviado) TimerFacturas.Enabled = true;
        }

        /// <summary>
        /// Mail counterpart of TimerFacturas_Elapsed. Only EnviarCFD rows are dispatched; the other
        /// operations are skipped.
        /// </summary>
        private void TimerCorreos_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TimerCorreos.Enabled = false;
            bool enviado = false;
            // A fresh response is made each tick so the catch below always has an object to write
            // the message into.
            RespuestaCorreos = new x.ClasseVellaro.RespuestaFuncion();
            
            x.ClasseVellaro llamada_ClasseVellaro = new x.ClasseVellaro();
            try
            {
                SqlDataReader drCascaron;
                drCascaron = llamada_ClasseVellaro.TransaccionesPendientesEnviar();
                
                if (drCascaron.Read())
                {
                    do
                    {
                        int NumFactura = int.Parse(drCascaron["NumFactura"].ToString());
                        int NumSerie = int.Parse(drCascaron["NumSerie"].ToString());
                        int NumTransaccion = int.Parse(drCascaron["NumTransaccion"].ToString());
                        // Unlike the invoice side, TipoComprobante is not trimmed here.
                        string TipoComprobante = drCascaron["TipoComprobante"].ToString();
                        switch (drCascaron["Operacion"].ToString().Trim())
                        {
                            case "GeneraCFD":
                                break;
                            case "CancelaCFD":
                                break;
                            case "GeneraReporteMensual":
                                break;
                            case "EnviarCFD":
                                var paramEnviarCFD = NumFactura.ToString() + "," + NumSerie.ToString() 
                                    + "," + NumTransaccion.ToString() + "," + TipoComprobante;
                                ProcesoCorreos.RunWorkerAsync(paramEnviarCFD);
                                enviado = true;
                                break;
                        }
                    }
                    while (drCascaron.Read());
                }
                drCascaron.Close();
                drCascaron = null;

                llamada_ClasseVellaro.Destruir();
                llamada_ClasseVellaro = null;
                // As on the invoice side, a dispatched worker owns RespuestaCorreos until
                // ProcesoCorreo_RunWorkerCompleted clears it.
                if (!enviado) RespuestaCorreos = null;

            }
            catch (Exception myError)
            {
                Configuracion.CargarError("Principal", "Error", myError.Message, false);
                llamada_ClasseVellaro.Destruir();
                RespuestaCorreos.Descripcion = myError.Message;
            }

            if (!enviado) TimerCorreos.Enabled = true;
        }
        #endregion

        #region ejecucion en Background
        /// <summary>
        /// Runs on a worker thread. The first field picks the operation and the rest are read by
        /// position, using the layouts built in TimerFacturas_Elapsed.
        /// </summary>
        private void ProcesoFacturas_DoWork(object sender, DoWorkEventArgs e)
        {
            string param = e.Argument.ToString();
            string Operacion = param.Split(',')[0];
            int NumFactura, NumSerie,NumTransaccion,Estado,EnviarCorreo,CrearRemision;
            bool buzonFiscal, timbreFiscal;
            string metodoTF;
            string TipoComprobante = "I";
            x.ClasseVellaro llamada_ClasseVellaro = new x.ClasseVellaro();

            switch (Operacion.Trim())
            {
                case "GeneraCFD":
                    // Indexes 1 to 10 follow the eleven-field GeneraCFD layout, and the two int
                    // flags become bool through IntToBool below.
                    NumFactura = int.Parse(e.Argument.ToString().Split(',')[1]);
                    NumSerie = int.Parse(e.Argument.ToString().Split(',')[2]);
                    NumTransaccion = int.Parse(e.Argument.ToString().Split(',')[3]);
                    buzonFiscal = bool.Parse(e.Argument.ToString().Split(',')[4]);
                    timbreFiscal = bool.Parse(e.Argument.ToString().Split(',')[5]);
                    metodoTF = e.Argument.ToString().Split(',')[6];
                    Estado = int.Parse(e.Argument.ToString().Split(',')[7]);
                    EnviarCorreo = int.Parse(e.Argument.ToString().Split(',')[8]);
                    CrearRemision = int.Parse(e.Argument.ToString().Split(',')[9]);
                    TipoComprobante = e.Argument.ToString().Split(',')[10];
                    // The library result is stored in Respuesta. On NumError 0 a readable summary
                    // is added to DescripcionBF.
                    Respuesta = llamada_ClasseVellaro.GeneraCFD(NumFactura, NumSerie, NumTransaccion, buzonFiscal, 
                        timbreFiscal,metodoTF, Estado, IntToBool(EnviarCorreo), IntToBool(CrearRemision),TipoComprobante);
                    if (Respuesta.NumError == 0) Respuesta.DescripcionBF  = "Generado CFD, Factura:" + NumFactura.ToString() + " Serie:" + NumSerie.ToString();
                    // The completion time is written under FE_GeneraCFD; the cancel and print
                    // cases below use their own keys.
                    InstallerLanbeTro.Escribir("FE_GeneraCFD", DateTime.Now.ToString());
                    break;
                case "CancelaCFD":
                    // Index 7 is TipoComprobante here, because the cancel layout has eight fields.
                    NumFactura = int.Parse(e.Argument.ToString().Split(',')[1]);
                    NumSerie = int.Parse(e.Argument.ToString().Split(',')[2]);
                    NumTransaccion = int.Parse(e.Argument.ToString().Split(',')[3]);
                    buzonFiscal = bool.Parse(e.Argument.ToString().Split(',')[4]);
                    timbreFiscal = bool.Parse(e.Argument.ToString().Split(',')[5]);
                    metodoTF = e.Argument.ToString().Split(',')[6];
                    TipoComprobante = e.Argument.ToString().Split(',')[7];
                    Respuesta = llamada_ClasseVellaro.CancelaCFD(NumFactura, NumSerie, NumTransaccion, buzonFiscal, timbreFiscal,metodoTF,TipoComprobante);
                    if (Respuesta.NumError == 0) Respuesta.DescripcionBF  = "Cancelado CFD, Factura:" + NumFactura.ToString() + " Serie:" + NumSerie.ToString();
                    InstallerLanbeTro.Escribir("FE_CancelaCFD", DateTime.Now.ToString());
                    break;
                case "ImprimirCFDTicket":
                    NumFactura = int.Parse(e.Argument.ToString().Split(',')[1]);
                    NumSerie = int.Parse(e.Argument.ToString().Split(',')[2]);
                    NumTransaccion = int.Parse(e.Argument.ToString().Split(',')[3]);
                    buzonFiscal = bool.Parse(e.Argument.ToString().Split(',')[4]);
                    timbreFiscal = bool.Parse(e.Argument.ToString().Split(',')[5]);
                    metodoTF = e.Argument.ToString().Split(',')[6];
                    TipoComprobante = e.Argument.ToString().Split(',')[7];
                    Respuesta = llamada_ClasseVellaro.ImprimirCFDTicket(NumFactura, NumSerie, NumTransaccion, buzonFiscal, timbreFiscal,metodoTF,TipoComprobante);
                    if (Respuesta.NumError == 0) Respuesta.DescripcionBF  = "Imprimiendo CFD en Ticket, Factura:" + NumFactura.ToString() + " Serie:" + NumSerie.ToString();
                    // This key has no FE_ prefix, unlike the other cases.
                    InstallerLanbeTro.Escribir("ImprimirCFDTicket", DateTime.Now.ToString());
                    break;
                // No work is done; the instance is still released, and completion switches the
                // invoice timer back on.
                case "GeneraReporteMensual":
                    break;
                case "EnviarCFD":
                    break;

            }
            // This is reached only when no call above threw. A thrown exception surfaces as
            // e.Error in ProcesoFacturas_RunWorkerCompleted.
            llamada_ClasseVellaro.Destruir();
        }

        private void ProcesoCorreo_DoWork(object sender, DoWorkEventArgs e)
        {
            string param = e.Argument.ToString();
            // Indexes 0 to 3 match the four-field string built in TimerCorreos_Elapsed.
            int NumFactura = int.Parse(param.Split(',')[0]);
            int NumSerie = int.Parse(param.Split(',')[1]);
            int NumTransaccion = int.Parse(param.Split(',')[2]);
            string TipoComprobante = param.Split(',')[3];
            x.ClasseVellaro llamada_ClasseVellaro = new x.ClasseVellaro();
            // On NumError 0 a summary is added to DescripcionBF, and FE_EnviarCFD records the
            // time.
            RespuestaCorreos = llamada_ClasseVellaro.EnviarCFD(NumFactura, NumSerie, NumTransaccion, TipoComprobante);
            if (RespuestaCorreos.NumError == 0) RespuestaCorreos.DescripcionBF = "Enviado CFD, Factura:" + NumFactura.ToString() + " Serie:" + NumSerie.ToString();
            InstallerLanbeTro.Escribir("FE_EnviarCFD", DateTime.Now.ToString());
            llamada_ClasseVellaro.Destruir();
        }

        /// <summary>
        /// Runs after DoWork ends, even when it threw, so polling always resumes. What DoWork
        /// threw is logged.
        /// </summary>
        private void ProcesoFacturas_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null) Configuracion.CargarError("Principal", "Error", e.Error.Message, false);
            Respuesta = null;
            TimerFacturas.Enabled = true;
        }

        private void ProcesoCorreo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Mirrors the invoice completion: it logs any DoWork exception, clears
            // RespuestaCorreos and switches the mail timer back on, even when sending failed.
            if (e.Error != null) Configuracion.CargarError("Principal", "Error", e.Error.Message, false);
            RespuestaCorreos = null;
            TimerCorreos.Enabled = true;
        }
               
        #endregion

        #region TAREAS DE SISTEMA
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Attaching RunWorkerCompleted is what switches each timer back on after a dispatch;
        /// without it, polling would stop after the first handed-over row.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "LanbeTro";
            ProcesoCorreos.WorkerSupportsCancellation = true;
            ProcesoCorreos.DoWork += new DoWorkEventHandler(ProcesoCorreo_DoWork);
            ProcesoCorreos.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcesoCorreo_RunWorkerCompleted);
            ProcesoFacturas.WorkerSupportsCancellation = true;
            ProcesoFacturas.DoWork += new DoWorkEventHandler(ProcesoFacturas_DoWork);
            ProcesoFacturas.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcesoFacturas_RunWorkerCompleted);
        }
        #endregion

        
    }
}
