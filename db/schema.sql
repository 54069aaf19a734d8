-- LanbeTro database: the tables behind the FE_ stored procedures (MariaDB).
-- Load into a fresh database: mariadb DBNAME < db/schema.sql && mariadb DBNAME < db/procedures.sql
-- Flags and counters are INT (not TINYINT(1)): the code parses them with int.Parse.
-- Passwords of a series (PassKEY, Clave) are stored as the hex text that Configuracion.ConvertToSTR reads back.

-- Settings read by CargarConfiguracion and written by GuardarConfiguraciones.
CREATE TABLE Configuracion (
    Variable VARCHAR(60) NOT NULL PRIMARY KEY,
    Valor VARCHAR(1000) NOT NULL DEFAULT ''
);

-- Version of the service that last started on this database.
CREATE TABLE VersionFE (
    Id INT NOT NULL PRIMARY KEY,
    Version VARCHAR(30) NOT NULL,
    FechaActualizacion DATETIME NOT NULL
);

-- The issuer (the station); the first row is used.
CREATE TABLE Emisor (
    NumEmisor INT NOT NULL PRIMARY KEY,
    RazonSocial VARCHAR(200) NOT NULL,
    Direccion VARCHAR(200) NOT NULL DEFAULT '',
    Colonia VARCHAR(100) NOT NULL DEFAULT '',
    Ciudad VARCHAR(100) NOT NULL DEFAULT '',
    Municipio VARCHAR(100) NOT NULL DEFAULT '',
    Estado VARCHAR(100) NOT NULL DEFAULT '',
    Pais VARCHAR(50) NOT NULL DEFAULT 'MEXICO',
    CodigoPostal VARCHAR(10) NOT NULL DEFAULT '',
    RFC VARCHAR(20) NOT NULL,
    Telefono VARCHAR(30) NOT NULL DEFAULT '',
    Fax VARCHAR(30) NOT NULL DEFAULT '',
    ClavePemex VARCHAR(30) NOT NULL DEFAULT '',
    NumEs VARCHAR(30) NOT NULL DEFAULT '',
    Alias VARCHAR(100) NOT NULL DEFAULT '',
    PaginaWEB VARCHAR(200) NOT NULL DEFAULT ''
);

-- Customers.
CREATE TABLE Empresas (
    NumEmpresa INT NOT NULL PRIMARY KEY,
    RazonSocial VARCHAR(200) NOT NULL,
    Siglas VARCHAR(50) NOT NULL DEFAULT '',
    Direccion VARCHAR(200) NOT NULL DEFAULT '',
    Colonia VARCHAR(100) NOT NULL DEFAULT '',
    Ciudad VARCHAR(100) NOT NULL DEFAULT '',
    Estado VARCHAR(100) NOT NULL DEFAULT '',
    Pais VARCHAR(50) NOT NULL DEFAULT 'MEXICO',
    CodigoPostal VARCHAR(10) NOT NULL DEFAULT '',
    RFC VARCHAR(20) NOT NULL,
    Telefono VARCHAR(30) NOT NULL DEFAULT '',
    Fax VARCHAR(30) NOT NULL DEFAULT '',
    Email VARCHAR(500) NOT NULL DEFAULT ''
);

-- Sales series (NumSerie of invoices and credit notes) and the electronic series each one takes
-- its folios from: SerieE for invoices, SerieENC for credit notes (blank: SerieE).
CREATE TABLE Series (
    NumSerie INT NOT NULL PRIMARY KEY,
    Serie VARCHAR(10) NOT NULL DEFAULT '',
    SerieE VARCHAR(25) NOT NULL DEFAULT '',
    SerieENC VARCHAR(25) NOT NULL DEFAULT ''
);

-- Electronic series: one row per approved folio range of a SerieE.
CREATE TABLE SeriesElectronicas (
    NumSerieE INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SerieE VARCHAR(25) NOT NULL DEFAULT '',
    FolioInicial INT NOT NULL,
    FolioFinal INT NOT NULL,
    anoAprobacion INT NOT NULL DEFAULT 0,
    noAprobacion INT NOT NULL DEFAULT 0,
    RutaCertificado VARCHAR(500) NOT NULL DEFAULT '',
    RutaKEY VARCHAR(500) NOT NULL DEFAULT '',
    PassKEY VARCHAR(500) NOT NULL DEFAULT '',
    RutaRPT VARCHAR(500) NOT NULL DEFAULT '',
    VersionCFD INT NOT NULL DEFAULT 0,
    AprobacionVELLARO VARCHAR(100) NOT NULL DEFAULT '',
    ExpedidoCalle VARCHAR(200) NOT NULL DEFAULT '',
    ExpedidoColonia VARCHAR(100) NOT NULL DEFAULT '',
    ExpedidoCiudad VARCHAR(100) NOT NULL DEFAULT '',
    ExpedidoMunicipio VARCHAR(100) NOT NULL DEFAULT '',
    ExpedidoEstado VARCHAR(100) NOT NULL DEFAULT '',
    ExpedidoCodigoPostal VARCHAR(10) NOT NULL DEFAULT '',
    ProveedorCFDi VARCHAR(50) NOT NULL DEFAULT '',
    urlWS VARCHAR(500) NOT NULL DEFAULT '',
    Usuario VARCHAR(100) NOT NULL DEFAULT '',
    Clave VARCHAR(500) NOT NULL DEFAULT '',
    Contrato VARCHAR(100) NOT NULL DEFAULT ''
);

-- Invoices (TipoComprobante I, and T for a traslado). IVA is the rate (16), TotalIVA its amount.
CREATE TABLE Facturas (
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    NumEmpresa INT NOT NULL,
    RefID VARCHAR(50) NOT NULL DEFAULT '',
    Fecha_Emision DATETIME NOT NULL,
    FechaVencimiento DATETIME NULL,
    Concepto VARCHAR(200) NOT NULL DEFAULT '',
    NumUsuario INT NOT NULL DEFAULT 0,
    Cancelada INT NOT NULL DEFAULT 0,
    TipoFactura INT NOT NULL DEFAULT 1,
    metodoDePago VARCHAR(100) NOT NULL DEFAULT 'EFECTIVO',
    NumCtaPago VARCHAR(50) NOT NULL DEFAULT '',
    Moneda VARCHAR(30) NOT NULL DEFAULT '',
    SubTotal DECIMAL(18,4) NOT NULL DEFAULT 0,
    IVA DECIMAL(18,4) NOT NULL DEFAULT 0,
    TotalIVA DECIMAL(18,4) NOT NULL DEFAULT 0,
    TotalIEPS DECIMAL(18,4) NOT NULL DEFAULT 0,
    Total DECIMAL(18,4) NOT NULL DEFAULT 0,
    MontoPagado DECIMAL(18,4) NOT NULL DEFAULT 0,
    InfoAdicional VARCHAR(1000) NOT NULL DEFAULT '',
    PRIMARY KEY (NumFactura, NumSerie)
);

-- Invoice lines. Cantidad and PrecioUnitario both NULL: one unit priced at Importe.
CREATE TABLE FacturasConceptos (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    Cantidad DECIMAL(18,4) NULL,
    Unidad VARCHAR(30) NOT NULL DEFAULT '',
    ClavePemex VARCHAR(30) NOT NULL DEFAULT '',
    Descripcion VARCHAR(1000) NOT NULL,
    PrecioUnitario DECIMAL(18,6) NULL,
    Importe DECIMAL(18,4) NOT NULL,
    KEY (NumFactura, NumSerie)
);

-- Invoice taxes. TipoAplicacionImpuesto 1: transferred (IVA, IEPS); other: withheld (IVA, ISR).
CREATE TABLE FacturasImpuestos (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    TipoAplicacionImpuesto INT NOT NULL DEFAULT 1,
    TipoImpuesto VARCHAR(10) NOT NULL,
    Tasa DECIMAL(18,4) NOT NULL DEFAULT 0,
    Total DECIMAL(18,4) NOT NULL,
    KEY (NumFactura, NumSerie)
);

-- Credit notes (TipoComprobante E), same layout as the invoices.
CREATE TABLE NotasCredito (
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    NumEmpresa INT NOT NULL,
    RefID VARCHAR(50) NOT NULL DEFAULT '',
    Fecha_Emision DATETIME NOT NULL,
    FechaVencimiento DATETIME NULL,
    Concepto VARCHAR(200) NOT NULL DEFAULT '',
    NumUsuario INT NOT NULL DEFAULT 0,
    Cancelada INT NOT NULL DEFAULT 0,
    TipoFactura INT NOT NULL DEFAULT 1,
    metodoDePago VARCHAR(100) NOT NULL DEFAULT 'EFECTIVO',
    NumCtaPago VARCHAR(50) NOT NULL DEFAULT '',
    Moneda VARCHAR(30) NOT NULL DEFAULT '',
    SubTotal DECIMAL(18,4) NOT NULL DEFAULT 0,
    IVA DECIMAL(18,4) NOT NULL DEFAULT 0,
    TotalIVA DECIMAL(18,4) NOT NULL DEFAULT 0,
    TotalIEPS DECIMAL(18,4) NOT NULL DEFAULT 0,
    Total DECIMAL(18,4) NOT NULL DEFAULT 0,
    MontoPagado DECIMAL(18,4) NOT NULL DEFAULT 0,
    InfoAdicional VARCHAR(1000) NOT NULL DEFAULT '',
    PRIMARY KEY (NumFactura, NumSerie)
);

CREATE TABLE NotasCreditoConceptos (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    Cantidad DECIMAL(18,4) NULL,
    Unidad VARCHAR(30) NOT NULL DEFAULT '',
    ClavePemex VARCHAR(30) NOT NULL DEFAULT '',
    Descripcion VARCHAR(1000) NOT NULL,
    PrecioUnitario DECIMAL(18,6) NULL,
    Importe DECIMAL(18,4) NOT NULL,
    KEY (NumFactura, NumSerie)
);

CREATE TABLE NotasCreditoImpuestos (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    TipoAplicacionImpuesto INT NOT NULL DEFAULT 1,
    TipoImpuesto VARCHAR(10) NOT NULL,
    Tasa DECIMAL(18,4) NOT NULL DEFAULT 0,
    Total DECIMAL(18,4) NOT NULL,
    KEY (NumFactura, NumSerie)
);

-- Dispatches (tickets) billed on an invoice: its folio numbers and the movement report.
CREATE TABLE Movimientos (
    NumMov INT NOT NULL PRIMARY KEY,
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    TipoMov INT NOT NULL DEFAULT 1,
    Fecha DATETIME NOT NULL,
    Vehiculo VARCHAR(100) NOT NULL DEFAULT '',
    Placas VARCHAR(30) NOT NULL DEFAULT '',
    Conductor VARCHAR(100) NOT NULL DEFAULT '',
    SobreNombre VARCHAR(100) NOT NULL DEFAULT '',
    Descripcion VARCHAR(200) NOT NULL DEFAULT '',
    Producto VARCHAR(100) NOT NULL DEFAULT '',
    Volumen DECIMAL(18,4) NOT NULL DEFAULT 0,
    Monto DECIMAL(18,4) NOT NULL DEFAULT 0,
    KEY (NumFactura, NumSerie)
);

-- The electronic invoice record: folio and serie assigned to an invoice or credit note, and what
-- was produced for it (cadena original, file name without extension, certificate, date).
CREATE TABLE FacturasElectronicas (
    NumFactura INT NOT NULL,
    NumSerie INT NOT NULL,
    TipoComprobante CHAR(1) NOT NULL DEFAULT 'I',
    NumFacturaE INT NOT NULL,
    SerieE VARCHAR(25) NOT NULL DEFAULT '',
    noCertificado VARCHAR(30) NOT NULL DEFAULT '',
    Fecha DATETIME NOT NULL,
    CadenaOriginal MEDIUMTEXT NULL,
    NombreArchivo VARCHAR(300) NOT NULL DEFAULT '',
    RFC VARCHAR(20) NOT NULL DEFAULT '',
    Monto DECIMAL(18,4) NOT NULL DEFAULT 0,
    IVA DECIMAL(18,4) NOT NULL DEFAULT 0,
    MetodoFacturacionE VARCHAR(30) NOT NULL DEFAULT 'VELLARO',
    NumTransaccion INT NULL,
    Cancelada INT NOT NULL DEFAULT 0,
    FechaCancelacion DATETIME NULL,
    PRIMARY KEY (NumFactura, NumSerie, TipoComprobante),
    UNIQUE KEY (SerieE, NumFacturaE)
);

-- Stamps (TimbreFiscalDigital) of CFDI folios. Stored by folio and serie, before the folio is
-- assigned to the invoice; FechaFactura is the CFDI date the stamp covers.
CREATE TABLE Timbres (
    SerieE VARCHAR(25) NOT NULL DEFAULT '',
    NumFacturaE INT NOT NULL,
    UUID VARCHAR(40) NOT NULL,
    FechaTimbrado DATETIME NOT NULL,
    FechaFactura DATETIME NULL,
    selloCFD TEXT NULL,
    selloSAT TEXT NULL,
    version VARCHAR(10) NOT NULL DEFAULT '1.0',
    noCertificadoSAT VARCHAR(30) NOT NULL DEFAULT '',
    PRIMARY KEY (SerieE, NumFacturaE)
);

-- The queue of transactions the service polls.
-- Estatus: P pending, R retry, S taken by the poller, X in process, O done, E error.
-- Estado is where GeneraCFD starts (0-9, see ClasseVellaro.GeneraCFD). Paso names the last step
-- recorded, Mensaje its message, NumError the error number (EnviarCFD).
CREATE TABLE Transacciones (
    NumTransaccion INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NumFactura INT NOT NULL DEFAULT 0,
    NumSerie INT NOT NULL DEFAULT 0,
    Operacion VARCHAR(30) NOT NULL,
    MetodoFacturacionE VARCHAR(30) NOT NULL DEFAULT 'VELLARO',
    Estado INT NOT NULL DEFAULT 0,
    Sistema VARCHAR(30) NOT NULL DEFAULT '',
    EnviarCorreo INT NOT NULL DEFAULT 0,
    CrearRemision INT NOT NULL DEFAULT 0,
    TipoComprobante CHAR(1) NOT NULL DEFAULT 'I',
    Estatus CHAR(1) NOT NULL DEFAULT 'P',
    Paso VARCHAR(40) NOT NULL DEFAULT '',
    Mensaje TEXT NULL,
    NumError INT NOT NULL DEFAULT 0,
    NumFacturaE INT NULL,
    SerieE VARCHAR(25) NULL,
    FechaCancelacion DATETIME NULL,
    FechaAlta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    FechaProceso DATETIME NULL,
    FechaTermino DATETIME NULL,
    KEY (Estatus, Operacion)
);

-- Printer tickets (ESC/POS text, or the PDF path for the pump series) waiting for the printer.
CREATE TABLE Tickets (
    NumTicket INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    NumTransaccion INT NOT NULL,
    Texto MEDIUMTEXT NOT NULL,
    Impreso INT NOT NULL DEFAULT 0,
    FechaAlta DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (NumTransaccion)
);
