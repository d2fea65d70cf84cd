<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Site.master" Inherits="EPiServer.DemoSite.Pages.ClubRegister" %>
<%@ Register TagPrefix="club" TagName="ClubRegister" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubRegister.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <club:ClubRegister ID="RegisterClubControl" runat="server" />
</asp:Content>
