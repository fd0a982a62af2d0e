<%@ Page Language="C#" Inherits="example.Main" %>
<%@ Register TagPrefix="ob" Namespace="obmeVan" Assembly="obmeVan" %>
<html><head><meta charset="utf-8"><title>得意先登録</title><script src="est.js"></script></head>
<body><form id="Form1" runat="server">
  <p>グループ <asp:DropDownList id="cmbGrp" runat="server" /></p>
  <p>工程 <asp:DropDownList id="cmbDiv" runat="server" /></p>
  <p>得意先 <asp:DropDownList id="cmbCust" runat="server" /></p>
  <p>得意先ID <ob:TextBoxEx id="txtCustId" runat="server" ImeMode="disabled" />
     得意先名 <ob:TextBoxEx id="txtCustName" runat="server" ImeMode="active" />
     並び順 <ob:TextBoxEx id="txtSort" runat="server" TextAlign="right" ImeMode="disabled" Text="0" /></p>
  <ob:ButtonEx id="btnSave" runat="server" Text="保存" OnClick="btnSave_Click" OnClientClick="document.body.style.cursor='wait';"
    BeforeOnClick="var t=document.getElementById('txtCustId');t.value=t.value.replace(/^\s+|\s+$/g,'');"
    AfterOnClick="this.value='保存中';" />
  <ob:ButtonEx id="btnClear" runat="server" Text="クリア" clrForm="true" clrFooterMsg="false"
    OnClientClick="document.body.style.cursor='wait';" />
</form></body></html>
