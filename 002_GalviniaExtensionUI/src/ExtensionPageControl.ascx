<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.ExtensionPageControl" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<EPiServerUI:SystemIFrame ID="ExtensionPageFrame" runat="server" />
<asp:HiddenField ID="ExtensionPagePropertyValueTransporter" runat="server" />
<asp:HiddenField ID="ExtensionPageDirty" runat="server" />
