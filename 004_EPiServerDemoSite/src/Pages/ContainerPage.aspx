<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Templates/DemoSite/MasterPages/Common.master" Inherits="EPiServer.DemoSite.Pages.ProductContainer" %>
