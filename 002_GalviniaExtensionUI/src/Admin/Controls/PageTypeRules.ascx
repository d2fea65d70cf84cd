<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.PageTypeRules" %>
<input type="hidden" id="inputHiddenDelete" runat="server" />
<asp:UpdatePanel ID="updatePanelList" runat="server">
    <ContentTemplate>
        <asp:CheckBox ID="selectAll" runat="server" AutoPostBack="true" OnCheckedChanged="selectAll_CheckedChanged" Text='<%# TranslateText("SelectAll") %>' />
        <asp:TreeView ID="treeView" runat="server" OnTreeNodeCheckChanged="treeView_TreeNodeCheckChanged" />
    </ContentTemplate>
</asp:UpdatePanel>
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
