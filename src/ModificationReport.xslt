<?xml version="1.0" encoding="utf-8"?>
<!-- HTML report of a check: the reference file's XML as RefFileChecker annotates it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:param name="currentDateTime"/>

  <xsl:template match="/SipModificationChecker">
    <html>
      <head>
        <title>SipModificationChecker Report</title>
      </head>
      <body>
        <h1>SipModificationChecker Report</h1>
        <p>Rating: <b><xsl:value-of select="@rating"/></b></p>
        <p>Reference file created: <xsl:value-of select="date"/></p>
        <p>Checked: <xsl:value-of select="@execDate"/></p>
        <p>Report created: <xsl:value-of select="$currentDateTime"/></p>
        <xsl:if test="@xmlFileModified = 'true'">
          <p><b>WARNING: Reference file was manually modified.</b></p>
        </xsl:if>
        <table border="1">
          <tr><th>Name</th><th>Path</th><th>Status</th><th>Rating</th><th>Found</th></tr>
          <xsl:for-each select="file">
            <tr>
              <td><xsl:value-of select="name"/></td>
              <td><xsl:value-of select="path"/></td>
              <td><xsl:value-of select="@status"/></td>
              <td><xsl:value-of select="@rating"/></td>
              <td>
                <xsl:for-each select="found">
                  <xsl:value-of select="@path"/> (location: <xsl:value-of select="@location"/>, content: <xsl:value-of select="@content"/>)<br/>
                </xsl:for-each>
              </td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
