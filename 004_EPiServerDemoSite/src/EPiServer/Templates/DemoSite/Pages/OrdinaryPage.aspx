<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Templates/DemoSite/MasterPages/Site.master" Inherits="EPiServer.Templates.DemoSite.Pages.OrdinaryPage" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h1><EPiServer:Property ID="Property1" PropertyName="PageName" runat="server" /></h1>
    <img id="OrdinaryImage" alt="" runat="server" />
    <EPiServer:Property ID="Property2" PropertyName="MainBody" runat="server" />
    <EPiServer:Property ID="Property3" PropertyName="SecondaryBody" runat="server" />
    <EPiServer:PageList ID="PagesList" PageLinkProperty="PageLink" runat="server">
        <HeaderTemplate><ul class="pages"></HeaderTemplate>
        <ItemTemplate><li><a href="<%# Container.CurrentPage.LinkURL %>"><%# Server.HtmlEncode(Container.CurrentPage.PageName) %></a></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </EPiServer:PageList>
</asp:Content>
