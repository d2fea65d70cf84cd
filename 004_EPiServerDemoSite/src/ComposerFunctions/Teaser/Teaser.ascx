<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.Teaser.Teaser" %>
<div id="teaserArea" class="teaser" runat="server">
    <a href="<%= NavigateUrl %>"><img id="teaserImage" runat="server" />
    <% if (DisplayHeading) { %><span class="heading"><%= Heading %></span><% } %></a>
</div>
