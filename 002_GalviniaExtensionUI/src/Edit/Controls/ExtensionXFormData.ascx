<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.ExtensionXFormData" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="EPiServer" Namespace="EPiServer.Web.WebControls" Assembly="EPiServer" %>
<h2><EPiServer:Translate ID="Translate1" runat="server" Text="/edit/editformdata/heading" /></h2>
<EPiServer:XFormPostings ID="Statistics" runat="server" />
<p><asp:DropDownList ID="SelectForm" runat="server" /></p>
<p><EPiServer:InputDate ID="BeginDate" runat="server" /> - <EPiServer:InputDate ID="EndDate" runat="server" /></p>
<p><asp:CheckBox ID="ShowResultFromAllPages" runat="server" Text="All pages" /></p>
<p>
    <asp:TextBox ID="PagingSize" runat="server" Text="20" Columns="4" />
    <asp:RequiredFieldValidator ID="HitsPerPageRequiredValidator" runat="server" ControlToValidate="PagingSize" Text="*" />
    <asp:RangeValidator ID="HitsPerPageRangeValidator" runat="server" ControlToValidate="PagingSize" Type="Integer" MinimumValue="1" MaximumValue="9999" Text="*" />
    <asp:RangeValidator ID="RangeValidator1" runat="server" ControlToValidate="PagingSize" Type="Integer" MinimumValue="1" MaximumValue="9999" Display="None" />
</p>
<EPiServerUI:ToolButton ID="SearchButton" runat="server" Text="Search" OnClick="Search_Click" />
<p><asp:Literal ID="HitsCount" runat="server" /></p>
<asp:DataGrid ID="Grid" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true"
    DataSource='<%# Statistics.Posts %>' OnDataBinding="Grid_DataBind" OnItemDataBound="Grid_ItemDataBound"
    OnPageIndexChanged="Grid_PageIndexChanged" OnSortCommand="Grid_Sort">
    <Columns>
        <asp:TemplateColumn>
            <ItemTemplate>
                <asp:CheckBox ID="chkGridRow" runat="server" />
                <asp:Label ID="lblPostingID" runat="server" Visible="false" Text='<%# Eval("PostingID", "{0}") %>' />
            </ItemTemplate>
        </asp:TemplateColumn>
    </Columns>
</asp:DataGrid>
<EPiServerUI:ToolButton ID="DeleteButton" runat="server" Text="Delete selected" OnClick="DeleteButton_Click" />
<EPiServerUI:ToolButton ID="DeleteFoundPostings" runat="server" Text="Delete all" OnClick="DeleteFoundPostingsButton_Click" CausesValidation="false" />
<EPiServerUI:ToolButton ID="ExportasXML" runat="server" Text="Export as XML" OnClick="ExportasXMLButton_Click" />
<EPiServerUI:ToolButton ID="ExportToExcelButton" runat="server" Text="Export to Excel" OnClick="ExportToExcelButton_Click" />
