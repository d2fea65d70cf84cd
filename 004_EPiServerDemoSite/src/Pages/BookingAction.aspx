<%@ Page Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.Pages.BookingAction" %>
<!DOCTYPE html>
<html>
<head runat="server"><title><%= Server.HtmlEncode(CurrentPage.PageName) %></title></head>
<body>
<div id="bookingCompleted" visible="false" runat="server">
    <h1><%= Server.HtmlEncode(CurrentPage.GetPropertyValueString("Heading")) %></h1>
    <dl>
        <dt><%= Translate("/book/summary/reservationnumber") %></dt><dd class="reservationNumber"><%= ReservationNumber %></dd>
        <dt><%= Translate("/book/summary/reservedfor") %></dt><dd><%= Server.HtmlEncode(FullName) %></dd>
        <dt><%= Translate("/book/summary/contactinfo") %></dt><dd><%= Server.HtmlEncode(Email) %> <%= Server.HtmlEncode(PhoneNumber) %></dd>
        <dt><%= Translate("/book/summary/selecteddates") %></dt><dd><%= SelectedDatesString %></dd>
        <dt><%= Translate("/book/summary/selectedroom") %></dt><dd><%= Server.HtmlEncode(SelectedRoomString) %></dd>
        <dt><%= Translate("/book/summary/totalprice") %></dt><dd><%= TotalPriceString %></dd>
    </dl>
    <% if (BookingType == EPiServer.DemoSite.BookingType.Conference) { %>
    <p><%= Translate("/book/mail/clublink") %> <a href="<%= Server.HtmlEncode(ClubRegisterPageLink) %>"><%= Translate("/book/registerclub") %></a></p>
    <% } %>
    <p class="error"><%= Server.HtmlEncode(ErrorMessage) %></p>
</div>
<div id="bookingFailed" visible="false" runat="server">
    <p><%= Translate("/book/summary/bookingfailed") %></p>
    <p class="error"><%= Server.HtmlEncode(ErrorMessage) %></p>
</div>
</body>
</html>
