<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.ClubEvents.ClubEvents" %>
<h2><%= Server.HtmlEncode(Heading) %></h2>
<asp:Repeater ID="ListEvents" runat="server">
    <HeaderTemplate><ul class="clubEvents"></HeaderTemplate>
    <ItemTemplate><li><%# Eval("StartDate", "{0:d}") %> <%# Eval("Header") %></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<a class="<%= ShowAllEvents %>" href="<%= ClubEventUrl %>"><%= Translate("/club/event/defaultheading") %></a>
