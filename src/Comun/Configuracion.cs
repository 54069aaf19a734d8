using System;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Settings of the program, loaded by ClasseVellaro.CargarConfiguracion and set by the service at
/// start, plus the shared helpers for the log and for hex text. Text settings start as "" so the
/// callers' Trim calls work.
/// </summary>
public static class Configuracion
{
    public static string BD = "";
    public static string ServidorSQL = "";
    public static string strConn = "";
    public static string RutaAplicacion = "";
    public static string MetodoFacturacion = "";
    public static string CodigoProducto = "";
    public static string NumCliente = "";
    public static string RutaXML = "";
    public static string RutaPDF = "";
    public static string RutaBitacora = "";
    public static string FuncionHASH = "";
    public static string UrlWS = "";
    public static string RutaCertificado = "";
    public static string PassCertificado = "";
    public static string FacturacionContado = "";
    public static string FacturacionCredito = "";
    public static string AdjuntarReporte = "";
    public static string MantenimientoFacturasCredito = "";
    public static string DesgloseIEPS = "";
    public static string ImprimirFacturasTicket = "";
    public static string PagareEnTicket = "";
    public static string SerieElectronicaPistas = "";
    public static string SitioDescarga = "";
    public static string SMTPHost = "";
    public static int SMTPPort;
    public static int SMTPSSL;
    public static string eMail = "";
    public static string eMailCC = "";
    public static string eMailNombre = "";
    public static string eMailPass = "";
    public static string eMailUser = "";
    public static string UsuarioEmail = "";
    public static string PassEmail = "";
    public static MailAddress Remitente;
    public static int TimeOutMail = 60;
    public static string AutoIniciarPrograma = "";
    public static string RegimenesFiscales = "";
    public static string Monedas = "";
    public static int PERMITIRFACTURACIONINTERNET;
    public static int PERMITIREDICIONEMPRESASINTERNET;
    public static string SERIEELECTRONICAINTERNET = "";
    public static int CADUCIDADINTERNET;
    public static int PERMITIRFACTURACIONLOCALSINLOGUEARSE;
    public static int PERMITIREDICIONEMPRESASSINLOGUEARSE;
    public static string SERIEELECTRONICALOCALSINLOGUEARSE = "";
    public static int CADUCIDADSINLOGUEARSE;
    public static string NOTACREDITODEFAULT = "";

    private static readonly object Bloqueo = new object();

    /// <summary>
    /// Appends "fecha proceso tipo mensaje" to the day's log. An empty message writes nothing.
    /// </summary>
    public static void CargarError(string Proceso, string Tipo, string Mensaje, bool Mostrar = false)
    {
        if (string.IsNullOrEmpty(Mensaje)) return;
        EscribirENBitacora(Proceso + " " + Tipo + " " + Mensaje);
    }

    /// <summary>
    /// Appends a dated line to Bitacora_yyyyMMdd.txt in RutaBitacora (RutaAplicacion while the
    /// configuration is not loaded yet). A log that can't be written is not an error.
    /// </summary>
    public static void EscribirENBitacora(string Mensaje)
    {
        try
        {
            string Ruta = RutaBitacora.Trim() != "" ? RutaBitacora : RutaAplicacion;
            lock (Bloqueo)
            {
                File.AppendAllText(Path.Combine(Ruta, "Bitacora_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Mensaje + Environment.NewLine);
            }
        }
        catch { }
    }

    public static bool VerificarDirectorio(string Ruta)
    {
        return Ruta.Trim() != "" && Directory.Exists(Ruta);
    }

    /// <summary>
    /// Each character as two hex digits, e.g. "01" becomes "3031".
    /// </summary>
    public static string ConvertToHex(string Texto)
    {
        StringBuilder Hex = new StringBuilder();
        foreach (char c in Texto) Hex.Append(((int)c).ToString("X2"));
        return Hex.ToString();
    }

    /// <summary>
    /// Inverse of ConvertToHex: "3031" becomes "01".
    /// </summary>
    public static string ConvertToSTR(string Hex)
    {
        StringBuilder Texto = new StringBuilder();
        for (int i = 0; i + 1 < Hex.Length; i += 2)
            Texto.Append((char)Convert.ToInt32(Hex.Substring(i, 2), 16));
        return Texto.ToString();
    }

    public static string getMd5Hash(string Texto)
    {
        using (MD5 md5 = MD5.Create())
        {
            StringBuilder Hash = new StringBuilder();
            foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(Texto))) Hash.Append(b.ToString("x2"));
            return Hash.ToString();
        }
    }

    /// <summary>
    /// Keeps at least two decimals and drops trailing zeros past them: 16.0000 becomes 16.00.
    /// </summary>
    public static decimal FormatoDecimal(decimal Valor)
    {
        return decimal.Parse(Valor.ToString("0.00####", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }
}
