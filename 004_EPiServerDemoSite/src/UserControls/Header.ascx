<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.Header" %>
<%@ Register TagPrefix="site" TagName="TopMenu" Src="~/Templates/DemoSite/UserControls/TopMenu.ascx" %>
<div id="header">
    <a href="<%= StartPageUrl %>"><img src="<%= LogoImage %>" alt="" /></a>
    <site:TopMenu ID="TopMenu" runat="server" />
</div>
