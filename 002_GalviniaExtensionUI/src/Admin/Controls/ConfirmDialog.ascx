<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.ConfirmDialog" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<ComponentArt:Dialog ID="oDialog" runat="server">
    <span id="spnTitle" runat="server"></span>
    <span id="spnValue" runat="server"></span>
    <span id="spnMessage" runat="server"></span>
    <input type="checkbox" id="chkPrompt" runat="server" />
    <asp:Button ID="btnOK" runat="server" Text="OK" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" />
</ComponentArt:Dialog>
