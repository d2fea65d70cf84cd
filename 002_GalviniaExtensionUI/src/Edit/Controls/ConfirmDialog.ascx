<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.ConfirmDialog" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="ExtensionUI" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension.UI" %>
<ComponentArt:Dialog ID="oDialog" runat="server">
    <span id="spnTitle" runat="server"></span>
    <img id="imgIcon" runat="server" alt="" />
    <span id="spnValue" runat="server"></span>
    <asp:CheckBox ID="chkPrompt" runat="server" />
    <ExtensionUI:ExtensionToolButton ID="btnOK" runat="server" Text="OK" />
    <ExtensionUI:ExtensionToolButton ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" />
</ComponentArt:Dialog>
