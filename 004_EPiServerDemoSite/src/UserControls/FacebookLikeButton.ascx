<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.FacebookLikeButton" %>
<div class="fb-like <%= GetFacebookFaceCssClass() %>" data-href="<%= PageUrl %>" data-locale="<%= CurrentCulture %>"></div>
