<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.Attendees" %>
<div class="attendees" data-eventid="<%= CurrentEventID %>"><span class="count"><%= NumberOfAttendees %></span>
<asp:Repeater ID="AttendeesList" runat="server">
    <ItemTemplate><span class="attendee" data-userid="<%# Eval("UserID") %>"><%# Server.HtmlEncode((string)Eval("DisplayName") ?? string.Empty) %></span></ItemTemplate>
</asp:Repeater>
</div>
