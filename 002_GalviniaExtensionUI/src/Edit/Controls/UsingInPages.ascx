<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.UsingInPages" %>
<asp:DataGrid ID="pageList" runat="server" AutoGenerateColumns="false" ShowHeader="false">
    <Columns>
        <asp:TemplateColumn>
            <ItemTemplate><%# Server.HtmlEncode(Eval("PageName", "{0}")) %> [<%# Eval("PageLink", "{0}") %>]</ItemTemplate>
        </asp:TemplateColumn>
    </Columns>
</asp:DataGrid>
