<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.EditPageControl" %>
<%@ Register TagPrefix="ExtensionEdit" Namespace="Galvinia.Extension.UI.Edit.Controls" Assembly="Galvinia.Extension.UI" %>
<ExtensionEdit:PropertyDataForm ID="EditForm" runat="server" />
