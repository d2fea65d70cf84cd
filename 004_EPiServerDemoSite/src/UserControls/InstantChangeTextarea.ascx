<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.InstantChangeTextarea" %>
<textarea class="instantChangeTextarea" id="<%= ClientID %>" data-service="<%= ServiceUrl %>"><%= Server.HtmlEncode(InitValue ?? string.Empty) %></textarea>
