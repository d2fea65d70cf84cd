<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.AddGroupDialog" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<ComponentArt:Dialog ID="oDialog" runat="server" Height="400px">
    <span id="spnTitle" runat="server"></span>
    <table id="Content" runat="server">
        <tr>
            <td><asp:ListBox ID="lsbGroupLeft" runat="server" SelectionMode="Multiple" /></td>
            <td><asp:ListBox ID="lsbGroupRight" runat="server" SelectionMode="Multiple" /></td>
        </tr>
    </table>
    <input type="hidden" id="listGroups" runat="server" />
    <input type="hidden" id="listUsers" runat="server" />
    <asp:Button ID="btnOK" runat="server" Text="OK" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" />
</ComponentArt:Dialog>
