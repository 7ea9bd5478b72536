<?xml version="1.0" encoding="utf-8"?>
<!-- The document without its namespaces: every element and attribute by its local name, text and comments as they are. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="*">
    <xsl:element name="{local-name()}">
      <xsl:apply-templates select="@* | node()" />
    </xsl:element>
  </xsl:template>
  <xsl:template match="@*">
    <xsl:attribute name="{local-name()}">
      <xsl:value-of select="." />
    </xsl:attribute>
  </xsl:template>
  <xsl:template match="comment() | processing-instruction()">
    <xsl:copy />
  </xsl:template>
</xsl:stylesheet>
