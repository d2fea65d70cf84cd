<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Templates/DemoSite/Mobile/MasterPages/MobileMaster.master" Inherits="EPiServer.Templates.DemoSite.Mobile.OrdinaryPage" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainBodyRegion" runat="server">
    <h1><%= Server.HtmlEncode(Heading) %></h1>
    <img id="OrdinaryImage" alt="" runat="server" />
    <EPiServer:Property ID="Property2" PropertyName="MainBody" runat="server" />
    <EPiServer:PageList ID="PagesList" PageLinkProperty="PageLink" runat="server">
        <HeaderTemplate><ul class="pages"></HeaderTemplate>
        <ItemTemplate><li><a href="<%# Container.CurrentPage.LinkURL %>"><%# Server.HtmlEncode(Container.CurrentPage.PageName) %></a></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </EPiServer:PageList>
</asp:Content>
