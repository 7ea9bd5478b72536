<?xml version="1.0" encoding="utf-8"?>
<!-- The XML document as HTML: each element with its attributes and text, its children indented below it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <html>
      <body style="font-family: monospace">
        <xsl:apply-templates select="*" />
      </body>
    </html>
  </xsl:template>
  <xsl:template match="*">
    <div style="margin-left: 1em">
      <xsl:text>&lt;</xsl:text>
      <xsl:value-of select="name()" />
      <xsl:for-each select="@*">
        <xsl:text> </xsl:text>
        <xsl:value-of select="name()" />
        <xsl:text>="</xsl:text>
        <xsl:value-of select="." />
        <xsl:text>"</xsl:text>
      </xsl:for-each>
      <xsl:text>&gt;</xsl:text>
      <xsl:apply-templates select="node()" />
      <xsl:text>&lt;/</xsl:text>
      <xsl:value-of select="name()" />
      <xsl:text>&gt;</xsl:text>
    </div>
  </xsl:template>
</xsl:stylesheet>
