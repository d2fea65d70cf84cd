<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.RelatedActivities.RelatedActivities" %>
<asp:Repeater ID="ItemList" runat="server">
    <HeaderTemplate><ul class="relatedActivities"></HeaderTemplate>
    <ItemTemplate><li><a href="<%# Eval("ProductUrl") %>"><img src="<%# Eval("Thumbnail") %>" alt="" /><%# Eval("Header") %></a><div><%# Eval("Body") %></div></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
