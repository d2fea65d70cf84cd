<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.PageTypeList" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" TagName="PageTypeAdd" Src="PageTypeAdd.ascx" %>
<asp:Panel ID="pageTypeListPanel" runat="server">
    <EPiServerUI:ToolButton ID="btnAddPageType" runat="server" Text="Add page type" CausesValidation="false" />
    <asp:GridView ID="gridPageType" runat="server" AutoGenerateColumns="false" OnDataBinding="SetHeaders">
        <Columns>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandName="MoveUp" CommandArgument='<%# Eval("ID", "{0}") %>' OnCommand="SortPageType" CausesValidation="false" Text='<%# TranslateText("MoveUp") %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandName="MoveDown" CommandArgument='<%# Eval("ID", "{0}") %>' OnCommand="SortPageType" CausesValidation="false" Text='<%# TranslateText("MoveDown") %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="Name" />
            <asp:BoundField DataField="Description" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandArgument='<%# Eval("ID", "{0}") %>' OnCommand="OnEditPageType" CausesValidation="false" Text='<%# TranslateText("Edit") %>' />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Panel>
<asp:PlaceHolder runat="server">
    <Extension:PageTypeAdd ID="pageTypeAdd" runat="server" Visible="false" />
</asp:PlaceHolder>
