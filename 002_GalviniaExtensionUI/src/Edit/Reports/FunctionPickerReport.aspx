<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionUI.master" Inherits="Galvinia.Extension.UI.Edit.Reports.FunctionPickerReport" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <EPiServerUI:SortedGridView ID="ReportView" runat="server" AutoGenerateColumns="false">
        <Columns>
            <asp:TemplateField>
                <ItemTemplate><%# Eval("DescriptionText") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </EPiServerUI:SortedGridView>
</asp:Content>
