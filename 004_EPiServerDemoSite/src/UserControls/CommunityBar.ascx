<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.CommunityBar" %>
<%@ Register TagPrefix="site" TagName="ProfilePanel" Src="~/Templates/DemoSite/UserControls/ProfilePanel.ascx" %>
<%@ Register TagPrefix="site" TagName="OpenIDAuthentication" Src="~/Templates/DemoSite/UserControls/OpenIDAuthentication.ascx" %>
<%@ Register TagPrefix="site" TagName="OpenIDConfirm" Src="~/Templates/DemoSite/UserControls/OpenIDConfirm.ascx" %>
<%@ Register TagPrefix="site" TagName="OpenIDLoginRegister" Src="~/Templates/DemoSite/UserControls/OpenIDLoginRegister.ascx" %>
<div id="communityBar" data-service="/Templates/DemoSite/Services/CommunityProfile.svc/">
<% if (CurrentUser == null) { %>
    <asp:Panel ID="LoginPanel" CssClass="loginPanel" runat="server">
        <input type="text" id="loginUsername" /> <input type="password" id="loginPassword" />
        <input type="checkbox" id="loginRemember" />
        <asp:Button ID="LoginButton" Text="Log in" OnClientClick="return false;" runat="server" />
        <asp:Button ID="ForgotButton" Text="Forgot password" OnClientClick="return false;" runat="server" />
    </asp:Panel>
    <asp:Panel ID="RegisterPanel" CssClass="registerPanel" runat="server">
        <input type="text" id="registerEmail" /> <input type="password" id="registerPassword" />
        <asp:Button ID="RegisterButton" Text="Register" OnClientClick="return false;" runat="server" />
    </asp:Panel>
<% } else { %>
    <span class="userName"><%= Server.HtmlEncode(CurrentUser.Alias ?? CurrentUser.UserName) %></span>
    <asp:LinkButton ID="logOutButton" Text="Log out" OnClick="logOutButton_OnClick" runat="server" />
<% } %>
    <site:ProfilePanel ID="ProfileSettingPanel" runat="server" />
    <site:OpenIDAuthentication ID="ucOpenIDAuthentication" runat="server" />
    <site:OpenIDConfirm ID="ucOpenIDConfirm" OnConfirmCanceled="ucOpenIDConfirm_ConfirmCanceled" runat="server" />
    <site:OpenIDLoginRegister ID="ucOpenIDRegister" runat="server" />
</div>
