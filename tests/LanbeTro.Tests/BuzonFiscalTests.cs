/*
 * Drives ClasseVellaro's CFD generation, cancellation and monthly report under the BUZONFISCAL
 * method, which hands the work to a web service, and checks both the database and the files
 * written under C:/temp. Each test queues a Transacciones row with Entorno.Encolar, passes its
 * number to the call, then reads the row's Estatus and Mensaje back; here O follows a success and
 * E a failure the service reports. The service assigns the folios, so expected file names and
 * report lines are built from the folio read out of FacturasElectronicas.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// GeneraCFD, CancelaCFD and GeneraReporteMensual through the corporate web service (BUZONFISCAL,
    /// the stand-in of scripts/servicios.sh). Its folios go on across runs, so the tests read them back.
    /// </summary>
    public class BuzonFiscalTests
    {
        private readonly Entorno Entorno = new Entorno();

        /// <summary>
        /// The arguments are fixed for every call here: serie 1 and type I; only the invoice and
        /// the transaction number vary.
        /// </summary>
        private static x.ClasseVellaro.RespuestaFuncion Generar(int NumFactura, int NumTransaccion)
        {
            return new x.ClasseVellaro().GeneraCFD(NumFactura, 1, NumTransaccion, true, false, "", 0, false, false, "I");
        }

        private static x.ClasseVellaro.RespuestaFuncion Cancelar(int NumFactura, int NumTransaccion)
        {
            return new x.ClasseVellaro().CancelaCFD(NumFactura, 1, NumTransaccion, true, false, "", "I");
        }

        private static string Transaccion(string Columna, int NumTransaccion)
        {
            return Entorno.Valor("select " + Columna + " from Transacciones where NumTransaccion = @p0", NumTransaccion);
        }

        [Fact]
        public void GeneraElCFDDelServicioLoCancelaUnaVezYElReporteLoLista()
        {
            int NumTransaccion = Entorno.Encolar("GeneraCFD", 1, "BUZONFISCAL");
            x.ClasseVellaro.RespuestaFuncion Respuesta = Generar(1, NumTransaccion);
            // Descripcion is the assert message, so a failure shows the reason the call reports.
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);
            Assert.Equal("O", Transaccion("Estatus", NumTransaccion));
            string Folio = Entorno.Valor("select NumFacturaE from FacturasElectronicas where NumFactura = 1 and MetodoFacturacionE = 'BUZONFISCAL'");
            // The folio the service assigned is copied both to FacturasElectronicas and to the
            // transaction row.
            Assert.Equal(Folio, Transaccion("NumFacturaE", NumTransaccion));

            // The CFD the service sealed, with its PSGECFD complement and the BF addenda, is the file of the invoice.
            string Nombre = "GPR010101AB1_SA_" + Folio.PadLeft(8, '0') + "_TNO020202CD2";
            Assert.Equal(Nombre, Entorno.Valor("select NombreArchivo from FacturasElectronicas where NumFactura = 1"));
            // Assert.Single also proves that exactly one XML was written, in any subfolder.
            string Xml = Assert.Single(Directory.GetFiles("C:/temp/xml", "*.xml", SearchOption.AllDirectories));
            Assert.Equal(Nombre + ".xml", Path.GetFileName(Xml));
            XmlDocument Documento = new XmlDocument();
            Documento.Load(Xml);
            XmlElement Comprobante = Documento.DocumentElement;
            Assert.Equal(Folio, Comprobante.GetAttribute("folio"));
            Assert.Equal("1160.00", Comprobante.GetAttribute("total"));
            // The complement is looked up by its namespace; its rfc belongs to neither party of
            // the invoice.
            XmlElement Prestador = (XmlElement)Documento.GetElementsByTagName("PrestadoresDeServiciosDeCFD", "http://www.sat.gob.mx/psgecfd")[0];
            Assert.Equal("BFP080101AB1", Prestador.GetAttribute("rfc"));
            Assert.Equal(1, Documento.GetElementsByTagName("AddendaBuzonFiscal", "http://www.buzonfiscal.com/ns/addenda/bf/2").Count);
            string Pdf = Assert.Single(Directory.GetFiles("C:/temp/pdf", "*.pdf", SearchOption.AllDirectories));
            Assert.Equal(Nombre + ".pdf", Path.GetFileName(Pdf));
            string TextoPdf = File.ReadAllText(Pdf);
            // The PDF is read as plain text, so the service's seal and the amount in words must
            // appear literally; 1160.00 is spelled MIL CIENTO SESENTA PESOS 00/100 M.N.
            Assert.Contains("selloPACFD: " + Prestador.GetAttribute("selloDelPSGECFD"), TextoPdf);
            Assert.Contains("MIL CIENTO SESENTA PESOS 00/100 M.N.", TextoPdf);

            // Cancelled by the service; its files stay. A second cancel is refused by the service.
            int Cancelacion = Entorno.Encolar("CancelaCFD", 1, "BUZONFISCAL");
            // A new ClasseVellaro is built for each call, so what the cancellation changed is held
            // in the database and the service.
            Assert.Equal(0, Cancelar(1, Cancelacion).NumError);
            Assert.Equal("O", Transaccion("Estatus", Cancelacion));
            Assert.Equal("1", Entorno.Valor("select Cancelada from FacturasElectronicas where NumFactura = 1"));
            Assert.True(File.Exists(Xml) && File.Exists(Pdf));

            int Segunda = Entorno.Encolar("CancelaCFD", 1, "BUZONFISCAL");
            // NumErrorBF carries the service's own code, 402 here, while the transaction becomes E
            // with the service's message.
            Assert.Equal(402, Cancelar(1, Segunda).NumErrorBF);
            Assert.Equal("E", Transaccion("Estatus", Segunda));
            Assert.StartsWith("El comprobante ya estaba cancelado desde", Transaccion("Mensaje", Segunda));

            // The issuer's monthly report lists the invoice as issued (estado 1) and as cancelled (estado 0).
            DateTime Fecha = DateTime.Parse(Comprobante.GetAttribute("fecha"));
            // Year and month come from the CFD's fecha, so the report covers the month the invoice
            // was stamped.
            string Reporte = new x.ClasseVellaro().GeneraReporteMensual(Fecha.Year, Fecha.Month);
            Assert.StartsWith("|GPR010101AB1|" + Fecha.ToString("yyyy|MM") + "|", Reporte);
            // After the receiver's RFC come serie A, the folio, and the approval year joined
            // directly to the approval number.
            string Linea = "|TNO020202CD2|A|" + Folio + "|" + Comprobante.GetAttribute("anoAprobacion") + Comprobante.GetAttribute("noAprobacion") + "|";
            // The issued line carries the CFD's own fecha, a total of 1160.00, tax of 160.00 and
            // estado 1.
            Assert.Contains(Linea + Fecha.ToString("dd/MM/yyyy HH:mm:ss") + "|1160.00|160.00|1|I|", Reporte);
            // The cancelled line's date is not known to the test, so the regex accepts any text up
            // to the next bar before the amounts and estado 0.
            Assert.Matches(Regex.Escape(Linea) + @"[^|]+\|1160\.00\|160\.00\|0\|I\|", Reporte);
        }

        [Fact]
        public void UnaCancelacionQueNoSeGuardaVuelveComoError()
        {
            Assert.Equal(0, Generar(2, Entorno.Encolar("GeneraCFD", 2, "BUZONFISCAL")).NumError);
            // With the procedure gone the cancellation cannot be stored; the SQL error text comes
            // back in Descripcion with NumError 1, and the transaction is not marked O.
            Entorno.Valor("drop procedure FE_CancelaCFD_OK_WS");
            int NumTransaccion = Entorno.Encolar("CancelaCFD", 2, "BUZONFISCAL");
            x.ClasseVellaro.RespuestaFuncion Respuesta = Cancelar(2, NumTransaccion);
            Assert.Equal(1, Respuesta.NumError);
            Assert.Contains("FE_CancelaCFD_OK_WS does not exist", Respuesta.Descripcion);
            Assert.NotEqual("O", Transaccion("Estatus", NumTransaccion));
        }

        [Fact]
        public void UnaRemisionSinConceptosQuedaConElMensajeDelServicio()
        {
            // Invoice 2 loses its concept lines, so the service rejects the remision and no
            // FacturasElectronicas row is created.
            Entorno.Valor("delete from FacturasConceptos where NumFactura = 2");
            int NumTransaccion = Entorno.Encolar("GeneraCFD", 2, "BUZONFISCAL");
            x.ClasseVellaro.RespuestaFuncion Respuesta = Generar(2, NumTransaccion);
            Assert.Equal(1, Respuesta.NumError);
            Assert.Equal("Falta un dato requerido de la remisión: Remision/Conceptos/Concepto", Transaccion("Mensaje", NumTransaccion));
            Assert.Equal("E", Transaccion("Estatus", NumTransaccion));
            Assert.Equal("0", Entorno.Valor("select count(*) from FacturasElectronicas"));
        }
    }
}
