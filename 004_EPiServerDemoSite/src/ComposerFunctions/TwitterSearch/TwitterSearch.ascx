<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.TwitterSearch.TwitterSearch" %>
<asp:PlaceHolder ID="phTweet" runat="server">
    <div id="<%= ClientID %>" data-url="<%: TwitterSearchURL %>" data-query="<%: Query %>" data-interval="<%= PoolingInterval %>" data-count="<%= ItemPerPage %>"></div>
    <script id="<%= ClientID %>_Template" type="text/x-jquery-tmpl"><div class="tweet">${text}</div></script>
</asp:PlaceHolder>
