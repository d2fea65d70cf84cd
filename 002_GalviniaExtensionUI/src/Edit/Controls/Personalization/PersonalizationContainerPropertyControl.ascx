<%@ Control Language="C#" AutoEventWireup="false" %>
<input type="text" id="PersonalizationContainerHolder" runat="server" />
