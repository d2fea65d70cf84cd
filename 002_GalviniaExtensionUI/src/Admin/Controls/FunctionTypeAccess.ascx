<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.FunctionTypeAccess" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.Admin.Controls" Assembly="Galvinia.Extension.UI" %>
<input type="hidden" id="inputHiddenDelete" runat="server" />
<Extension:ExtensionMembershipAccessLevel ID="mal" runat="server" />
<EPiServerUI:ToolButton ID="UserGroupAddButton" runat="server" Text="Add users/groups" CausesValidation="false" />
<EPiServerUI:ToolButton ID="UserAddButton" runat="server" Text="Add users" CausesValidation="false" />
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
