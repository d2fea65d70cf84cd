<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.UserControls.BookingSearchResultList" %>
<%@ Import Namespace="EPiServer.Core" %>
<%@ Import Namespace="EPiServer.DemoSite" %>
<div id="BookingNotAvailable" visible="false" runat="server"><%= Translate("/book/notavailable") %></div>
<div id="NoSearchResult" visible="false" runat="server"><%= Translate("/book/noresult") %></div>
<asp:Repeater ID="SearchResult" runat="server">
    <HeaderTemplate><p class="totalItems"><%= string.Format(Translate("/book/totalitems"), TotalItems) %></p><ul class="searchResult"></HeaderTemplate>
    <ItemTemplate>
        <li>
            <img src="<%# GetPresentationImage((PageData)Container.DataItem) %>" alt="" />
            <h2><a href="<%# GetProductDetailLink((PageData)Container.DataItem) %>"><%# Server.HtmlEncode(((PageData)Container.DataItem).GetPropertyValueString(ProductNameProperty)) %></a></h2>
            <div class="description"><%# ((PageData)Container.DataItem).GetPropertyValueString(ProductDescriptionProperty) %></div>
            <p class="price"><%# GetPrice((PageData)Container.DataItem) %></p>
            <form method="post" action="<%# EPiServer.DemoSite.Pages.PageBase.BookingActionPage == null ? string.Empty : EPiServer.DemoSite.Pages.PageBase.BookingActionPage.LinkURL %>">
                <input type="hidden" name="bookingType" value="<%# (int)BookingType %>" />
                <input type="hidden" name="selectedRoomID" value="<%# ((PageData)Container.DataItem).PageLink.ID %>" />
                <input type="hidden" name="selectedRoomString" value="<%# Server.HtmlEncode(((PageData)Container.DataItem).GetPropertyValueString(ProductNameProperty)) %>" />
                <input type="hidden" name="fromDate" value="<%# ParamCheckinDate.ToString("yyyy-MM-dd") %>" />
                <input type="hidden" name="toDate" value="<%# ParamCheckOutDate.ToString("yyyy-MM-dd") %>" />
                <input type="hidden" name="numberOfAdults" value="<%# Server.HtmlEncode(Request.QueryString["adults"]) %>" />
                <input type="hidden" name="numberOfChildren" value="<%# Server.HtmlEncode(Request.QueryString["children"] ?? "0") %>" />
                <input type="hidden" name="numberOfAttendees" value="<%# Server.HtmlEncode(Request.QueryString["adults"]) %>" />
                <input type="hidden" name="totalPrice" value="<%# GetTotalPrice(((PageData)Container.DataItem).GetPropertyValueString(ProductPriceProperty)) %>" />
                <input type="text" name="fullName" placeholder="<%# Translate("/book/summary/defaultfullname") %>" />
                <input type="text" name="email" placeholder="<%# Translate("/book/summary/defaultemail") %>" />
                <input type="text" name="phoneNumber" placeholder="<%# Translate("/book/summary/defaultphonenumber") %>" />
                <input type="text" name="company" placeholder="<%# Translate("/book/summary/defaultcompany") %>" />
                <input type="submit" value="<%# Translate("/book/booknow") %>" />
            </form>
        </li>
    </ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
