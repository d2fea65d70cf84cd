<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<%@ Import Namespace="EPiServer.DemoSite.Gadgets.Models.IFrame" %>
<% var settings = (Settings)Model; %>
<form method="post" action="<%= Url.Action("StoreConfiguration") %>">
    <%= Html.AntiForgeryToken("IFrame") %>
    <input type="text" name="FrameSource" value="<%= Html.AttributeEncode(settings.FrameSource) %>" />
    <input type="submit" value="Save" />
</form>
