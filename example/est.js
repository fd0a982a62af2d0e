// The page functions that ButtonEx's onclick calls
function clrFooterMsg() {
    if (top.footer && top.footer.document.getElementById('MsgID')) {
        top.footer.document.getElementById('MsgID').innerHTML = '&nbsp';
    }
}
function clrForm() {
    var inputs = document.forms[0].getElementsByTagName('input');
    for (var i = 0; i < inputs.length; i++) {
        if (inputs[i].type == 'text' || inputs[i].type == 'password') inputs[i].value = '';
    }
}
