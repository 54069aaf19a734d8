using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

/// <summary>
/// Opens the SAT's seal keys: DER-encoded, password-encrypted PKCS#8 (.key files).
/// </summary>
public static class Seguridad
{
    /// <summary>
    /// The RSA key inside the encrypted PKCS#8 bytes, or null when the password is wrong or the
    /// bytes are not such a key.
    /// </summary>
    public static RSACryptoServiceProvider DecodeEncryptedPrivateKeyInfo(byte[] BytesKEY, string Password)
    {
        try
        {
            RsaPrivateCrtKeyParameters Llave = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.DecryptKey(Password.ToCharArray(), BytesKEY);
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.ImportParameters(DotNetUtilities.ToRSAParameters(Llave));
            return RSA;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Signs and verifies a test text; throws when the key can't do both.
    /// </summary>
    public static void ProcessRSA(RSACryptoServiceProvider RSA)
    {
        byte[] Prueba = { 1, 2, 3, 4 };
        byte[] Firma = RSA.SignData(Prueba, new SHA1CryptoServiceProvider());
        if (!RSA.VerifyData(Prueba, new SHA1CryptoServiceProvider(), Firma))
            throw new CryptographicException("LA LLAVE PRIVADA NO FIRMA CORRECTAMENTE");
    }
}
