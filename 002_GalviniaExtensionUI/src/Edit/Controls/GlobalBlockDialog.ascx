<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.GlobalBlockDialog" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<ComponentArt:Dialog ID="oDialog" runat="server">
    <span id="SpanTitle" runat="server"></span>
    <h2><asp:Label ID="lblSubject" runat="server" /></h2>
    <p><asp:Label ID="lblDescription" runat="server" /></p>
    <asp:ValidationSummary ID="ValidationSummary" runat="server" />
    <asp:CustomValidator ID="GlobalFunctionNameExisted" runat="server" Display="None" />
    <input type="hidden" id="oInputPageStruct" runat="server" />
    <input type="hidden" id="oInputPageReference" runat="server" />
    <ComponentArt:TabStrip ID="oTabStrip" runat="server" MultiPageId="oMultiPage" />
    <ComponentArt:MultiPage ID="oMultiPage" runat="server">
        <ComponentArt:PageView runat="server">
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
        </ComponentArt:PageView>
        <ComponentArt:PageView runat="server">
            <asp:Repeater ID="CategoryList" runat="server">
                <ItemTemplate>
                    <div><input type="checkbox" name="GlobalBlockCategory" value="<%# Eval("ID", "{0}") %>" /> <%# Server.HtmlEncode(Eval("Name", "{0}")) %></div>
                </ItemTemplate>
            </asp:Repeater>
        </ComponentArt:PageView>
    </ComponentArt:MultiPage>
    <EPiServerUI:ToolButton runat="server" Text="Save" OnClick="Save_Click" />
</ComponentArt:Dialog>
