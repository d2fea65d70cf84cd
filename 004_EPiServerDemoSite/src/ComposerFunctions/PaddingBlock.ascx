<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.PaddingBlock" %>
<div style="padding:<%= PaddingValue %>"></div>
