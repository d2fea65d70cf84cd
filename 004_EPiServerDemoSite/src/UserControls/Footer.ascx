<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.Footer" %>
<%@ Register TagPrefix="site" TagName="FooterPageList" Src="~/Templates/DemoSite/UserControls/FooterPageList.ascx" %>
<div id="footer">
    <site:FooterPageList PageLinkProperty="FooterLinks" runat="server" />
</div>
