<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionUI.master" Inherits="Galvinia.Extension.UI.Edit.ExtensionNewPage" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <asp:PlaceHolder ID="templateHolder" runat="server">
        <h3><asp:Label ID="lblTemplate" runat="server" /></h3>
        <asp:DataList ID="DataListTemplates" runat="server">
            <ItemTemplate>
                <asp:LinkButton runat="server" CommandName="CreateNewPage" CommandArgument='<%# Eval("OriginalPage.PageLink", "{0}") %>' OnCommand="CreateFromTemplate_Clicked" Text='<%# Server.HtmlEncode(Eval("Setting.Name", "{0}")) %>' />
                <%# Server.HtmlEncode(Eval("Setting.Description", "{0}")) %>
            </ItemTemplate>
        </asp:DataList>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="extensionPageTypeHolder" runat="server">
        <h3><asp:Label ID="lblExtensionPageType" runat="server" /></h3>
        <asp:DataGrid ID="ExtensionPageTypeList" runat="server" AutoGenerateColumns="false" ShowHeader="false" EnableViewState="false">
            <Columns>
                <asp:TemplateColumn>
                    <ItemTemplate><%# Server.HtmlEncode(TranslateName((EPiServer.DataAbstraction.PageType)Container.DataItem)) %></ItemTemplate>
                </asp:TemplateColumn>
                <asp:TemplateColumn>
                    <ItemTemplate><%# Server.HtmlEncode(TranslateDescription((EPiServer.DataAbstraction.PageType)Container.DataItem)) %></ItemTemplate>
                </asp:TemplateColumn>
            </Columns>
        </asp:DataGrid>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="standardPageTypeHolder" runat="server">
        <h3><asp:Label ID="lblStandardPageType" runat="server" /></h3>
        <asp:DataGrid ID="StandardPageTypeList" runat="server" AutoGenerateColumns="false" ShowHeader="false" EnableViewState="false">
            <Columns>
                <asp:TemplateColumn>
                    <ItemTemplate><%# Server.HtmlEncode(TranslateName((EPiServer.DataAbstraction.PageType)Container.DataItem)) %></ItemTemplate>
                </asp:TemplateColumn>
                <asp:TemplateColumn>
                    <ItemTemplate><%# Server.HtmlEncode(TranslateDescription((EPiServer.DataAbstraction.PageType)Container.DataItem)) %></ItemTemplate>
                </asp:TemplateColumn>
            </Columns>
        </asp:DataGrid>
    </asp:PlaceHolder>
    <EPiServerUI:ToolButton ID="Cancel" runat="server" Text="Cancel" CausesValidation="false" />
</asp:Content>
