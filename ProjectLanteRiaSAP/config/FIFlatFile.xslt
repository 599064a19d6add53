<?xml version="1.0" encoding="utf-8"?>
<!-- The flat file of the FI actuals export: one line per actual, fields separated by semicolons. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="text" encoding="utf-8" />
	<xsl:template match="/Actuals">
		<xsl:for-each select="Actual">
			<xsl:value-of select="SAPCONumber" />;<xsl:value-of select="ResourceSAPID" />;<xsl:value-of select="PeriodStart" />;<xsl:value-of select="PeriodFinish" />;<xsl:value-of select="ActualValue" />;<xsl:value-of select="/Actuals/ActualsUnit" /><xsl:text>&#10;</xsl:text>
		</xsl:for-each>
	</xsl:template>
</xsl:stylesheet>
