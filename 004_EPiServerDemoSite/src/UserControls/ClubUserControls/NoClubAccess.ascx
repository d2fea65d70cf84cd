<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.NoClubAccess" %>
<p class="noClubAccess"><%= Translate("/club/noaccess") %></p>
