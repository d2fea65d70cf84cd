<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.FunctionTypeList" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" TagName="FunctionTypeAdd" Src="FunctionTypeAdd.ascx" %>
<asp:Panel ID="functionTypeListPanel" runat="server">
    <EPiServerUI:ToolButton ID="btnAddFunctionType" runat="server" Text="Add block type" CausesValidation="false" />
    <asp:GridView ID="gridFunctionType" runat="server" AutoGenerateColumns="false">
        <Columns>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandName="MoveUp" CommandArgument='<%# Eval("FunctionTypeID", "{0}") %>' OnCommand="SortFunctionType" CausesValidation="false" Text='<%# TranslateText("MoveUp") %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandName="MoveDown" CommandArgument='<%# Eval("FunctionTypeID", "{0}") %>' OnCommand="SortFunctionType" CausesValidation="false" Text='<%# TranslateText("MoveDown") %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="Name" HeaderText="Name" />
            <asp:BoundField DataField="Description" HeaderText="Description" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandArgument='<%# Eval("FunctionTypeID", "{0}") %>' OnCommand="OnEditFunctionType" CausesValidation="false" Text='<%# TranslateText("Edit") %>' />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Panel>
<Extension:FunctionTypeAdd ID="functionTypeAdd" runat="server" Visible="false" />
