/*
 * Runs ClasseVellaro calls against the database that Entorno sets up. A series is inserted,
 * updated and read back in three ways. Invoices whose RefID differs from their electronic folio
 * are listed and then matched, and a failing stored procedure is reported. Error checking and CFDx
 * printing run on one instance, a three-argument EnviarCFD sends mail without touching the
 * Transacciones queue, and InstallerLanbeTro.Escribir writes a registry value that
 * RegistroRegedit.Leer reads back. Database values come back through Entorno.Valor as strings, so
 * counts and numbers are compared as text.
 */
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// The calls of ClasseVellaro that the service never makes, and the installer's registry writer.
    /// GuardarConfiguraciones is in BaseDeDatosTests.
    /// </summary>
    public class LlamadasTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test constructs its
        /// own Entorno before it runs.
        /// </summary>
        private readonly Entorno Entorno = new Entorno();

        [Fact]
        public void UnaSerieInsertadaYActualizadaSeLeePorNumeroPorFolioYEnLaLista()
        {
            // PassKEY and Clave are saved as hex text made by Configuracion.ConvertToHex. The read
            // by number returns them in that hex form, and the read by folio returns them as plain
            // text.
            x.ClasseVellaro.SerieElectronica Serie = new x.ClasseVellaro.SerieElectronica
            {
                SerieE = "B", FolioInicial = 1, FolioFinal = 500, anoAprobacion = 2013, noAprobacion = 777,
                RutaCertificado = "C:/temp/certificados/csd.cer", RutaKEY = "C:/temp/certificados/csd.key",
                PassKEY = Configuracion.ConvertToHex("12345678a"), RutaRPT = "C:/ConfigFE/FacturaElectronica.rpt", VersionCFD = 32,
                ExpedidoCalle = "CALLE 1", ExpedidoColonia = "CENTRO", ExpedidoCiudad = "SALTILLO", ExpedidoMunicipio = "SALTILLO",
                ExpedidoEstado = "COAHUILA", ExpedidoCodigoPostal = "25000", ProveedorCFDi = "SOLUCIONFACTIBLE",
                urlWS = "http://127.0.0.1:8092/", Usuario = "usuario", Clave = Configuracion.ConvertToHex("clave"), Contrato = ""
            };
            new x.ClasseVellaro().InsertarSerieElectronica(Serie, Entorno.BD);
            DataTable Lista = new x.ClasseVellaro().CargarSeriesElectronicas(Entorno.BD).Tables[0];
            // The list must hold every row of SeriesElectronicas, including any series the
            // environment already had, not only the one just inserted.
            Assert.Equal(Entorno.Valor("select count(*) from SeriesElectronicas"), Lista.Rows.Count.ToString());
            // InsertarSerieElectronica does not return the new key, so it is taken from the list.
            // Assert.Single fails if more than one series B exists, and setting NumSerieE makes
            // the update target this row.
            Serie.NumSerieE = (int)Assert.Single(Lista.Select("SerieE = 'B'"))["NumSerieE"];

            // Only FolioFinal and ProveedorCFDi change, so the reads that follow can tell the
            // updated row from the inserted one.
            Serie.FolioFinal = 800;
            Serie.ProveedorCFDi = "FINKOK";
            new x.ClasseVellaro().ActualizarSerieElectronica(Serie, Entorno.BD);

            x.ClasseVellaro.SerieElectronica PorNumero = new x.ClasseVellaro().CargarSerieElectronica(Serie.NumSerieE);
            Assert.Equal("B 1 800 2013 777", string.Join(" ", PorNumero.SerieE, PorNumero.FolioInicial, PorNumero.FolioFinal,
                PorNumero.anoAprobacion, PorNumero.noAprobacion));
            Assert.Equal(Serie.PassKEY, PorNumero.PassKEY);

            // 600 falls inside the updated range 1–800 but outside the original 1–500, and series
            // B must still be the one found.
            x.ClasseVellaro.SerieElectronica PorFolio = new x.ClasseVellaro().CargarSerieElectronica(600, "B");
            Assert.Equal(Serie.NumSerieE, PorFolio.NumSerieE);
            Assert.Equal("12345678a clave FINKOK SALTILLO", string.Join(" ", PorFolio.PassKEY, PorFolio.Clave, PorFolio.ProveedorCFDi,
                PorFolio.ExpedidoMunicipio));
            // noCertificado was never set on Serie; this read fills it.
            Assert.Equal("30001000000200001234", PorFolio.noCertificado);
        }

        [Fact]
        public void LosFoliosDistintosDeSuRefIDSeListanSeIgualanYUnFalloSeReporta()
        {
            // Invoice 2 gets electronic folio 7 of series A. The listing then reports invoice 2
            // with RefID 2 and NumFacturaE 7, a pair that does not match.
            Entorno.Valor("insert into FacturasElectronicas (NumFactura, NumSerie, NumFacturaE, SerieE, Fecha) values (2, 1, 7, 'A', now())");
            DataTable Distintos = new x.ClasseVellaro().CargarIgualarFoliosConRefID(Entorno.BD).Tables[0];
            Assert.Equal("2 2 7", string.Join(" ", Distintos.Rows.Cast<DataRow>().Select(Fila => Fila["NumFactura"] + " " + Fila["RefID"] + " " + Fila["NumFacturaE"])));

            // Success is NumError 0, after which RefID equals the electronic folio 7 and the
            // listing has no rows left.
            x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro().IgualarFoliosConRefId();
            Assert.Equal(0, Respuesta.NumError);
            Assert.Equal("7", Entorno.Valor("select RefID from Facturas where NumFactura = 2"));
            Assert.Empty(new x.ClasseVellaro().CargarIgualarFoliosConRefID(Entorno.BD).Tables[0].Rows);

            // With the stored procedure dropped, the failure does not throw: it comes back as
            // NumError 1, with the database's message in Descripcion.
            Entorno.Valor("drop procedure FE_IgualarFoliosConRefId");
            Respuesta = new x.ClasseVellaro().IgualarFoliosConRefId();
            Assert.Equal(1, Respuesta.NumError);
            Assert.Contains("FE_IgualarFoliosConRefId does not exist", Respuesta.Descripcion);
        }

        [Fact]
        public void VerificarFacturasConErrorEImprimirCFDxCorrenSusProcedimientos()
        {
            // Marking invoice 1's queued transaction 'E' gives VerificarFacturasConError a
            // transaction with an error to find.
            Entorno.Valor("update Transacciones set Estatus = 'E' where NumTransaccion = @p0", Entorno.Encolar("GeneraCFD", 1));
            // One instance, one connection: each call leaves it free for the next.
            x.ClasseVellaro Clase = new x.ClasseVellaro();
            Clase.VerificarFacturasConError();
            Assert.Equal(0, Clase.ImprimirCFDx(1, 1, 0).NumError);
            // Invoice 2 has no electronic invoice, so its loaded data comes back with a null
            // NombreArchivo instead of failing.
            Assert.Null(Clase.CargarDatosFacturaElectronica(2, 1).NombreArchivo);
            Clase.VerificarFacturasConError();
        }

        [Fact]
        public void EnviarCFDConTresArgumentosMandaElCorreoSinTocarLasTransacciones()
        {
            // Invoice 1 is generated first, so its PDF and XML exist for the mail to attach.
            Assert.Equal(0, new x.ClasseVellaro().GeneraCFD(1, 1, Entorno.Encolar("GeneraCFD", 1), false, false, "", 0, false, false, "I").NumError);
            // The recipient address includes the database name, which sets this test's message
            // apart from others in the shared mail folder.
            string Destinatario = "llamadas-" + Entorno.BD + "@transportes.example";
            Entorno.Valor("update Empresas set Email = @p0 where NumEmpresa = 1", Destinatario);
            // group_concat joins the listed columns of every Transacciones row into one string, so
            // comparing it before and after the send detects a change to any row.
            string Cola = "select group_concat(NumTransaccion, Operacion, Estatus, Paso, NumError) from Transacciones";
            string Transacciones = Entorno.Valor(Cola);
            // Files already in new/ are recorded, so only messages written by this send are
            // examined.
            string[] Antes = Directory.GetFiles(Path.Combine(Entorno.Raiz, "run/correo/new"));

            x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro().EnviarCFD(1, 1, "I");
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);
            string Correo = Assert.Single(Directory.GetFiles(Path.Combine(Entorno.Raiz, "run/correo/new")).Except(Antes)
                .Select(File.ReadAllText).Where(Texto => Texto.Contains(Destinatario)));
            Assert.Contains("filename=GPR010101AB1_SA_00000001_TNO020202CD2.pdf", Correo);
            Assert.Contains("filename=GPR010101AB1_SA_00000001_TNO020202CD2.xml", Correo);
            Assert.Equal(Transacciones, Entorno.Valor(Cola));
        }

        [Fact]
        public void EscribirGuardaUnValorQueLeerDevuelve()
        {
            // The current time in ticks gives a value no earlier run left behind, so reading it
            // back cannot pass on stale data.
            string Valor = System.DateTime.Now.Ticks.ToString();
            // Escribir reports success as the text "00 OK" rather than as a bool.
            Assert.Equal("00 OK", InstallerLanbeTro.Escribir("PruebaLlamadas", Valor));
            Assert.Equal(Valor, RegistroRegedit.Leer("PruebaLlamadas"));
            // The value is then deleted directly through Microsoft.Win32.Registry; opening a
            // LocalMachine key for writing needs administrator rights.
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELLARO\\VELLARO", true).DeleteValue("PruebaLlamadas");
        }
    }
}
