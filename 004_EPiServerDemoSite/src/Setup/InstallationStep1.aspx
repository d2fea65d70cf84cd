<%@ Page Language="C#" Inherits="EPiServer.DemoSite.Setup.InstallationStep1" %>
<html>
<body>
    <form id="aspnetForm" runat="server">
        <asp:Label ID="lblMessage" runat="server" />
        <asp:Button ID="btnFinish" runat="server" Text="Install" OnClick="DoSetup" />
    </form>
</body>
</html>
