<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Templates/DemoSite/Mobile/MasterPages/MobileMaster.master" Inherits="EPiServer.Templates.DemoSite.Mobile.Start" %>
<asp:Content ContentPlaceHolderID="MainBodyRegion" runat="server">
    <h1><%= Server.HtmlEncode(CurrentPage.GetPropertyValueString("Heading")) %></h1>
    <div class="mainBody"><%= CurrentPage.GetPropertyValueString("MainBody") %></div>
</asp:Content>
