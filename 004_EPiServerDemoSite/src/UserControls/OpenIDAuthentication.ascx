<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.OpenIDAuthentication" %>
<%-- Shown to visitors who are not signed in, and when the sign-in failed (ShowLoginDialog). --%>
<% if (!Request.IsAuthenticated || ShowLoginDialog) { %>
<asp:Panel ID="panelOpenIdLogin" CssClass="openIdLogin" runat="server">
    <asp:Label AssociatedControlID="txtOpenID" Text="Log in with OpenID" runat="server" />
    <asp:TextBox ID="txtOpenID" runat="server" />
    <asp:CustomValidator ID="openidValidator" ControlToValidate="txtOpenID" Display="Dynamic" runat="server" />
    <asp:Button ID="btnLoginOpenID" Text="Log in" OnClick="btnLoginOpenID_Click" runat="server" />
    <asp:HiddenField ID="txtUsername" runat="server" />
    <asp:HiddenField ID="txtUserID" runat="server" />
</asp:Panel>
<% } %>
