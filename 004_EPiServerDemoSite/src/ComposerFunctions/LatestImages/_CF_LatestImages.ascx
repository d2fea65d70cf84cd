<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.LatestImages.LatestImages" %>
<h2><%= Server.HtmlEncode(Heading) %></h2>
<asp:Repeater ID="ImageList" runat="server">
    <HeaderTemplate><ul class="latestImages"></HeaderTemplate>
    <ItemTemplate><li><%# Eval("Name") %> <a href="<%# GetClubLink((EPiServer.Community.ImageGallery.Image)Container.DataItem) %>"><%# GetClubHeader((EPiServer.Community.ImageGallery.Image)Container.DataItem) %></a></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
