<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ImageGalleryView" %>
<%@ Register TagPrefix="site" TagName="CommentList" Src="~/Templates/DemoSite/UserControls/CommentList.ascx" %>
<ul class="imageGallery">
<asp:Repeater ID="ImageThubnails" runat="server">
    <ItemTemplate><li data-imageid="<%# Eval("ID") %>"><%# Server.HtmlEncode((string)Eval("Name") ?? string.Empty) %></li></ItemTemplate>
</asp:Repeater>
</ul>
<site:CommentList ID="ImageGalleryComment" EntityType="Image" runat="server" />
