<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.Listing.Listing" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<h2><%= Server.HtmlEncode(ListHeading) %></h2>
<EPiServer:PageList ID="EPiPageList" runat="server">
    <HeaderTemplate><ul class="listing"></HeaderTemplate>
    <ItemTemplate><li><a href="<%# Container.CurrentPage.LinkURL %>"><%# Server.HtmlEncode(GetPageHeading(Container.CurrentPage)) %></a>
        <%# DisplayDate ? "<span class=\"date\">" + GetFormattedDate(Container.CurrentPage) + "</span>" : "" %></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</EPiServer:PageList>
