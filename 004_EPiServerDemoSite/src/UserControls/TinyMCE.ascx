<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.TinyMCE" %>
<asp:TextBox ID="tinyMceTextArea" TextMode="MultiLine" runat="server" />
