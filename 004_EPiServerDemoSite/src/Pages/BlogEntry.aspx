<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Community.master" Inherits="EPiServer.DemoSite.Pages.BlogEntry" %>
<%@ Register TagPrefix="club" TagName="BlogEntry" Src="~/Templates/DemoSite/UserControls/ClubUserControls/BlogEntry.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <club:BlogEntry ID="ucBlogEntry" runat="server" />
</asp:Content>
