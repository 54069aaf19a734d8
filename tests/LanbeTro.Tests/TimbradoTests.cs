/*
 * Stamps a CFDI 3.2 for invoice 3 of series 2 through each provider code, verifies the stored
 * stamp's selloSAT with the certificate under run/proveedores, then has GeneraCFD build XML and
 * PDF and checks both. Other tests cover a seal the provider rejects, two cancels of a stamped
 * CFDI, a cancel for an unknown UUID, cancelling an own CFD 2.2 whose XML folder has a hyphen, and
 * the licence stop when GeneraCFD itself is asked to stamp. Timbrador subclasses ClasseVellaro to
 * call its steps directly. Order matters: the stamp must be stored before GeneraCFD builds files
 * from it, and a cancel acts on the files TimbrarYGenerar left.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Xunit;

namespace LanbeTro.Tests
{
    /// <summary>
    /// CFDI 3.2 stamped through the providers' stand-in (TF, SF, PR, FK) for invoice 3 of series 2
    /// (SerieE T), and CancelaCFD for CFDI and for the own CFD 2.2. The licence check of
    /// DameSiguienteFolio stays: stamping is done from behind it, as GeneraCFD_0 does once it has
    /// the folio, and GeneraCFD with Estado 2 then builds XML and PDF from the stored stamp.
    /// </summary>
    public class TimbradoTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test; the static helpers below use Entorno's static
        /// members.
        /// </summary>
        private readonly Entorno Entorno = new Entorno();

        /// <summary>
        /// What GeneraCFD_0 does for invoice 3 once DameSiguienteFolio has given a folio (here the
        /// series' first): load, validate, stamp, assign the folio.
        /// </summary>
        private class Timbrador : x.ClasseVellaro
        {
            public RespuestaFuncion Timbrar(int NumTransaccion, string TipoTimbrado)
            {
                // Loads invoice 3 of series 2, then gives it folio 1 of series T, the same folio
                // and series used for the series lookup and the folio assignment below.
                CFDi.Comprobante Comprobante = new CFDi.Comprobante();
                string InfoAdicional = "";
                CargarDatosFacturai(3, 2, ref Comprobante, ref InfoAdicional, false, "I");
                Comprobante.folio = "1";
                Comprobante.serie = "T";
                // The series is found by folio 1 and letter T. Its certificate number and the
                // certificate read from RutaCertificado go on the comprobante before validating
                // and stamping, the path the other-certificate test alters.
                SerieElectronica Serie = CargarSerieElectronica(1, "T");
                Comprobante.noCertificado = Serie.noCertificado.Trim();
                Comprobante.certificado = ModuloSeguridad.Certificado(Serie.RutaCertificado);
                ValidarFacturai(ref Comprobante);
                // The folio is assigned only when the provider returns NumError 0, so a rejected
                // stamp leaves invoice 3 without an electronic folio.
                RespuestaFuncion Respuesta = TimbrarVELLARO(Comprobante, InfoAdicional, TipoTimbrado);
                if (Respuesta.NumError == 0)
                    GeneraCFD_AsignarFolioElectronico(3, 2, 1, "T", NumTransaccion, Comprobante.noCertificado, Comprobante.Receptor.rfc,
                        (double)Comprobante.total, TotalDeIVA(Comprobante), "I");
                return Respuesta;
            }

            /// <summary>
            /// CargarCadenaOriginalTFD fills the cadena original through a ref string; returning it
            /// lets the test verify selloSAT over it.
            /// </summary>
            public string CadenaTFD(CFDi.TimbreFiscalDigital Timbre)
            {
                string Cadena = "";
                CargarCadenaOriginalTFD(Timbre, ref Cadena);
                return Cadena;
            }
        }

        /// <summary>
        /// Encolar takes no series, so NumSerie is set to 2 afterwards to match invoice 3.
        /// </summary>
        private static int Encolar(string Operacion, string Metodo)
        {
            int NumTransaccion = Entorno.Encolar(Operacion, 3, Metodo);
            Entorno.Valor("update Transacciones set NumSerie = 2 where NumTransaccion = @p0", NumTransaccion);
            return NumTransaccion;
        }

        private static string Transaccion(string Columna, int NumTransaccion)
        {
            // Columna is pasted into the SQL text, and only the transaction number is a parameter.
            return Entorno.Valor("select " + Columna + " from Transacciones where NumTransaccion = @p0", NumTransaccion);
        }

        private static x.ClasseVellaro.RespuestaFuncion Cancelar(string TipoTimbrado, int NumTransaccion)
        {
            // The fifth argument is true here, as in GeneraCFD's CFDI calls; the own-CFD cancel
            // passes false and no provider code.
            return new x.ClasseVellaro().CancelaCFD(3, 2, NumTransaccion, false, true, TipoTimbrado, "I");
        }

        /// <summary>
        /// Stamps invoice 3 through a provider and builds its files with Estado 2; returns the XML path.
        /// </summary>
        private static string TimbrarYGenerar(string TipoTimbrado, string Metodo)
        {
            // The transaction is queued under the provider's name, and Timbrar's result must be
            // NumError 0 before the stored stamp is read.
            x.ClasseVellaro.RespuestaFuncion Respuesta = new Timbrador().Timbrar(Encolar("GeneraCFD", Metodo), TipoTimbrado);
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);

            // The stored stamp: its selloSAT verifies with the stand-in's certificate over the stamp's cadena original.
            CFDi.TimbreFiscalDigital Timbre = new CFDi.TimbreFiscalDigital
            {
                UUID = Entorno.Valor("select UUID from Timbres where SerieE = 'T' and NumFacturaE = 1"),
                FechaTimbrado = DateTime.Parse(Entorno.Valor("select date_format(FechaTimbrado, '%Y-%m-%dT%T') from Timbres")),
                selloCFD = Entorno.Valor("select selloCFD from Timbres"),
                noCertificadoSAT = Entorno.Valor("select noCertificadoSAT from Timbres"),
            };
            // The unfiltered queries rely on Timbres holding only this test's stamp. FechaTimbrado
            // is formatted with date and seconds so the cadena original is built from the same
            // timestamp.
            Assert.Equal("20001000000300022815", Timbre.noCertificadoSAT);
            // VerifyData with SHA-1 checks the base64-decoded selloSAT against the UTF-8 bytes of
            // the cadena original, using the RSA public key of the certificate under
            // run/proveedores.
            X509Certificate2 Sat = new X509Certificate2(Path.Combine(Entorno.Raiz, "run/proveedores/sat.cer"));
            Assert.True(((RSACryptoServiceProvider)Sat.PublicKey.Key).VerifyData(Encoding.UTF8.GetBytes(new Timbrador().CadenaTFD(Timbre)),
                new SHA1CryptoServiceProvider(), Convert.FromBase64String(Entorno.Valor("select selloSAT from Timbres"))));

            // A second transaction runs GeneraCFD with Estado 2 and must end at 'O' with one XML
            // and one PDF written.
            int NumTransaccion = Encolar("GeneraCFD", Metodo);
            Respuesta = new x.ClasseVellaro().GeneraCFD(3, 2, NumTransaccion, false, true, TipoTimbrado, 2, false, false, "I");
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);
            Assert.Equal("O", Transaccion("Estatus", NumTransaccion));

            string Xml = Assert.Single(Directory.GetFiles("C:/temp/xml", "*.xml", SearchOption.AllDirectories));
            // The name follows the own CFD's pattern, with ST in place of SA for series T.
            Assert.Equal("GPR010101AB1_ST_00000001_TNO020202CD2.xml", Path.GetFileName(Xml));
            XmlDocument Documento = new XmlDocument();
            Documento.Load(Xml);
            // The root must be in the CFDI 3 namespace and carry exactly one TimbreFiscalDigital.
            // Its UUID must be the stored one, and its selloCFD must equal the comprobante's own
            // sello.
            Assert.Equal("http://www.sat.gob.mx/cfd/3", Documento.DocumentElement.NamespaceURI);
            XmlElement Complemento = (XmlElement)Assert.Single(Documento.GetElementsByTagName("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital"));
            Assert.Equal(Timbre.UUID, Complemento.GetAttribute("UUID"));
            Assert.Equal(Documento.DocumentElement.GetAttribute("sello"), Complemento.GetAttribute("selloCFD"));

            string Pdf = Assert.Single(Directory.GetFiles("C:/temp/pdf", "*.pdf", SearchOption.AllDirectories));
            // The PDF is read as text. It must contain the UUID and an image line with a byte
            // count of at least 1, and no "noExterior: " label may appear.
            string Texto = File.ReadAllText(Pdf);
            Assert.Contains(Timbre.UUID, Texto);
            Assert.Matches(@"Imagen: \[[1-9][0-9]* bytes\]", Texto);
            Assert.DoesNotContain("noExterior: ", Texto);
            return Xml;
        }

        [Theory]
        [InlineData("TF", "TIMBREFISCAL")]
        [InlineData("SF", "SOLUCIONFACTIBLE")]
        [InlineData("PR", "PRODIGIA")]
        [InlineData("FK", "FINKOK")]
        public void TimbraYGeneraElCFDIConSuComplementoYSuPDF(string TipoTimbrado, string Metodo)
        {
            TimbrarYGenerar(TipoTimbrado, Metodo);
        }

        [Theory]
        [InlineData("TF", "TIMBREFISCAL")]
        [InlineData("SF", "SOLUCIONFACTIBLE")]
        [InlineData("PR", "PRODIGIA")]
        [InlineData("FK", "FINKOK")]
        public void UnSelloQueNoEsDelCertificadoVuelveComoErrorDelProveedorSinGuardarTimbre(string TipoTimbrado, string Metodo)
        {
            // The series carries another certificate than its key's: the seal does not verify with it.
            File.Copy(Path.Combine(Entorno.Raiz, "run/proveedores/sat.cer"), "C:/temp/certificados/otro.cer");
            // Only series T's RutaCertificado changes, and Timbrar loads the certificate from this
            // path.
            Entorno.Valor("update SeriesElectronicas set RutaCertificado = 'C:/temp/certificados/otro.cer' where SerieE = 'T'");
            x.ClasseVellaro.RespuestaFuncion Respuesta = new Timbrador().Timbrar(Encolar("GeneraCFD", Metodo), TipoTimbrado);
            // The provider's rejection returns as NumError 1, with its text at the end of
            // Descripcion.
            Assert.Equal(1, Respuesta.NumError);
            Assert.EndsWith("Sello mal formado o inválido", Respuesta.Descripcion);
            // No row in Timbres shows the rejected stamp stored nothing.
            Assert.Equal("0", Entorno.Valor("select count(*) from Timbres"));
        }

        [Theory]
        [InlineData("SF", "SOLUCIONFACTIBLE")]
        [InlineData("PR", "PRODIGIA")]
        [InlineData("FK", "FINKOK")]
        public void CancelaElCFDITimbradoUnaVezYLaSegundaRespondeQueYaEstaba(string TipoTimbrado, string Metodo)
        {
            // TF is not among these cases; the cancel acts on the stamp and files that
            // TimbrarYGenerar just produced.
            string Xml = TimbrarYGenerar(TipoTimbrado, Metodo);
            int NumTransaccion = Encolar("CancelaCFD", Metodo);
            x.ClasseVellaro.RespuestaFuncion Respuesta = Cancelar(TipoTimbrado, NumTransaccion);
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);
            // The XML leaves C:/temp/xml for the matching path under C:/temp/xmlX, with a PDF of
            // the same base name beside it. The electronic invoice is marked cancelled with a
            // date, and Paso becomes CANCELADA.
            Assert.False(File.Exists(Xml));
            Assert.True(File.Exists(Xml.Replace("C:/temp/xml", "C:/temp/xmlX")));
            Assert.True(File.Exists(Path.ChangeExtension(Xml.Replace("C:/temp/xml", "C:/temp/xmlX"), ".pdf")));
            Assert.Equal("1", Entorno.Valor("select Cancelada from FacturasElectronicas where SerieE = 'T' and NumFacturaE = 1"));
            Assert.NotEqual("", Entorno.Valor("select FechaCancelacion from FacturasElectronicas where SerieE = 'T'"));
            Assert.Equal("CANCELADA", Transaccion("Paso", NumTransaccion));
            Assert.NotEqual("", Transaccion("FechaCancelacion", NumTransaccion));

            // A second cancel gets 202: the folio was cancelled already, which is recorded as done.
            NumTransaccion = Encolar("CancelaCFD", Metodo);
            // The repeat counts as success: NumError 0, the provider's message in Descripcion, and
            // Paso set to CANCELADA again.
            Respuesta = Cancelar(TipoTimbrado, NumTransaccion);
            Assert.Equal(0, Respuesta.NumError);
            Assert.Equal("El folio ya se había cancelado previamente", Respuesta.Descripcion);
            Assert.Equal("CANCELADA", Transaccion("Paso", NumTransaccion));
        }

        [Theory]
        [InlineData("SF", "SOLUCIONFACTIBLE")]
        [InlineData("PR", "PRODIGIA")]
        [InlineData("FK", "FINKOK")]
        public void UnUUIDQueElProveedorNoTimbroSeRechazaCon205(string TipoTimbrado, string Metodo)
        {
            TimbrarYGenerar(TipoTimbrado, Metodo);
            // A random upper-case GUID replaces the stored UUID, so the provider is asked to
            // cancel a folio it never stamped. Its 205 is returned as NumError, its text becomes
            // Mensaje, and Cancelada stays 0.
            Entorno.Valor("update Timbres set UUID = @p0", Guid.NewGuid().ToString().ToUpper());
            int NumTransaccion = Encolar("CancelaCFD", Metodo);
            x.ClasseVellaro.RespuestaFuncion Respuesta = Cancelar(TipoTimbrado, NumTransaccion);
            Assert.Equal(205, Respuesta.NumError);
            Assert.Equal("No se encuentra el folio del CFDI para su cancelación", Transaccion("Mensaje", NumTransaccion));
            Assert.Equal("0", Entorno.Valor("select Cancelada from FacturasElectronicas where SerieE = 'T'"));
        }

        [Fact]
        public void CancelaElCFDPropioMoviendoSusArchivos()
        {
            // The XML folder's name has a hyphen.
            Entorno.Valor("update Configuracion set Valor = 'C:/temp/xml-cfd' where Variable = 'RUTAXML'");
            // Reloading the configuration puts the new RUTAXML in effect before the invoice is
            // generated.
            Assert.True(new x.ClasseVellaro().CargarConfiguracion(Entorno.BD));
            Assert.Equal(0, new x.ClasseVellaro().GeneraCFD(1, 1, Entorno.Encolar("GeneraCFD", 1), false, false, "", 0, false, false, "I").NumError);
            int NumTransaccion = Entorno.Encolar("CancelaCFD", 1);
            // The own CFD is cancelled with false and an empty provider code, as it was generated.
            x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro().CancelaCFD(1, 1, NumTransaccion, false, false, "", "I");
            Assert.True(Respuesta.NumError == 0, Respuesta.Descripcion);
            // Both source folders end up empty. The XML and the PDF are both moved to xml-cfdX,
            // which is the hyphenated XML path with X added.
            Assert.Empty(Directory.GetFiles("C:/temp/xml-cfd", "*", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles("C:/temp/pdf", "*", SearchOption.AllDirectories));
            // The names are sorted because Directory.GetFiles does not promise an order.
            Assert.Equal(new[] { "GPR010101AB1_SA_00000001_TNO020202CD2.pdf", "GPR010101AB1_SA_00000001_TNO020202CD2.xml" },
                Array.ConvertAll(Directory.GetFiles("C:/temp/xml-cfdX", "*", SearchOption.AllDirectories), Path.GetFileName).OrderBy(n => n));
            Assert.Equal("1", Entorno.Valor("select Cancelada from FacturasElectronicas where NumFactura = 1 and NumSerie = 1"));
            Assert.Equal("CANCELADA", Transaccion("Paso", NumTransaccion));
        }

        [Fact]
        public void UnCFDITimbradoPorLaColaSeDetieneEnLaLicencia()
        {
            int NumTransaccion = Encolar("GeneraCFD", "FINKOK");
            // Estado 0 goes through DameSiguienteFolio's licence check, which refuses series T's
            // folios. The result is NumError 2 with the refusal in Mensaje.
            x.ClasseVellaro.RespuestaFuncion Respuesta = new x.ClasseVellaro().GeneraCFD(3, 2, NumTransaccion, false, true, "FK", 0, false, false, "I");
            Assert.Equal(2, Respuesta.NumError);
            Assert.Equal("NO TIENE AUTORIZADOS ESTOS FOLIOS POR VELLARO", Transaccion("Mensaje", NumTransaccion));
            // The empty result shows that no stamp UUID was stored.
            Assert.Equal("", Entorno.Valor("select UUID from Timbres"));
        }
    }
}
