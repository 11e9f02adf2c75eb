<?xml version="1.0" encoding="utf-8"?>
<!-- Turns Template\Program.xml into the style sheet that turns a panel template into a report:
     report/area (one per record type) /item (one per record, keyed by its key fields) /value. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
		xmlns:p="http://www.ge.com/security/2008/panelTemplateProgram"
		xmlns:out="urn:dl500:report-style-sheet" exclude-result-prefixes="p">
	<xsl:namespace-alias stylesheet-prefix="out" result-prefix="xsl"/>

	<xsl:template match="/p:panel-template-program">
		<out:stylesheet version="1.0">
			<out:param name="dbversion"/>
			<out:template match="/panel-template">
				<report dbversion="{{$dbversion}}">
					<xsl:apply-templates select="p:record"/>
				</report>
			</out:template>
		</out:stylesheet>
	</xsl:template>

	<xsl:template match="p:record">
		<area name="{@name}">
			<out:for-each select="record[@name='{@name}']">
				<item>
					<out:attribute name="key">
						<xsl:call-template name="key"/>
					</out:attribute>
					<xsl:for-each select="p:text|p:int[not(@key='true')]|p:bit|p:bin">
						<value name="{.}">
							<out:value-of select="field[@name='{.}']"/>
						</value>
					</xsl:for-each>
					<!-- A record of keys alone (a link) has its key as its one value, so that a link in one report alone differs. -->
					<xsl:if test="not(p:text|p:int[not(@key='true')]|p:bit|p:bin)">
						<value name="{@name}">
							<xsl:call-template name="key"/>
						</value>
					</xsl:if>
				</item>
			</out:for-each>
		</area>
	</xsl:template>

	<xsl:template name="key">
		<xsl:for-each select="p:index|p:int[@key='true']|p:ref[@record!='PANELS' and @record!='systems']">
			<xsl:if test="position() &gt; 1">
				<out:text>.</out:text>
			</xsl:if>
			<out:value-of select="field[@name='{.}']"/>
		</xsl:for-each>
	</xsl:template>
</xsl:stylesheet>
