/*
 * Checks GeneraCFD when the program builds and seals the CFD itself under the default VELLARO
 * method. It checks the XML's folio, total and concepts, then an RSA SHA-1 seal that verifies over
 * the cadena original produced by the XSLT in C:/ConfigFE. It also checks schema validity, the PDF
 * and the queue rows left behind. Further tests cover the traslado type, a key its stored password
 * cannot open, a serie with no folios left and a concept that fails the schema, each reported
 * through NumError and Descripcion.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;
using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// GeneraCFD for the program's own CFD 2.2 (method VELLARO), as the service calls it.
    /// </summary>
    public class GeneraCFDTests
    {
        private readonly Entorno Entorno = new Entorno();

        /// <summary>
        /// Apart from the invoice and the transaction, Estado is the only argument these calls
        /// vary; 2 rebuilds the files without a new folio.
        /// </summary>
        private static x.ClasseVellaro.RespuestaFuncion Generar(int NumFactura, int NumTransaccion, int Estado = 0)
        {
            return new x.ClasseVellaro().GeneraCFD(NumFactura, 1, NumTransaccion, false, false, "", Estado, true, false, "I");
        }

        [Fact]
        public void GeneraElCFDSelladoConSuPDFYLoEncolaParaEnviar()
        {
            // EnviarCorreo 1 makes a successful generation queue an EnviarCFD row, checked below
            // as P.
            int NumTransaccion = Entorno.Encolar("GeneraCFD", 1, EnviarCorreo: 1);
            x.ClasseVellaro.RespuestaFuncion Respuesta = Generar(1, NumTransaccion);
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);

            string Xml = Assert.Single(Directory.GetFiles("C:/temp/xml", "*.xml", SearchOption.AllDirectories));
            // The program assigns folio 1 from the sample serie, so the name is fixed: folio 1
            // padded to 00000001.
            Assert.Equal("GPR010101AB1_SA_00000001_TNO020202CD2.xml", Path.GetFileName(Xml));
            XmlDocument Documento = new XmlDocument();
            Documento.Load(Xml);
            XmlElement Comprobante = Documento.DocumentElement;
            Assert.Equal("1", Comprobante.GetAttribute("folio"));
            Assert.Equal("1160.00", Comprobante.GetAttribute("total"));
            Assert.Equal(2, Documento.GetElementsByTagName("Concepto").Count);

            // The seal verifies with the certificate it carries, over the cadena original of the file.
            XslCompiledTransform Xslt = new XslCompiledTransform();
            // Transforming with the same XSLT the program uses rebuilds the exact string that was
            // signed.
            Xslt.Load("C:/ConfigFE/cadenaoriginal_2_2.xslt");
            StringWriter Cadena = new StringWriter();
            Xslt.Transform(Documento, null, Cadena);
            // The string starts with version 2.2, serie A and folio 1, opened by a double bar.
            Assert.StartsWith("||2.2|A|1|", Cadena.ToString());
            X509Certificate2 Certificado = new X509Certificate2(Convert.FromBase64String(Comprobante.GetAttribute("certificado")));
            // The public key comes from the certificate inside the CFD; SHA-1 over the string's
            // UTF-8 bytes must match the base64 seal, so changing any sealed attribute breaks the
            // check.
            Assert.True(((RSACryptoServiceProvider)Certificado.PublicKey.Key).VerifyData(Encoding.UTF8.GetBytes(Cadena.ToString()),
                new SHA1CryptoServiceProvider(), Convert.FromBase64String(Comprobante.GetAttribute("sello"))));

            XmlReaderSettings Validacion = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            Validacion.Schemas.Add("http://www.sat.gob.mx/cfd/2", "C:/ConfigFE/cfdv22.xsd");
            // Reading to the end is enough: a schema error throws from Read and fails the test.
            using (XmlReader Lector = XmlReader.Create(Xml, Validacion)) while (Lector.Read()) { }

            string Pdf = Assert.Single(Directory.GetFiles("C:/temp/pdf", "*.pdf", SearchOption.AllDirectories));
            // The PDF must name the receiver in text that can be read straight from the file.
            Assert.Contains("TRANSPORTES DEL NORTE SA DE CV", File.ReadAllText(Pdf));
            Assert.Equal("1", Entorno.Valor("select NumFacturaE from FacturasElectronicas where NumFactura = 1"));
            Assert.Equal("O", Entorno.Valor("select Estatus from Transacciones where NumTransaccion = @p0", NumTransaccion));
            // GeneraCFD only queues the send, and the EnviarCFD row is left pending.
            Assert.Equal("P", Entorno.Valor("select Estatus from Transacciones where Operacion = 'EnviarCFD' and NumFactura = 1"));

            // Estado 2 rebuilds the files of the invoice without taking another folio.
            File.Delete(Xml);
            // Estado 2 is given both to the queued row and to GeneraCFD; the deleted XML
            // reappears, and FacturasElectronicas still holds one row.
            Assert.Equal(0, Generar(1, Entorno.Encolar("GeneraCFD", 1, Estado: 2), 2).NumError);
            Assert.True(File.Exists(Xml));
            Assert.Equal("1", Entorno.Valor("select count(*) from FacturasElectronicas"));
        }

        [Fact]
        public void UnTrasladoSeLeeDeLasFacturas()
        {
            int NumTransaccion = Entorno.Encolar("GeneraCFD", 1);
            // The row's TipoComprobante and the argument passed to GeneraCFD are both set to T, so
            // they agree.
            Entorno.Valor("update Transacciones set TipoComprobante = 'T' where NumTransaccion = @p0", NumTransaccion);
            x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro().GeneraCFD(1, 1, NumTransaccion, false, false, "", 0, false, false, "T");
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);
            XmlDocument Documento = new XmlDocument();
            Documento.Load(Assert.Single(Directory.GetFiles("C:/temp/xml", "*.xml", SearchOption.AllDirectories)));
            // T yields tipoDeComprobante traslado, and the total is still the invoice's 1160.00.
            Assert.Equal("traslado", Documento.DocumentElement.GetAttribute("tipoDeComprobante"));
            Assert.Equal("1160.00", Documento.DocumentElement.GetAttribute("total"));
        }

        [Fact]
        public void UnaLlaveConOtraClaveDetieneLaFacturaConSuMensaje()
        {
            // Every serie's stored key password is replaced, so decoding the .KEY fails with
            // NumError 2, and the same message is written to the transaction.
            Entorno.Valor("update SeriesElectronicas set PassKEY = '6F74726101'");
            int NumTransaccion = Entorno.Encolar("GeneraCFD", 1);
            x.ClasseVellaro.RespuestaFuncion Respuesta = Generar(1, NumTransaccion);
            Assert.Equal(2, Respuesta.NumError);
            Assert.StartsWith("NO SE PUDO DECODIFICAR EL ARCHIVO .KEY", Respuesta.Descripcion);
            Assert.StartsWith("NO SE PUDO DECODIFICAR EL ARCHIVO .KEY", Entorno.Valor("select Mensaje from Transacciones where NumTransaccion = @p0", NumTransaccion));
        }

        [Fact]
        public void SinFoliosEnLaSerieNoSeAsignaFolio()
        {
            // FolioFinal 1 leaves a single folio: invoice 1 takes it, and invoice 2 then fails
            // with NumError 1.
            Entorno.Valor("update SeriesElectronicas set FolioFinal = 1");
            Assert.Equal(0, Generar(1, Entorno.Encolar("GeneraCFD", 1)).NumError);
            x.ClasseVellaro.RespuestaFuncion Respuesta = Generar(2, Entorno.Encolar("GeneraCFD", 2));
            Assert.Equal(1, Respuesta.NumError);
            Assert.StartsWith("NO SE PUEDE ASIGNAR EL FOLIO ELECTRONICO", Respuesta.Descripcion);
        }

        [Fact]
        public void UnConceptoSinDescripcionNoPasaElEsquema()
        {
            // An empty description breaks the CFD schema; GeneraCFD validates the XML and returns
            // the schema error text with a nonzero NumError.
            Entorno.Valor("update FacturasConceptos set Descripcion = '' where NumFactura = 1");
            x.ClasseVellaro.RespuestaFuncion Respuesta = Generar(1, Entorno.Encolar("GeneraCFD", 1));
            Assert.NotEqual(0, Respuesta.NumError);
            Assert.StartsWith("Documento XML no valido:", Respuesta.Descripcion);
        }
    }
}
