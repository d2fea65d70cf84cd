<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.InstantChangeClubDescription" %>
<h2><a href="<%= ClubPageLink %>"><%= ClubName %></a></h2>
<div class="clubDescription" data-service="<%= ServiceUrl %>"><%= ClubDescription %></div>
