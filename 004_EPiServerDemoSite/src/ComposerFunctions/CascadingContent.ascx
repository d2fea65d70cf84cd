<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.Core.BaseContentFunction" %>
