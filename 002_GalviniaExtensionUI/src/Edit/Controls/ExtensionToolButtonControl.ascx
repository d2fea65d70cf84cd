<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.ExtensionToolButtonControl" %>
<%@ Register TagPrefix="Extension" TagName="FunctionBar" Src="FunctionBar.ascx" %>
<%@ Register TagPrefix="Extension" TagName="GlobalBlockDialog" Src="GlobalBlockDialog.ascx" %>
<asp:PlaceHolder ID="messageContainer" runat="server"><div><asp:Literal ID="message" runat="server" /></div></asp:PlaceHolder>
<div>
    <span id="SaveContainer" runat="server">
        <asp:LinkButton ID="btnSave" runat="server" OnClick="Save_Click" OnPreRender="Button_PreRender" Text='<%# TranslateText("Save") %>' />
    </span>
    <span id="SaveAndViewContainer" runat="server">
        <asp:LinkButton ID="btnSaveAndView" runat="server" OnClick="SaveAndView_Click" OnPreRender="Button_PreRender" Text='<%# TranslateText("SaveAndView") %>' />
    </span>
    <span id="SaveAndViewGlobalFunctionContainer" runat="server">
        <asp:LinkButton ID="btnSaveAndViewGlobalFunction" runat="server" OnClick="Save_Click" OnPreRender="Button_PreRender" Text='<%# TranslateText("SaveAndView") %>' OnClientClick='<%# IsGlobalFunctionInUsed() ? "return confirm(\"" + TranslateText("GlobalFunctionInUseConfirm") + "\");" : "" %>' />
    </span>
    <span id="SaveAndPublishContainer" runat="server">
        <asp:LinkButton ID="btnSaveAndPublish" runat="server" OnClick="Publish_Click" OnPreRender="Button_PreRender" Text='<%# TranslateText("SaveAndPublish") %>' />
    </span>
    <span id="SaveAndPublishTemplateContainer" runat="server">
        <asp:LinkButton ID="btnSaveAndPublishTemplate" runat="server" OnClick="Publish_Click" OnPreRender="Button_PreRender" Text='<%# TranslateText("SaveAndPublish") %>' />
    </span>
    <span id="CancelContainer" runat="server">
        <asp:LinkButton ID="btnCancel" runat="server" OnClick="Cancel_Click" OnPreRender="Button_PreRender" Text='<%# TranslateText("Cancel") %>' />
    </span>
    <span id="BackToEditContainer" runat="server">
        <asp:LinkButton ID="LinkButton2" runat="server" OnClick="BackToEdit_Click" OnPreRender="Button_PreRender" Text='<%# TranslateText("BackToEdit") %>' />
    </span>
    <span id="PreviewAsVisitorGroupContainer" runat="server">
        <asp:LinkButton ID="btnPreviewAsVisitorGroup" runat="server" OnClientClick="return false;" Text='<%# TranslateText("PreviewAsVisitorGroup") %>' />
        <asp:Repeater ID="repeaterAvailableVisitorGroupList" runat="server">
            <ItemTemplate><span><%# Server.HtmlEncode(Eval("Name", "{0}")) %></span></ItemTemplate>
        </asp:Repeater>
    </span>
    <span id="ToggleHeaderContainer" runat="server" visible="false"></span>
    <span id="ToggleBorderContainer" runat="server" visible="false"></span>
    <span id="SaveAsTemplateContainer" runat="server">
        <asp:LinkButton ID="btnSaveAsTemplate" runat="server" OnClientClick='<%# "window.open(\"" + ResolveUrl("~/Galvinia/Plugin/Extension/UI/Edit/TemplatePropertyEditor.aspx?saveastemplate=true&tid=" + CurrentPageID) + "\"); return false;" %>' Text='<%# TranslateText("SaveAsTemplate") %>' />
    </span>
    <span id="TemplateSettingsContainer" runat="server">
        <asp:LinkButton ID="btnTemplateSettings" runat="server" OnClientClick='<%# "window.open(\"" + ResolveUrl("~/Galvinia/Plugin/Extension/UI/Edit/TemplatePropertyEditor.aspx?tid=" + CurrentPageID) + "\"); return false;" %>' Text='<%# TranslateText("TemplateSettings") %>' />
    </span>
    <span id="GlobalSettingsContainer" runat="server">
        <asp:LinkButton ID="btnGlobalSettings" runat="server" OnClientClick='<%# "window.open(\"" + ResolveUrl("~/Galvinia/Plugin/Extension/UI/Edit/GlobalFunctionPropertyEditor.aspx?pid=" + Request.QueryString["pid"] + "&wid=" + Request.QueryString["wid"]) + "\"); return false;" %>' Text='<%# TranslateText("GlobalSettings") %>' />
    </span>
    <span id="PageSettingsContainer" runat="server">
        <asp:LinkButton ID="btnPageSettings" runat="server" OnClientClick='<%# "window.open(\"" + ResolveUrl("~/Galvinia/Plugin/Extension/UI/Edit/PagePropertyEditor.aspx?pid=" + CurrentPageID) + "\"); return false;" %>' Text='<%# TranslateText("PageSettings") %>' />
    </span>
</div>
<Extension:FunctionBar ID="functionBar" runat="server" />
<Extension:GlobalBlockDialog ID="globalBlockDialog" runat="server" />
