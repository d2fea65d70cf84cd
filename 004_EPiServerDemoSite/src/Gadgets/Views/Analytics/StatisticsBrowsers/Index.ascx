<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<%@ Import Namespace="System.Web.Mvc.Html" %>
<% Html.RenderPartial("~/Templates/DemoSite/Gadgets/Views/Analytics/Report.ascx", Model); %>
