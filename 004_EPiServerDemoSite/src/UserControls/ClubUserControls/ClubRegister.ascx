<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubRegister" %>
<asp:Panel ID="pnlRegisterClub" CssClass="registerClub" runat="server">
    <asp:ValidationSummary ID="validationSummary" ValidationGroup="RegisterClub" runat="server" />
    <asp:TextBox ID="Email" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredEmail" ControlToValidate="Email" ValidationGroup="RegisterClub" Display="None" ErrorMessage="Email is required" runat="server" />
    <asp:RegularExpressionValidator ID="EmailFormat" ControlToValidate="Email" ValidationGroup="RegisterClub" Display="None" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" ErrorMessage="Email is not valid" runat="server" />
    <asp:TextBox ID="Password" TextMode="Password" runat="server" />
    <asp:RequiredFieldValidator ID="valPassword" ControlToValidate="Password" ValidationGroup="RegisterClub" Display="None" ErrorMessage="Password is required" runat="server" />
    <asp:Button ID="Confirm" Text="Register the club" OnClick="Confirm_Click" ValidationGroup="RegisterClub" runat="server" />
</asp:Panel>
