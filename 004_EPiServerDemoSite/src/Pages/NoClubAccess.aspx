<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Site.master" Inherits="EPiServer.DemoSite.Pages.NoClubAccess" %>
<%@ Register TagPrefix="club" TagName="NoClubAccess" Src="~/Templates/DemoSite/UserControls/ClubUserControls/NoClubAccess.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <club:NoClubAccess ID="NoAccess" runat="server" />
    <a href="<%= GetRedirectLink() %>"><%= Translate("/club/noclubaccessbody") %></a>
</asp:Content>
