<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.OpenIDConfirm" %>
<%-- Shown when the community bar opens it (an OpenID with no account came back) and while its own checks refuse the e-mail. --%>
<% if (ShowConfirmDialog || !openidValidator.IsValid || !valEmail.IsValid) { %>
<asp:Panel ID="panelOpenIdLogin" CssClass="openIdConfirm" runat="server">
    <p>No account uses <%= Server.HtmlEncode(txtFriendlyIdentifier.Value) %> yet. Confirm your e-mail address to get one.</p>
    <asp:Label AssociatedControlID="txtEmail" Text="E-mail" runat="server" />
    <asp:TextBox ID="txtEmail" runat="server" />
    <asp:RequiredFieldValidator ID="openidValidator" ControlToValidate="txtEmail" ValidationGroup="OpenIDConfirm" ErrorMessage="Enter your e-mail address." Display="Dynamic" runat="server" />
    <asp:RegularExpressionValidator ID="valEmail" ControlToValidate="txtEmail" ValidationGroup="OpenIDConfirm" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" ErrorMessage="The e-mail address is not valid." Display="Dynamic" runat="server" />
    <asp:Button ID="btnLoginOpenID" Text="Confirm" OnClick="btnLoginOpenID_Click" ValidationGroup="OpenIDConfirm" runat="server" />
    <asp:HiddenField ID="txtClaimedIdentifier" runat="server" />
    <asp:HiddenField ID="txtFriendlyIdentifier" runat="server" />
</asp:Panel>
<% } %>
