<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.ExtensionCategoryAdd" %>
<div id="messageContainer" runat="server" visible="false"></div>
<h2><asp:Label ID="lblSubject" runat="server" /></h2>
<input type="hidden" id="hiddenCategoryID" runat="server" />
<input type="hidden" id="hiddenParentCategoryID" runat="server" />
<asp:Label ID="lblName" runat="server" AssociatedControlID="txtName" Text='<%# Galvinia.Extension.UI.Globalization.TranslateText("/admin/categories/tablename", false) %>' />
<asp:TextBox ID="txtName" runat="server" />
<asp:Label ID="lblDescription" runat="server" AssociatedControlID="txtDescription" Text='<%# Galvinia.Extension.UI.Globalization.TranslateText("/admin/categories/tabledescription", false) %>' />
<asp:TextBox ID="txtDescription" runat="server" />
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
