<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.NewsFeedFilter" %>
<%@ Register TagPrefix="club" TagName="ClubMembersBox" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubMembersBox.ascx" %>
<%@ Register TagPrefix="club" TagName="ClubMessage" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubMessage.ascx" %>
<%@ Register TagPrefix="club" TagName="ImageGalleryUpload" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ImageGalleryUpload.ascx" %>
<%@ Register TagPrefix="club" TagName="ImageGalleryView" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ImageGalleryView.ascx" %>
<%@ Register TagPrefix="club" TagName="SearchMember" Src="~/Templates/DemoSite/UserControls/ClubUserControls/SearchMember.ascx" %>
<%@ Register TagPrefix="club" TagName="SendInvitation" Src="~/Templates/DemoSite/UserControls/ClubUserControls/SendInvitation.ascx" %>
<div class="newsFeedFilter">
    <club:SendInvitation ID="SendInvitationBox" runat="server" />
    <club:SearchMember ID="SearchMemberBox" runat="server" />
    <club:ClubMembersBox ID="MembersBox" runat="server" />
    <club:ImageGalleryUpload ID="ImageGalleryUpload" runat="server" />
    <club:ImageGalleryView ID="ImageGallery" runat="server" />
    <club:ClubMessage ID="Message" runat="server" />
</div>
