<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Common.master" Inherits="EPiServer.DemoSite.Pages.ClubRegister" %>
<%@ Register TagPrefix="site" TagName="ClubRegister" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubRegister.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <site:ClubRegister ID="RegisterClubControl" runat="server" />
</asp:Content>
