<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.Image.Image" %>
<asp:HyperLink ID="imageLink" runat="server"><asp:Image ID="image" runat="server" /></asp:HyperLink>
