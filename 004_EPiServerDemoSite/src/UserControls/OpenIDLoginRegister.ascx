<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.OpenIDLoginRegister" %>
<%-- Shown while it holds an OpenID with no account (filled from the claims that came back with it), and when the confirm step sends the visitor here (ShowOpenIdRegister). --%>
<% if (ShowOpenIdRegister || !string.IsNullOrEmpty(hdfClaimedIdentifier.Value)) { %>
<asp:Panel ID="pnlRegister" CssClass="openIdRegister" runat="server">
    <p>Or make an account for <%= Server.HtmlEncode(hdfFriendlyIdentifier.Value) %> with these details.</p>
    <asp:Label ID="lblFirstName" AssociatedControlID="txtFirstName" Text="First name" runat="server" /><asp:TextBox ID="txtFirstName" runat="server" />
    <asp:RequiredFieldValidator ID="valFirstName" ControlToValidate="txtFirstName" ValidationGroup="OpenIDRegister" Display="Dynamic" runat="server" />
    <asp:Label ID="lblLastName" AssociatedControlID="txtLastName" Text="Last name" runat="server" /><asp:TextBox ID="txtLastName" runat="server" />
    <asp:RequiredFieldValidator ID="valLastName" ControlToValidate="txtLastName" ValidationGroup="OpenIDRegister" Display="Dynamic" runat="server" />
    <asp:Label ID="lblEmail" AssociatedControlID="txtEmail" Text="E-mail" runat="server" /><asp:TextBox ID="txtEmail" runat="server" />
    <asp:RequiredFieldValidator ID="valRequiredEmail" ControlToValidate="txtEmail" ValidationGroup="OpenIDRegister" Display="Dynamic" runat="server" />
    <asp:RegularExpressionValidator ID="valEmail" ControlToValidate="txtEmail" ValidationGroup="OpenIDRegister" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" Display="Dynamic" runat="server" />
    <asp:Button ID="btnRegister" Text="Register" OnClick="btnRegister_Click" ValidationGroup="OpenIDRegister" runat="server" />
    <asp:HiddenField ID="hdfBirthDate" runat="server" /><asp:HiddenField ID="hdfGender" runat="server" /><asp:HiddenField ID="hdfCountry" runat="server" />
    <asp:HiddenField ID="hdfNickname" runat="server" /><asp:HiddenField ID="hdfCulture" runat="server" /><asp:HiddenField ID="hdfLanguage" runat="server" />
    <asp:HiddenField ID="hdfMailAddress" runat="server" /><asp:HiddenField ID="hdfPostalCode" runat="server" /><asp:HiddenField ID="hdfTimeZone" runat="server" />
    <asp:HiddenField ID="hdfClaimedIdentifier" runat="server" /><asp:HiddenField ID="hdfFriendlyIdentifier" runat="server" />
</asp:Panel>
<% } %>
