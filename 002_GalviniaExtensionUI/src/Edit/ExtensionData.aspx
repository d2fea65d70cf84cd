<%@ Page Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.ExtensionData" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body></body>
</html>
