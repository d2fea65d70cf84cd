<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.ClubRegister" %>
<asp:Panel ID="pnlRegisterClub" DefaultButton="Confirm" runat="server">
    <asp:ValidationSummary ID="validationSummary" ValidationGroup="RegisterClub" runat="server" />
    <asp:Label AssociatedControlID="Email" runat="server"><%= Translate("/club/registerclub/email") %></asp:Label>
    <asp:TextBox ID="Email" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredEmail" ControlToValidate="Email" ValidationGroup="RegisterClub" Display="None" runat="server" />
    <asp:RegularExpressionValidator ID="EmailFormat" ControlToValidate="Email" ValidationGroup="RegisterClub" Display="None" ValidationExpression="^[^@\s]+@[^@\s]+$" runat="server" />
    <asp:Label AssociatedControlID="Password" runat="server"><%= Translate("/club/registerclub/password") %></asp:Label>
    <asp:TextBox ID="Password" TextMode="Password" runat="server" />
    <asp:RequiredFieldValidator ID="valPassword" ControlToValidate="Password" ValidationGroup="RegisterClub" Display="None" runat="server" />
    <asp:Button ID="Confirm" OnClick="Confirm_Click" ValidationGroup="RegisterClub" Text="OK" runat="server" />
</asp:Panel>
