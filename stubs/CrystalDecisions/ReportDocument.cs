// Stand-in for Crystal Reports (CrystalDecisions.CrystalReports.Engine.ReportDocument), a report
// renderer that can't be had here. It keeps the calls LanbeTro makes (Load, SetDataSource,
// ExportToDisk as PDF, Close) and writes a plain PDF that lists the DataSet's tables and rows;
// the .rpt layout itself is not read, only its presence is checked.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        /// <summary>
        /// ExportFormatType defines only PDF here, while Crystal Reports' enum has many more export
        /// formats.
        /// </summary>
        PortableDocFormat
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        private string Ruta;
        private DataSet Datos;

        public void Load(string filename)
        {
            // The file is only opened and closed, so any readable file loads whatever its content,
            // where Crystal Reports would refuse a file that is not a report.
            File.OpenRead(filename).Dispose();
            Ruta = filename;
        }

        public void SetDataSource(DataSet dataSet)
        {
            Datos = dataSet;
        }

        public void Close()
        {
            Ruta = null;
            Datos = null;
        }

        /// <summary>
        /// formatType is ignored: the PDF lists the report name, then each table with every
        /// non-null field of each row, with byte arrays given only as their length.
        /// </summary>
        public void ExportToDisk(CrystalDecisions.Shared.ExportFormatType formatType, string fileName)
        {
            if (Ruta == null) throw new InvalidOperationException("Load report failed.");
            List<string> Lineas = new List<string> { Path.GetFileNameWithoutExtension(Ruta) };
            if (Datos != null) foreach (DataTable Tabla in Datos.Tables)
            {
                Lineas.Add("");
                Lineas.Add(Tabla.TableName);
                foreach (DataRow Fila in Tabla.Rows)
                    foreach (DataColumn Columna in Tabla.Columns)
                        if (Fila[Columna] != DBNull.Value)
                            Lineas.Add("  " + Columna.ColumnName + ": " + (Fila[Columna] is byte[] ? "[" + ((byte[])Fila[Columna]).Length + " bytes]" : Fila[Columna].ToString()));
            }
            File.WriteAllBytes(fileName, Pdf(Lineas));
        }

        /// <summary>
        /// A PDF 1.4 file of Helvetica text, 60 lines a page, content streams uncompressed.
        /// </summary>
        private static byte[] Pdf(List<string> Lineas)
        {
            Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
            List<string> Objetos = new List<string>();
            int Paginas = (Lineas.Count + 59) / 60;
            StringBuilder Kids = new StringBuilder();
            for (int p = 0; p < Paginas; p++) Kids.Append((4 + 2 * p) + " 0 R ");
            Objetos.Add("<< /Type /Catalog /Pages 2 0 R >>");
            Objetos.Add("<< /Type /Pages /Kids [" + Kids + "] /Count " + Paginas + " >>");
            Objetos.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int p = 0; p < Paginas; p++)
            {
                StringBuilder Texto = new StringBuilder("BT /F1 9 Tf 40 800 Td 12 TL\n");
                for (int i = p * 60; i < Math.Min(Lineas.Count, (p + 1) * 60); i++)
                    Texto.Append("(" + Lineas[i].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
                Texto.Append("ET");
                Objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * p) + " 0 R >>");
                Objetos.Add("<< /Length " + Latin1.GetByteCount(Texto.ToString()) + " >>\nstream\n" + Texto + "\nendstream");
            }
            MemoryStream Salida = new MemoryStream();
            List<long> Posiciones = new List<long>();
            Action<string> Escribir = s => { byte[] b = Latin1.GetBytes(s); Salida.Write(b, 0, b.Length); };
            Escribir("%PDF-1.4\n");
            for (int i = 0; i < Objetos.Count; i++)
            {
                Posiciones.Add(Salida.Position);
                Escribir((i + 1) + " 0 obj\n" + Objetos[i] + "\nendobj\n");
            }
            long Xref = Salida.Position;
            Escribir("xref\n0 " + (Objetos.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long Posicion in Posiciones) Escribir(Posicion.ToString("0000000000") + " 00000 n \n");
            Escribir("trailer\n<< /Size " + (Objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + Xref + "\n%%EOF\n");
            return Salida.ToArray();
        }
    }
}
