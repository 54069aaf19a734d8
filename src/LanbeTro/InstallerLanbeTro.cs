/*
 * Registers the executable as a Windows service named "LanbeTro" that runs under the LocalSystem
 * account and starts manually. The installer tooling picks the class up through its RunInstaller
 * attribute and runs the constructor, which builds the process and service installers and adds
 * them to the Installers collection. A static helper writes string values into a fixed
 * LocalMachine registry key and creates missing key levels on failure. Two private properties read
 * service and display names from appSettings.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace LanbeTro
{
    [RunInstaller(true)]
    public class InstallerLanbeTro : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Created in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public InstallerLanbeTro()
        {
            InitializeComponent();

            // Creation of the object for installing the service
            ServiceProcessInstaller iServiceProc = new ServiceProcessInstaller();
            ServiceInstaller iService = new ServiceInstaller();

            // Service start account context
            iServiceProc.Account = ServiceAccount.LocalSystem;

            // Start service automatically or manually
            iService.StartType = ServiceStartMode.Manual;

            // Name of the service to be created from the executable
            iService.ServiceName = "LanbeTro";

            // Add installer to collection
            Installers.Add(iService);
            // The ServiceProcessInstaller supplies the LocalSystem account that the
            // ServiceInstaller's service runs under.
            Installers.Add(iServiceProc);
        }

        /// <summary>
        /// Stores a string value under HKLM\SOFTWARE\VELLARO\VELLARO and returns "00 OK", or "01
        /// " plus the last error message. Writing to LocalMachine needs administrator rights.
        /// </summary>
        public static string Escribir(string NombreClave, string Valor)
        {
            Microsoft.Win32.RegistryKey MiRegistro;

            try
            {
                // If the key does not exist, OpenSubKey returns null, so SetValue throws and
                // control moves to the creation attempts below.
                MiRegistro = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELLARO\\VELLARO", true);
                MiRegistro.SetValue(NombreClave, Valor);
                MiRegistro.Close();
                return "00 OK";
            }
            catch
            {
                try
                {
                    // This attempt creates only the inner key, so it fails in turn if
                    // SOFTWARE\VELLARO itself is missing.
                    MiRegistro = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELLARO", true);
                    MiRegistro.CreateSubKey("VELLARO");
                    MiRegistro = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELLARO\\VELLARO", true);
                    MiRegistro.SetValue(NombreClave, Valor);
                    return "00 OK";
                }
                catch
                {
                    try
                    {
                        // Last resort: builds both levels in turn. CreateSubKey opens a key that
                        // already exists, so this path works whichever of the two levels is
                        // missing.
                        MiRegistro = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                        MiRegistro.CreateSubKey("VELLARO");

                        Microsoft.Win32.RegistryKey MiRegistroVELLARO = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE" + "\\VELLARO", true);
                        MiRegistroVELLARO.CreateSubKey("VELLARO");

                        MiRegistroVELLARO = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\VELLARO\\VELLARO", true);
                        MiRegistroVELLARO.SetValue(NombreClave, Valor);

                        return "00 OK";
                    }
                    catch (Exception x)
                    {
                        // Only the message from this third attempt is reported. Errors from the
                        // two earlier attempts are discarded.
                        return "01 " + x.Message;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        private string ServiceNameFacturacion
        {
            get
            {
                string Valor;

                // Throws NullReferenceException if the key is absent from appSettings, because the
                // indexer then returns null.
                Valor = System.Configuration.ConfigurationSettings.AppSettings["ServiceNameFacturacion"].ToString();
                return Valor;
            }
        }

        private string DisplayNameFacturacion
        {
            get
            {
                string Valor;

                // Throws in the same way as ServiceNameFacturacion when "DisplayNameFacturacion"
                // is missing from appSettings.
                Valor = System.Configuration.ConfigurationSettings.AppSettings["DisplayNameFacturacion"].ToString();
                return Valor;
            }
        }
    }
}
