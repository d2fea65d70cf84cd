<%@ Page Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.ExtensionShadow" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body></body>
</html>
