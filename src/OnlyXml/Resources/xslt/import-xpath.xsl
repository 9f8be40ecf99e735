<?xml version="1.0" encoding="utf-8"?>
<!-- Reads an XPath library (.cwbx, written by export-xpath.xsl) back into the XmlSerializer form
     of the Expression table: its schema (the 29 columns in ExpressionHandler's order, primary key
     name plus group) and a diffgram holding one unchanged row per expression element. -->
<xsl:stylesheet version="1.0"
                xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:xs="http://www.w3.org/2001/XMLSchema"
                xmlns:msdata="urn:schemas-microsoft-com:xml-msdata"
                xmlns:diffgr="urn:schemas-microsoft-com:xml-diffgram-v1">

  <xsl:output method="xml" encoding="utf-8" indent="no"/>

  <xsl:template match="/xpath-library">
    <DataTable>
      <xs:schema id="NewDataSet">
        <xs:element name="NewDataSet" msdata:IsDataSet="true" msdata:MainDataTable="Expression" msdata:UseCurrentLocale="true">
          <xs:complexType>
            <xs:choice minOccurs="0" maxOccurs="unbounded">
              <xs:element name="Expression">
                <xs:complexType>
                  <xs:sequence>
                    <xs:element name="isvariable" type="xs:boolean" minOccurs="0" />
                    <xs:element name="name" type="xs:string" />
                    <xs:element name="group" type="xs:string" />
                    <xs:element name="fullexpression" type="xs:string" minOccurs="0" />
                    <xs:element name="recentvalue" type="xs:string" minOccurs="0" />
                    <xs:element name="context" type="xs:string" minOccurs="0" />
                    <xs:element name="comment" type="xs:string" minOccurs="0" />
                    <xs:element name="textStart" type="xs:int" minOccurs="0" />
                    <xs:element name="textLength" type="xs:int" minOccurs="0" />
                    <xs:element name="recentvalue0" type="xs:string" minOccurs="0" />
                    <xs:element name="recentvalue1" type="xs:string" minOccurs="0" />
                    <xs:element name="recentvalue2" type="xs:string" minOccurs="0" />
                    <xs:element name="recentvalue3" type="xs:string" minOccurs="0" />
                    <xs:element name="textStart0" type="xs:int" minOccurs="0" />
                    <xs:element name="textLength0" type="xs:int" minOccurs="0" />
                    <xs:element name="textStart1" type="xs:int" minOccurs="0" />
                    <xs:element name="textLength1" type="xs:int" minOccurs="0" />
                    <xs:element name="textStart2" type="xs:int" minOccurs="0" />
                    <xs:element name="textLength2" type="xs:int" minOccurs="0" />
                    <xs:element name="textStart3" type="xs:int" minOccurs="0" />
                    <xs:element name="textLength3" type="xs:int" minOccurs="0" />
                    <xs:element name="recenturi0" type="xs:string" minOccurs="0" />
                    <xs:element name="recenturi1" type="xs:string" minOccurs="0" />
                    <xs:element name="recenturi2" type="xs:string" minOccurs="0" />
                    <xs:element name="recenturi3" type="xs:string" minOccurs="0" />
                    <xs:element name="itemCount1" type="xs:int" minOccurs="0" />
                    <xs:element name="itemCount2" type="xs:int" minOccurs="0" />
                    <xs:element name="itemCount3" type="xs:int" minOccurs="0" />
                    <xs:element name="itemCount4" type="xs:int" minOccurs="0" />
                  </xs:sequence>
                </xs:complexType>
              </xs:element>
            </xs:choice>
          </xs:complexType>
          <xs:unique name="Constraint1" msdata:PrimaryKey="true">
            <xs:selector xpath=".//Expression" />
            <xs:field xpath="name" />
            <xs:field xpath="group" />
          </xs:unique>
        </xs:element>
      </xs:schema>
      <diffgr:diffgram>
        <NewDataSet>
          <xsl:for-each select="expression">
            <Expression msdata:rowOrder="{position() - 1}">
              <xsl:copy-of select="*"/>
            </Expression>
          </xsl:for-each>
        </NewDataSet>
      </diffgr:diffgram>
    </DataTable>
  </xsl:template>

</xsl:stylesheet>
