<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.MessageBox" %>
<span id="spnTitle" runat="server"></span>
<span id="spnValue" runat="server"></span>
