<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Templates/DemoSite/MasterPages/Site.master" Inherits="EPiServer.DemoSite.Pages.Contact" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<asp:Content ContentPlaceHolderID="BookingFormRegion" runat="server">
    <Extension:ExtensionContentArea ID="BookingFormArea" Description="Booking form" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BannerRegion" runat="server">
    <Extension:ExtensionContentArea ID="BannerArea" Description="Banner" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="NavigationRegion" runat="server">
    <Extension:ExtensionContentArea ID="Navigation01Area" Description="Navigation 1" runat="server" />
    <Extension:ExtensionContentArea ID="Navigation02Area" Description="Navigation 2" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <Extension:ExtensionContentArea ID="RightMenu" Description="Right menu" runat="server" />
</asp:Content>
