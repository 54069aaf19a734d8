// Stand-in for ThoughtWorks.QRCode (not served by any registry): the one call LanbeTro makes,
// QRCodeEncoder.Encode(text), handed on to the QRCoder package.
using System.Drawing;
using System.IO;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        /// <summary>
        /// The text as a QR code image (error correction level M, 4 pixels a module).
        /// </summary>
        public virtual Bitmap Encode(string content)
        {
            using (QRCodeGenerator Generador = new QRCodeGenerator())
            using (QRCodeData Datos = Generador.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            {
                return new Bitmap(new MemoryStream(new PngByteQRCode(Datos).GetGraphic(4)));
            }
        }
    }
}
