<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.Templates.DemoSite.Mobile.UserControls.Footer" %>
<div id="footer"><%= Server.HtmlEncode(EPiServer.Configuration.Settings.Instance.SiteDisplayName) %></div>
