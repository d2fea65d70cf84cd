<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.InstantChangeImage" %>
<img id="<%= ImageTagClientId %>" src="<%= ImageUrl %>" alt="<%= ImageAlternateText %>" />
<div id="UploadContainer" runat="server">
    <div id="divUpload" runat="server"></div>
</div>
