<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.HorizontalLine" %>
<hr class="<%= SeparatorCssClass %>" />
