<%@ Application Inherits="example.Global" Language="C#" %>
