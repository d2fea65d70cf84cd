<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.ExtensionSettings" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="Extension" TagName="SettingDefaultAccessFunctionType" Src="SettingDefaultAccessFunctionType.ascx" %>
<%@ Register TagPrefix="Extension" TagName="SettingDefaultAccessPageType" Src="SettingDefaultAccessPageType.ascx" %>
<%@ Register TagPrefix="Extension" TagName="SettingAccessPersonalizationFunction" Src="SettingAccessPersonalizationFunction.ascx" %>
<p><%# TranslateText("RootCategory") %> <asp:DropDownList ID="cmbListCategory" runat="server" /></p>
<p><%# TranslateText("ErrorHandlingLevel") %> <asp:DropDownList ID="cmbHandlingLevel" runat="server" /></p>
<p><%# TranslateText("AdminGroups") %></p>
<asp:ListBox ID="lsbGroupLeft" runat="server" SelectionMode="Multiple" />
<asp:ListBox ID="lsbGroupRight" runat="server" SelectionMode="Multiple" />
<input type="hidden" id="listGroups" runat="server" />
<div id="controlAccessFunctionType" runat="server">
    <Extension:SettingDefaultAccessFunctionType ID="defaultAccessFunctionType" runat="server" />
    <Extension:SettingDefaultAccessPageType ID="defaultAccessPageType" runat="server" />
    <Extension:SettingAccessPersonalizationFunction ID="PersonalizationFunctionTypeAccess" runat="server" />
    <EPiServerUI:ToolButton ID="malPageTypeDelete" runat="server" Text="Delete" CausesValidation="false" />
</div>
<p><%# TranslateText("AllowedProperties") %></p>
<asp:CheckBoxList ID="chkAllowedProperties" runat="server" />
<p><%# TranslateText("AllowedBuildinProperties") %></p>
<asp:CheckBoxList ID="chkAllowedBuildinProperties" runat="server" />
<EPiServerUI:ToolButton ID="btnSave" runat="server" Text="Save" OnClick="OnSave" />
