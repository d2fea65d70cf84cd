<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ImageBackflip" %>
<a href="<%= LinkUrl %>"><div id="ImageContainer" class="imageBackflip" runat="server"></div></a>
