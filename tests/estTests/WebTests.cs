/*
 * Runs estComCls members and the ButtonEx and TextBoxEx controls inside a test-page request, then
 * checks the session values, strErr text and markup they leave behind. Tests that need only the
 * helper object go through TestPage.Com. Tests that read the body or add controls use TestPage.Run
 * and add the controls to Form1 so they render. One test needs the database at TestPage.ConnStr.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using obmeVan;
using ralvatecCommCls;
using Xunit;

namespace estTests
{
    // What estComCls and the controls do on a page
    public class WebTests
    {
        // footer messages
        [Fact]
        public void FooterMsgWritesIntoTheFooterFrame()
        {
            SiteRequest req = TestPage.Run( p => {
                // MT_INF is stored in the session as 0 and is drawn in green.
                p.cCom.FooterMsg( "<保存>\r\n'済'", estComCls.MT_INF );
                Assert.Equal( 0, p.Session[estC.SES_FOOTERMSGTYPE] );
                } );
            string strBody = req.Body.ToString();
            Assert.Contains( "top.footer.document.getElementById('MsgTD').style.color = 'Green';", strBody );
            // The message is HTML-escaped, CRLF becomes </br>, and apostrophes become &#39;, so
            // the text cannot break the single-quoted script string.
            Assert.Contains( "innerHTML = '&lt;保存&gt;</br>&#39;済&#39;';", strBody );
        }

        [Fact]
        public void FooterMsgShowsStrErrOrTheSqlExceptionAsAnError()
        {
            SiteRequest req = TestPage.Run( p => {
                p.cCom.strErr = "失敗";
                // With no arguments, FooterMsg shows strErr as an error, drawn in red.
                p.cCom.FooterMsg();
                } );
            Assert.Contains( "style.color = 'Red';", req.Body.ToString() );
            Assert.Contains( "innerHTML = '失敗';", req.Body.ToString() );
            req = TestPage.Run( p => {
                // Relies on the database rejecting this insert. FooterMsg(SqlException) is
                // expected to show a fixed message in place of the exception's own text.
                using( SqlConnection cn = new SqlConnection( TestPage.ConnStr ) ) {
                    cn.Open();
                    try { new SqlCommand( "insert into MCUSTOMER values ('C1', 'x', 0)", cn ).ExecuteNonQuery(); }
                    catch( SqlException ex ) { p.cCom.FooterMsg( ex ); }
                    }
                } );
            Assert.Contains( "innerHTML = '既に登録されています。';", req.Body.ToString() );
        }

        [Fact]
        public void MkFooterMsgStrRendersTheMessageCell()
        {
            TestPage.Com( c => {
                // An empty message with MT_NON renders &nbsp in class foot_normal; each other type
                // picks its own class, and the text is escaped.
                Assert.Equal( "<TD id='MsgTD' align='right' vAlign='top' class='foot_normal'><span id='MsgID'>&nbsp</span></TD>",
                    c.MkFooterMsgStr( "", estComCls.MT_NON ) );
                Assert.Contains( "class='foot_err'><span id='MsgID'>a&amp;b</span>", c.MkFooterMsgStr( "a&b", estComCls.MT_ERR ) );
                Assert.Contains( "class='foot_warn'", c.MkFooterMsgStr( "x", estComCls.MT_WARN ) );
                Assert.Contains( "class='foot_info'", c.MkFooterMsgStr( "x", estComCls.MT_INF ) );
                } );
        }

        // input checks
        [Fact]
        public void ChkStrParaFlagsAndMessages()
        {
            TestPage.Com( c => {
                // Flags combine with |. Empty input passes a check when CHK_ESS is not among the
                // flags.
                Assert.True( c.chkStrPara( "12", estComCls.CHK_ESS | estComCls.CHK_HAN | estComCls.CHK_NUM_P | estComCls.CHK_REAL ) );
                Assert.True( c.chkStrPara( "", estComCls.CHK_NUM ) );
                // Each row holds an input, the single flag bit that rejects it (1, 2, 4, 8 or 16),
                // and the strErr text that should result.
                string[,] cases = {
                    { "", "1", "必須項目が入力されていません。" },
                    { "a-b_C9あ", "2", "許可された半角英数文字以外が使用されています。" },
                    { "1.5", "4", "整数のみ入力可能です。" },
                    { "1x", "8", "数値のみ入力可能です。" },
                    { "-0.5", "16", "正の数のみ入力可能です。" } };
                for( int ii = 0; ii < cases.GetLength( 0 ); ii++ ) {
                    // strErr is reset on each pass, so the assertion sees only this row's message.
                    c.strErr = "";
                    Assert.False( c.chkStrPara( cases[ii, 0], int.Parse( cases[ii, 1] ) ) );
                    Assert.Equal( cases[ii, 2], c.strErr );
                    }
                Assert.True( c.IsHAN( "a-b_C9" ) );
                Assert.True( c.IsInt( "1,234" ) );
                Assert.True( c.IsReal( "-1.5" ) );
                Assert.True( c.IsPlus( "0" ) );
                } );
        }

        [Fact]
        public void ChkDGDataChecksEachRowsTextBox()
        {
            TestPage.Com( c => {
                DataGrid dg = new DataGrid();
                TemplateColumn col = new TemplateColumn();
                // Tpl gives each bound item its own TextBox named txt; binding two values makes
                // two rows.
                col.ItemTemplate = new Tpl( () => new TextBox { ID = "txt" } );
                dg.Columns.Add( col );
                dg.DataSource = new int[] { 1, 2 };
                dg.DataBind();
                ( (TextBox)dg.Items[0].FindControl( "txt" ) ).Text = "1";
                ( (TextBox)dg.Items[1].FindControl( "txt" ) ).Text = "2";
                Assert.True( c.chkDGData( dg, "txt", estComCls.CHK_NUM ) );
                ( (TextBox)dg.Items[1].FindControl( "txt" ) ).Text = "x";
                // One bad row is enough to fail the whole grid check, which leaves that row's
                // message in strErr.
                Assert.False( c.chkDGData( dg, "txt", estComCls.CHK_NUM ) );
                Assert.Equal( "整数のみ入力可能です。", c.strErr );
                } );
        }

        // rights
        [Fact]
        public void ChkCompAndIsSetReadTheSession()
        {
            TestPage.Run( p => {
                estComCls c = p.cCom;
                // Run's defaults give session level 13 and group G1, and these expectations hold
                // for that level.
                Assert.True( c.chkComp( estC.UL_ADMIN ) );
                Assert.True( c.chkComp( estC.UL_ADMIN | estC.UL_PM ) );
                Assert.False( c.chkComp( estC.UL_LEADER ) );
                Assert.False( c.chkComp( estC.UL_ADMIN, false ) );
                Assert.True( c.chkComp( estC.UL_ADMIN, true ) );
                Assert.False( c.chkComp( estC.UL_LEADER, true ) );
                // A key holding an empty string counts as not set, just like a missing key.
                p.Session[estC.SES_EDITPROJID] = "";
                Assert.True( c.IsSet( estC.LOGIN_USERGRP ) );
                Assert.False( c.IsSet( estC.SES_EDITPROJID ) );
                Assert.False( c.IsSet( estC.SES_SELPROJID ) );
                } );
        }

        // grid and list helpers
        [Fact]
        public void GridAndListHelpers()
        {
            SiteRequest req = TestPage.Run( p => {
                estComCls c = p.cCom;
                DataTable dt = new DataTable();
                dt.Columns.Add( "N", typeof( int ) );
                foreach( object o in new object[] { 3, DBNull.Value, 7, 5, 1 } )
                    dt.Rows.Add( o );
                // DBNull is skipped, and the next number is the maximum plus one: 7 + 1 = 8.
                Assert.Equal( 8, c.getNextNo( dt, "N" ) );

                DataGrid dg = new DataGrid { AllowPaging = true, PageSize = 2, CurrentPageIndex = 3, DataSource = dt };
                // Five rows at a page size of 2 make pages 0 to 2, so index 3 is pulled back to 2.
                // Index 1 stays, and without paging the index is 0.
                Assert.Equal( 2, estComCls.AdjPageIndex( dg ) );
                dg.CurrentPageIndex = 1;
                Assert.Equal( 1, estComCls.AdjPageIndex( dg ) );
                dg.AllowPaging = false;
                Assert.Equal( 0, estComCls.AdjPageIndex( dg ) );
                dg.DataBind();
                // Looks for the value in column 0: 7 is in row 2, 9 matches no row and gives -1,
                // and null clears the selection set by 3.
                c.setSelRow( dg, 0, 7 );
                Assert.Equal( 2, dg.SelectedIndex );
                c.setSelRow( dg, 0, 9 );
                Assert.Equal( -1, dg.SelectedIndex );
                c.setSelRow( dg, 0, 3 );
                c.setSelRow( dg, 0, null );
                Assert.Equal( -1, dg.SelectedIndex );

                Literal lit = new Literal();
                // true writes the heading div, while false hides the literal.
                estComCls.setLstHead( lit, true, "一覧" );
                Assert.Equal( "<div class='head'>一覧</div>\r\n", lit.Text );
                estComCls.setLstHead( lit, false, "x" );
                Assert.False( lit.Visible );

                TextBox txt = new TextBox { ID = "txtFocus" };
                // The text box is added to Form1 so that it renders and setfocus can emit the
                // focus call for its id.
                p.Form1.Controls.Add( txt );
                estComCls.setfocus( txt );
                } );
            Assert.Contains( "WebForm_AutoFocus('txtFocus')", req.Body.ToString() );
        }

        // ButtonEx
        [Fact]
        public void ButtonExChainsItsScriptsInOrder()
        {
            SiteRequest req = TestPage.Run( p => {
                // Expects each script in a hidden field, HTML-encoded (a<b becomes a&lt;b), plus a
                // startup script. That script saves the original onclick and replaces it with a
                // Function that runs clrFooterMsg, BeforeClick, the original handler, AfterClick
                // and clrForm, in that order.
                p.Form1.Controls.Add( new ButtonEx { ID = "btn", OnClientClick = "orig();",
                    BeforeOnClick = "if(a<b)x();", AfterOnClick = "after();", clrForm = true } );
                } );
            string strBody = req.Body.ToString();
            Assert.Contains( "<input type=\"hidden\" id=\"btn_BeforeClick\" value=\"if(a&lt;b)x();\"/>", strBody );
            Assert.Contains( "document.getElementById(\"btn\").OriginalOnClick=document.getElementById(\"btn\").onclick;" +
                "document.getElementById(\"btn\").onclick=new Function(document.getElementById(\"btn_clrFooterMsg\").value" +
                "+document.getElementById(\"btn_BeforeClick\").value+\"this.OriginalOnClick&&this.OriginalOnClick();\"" +
                "+document.getElementById(\"btn_AfterClick\").value+document.getElementById(\"btn_clrForm\").value);", strBody );
            Assert.Contains( "id=\"btn_clrFooterMsg\" value=\"clrFooterMsg();\"", strBody );
            Assert.Contains( "id=\"btn_clrForm\" value=\"clrForm();\"", strBody );
        }

        [Fact]
        public void ButtonExSwitchesOffAndInsideAGridRow()
        {
            SiteRequest req = TestPage.Run( p => {
                Repeater rp = new Repeater { ID = "rp" };
                // With clrFooterMsg off and clrForm left at its default, neither script is
                // written.
                rp.ItemTemplate = new Tpl( () => new ButtonEx { ID = "b", clrFooterMsg = false } );
                p.Form1.Controls.Add( rp );
                rp.DataSource = new int[] { 1 };
                rp.DataBind();
                } );
            string strBody = req.Body.ToString();
            Assert.DoesNotContain( "clrFooterMsg", strBody );
            Assert.DoesNotContain( "clrForm", strBody );
            // Inside a Repeater, the button's client id uses underscores while its hidden fields
            // are named with the $-separated unique id.
            Assert.Contains( "id=\"rp_ctl00_b_0\"", strBody );
            Assert.Contains( "document.getElementById(\"rp_ctl00_b_0\").onclick=new Function(" +
                "document.getElementById(\"rp$ctl00$b_BeforeClick\").value", strBody );
            Assert.Contains( "<input type=\"hidden\" id=\"rp$ctl00$b_AfterClick\" value=\"\"/>", strBody );
        }

        // TextBoxEx
        [Fact]
        public void TextBoxExWritesTextAlignAndImeModeStyles()
        {
            SiteRequest req = TestPage.Run( p => {
                // A null TextAlign or ImeMode writes no style at all, which the t2 expectation
                // checks.
                p.Form1.Controls.Add( new TextBoxEx { ID = "t1", TextAlign = "right", ImeMode = "disabled" } );
                p.Form1.Controls.Add( new TextBoxEx { ID = "t2", TextAlign = null, ImeMode = null } );
                } );
            string strBody = req.Body.ToString();
            Assert.Contains( "id=\"t1\" style=\"text-align:right;ime-mode:disabled;\"", strBody );
            Assert.Contains( "id=\"t2\" />", strBody );
        }
    }
}
