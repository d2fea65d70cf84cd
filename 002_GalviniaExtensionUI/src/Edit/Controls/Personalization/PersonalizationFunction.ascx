<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.Personalization.PersonalizationFunction" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<Extension:ExtensionContentArea ID="PersonalizationArea" Description="Personalization" runat="server" />
