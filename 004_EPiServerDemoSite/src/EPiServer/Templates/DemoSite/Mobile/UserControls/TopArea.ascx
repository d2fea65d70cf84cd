<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.Templates.DemoSite.Mobile.UserControls.TopArea" %>
<div id="top"><asp:HyperLink ID="StartLink" runat="server" /></div>
