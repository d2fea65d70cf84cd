<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Templates/DemoSite/MasterPages/Product.master" Inherits="EPiServer.DemoSite.Pages.AccommodationProduct" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<%@ Register TagPrefix="site" TagName="ImageViewer" Src="~/Templates/DemoSite/UserControls/ImageViewer.ascx" %>
<%@ Register TagPrefix="site" TagName="FacebookLikeButton" Src="~/Templates/DemoSite/UserControls/FacebookLikeButton.ascx" %>
<%@ Register TagPrefix="site" TagName="CommentList" Src="~/Templates/DemoSite/UserControls/CommentList.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h1><%= Server.HtmlEncode(Heading) %></h1>
    <site:ImageViewer ID="PhotoViewer" runat="server" />
    <div class="mainBody"><%= MainBody %></div>
    <site:FacebookLikeButton ID="FacebookLikeButton" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="SecondaryBodyRegion" runat="server">
    <site:CommentList ID="ucBlogComment" EntityType="PageEntity" runat="server" />
</asp:Content>
