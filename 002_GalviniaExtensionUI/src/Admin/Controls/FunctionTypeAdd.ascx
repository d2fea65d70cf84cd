<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.FunctionTypeAdd" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<div id="messageContainer" runat="server" visible="false"></div>
<h2><asp:Label ID="lblSubject" runat="server" /></h2>
<p><asp:Label ID="lblDescription" runat="server" /></p>
<EPiServerUI:TabStrip ID="tabStrip" runat="server" TargetID="tabPanel" />
<asp:Panel ID="tabPanel" runat="server" />
<asp:Repeater ID="epiPageList" runat="server">
    <ItemTemplate>
        <%# Server.HtmlEncode(((EPiServer.Core.PageData)Container.DataItem).PageName) %> [<%# ((EPiServer.Core.PageData)Container.DataItem).PageLink %>]<br />
    </ItemTemplate>
</asp:Repeater>
