<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionUI.master" Inherits="Galvinia.Extension.UI.Edit.GlobalFunctionPropertyEditor" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h2><asp:Label ID="lblSubject" runat="server" /></h2>
    <p><asp:Label ID="lblDescription" runat="server" /></p>
    <asp:ValidationSummary ID="ValidationSummary" runat="server" />
    <asp:CustomValidator ID="GlobalFunctionNameExisted" runat="server" Display="None" />
    <input type="hidden" id="oInputPageStruct" runat="server" />
    <input type="hidden" id="oInputPageReference" runat="server" />
    <EPiServerUI:TabStrip ID="TabStrip1" runat="server" TargetID="tabView" GeneratesPostBack="false">
        <EPiServerUI:Tab ID="infoTab" runat="server" Text="Information" />
        <EPiServerUI:Tab ID="categoriesTab" runat="server" Text="Categories" />
    </EPiServerUI:TabStrip>
    <asp:Panel ID="tabView" runat="server">
        <asp:Panel ID="infoPanel" runat="server">
            <table id="Content" runat="server">
                <tr>
                    <td><%# TranslateText("Name") %></td>
                    <td><asp:TextBox ID="txtGlobalFunctionName" runat="server" /></td>
                </tr>
                <tr>
                    <td><%# TranslateText("Description") %></td>
                    <td><asp:TextBox ID="txtGlobalFunctionDesc" runat="server" TextMode="MultiLine" /></td>
                </tr>
                <tr>
                    <td><%# TranslateText("Image") %></td>
                    <td><asp:PlaceHolder ID="ImageUrlContainer" runat="server" /></td>
                </tr>
                <tr>
                    <td><%# TranslateText("Visible") %></td>
                    <td><asp:CheckBox ID="chkVisible" runat="server" /></td>
                </tr>
            </table>
        </asp:Panel>
        <asp:Panel ID="categoriesPanel" runat="server">
            <asp:TreeView ID="treeCategory" runat="server" />
        </asp:Panel>
    </asp:Panel>
    <EPiServerUI:ToolButton runat="server" Text="Save" OnClick="Save_Click" />
    <EPiServerUI:ToolButton runat="server" Text="Delete" OnClick="Delete_Click" CausesValidation="false" />
</asp:Content>
