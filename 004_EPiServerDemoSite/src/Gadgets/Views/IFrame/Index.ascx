<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<%@ Import Namespace="EPiServer.DemoSite.Gadgets.Models.IFrame" %>
<% var settings = (Settings)Model; %>
<% if (!string.IsNullOrEmpty(settings.FrameSource)) { %>
<iframe src="<%= Html.AttributeEncode(settings.FrameSource) %>"></iframe>
<% } %>
<a href="<%= Url.Action("Configure") %>">Edit</a>
