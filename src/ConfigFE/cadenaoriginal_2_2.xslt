<?xml version="1.0" encoding="UTF-8"?>
<!-- Cadena original of a CFD 2.2 (Anexo 20): ||v1|v2|...|| with the non-empty values in the SAT order,
     whitespace normalized; sello, noCertificado, certificado, Complemento and Addenda are left out. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:cfd="http://www.sat.gob.mx/cfd/2">
  <xsl:output method="text" encoding="UTF-8"/>

  <xsl:template match="/">|<xsl:apply-templates select="cfd:Comprobante"/>||</xsl:template>

  <xsl:template name="v">
    <xsl:param name="valor"/>
    <xsl:if test="normalize-space($valor) != ''">|<xsl:value-of select="normalize-space($valor)"/></xsl:if>
  </xsl:template>

  <xsl:template match="cfd:Comprobante">
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@version"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@serie"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@folio"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@fecha"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@noAprobacion"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@anoAprobacion"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@tipoDeComprobante"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@formaDePago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@condicionesDePago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@subTotal"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@descuento"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@Moneda"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@total"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@metodoDePago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@LugarExpedicion"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@NumCtaPago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfd:Emisor/@rfc"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfd:Emisor/@nombre"/></xsl:call-template>
    <xsl:apply-templates select="cfd:Emisor/cfd:DomicilioFiscal"/>
    <xsl:apply-templates select="cfd:Emisor/cfd:ExpedidoEn"/>
    <xsl:for-each select="cfd:Emisor/cfd:RegimenFiscal">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@Regimen"/></xsl:call-template>
    </xsl:for-each>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfd:Receptor/@rfc"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfd:Receptor/@nombre"/></xsl:call-template>
    <xsl:apply-templates select="cfd:Receptor/cfd:Domicilio"/>
    <xsl:for-each select="cfd:Conceptos/cfd:Concepto">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@cantidad"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@unidad"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@noIdentificacion"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@descripcion"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@valorUnitario"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@importe"/></xsl:call-template>
    </xsl:for-each>
    <xsl:for-each select="cfd:Impuestos/cfd:Retenciones/cfd:Retencion">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@impuesto"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@importe"/></xsl:call-template>
    </xsl:for-each>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfd:Impuestos/@totalImpuestosRetenidos"/></xsl:call-template>
    <xsl:for-each select="cfd:Impuestos/cfd:Traslados/cfd:Traslado">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@impuesto"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@tasa"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@importe"/></xsl:call-template>
    </xsl:for-each>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfd:Impuestos/@totalImpuestosTrasladados"/></xsl:call-template>
  </xsl:template>

  <xsl:template match="cfd:DomicilioFiscal | cfd:ExpedidoEn | cfd:Domicilio">
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@calle"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@noExterior"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@noInterior"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@colonia"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@localidad"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@referencia"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@municipio"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@estado"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@pais"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@codigoPostal"/></xsl:call-template>
  </xsl:template>
</xsl:stylesheet>
