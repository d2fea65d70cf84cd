<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubMembersBox" %>
<div class="clubMembersBox"><ul class="members"></ul></div>
