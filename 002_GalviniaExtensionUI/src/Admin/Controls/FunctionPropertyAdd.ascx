<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Admin.Controls.FunctionPropertyAdd" %>
<%@ Register TagPrefix="EPiServerSystem" Namespace="EPiServer.UI" Assembly="EPiServer" %>
<EPiServerSystem:SystemMessageContainer ID="SystemPrefix" runat="server" />
<h3><asp:Label ID="lblSubject" runat="server" /></h3>
<div id="propertyValidationSummary" runat="server"></div>
<input type="hidden" id="inputHiddenDelete" runat="server" />
<p><asp:Label ID="lblName" runat="server" AssociatedControlID="txtName" /> <asp:TextBox ID="txtName" runat="server" /> <span id="RequiredFieldValidator1" runat="server"></span></p>
<p><asp:Label ID="lblEditHeading" runat="server" AssociatedControlID="txtEditHeading" /> <asp:TextBox ID="txtEditHeading" runat="server" /> <span id="RequiredFieldValidator2" runat="server"></span></p>
<p><asp:Label ID="lblFunctionProperty" runat="server" AssociatedControlID="cmbFunctionProperty" /> <asp:DropDownList ID="cmbFunctionProperty" runat="server" /></p>
<p><asp:Label ID="lblHelpText" runat="server" AssociatedControlID="txtHelpText" /> <asp:TextBox ID="txtHelpText" runat="server" /></p>
<p><asp:Label ID="lblDefaultValue" runat="server" /></p>
<p>
    <input type="radio" id="radioNoDefault" name="defaultValueType" runat="server" /> <%# TranslateText("NoDefaultValue") %>
    <input type="radio" id="radioInheritsValue" name="defaultValueType" runat="server" /> <%# TranslateText("InheritsValue") %>
    <input type="radio" id="radioDefaultValue" name="defaultValueType" runat="server" /> <%# TranslateText("CustomDefaultValue") %>
    <asp:TextBox ID="txtDefaultValue" runat="server" />
</p>
<p><asp:CheckBox ID="cbValueEntered" runat="server" /> <asp:Label ID="lblValueEntered" runat="server" AssociatedControlID="cbValueEntered" /></p>
<p><asp:CheckBox ID="cbSearchable" runat="server" /> <asp:Label ID="lblSearchable" runat="server" AssociatedControlID="cbSearchable" /></p>
<p><asp:CheckBox ID="cbUniqueValuePerLang" runat="server" /> <asp:Label ID="lblUniqueValuePerLang" runat="server" AssociatedControlID="cbUniqueValuePerLang" /></p>
<p><asp:CheckBox ID="cbDisplayEditUI" runat="server" /> <asp:Label ID="lblDisplayEditUI" runat="server" AssociatedControlID="cbDisplayEditUI" /></p>
<asp:PlaceHolder ID="actionButtonHolder" runat="server" />
