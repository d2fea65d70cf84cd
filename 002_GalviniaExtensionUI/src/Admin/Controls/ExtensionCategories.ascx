<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.ExtensionCategories" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" TagName="ExtensionCategoryAdd" Src="ExtensionCategoryAdd.ascx" %>
<asp:Panel ID="categoryListPanel" runat="server">
    <EPiServerUI:ToolButton ID="AddRootCategory" runat="server" Text="Add category" OnClick="InsertFunctionRootCategory" CausesValidation="false" />
    <asp:GridView ID="Grid" runat="server" AutoGenerateColumns="false"
        OnDataBinding="SetHeaders" OnPreRender="PreRendering" OnRowEditing="OnEditCommand"
        OnRowDeleting="OnDeleteCommand" OnRowCommand="OnItemCommand" />
</asp:Panel>
<asp:PlaceHolder runat="server">
    <Extension:ExtensionCategoryAdd ID="categoryAdd" runat="server" Visible="false" />
</asp:PlaceHolder>
<asp:Panel ID="GlobalCategoryListPanel" runat="server">
    <EPiServerUI:ToolButton runat="server" Text="Add global block category" OnClick="InsertGlobalRootCategory" CausesValidation="false" />
    <asp:GridView ID="GlobalCategoryGrid" runat="server" AutoGenerateColumns="false"
        OnDataBinding="GlobalCategoryGridSetHeaders" OnPreRender="GlobalCategoryGridPreRendering" OnRowEditing="GlobalCategoryGridOnEditCommand"
        OnRowDeleting="GlobalCategoryGridOnDeleteCommand" OnRowCommand="GlobalCategoryGridOnItemCommand" />
</asp:Panel>
<asp:PlaceHolder runat="server">
    <Extension:ExtensionCategoryAdd ID="GlobalCategoryAdd" runat="server" Visible="false" />
</asp:PlaceHolder>
