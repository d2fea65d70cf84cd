<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.Summary" %>
<div id="SmartBannerIdentifier" class="summary" runat="server">
    <div id="SummaryContainer" runat="server"><%= BookingType %></div>
</div>
