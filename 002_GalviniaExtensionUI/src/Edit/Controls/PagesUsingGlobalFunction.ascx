<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.PagesUsingGlobalFunction" %>
<asp:Repeater ID="UsingPages" runat="server" OnDataBinding="UsingPages_DataBinding">
    <ItemTemplate>
        <div><%# GetPageLink((EPiServer.Core.PageData)Container.DataItem) %></div>
    </ItemTemplate>
</asp:Repeater>
