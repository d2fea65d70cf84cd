<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.CommentList" %>
<div class="commentList" data-entitytype="<%= EntityType %>" data-entityid="<%= EntityID %>" data-service="<%= ServiceUrl %>"></div>
