<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.OpenIDConfirm" %>
<asp:Panel ID="panelOpenIdLogin" CssClass="openIdConfirm" runat="server">
    <asp:TextBox ID="txtEmail" runat="server" />
    <asp:RequiredFieldValidator ID="openidValidator" ControlToValidate="txtEmail" ValidationGroup="OpenIDConfirm" Display="Dynamic" runat="server" />
    <asp:RegularExpressionValidator ID="valEmail" ControlToValidate="txtEmail" ValidationGroup="OpenIDConfirm" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" Display="Dynamic" runat="server" />
    <asp:Button ID="btnLoginOpenID" Text="Confirm" OnClick="btnLoginOpenID_Click" ValidationGroup="OpenIDConfirm" runat="server" />
    <asp:HiddenField ID="txtClaimedIdentifier" runat="server" />
    <asp:HiddenField ID="txtFriendlyIdentifier" runat="server" />
</asp:Panel>
