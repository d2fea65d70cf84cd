<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.SettingAccessPersonalizationFunction" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.Admin.Controls" Assembly="Galvinia.Extension.UI" %>
<asp:Label ID="lblSetDefaultAccessFunctionType" runat="server" Text="Access rights of personalization blocks" />
<Extension:ExtensionMembershipAccessLevel ID="malFun" runat="server" />
<EPiServerUI:ToolButton ID="funUserGroupAddButton" runat="server" Text="Add users/groups" CausesValidation="false" />
<EPiServerUI:ToolButton ID="DeleteButton" runat="server" Text="Delete" OnClick="OnDelete" CausesValidation="false" />
