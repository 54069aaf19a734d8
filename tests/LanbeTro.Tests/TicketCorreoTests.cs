/*
 * Generates own CFD 2.2 invoices with GeneraCFD, then drives ImprimirCFDTicket and EnviarCFD under
 * a queued transaction. The tests check the ticket text saved in Tickets, the messages the SMTP
 * server writes to its Maildir under Entorno.Raiz, and the Estatus, NumError and Mensaje each call
 * writes to Transacciones. The mail test also checks the attached movement report and that a
 * ticket prints right after the mail. The error test covers a customer without email, a port that
 * cannot be reached and a missing PDF.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// ImprimirCFDTicket and EnviarCFD for an own CFD 2.2 already generated, as the service calls them.
    /// </summary>
    public class TicketCorreoTests
    {
        /// <summary>
        /// A new instance is built for each test. The static helpers cannot reach this field, so
        /// their Entorno.Valor, Encolar and Raiz calls go to Entorno's static members.
        /// </summary>
        private readonly Entorno Entorno = new Entorno();

        /// <summary>
        /// Generates invoice NumFactura of series 1 under a newly queued GeneraCFD transaction, and
        /// fails with GeneraCFD's own Descripcion when NumError is not 0.
        /// </summary>
        private static void Generar(int NumFactura)
        {
            x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro().GeneraCFD(NumFactura, 1, Entorno.Encolar("GeneraCFD", NumFactura), false, false, "", 0, true, false, "I");
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);
        }

        private static string Transaccion(string Columna, int NumTransaccion)
        {
            // Columna is pasted into the SQL text while the transaction number goes as parameter
            // @p0, so only column names written in the tests belong there.
            return Entorno.Valor("select " + Columna + " from Transacciones where NumTransaccion = @p0", NumTransaccion);
        }

        [Fact]
        public void ElTicketGuardaEmisorConceptosTotalesYLetra()
        {
            Generar(1);
            int NumTransaccion = Entorno.Encolar("ImprimirCFDTicket", 1);
            // The call's return value is not checked; the test judges it by the Tickets row saved
            // under this transaction and the transaction's status.
            new x.ClasseVellaro().ImprimirCFDTicket(1, 1, NumTransaccion, false, false, "", "I");

            // Tickets.Texto holds hex text, which ConvertToSTR turns back into characters before
            // searching.
            string Ticket = Configuracion.ConvertToSTR(Entorno.Valor("select Texto from Tickets where NumTransaccion = @p0", NumTransaccion));
            Assert.StartsWith("\x1B\x0E\x1B\x34\x1B\x45", Ticket);
            // The strings cover issuer, receiver, folio, both concepts, the totals, the total 1160
            // with its amount in words, and the piped string for version 2.2, series A, folio 1.
            foreach (string Texto in new[] { "GASOLINERA DE PRUEBA SA DE CV", "R.F.C. GPR010101AB1", "Factura: A1", "TRANSPORTES DEL NORTE SA DE CV",
                "GASOLINA MAGNA", "ACEITE MOTOR 1L", "SUBTOTAL:", "TOTAL IVA:", "TOTAL:", "1160", "*MIL CIENTO SESENTA PESOS", "||2.2|A|1|" })
                Assert.Contains(Texto, Ticket);
            Assert.Equal("O", Transaccion("Estatus", NumTransaccion));
        }

        /// <summary>
        /// Static so the static Correos can use it; Entorno.Raiz is read when the class is first
        /// used.
        /// </summary>
        private static readonly string Buzon = Path.Combine(Entorno.Raiz, "run/correo");

        /// <summary>
        /// Messages of the SMTP server's Maildir (new/ and cur/) addressed to the given recipient.
        /// </summary>
        private static string[] Correos(string Destinatario)
        {
            // Both new/ and cur/ are searched because a Maildir message moves from new/ to cur/
            // once a client has seen it, and matching is a substring search of the whole file.
            return new[] { "new", "cur" }.SelectMany(c => Directory.GetFiles(Path.Combine(Buzon, c)))
                .Select(File.ReadAllText).Where(m => m.Contains(Destinatario)).ToArray();
        }

        [Fact]
        public void ElCorreoLlegaALosDestinatariosConPDFXMLYReporte()
        {
            // The Maildir's folders are only made by the server when run/correo did not exist yet.
            foreach (string Carpeta in new[] { "tmp", "new", "cur" }) Directory.CreateDirectory(Path.Combine(Buzon, Carpeta));
            // A fresh GUID in both addresses makes this test's message the only one that matches
            // in the shared Maildir.
            string Marca = Guid.NewGuid().ToString("N");
            // Two addresses separated by ';' must both receive the message, as the X-RcptTo header
            // checked below shows.
            Entorno.Valor("update Empresas set Email = @p0 where NumEmpresa = 1", "a" + Marca + "@x.mx;b" + Marca + "@x.mx");
            // TipoFactura 2, ADJUNTARREPORTE 'SI' and a movement on invoice 1 lead to
            // ReporteMovimientosFactura.pdf being attached, with vehicle "CAMION 12" in it.
            Entorno.Valor("update Facturas set TipoFactura = 2 where NumFactura = 1");
            Entorno.Valor("update Configuracion set Valor = 'SI' where Variable = 'ADJUNTARREPORTE'");
            Entorno.Valor("insert into Movimientos (NumMov, NumFactura, NumSerie, Fecha, Vehiculo, Producto, Volumen, Monto) " +
                "values (77, 1, 1, '2012-12-09 08:00:00', 'CAMION 12', 'MAGNA', 40, 500)");
            // The configuration is reloaded so the changed ADJUNTARREPORTE value is in effect
            // before generating and sending.
            Assert.True(new x.ClasseVellaro().CargarConfiguracion(Entorno.BD));
            Generar(1);
            int NumTransaccion = Entorno.Encolar("EnviarCFD", 1);

            x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro().EnviarCFD(1, 1, NumTransaccion, "I");
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);

            // Exactly one message must exist for both recipients, not one per address.
            string Correo = Assert.Single(Correos("a" + Marca + "@x.mx"));
            Assert.Contains("X-RcptTo: a" + Marca + "@x.mx, b" + Marca + "@x.mx", Correo);
            Assert.Contains("Subject: Factura Electronica A1", Correo);
            foreach (string Adjunto in new[] { "GPR010101AB1_SA_00000001_TNO020202CD2.pdf", "GPR010101AB1_SA_00000001_TNO020202CD2.xml", "ReporteMovimientosFactura.pdf" })
                Assert.Contains("filename=" + Adjunto, Correo);
            // The report is left at C:/temp, and reading it as text shows the inserted movement
            // reached it.
            Assert.Contains("CAMION 12", File.ReadAllText("C:/temp/ReporteMovimientosFactura.pdf"));
            Assert.Equal("O", Transaccion("Estatus", NumTransaccion));
            Assert.Equal("EMAIL ENVIADO", Transaccion("Mensaje", NumTransaccion));

            // The mail has let go of the invoice's files: its ticket is printed in the same process.
            int Ticket = Entorno.Encolar("ImprimirCFDTicket", 1);
            new x.ClasseVellaro().ImprimirCFDTicket(1, 1, Ticket, false, false, "", "I");
            Assert.Equal("O", Transaccion("Estatus", Ticket));
        }

        [Fact]
        public void SinCorreoDelClienteSinServidorOSinPDFQuedaElError()
        {
            // Invoice 2 is generated so that only its customer's missing email can stop the send;
            // that case returns NumError 4.
            Generar(1);
            Generar(2);
            int SinCorreo = Entorno.Encolar("EnviarCFD", 2);
            Assert.Equal(4, new x.ClasseVellaro().EnviarCFD(2, 1, SinCorreo, "I").NumError);
            Assert.Equal("4", Transaccion("NumError", SinCorreo));
            Assert.Equal("Email Vacio, no Valido", Transaccion("Mensaje", SinCorreo));

            // SMTPPORT 1 makes the connection fail once the reload applies it. The result is
            // NumError 3, with the transaction left at 'E'.
            Entorno.Valor("update Configuracion set Valor = '1' where Variable = 'SMTPPORT'");
            Assert.True(new x.ClasseVellaro().CargarConfiguracion(Entorno.BD));
            int SinServidor = Entorno.Encolar("EnviarCFD", 1);
            Assert.Equal(3, new x.ClasseVellaro().EnviarCFD(1, 1, SinServidor, "I").NumError);
            Assert.Equal("3", Transaccion("NumError", SinServidor));
            Assert.Equal("E", Transaccion("Estatus", SinServidor));

            // Without its PDF the mail is not sent, and the missing file is what the transaction says.
            File.Delete(Assert.Single(Directory.GetFiles("C:/temp/pdf", "*_00000001_*.pdf", SearchOption.AllDirectories)));
            // SMTPPORT is still 1, yet Mensaje names the missing PDF, so the attachments are
            // checked before any connection to the server.
            int SinPDF = Entorno.Encolar("EnviarCFD", 1);
            Assert.Equal(3, new x.ClasseVellaro().EnviarCFD(1, 1, SinPDF, "I").NumError);
            Assert.Equal("NO SE ENCONTRO EL ARCHIVO GPR010101AB1_SA_00000001_TNO020202CD2.pdf", Transaccion("Mensaje", SinPDF));
        }
    }
}
