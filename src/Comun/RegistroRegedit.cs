/// <summary>
/// Reads the settings that InstallerLanbeTro.Escribir stores under HKLM\SOFTWARE\VELLARO\VELLARO.
/// </summary>
public static class RegistroRegedit
{
    /// <summary>
    /// The value as text, or null when the key or the value is missing.
    /// </summary>
    public static string Leer(string NombreClave)
    {
        using (Microsoft.Win32.RegistryKey MiRegistro = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELLARO\\VELLARO"))
        {
            object Valor = MiRegistro == null ? null : MiRegistro.GetValue(NombreClave);
            return Valor == null ? null : Valor.ToString();
        }
    }
}
