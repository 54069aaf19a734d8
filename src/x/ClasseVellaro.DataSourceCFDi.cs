/*
 * Builds a DataSet of named tables from a CFDi comprobante for printing the invoice. The first
 * addenda element and the first complemento element are each written to a temp XML file and read
 * back, as a typed addenda and as a TimbreFiscalDigital. The BuzonFiscal flag decides which
 * addenda type is read, and from then on which of the two addenda objects fills each
 * addenda-backed column. Each table gets its columns and then its rows from the comprobante, and
 * is added to the DataSet in turn. The invoice row also carries a QR code image, stored as bytes,
 * built from both RFCs, the total and the UUID.
 */
using System;
using Vellaro_Comprobante_Fiscal_Digital;
using CFDi;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Drawing;
using ThoughtWorks.QRCode.Codec;


namespace x
{
    public partial class ClasseVellaro
    {
        /// <summary>
        /// Returns a DataSet named ResponseGeneraCFD whose tables are added in a fixed order, from
        /// TimbreFiscalDigital through Retencion. Comprobante.Addenda must have at least one
        /// element in Any, because only Any[0] is read. BuzonFiscal selects between the
        /// AddendaBuzonFiscalType and AddendaFEC layouts for every column that comes from the
        /// addenda.
        /// </summary>
        protected DataSet CreateDataSourcei(CFDi.Comprobante Comprobante, bool BuzonFiscal)
        {
            // All three objects start out empty. Only the ones on the branch chosen by BuzonFiscal
            // are replaced, so the branch not taken is never read later.
            AddendaFEC addendaFEC = new AddendaFEC();
            AddendaBuzonFiscalType AddendaBuzonFiscalType = new AddendaBuzonFiscalType();
            PrestadoresDeServiciosDeCFD prestadoresDeServiciosDeCFD = new PrestadoresDeServiciosDeCFD();

            // Loop index shared by every loop below. Each loop resets it before use.
            int z;
            // The serializer is built for the runtime type of Any[0], so the element is written
            // out with its own shape before it is read back as a known addenda class.
            XmlSerializer s = new XmlSerializer(Comprobante.Addenda.Any[0].GetType());
            StreamWriter w = new StreamWriter(@"C:\temp\complementoAddenda2.xml");
            using (w)
                s.Serialize(w, Comprobante.Addenda.Any[0]);
            // Reopens the file that was just written. The StreamWriter using block has already
            // closed it, so it can be opened again here.
            var fs = new FileStream(@"C:\temp\complementoAddenda2.xml", FileMode.Open);
            // The BuzonFiscal flag picks which addenda shape the same file is read as. The other
            // addenda object stays freshly constructed, and later branches rely on that same flag
            // to read only the populated one. The writer and the stream are closed whether or not
            // the addenda has that shape.
            using (fs)
            if (BuzonFiscal)
            {
                // The same XML is now read as AddendaBuzonFiscalType, turning the untyped addenda
                // element into an object whose fields can be read directly.
                s = new XmlSerializer(typeof(AddendaBuzonFiscalType));
                AddendaBuzonFiscalType = (AddendaBuzonFiscalType)s.Deserialize(fs);
                // Only on this branch is the certification provider data loaded. Its
                // selloDelPSGECFD fills the selloPACFD column further down.
                prestadoresDeServiciosDeCFD = CargarPSCFDi(Comprobante);
            }
            else
            {
                s = new XmlSerializer(typeof(AddendaFEC));
                addendaFEC = (AddendaFEC)s.Deserialize(fs);
            }
            // Clears the variable so it can be reused for the timbre file below.
            fs = null;
            // When Complemento is null this object stays freshly constructed. The
            // TimbreFiscalDigital row and the QR id are then built from its unset values.
            TimbreFiscalDigital TimbreFiscalDigital = new TimbreFiscalDigital();
            if (Comprobante.Complemento != null)
            {
                // As with the addenda, only Any[0] is serialized, using its runtime type.
                s = new XmlSerializer(Comprobante.Complemento.Any[0].GetType());
                w = new StreamWriter(@"C:\temp\\complementoTimbre2.xml");
                using (w)
                    s.Serialize(w, Comprobante.Complemento.Any[0]);

                fs = new FileStream(@"C:\temp\\complementoTimbre2.xml", FileMode.Open);

                // The namespace passed here is the default namespace, so the elements written
                // above are matched as TimbreFiscalDigital members when read back.
                s = new XmlSerializer(typeof(TimbreFiscalDigital), "http://www.sat.gob.mx/TimbreFiscalDigital");
                using (fs)
                    TimbreFiscalDigital = (TimbreFiscalDigital)s.Deserialize(fs);
                fs = null;
            }

            string cadena = "";
            // The original string of the comprobante is filled through the ref argument. It
            // becomes the CADENAORIGINAL row of InfoEspecial.
            CargarCadenaOriginalCadisai(Comprobante, ref cadena);

            // The names given to these DataTables become the table names inside the DataSet.
            DataTable InfoCFD = new DataTable("InfoCFD");
            DataTable InfoEspecial = new DataTable("InfoEspecial");
            DataTable Comprobantei = new DataTable("Comprobante");
            DataTable Emisor = new DataTable("Emisor");
            DataTable DomicilioFiscal = new DataTable("DomicilioFiscal");
            DataTable ExpedidoEn = new DataTable("ExpedidoEn");
            DataTable Receptor = new DataTable("Receptor");
            DataTable Domicilio = new DataTable("Domicilio");
            DataTable Conceptos = new DataTable("Conceptos");
            DataTable Concepto = new DataTable("Concepto");
            DataTable Impuestos = new DataTable("Impuestos");
            DataTable Traslados = new DataTable("Traslados");
            DataTable Traslado = new DataTable("Traslado");
            DataTable Retenciones = new DataTable("Retenciones");
            DataTable Retencion = new DataTable("Retencion");
            DataTable Addenda = new DataTable("Addenda");
            DataTable AddendaBuzonFiscal = new DataTable("AddendaBuzonFiscal");
            DataTable CFD = new DataTable("CFD");
            DataTable TimbreFiscalDigitali = new DataTable("TimbreFiscalDigital");
            // This one row variable is reused for every table. Each table calls NewRow again
            // before filling it.
            DataRow Row = null;
            DataSet ds = new DataSet("ResponseGeneraCFD");

            // Every column is typed string except the trailing id. The date is stored as text that
            // has already been formatted.
            TimbreFiscalDigitali.Columns.Add(new DataColumn("version", typeof(string)));
            TimbreFiscalDigitali.Columns.Add(new DataColumn("UUID", typeof(string)));
            TimbreFiscalDigitali.Columns.Add(new DataColumn("FechaTimbrado", typeof(string)));
            TimbreFiscalDigitali.Columns.Add(new DataColumn("selloCFD", typeof(string)));
            TimbreFiscalDigitali.Columns.Add(new DataColumn("noCertificadoSAT", typeof(string)));
            TimbreFiscalDigitali.Columns.Add(new DataColumn("selloSAT", typeof(string)));
            TimbreFiscalDigitali.Columns.Add(new DataColumn("CadenaOriginalTFD", typeof(string)));
            TimbreFiscalDigitali.Columns.Add(new DataColumn("Comprobante_Id", typeof(int)));
            string sCadena = "";
            // The timbre's own original string is filled through the ref argument and stored in
            // CadenaOriginalTFD.
            CargarCadenaOriginalTFD(TimbreFiscalDigital, ref sCadena);
            Row = TimbreFiscalDigitali.NewRow();
            Row[0] = TimbreFiscalDigital.version;
            Row[1] = TimbreFiscalDigital.UUID;
            // The time is built from Hour, Minute and Second, each padded to two digits, in
            // 24-hour form. For example, 9:05:07 PM becomes "21:05:07" after the culture's short
            // date.
            Row[2] = TimbreFiscalDigital.FechaTimbrado.ToShortDateString() + " " + TimbreFiscalDigital.FechaTimbrado.Hour.ToString().PadLeft(2, '0') + ":" +
                        TimbreFiscalDigital.FechaTimbrado.Minute.ToString().PadLeft(2, '0') + ":" + TimbreFiscalDigital.FechaTimbrado.Second.ToString().PadLeft(2, '0');
            Row[3] = TimbreFiscalDigital.selloCFD;
            Row[4] = TimbreFiscalDigital.noCertificadoSAT;
            Row[5] = TimbreFiscalDigital.selloSAT;
            Row[6] = sCadena;
            // Every table here holds a single comprobante, so the columns named like
            // Comprobante_Id or Emisor_Id pair child rows with the one parent row, and each of
            // them is 1.
            Row[7] = 1;
            TimbreFiscalDigitali.Rows.Add(Row);
            ds.Tables.Add(TimbreFiscalDigitali);

            // Columns are added in the same order as the Row indexes used below, so index 0 is
            // selloPACFD and index 6 is InfoCFD_id.
            InfoCFD.Columns.Add(new DataColumn("selloPACFD", typeof(string)));
            InfoCFD.Columns.Add(new DataColumn("noCertificado", typeof(string)));
            InfoCFD.Columns.Add(new DataColumn("sello", typeof(string)));
            InfoCFD.Columns.Add(new DataColumn("Fecha", typeof(string)));
            InfoCFD.Columns.Add(new DataColumn("Folio", typeof(string)));
            InfoCFD.Columns.Add(new DataColumn("serie", typeof(string)));
            InfoCFD.Columns.Add(new DataColumn("InfoCFD_id", typeof(int)));
            Row = InfoCFD.NewRow();
            // On the FEC branch selloPACFD is never set and stays DBNull.
            if (BuzonFiscal)
                Row[0] = prestadoresDeServiciosDeCFD.selloDelPSGECFD;
            Row[1] = Comprobante.noCertificado;
            Row[2] = Comprobante.sello;
            Row[3] = Comprobante.fecha.ToShortDateString() + " " + Comprobante.fecha.Hour.ToString().PadLeft(2, '0') + ":" +
                     Comprobante.fecha.Minute.ToString().PadLeft(2, '0') + ":" + Comprobante.fecha.Second.ToString().PadLeft(2, '0');
            Row[4] = Comprobante.folio;
            Row[5] = Comprobante.serie;
            Row[6] = 1;
            InfoCFD.Rows.Add(Row);
            ds.Tables.Add(InfoCFD);

            // InfoEspecial holds value and attribute pairs. Every row shares InfoCFD_id 1.
            InfoEspecial.Columns.Add(new DataColumn("valor", typeof(string)));
            InfoEspecial.Columns.Add(new DataColumn("atributo", typeof(string)));
            InfoEspecial.Columns.Add(new DataColumn("InfoCFD_id", typeof(int)));
            Row = InfoEspecial.NewRow();
            Row[0] = cadena;
            Row[1] = "CADENAORIGINAL";
            Row[2] = 1;
            InfoEspecial.Rows.Add(Row);
            // The fixed printing legend is added as a second row only for BuzonFiscal. On the FEC
            // branch the table has one row.
            if (BuzonFiscal)
            {
                Row = InfoEspecial.NewRow();
                Row[0] = "Este documento es una impresión de un Comprobante Fiscal Digital, con Año y Número de Autorización de uso de Folios del contribuyente: 2010-86895 y ha sido generado mediante el servicio de Facturación Electrónica BUZON FISCAL, autorizado por el SAT mediante Oficio Número 74587, publicado en el sitio web del SAT el 2007-07-13T14:00:00.";
                Row[1] = "leyendaImpresion";
                Row[2] = 1;
                InfoEspecial.Rows.Add(Row);
            }
            ds.Tables.Add(InfoEspecial);

            // The column order here defines the indexes 0 to 24 that are used for this row,
            // including Imagen at 17 and Comprobante_Id at 24.
            Comprobantei.Columns.Add(new DataColumn("tipoDeComprobante", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("metodoDePago", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("total", typeof(decimal)));
            Comprobantei.Columns.Add(new DataColumn("subTotal", typeof(decimal)));
            Comprobantei.Columns.Add(new DataColumn("condicionesDePago", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("certificado", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("noCertificado", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("formaDePago", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("sello", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("fecha", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("folio", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("serie", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("version", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("FechaVencimiento", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("RefID", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("NumerosFolio", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("InformacionAdicional", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("Imagen", typeof(byte[])));
            Comprobantei.Columns.Add(new DataColumn("CantidadConLetra", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("TotalIEPS", typeof(decimal)));
            Comprobantei.Columns.Add(new DataColumn("NumCtaPago", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("Moneda", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("RegimenesFiscales", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("LugarExpedicion", typeof(string)));
            Comprobantei.Columns.Add(new DataColumn("Comprobante_Id", typeof(int)));
            Row = Comprobantei.NewRow();
            // The document type is an enum and is stored under its member name.
            Row[0] = Comprobante.tipoDeComprobante.ToString();
            Row[1] = Comprobante.metodoDePago;
            // total and subTotal go into decimal columns unchanged. total is formatted separately
            // for the QR text further down.
            Row[2] = Comprobante.total;
            Row[3] = Comprobante.subTotal;
            Row[4] = Comprobante.condicionesDePago;
            Row[5] = Comprobante.certificado;
            Row[6] = Comprobante.noCertificado;
            Row[7] = Comprobante.formaDePago;
            Row[8] = Comprobante.sello;
            Row[9] = Comprobante.fecha.ToShortDateString() + " " + Comprobante.fecha.Hour.ToString().PadLeft(2, '0') + ":" +
                     Comprobante.fecha.Minute.ToString().PadLeft(2, '0') + ":" + Comprobante.fecha.Second.ToString().PadLeft(2, '0');
            Row[10] = Comprobante.folio;
            Row[11] = Comprobante.serie;
            Row[12] = Comprobante.version;
            // Indexes 13 to 16 come from the addenda. On the Buzon Fiscal branch they come from
            // its Extra name and value list, and on the FEC branch from fixed fields.
            if (BuzonFiscal)
            {

                // Walks every Extra entry. Attribute names are trimmed and upper-cased before
                // matching, so " RefId" matches REFID. Names that match nothing are ignored. If a
                // name repeats, the last value wins. Columns with no matching entry stay DBNull.
                for (z = 0; z <= AddendaBuzonFiscalType.Extra.Length - 1; z++)
                {
                    switch (AddendaBuzonFiscalType.Extra[z].atributo.Trim().ToUpper())
                    {
                        case "FECHAVENCIMIENTO":
                            Row[13] = AddendaBuzonFiscalType.Extra[z].valor;
                            break;
                        case "REFID":
                            Row[14] = AddendaBuzonFiscalType.Extra[z].valor;
                            break;
                        case "NUMEROSDEFOLIO":
                            Row[15] = AddendaBuzonFiscalType.Extra[z].valor;
                            break;
                        case "INFORMACIONADICIONAL":
                            Row[16] = AddendaBuzonFiscalType.Extra[z].valor;
                            break;
                    }
                }
            }
            else
            {
                // Only the date part of FechaVencimiento is kept, in the culture's short date
                // format.
                Row[13] = addendaFEC.CFD_FEC.FechaVencimiento.ToShortDateString();
                Row[14] = addendaFEC.CFD_FEC.RefID;
                Row[15] = addendaFEC.CFD_FEC.NumerosDeFolio;
                Row[16] = addendaFEC.CFD_FEC.InformacionAdicional;
            }

            // Query text encoded in the QR image. The total is padded to 10 integer digits and 6
            // decimals, so 1234.5 becomes "0000001234.500000".
            string cadenaQR = "?re=" + Comprobante.Emisor.rfc + "&rr=" + Comprobante.Receptor.rfc + "&tt=" + Comprobante.total.ToString("0000000000.000000") + "&id=" + TimbreFiscalDigital.UUID;
            QRCodeEncoder encoder = null;
            Image img = null;
            encoder = new QRCodeEncoder();
            // Encode returns an Image that is built in memory from cadenaQR.
            img = encoder.Encode(cadenaQR);
            // The image goes through a file named after the UUID in the log folder. It is saved,
            // read back as bytes into the Imagen column, and then deleted; both images are
            // disposed first, which lets go of the file.
            img.Save(Configuracion.RutaBitacora + @"\" + TimbreFiscalDigital.UUID + ".jpg");
            using (Image Imagen = Image.FromFile(Configuracion.RutaBitacora + @"\" + TimbreFiscalDigital.UUID + ".jpg"))
                Row[17] = ModuloSeguridad.ImageToByte(Imagen);
            img.Dispose();
            File.Delete(Configuracion.RutaBitacora + @"\" + TimbreFiscalDigital.UUID + ".jpg");

            // Amount in words comes from whichever addenda was read; TotalIEPS only the FEC addenda has.
            if (BuzonFiscal)
                Row[18] = AddendaBuzonFiscalType.CFD.totalConLetra;
            else
            {
                Row[18] = addendaFEC.CFD_FEC.totalConLetra;
                Row[19] = addendaFEC.CFD_FEC.TotalIEPS;
            }
            // A null account number becomes an empty string. A value that is present is trimmed.
            if (Comprobante.NumCtaPago != null)
                Row[20] = Comprobante.NumCtaPago.Trim();
            else
                Row[20] = "";
            // Moneda is trimmed with no null check, so the comprobante is expected to carry a
            // currency.
            Row[21] = Comprobante.Moneda.Trim();

            // Starts the regimes as an empty string so the loop can add to it.
            Row[22] = "";
            foreach (CFDi.ComprobanteEmisorRegimenFiscal CER in Comprobante.Emisor.RegimenFiscal)
            {
                // A comma goes in before every regime except the first. For example, regimes 601
                // and 612 become "601,612".
                if (Row[22] != (object)"")
                    Row[22] += ",";
                Row[22] += CER.Regimen;
            }

            // LugarExpedicion is copied as is, without trimming.
            Row[23] = Comprobante.LugarExpedicion;
            Row[24] = 1;
            Comprobantei.Rows.Add(Row);
            ds.Tables.Add(Comprobantei);

            // Emisor_Id links this row to DomicilioFiscal and ExpedidoEn, and Comprobante_Id links
            // it back to the invoice row.
            Emisor.Columns.Add(new DataColumn("nombre", typeof(string)));
            Emisor.Columns.Add(new DataColumn("rfc", typeof(string)));
            Emisor.Columns.Add(new DataColumn("ClavePemex", typeof(string)));
            Emisor.Columns.Add(new DataColumn("NumEs", typeof(string)));
            Emisor.Columns.Add(new DataColumn("Telefono", typeof(string)));
            Emisor.Columns.Add(new DataColumn("Fax", typeof(string)));
            Emisor.Columns.Add(new DataColumn("Emisor_Id", typeof(int)));
            Emisor.Columns.Add(new DataColumn("Comprobante_Id", typeof(int)));
            Row = Emisor.NewRow();
            Row[0] = Comprobante.Emisor.nombre;
            Row[1] = Comprobante.Emisor.rfc;

            // ClavePemex and NumEs come from Extra entries on the Buzon Fiscal branch and from
            // fixed CFD_FEC fields otherwise. Phone and fax come from each addenda's own emitter
            // section.
            if (BuzonFiscal)
            {
                // Same matching as the invoice loop, trimmed and upper-cased. Only CLAVEPEMEX and
                // NUMES are looked for here.
                for (z = 0; z <= AddendaBuzonFiscalType.Extra.Length - 1; z++)
                {
                    switch (AddendaBuzonFiscalType.Extra[z].atributo.Trim().ToUpper())
                    {
                        case "CLAVEPEMEX":
                            Row[2] = AddendaBuzonFiscalType.Extra[z].valor;
                            break;
                        case "NUMES":
                            Row[3] = AddendaBuzonFiscalType.Extra[z].valor;
                            break;
                    }
                }

                Row[4] = AddendaBuzonFiscalType.Emisor.telefono;
                Row[5] = AddendaBuzonFiscalType.Emisor.fax;
            }
            else
            {
                // On the FEC branch all four values are read from fixed fields, so none of them
                // depend on how attributes are named.
                Row[2] = addendaFEC.CFD_FEC.ClavePemex;
                Row[3] = addendaFEC.CFD_FEC.NumEs;
                Row[4] = addendaFEC.Emisor_FEC.Telefono;
                Row[5] = addendaFEC.Emisor_FEC.Fax;
            }
            // Emisor_Id and Comprobante_Id are both 1.
            Row[6] = 1;
            Row[7] = 1;
            Emisor.Rows.Add(Row);
            ds.Tables.Add(Emisor);

            // The emitter's fiscal address fields are copied as they are. Emisor_Id 1 ties this
            // row to the single emitter.
            DomicilioFiscal.Columns.Add(new DataColumn("codigoPostal", typeof(string)));
            DomicilioFiscal.Columns.Add(new DataColumn("pais", typeof(string)));
            DomicilioFiscal.Columns.Add(new DataColumn("estado", typeof(string)));
            DomicilioFiscal.Columns.Add(new DataColumn("localidad", typeof(string)));
            DomicilioFiscal.Columns.Add(new DataColumn("municipio", typeof(string)));
            DomicilioFiscal.Columns.Add(new DataColumn("colonia", typeof(string)));
            DomicilioFiscal.Columns.Add(new DataColumn("calle", typeof(string)));
            DomicilioFiscal.Columns.Add(new DataColumn("Emisor_Id", typeof(int)));
            Row = DomicilioFiscal.NewRow();
            Row[0] = Comprobante.Emisor.DomicilioFiscal.codigoPostal;
            Row[1] = Comprobante.Emisor.DomicilioFiscal.pais;
            Row[2] = Comprobante.Emisor.DomicilioFiscal.estado;
            Row[3] = Comprobante.Emisor.DomicilioFiscal.localidad;
            Row[4] = Comprobante.Emisor.DomicilioFiscal.municipio;
            Row[5] = Comprobante.Emisor.DomicilioFiscal.colonia;
            Row[6] = Comprobante.Emisor.DomicilioFiscal.calle;
            Row[7] = 1;
            DomicilioFiscal.Rows.Add(Row);
            ds.Tables.Add(DomicilioFiscal);

            // This table has no localidad column, so its indexes differ from DomicilioFiscal after
            // estado.
            ExpedidoEn.Columns.Add(new DataColumn("codigoPostal", typeof(string)));
            ExpedidoEn.Columns.Add(new DataColumn("pais", typeof(string)));
            ExpedidoEn.Columns.Add(new DataColumn("estado", typeof(string)));
            ExpedidoEn.Columns.Add(new DataColumn("municipio", typeof(string)));
            ExpedidoEn.Columns.Add(new DataColumn("colonia", typeof(string)));
            ExpedidoEn.Columns.Add(new DataColumn("calle", typeof(string)));
            ExpedidoEn.Columns.Add(new DataColumn("Emisor_Id", typeof(int)));
            Row = ExpedidoEn.NewRow();
            Row[0] = Comprobante.Emisor.ExpedidoEn.codigoPostal;
            Row[1] = Comprobante.Emisor.ExpedidoEn.pais;
            Row[2] = Comprobante.Emisor.ExpedidoEn.estado;
            Row[3] = Comprobante.Emisor.ExpedidoEn.municipio;
            Row[4] = Comprobante.Emisor.ExpedidoEn.colonia;
            Row[5] = Comprobante.Emisor.ExpedidoEn.calle;
            Row[6] = 1;
            ExpedidoEn.Rows.Add(Row);
            ds.Tables.Add(ExpedidoEn);

            // Name and RFC come from the comprobante, while phone and fax come from whichever
            // addenda was read.
            Receptor.Columns.Add(new DataColumn("nombre", typeof(string)));
            Receptor.Columns.Add(new DataColumn("rfc", typeof(string)));
            Receptor.Columns.Add(new DataColumn("Telefono", typeof(string)));
            Receptor.Columns.Add(new DataColumn("Fax", typeof(string)));
            Receptor.Columns.Add(new DataColumn("Receptor_Id", typeof(int)));
            Receptor.Columns.Add(new DataColumn("Comprobante_Id", typeof(int)));
            Row = Receptor.NewRow();
            Row[0] = Comprobante.Receptor.nombre;
            Row[1] = Comprobante.Receptor.rfc;

            // Each addenda keeps its own receptor section with differently named fields, so the
            // branch picks the matching one.
            if (BuzonFiscal)
            {
                Row[2] = AddendaBuzonFiscalType.Receptor.telefono;
                Row[3] = AddendaBuzonFiscalType.Receptor.fax;
            }
            else
            {
                Row[2] = addendaFEC.Receptor_FEC.Telefono;
                Row[3] = addendaFEC.Receptor_FEC.Fax;
            }
            Row[4] = 1;
            Row[5] = 1;
            Receptor.Rows.Add(Row);
            ds.Tables.Add(Receptor);

            // The receiver's address has noExterior at index 5. Receptor_Id 1 ties it to the
            // single receiver.
            Domicilio.Columns.Add(new DataColumn("codigoPostal", typeof(string)));
            Domicilio.Columns.Add(new DataColumn("pais", typeof(string)));
            Domicilio.Columns.Add(new DataColumn("estado", typeof(string)));
            Domicilio.Columns.Add(new DataColumn("municipio", typeof(string)));
            Domicilio.Columns.Add(new DataColumn("colonia", typeof(string)));
            Domicilio.Columns.Add(new DataColumn("noExterior", typeof(string)));
            Domicilio.Columns.Add(new DataColumn("calle", typeof(string)));
            Domicilio.Columns.Add(new DataColumn("Receptor_Id", typeof(int)));
            Row = Domicilio.NewRow();
            Row[0] = Comprobante.Receptor.Domicilio.codigoPostal;
            Row[1] = Comprobante.Receptor.Domicilio.pais;
            Row[2] = Comprobante.Receptor.Domicilio.estado;
            Row[3] = Comprobante.Receptor.Domicilio.municipio;
            Row[4] = Comprobante.Receptor.Domicilio.colonia;
            Row[5] = Comprobante.Receptor.Domicilio.noExterior;
            Row[6] = Comprobante.Receptor.Domicilio.calle;
            Row[7] = 1;
            Domicilio.Rows.Add(Row);
            ds.Tables.Add(Domicilio);

            // Single parent row for the line items. Every Concepto row points to it through
            // Conceptos_id 1.
            Conceptos.Columns.Add(new DataColumn("Conceptos_Id", typeof(int)));
            Conceptos.Columns.Add(new DataColumn("Comprobante_id", typeof(int)));
            Row = Conceptos.NewRow();
            Row[0] = 1;
            Row[1] = 1;
            Conceptos.Rows.Add(Row);
            ds.Tables.Add(Conceptos);

            Concepto.Columns.Add(new DataColumn("importe", typeof(decimal)));
            Concepto.Columns.Add(new DataColumn("valorUnitario", typeof(decimal)));
            Concepto.Columns.Add(new DataColumn("descripcion", typeof(string)));
            Concepto.Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            Concepto.Columns.Add(new DataColumn("unidad", typeof(string)));
            Concepto.Columns.Add(new DataColumn("cantidad", typeof(decimal)));
            Concepto.Columns.Add(new DataColumn("Conceptos_id", typeof(int)));
            // One row per line item, in the order they appear in the comprobante.
            for (z = 0; z <= Comprobante.Conceptos.Length - 1; z++)
            {
                Row = Concepto.NewRow();
                Row[0] = Comprobante.Conceptos[z].importe;
                Row[1] = Comprobante.Conceptos[z].valorUnitario;
                Row[2] = Comprobante.Conceptos[z].descripcion;
                Row[3] = Comprobante.Conceptos[z].noIdentificacion;
                Row[4] = Comprobante.Conceptos[z].unidad;
                Row[5] = Comprobante.Conceptos[z].cantidad;
                Row[6] = 1;
                Concepto.Rows.Add(Row);
            }
            // Pads with blank rows up to index 10, so the table holds at least 11 rows. With 3
            // items it adds 8 rows, numbered 3 to 10. With 11 or more items it adds none.
            for (z = Comprobante.Conceptos.Length; z <= 10; z++)
            {
                Row = Concepto.NewRow();
                Row[0] = 0;
                Row[1] = 0;
                Row[2] = "";
                Row[3] = "";
                Row[4] = "";
                Row[5] = 0;
                Row[6] = 1;
                Concepto.Rows.Add(Row);
            }
            ds.Tables.Add(Concepto);

            // Totals of transferred and withheld taxes. Both go into decimal columns.
            Impuestos.Columns.Add(new DataColumn("totalImpuestosTrasladados", typeof(decimal)));
            Impuestos.Columns.Add(new DataColumn("totalImpuestosRetenidos", typeof(decimal)));
            Impuestos.Columns.Add(new DataColumn("Impuestos_Id", typeof(int)));
            Impuestos.Columns.Add(new DataColumn("Comprobante_id", typeof(int)));
            Row = Impuestos.NewRow();
            Row[0] = Comprobante.Impuestos.totalImpuestosTrasladados;
            Row[1] = Comprobante.Impuestos.totalImpuestosRetenidos;
            Row[2] = 1;
            Row[3] = 1;
            Impuestos.Rows.Add(Row);
            ds.Tables.Add(Impuestos);

            // Traslados always gets its one parent row, even when the comprobante has no
            // transfers.
            Traslados.Columns.Add(new DataColumn("Impuestos_Id", typeof(int)));
            Traslados.Columns.Add(new DataColumn("Traslados_id", typeof(int)));
            Row = Traslados.NewRow();
            Row[0] = 1;
            Row[1] = 1;
            Traslados.Rows.Add(Row);
            ds.Tables.Add(Traslados);

            Traslado.Columns.Add(new DataColumn("importe", typeof(decimal)));
            Traslado.Columns.Add(new DataColumn("tasa", typeof(string)));
            Traslado.Columns.Add(new DataColumn("impuesto", typeof(string)));
            Traslado.Columns.Add(new DataColumn("Traslados_id", typeof(int)));
            // When Traslados is null the Traslado table is still added, with its columns but no
            // rows.
            if (Comprobante.Impuestos.Traslados != null)
            {
                for (z = 0; z <= Comprobante.Impuestos.Traslados.Length - 1; z++)
                {
                    Row = Traslado.NewRow();
                    Row[0] = Comprobante.Impuestos.Traslados[z].importe;
                    Row[1] = Comprobante.Impuestos.Traslados[z].tasa;
                    // The tax kind is an enum stored under its member name, and the rate is stored
                    // as text.
                    Row[2] = Comprobante.Impuestos.Traslados[z].impuesto.ToString();
                    Row[3] = 1;
                    Traslado.Rows.Add(Row);
                }
            }
            ds.Tables.Add(Traslado);

            // Retenciones always gets its one parent row, just as Traslados does.
            Retenciones.Columns.Add(new DataColumn("Impuestos_Id", typeof(int)));
            Retenciones.Columns.Add(new DataColumn("Retenciones_id", typeof(int)));
            Row = Retenciones.NewRow();
            Row[0] = 1;
            Row[1] = 1;
            Retenciones.Rows.Add(Row);
            ds.Tables.Add(Retenciones);

            Retencion.Columns.Add(new DataColumn("importe", typeof(decimal)));
            Retencion.Columns.Add(new DataColumn("impuesto", typeof(string)));
            Retencion.Columns.Add(new DataColumn("Retenciones_id", typeof(int)));
            // When Retenciones is null the Retencion table is added with no rows.
            if (Comprobante.Impuestos.Retenciones != null)
            {
                for (z = 0; z <= Comprobante.Impuestos.Retenciones.Length - 1; z++)
                {
                    Row = Retencion.NewRow();
                    Row[0] = Comprobante.Impuestos.Retenciones[z].importe;
                    Row[1] = Comprobante.Impuestos.Retenciones[z].impuesto.ToString();
                    Row[2] = 1;
                    Retencion.Rows.Add(Row);
                }
            }
            ds.Tables.Add(Retencion);

            // The DataSet now holds all 19 tables, in the order they were added.
            return ds;
        }
    }
}
