/*
 * Exercises ClasseVellaro's database side against a freshly built sample database: a configuration
 * saved and read back into the static Configuracion, the Transacciones queue as the service reads
 * and reactivates it, and a stored procedure whose error comes back as SqlException. xUnit builds
 * a new class instance for each test, so the Entorno field rebuilds the database and working
 * folder before every test. Values in Configuracion are static, though, and carry over from one
 * test to the next.
 */
using System.Data.SqlClient;
using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// ClasseVellaro against the database through the SQL Server stand-in: configuration, the queue
    /// of transactions, and a failing procedure.
    /// </summary>
    public class BaseDeDatosTests
    {
        /// <summary>
        /// Built before each test body runs; its constructor also loads the sample configuration,
        /// so every test starts with Configuracion already filled.
        /// </summary>
        private readonly Entorno Entorno = new Entorno();

        [Fact]
        public void LaConfiguracionGuardadaVuelveAlCargarla()
        {
            // Settings that other jobs read (SITIODESCARGA, PAGAREENTICKET, SERIEELECTRONICAPISTAS,
            // EMAILCC) stay blank: the configuration is static and outlives this test.
            x.ClasseVellaro.ConfiguracionFE Guardada = new x.ClasseVellaro.ConfiguracionFE
            {
                MetodoFacturacion = "VELLARO", RutaXML = "C:/temp/xml", RutaPDF = "C:/temp/pdf", RutaBitacora = "C:/temp/bitacora",
                UrlWS = "http://127.0.0.1:8091/", RutaCertificado = "C:/temp/certificados/otro.pfx",
                PassCertificado = Configuracion.ConvertToHex("secreto"), UsuarioWS = "usuario", PassWS = "clave",
                FacturacionContado = "1", FacturacionCredito = "2", AdjuntarReporte = "NO", MantenimientoFacturasCredito = "0",
                DesgloseIEPS = "0", ImprimirFacturasTicket = "0", PagareEnTicket = "", SerieElectronicaPistas = "", SitioDescarga = "",
                SMTPHost = "127.0.0.1", SMTPPort = "dos mil", SMTPssl = "no", eMail = "otra@gasolinera.example", eMailCC = "",
                eMailNombre = "Facturas", eMailUser = "", eMailPass = Configuracion.ConvertToHex("pase"), TimeOutMail = 30,
                AutoIniciarPrograma = "SI", RegimenesFiscales = "REGIMEN DE PRUEBA", PERMITIRFACTURACIONINTERNET = 1,
                SERIEELECTRONICAINTERNET = "B", CADUCIDADINTERNET = 15, SERIEELECTRONICALOCALSINLOGUEARSE = "C", NOTACREDITODEFAULT = "A"
            };
            // Saving is not checked on its own; CargarConfiguracion, which returns true when it
            // succeeds, reads the stored rows back into the static Configuracion, so the asserts
            // below test the whole round trip.
            new x.ClasseVellaro().GuardarConfiguraciones(Guardada, Entorno.BD);
            Assert.True(new x.ClasseVellaro().CargarConfiguracion(Entorno.BD));

            Assert.Equal("http://127.0.0.1:8091/", Configuracion.UrlWS);
            Assert.Equal("C:/temp/certificados/otro.pfx", Configuracion.RutaCertificado);
            // Passwords are stored in the hex form that ConvertToHex gives, and come back as plain
            // text after loading.
            Assert.Equal("secreto", Configuracion.PassCertificado);
            Assert.Equal("pase", Configuracion.PassEmail);
            Assert.Equal("otra", Configuracion.UsuarioEmail);
            Assert.Equal("otra@gasolinera.example", Configuracion.Remitente.Address);
            Assert.Equal("REGIMEN DE PRUEBA", Configuracion.RegimenesFiscales);
            Assert.Equal(30, Configuracion.TimeOutMail);
            Assert.Equal(15, Configuracion.CADUCIDADINTERNET);
            Assert.Equal("B", Configuracion.SERIEELECTRONICAINTERNET);
            Assert.Equal("A", Configuracion.NOTACREDITODEFAULT);
            // Numbers that don't parse take their fallbacks.
            Assert.Equal(0, Configuracion.SMTPPort);
            // The port 'dos mil' and the SSL value 'no' both load as 0.
            Assert.Equal(0, Configuracion.SMTPSSL);

            // Writing 'x' straight into the table skips GuardarConfiguraciones, so the reload
            // meets text that cannot be parsed for these two variables.
            Entorno.Valor("update Configuracion set Valor = 'x' where Variable in ('TIMEOUTMAIL', 'PERMITIREDICIONEMPRESASINTERNET')");
            Assert.True(new x.ClasseVellaro().CargarConfiguracion(Entorno.BD));
            // An unparsable TIMEOUTMAIL falls back to 60, not to the 30 saved earlier and not to
            // 0, so the fallback differs from one setting to another.
            Assert.Equal(60, Configuracion.TimeOutMail);
            // Guardada never set this variable; when its text does not parse it loads as 1.
            Assert.Equal(1, Configuracion.PERMITIREDICIONEMPRESASINTERNET);
        }

        [Fact]
        public void UnaTransaccionPendienteSeEntregaUnaVezYVuelveAlReactivarla()
        {
            // Queued with Estado 3 and EnviarCorreo 1. The EnviarCFD row queued after it is never
            // returned by TransaccionesPendientes below.
            int NumTransaccion = Entorno.Encolar("CancelaCFD", 2, "BUZONFISCAL", 3, 1);
            Entorno.Encolar("EnviarCFD", 1);
            x.ClasseVellaro Vellaro = new x.ClasseVellaro();

            using (SqlDataReader Fila = Vellaro.TransaccionesPendientes())
            {
                Assert.True(Fila.Read());
                Assert.Equal(NumTransaccion, int.Parse(Fila["NumTransaccion"].ToString()));
                // Joined in order: operation, invoice 2, serie 1 from Encolar, method, Estado 3,
                // EnviarCorreo 1, then CrearRemision 0 and TipoComprobante I, which Encolar leaves
                // out of its insert.
                Assert.Equal("CancelaCFD 2 1 BUZONFISCAL 3 1 0 I", string.Join(" ", Fila["Operacion"], Fila["NumFactura"], Fila["NumSerie"],
                    Fila["MetodoFacturacionE"], Fila["Estado"], Fila["EnviarCorreo"], Fila["CrearRemision"], Fila["TipoComprobante"]));
                Assert.False(Fila.Read());
            }
            // Reading the row marks it S, and that keeps the second reader empty: each pending
            // transaction is handed out once.
            Assert.Equal("S", Entorno.Valor("select Estatus from Transacciones where NumTransaccion = @p0", NumTransaccion));
            using (SqlDataReader Fila = Vellaro.TransaccionesPendientes()) Assert.False(Fila.Read());

            // Left in process when the service stopped: retried at the next start.
            Entorno.Valor("update Transacciones set Estatus = 'X' where NumTransaccion = @p0", NumTransaccion);
            // Turns rows left as X into R, and R rows are handed out again, as the next reader
            // shows.
            Vellaro.ReactivarTransaccionesProceso();
            Assert.Equal("R", Entorno.Valor("select Estatus from Transacciones where NumTransaccion = @p0", NumTransaccion));
            using (SqlDataReader Fila = Vellaro.TransaccionesPendientes())
            {
                Assert.True(Fila.Read());
                Assert.Equal(NumTransaccion, int.Parse(Fila["NumTransaccion"].ToString()));
            }
        }

        [Fact]
        public void UnProcedimientoQueFallaLlegaComoSqlExceptionConSuMensaje()
        {
            // A real serie from the sample data is loaded, and only NumSerieE is changed, to 99, a
            // number with no row, so the update procedure raises its error.
            x.ClasseVellaro.SerieElectronica Serie = new x.ClasseVellaro().CargarSerieElectronica(1);
            Serie.NumSerieE = 99;
            SqlException Error = Assert.Throws<SqlException>(() => new x.ClasseVellaro().ActualizarSerieElectronica(Serie, Entorno.BD));
            // Mono's SqlException.Message repeats its one error's text after a line break.
            Assert.StartsWith("NO EXISTE LA SERIE ELECTRONICA", Error.Message);
            // 50000 is SQL Server's number for errors raised with a message string, so the
            // procedure's own text and number reach the caller unchanged.
            Assert.Equal(50000, Error.Number);
        }
    }
}
