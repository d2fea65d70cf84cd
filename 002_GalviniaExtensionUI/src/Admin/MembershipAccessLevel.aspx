<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionAdminUI.master" Inherits="Galvinia.Extension.UI.Admin.MembershipAccessLevel" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <EPiServerUI:MembershipAccessLevel ID="sidList" runat="server" />
    <EPiServerUI:ToolButton ID="UserGroupAddButton" runat="server" Text="Add users/groups" CausesValidation="false" />
    <EPiServerUI:ToolButton ID="SaveButton" runat="server" Text="Save" OnClick="ACLSaveButton_Click" />
    <EPiServerUI:ToolButton ID="DeleteButton" runat="server" Text="Delete" OnClick="ACLDeleteButton_Click" CausesValidation="false" />
</asp:Content>
