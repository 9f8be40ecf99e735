<?xml version="1.0" encoding="utf-8"?>
<!-- Writes an XPath library (.cwbx) from the XmlSerializer form of the Expression table: one
     expression element per current row, holding that row's column elements (a null column is
     left out). The diffgr:before copies of changed or deleted rows are not written. -->
<xsl:stylesheet version="1.0"
                xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:diffgr="urn:schemas-microsoft-com:xml-diffgram-v1"
                exclude-result-prefixes="diffgr">

  <xsl:output method="xml" encoding="utf-8" indent="yes"/>

  <xsl:template match="/">
    <xpath-library>
      <xsl:for-each select="DataTable/diffgr:diffgram/*[namespace-uri() = '']/Expression">
        <expression>
          <xsl:for-each select="*">
            <xsl:element name="{local-name()}">
              <xsl:value-of select="."/>
            </xsl:element>
          </xsl:for-each>
        </expression>
      </xsl:for-each>
    </xpath-library>
  </xsl:template>

</xsl:stylesheet>
