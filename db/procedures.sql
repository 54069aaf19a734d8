-- LanbeTro database: every stored procedure ClasseVellaro calls (MariaDB).
-- Parameters are named p_ + the SQL Server parameter name without "@"; all are IN.
-- Queue status (Transacciones.Estatus): P pending, R retry, S taken by the poller,
-- X in process, O done, E error.

DELIMITER $$

-- ---------------------------------------------------------------------------------------------
-- Configuration and version
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE PROCEDURE FE_CargarConfiguracion()
BEGIN
    SELECT c.Variable, c.Valor FROM Configuracion c ORDER BY c.Variable;
END$$

CREATE OR REPLACE PROCEDURE FE_GuardarConfiguracion(IN p_Variable VARCHAR(60), IN p_Valor VARCHAR(1000))
BEGIN
    INSERT INTO Configuracion (Variable, Valor)
    VALUES (TRIM(p_Variable), COALESCE(TRIM(p_Valor), ''))
    ON DUPLICATE KEY UPDATE Valor = COALESCE(TRIM(p_Valor), '');
END$$

CREATE OR REPLACE PROCEDURE ActualizaVersionFacturacionElectronicaVELLARO(IN p_Version VARCHAR(30))
BEGIN
    INSERT INTO VersionFE (Id, Version, FechaActualizacion)
    VALUES (1, COALESCE(TRIM(p_Version), ''), NOW())
    ON DUPLICATE KEY UPDATE Version = COALESCE(TRIM(p_Version), ''), FechaActualizacion = NOW();
END$$

CREATE OR REPLACE PROCEDURE FE_CargarRFCEmisor()
BEGIN
    SELECT e.RFC AS RFCEmisor FROM Emisor e ORDER BY e.NumEmisor LIMIT 1;
END$$

-- ---------------------------------------------------------------------------------------------
-- The queue
-- ---------------------------------------------------------------------------------------------

-- Takes the oldest pending (P) or retry (R) transaction that is not an EnviarCFD, marks it S and
-- returns it. One row per call: the service hands each row to a single BackgroundWorker.
CREATE OR REPLACE PROCEDURE FE_TransaccionesPendientes()
BEGIN
    DECLARE v_Num INT DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_Num = NULL;
    START TRANSACTION;
    SELECT t.NumTransaccion INTO v_Num FROM Transacciones t
    WHERE t.Estatus IN ('P', 'R') AND t.Operacion <> 'EnviarCFD'
    ORDER BY t.NumTransaccion LIMIT 1 FOR UPDATE;
    UPDATE Transacciones t SET t.Estatus = 'S' WHERE t.NumTransaccion = v_Num;
    COMMIT;
    SELECT t.NumTransaccion, t.NumFactura, t.NumSerie, t.Operacion, t.MetodoFacturacionE, t.Estado,
           t.Sistema, t.EnviarCorreo, t.CrearRemision, t.TipoComprobante, t.Estatus, t.Mensaje
    FROM Transacciones t WHERE t.NumTransaccion = v_Num;
END$$

-- Same for the EnviarCFD transactions (the mail timer).
CREATE OR REPLACE PROCEDURE FE_TransaccionesPendientesEnviar()
BEGIN
    DECLARE v_Num INT DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_Num = NULL;
    START TRANSACTION;
    SELECT t.NumTransaccion INTO v_Num FROM Transacciones t
    WHERE t.Estatus IN ('P', 'R') AND t.Operacion = 'EnviarCFD'
    ORDER BY t.NumTransaccion LIMIT 1 FOR UPDATE;
    UPDATE Transacciones t SET t.Estatus = 'S' WHERE t.NumTransaccion = v_Num;
    COMMIT;
    SELECT t.NumTransaccion, t.NumFactura, t.NumSerie, t.Operacion, t.MetodoFacturacionE, t.Estado,
           t.Sistema, t.EnviarCorreo, t.CrearRemision, t.TipoComprobante, t.Estatus, t.Mensaje
    FROM Transacciones t WHERE t.NumTransaccion = v_Num;
END$$

-- Run at service start: transactions left taken (S) or in process (X) are retried (R).
CREATE OR REPLACE PROCEDURE FE_ReactivarTransaccionesProceso()
BEGIN
    UPDATE Transacciones t SET t.Estatus = 'R' WHERE t.Estatus IN ('S', 'X');
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_Procesando(IN p_NumTransaccion INT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'X', t.Paso = 'PROCESANDO', t.Mensaje = NULL, t.NumError = 0, t.FechaProceso = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_CancelaCFD_Procesando(IN p_NumTransaccion INT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'X', t.Paso = 'PROCESANDO', t.Mensaje = NULL, t.NumError = 0, t.FechaProceso = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- Folio and serie obtained (own series or the corporate web service). For the web service the
-- electronic invoice record is created here.
CREATE OR REPLACE PROCEDURE FE_GeneraCFD_OK_WS(IN p_NumTransaccion INT, IN p_NumFactura INT, IN p_NumSerie INT,
    IN p_NumFacturaE INT, IN p_SerieE VARCHAR(25))
BEGIN
    DECLARE v_Tipo CHAR(1) DEFAULT NULL;
    DECLARE v_Metodo VARCHAR(30) DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_Tipo = NULL;
    SELECT t.TipoComprobante, t.MetodoFacturacionE INTO v_Tipo, v_Metodo
    FROM Transacciones t WHERE t.NumTransaccion = p_NumTransaccion;
    UPDATE Transacciones t
    SET t.Paso = 'FOLIO ASIGNADO', t.NumFacturaE = p_NumFacturaE, t.SerieE = COALESCE(TRIM(p_SerieE), '')
    WHERE t.NumTransaccion = p_NumTransaccion;
    IF NOT EXISTS (SELECT 1 FROM FacturasElectronicas fe
                   WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie
                     AND fe.TipoComprobante = COALESCE(v_Tipo, 'I')) THEN
        INSERT INTO FacturasElectronicas (NumFactura, NumSerie, TipoComprobante, NumFacturaE, SerieE, Fecha,
            MetodoFacturacionE, NumTransaccion)
        VALUES (p_NumFactura, p_NumSerie, COALESCE(v_Tipo, 'I'), p_NumFacturaE, COALESCE(TRIM(p_SerieE), ''), NOW(),
            COALESCE(v_Metodo, 'VELLARO'), p_NumTransaccion);
    END IF;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_Error_WS(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR FOLIO', t.Mensaje = p_Mensaje, t.NumError = 1, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- XML written: its cadena original, file name, certificate and date go on the electronic invoice.
CREATE OR REPLACE PROCEDURE FE_GeneraCFD_OK_CreandoXML(IN p_NumTransaccion INT, IN p_CadenaOriginal MEDIUMTEXT,
    IN p_NombreArchivo VARCHAR(300), IN p_noCertificado VARCHAR(30), IN p_Fecha DATETIME)
BEGIN
    DECLARE v_NumFactura INT DEFAULT NULL;
    DECLARE v_NumSerie INT DEFAULT NULL;
    DECLARE v_Tipo CHAR(1) DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_NumFactura = NULL;
    SELECT t.NumFactura, t.NumSerie, t.TipoComprobante INTO v_NumFactura, v_NumSerie, v_Tipo
    FROM Transacciones t WHERE t.NumTransaccion = p_NumTransaccion;
    UPDATE FacturasElectronicas fe
    SET fe.CadenaOriginal = p_CadenaOriginal,
        fe.NombreArchivo = COALESCE(TRIM(p_NombreArchivo), ''),
        fe.noCertificado = COALESCE(NULLIF(TRIM(p_noCertificado), ''), fe.noCertificado),
        fe.Fecha = COALESCE(p_Fecha, fe.Fecha)
    WHERE fe.NumFactura = v_NumFactura AND fe.NumSerie = v_NumSerie AND fe.TipoComprobante = v_Tipo;
    UPDATE Transacciones t SET t.Paso = 'XML CREADO' WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_Error_CreandoXML(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR XML', t.Mensaje = p_Mensaje, t.NumError = 1, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_OK_CreandoPDF(IN p_NumTransaccion INT)
BEGIN
    UPDATE Transacciones t SET t.Paso = 'PDF CREADO' WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_Error_CreandoPDF(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR PDF', t.Mensaje = p_Mensaje, t.NumError = 1, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_OK_VerificandoFactura(IN p_NumTransaccion INT)
BEGIN
    UPDATE Transacciones t SET t.Paso = 'FACTURA VERIFICADA' WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_Error_VerificandoFactura(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR VERIFICANDO', t.Mensaje = p_Mensaje, t.NumError = 1, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_OK(IN p_NumTransaccion INT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'O', t.Paso = 'TERMINADO', t.Mensaje = 'OK', t.NumError = 0, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_GeneraCFD_Error(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR', t.Mensaje = p_Mensaje, t.NumError = 1, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- Ticket text (or PDF path) stored for the ticket printer.
CREATE OR REPLACE PROCEDURE FE_GeneraCFD_Ticket(IN p_NumTransaccion INT, IN p_RutaPDF MEDIUMTEXT)
BEGIN
    INSERT INTO Tickets (NumTransaccion, Texto) VALUES (p_NumTransaccion, COALESCE(p_RutaPDF, ''));
END$$

CREATE OR REPLACE PROCEDURE FE_ImprimirCFDTicket_OK(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'O', t.Paso = 'TICKET', t.Mensaje = p_Mensaje, t.NumError = 0, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_ImprimirCFDTicket_Error(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR TICKET', t.Mensaje = p_Mensaje, t.NumError = 1, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- Cancelled: the date goes on the transaction and on the electronic invoice (found by folio and
-- serie, else by the transaction's invoice).
CREATE OR REPLACE PROCEDURE FE_CancelaCFD_OK_WS(IN p_NumTransaccion INT, IN p_NumFacturaE INT, IN p_SerieE VARCHAR(25),
    IN p_Fecha DATETIME)
BEGIN
    DECLARE v_NumFactura INT DEFAULT NULL;
    DECLARE v_NumSerie INT DEFAULT NULL;
    DECLARE v_Tipo CHAR(1) DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_NumFactura = NULL;
    SELECT t.NumFactura, t.NumSerie, t.TipoComprobante INTO v_NumFactura, v_NumSerie, v_Tipo
    FROM Transacciones t WHERE t.NumTransaccion = p_NumTransaccion;
    IF EXISTS (SELECT 1 FROM FacturasElectronicas fe
               WHERE fe.NumFacturaE = p_NumFacturaE AND fe.SerieE = COALESCE(TRIM(p_SerieE), '')) THEN
        UPDATE FacturasElectronicas fe
        SET fe.Cancelada = 1, fe.FechaCancelacion = COALESCE(fe.FechaCancelacion, p_Fecha, NOW())
        WHERE fe.NumFacturaE = p_NumFacturaE AND fe.SerieE = COALESCE(TRIM(p_SerieE), '');
    ELSE
        UPDATE FacturasElectronicas fe
        SET fe.Cancelada = 1, fe.FechaCancelacion = COALESCE(fe.FechaCancelacion, p_Fecha, NOW())
        WHERE fe.NumFactura = v_NumFactura AND fe.NumSerie = v_NumSerie AND fe.TipoComprobante = v_Tipo;
    END IF;
    UPDATE Transacciones t
    SET t.Estatus = 'O', t.Paso = 'CANCELADA', t.Mensaje = 'FACTURA CANCELADA', t.NumError = 0,
        t.NumFacturaE = p_NumFacturaE, t.SerieE = COALESCE(TRIM(p_SerieE), ''),
        t.FechaCancelacion = COALESCE(p_Fecha, NOW()), t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_CancelaCFD_Error_WS(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR CANCELANDO', t.Mensaje = p_Mensaje, t.NumError = 1, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- Own CFD cancelled: marks the electronic invoice and returns its cancellation date
-- (no row when the folio is unknown).
CREATE OR REPLACE PROCEDURE FE_CancelaCFD_0(IN p_NumFacturaE INT, IN p_SerieE VARCHAR(25))
BEGIN
    UPDATE FacturasElectronicas fe
    SET fe.Cancelada = 1, fe.FechaCancelacion = COALESCE(fe.FechaCancelacion, NOW())
    WHERE fe.NumFacturaE = p_NumFacturaE AND fe.SerieE = COALESCE(TRIM(p_SerieE), '');
    SELECT fe.FechaCancelacion FROM FacturasElectronicas fe
    WHERE fe.NumFacturaE = p_NumFacturaE AND fe.SerieE = COALESCE(TRIM(p_SerieE), '');
END$$

-- Outbox: queues an EnviarCFD transaction for the invoice.
CREATE OR REPLACE PROCEDURE FE_EnviarCFDBandejaSalida(IN p_NumFactura INT, IN p_NumSerie INT, IN p_TipoComprobante VARCHAR(5))
BEGIN
    DECLARE v_Tipo CHAR(1);
    DECLARE v_Metodo VARCHAR(30) DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_Metodo = NULL;
    SET v_Tipo = COALESCE(NULLIF(TRIM(p_TipoComprobante), ''), 'I');
    SELECT fe.MetodoFacturacionE INTO v_Metodo FROM FacturasElectronicas fe
    WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie AND fe.TipoComprobante = v_Tipo;
    INSERT INTO Transacciones (NumFactura, NumSerie, Operacion, MetodoFacturacionE, TipoComprobante, Estatus)
    VALUES (p_NumFactura, p_NumSerie, 'EnviarCFD', COALESCE(v_Metodo, 'VELLARO'), v_Tipo, 'P');
END$$

CREATE OR REPLACE PROCEDURE FE_EnviarCFD_Mensaje(IN p_NumTransaccion INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t SET t.Mensaje = p_Mensaje WHERE t.NumTransaccion = p_NumTransaccion;
END$$

CREATE OR REPLACE PROCEDURE FE_EnviarCFD_OK(IN p_NumTransaccion INT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'O', t.Paso = 'ENVIADO', t.NumError = 0, t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- p_Estado is the code's error number (3 mail failure, 4 no address or no data...).
CREATE OR REPLACE PROCEDURE FE_EnviarCFD_Error(IN p_NumTransaccion INT, IN p_Estado INT, IN p_Mensaje TEXT)
BEGIN
    UPDATE Transacciones t
    SET t.Estatus = 'E', t.Paso = 'ERROR ENVIANDO', t.Mensaje = p_Mensaje, t.NumError = COALESCE(p_Estado, 1),
        t.FechaTermino = NOW()
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- Invoices whose GeneraCFD ended in error (read only).
CREATE OR REPLACE PROCEDURE FE_VerificarFacturasConError()
BEGIN
    SELECT t.NumTransaccion, t.NumFactura, t.NumSerie, t.TipoComprobante, t.Paso, t.Mensaje,
           fe.NumFacturaE, fe.SerieE, fe.NombreArchivo
    FROM Transacciones t
    LEFT JOIN FacturasElectronicas fe
        ON fe.NumFactura = t.NumFactura AND fe.NumSerie = t.NumSerie AND fe.TipoComprobante = t.TipoComprobante
    WHERE t.Operacion = 'GeneraCFD' AND t.Estatus = 'E'
    ORDER BY t.NumTransaccion;
END$$

-- ---------------------------------------------------------------------------------------------
-- Invoices and credit notes
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE PROCEDURE FE_CargarFactura(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT f.NumFactura, f.NumSerie, f.RefID,
           COALESCE(fe.NumFacturaE, 0) AS NumFacturaE, COALESCE(fe.SerieE, '') AS SerieE, COALESCE(s.Serie, '') AS Serie,
           c.RazonSocial, c.Direccion, c.Colonia, c.Ciudad, c.Estado, c.Telefono, c.Fax, c.Pais, c.CodigoPostal,
           c.RFC, c.Email,
           e.RazonSocial AS RazonSocialGas, e.Direccion AS DireccionGas, e.Colonia AS ColoniaGas,
           e.Ciudad AS CiudadGas, e.Municipio AS MunicipioGas, e.Estado AS EstadoGas, e.Pais AS PaisGas,
           e.CodigoPostal AS CodigoPostalGas, e.RFC AS RFCGas, e.Telefono AS TelefonoGas, e.Fax AS FaxGas,
           e.ClavePemex AS ClavePemexGas, e.NumEs AS NumEsGas, e.Alias AS AliasGas,
           f.metodoDePago, f.NumCtaPago, f.Moneda,
           f.SubTotal, f.IVA, f.TotalIVA, f.Total, f.TotalIEPS,
           f.Fecha_Emision AS FechaEmision, f.FechaVencimiento, fe.Fecha AS FechaE, f.InfoAdicional
    FROM Facturas f
    JOIN Empresas c ON c.NumEmpresa = f.NumEmpresa
    JOIN (SELECT * FROM Emisor ORDER BY NumEmisor LIMIT 1) e ON 1 = 1
    LEFT JOIN Series s ON s.NumSerie = f.NumSerie
    LEFT JOIN FacturasElectronicas fe
        ON fe.NumFactura = f.NumFactura AND fe.NumSerie = f.NumSerie AND fe.TipoComprobante <> 'E'
    WHERE f.NumFactura = p_NumFactura AND f.NumSerie = p_NumSerie;
END$$

CREATE OR REPLACE PROCEDURE FE_CargarNotaCredito(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT f.NumFactura, f.NumSerie, f.RefID,
           COALESCE(fe.NumFacturaE, 0) AS NumFacturaE, COALESCE(fe.SerieE, '') AS SerieE, COALESCE(s.Serie, '') AS Serie,
           c.RazonSocial, c.Direccion, c.Colonia, c.Ciudad, c.Estado, c.Telefono, c.Fax, c.Pais, c.CodigoPostal,
           c.RFC, c.Email,
           e.RazonSocial AS RazonSocialGas, e.Direccion AS DireccionGas, e.Colonia AS ColoniaGas,
           e.Ciudad AS CiudadGas, e.Municipio AS MunicipioGas, e.Estado AS EstadoGas, e.Pais AS PaisGas,
           e.CodigoPostal AS CodigoPostalGas, e.RFC AS RFCGas, e.Telefono AS TelefonoGas, e.Fax AS FaxGas,
           e.ClavePemex AS ClavePemexGas, e.NumEs AS NumEsGas, e.Alias AS AliasGas,
           f.metodoDePago, f.NumCtaPago, f.Moneda,
           f.SubTotal, f.IVA, f.TotalIVA, f.Total, f.TotalIEPS,
           f.Fecha_Emision AS FechaEmision, f.FechaVencimiento, fe.Fecha AS FechaE, f.InfoAdicional
    FROM NotasCredito f
    JOIN Empresas c ON c.NumEmpresa = f.NumEmpresa
    JOIN (SELECT * FROM Emisor ORDER BY NumEmisor LIMIT 1) e ON 1 = 1
    LEFT JOIN Series s ON s.NumSerie = f.NumSerie
    LEFT JOIN FacturasElectronicas fe
        ON fe.NumFactura = f.NumFactura AND fe.NumSerie = f.NumSerie AND fe.TipoComprobante = 'E'
    WHERE f.NumFactura = p_NumFactura AND f.NumSerie = p_NumSerie;
END$$

-- The stored stamp of the invoice's folio (no row when it has none).
CREATE OR REPLACE PROCEDURE FE_CargarFacturaTimbre(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT tf.UUID, tf.FechaTimbrado, tf.selloCFD, tf.selloSAT, tf.version, tf.noCertificadoSAT
    FROM FacturasElectronicas fe
    JOIN Timbres tf ON tf.SerieE = fe.SerieE AND tf.NumFacturaE = fe.NumFacturaE
    WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie AND fe.TipoComprobante <> 'E';
END$$

CREATE OR REPLACE PROCEDURE FE_CargarNotaCreditoTimbre(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT tf.UUID, tf.FechaTimbrado, tf.selloCFD, tf.selloSAT, tf.version, tf.noCertificadoSAT
    FROM FacturasElectronicas fe
    JOIN Timbres tf ON tf.SerieE = fe.SerieE AND tf.NumFacturaE = fe.NumFacturaE
    WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie AND fe.TipoComprobante = 'E';
END$$

-- Issuing place of a sales series: the address of its electronic series.
CREATE OR REPLACE PROCEDURE FE_CargarFacturaExpedidoEn(IN p_NumSerie INT)
BEGIN
    SELECT se.ExpedidoCalle, se.ExpedidoColonia, se.ExpedidoMunicipio, se.ExpedidoCiudad, se.ExpedidoEstado,
           se.ExpedidoCodigoPostal
    FROM Series s
    JOIN SeriesElectronicas se ON se.SerieE = s.SerieE
    WHERE s.NumSerie = p_NumSerie
    ORDER BY se.NumSerieE DESC LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE FE_CargarFacturaConceptos(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT fc.Cantidad, fc.Unidad, fc.ClavePemex, fc.Descripcion, fc.PrecioUnitario, fc.Importe
    FROM FacturasConceptos fc
    WHERE fc.NumFactura = p_NumFactura AND fc.NumSerie = p_NumSerie
    ORDER BY fc.Id;
END$$

CREATE OR REPLACE PROCEDURE FE_CargarNotaCreditoConceptos(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT nc.Cantidad, nc.Unidad, nc.ClavePemex, nc.Descripcion, nc.PrecioUnitario, nc.Importe
    FROM NotasCreditoConceptos nc
    WHERE nc.NumFactura = p_NumFactura AND nc.NumSerie = p_NumSerie
    ORDER BY nc.Id;
END$$

CREATE OR REPLACE PROCEDURE FE_CargarFacturaImpuestos(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT fi.TipoAplicacionImpuesto, fi.TipoImpuesto, fi.Tasa, fi.Total
    FROM FacturasImpuestos fi
    WHERE fi.NumFactura = p_NumFactura AND fi.NumSerie = p_NumSerie
    ORDER BY fi.Id;
END$$

CREATE OR REPLACE PROCEDURE FE_CargarNotaCreditoImpuestos(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT ni.TipoAplicacionImpuesto, ni.TipoImpuesto, ni.Tasa, ni.Total
    FROM NotasCreditoImpuestos ni
    WHERE ni.NumFactura = p_NumFactura AND ni.NumSerie = p_NumSerie
    ORDER BY ni.Id;
END$$

-- Folio numbers of the dispatches billed on the invoice.
CREATE OR REPLACE PROCEDURE FE_CargarFacturaNumerosFolio(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT m.NumMov FROM Movimientos m
    WHERE m.NumFactura = p_NumFactura AND m.NumSerie = p_NumSerie
    ORDER BY m.NumMov;
END$$

-- Movement report of an invoice (attached to the mail when ADJUNTARREPORTE is SI).
CREATE OR REPLACE PROCEDURE FE_ReporteMovimientos(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT m.NumMov, m.TipoMov, m.Fecha, f.Fecha_Emision AS FechaFact, m.Vehiculo, m.Placas, m.Conductor,
           m.SobreNombre, m.Descripcion, m.Producto, m.Volumen, m.Monto,
           CASE WHEN fe.NumFacturaE IS NULL THEN CAST(f.NumFactura AS CHAR)
                ELSE CONCAT(fe.SerieE, fe.NumFacturaE) END AS Factura,
           c.RazonSocial, c.Siglas, c.Direccion, c.Colonia, c.Ciudad, c.Estado, c.RFC
    FROM Movimientos m
    JOIN Facturas f ON f.NumFactura = m.NumFactura AND f.NumSerie = m.NumSerie
    JOIN Empresas c ON c.NumEmpresa = f.NumEmpresa
    LEFT JOIN FacturasElectronicas fe
        ON fe.NumFactura = f.NumFactura AND fe.NumSerie = f.NumSerie AND fe.TipoComprobante = 'I'
    WHERE m.NumFactura = p_NumFactura AND m.NumSerie = p_NumSerie
    ORDER BY m.NumMov;
END$$

-- ---------------------------------------------------------------------------------------------
-- Electronic series
-- ---------------------------------------------------------------------------------------------

-- Next folio for a sales series: the electronic series of the sales series (SerieENC for credit
-- notes when set), the folio after the last one assigned in it, and the range row that holds it.
-- No row when no range holds a next folio.
CREATE OR REPLACE PROCEDURE FE_GeneraCFD_DameSiguienteFolio(IN p_NumSerie INT, IN p_TipoComprobante VARCHAR(5))
BEGIN
    DECLARE v_SerieE VARCHAR(25) DEFAULT NULL;
    DECLARE v_Ultimo INT;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_SerieE = NULL;
    SELECT CASE WHEN TRIM(p_TipoComprobante) = 'E' AND s.SerieENC <> '' THEN s.SerieENC ELSE s.SerieE END
    INTO v_SerieE
    FROM Series s WHERE s.NumSerie = p_NumSerie;
    SET v_Ultimo = COALESCE((SELECT MAX(fe.NumFacturaE) FROM FacturasElectronicas fe WHERE fe.SerieE = v_SerieE), 0);
    SELECT GREATEST(v_Ultimo + 1, se.FolioInicial) AS NumFacturaE, se.SerieE, se.anoAprobacion, se.noAprobacion,
           se.AprobacionVELLARO, se.FolioInicial, se.FolioFinal, se.RutaCertificado, se.RutaKEY, se.PassKEY,
           se.NumSerieE
    FROM SeriesElectronicas se
    WHERE se.SerieE = v_SerieE AND se.FolioFinal >= v_Ultimo + 1
    ORDER BY se.FolioInicial LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE FE_CargarSerieElectronica(IN p_NumSerieE INT)
BEGIN
    SELECT se.NumSerieE, se.SerieE, se.FolioInicial, se.FolioFinal, se.anoAprobacion, se.noAprobacion,
           se.RutaCertificado, se.RutaKEY, se.PassKEY, se.RutaRPT, se.VersionCFD, se.AprobacionVELLARO,
           se.ExpedidoCalle, se.ExpedidoColonia, se.ExpedidoCiudad, se.ExpedidoMunicipio, se.ExpedidoEstado,
           se.ExpedidoCodigoPostal, se.ProveedorCFDi, se.urlWS, se.Usuario, se.Clave, se.Contrato
    FROM SeriesElectronicas se WHERE se.NumSerieE = p_NumSerieE;
END$$

-- The range row of a serie that holds a folio.
CREATE OR REPLACE PROCEDURE FE_CargarSerieElectronica2(IN p_NumFacturaE INT, IN p_SerieE VARCHAR(25))
BEGIN
    SELECT se.NumSerieE, se.SerieE, se.FolioInicial, se.FolioFinal, se.anoAprobacion, se.noAprobacion,
           se.RutaCertificado, se.RutaKEY, se.PassKEY, se.RutaRPT, se.VersionCFD, se.AprobacionVELLARO,
           se.ExpedidoCalle, se.ExpedidoColonia, se.ExpedidoCiudad, se.ExpedidoMunicipio, se.ExpedidoEstado,
           se.ExpedidoCodigoPostal, se.ProveedorCFDi, se.urlWS, se.Usuario, se.Clave, se.Contrato
    FROM SeriesElectronicas se
    WHERE se.SerieE = COALESCE(TRIM(p_SerieE), '') AND p_NumFacturaE BETWEEN se.FolioInicial AND se.FolioFinal
    ORDER BY se.NumSerieE DESC LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE FE_CargarSeriesElectronicas()
BEGIN
    SELECT se.NumSerieE, se.SerieE, se.FolioInicial, se.FolioFinal, se.anoAprobacion, se.noAprobacion,
           se.RutaCertificado, se.RutaKEY, se.PassKEY, se.RutaRPT, se.VersionCFD, se.AprobacionVELLARO,
           se.ExpedidoCalle, se.ExpedidoColonia, se.ExpedidoCiudad, se.ExpedidoMunicipio, se.ExpedidoEstado,
           se.ExpedidoCodigoPostal, se.ProveedorCFDi, se.urlWS, se.Usuario, se.Clave, se.Contrato
    FROM SeriesElectronicas se ORDER BY se.NumSerieE;
END$$

CREATE OR REPLACE PROCEDURE FE_InsertarSerieElectronica(IN p_SerieE VARCHAR(25), IN p_FolioInicial INT,
    IN p_FolioFinal INT, IN p_anoAprobacion INT, IN p_noAprobacion INT, IN p_RutaCertificado VARCHAR(500),
    IN p_RutaKEY VARCHAR(500), IN p_PassKEY VARCHAR(500), IN p_RutaRPT VARCHAR(500), IN p_VersionCFD INT,
    IN p_AprobacionVELLARO VARCHAR(100), IN p_ExpedidoCalle VARCHAR(200), IN p_ExpedidoColonia VARCHAR(100),
    IN p_ExpedidoCiudad VARCHAR(100), IN p_ExpedidoMunicipio VARCHAR(100), IN p_ExpedidoEstado VARCHAR(100),
    IN p_ExpedidoCodigoPostal VARCHAR(10), IN p_ProveedorCFDi VARCHAR(50), IN p_urlWS VARCHAR(500),
    IN p_Usuario VARCHAR(100), IN p_Clave VARCHAR(500), IN p_Contrato VARCHAR(100))
BEGIN
    IF p_FolioInicial IS NULL OR p_FolioFinal IS NULL OR p_FolioFinal < p_FolioInicial THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'EL RANGO DE FOLIOS DE LA SERIE ELECTRONICA NO ES VALIDO';
    END IF;
    INSERT INTO SeriesElectronicas (SerieE, FolioInicial, FolioFinal, anoAprobacion, noAprobacion, RutaCertificado,
        RutaKEY, PassKEY, RutaRPT, VersionCFD, AprobacionVELLARO, ExpedidoCalle, ExpedidoColonia, ExpedidoCiudad,
        ExpedidoMunicipio, ExpedidoEstado, ExpedidoCodigoPostal, ProveedorCFDi, urlWS, Usuario, Clave, Contrato)
    VALUES (COALESCE(TRIM(p_SerieE), ''), p_FolioInicial, p_FolioFinal, COALESCE(p_anoAprobacion, 0),
        COALESCE(p_noAprobacion, 0), COALESCE(p_RutaCertificado, ''), COALESCE(p_RutaKEY, ''), COALESCE(p_PassKEY, ''),
        COALESCE(p_RutaRPT, ''), COALESCE(p_VersionCFD, 0), COALESCE(p_AprobacionVELLARO, ''),
        COALESCE(p_ExpedidoCalle, ''), COALESCE(p_ExpedidoColonia, ''), COALESCE(p_ExpedidoCiudad, ''),
        COALESCE(p_ExpedidoMunicipio, ''), COALESCE(p_ExpedidoEstado, ''), COALESCE(p_ExpedidoCodigoPostal, ''),
        COALESCE(p_ProveedorCFDi, ''), COALESCE(p_urlWS, ''), COALESCE(p_Usuario, ''), COALESCE(p_Clave, ''),
        COALESCE(p_Contrato, ''));
END$$

CREATE OR REPLACE PROCEDURE FE_ActualizarSerieElectronica(IN p_NumSerieE INT, IN p_SerieE VARCHAR(25),
    IN p_FolioInicial INT, IN p_FolioFinal INT, IN p_anoAprobacion INT, IN p_noAprobacion INT,
    IN p_RutaCertificado VARCHAR(500), IN p_RutaKEY VARCHAR(500), IN p_PassKEY VARCHAR(500), IN p_RutaRPT VARCHAR(500),
    IN p_VersionCFD INT, IN p_AprobacionVELLARO VARCHAR(100), IN p_ExpedidoCalle VARCHAR(200),
    IN p_ExpedidoColonia VARCHAR(100), IN p_ExpedidoCiudad VARCHAR(100), IN p_ExpedidoMunicipio VARCHAR(100),
    IN p_ExpedidoEstado VARCHAR(100), IN p_ExpedidoCodigoPostal VARCHAR(10), IN p_ProveedorCFDi VARCHAR(50),
    IN p_urlWS VARCHAR(500), IN p_Usuario VARCHAR(100), IN p_Clave VARCHAR(500), IN p_Contrato VARCHAR(100))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM SeriesElectronicas se WHERE se.NumSerieE = p_NumSerieE) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'NO EXISTE LA SERIE ELECTRONICA';
    END IF;
    IF p_FolioInicial IS NULL OR p_FolioFinal IS NULL OR p_FolioFinal < p_FolioInicial THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'EL RANGO DE FOLIOS DE LA SERIE ELECTRONICA NO ES VALIDO';
    END IF;
    UPDATE SeriesElectronicas se
    SET se.SerieE = COALESCE(TRIM(p_SerieE), ''), se.FolioInicial = p_FolioInicial, se.FolioFinal = p_FolioFinal,
        se.anoAprobacion = COALESCE(p_anoAprobacion, 0), se.noAprobacion = COALESCE(p_noAprobacion, 0),
        se.RutaCertificado = COALESCE(p_RutaCertificado, ''), se.RutaKEY = COALESCE(p_RutaKEY, ''),
        se.PassKEY = COALESCE(p_PassKEY, ''), se.RutaRPT = COALESCE(p_RutaRPT, ''),
        se.VersionCFD = COALESCE(p_VersionCFD, 0), se.AprobacionVELLARO = COALESCE(p_AprobacionVELLARO, ''),
        se.ExpedidoCalle = COALESCE(p_ExpedidoCalle, ''), se.ExpedidoColonia = COALESCE(p_ExpedidoColonia, ''),
        se.ExpedidoCiudad = COALESCE(p_ExpedidoCiudad, ''), se.ExpedidoMunicipio = COALESCE(p_ExpedidoMunicipio, ''),
        se.ExpedidoEstado = COALESCE(p_ExpedidoEstado, ''),
        se.ExpedidoCodigoPostal = COALESCE(p_ExpedidoCodigoPostal, ''),
        se.ProveedorCFDi = COALESCE(p_ProveedorCFDi, ''), se.urlWS = COALESCE(p_urlWS, ''),
        se.Usuario = COALESCE(p_Usuario, ''), se.Clave = COALESCE(p_Clave, ''), se.Contrato = COALESCE(p_Contrato, '')
    WHERE se.NumSerieE = p_NumSerieE;
END$$

-- ---------------------------------------------------------------------------------------------
-- The electronic invoice record
-- ---------------------------------------------------------------------------------------------

-- Assigns folio and serie to the invoice. The CFD date is now, or the date a stored stamp of
-- that folio covers.
CREATE OR REPLACE PROCEDURE FE_GeneraCFD_AsignarFolioElectronico(IN p_NumFactura INT, IN p_NumSerie INT,
    IN p_NumFacturaE INT, IN p_SerieE VARCHAR(25), IN p_noCertificado VARCHAR(30), IN p_RFC VARCHAR(20),
    IN p_Monto DECIMAL(19,4), IN p_IVA DECIMAL(19,4), IN p_NumTransaccion INT, IN p_TipoComprobante VARCHAR(5))
BEGIN
    DECLARE v_Tipo CHAR(1);
    DECLARE v_SerieE VARCHAR(25);
    DECLARE v_Metodo VARCHAR(30) DEFAULT NULL;
    DECLARE v_Fecha DATETIME DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_Metodo = NULL;
    SET v_Tipo = COALESCE(NULLIF(TRIM(p_TipoComprobante), ''), 'I');
    SET v_SerieE = COALESCE(TRIM(p_SerieE), '');
    IF p_NumFacturaE IS NULL OR p_NumFacturaE <= 0 THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'FOLIO ELECTRONICO NO VALIDO';
    END IF;
    IF EXISTS (SELECT 1 FROM FacturasElectronicas fe
               WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie AND fe.TipoComprobante = v_Tipo) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'LA FACTURA YA TIENE FOLIO ELECTRONICO ASIGNADO';
    END IF;
    IF EXISTS (SELECT 1 FROM FacturasElectronicas fe WHERE fe.SerieE = v_SerieE AND fe.NumFacturaE = p_NumFacturaE) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'EL FOLIO ELECTRONICO YA ESTA ASIGNADO A OTRA FACTURA';
    END IF;
    SELECT t.MetodoFacturacionE INTO v_Metodo FROM Transacciones t WHERE t.NumTransaccion = p_NumTransaccion;
    SET v_Fecha = (SELECT tf.FechaFactura FROM Timbres tf WHERE tf.SerieE = v_SerieE AND tf.NumFacturaE = p_NumFacturaE);
    INSERT INTO FacturasElectronicas (NumFactura, NumSerie, TipoComprobante, NumFacturaE, SerieE, noCertificado, Fecha,
        RFC, Monto, IVA, MetodoFacturacionE, NumTransaccion)
    VALUES (p_NumFactura, p_NumSerie, v_Tipo, p_NumFacturaE, v_SerieE, COALESCE(TRIM(p_noCertificado), ''),
        COALESCE(v_Fecha, NOW()), COALESCE(TRIM(p_RFC), ''), COALESCE(p_Monto, 0), COALESCE(p_IVA, 0),
        COALESCE(v_Metodo, 'VELLARO'), p_NumTransaccion);
    UPDATE Transacciones t SET t.NumFacturaE = p_NumFacturaE, t.SerieE = v_SerieE
    WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- Last check before the transaction is done: the invoice has its electronic record with that
-- folio and its XML. Empty values sent here leave the stored ones.
CREATE OR REPLACE PROCEDURE FE_GeneraCFD_VerificarFactura(IN p_NumTransaccion INT, IN p_NumFactura INT,
    IN p_NumSerie INT, IN p_NumFacturaE INT, IN p_SerieE VARCHAR(25), IN p_noCertificado VARCHAR(30),
    IN p_Fecha DATETIME, IN p_CadenaOriginal MEDIUMTEXT, IN p_NombreArchivo VARCHAR(300))
BEGIN
    DECLARE v_Tipo CHAR(1) DEFAULT NULL;
    DECLARE v_NumFacturaE INT DEFAULT NULL;
    DECLARE v_NombreArchivo VARCHAR(300) DEFAULT NULL;
    DECLARE CONTINUE HANDLER FOR NOT FOUND SET v_NumFacturaE = NULL;
    SELECT t.TipoComprobante INTO v_Tipo FROM Transacciones t WHERE t.NumTransaccion = p_NumTransaccion;
    SELECT fe.TipoComprobante, fe.NumFacturaE, fe.NombreArchivo INTO v_Tipo, v_NumFacturaE, v_NombreArchivo
    FROM FacturasElectronicas fe
    WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie
      AND (v_Tipo IS NULL OR fe.TipoComprobante = v_Tipo)
    ORDER BY fe.TipoComprobante = 'I' DESC LIMIT 1;
    IF v_NumFacturaE IS NULL THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'NO SE ENCONTRO EL FOLIO ELECTRONICO DE LA FACTURA';
    END IF;
    IF COALESCE(p_NumFacturaE, 0) <> 0 AND p_NumFacturaE <> v_NumFacturaE THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'EL FOLIO ELECTRONICO NO CORRESPONDE A LA FACTURA';
    END IF;
    IF COALESCE(TRIM(v_NombreArchivo), '') = '' AND COALESCE(TRIM(p_NombreArchivo), '') = '' THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'NO SE HA CREADO EL ARCHIVO XML DE LA FACTURA';
    END IF;
    UPDATE FacturasElectronicas fe
    SET fe.NombreArchivo = COALESCE(NULLIF(TRIM(p_NombreArchivo), ''), fe.NombreArchivo),
        fe.CadenaOriginal = COALESCE(NULLIF(p_CadenaOriginal, ''), fe.CadenaOriginal),
        fe.noCertificado = CASE WHEN fe.noCertificado = '' THEN COALESCE(TRIM(p_noCertificado), '') ELSE fe.noCertificado END
    WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie AND fe.TipoComprobante = v_Tipo;
    UPDATE Transacciones t SET t.Paso = 'FACTURA VERIFICADA' WHERE t.NumTransaccion = p_NumTransaccion;
END$$

-- Electronic invoice record joined with its invoice (or credit note).
CREATE OR REPLACE PROCEDURE FE_CargarDatosFacturaElectronica(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT fe.NumFacturaE, fe.SerieE, fe.noCertificado, fe.Fecha, COALESCE(fe.CadenaOriginal, '') AS CadenaOriginal,
           fe.NombreArchivo, fe.NumFactura, fe.NumSerie, fe.TipoComprobante,
           COALESCE(f.NumEmpresa, n.NumEmpresa, 0) AS NumEmpresa,
           COALESCE(f.Fecha_Emision, n.Fecha_Emision, fe.Fecha) AS Fecha_Emision,
           COALESCE(f.Concepto, n.Concepto, '') AS Concepto,
           COALESCE(f.NumUsuario, n.NumUsuario, 0) AS NumUsuario,
           fe.Cancelada, fe.FechaCancelacion, fe.Monto,
           COALESCE(f.MontoPagado, n.MontoPagado, 0) AS MontoPagado,
           fe.MetodoFacturacionE
    FROM FacturasElectronicas fe
    LEFT JOIN Facturas f
        ON fe.TipoComprobante = 'I' AND f.NumFactura = fe.NumFactura AND f.NumSerie = fe.NumSerie
    LEFT JOIN NotasCredito n
        ON fe.TipoComprobante = 'E' AND n.NumFactura = fe.NumFactura AND n.NumSerie = fe.NumSerie
    WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie
    ORDER BY fe.TipoComprobante = 'I' DESC LIMIT 1;
END$$

-- Electronic invoice data for printing (read only).
CREATE OR REPLACE PROCEDURE FE_CargarFacturaImprimirCFD(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT fe.NumFactura, fe.NumSerie, fe.TipoComprobante, fe.NumFacturaE, fe.SerieE, fe.NombreArchivo,
           fe.MetodoFacturacionE, fe.Cancelada
    FROM FacturasElectronicas fe
    WHERE fe.NumFactura = p_NumFactura AND fe.NumSerie = p_NumSerie
    ORDER BY fe.TipoComprobante = 'I' DESC;
END$$

-- Stores the stamp of a CFDI folio; a record already holding that folio takes its date.
CREATE OR REPLACE PROCEDURE FE_AsignarTimbrado(IN p_NumFacturaE INT, IN p_SerieE VARCHAR(25), IN p_UUID VARCHAR(40),
    IN p_FechaTimbrado DATETIME, IN p_FechaFactura DATETIME, IN p_SelloCFD TEXT, IN p_SelloSAT TEXT,
    IN p_Version VARCHAR(10), IN p_noCertificadoSAT VARCHAR(30))
BEGIN
    IF COALESCE(TRIM(p_UUID), '') = '' THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'EL TIMBRE NO TIENE UUID';
    END IF;
    INSERT INTO Timbres (SerieE, NumFacturaE, UUID, FechaTimbrado, FechaFactura, selloCFD, selloSAT, version,
        noCertificadoSAT)
    VALUES (COALESCE(TRIM(p_SerieE), ''), p_NumFacturaE, TRIM(p_UUID), p_FechaTimbrado, p_FechaFactura,
        TRIM(p_SelloCFD), TRIM(p_SelloSAT), COALESCE(TRIM(p_Version), '1.0'), COALESCE(TRIM(p_noCertificadoSAT), ''))
    ON DUPLICATE KEY UPDATE UUID = TRIM(p_UUID), FechaTimbrado = p_FechaTimbrado, FechaFactura = p_FechaFactura,
        selloCFD = TRIM(p_SelloCFD), selloSAT = TRIM(p_SelloSAT), version = COALESCE(TRIM(p_Version), '1.0'),
        noCertificadoSAT = COALESCE(TRIM(p_noCertificadoSAT), '');
    UPDATE FacturasElectronicas fe SET fe.Fecha = COALESCE(p_FechaFactura, fe.Fecha)
    WHERE fe.SerieE = COALESCE(TRIM(p_SerieE), '') AND fe.NumFacturaE = p_NumFacturaE;
END$$

-- ---------------------------------------------------------------------------------------------
-- Mail data
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE PROCEDURE FE_EnviarCFD_CargarDatosDeEnvio(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT c.Email AS email, CONCAT(fe.SerieE, fe.NumFacturaE) AS Factura,
           fe.NombreArchivo AS NombreArchivoPDF, fe.NombreArchivo AS NombreArchivoXML,
           f.NumFactura, fe.NumFacturaE, f.NumSerie, f.TipoFactura, e.PaginaWEB, c.RazonSocial, fe.SerieE
    FROM Facturas f
    JOIN FacturasElectronicas fe
        ON fe.NumFactura = f.NumFactura AND fe.NumSerie = f.NumSerie AND fe.TipoComprobante = 'I'
    JOIN Empresas c ON c.NumEmpresa = f.NumEmpresa
    LEFT JOIN (SELECT * FROM Emisor ORDER BY NumEmisor LIMIT 1) e ON 1 = 1
    WHERE f.NumFactura = p_NumFactura AND f.NumSerie = p_NumSerie;
END$$

CREATE OR REPLACE PROCEDURE FE_EnviarCFD_CargarDatosDeEnvioNC(IN p_NumFactura INT, IN p_NumSerie INT)
BEGIN
    SELECT c.Email AS email, CONCAT(fe.SerieE, fe.NumFacturaE) AS Factura,
           fe.NombreArchivo AS NombreArchivoPDF, fe.NombreArchivo AS NombreArchivoXML,
           n.NumFactura, fe.NumFacturaE, n.NumSerie, n.TipoFactura, e.PaginaWEB, c.RazonSocial, fe.SerieE
    FROM NotasCredito n
    JOIN FacturasElectronicas fe
        ON fe.NumFactura = n.NumFactura AND fe.NumSerie = n.NumSerie AND fe.TipoComprobante = 'E'
    JOIN Empresas c ON c.NumEmpresa = n.NumEmpresa
    LEFT JOIN (SELECT * FROM Emisor ORDER BY NumEmisor LIMIT 1) e ON 1 = 1
    WHERE n.NumFactura = p_NumFactura AND n.NumSerie = p_NumSerie;
END$$

-- ---------------------------------------------------------------------------------------------
-- Folio matching
-- ---------------------------------------------------------------------------------------------

-- Invoices whose RefID differs from their electronic folio.
CREATE OR REPLACE PROCEDURE FE_CargarIgualarFoliosConRefID()
BEGIN
    SELECT f.NumFactura, f.NumSerie, f.RefID, fe.NumFacturaE, fe.SerieE
    FROM Facturas f
    JOIN FacturasElectronicas fe
        ON fe.NumFactura = f.NumFactura AND fe.NumSerie = f.NumSerie AND fe.TipoComprobante = 'I'
    WHERE TRIM(f.RefID) <> CAST(fe.NumFacturaE AS CHAR)
    ORDER BY f.NumSerie, f.NumFactura;
END$$

-- Makes them match: the RefID takes the electronic folio (the signed folio stays as issued).
CREATE OR REPLACE PROCEDURE FE_IgualarFoliosConRefId()
BEGIN
    UPDATE Facturas f
    JOIN FacturasElectronicas fe
        ON fe.NumFactura = f.NumFactura AND fe.NumSerie = f.NumSerie AND fe.TipoComprobante = 'I'
    SET f.RefID = CAST(fe.NumFacturaE AS CHAR)
    WHERE TRIM(f.RefID) <> CAST(fe.NumFacturaE AS CHAR);
END$$

DELIMITER ;
