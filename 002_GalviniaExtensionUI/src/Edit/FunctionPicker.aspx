<%@ Page Language="C#" AutoEventWireup="true" Inherits="Galvinia.Extension.UI.Edit.FunctionPicker" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
    <script type="text/javascript">
        function enableSelectButton() { document.getElementById('selectButton').disabled = false; }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TreeView ID="pageTree" runat="server" />
        <asp:TreeView ID="functionTree" runat="server" />
        <input type="button" id="selectButton" value="OK" disabled="disabled"
            onclick="window.returnValue = [selectedPage, selectedPageName, selectedFunction || '', selectedFunctionName].join('|'); window.close();" />
    </form>
</body>
</html>
