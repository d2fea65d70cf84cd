<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.SearchMember" %>
<div class="searchMember"><input type="text" id="searchMemberQuery" /> <input type="button" id="searchMemberButton" value="Search" /></div>
