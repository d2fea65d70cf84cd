<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.DynamicContents.Map" %>
<%@ Import Namespace="System.Globalization" %>
<% if (Value != null) { %>
<div class="map" style="width:<%= Value.Width %>px;height:<%= Value.Height %>px" data-address="<%: Value.Address %>" data-latitude="<%= Value.Latitude.ToString(CultureInfo.InvariantCulture) %>"
    data-longitude="<%= Value.Longitude.ToString(CultureInfo.InvariantCulture) %>" data-zoom="<%= Value.Zoom %>" data-maptype="<%: Value.MapType %>" data-static="<%= Value.DisplayAsStaticMap ? "true" : "false" %>"
    data-key="<%: EPiServer.DemoSite.DynamicContents.MapDynamicContentConfiguration.GetGoogleMapKey() %>"><%: Value.AltText %></div>
<% } %>
