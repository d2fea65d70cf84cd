<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Community.master" Inherits="EPiServer.DemoSite.Pages.ClubHome" %>
<%@ Register TagPrefix="club" TagName="NewsFeedFilter" Src="~/Templates/DemoSite/UserControls/ClubUserControls/NewsFeedFilter.ascx" %>
<%@ Register TagPrefix="club" TagName="ClubInfo" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubInfo.ascx" %>
<%@ Register TagPrefix="club" TagName="ClubFile" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubFile.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h1><%= ClubName %></h1>
    <club:NewsFeedFilter ID="Filter" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="SecondaryBodyRegion" runat="server">
    <club:ClubInfo ID="clubInfo" runat="server" />
    <club:ClubFile ID="filePanel" runat="server" />
</asp:Content>
