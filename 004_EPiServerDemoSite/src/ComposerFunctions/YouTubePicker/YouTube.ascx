<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.YouTubePicker.YouTube" %>
<asp:PlaceHolder ID="placeHolder" runat="server">
    <object width="<%= Width %>" height="<%= Height %>"><param name="movie" value="<%= YouTubeLink %>" /><embed src="<%= YouTubeLink %>" type="application/x-shockwave-flash" width="<%= Width %>" height="<%= Height %>" /></object>
</asp:PlaceHolder>
