<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.ExtensionDialog" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<ComponentArt:Dialog ID="oDialog" runat="server">
    <span id="SpanTitle" runat="server"></span>
    <iframe id="ExtensionDialogInnerFrame" runat="server"></iframe>
    <asp:CheckBox ID="chkSaveAsGlobalFunction" runat="server" Text='<%# TranslateText("SaveAsGlobalFunction") %>' />
</ComponentArt:Dialog>
