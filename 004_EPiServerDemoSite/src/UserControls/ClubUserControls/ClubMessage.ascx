<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubMessage" %>
<div class="clubWall" data-url="<%= CurrentClubUrl %>">
    <textarea id="wallMessage"></textarea> <input type="button" id="postWall" value="Post" />
</div>
<ul class="newsFeed">
<asp:Repeater ID="FeedList" runat="server">
    <ItemTemplate>
        <li class="feedItem feed<%# Eval("ItemType") %>" data-entityid="<%# Eval("EntityID") %>" data-itemtype="<%# (int)Eval("ItemType") %>">
            <img class="newsFeedAvatar" src="<%# Eval("AuthorAvatarUrl") %>" alt="" />
            <span class="author"><%# Server.HtmlEncode((string)Eval("AuthorFullName") ?? string.Empty) %></span>
            <span class="posted"><%# Eval("PostedDate") %></span>
            <div class="content"><%# GetFeedItemContent((EPiServer.DemoSite.Services.ClubNewsFeedItem)Container.DataItem) %><%# GenerateLinkToProduct((EPiServer.DemoSite.Services.ClubNewsFeedItem)Container.DataItem) %></div>
            <%# IsDisplayAbuseButton((EPiServer.DemoSite.Services.ClubNewsFeedItem)Container.DataItem) ? "<a class=\"reportAbuse\" href=\"#\">Report</a>" : "" %>
            <%# IsDisplayRemoveButton((EPiServer.DemoSite.Services.ClubNewsFeedItem)Container.DataItem) ? "<a class=\"remove\" href=\"#\">Remove</a>" : "" %>
        </li>
    </ItemTemplate>
</asp:Repeater>
</ul>
