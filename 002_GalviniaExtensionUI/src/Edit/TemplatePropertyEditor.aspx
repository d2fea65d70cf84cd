<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionUI.master" Inherits="Galvinia.Extension.UI.Edit.TemplatePropertyEditor" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h2><asp:Label ID="lblSubject" runat="server" /></h2>
    <p><asp:Label ID="lblDescription" runat="server" /></p>
    <asp:ValidationSummary ID="ValidationSummary" runat="server" />
    <asp:CustomValidator ID="TemplateNameExisted" runat="server" Display="None" />
    <input type="hidden" id="oInputPageStruct" runat="server" />
    <input type="hidden" id="oInputPageReference" runat="server" />
    <ComponentArt:TabStrip ID="oTabStrip" runat="server" MultiPageId="oMultiPage" />
    <ComponentArt:MultiPage ID="oMultiPage" runat="server">
        <ComponentArt:PageView runat="server">
            <table id="Content" runat="server">
                <tr>
                    <td><%# TranslateText("Name") %></td>
                    <td><asp:TextBox ID="txtTemplateName" runat="server" /></td>
                </tr>
                <tr>
                    <td><%# TranslateText("Description") %></td>
                    <td><asp:TextBox ID="txtTemplateDesc" runat="server" TextMode="MultiLine" /></td>
                </tr>
                <tr>
                    <td><%# TranslateText("Image") %></td>
                    <td><asp:PlaceHolder ID="ImageUrlContainer" runat="server" /></td>
                </tr>
                <tr>
                    <td><%# TranslateText("Enabled") %></td>
                    <td><asp:CheckBox ID="chkEnabled" runat="server" /></td>
                </tr>
            </table>
        </ComponentArt:PageView>
    </ComponentArt:MultiPage>
    <EPiServerUI:ToolButton runat="server" Text="Save" OnClick="Save_Click" />
    <EPiServerUI:ToolButton runat="server" Text="Delete" OnClick="Delete_Click" CausesValidation="false" />
</asp:Content>
