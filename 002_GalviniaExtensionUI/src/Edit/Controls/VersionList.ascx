<%@ Control Language="C#" AutoEventWireup="true" Inherits="Galvinia.Extension.UI.Edit.Controls.VersionList" %>
<script type="text/javascript">var VersionListMode = '<%= Mode %>';</script>
<script type="text/xml" id="VersionListLanguageBranches"><%= LanguageBranchXmlData %></script>
<script type="text/xml" id="VersionListVersions"><%= VersionXmlData %></script>
