<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.PageTypeInformation" %>
<asp:Label ID="lblPageInfo" runat="server" />
<input type="hidden" id="inputHiddenDelete" runat="server" />
<p><asp:Label ID="lblPageTypes" runat="server" AssociatedControlID="cmbPageTypes" /> <asp:DropDownList ID="cmbPageTypes" runat="server" AutoPostBack="true" /></p>
<p><asp:Label ID="lblName" runat="server" AssociatedControlID="txtName" /> <asp:TextBox ID="txtName" runat="server" /></p>
<p><asp:Label ID="lblDescription" runat="server" AssociatedControlID="txtDescription" /> <asp:TextBox ID="txtDescription" runat="server" /></p>
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
