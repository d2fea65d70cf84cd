<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.AccessRightsControl" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.Admin.Controls" Assembly="Galvinia.Extension.UI" %>
<Extension:ExtensionMembershipAccessLevel ID="mal" runat="server" />
<EPiServerUI:ToolButton ID="UserGroupAddButton" runat="server" Text="Add users/groups" CausesValidation="false" />
<EPiServerUI:ToolButton ID="btnSave" runat="server" Text="Save" />
