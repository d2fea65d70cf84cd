<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.BookingFilter.BookingFilter" %>
<asp:LinkButton ID="btnGo" OnClick="btnGo_Click" runat="server"><%= ButtonText %></asp:LinkButton>
