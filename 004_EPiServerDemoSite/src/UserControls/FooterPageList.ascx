<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.FooterPageList" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<h3><%= Server.HtmlEncode(Heading) %></h3>
<EPiServer:PageList ID="epiPageList" runat="server">
    <HeaderTemplate><ul></HeaderTemplate>
    <ItemTemplate><li><a href="<%# Container.CurrentPage.LinkURL %>"><%# Server.HtmlEncode(Container.CurrentPage.PageName) %></a></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</EPiServer:PageList>
