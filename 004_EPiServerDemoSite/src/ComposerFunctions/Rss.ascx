<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.Rss" %>
<asp:Literal ID="ErrorMessage" Visible="false" runat="server" />
<asp:Repeater ID="RssList" runat="server">
    <HeaderTemplate><ul class="rss"></HeaderTemplate>
    <ItemTemplate>
        <li><a href="<%# XPath("link") %>"><%# XPath("title") %></a>
            <% if (ShowPublishedDate) { %><span class="date"><%# ParsePublishedDate((string)XPath("pubDate")) %></span><% } %>
            <% if (ShowDescription) { %><div><%# XPath("description") %></div><% } %></li>
    </ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
