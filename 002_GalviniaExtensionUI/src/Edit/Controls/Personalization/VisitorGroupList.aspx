<%@ Page Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.Personalization.VisitorGroupList" %>
<asp:Repeater ID="repeaterAvailableVisitorGroupList" runat="server">
    <ItemTemplate>
        <div><%# Server.HtmlEncode(Eval("Name", "{0}")) %></div>
    </ItemTemplate>
</asp:Repeater>
