<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubFile" %>
<%@ Register TagPrefix="club" TagName="ClubFileUpload" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubFileUpload.ascx" %>
<div class="clubFiles" data-service="<%= ServiceUrl %>">
    <ul class="fileList"></ul>
    <club:ClubFileUpload ID="ClubFileUpload" runat="server" />
</div>
