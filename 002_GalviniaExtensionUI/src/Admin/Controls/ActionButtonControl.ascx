<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.ActionButtonControl" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<EPiServerUI:ToolButton ID="btnSave" runat="server" Text="Save" OnClick="Save_Click" />
<EPiServerUI:ToolButton ID="btnDelete" runat="server" Text="Delete" OnClick="Delete_Click" CausesValidation="false" />
<EPiServerUI:ToolButton ID="btnCancel" runat="server" Text="Cancel" OnClick="Cancel_Click" CausesValidation="false" />
