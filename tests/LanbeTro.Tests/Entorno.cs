using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanbeTro.Tests
{
    /// <summary>
    /// The program's surroundings for a test: a fresh database (db/ plus tests/datos/muestra.sql)
    /// behind the SQL Server stand-in, and a working folder holding C:/ConfigFE, C:/temp and the
    /// test certificates, made the current directory. The servers come from scripts/servicios.sh.
    /// </summary>
    public class Entorno
    {
        // LANBETRO_PRUEBAS names another database and folder, for runs side by side.
        private static readonly string Nombre = "lanbetro_" + (Environment.GetEnvironmentVariable("LANBETRO_PRUEBAS") ?? "pruebas");
        public static readonly string BD = Nombre;
        public static readonly string Raiz = BuscarRaiz();
        public static readonly string Trabajo = Path.Combine(Path.GetTempPath(), Nombre);

        public Entorno()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Ejecutar("rm", "-rf " + Trabajo);
            Ejecutar("bash", "tests/muestra.sh " + BD + " " + Trabajo);
            Directory.CreateDirectory(Path.Combine(Trabajo, "C:/ConfigFE"));
            foreach (string Archivo in Directory.GetFiles(Path.Combine(Raiz, "src/ConfigFE")))
                File.Copy(Archivo, Path.Combine(Trabajo, "C:/ConfigFE", Path.GetFileName(Archivo)));
            foreach (string Carpeta in new[] { "xml", "pdf", "bitacora" })
                Directory.CreateDirectory(Path.Combine(Trabajo, "C:/temp", Carpeta));
            Environment.CurrentDirectory = Trabajo;
            Configuracion.RutaAplicacion = @"C:\ConfigFE";
            Configuracion.ServidorSQL = "127.0.0.1,14333";
            Configuracion.BD = BD;
            Assert.True(new x.ClasseVellaro().CargarConfiguracion(BD));
        }

        /// <summary>
        /// The first column of the first row, as text ("" when there is no row).
        /// </summary>
        public static string Valor(string Sql, params object[] Parametros)
        {
            using (MySqlConnection Conexion = new MySqlConnection("Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;Database=" + BD))
            using (MySqlCommand Comando = new MySqlCommand(Sql, Conexion))
            {
                for (int i = 0; i < Parametros.Length; i++) Comando.Parameters.AddWithValue("@p" + i, Parametros[i]);
                Conexion.Open();
                object Resultado = Comando.ExecuteScalar();
                return Resultado == null ? "" : Resultado.ToString();
            }
        }

        /// <summary>
        /// Queues a transaction as the point of sale does and returns its number.
        /// </summary>
        public static int Encolar(string Operacion, int NumFactura, string Metodo = "VELLARO", int Estado = 0, int EnviarCorreo = 0)
        {
            return int.Parse(Valor("insert into Transacciones (NumFactura, NumSerie, Operacion, MetodoFacturacionE, Estado, EnviarCorreo) " +
                "values (@p0, 1, @p1, @p2, @p3, @p4); select last_insert_id()", NumFactura, Operacion, Metodo, Estado, EnviarCorreo));
        }

        public static void Ejecutar(string Programa, string Argumentos)
        {
            ProcessStartInfo Inicio = new ProcessStartInfo(Programa, Argumentos) { WorkingDirectory = Raiz, UseShellExecute = false, RedirectStandardError = true };
            using (Process Proceso = Process.Start(Inicio))
            {
                string Error = Proceso.StandardError.ReadToEnd();
                Proceso.WaitForExit();
                Assert.True(Proceso.ExitCode == 0, Programa + " " + Argumentos + ": " + Error);
            }
        }

        private static string BuscarRaiz([CallerFilePath] string Archivo = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Archivo)));
        }
    }
}
