<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.FunctionTypeProperties" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<input type="hidden" id="inputHiddenDelete" runat="server" />
<asp:GridView ID="dataGrid" runat="server" AutoGenerateColumns="false" OnDataBinding="SetHeaders">
    <Columns>
        <asp:BoundField DataField="Name" />
        <asp:BoundField DataField="EditCaption" />
        <asp:TemplateField>
            <ItemTemplate><%# Eval("Type.Name", "{0}") %></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField>
            <ItemTemplate>
                <asp:LinkButton runat="server" CommandName="MoveUp" CommandArgument='<%# Eval("ID", "{0}") %>' OnCommand="SortProperty" CausesValidation="false" Text='<%# Galvinia.Extension.UI.Globalization.TranslateText("/admin/categories/moveup", false) %>' />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField>
            <ItemTemplate>
                <asp:LinkButton runat="server" CommandName="MoveDown" CommandArgument='<%# Eval("ID", "{0}") %>' OnCommand="SortProperty" CausesValidation="false" Text='<%# Galvinia.Extension.UI.Globalization.TranslateText("/admin/categories/movedown", false) %>' />
            </ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField>
            <ItemTemplate>
                <asp:LinkButton runat="server" CommandArgument='<%# Eval("ID", "{0}") %>' OnCommand="OnEditFunctionProperty" CausesValidation="false" Text='<%# Galvinia.Extension.UI.Globalization.TranslateText("/button/edit", false) %>' />
            </ItemTemplate>
        </asp:TemplateField>
    </Columns>
</asp:GridView>
<EPiServerUI:ToolButton ID="btnAddFunctionProperty" runat="server" Text="Add property" CausesValidation="false" />
<div id="innerProperty" runat="server"></div>
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
