<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.InstantChangeImage" %>
<img id="<%= ImageTagClientId %>" src="<%= ImageUrl %>" alt="<%= ImageAlternateText %>" />
<div id="UploadContainer" runat="server">
    <span class="uploadSettings" data-service="<%= UploadServiceUrl %>" data-object="<%= ObjectIdToUpload %>" data-access="<%= HasUploadAccessRight %>"></span>
    <div id="divUpload" runat="server"></div>
</div>
