<?xml version="1.0" encoding="UTF-8"?>
<!-- Cadena original of a CFDI 3.2 (Anexo 20): ||v1|v2|...|| with the non-empty values in the SAT order,
     whitespace normalized; serie, folio, sello, noCertificado, certificado, Complemento and Addenda are left out. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:cfdi="http://www.sat.gob.mx/cfd/3">
  <xsl:output method="text" encoding="UTF-8"/>

  <xsl:template match="/">|<xsl:apply-templates select="cfdi:Comprobante"/>||</xsl:template>

  <xsl:template name="v">
    <xsl:param name="valor"/>
    <xsl:if test="normalize-space($valor) != ''">|<xsl:value-of select="normalize-space($valor)"/></xsl:if>
  </xsl:template>

  <xsl:template match="cfdi:Comprobante">
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@version"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@fecha"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@tipoDeComprobante"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@formaDePago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@condicionesDePago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@subTotal"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@Moneda"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@total"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@metodoDePago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@LugarExpedicion"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@NumCtaPago"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfdi:Emisor/@rfc"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfdi:Emisor/@nombre"/></xsl:call-template>
    <xsl:apply-templates select="cfdi:Emisor/cfdi:DomicilioFiscal"/>
    <xsl:apply-templates select="cfdi:Emisor/cfdi:ExpedidoEn"/>
    <xsl:for-each select="cfdi:Emisor/cfdi:RegimenFiscal">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@Regimen"/></xsl:call-template>
    </xsl:for-each>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfdi:Receptor/@rfc"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfdi:Receptor/@nombre"/></xsl:call-template>
    <xsl:apply-templates select="cfdi:Receptor/cfdi:Domicilio"/>
    <xsl:for-each select="cfdi:Conceptos/cfdi:Concepto">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@cantidad"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@unidad"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@noIdentificacion"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@descripcion"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@valorUnitario"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@importe"/></xsl:call-template>
    </xsl:for-each>
    <xsl:for-each select="cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@impuesto"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@importe"/></xsl:call-template>
    </xsl:for-each>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfdi:Impuestos/@totalImpuestosRetenidos"/></xsl:call-template>
    <xsl:for-each select="cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado">
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@impuesto"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@tasa"/></xsl:call-template>
      <xsl:call-template name="v"><xsl:with-param name="valor" select="@importe"/></xsl:call-template>
    </xsl:for-each>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="cfdi:Impuestos/@totalImpuestosTrasladados"/></xsl:call-template>
  </xsl:template>

  <xsl:template match="cfdi:DomicilioFiscal | cfdi:ExpedidoEn | cfdi:Domicilio">
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@calle"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@colonia"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@localidad"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@municipio"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@estado"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@pais"/></xsl:call-template>
    <xsl:call-template name="v"><xsl:with-param name="valor" select="@codigoPostal"/></xsl:call-template>
  </xsl:template>
</xsl:stylesheet>
