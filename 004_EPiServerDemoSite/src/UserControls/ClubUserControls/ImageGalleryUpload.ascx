<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ImageGalleryUpload" %>
<div id="ImageGalleryUploadContainer" class="imageGalleryUpload" data-service="<%# UploadServiceUrl %>" runat="server">
    <input type="file" name="galleryImage" />
    <input type="button" id="btnUpload" value="Upload" runat="server" />
</div>
