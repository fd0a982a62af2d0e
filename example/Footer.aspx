<%@ Page Language="C#" Inherits="example.Footer" %>
<html><head><meta charset="utf-8"><style>.foot_info{color:green}.foot_err{color:red}</style></head>
<body style="margin:2px"><table width="100%"><tr><%= strMsgCell %></tr></table></body></html>
