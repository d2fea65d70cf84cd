<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Templates/DemoSite/MasterPages/Site.master" Inherits="EPiServer.DemoSite.Pages.Start" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<asp:Content ContentPlaceHolderID="BannerRegion" runat="server">
    <Extension:ExtensionContentArea ID="BannerArea" Description="Banner" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="NavigationRegion" runat="server">
    <Extension:ExtensionContentArea ID="NavigationArea" Description="Navigation" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <Extension:ExtensionContentArea ID="MainArea" Description="Main" runat="server" />
</asp:Content>
