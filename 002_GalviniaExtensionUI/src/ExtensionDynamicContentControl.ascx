<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.ExtensionDynamicContentControl" %>
<table>
    <tr>
        <td><%= TranslateText("PageType") %></td>
        <td><asp:DropDownList ID="PageTypeList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageType_Change" /></td>
    </tr>
    <tr>
        <td><%= TranslateText("ContentArea") %></td>
        <td><asp:DropDownList ID="ContentAreaList" runat="server" /></td>
    </tr>
    <tr>
        <td><%= TranslateText("GlobalFunctionPosition") %></td>
        <td><asp:DropDownList ID="GlobalFunctionPositionList" runat="server" /></td>
    </tr>
    <tr>
        <td><%= TranslateText("GlobalFunction") %></td>
        <td><asp:DropDownList ID="GlobalFunctionList" runat="server" /></td>
    </tr>
</table>
<asp:Button runat="server" Text="Reset" OnClick="Reset" CausesValidation="false" />
