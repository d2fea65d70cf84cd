<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionAdminUI.master" Inherits="Galvinia.Extension.UI.Admin.ExtensionEditPageType" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <EPiServerUI:RefreshFrame ID="frameUpdater" runat="server" Visible="false" />
    <asp:ValidationSummary ID="Summary" runat="server" />
    <EPiServerUI:TabStrip ID="actionTab" runat="server" TargetID="TabView" GeneratesPostBack="false">
        <EPiServerUI:Tab ID="Tab1" runat="server" Text="General" />
        <EPiServerUI:Tab ID="Tab2" runat="server" Text="Default values" />
        <EPiServerUI:Tab ID="Tab3" runat="server" Text="Available page types" />
    </EPiServerUI:TabStrip>
    <asp:Panel ID="TabView" runat="server">
        <asp:Panel ID="GeneralSettings" runat="server">
            <p>Name <asp:TextBox ID="PageTypeName" runat="server" />
                <asp:RequiredFieldValidator ID="PageTypeNameValidator" runat="server" ControlToValidate="PageTypeName" Text="*" /></p>
            <p>File name <asp:TextBox ID="PageTypeFileName" runat="server" />
                <asp:RegularExpressionValidator ID="FilePathValidator" runat="server" ControlToValidate="PageTypeFileName" ValidationExpression="^~?/[^<>:|?*]*$" Text="*" /></p>
            <p>Description <asp:TextBox ID="PageTypeDescription" runat="server" /></p>
            <p>Sort index <asp:TextBox ID="PageTypeSortOrder" runat="server" />
                <asp:RequiredFieldValidator ID="PageTypeSortOrderRequired" runat="server" ControlToValidate="PageTypeSortOrder" Text="*" />
                <asp:RangeValidator ID="PageTypeSortOrderNumeric" runat="server" ControlToValidate="PageTypeSortOrder" Type="Integer" MinimumValue="-2147483648" MaximumValue="2147483647" Text="*" /></p>
            <p><asp:CheckBox ID="PageTypeAvailable" runat="server" Text="Available in edit mode" /></p>
            <EPiServerUI:MembershipAccessLevel ID="PageTypeAccess" runat="server" />
            <EPiServerUI:ToolButton ID="UserGroupAddButton" runat="server" Text="Add users/groups" CausesValidation="false" />
        </asp:Panel>
        <asp:Panel ID="DefaultSettings" runat="server">
            <p><asp:CheckBox ID="PageTypeIsDefault" runat="server" Text="Use default values" /></p>
            <p>Name <asp:TextBox ID="DefaultName" runat="server" /></p>
            <p>Start publish offset <EPiServer:InputTimeSpan ID="StartPublishOffset" runat="server" /></p>
            <p>Stop publish offset <EPiServer:InputTimeSpan ID="StopPublishOffset" runat="server" /></p>
            <p><asp:CheckBox ID="VisibleInMenu" runat="server" Text="Display in navigation" /></p>
            <p>Sort index <asp:TextBox ID="PeerOrder" runat="server" />
                <asp:CustomValidator ID="PeerOrderValidator" runat="server" ControlToValidate="PeerOrder" OnServerValidate="ValidatePeerOrder" Text="*" /></p>
            <p>Sort order of subpages <EPiServer:InputSortOrder ID="ChildOrderRule" runat="server" /></p>
            <p>Archive to <EPiServer:InputPageReference ID="ArchivePageLink" runat="server" /></p>
            <p>Target frame <EPiServer:InputFrame ID="DefaultFrame" runat="server" /></p>
        </asp:Panel>
        <asp:Panel ID="AllowedPageTypesPanel" runat="server" />
    </asp:Panel>
    <EPiServerUI:ToolButton ID="ApplyButton" runat="server" Text="Save" OnClick="ApplyButton_Click" />
    <EPiServerUI:ToolButton ID="DeletePageTypeButton" runat="server" Text="Delete" OnClick="DeleteButton_Click" CausesValidation="false" />
    <EPiServerUI:ToolButton ID="CancelButton" runat="server" Text="Revert to saved" OnClick="CancelButton_Click" CausesValidation="false" />
</asp:Content>
