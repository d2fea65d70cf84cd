<%@ Page Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.Pages.Booking" %>
<%@ Register TagPrefix="site" TagName="BookingFilter" Src="~/Templates/DemoSite/UserControls/BookingFilter.ascx" %>
<%@ Register TagPrefix="site" TagName="BookingSearchResultList" Src="~/Templates/DemoSite/UserControls/BookingSearchResultList.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title><%= Server.HtmlEncode(CurrentPage.PageName) %></title></head>
<body>
<h1><%= Server.HtmlEncode(CurrentPage.PageName) %></h1>
<form id="aspnetForm" runat="server">
    <site:BookingFilter ID="BookingFilter" runat="server" />
</form>
<%-- The result list is outside the page's form: each product has its own form posting to the booking action page. --%>
<site:BookingSearchResultList ID="BookingSearchResultList" runat="server" />
</body>
</html>
