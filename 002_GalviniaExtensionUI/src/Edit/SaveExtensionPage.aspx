<%@ Page Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.SaveExtensionPage" %>
