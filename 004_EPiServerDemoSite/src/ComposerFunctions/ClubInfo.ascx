<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.ClubInfo" %>
<%@ Register TagPrefix="site" TagName="InstantChangeImage" Src="~/Templates/DemoSite/UserControls/InstantChangeImage.ascx" %>
<div class="clubInfo">
    <site:InstantChangeImage ID="instantChangeImage" runat="server" />
    <h2><a href="<%= ClubPageLink %>"><%= DisplayClub == null ? "" : Server.HtmlEncode(DisplayClub.Header) %></a></h2>
    <div><%= DisplayClub == null ? "" : DisplayClub.Body %></div>
</div>
