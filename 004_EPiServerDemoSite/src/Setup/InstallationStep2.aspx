<%@ Page Language="C#" Inherits="EPiServer.DemoSite.Setup.InstallationStep2" %>
<html>
<body>
    <form id="aspnetForm" runat="server">
        <asp:Label ID="lblMessage" runat="server" />
    </form>
</body>
</html>
