<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubFileUpload" %>
<div class="clubFileUpload" data-service="<%= ServiceUrl %>UploadClubFile"><input type="file" name="clubFile" /></div>
