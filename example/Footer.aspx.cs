/*
 * Builds the footer's message cell for each request, with an empty message of type MT_NON, and
 * keeps it in the protected strMsgCell field.
 */
using System;
using ralvatecCommCls;

namespace example
{
    /// <summary>
    /// フッター：メッセージ欄（top.footer の MsgTD / MsgID）
    /// </summary>
    public class Footer : System.Web.UI.Page
    {
        protected string strMsgCell;

        protected void Page_Load( object sender, EventArgs e )
        {
            estComCls cCom = new estComCls( Application, Session, this );
            strMsgCell = cCom.MkFooterMsgStr( "", estComCls.MT_NON );
        }
    }
}
