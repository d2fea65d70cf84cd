<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.BlogEntry" %>
<%@ Register TagPrefix="site" TagName="CommentList" Src="~/Templates/DemoSite/UserControls/CommentList.ascx" %>
<div class="blogEntry">
    <div id="backLink" runat="server"><a href="<%= GetBlogUrl() %>">Back to the blog</a></div>
    <h2><asp:Literal ID="litEntryTitle" runat="server" /></h2>
    <p class="entryInfo"><%= Server.HtmlEncode(AuthorName) %>, <%= CurrentEntry == null ? "" : PostedDate %>, <%= CurrentEntry == null ? "" : NumViews %></p>
    <div class="entryBody"><asp:Literal ID="litEntryContent" runat="server" /></div>
    <asp:LinkButton ID="lbReportEntry" OnCommand="ReportEntity_Command" CommandName="entry" Text="Report abuse" runat="server" />
    <site:CommentList ID="ucBlogComment" EntityType="BlogEntry" runat="server" />
</div>
