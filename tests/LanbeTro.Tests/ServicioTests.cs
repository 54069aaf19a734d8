/*
 * Derives from Service1 so the tests can call Iniciar directly, and they reach the private
 * TimerFacturas_Elapsed handler and the TimerFacturas field by reflection. Starting reads the SQL
 * server and database from the registry, writes a line to the log under C:/temp/bitacora, records
 * the version in VersionFE and turns a leftover transaction to 'R'. A polling pass finishes after
 * the invoked handler returns, so the tests poll the database or the timer for up to 30 seconds.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// The service's start (Iniciar: registry, configuration, version, reactivation) and one
    /// polling pass of its timer, through Service1's own code.
    /// </summary>
    public class ServicioTests : Service1
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test also gets a fresh Service1 base
        /// and its own Entorno.
        /// </summary>
        private readonly Entorno Entorno = new Entorno();

        private static string Bitacora()
        {
            // Assert.Single requires exactly one file in the log folder.
            return File.ReadAllText(Assert.Single(Directory.GetFiles("C:/temp/bitacora")));
        }

        [Fact]
        public void IniciaSobreLaBaseDelRegistroYTomaLaTransaccionEncolada()
        {
            // The server is written in host,port form, and the database name is this test's, so
            // Iniciar connects to Entorno's database.
            Assert.Equal("00 OK", InstallerLanbeTro.Escribir("ServidorSQL", "127.0.0.1,14333"));
            InstallerLanbeTro.Escribir("BaseDatos", Entorno.BD);
            // A transaction left at Estatus 'X' for invoice 2 is what Iniciar is expected to turn
            // to 'R'.
            Entorno.Valor("insert into Transacciones (NumFactura, NumSerie, Operacion, Estatus) values (2, 1, 'GeneraCFD', 'X')");
            Assert.True(Iniciar());
            Assert.Contains("SERVICIO INICIADO SOBRE BD:" + Entorno.BD + " 150407", Bitacora());
            Assert.Equal("150407", Entorno.Valor("select Version from VersionFE"));
            Assert.Equal("R", Entorno.Valor("select Estatus from Transacciones where NumFactura = 2"));

            int NumTransaccion = Entorno.Encolar("GeneraCFD", 1);
            // Invoice 2's row is deleted, so the pass only has the newly queued transaction for
            // invoice 1 to take.
            Entorno.Valor("delete from Transacciones where NumFactura = 2");
            // The handler's sender and event arguments are both passed as null.
            typeof(Service1).GetMethod("TimerFacturas_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { null, null });
            // Waits at most 60 × 500 ms = 30 s for 'O'. A timeout falls through to the assert
            // below and fails there.
            for (int i = 0; i < 60 && Entorno.Valor("select Estatus from Transacciones where NumTransaccion = @p0", NumTransaccion) != "O"; i++) Thread.Sleep(500);
            Assert.Equal("O", Entorno.Valor("select Estatus from Transacciones where NumTransaccion = @p0", NumTransaccion));
            Assert.Single(Directory.GetFiles("C:/temp/pdf", "*.pdf", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Runs one pass and waits up to 30 s for TimerFacturas to be enabled again, returning
        /// whether it is. The timer being re-enabled is what marks the end of a pass here.
        /// </summary>
        private bool PasaYEspera()
        {
            FieldInfo Timer = typeof(Service1).GetField("TimerFacturas", BindingFlags.NonPublic | BindingFlags.Instance);
            typeof(Service1).GetMethod("TimerFacturas_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { null, null });
            for (int i = 0; i < 60 && !((System.Timers.Timer)Timer.GetValue(this)).Enabled; i++) Thread.Sleep(500);
            return ((System.Timers.Timer)Timer.GetValue(this)).Enabled;
        }

        [Fact]
        public void UnReporteMensualNoDetieneLaColaYLoQueFallaEnElTrabajoQuedaEnLaBitacora()
        {
            Entorno.Encolar("GeneraReporteMensual", 2012);
            Assert.True(PasaYEspera());

            // Invoice 2 has no electronic invoice yet: its ticket fails in the worker.
            Entorno.Encolar("ImprimirCFDTicket", 2);
            Assert.True(PasaYEspera());
            Assert.Contains("Principal Error Object reference not set", Bitacora());
        }

        [Fact]
        public void SinServidorSQLEnElRegistroNoInicia()
        {
            // DeleteValue with false does not throw when the value is absent, and ?. skips the
            // call when the key is missing.
            using (Microsoft.Win32.RegistryKey Clave = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELLARO\\VELLARO", true))
                Clave?.DeleteValue("ServidorSQL", false);
            Assert.Null(RegistroRegedit.Leer("ServidorSQL"));
            Assert.False(Iniciar());
            Assert.Contains("01 NO SE ENCONTRO LA LLAVE ServidorSQL", Bitacora());
            // The server value is written back, so tests that run afterwards still find it.
            InstallerLanbeTro.Escribir("ServidorSQL", "127.0.0.1,14333");
        }
    }
}
