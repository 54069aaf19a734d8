using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

/// <summary>
/// Helpers for the seal: certificate text, signing of the cadena original, PEM files for the
/// providers, and small text and file helpers.
/// </summary>
public static class ModuloSeguridad
{
    /// <summary>
    /// Null for a null or blank text, so XmlSerializer leaves the attribute out.
    /// </summary>
    public static string VerificarNulos(string Valor)
    {
        if (Valor == null || Valor.Trim() == "") return null;
        return Valor;
    }

    /// <summary>
    /// The .cer file (DER) in base64, as the comprobante's certificado attribute carries it.
    /// </summary>
    public static string Certificado(string RutaCertificado)
    {
        return Convert.ToBase64String(File.ReadAllBytes(RutaCertificado));
    }

    /// <summary>
    /// The seal: RSA signature of the UTF-8 cadena original with the .key, in base64; SHA-1, or
    /// MD5 for documents dated before 2011. "NULL" when the key can't be opened.
    /// </summary>
    public static string FirmarCadenaOriginal(string CadenaOriginal, string RutaKEY, string PassKEY, DateTime Fecha)
    {
        byte[] BytesKEY = GetFileBytes(RutaKEY);
        if (BytesKEY == null) return "NULL";
        RSACryptoServiceProvider LlavePrivada = Seguridad.DecodeEncryptedPrivateKeyInfo(BytesKEY, PassKEY);
        if (LlavePrivada == null) return "NULL";
        HashAlgorithm Hash = Fecha.Year < 2011 ? (HashAlgorithm)new MD5CryptoServiceProvider() : new SHA1CryptoServiceProvider();
        return Convert.ToBase64String(LlavePrivada.SignData(Encoding.UTF8.GetBytes(CadenaOriginal), Hash));
    }

    /// <summary>
    /// The file's bytes, or null when it can't be read.
    /// </summary>
    public static byte[] GetFileBytes(string Ruta)
    {
        try
        {
            return File.ReadAllBytes(Ruta);
        }
        catch
        {
            return null;
        }
    }

    public static string GetFileString(string Ruta)
    {
        return File.ReadAllText(Ruta);
    }

    public static bool IsNumeric(string Valor)
    {
        double Numero;
        return double.TryParse(Valor, out Numero);
    }

    public static byte[] ImageToByte(Image Imagen)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            Imagen.Save(ms, Imagen.RawFormat);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Writes RutaCer + ".pem" (the certificate as PEM) and RutaKey + ".enc" (the private key as
    /// PEM, encrypted with Clave), the files that the stamping providers take for cancelling.
    /// </summary>
    public static void FabricaPEM(string RutaCer, string RutaKey, string PassKey, string Clave)
    {
        using (StreamWriter Escritor = new StreamWriter(RutaCer + ".pem"))
        {
            new PemWriter(Escritor).WriteObject(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(RutaCer)));
        }
        using (StreamWriter Escritor = new StreamWriter(RutaKey + ".enc"))
        {
            new PemWriter(Escritor).WriteObject(new MiscPemGenerator(PrivateKeyFactory.DecryptKey(PassKey.ToCharArray(), File.ReadAllBytes(RutaKey)),
                "DES-EDE3-CBC", Clave.ToCharArray(), new SecureRandom()));
        }
    }
}
