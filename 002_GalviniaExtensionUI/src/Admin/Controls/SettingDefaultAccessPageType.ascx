<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.SettingDefaultAccessPageType" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.Admin.Controls" Assembly="Galvinia.Extension.UI" %>
<asp:Label ID="lblSetDefaultAccessPageType" runat="server" Text="Default access rights of new page types" />
<Extension:ExtensionMembershipAccessLevel ID="malPage" runat="server" />
<EPiServerUI:ToolButton ID="pageUserGroupAddButton" runat="server" Text="Add users/groups" CausesValidation="false" />
<EPiServerUI:ToolButton ID="DeleteButton" runat="server" Text="Delete" OnClick="OnDelete" CausesValidation="false" />
