<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<%@ Import Namespace="AnalyticsGadget.Models" %>
<% var model = (ReportModel)Model; var report = model.Report; %>
<form method="post" action="<%= Url.Action("Update") %>">
    <select name="profileID">
    <% foreach (var profile in model.MetaData.Profiles) { %>
        <option value="<%= Html.Encode(profile.ID) %>"<%= profile.ID == report.CurrentProfileID ? " selected=\"selected\"" : "" %>><%= Html.Encode(profile.Name) %></option>
    <% } %>
    </select>
    <select name="timespan">
    <% foreach (string timespan in model.MetaData.Timespans) { %>
        <option<%= timespan == report.CurrentTimespan.ToString() ? " selected=\"selected\"" : "" %>><%= timespan %></option>
    <% } %>
    </select>
    <input type="submit" value="Update" />
</form>
<table>
<% foreach (var item in report.DataItems) { %>
    <tr><% foreach (string key in item.Keys) { %><td><%= Html.Encode(item[key]) %></td><% } %><td><%= item.Value %></td></tr>
<% } %>
</table>
<% if (report.DataItems.Count > 0) { %>
<p>Total: <%= report.Total %>, min: <%= report.MinValue %>, max: <%= report.MaxValue %></p>
<% } %>
