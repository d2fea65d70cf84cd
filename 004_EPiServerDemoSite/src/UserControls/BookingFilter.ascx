<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.BookingFilter" %>
<div id="divInputFields" class="bookingFilter" runat="server">
    <div id="divCheckInDate" runat="server">
        <asp:Label ID="lblCheckInDate" AssociatedControlID="txtCheckInDate" runat="server" />
        <asp:TextBox ID="txtCheckInDate" runat="server" />
        <div id="CheckInDatePicker" runat="server"></div>
    </div>
    <div id="divCheckOut" runat="server">
        <asp:Label ID="lblCheckOutDate" AssociatedControlID="txtCheckOutDate" runat="server" />
        <asp:TextBox ID="txtCheckOutDate" runat="server" />
        <div id="CheckOutDatePicker" runat="server"></div>
    </div>
    <div class="<%= MarginAdultsStyle %>"><asp:DropDownList ID="ddlAdults" runat="server" /></div>
    <div id="divChildren" runat="server"><asp:DropDownList ID="ddlChildren" runat="server" /></div>
    <asp:LinkButton ID="btnGo" OnClick="btnGo_Click" runat="server"><%= Translate("/book/search") %></asp:LinkButton>
</div>
