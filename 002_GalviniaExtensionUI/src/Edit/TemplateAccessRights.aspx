<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionUI.master" Inherits="Galvinia.Extension.UI.Edit.TemplateAccessRights" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.Admin.Controls" Assembly="Galvinia.Extension.UI" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <ComponentArt:TabStrip ID="oTabStrip" runat="server" MultiPageId="oMultiPage" />
    <ComponentArt:MultiPage ID="oMultiPage" runat="server">
        <ComponentArt:PageView runat="server">
            <p><asp:Label ID="lblTemplateName" runat="server" AssociatedControlID="txtTemplateName" /> <asp:TextBox ID="txtTemplateName" runat="server" /></p>
            <p><asp:CheckBox ID="chkEnable" runat="server" /></p>
            <EPiServerUI:ToolButton runat="server" Text="Save" OnClick="Save_Click" />
        </ComponentArt:PageView>
        <ComponentArt:PageView runat="server">
            <p><asp:CheckBox ID="RecursiveCheckbox" runat="server" Text="Apply to all blocks below" /></p>
            <p><asp:CheckBox ID="ReplaceCheckbox" runat="server" Text="Replace the access rights of the blocks below" /></p>
        </ComponentArt:PageView>
        <ComponentArt:PageView runat="server">
            <asp:TreeView ID="TreeViewAccess" runat="server" />
            <asp:FormView ID="AccessRightsForm" runat="server" />
            <Extension:ExtensionMembershipAccessLevel ID="mal" runat="server" />
            <EPiServerUI:ToolButton ID="UserGroupAddButton" runat="server" Text="Add groups" CausesValidation="false" />
            <EPiServerUI:ToolButton ID="UserAddButton" runat="server" Text="Add users" CausesValidation="false" />
            <EPiServerUI:ToolButton ID="SaveButton" runat="server" Text="Save" />
            <EPiServerUI:ToolButton ID="DeleteButton" runat="server" Text="Delete" CausesValidation="false" />
        </ComponentArt:PageView>
    </ComponentArt:MultiPage>
    <div id="oDialogPanel" runat="server"></div>
</asp:Content>
