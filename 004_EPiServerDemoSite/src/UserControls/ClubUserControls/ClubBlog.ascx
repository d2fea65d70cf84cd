<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubBlog" %>
<%@ Register TagPrefix="club" TagName="EditBlogEntry" Src="~/Templates/DemoSite/UserControls/ClubUserControls/EditBlogEntry.ascx" %>
<div class="clubBlog" data-clubid="<%= ClubID %>" data-entryurl="<%= BlogEntryPageUrlPattern %>">
    <h2><%= Server.HtmlEncode(ClubHeader) %></h2>
    <ul class="blogEntries"></ul>
    <club:EditBlogEntry ID="MyBlogEntry" ServiceUrl="/Templates/DemoSite/Services/BlogService.svc/" runat="server" />
</div>
