<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Site.master" Inherits="EPiServer.DemoSite.Pages.JoinClubPage" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <asp:Label ID="errorMessage" CssClass="error" Visible="false" runat="server" />
</asp:Content>
