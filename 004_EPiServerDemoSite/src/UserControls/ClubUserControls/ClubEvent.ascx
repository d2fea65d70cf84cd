<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubEvent" %>
<%@ Register TagPrefix="club" TagName="ClubEvents" Src="~/Templates/DemoSite/UserControls/ClubUserControls/ClubEvents.ascx" %>
<div class="clubEvent" data-service="<%= ServiceUrl %>" data-header="<%= Header %>" data-date="<%= EventDate %>" data-start="<%= StartTime %>" data-end="<%= EndTime %>" data-host="<%= HostedBy %>" data-location="<%= Location %>" data-description="<%= Description %>">
    <asp:HiddenField ID="hdfClubEventId" runat="server" />
    <% if (IsDisplayAddButton()) { %><input type="button" id="addEvent" value="Add event" /><% } %>
    <club:ClubEvents ID="ClubEventsControl" runat="server" />
</div>
