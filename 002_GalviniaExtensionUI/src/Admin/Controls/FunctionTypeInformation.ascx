<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.FunctionTypeInformation" %>
<input type="hidden" id="inputHiddenDelete" runat="server" />
<p><asp:Label ID="lblName" runat="server" AssociatedControlID="txtName" /> <asp:TextBox ID="txtName" runat="server" /></p>
<p><asp:Label ID="lblDescription" runat="server" AssociatedControlID="txtDescription" /> <asp:TextBox ID="txtDescription" runat="server" /></p>
<p><asp:Label ID="lblURLControl" runat="server" AssociatedControlID="txtURLControl" /> <asp:TextBox ID="txtURLControl" runat="server" /></p>
<p><asp:Label ID="lblCategory" runat="server" /></p>
<asp:TreeView ID="treeCategory" runat="server" />
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
