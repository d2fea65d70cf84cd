<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Community.master" Inherits="EPiServer.DemoSite.Pages.ClubBlog" %>
<%@ Register TagPrefix="club" TagName="ClubBlog" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubBlog.ascx" %>
<%@ Register TagPrefix="club" TagName="ClubInfo" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubInfo.ascx" %>
<%@ Register TagPrefix="club" TagName="ClubFile" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubFile.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <club:ClubBlog ID="Blogs" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="SecondaryBodyRegion" runat="server">
    <club:ClubInfo ID="clubInfo" runat="server" />
    <club:ClubFile ID="filePanel" runat="server" />
</asp:Content>
