<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubInfo" %>
<%@ Register TagPrefix="club" TagName="InstantChangeClubDescription" Src="~/Templates/DemoSite/UserControls/ClubUserControls/InstantChangeClubDescription.ascx" %>
<%@ Register TagPrefix="site" TagName="InstantChangeImage" Src="~/Templates/DemoSite/UserControls/InstantChangeImage.ascx" %>
<div class="clubInfo">
    <site:InstantChangeImage ID="instantChangeImage" runat="server" />
    <club:InstantChangeClubDescription ID="instantChangeClubDescription" runat="server" />
</div>
