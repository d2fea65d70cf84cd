<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Templates/DemoSite/MasterPages/Site.master" Inherits="EPiServer.DemoSite.Pages.Standard" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<%@ Register TagPrefix="site" TagName="Summary" Src="~/Templates/DemoSite/UserControls/Summary.ascx" %>
<asp:Content ContentPlaceHolderID="NavigationRegion" runat="server">
    <Extension:ExtensionContentArea ID="NavigationArea" Description="Navigation" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <Extension:ExtensionContentArea ID="MainArea" Description="Main" runat="server" />
    <site:Summary runat="server" />
</asp:Content>
