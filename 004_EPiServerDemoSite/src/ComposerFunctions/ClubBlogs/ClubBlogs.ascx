<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.ClubBlogs.ClubBlogs" %>
<h2><%= Server.HtmlEncode(Heading) %></h2>
<asp:Repeater ID="ListBlogs" runat="server">
    <HeaderTemplate><ul class="clubBlogs"></HeaderTemplate>
    <ItemTemplate><li><a href="<%# GetEntryNavigateUrl((int)Eval("ID")) %>"><%# Eval("Header") %></a></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<a class="<%= ShowAllNotices %>" href="<%= ClubBlogUrl %>"><%= Translate("/club/clubblogcontentfunction/blogs") %></a>
