-- Sample rows for trying LanbeTro and for its tests: settings, one issuer, one customer, an
-- electronic series with the test certificate (tests/certificados.sh), and invoices with lines and
-- taxes. Paths are relative to the service's working folder (C:/... resolves there under Mono).
-- Passwords are stored as hex (Configuracion.ConvertToHex): 3132333435363738 61 = "12345678a".
INSERT INTO Configuracion (Variable, Valor) VALUES
 ('1METODOFACTURACION', 'VELLARO'), ('CODIGOPRODUCTO', 'LB-12-345-678'),
 ('RUTAXML', 'C:/temp/xml'), ('RUTAPDF', 'C:/temp/pdf'), ('RUTABITACORA', 'C:/temp/bitacora'),
 ('URLWS', 'http://127.0.0.1:8090/'), ('RUTACERTIFICADO', 'C:/temp/certificados/cliente.pfx'),
 ('PASSCERTIFICADO', '313233343536373861'), ('ADJUNTARREPORTE', 'NO'),
 ('SMTPHOST', '127.0.0.1'), ('SMTPPORT', '2525'), ('SMTPSSL', '0'), ('TIMEOUTMAIL', '20'),
 ('EMAIL', 'facturas@gasolinera.example'), ('EMAILNOMBRE', 'Facturacion Electronica'),
 ('EMAILUSER', 'facturas'), ('EMAILPASS', '636C617665'),
 ('REGIMENESFISCALES', 'REGIMEN GENERAL DE LEY PERSONAS MORALES'), ('MONEDAS', 'PESOS');

INSERT INTO Emisor (NumEmisor, RazonSocial, Direccion, Colonia, Ciudad, Municipio, Estado, Pais, CodigoPostal, RFC, Telefono)
VALUES (1, 'GASOLINERA DE PRUEBA SA DE CV', 'AV. REFORMA 100', 'CENTRO', 'MONTERREY', 'MONTERREY', 'NUEVO LEON', 'MEXICO', '64000', 'GPR010101AB1', '8181818181');

INSERT INTO Empresas (NumEmpresa, RazonSocial, Direccion, Colonia, Ciudad, Estado, Pais, CodigoPostal, RFC, Email)
VALUES (1, 'TRANSPORTES DEL NORTE SA DE CV', 'CALLE HIDALGO 25', 'OBRERA', 'SALTILLO', 'COAHUILA', 'MEXICO', '25000', 'TNO020202CD2', 'compras@transportes.example'),
       (2, 'CLIENTE SIN CORREO SA', 'CALLE JUAREZ 1', 'CENTRO', 'MONTERREY', 'NUEVO LEON', 'MEXICO', '64000', 'CSC030303EF3', '');

INSERT INTO Series (NumSerie, Serie, SerieE) VALUES (1, 'A', 'A');

INSERT INTO SeriesElectronicas (SerieE, FolioInicial, FolioFinal, anoAprobacion, noAprobacion, RutaCertificado, RutaKEY, PassKEY,
  RutaRPT, VersionCFD, ExpedidoCalle, ExpedidoColonia, ExpedidoCiudad, ExpedidoMunicipio, ExpedidoEstado, ExpedidoCodigoPostal)
VALUES ('A', 1, 1000, 2012, 12345, 'C:/temp/certificados/csd.cer', 'C:/temp/certificados/csd.key', '313233343536373861',
  'C:/ConfigFE/FacturaElectronica.rpt', 22, 'CARRETERA NACIONAL KM 5', 'LAS TORRES', 'MONTERREY', 'MONTERREY', 'NUEVO LEON', '64900');

INSERT INTO Facturas (NumFactura, NumSerie, NumEmpresa, RefID, Fecha_Emision, Moneda, SubTotal, IVA, TotalIVA, Total)
VALUES (1, 1, 1, '1', '2012-12-10 10:30:00', 'PESOS', 1000, 16, 160, 1160),
       (2, 1, 2, '2', '2012-12-11 12:00:00', 'PESOS', 500, 16, 80, 580);
INSERT INTO FacturasConceptos (NumFactura, NumSerie, Cantidad, Unidad, Descripcion, PrecioUnitario, Importe)
VALUES (1, 1, 40, 'LITRO', 'GASOLINA MAGNA', 12.5, 500), (1, 1, 2, 'PIEZA', 'ACEITE MOTOR 1L', 250, 500),
       (2, 1, 40, 'LITRO', 'DIESEL', 12.5, 500);
INSERT INTO FacturasImpuestos (NumFactura, NumSerie, TipoAplicacionImpuesto, TipoImpuesto, Tasa, Total)
VALUES (1, 1, 1, 'IVA', 16, 160), (2, 1, 1, 'IVA', 16, 80);

-- A second sales series (NumSerie 2) on a CFDI 3.2 series, stamped through the providers' stand-in
-- (scripts/servicios.sh) with the same test certificate; its account password "clave" in hex.
-- Invoice 3 is on it.
INSERT INTO Series (NumSerie, Serie, SerieE) VALUES (2, 'T', 'T');

INSERT INTO SeriesElectronicas (SerieE, FolioInicial, FolioFinal, anoAprobacion, noAprobacion, RutaCertificado, RutaKEY, PassKEY,
  RutaRPT, VersionCFD, ExpedidoCalle, ExpedidoColonia, ExpedidoCiudad, ExpedidoMunicipio, ExpedidoEstado, ExpedidoCodigoPostal,
  urlWS, Usuario, Clave, Contrato)
VALUES ('T', 1, 1000, 2012, 0, 'C:/temp/certificados/csd.cer', 'C:/temp/certificados/csd.key', '313233343536373861',
  'C:/ConfigFE/FacturaElectronica.rpt', 32, 'CARRETERA NACIONAL KM 5', 'LAS TORRES', 'MONTERREY', 'MONTERREY', 'NUEVO LEON', '64900',
  'http://127.0.0.1:8090', 'GPR010101AB1', '636C617665', 'CONTRATO-1');

INSERT INTO Facturas (NumFactura, NumSerie, NumEmpresa, RefID, Fecha_Emision, Moneda, SubTotal, IVA, TotalIVA, Total)
VALUES (3, 2, 1, '3', '2012-12-12 09:00:00', 'PESOS', 750, 16, 120, 870);
INSERT INTO FacturasConceptos (NumFactura, NumSerie, Cantidad, Unidad, Descripcion, PrecioUnitario, Importe)
VALUES (3, 2, 60, 'LITRO', 'GASOLINA PREMIUM', 12.5, 750);
INSERT INTO FacturasImpuestos (NumFactura, NumSerie, TipoAplicacionImpuesto, TipoImpuesto, Tasa, Total)
VALUES (3, 2, 1, 'IVA', 16, 120);
