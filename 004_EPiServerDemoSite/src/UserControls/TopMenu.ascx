<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.TopMenu" %>
<ul id="topMenu">
<asp:Repeater ID="Menu" OnItemDataBound="Menu_OnItemDataBound" runat="server">
    <ItemTemplate>
        <li><a href="<%# ((EPiServer.Core.PageData)Container.DataItem).LinkURL %>"><%# Server.HtmlEncode(((EPiServer.Core.PageData)Container.DataItem).PageName) %></a>
            <div id="divSub" class="sub" visible="false" runat="server"></div>
        </li>
    </ItemTemplate>
</asp:Repeater>
</ul>
