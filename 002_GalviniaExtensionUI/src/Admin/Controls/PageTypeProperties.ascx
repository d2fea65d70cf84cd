<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.PageTypeProperties" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<input type="hidden" id="inputHiddenDelete" runat="server" />
<div id="innerProperty" runat="server">
    <asp:GridView ID="dataGrid" runat="server" AutoGenerateColumns="false" OnDataBinding="SetHeaders">
        <Columns>
            <asp:BoundField DataField="ID" />
            <asp:BoundField DataField="Description" />
        </Columns>
    </asp:GridView>
</div>
<EPiServerUI:ToolButton ID="btnReRegisterCA" runat="server" CausesValidation="false" />
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
