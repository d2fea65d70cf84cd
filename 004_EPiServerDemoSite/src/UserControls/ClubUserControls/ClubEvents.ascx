<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubEvents" %>
<%@ Register TagPrefix="club" TagName="Attendees" Src="~/Templates/DemoSite/UserControls/ClubUserControls/Attendees.ascx" %>
<ul class="clubEvents" data-service="<%= ServiceUrl %>">
<asp:Repeater ID="EventList" OnItemDataBound="EventList_OnItemDataBound" runat="server">
    <ItemTemplate>
        <li id="<%# PrefixId %><%# Eval("EventID") %>">
            <h3><%# Server.HtmlEncode((string)Eval("EventTitle") ?? string.Empty) %></h3>
            <span class="period"><%# Eval("PostedLongDate") %> <%# Eval("PeriodTime") %></span>
            <span class="host"><%# Server.HtmlEncode((string)Eval("HostedBy") ?? string.Empty) %></span>, <span class="location"><%# Server.HtmlEncode((string)Eval("Location") ?? string.Empty) %></span>
            <div class="content"><%# Eval("HtmlContent") %></div>
            <%# IsDisplayAttendButton((EPiServer.DemoSite.Services.ClubEventItem)Container.DataItem) ? "<a class=\"attend\" href=\"#\">Attend</a>" : "" %>
            <%# HasAccessRight((EPiServer.DemoSite.Services.ClubEventItem)Container.DataItem) ? "<a class=\"edit\" href=\"#\">Edit</a> <a class=\"remove\" href=\"#\">Remove</a>" : "" %>
            <club:Attendees ID="AttendeeList" runat="server" />
        </li>
    </ItemTemplate>
</asp:Repeater>
</ul>
