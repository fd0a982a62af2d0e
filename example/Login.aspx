<%@ Page Language="C#" Inherits="example.Login" %>
<%@ Register TagPrefix="ob" Namespace="obmeVan" Assembly="obmeVan" %>
<html><head><meta charset="utf-8"><title>ログイン</title><script src="est.js"></script></head>
<body><form id="Form1" runat="server">
  <p>ユーザーID <ob:TextBoxEx id="txtUserId" runat="server" ImeMode="disabled" /></p>
  <p>パスワード <ob:TextBoxEx id="txtPasswd" runat="server" TextMode="Password" /></p>
  <ob:ButtonEx id="btnLogin" runat="server" Text="ログイン" OnClick="btnLogin_Click"
    OnClientClick="document.body.style.cursor='wait';" />
</form></body></html>
