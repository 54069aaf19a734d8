/*
 * Turns an electronic tax receipt (Comprobante) into an in-memory DataSet of linked tables for
 * report printing. It first copies the receipt's first addenda element into a typed addenda
 * object, round-tripping it through an XML file on disk. Which addenda type is read depends on the
 * BuzonFiscal flag, and that same flag later picks where the extra fields come from. Each table
 * gets its columns, then its rows, and is then added to the DataSet. Parent and child tables are
 * linked only through id columns that are always set to 1.
 */
using System;
using Vellaro_Comprobante_Fiscal_Digital;
using System.Xml.Serialization;
using System.Data;
using System.IO;
using System.Drawing.Imaging;


using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

using ThoughtWorks.QRCode.Codec;
using System.Security.Cryptography;
using LanbeTro;

namespace x
{
    partial class ClasseVellaro
    {
        /// <summary>
        /// Builds and returns a new DataSet for one receipt. Comprobante must have at least one
        /// addenda element, plus an Emisor, a Receptor, their addresses, Conceptos and Impuestos,
        /// because all of these are read without null checks. When BuzonFiscal is true, CargarPSCFD
        /// is also called to get the provider's seal.
        /// </summary>
        protected DataSet CreateDataSource(Comprobante Comprobante, bool BuzonFiscal)
        {   
            //Variables
            AddendaFEC AddendaFEC = new AddendaFEC();
            // Both addenda holders start as empty objects, and only the one matching BuzonFiscal
            // is replaced by deserialised data. The other one is never read.
            AddendaBuzonFiscalType AddendaBuzonFiscal = new AddendaBuzonFiscalType();
            // This stays a default object unless BuzonFiscal is true, and it is only read under
            // that same flag.
            PrestadoresDeServiciosDeCFD PSCFD = new PrestadoresDeServiciosDeCFD();
            int i = 0;

            // The serializer is built for the runtime type of the first addenda element, whatever
            // that type is. Writing with it and then reading with a typed serializer is how the
            // untyped element becomes an AddendaBuzonFiscalType or an AddendaFEC.
            XmlSerializer s = new XmlSerializer(Comprobante.Addenda.Any[0].GetType());
            // StreamWriter on a path replaces any file already there. The file is fully written
            // and closed by the using block before it is opened again for reading.
            StreamWriter escritor = new StreamWriter("C:\\temp\\complementoAddenda2.xml");
            using (escritor)
                s.Serialize(escritor, Comprobante.Addenda.Any[0]);
            // This one stream feeds whichever branch runs below. It is closed right after
            // deserialising, an error included, so the file is not held open while the tables are
            // built.
            System.IO.FileStream leer = new System.IO.FileStream(@"C:\temp\complementoAddenda2.xml", System.IO.FileMode.Open);
            // The body of this using is the whole if/else below, so the stream is disposed once
            // whichever branch runs has finished deserialising.
            using (leer)
            if (BuzonFiscal)
            {
                // The variable s is reused with the target type. The XML must fit that type's root
                // element, or Deserialize throws.
                s = new XmlSerializer(typeof(AddendaBuzonFiscalType));
                AddendaBuzonFiscal = (AddendaBuzonFiscalType)s.Deserialize(leer);
                // The provider data is loaded only on the BuzonFiscal path. InfoCFD's first column
                // depends on it.
                PSCFD = CargarPSCFD(Comprobante);
            }
            else
            {
                s = new XmlSerializer(typeof(AddendaFEC));
                AddendaFEC = (AddendaFEC)s.Deserialize(leer);
            }
            // The stream is already disposed by this point, so clearing the reference does not
            // close anything.
            leer = null;
            //Se define las tablas que habran en el dataset para mostrar en un crystal report
            DataTable TablaInfoCFD = new DataTable("InfoCFD");
            DataTable TablaInfoEspecial = new DataTable("InfoEspecial");
            DataTable TablaComprobante = new DataTable("Comprobante");
            DataTable TablaEmisor = new DataTable("Emisor");
            DataTable TablaDomicilioFiscal = new DataTable("DomicilioFiscal");
            DataTable TablaExpedidoEn = new DataTable("ExpedidoEn");
            DataTable TablaReceptor = new DataTable("Receptor");
            DataTable TablaDomicilio = new DataTable("Domicilio");
            DataTable TablaConceptos = new DataTable("Conceptos");
            DataTable TablaConcepto = new DataTable("Concepto");
            DataTable TablaImpuestos = new DataTable("Impuestos");
            DataTable TablaTraslados = new DataTable("Traslados");
            DataTable TablaTraslado = new DataTable("Traslado");
            DataTable TablaRetenciones = new DataTable("Retenciones");
            DataTable TablaRetencion = new DataTable("Retencion");
            DataTable TablaAddenda = new DataTable("Addenda");
            DataTable TablaAddendaBuzonFiscal = new DataTable("AddendaBuzonFiscal");
            DataTable TablaCFD = new DataTable("CFD");

            DataRow dr = null;
            // The DataSet name and the table and column names added below make up the shape a
            // report reads. Renaming any of them changes that shape.
            DataSet ds = new DataSet("ResponseGeneraCFD");

            //Informacion especial del cfd
            TablaInfoCFD.Columns.Add(new DataColumn("selloPACFD", typeof(string)));
            // Values below are written by column position (dr[0], dr[1], ...), so the order of
            // these Add calls must stay in step with the assignments.
            TablaInfoCFD.Columns.Add(new DataColumn("noCertificado", typeof(string)));
            TablaInfoCFD.Columns.Add(new DataColumn("anoAprobacion", typeof(int)));
            TablaInfoCFD.Columns.Add(new DataColumn("noaprobación", typeof(long)));
            TablaInfoCFD.Columns.Add(new DataColumn("sello", typeof(string)));
            TablaInfoCFD.Columns.Add(new DataColumn("Fecha", typeof(string)));
            TablaInfoCFD.Columns.Add(new DataColumn("Folio", typeof(string)));
            TablaInfoCFD.Columns.Add(new DataColumn("serie", typeof(string)));
            TablaInfoCFD.Columns.Add(new DataColumn("InfoCFD_id", typeof(int)));
            dr = TablaInfoCFD.NewRow();
            // This if has no braces, so it covers only dr[0]. Without BuzonFiscal, selloPACFD
            // stays DBNull, and the lines after it always run.
            if (BuzonFiscal)
            dr[0] = PSCFD.selloDelPSGECFD;
            dr[1] = Comprobante.noCertificado;
            dr[2] = Comprobante.anoAprobacion;
            dr[3] = Comprobante.noAprobacion;
            dr[4] = Comprobante.sello;
            // The date part follows the current culture's short date format, and the time is built
            // by hand as a 24-hour HH:mm:ss with zero padding. For example, 9:05:07 becomes
            // "09:05:07".
            dr[5] = Comprobante.fecha.ToShortDateString() + " " + Comprobante.fecha.Hour.ToString().PadLeft(2, '0') + ":" + Comprobante.fecha.Minute.ToString().PadLeft(2, '0') + ":" + Comprobante.fecha.Second.ToString().PadLeft(2, '0');
            dr[6] = Comprobante.folio;
            dr[7] = Comprobante.serie;
            // InfoCFD_id is fixed at 1, which matches the single row. InfoEspecial rows point back
            // to it through the same value.
            dr[8] = 1;
            TablaInfoCFD.Rows.Add(dr);
            ds.Tables.Add(TablaInfoCFD);

            //Informacion de la cadena Original            
            TablaInfoEspecial.Columns.Add(new DataColumn("valor", typeof(string)));
            TablaInfoEspecial.Columns.Add(new DataColumn("atributo", typeof(string)));
            TablaInfoEspecial.Columns.Add(new DataColumn("InfoCFD_id", typeof(int)));
            dr = TablaInfoEspecial.NewRow();
            string CadenaOriginal = "";
            // The original string is filled in through the ref parameter, starting from an empty
            // string. It is stored as the value of a row whose atributo is CADENAORIGINAL.
            CargarCadenaOriginalVellaro(Comprobante, ref CadenaOriginal);
            //Se crea la cadena original bajo la norma de VELLARO
            dr[0] = CadenaOriginal;
            dr[1] = "CADENAORIGINAL";
            dr[2] = 1;
            TablaInfoEspecial.Rows.Add(dr);

            // A second key/value row holding the fixed print legend is added only for BuzonFiscal.
            // Otherwise InfoEspecial has just the one row.
            if (BuzonFiscal)
            {                
                dr = TablaInfoEspecial.NewRow();
                dr[0] = "Este documento es una impresión de un Comprobante Fiscal Digital, con Año y Número de Autorización de uso de Folios del contribuyente: 2010-86895 y ha sido generado mediante el servicio de Facturación Electrónica BUZON FISCAL, autorizado por el SAT mediante Oficio Número 74587, publicado en el sitio web del SAT el 2007-07-13T14:00:00.";
                dr[1] = "leyendaImpresion";
                dr[2] = 1;
                TablaInfoEspecial.Rows.Add(dr);                
            }
            ds.Tables.Add(TablaInfoEspecial);

            //Comprobante
            TablaComprobante.Columns.Add(new DataColumn("tipoDeComprobante", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("metodoDePago", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("total", typeof(decimal)));
            TablaComprobante.Columns.Add(new DataColumn("subTotal", typeof(decimal)));
            TablaComprobante.Columns.Add(new DataColumn("condicionesDePago", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("certificado", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("noCertificado", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("formaDePago", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("anoAprobacion", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("noAprobacion", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("sello", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("fecha", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("folio", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("serie", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("version", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("FechaVencimiento", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("RefID", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("NumerosFolio", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("InformacionAdicional", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("TotalIEPS", typeof(decimal)));
            TablaComprobante.Columns.Add(new DataColumn("NumCtaPago", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("Moneda", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("CantidadConLetra", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("RegimenesFiscales", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("LugarExpedicion", typeof(string)));
            TablaComprobante.Columns.Add(new DataColumn("Comprobante_Id", typeof(int)));            

            // The Comprobante table gets exactly one row, with Comprobante_Id 1. Emisor, Receptor,
            // Conceptos and Impuestos all refer to that id.
            dr = TablaComprobante.NewRow();
            // tipoDeComprobante is stored as text through ToString.
            dr[0] = Comprobante.tipoDeComprobante.ToString();
            dr[1] = Comprobante.metodoDePago;
            dr[2] = Comprobante.total;
            dr[3] = Comprobante.subTotal;
            dr[4] = Comprobante.condicionesDePago;
            dr[5] = Comprobante.certificado;
            dr[6] = Comprobante.noCertificado;
            dr[7] = Comprobante.formaDePago;
            dr[8] = Comprobante.anoAprobacion;
            dr[9] = Comprobante.noAprobacion;
            dr[10] = Comprobante.sello;
            dr[11] = Comprobante.fecha.ToShortDateString() + " " + Comprobante.fecha.Hour.ToString().PadLeft(2, '0') + ":" + Comprobante.fecha.Minute.ToString().PadLeft(2, '0') + ":" + Comprobante.fecha.Second.ToString().PadLeft(2, '0');
            dr[12] = Comprobante.folio;
            dr[13] = Comprobante.serie;
            dr[14] = Comprobante.version;

            // On the BuzonFiscal path, FechaVencimiento, RefID, NumerosFolio and
            // InformacionAdicional come from the addenda's Extra key/value list, not from typed
            // fields.
            if (BuzonFiscal)
            {

                for (i = 0; i < AddendaBuzonFiscal.Extra.Length; i++)
                {
                    // Keys are trimmed and upper-cased before matching, so " refId " matches
                    // REFID. Unknown keys are ignored. If a key appears twice, the later value
                    // wins. A key that never appears leaves its column DBNull.
                    switch (AddendaBuzonFiscal.Extra[i].atributo.Trim().ToUpper())
                    {
                        case "FECHAVENCIMIENTO":
                            dr[15] = AddendaBuzonFiscal.Extra[i].valor;
                            break;
                        case "REFID":
                            dr[16] = AddendaBuzonFiscal.Extra[i].valor;
                            break;
                        case "NUMEROSDEFOLIO":
                            dr[17] = AddendaBuzonFiscal.Extra[i].valor;
                            break;
                        case "INFORMACIONADICIONAL":
                            dr[18] = AddendaBuzonFiscal.Extra[i].valor;
                            break;                        
                    }
                }
            }
            else
            {
                // The FEC path reads typed fields directly, and only this path fills TotalIEPS.
                // The due date keeps only its culture-dependent short date, without the time.
                dr[15] = AddendaFEC.CFD_FEC.FechaVencimiento.ToShortDateString();
                dr[16] = AddendaFEC.CFD_FEC.RefID;
                dr[17] = AddendaFEC.CFD_FEC.NumerosDeFolio;
                dr[18] = AddendaFEC.CFD_FEC.InformacionAdicional;
                dr[19] = AddendaFEC.CFD_FEC.TotalIEPS;
            }
            // A missing NumCtaPago becomes an empty string, and a present one is trimmed. Moneda
            // is trimmed without a null check.
            if (Comprobante.NumCtaPago != null)
            {
                dr[20] = Comprobante.NumCtaPago.Trim();
            }
            else
            {
                dr[20] = "";
            }
            dr[21] = Comprobante.Moneda.Trim();
            // The amount in words comes from whichever addenda type was deserialised.
            if (BuzonFiscal)
                dr[22] = AddendaBuzonFiscal.CFD.totalConLetra;
            else
                dr[22] = AddendaFEC.CFD_FEC.totalConLetra;
            // The tax regimes are joined into one comma-separated string. A comma goes in before
            // every entry except the first, so regimes A and B give "A,B", and an empty list
            // leaves "".
            dr[23] = "";
            foreach (ComprobanteEmisorRegimenFiscal regimen in Comprobante.Emisor.RegimenFiscal)
            {
                if (dr[23] != "") dr[23] += ",";

                dr[23] += regimen.Regimen;
            }
            dr[24] = Comprobante.LugarExpedicion;
            // The fixed id 1 ties this row to the Emisor, Receptor, Conceptos and Impuestos rows.
            dr[25] = 1;

            TablaComprobante.Rows.Add(dr);
            ds.Tables.Add(TablaComprobante);

            /*Emisor*/
            TablaEmisor.Columns.Add(new DataColumn("nombre", typeof(string)));
            TablaEmisor.Columns.Add(new DataColumn("rfc", typeof(string)));
            TablaEmisor.Columns.Add(new DataColumn("ClavePemex", typeof(string)));
            TablaEmisor.Columns.Add(new DataColumn("NumEs", typeof(string)));
            TablaEmisor.Columns.Add(new DataColumn("Telefono", typeof(string)));
            TablaEmisor.Columns.Add(new DataColumn("Fax", typeof(string)));
            TablaEmisor.Columns.Add(new DataColumn("Emisor_Id", typeof(int)));
            TablaEmisor.Columns.Add(new DataColumn("Comprobante_Id", typeof(int)));

            dr = TablaEmisor.NewRow();
            dr[0] = Comprobante.Emisor.nombre;
            dr[1] = Comprobante.Emisor.rfc;

            // ClavePemex and NumEs use the same Extra key matching as above: trimmed, upper-cased,
            // last one wins, unmatched keys left DBNull. Phone and fax come from the addenda's own
            // Emisor section.
            if (BuzonFiscal)
            {
                for (i = 0; i < AddendaBuzonFiscal.Extra.Length; i++)
                {
                    switch (AddendaBuzonFiscal.Extra[i].atributo.Trim().ToUpper())
                    {
                        case "CLAVEPEMEX":
                            dr[2] = AddendaBuzonFiscal.Extra[i].valor;
                            break;
                        case "NUMES":
                            dr[3] = AddendaBuzonFiscal.Extra[i].valor;
                            break;
                    }
                }
                dr[4] = AddendaBuzonFiscal.Emisor.telefono;
                dr[5] = AddendaBuzonFiscal.Emisor.fax;
            }
            else
            {
                // The FEC addenda keeps these four values as typed fields, split between its
                // CFD_FEC and Emisor_FEC parts.
                dr[2] = AddendaFEC.CFD_FEC.ClavePemex;
                dr[3] = AddendaFEC.CFD_FEC.NumEs;
                dr[4] = AddendaFEC.Emisor_FEC.Telefono;
                dr[5] = AddendaFEC.Emisor_FEC.Fax;
            }
           
      
            // Emisor_Id 1 links this row to the DomicilioFiscal and ExpedidoEn rows, and
            // Comprobante_Id 1 links it to the receipt row.
            dr[6] = 1;
            dr[7] = 1;
            TablaEmisor.Rows.Add(dr);
            ds.Tables.Add(TablaEmisor);

            //Domicilio fiscal
            TablaDomicilioFiscal.Columns.Add(new DataColumn("codigoPostal", typeof(string)));
            TablaDomicilioFiscal.Columns.Add(new DataColumn("pais", typeof(string)));
            TablaDomicilioFiscal.Columns.Add(new DataColumn("estado", typeof(string)));
            TablaDomicilioFiscal.Columns.Add(new DataColumn("municipio", typeof(string)));
            TablaDomicilioFiscal.Columns.Add(new DataColumn("colonia", typeof(string)));
            TablaDomicilioFiscal.Columns.Add(new DataColumn("calle", typeof(string)));
            TablaDomicilioFiscal.Columns.Add(new DataColumn("Emisor_Id", typeof(int)));
            dr = TablaDomicilioFiscal.NewRow();
            dr[0] = Comprobante.Emisor.DomicilioFiscal.codigoPostal;
            dr[1] = Comprobante.Emisor.DomicilioFiscal.pais;
            dr[2] = Comprobante.Emisor.DomicilioFiscal.estado;
            dr[3] = Comprobante.Emisor.DomicilioFiscal.municipio;
            dr[4] = Comprobante.Emisor.DomicilioFiscal.colonia;
            dr[5] = Comprobante.Emisor.DomicilioFiscal.calle;
            // Emisor_Id 1 is what connects this address to the single Emisor row.
            dr[6] = 1;
            TablaDomicilioFiscal.Rows.Add(dr);
            ds.Tables.Add(TablaDomicilioFiscal);

            //Expedido en
            TablaExpedidoEn.Columns.Add(new DataColumn("codigoPostal", typeof(string)));
            TablaExpedidoEn.Columns.Add(new DataColumn("pais", typeof(string)));
            TablaExpedidoEn.Columns.Add(new DataColumn("estado", typeof(string)));
            TablaExpedidoEn.Columns.Add(new DataColumn("municipio", typeof(string)));
            TablaExpedidoEn.Columns.Add(new DataColumn("colonia", typeof(string)));
            TablaExpedidoEn.Columns.Add(new DataColumn("calle", typeof(string)));
            TablaExpedidoEn.Columns.Add(new DataColumn("Emisor_Id", typeof(int)));
            dr = TablaExpedidoEn.NewRow();
            dr[0] = Comprobante.Emisor.ExpedidoEn.codigoPostal;
            dr[1] = Comprobante.Emisor.ExpedidoEn.pais;
            dr[2] = Comprobante.Emisor.ExpedidoEn.estado;
            dr[3] = Comprobante.Emisor.ExpedidoEn.municipio;
            dr[4] = Comprobante.Emisor.ExpedidoEn.colonia;
            dr[5] = Comprobante.Emisor.ExpedidoEn.calle;
            // The issuing location uses the same column layout as the fiscal address and the same
            // fixed Emisor_Id.
            dr[6] = 1;
            TablaExpedidoEn.Rows.Add(dr);
            ds.Tables.Add(TablaExpedidoEn);

            /*Receptor*/
            TablaReceptor.Columns.Add(new DataColumn("nombre", typeof(string)));
            TablaReceptor.Columns.Add(new DataColumn("rfc", typeof(string)));
            TablaReceptor.Columns.Add(new DataColumn("Telefono", typeof(string)));
            TablaReceptor.Columns.Add(new DataColumn("Fax", typeof(string)));
            TablaReceptor.Columns.Add(new DataColumn("Receptor_Id", typeof(int)));
            TablaReceptor.Columns.Add(new DataColumn("Comprobante_Id", typeof(int)));

            // The name and RFC come from the receipt, while phone and fax come from whichever
            // addenda was read.
            dr = TablaReceptor.NewRow();
            dr[0] = Comprobante.Receptor.nombre;
            dr[1] = Comprobante.Receptor.rfc;

            if (BuzonFiscal)
            {
                dr[2] = AddendaBuzonFiscal.Receptor.telefono;
                dr[3] = AddendaBuzonFiscal.Receptor.fax;
            }
            else
            {
                dr[2] = AddendaFEC.Receptor_FEC.Telefono;
                dr[3] = AddendaFEC.Receptor_FEC.Fax;
            }
            // Receptor_Id 1 is referenced by the Domicilio row, and Comprobante_Id 1 points to the
            // receipt.
            dr[4] = 1;
            dr[5] = 1;
            TablaReceptor.Rows.Add(dr);
            ds.Tables.Add(TablaReceptor);

            /*Domicilio*/
            TablaDomicilio.Columns.Add(new DataColumn("codigoPostal", typeof(string)));
            TablaDomicilio.Columns.Add(new DataColumn("pais", typeof(string)));
            TablaDomicilio.Columns.Add(new DataColumn("estado", typeof(string)));
            TablaDomicilio.Columns.Add(new DataColumn("municipio", typeof(string)));
            TablaDomicilio.Columns.Add(new DataColumn("colonia", typeof(string)));
            TablaDomicilio.Columns.Add(new DataColumn("noExterior", typeof(string)));
            TablaDomicilio.Columns.Add(new DataColumn("calle", typeof(string)));
            TablaDomicilio.Columns.Add(new DataColumn("Receptor_Id", typeof(int)));
            dr = TablaDomicilio.NewRow();
            dr[0] = Comprobante.Receptor.Domicilio.codigoPostal;
            dr[1] = Comprobante.Receptor.Domicilio.pais;
            dr[2] = Comprobante.Receptor.Domicilio.estado;
            dr[3] = Comprobante.Receptor.Domicilio.municipio;
            dr[4] = Comprobante.Receptor.Domicilio.colonia;
            // A null noExterior is stored as an empty string, so this column is never DBNull.
            if (Comprobante.Receptor.Domicilio.noExterior == null)
                dr[5] = "";
            else
                dr[5] = Comprobante.Receptor.Domicilio.noExterior;

            dr[6] = Comprobante.Receptor.Domicilio.calle;
            dr[7] = 1;
            TablaDomicilio.Rows.Add(dr);
            ds.Tables.Add(TablaDomicilio);
            /*Conceptos*/
            TablaConceptos.Columns.Add(new DataColumn("Conceptos_Id", typeof(int)));
            TablaConceptos.Columns.Add(new DataColumn("Comprobante_id", typeof(int)));
            // This single link row connects Comprobante_id 1 to Conceptos_Id 1, which every
            // Concepto line refers to.
            dr = TablaConceptos.NewRow();
            dr[0] = 1;
            dr[1] = 1;
            TablaConceptos.Rows.Add(dr);
            ds.Tables.Add(TablaConceptos);
            /*Concepto*/
            TablaConcepto.Columns.Add(new DataColumn("importe", typeof(string)));
            TablaConcepto.Columns.Add(new DataColumn("valorUnitario", typeof(string)));
            TablaConcepto.Columns.Add(new DataColumn("descripcion", typeof(string)));
            TablaConcepto.Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            TablaConcepto.Columns.Add(new DataColumn("unidad", typeof(string)));
            TablaConcepto.Columns.Add(new DataColumn("cantidad", typeof(string)));
            TablaConcepto.Columns.Add(new DataColumn("Conceptos_id", typeof(int)));
            // Every concept row is stored as text, because the columns are typed string. Numeric
            // amounts and quantities are converted when they are assigned.
            for (i = 0; i < Comprobante.Conceptos.Length; i++)
            {
                dr = TablaConcepto.NewRow();
                dr[0] = Comprobante.Conceptos[i].importe;
                dr[1] = Comprobante.Conceptos[i].valorUnitario;
                dr[2] = Comprobante.Conceptos[i].descripcion;
                dr[3] = Comprobante.Conceptos[i].noIdentificacion;
                dr[4] = Comprobante.Conceptos[i].unidad;
                dr[5] = Comprobante.Conceptos[i].cantidad;
                dr[6] = 1;
                TablaConcepto.Rows.Add(dr);
            }

            // Blank rows pad the table. The loop runs from the real count up to 10 inclusive, so 3
            // concepts get 8 blanks for 11 rows in total. With 11 or more concepts, nothing is
            // added.
            for (i = Comprobante.Conceptos.Length; i <= 10; i++)
            {               
                dr = TablaConcepto.NewRow();
                dr[0] = "";
                dr[1] = "";
                dr[2] = "";
                dr[3] = "";
                dr[4] = "";
                dr[5] = "";
                dr[6] = 1;
                TablaConcepto.Rows.Add(dr);
            }


            ds.Tables.Add(TablaConcepto);

            /*Impuestos*/
            TablaImpuestos.Columns.Add(new DataColumn("totalImpuestosTrasladados", typeof(decimal)));
            TablaImpuestos.Columns.Add(new DataColumn("totalImpuestosRetenidos", typeof(decimal)));
            TablaImpuestos.Columns.Add(new DataColumn("Impuestos_Id", typeof(int)));
            TablaImpuestos.Columns.Add(new DataColumn("Comprobante_id", typeof(int)));
            dr = TablaImpuestos.NewRow();
            // Both totals come straight from the receipt's Impuestos node, which must not be null.
            dr[0] = Comprobante.Impuestos.totalImpuestosTrasladados;
            dr[1] = Comprobante.Impuestos.totalImpuestosRetenidos;
            dr[2] = 1;
            dr[3] = 1;
            TablaImpuestos.Rows.Add(dr);
            ds.Tables.Add(TablaImpuestos);

            /*Traslados*/
            TablaTraslados.Columns.Add(new DataColumn("Impuestos_Id", typeof(int)));
            TablaTraslados.Columns.Add(new DataColumn("Traslados_id", typeof(int)));
            dr = TablaTraslados.NewRow();
            dr[0] = 1;
            dr[1] = 1;
            TablaTraslados.Rows.Add(dr);
            ds.Tables.Add(TablaTraslados);

            /*Traslado*/
            TablaTraslado.Columns.Add(new DataColumn("importe", typeof(decimal)));
            TablaTraslado.Columns.Add(new DataColumn("tasa", typeof(string)));
            TablaTraslado.Columns.Add(new DataColumn("impuesto", typeof(string)));
            TablaTraslado.Columns.Add(new DataColumn("Traslados_id", typeof(int)));
            // A null Traslados array leaves the Traslado table with columns but no rows. The table
            // is still added, so the DataSet always has the same set of tables.
            if (Comprobante.Impuestos.Traslados != null)
            {
                for (i = 0; i < Comprobante.Impuestos.Traslados.Length; i++)
                {
                    dr = TablaTraslado.NewRow();
                    dr[0] = Comprobante.Impuestos.Traslados[i].importe;
                    dr[1] = Comprobante.Impuestos.Traslados[i].tasa;
                    // The tax kind is stored through ToString, while importe keeps its decimal
                    // type.
                    dr[2] = Comprobante.Impuestos.Traslados[i].impuesto.ToString();
                    dr[3] = 1;
                    TablaTraslado.Rows.Add(dr);
                }
            }
            ds.Tables.Add(TablaTraslado);

            /*Retenciones*/
            TablaRetenciones.Columns.Add(new DataColumn("Impuestos_Id", typeof(int)));
            TablaRetenciones.Columns.Add(new DataColumn("Retenciones_id", typeof(int)));
            // This link row is always created, the same way as the Traslados link row.
            dr = TablaRetenciones.NewRow();
            dr[0] = 1;
            dr[1] = 1;
            TablaRetenciones.Rows.Add(dr);
            ds.Tables.Add(TablaRetenciones);

            /*Retencion*/
            TablaRetencion.Columns.Add(new DataColumn("importe", typeof(decimal)));
            TablaRetencion.Columns.Add(new DataColumn("impuesto", typeof(string)));
            TablaRetencion.Columns.Add(new DataColumn("Retenciones_id", typeof(int)));
            // A null Retenciones array leaves Retencion empty but present, in the same way as
            // Traslado.
            if (Comprobante.Impuestos.Retenciones != null)
            {
                for (i = 0; i < Comprobante.Impuestos.Retenciones.Length; i++)
                {
                    dr = TablaRetencion.NewRow();
                    dr[0] = Comprobante.Impuestos.Retenciones[i].importe;
                    dr[1] = Comprobante.Impuestos.Retenciones[i].impuesto.ToString();
                    dr[2] = 1;
                    TablaRetencion.Rows.Add(dr);
                }
            }
            ds.Tables.Add(TablaRetencion);

         

            // The returned DataSet holds fifteen tables, and every foreign-key column in it holds
            // 1.
            return ds;
        }
    }
}
