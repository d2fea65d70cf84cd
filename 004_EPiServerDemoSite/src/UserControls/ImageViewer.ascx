<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ImageViewer" %>
<div id="ImageContainer" class="imageViewer" runat="server">
    <img class="mainImage" src="<%= DefaultImageUrl %>" alt="" />
    <asp:Repeater ID="ImageThumbnailCollection" runat="server">
        <ItemTemplate><img class="thumbnail" src="<%# Container.DataItem %>" alt="" /></ItemTemplate>
    </asp:Repeater>
    <div id="DetailsButtonContainer" runat="server"><a href="<%= ProductDetailsLinkUrl %>"><%= DetailsButtonLabel %></a></div>
    <div id="BookButtonContainer" runat="server"><a href="<%= BookingPageLinkUrl %>"><%= BookingButtonLabel %></a></div>
</div>
