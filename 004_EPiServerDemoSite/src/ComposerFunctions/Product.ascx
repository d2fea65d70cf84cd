<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.Product" %>
<%@ Register TagPrefix="site" TagName="ImageBackflip" Src="~/Templates/DemoSite/UserControls/ImageBackflip.ascx" %>
<div class="product">
    <site:ImageBackflip ID="FlipImages" runat="server" />
    <h3><%= GetTitle() %></h3>
    <div><%= GetText() %></div>
    <asp:HyperLink ID="Link" runat="server"><%= Translate("/book/details") %></asp:HyperLink>
</div>
