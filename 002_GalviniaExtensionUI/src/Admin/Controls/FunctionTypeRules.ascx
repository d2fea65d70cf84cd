<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.FunctionTypeRules" %>
<input type="hidden" id="inputHiddenDelete" runat="server" />
<asp:UpdatePanel ID="updatePanelList" runat="server">
    <ContentTemplate>
        <asp:Label ID="lblSubjectCAList" runat="server" />
        <asp:CheckBox ID="chkSelectCA" runat="server" AutoPostBack="true" />
        <asp:TreeView ID="treeViewCAL" runat="server" OnTreeNodeCheckChanged="treeViewCAL_TreeNodeCheckChanged" />
        <div id="containerTreeCFL" runat="server">
            <asp:Label ID="lblSubjectCFList" runat="server" />
            <asp:CheckBox ID="chkSelectCF" runat="server" AutoPostBack="true" />
            <asp:TreeView ID="treeViewCFL" runat="server" OnTreeNodeCheckChanged="treeViewCFL_TreeNodeCheckChanged" />
        </div>
    </ContentTemplate>
</asp:UpdatePanel>
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
