<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.Templates.DemoSite.Mobile.UserControls.MainMenu" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<EPiServer:PageList ID="Menu" runat="server">
    <HeaderTemplate><ul id="mainmenu"></HeaderTemplate>
    <ItemTemplate><li class="<%# GetSelectedCss(Container.CurrentPage) %>"><a href="<%# Container.CurrentPage.LinkURL %>"><%# Server.HtmlEncode(Container.CurrentPage.PageName) %></a></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</EPiServer:PageList>
