<%@ Page Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.EditGlobalFunction" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <div id="messageContainer" runat="server" visible="false"></div>
        <div id="linkContainer" runat="server" visible="false"><a href="<%= GetEditGlobalUrl() %>" target="_top"><%= TranslateText("EditGlobalFunction") %></a></div>
        <div id="actionLinks" runat="server"></div>
        <asp:HiddenField ID="fid" runat="server" />
        <asp:HiddenField ID="fwid" runat="server" />
        <Extension:ExtensionContentArea ID="MainArea" Description="Main" runat="server" />
    </form>
</body>
</html>
