/*
 * Customer registration page that demands ReqLvl UL_ADMIN. The first request fills the group,
 * process-division and customer drop-downs. A save validates the three text fields and inserts a
 * MCUSTOMER row through estComCls's item list. It then reloads the customer list with the new id
 * selected. Each failed check or insert calls FooterMsg and stops there.
 */
using System;
using System.Web.UI.WebControls;
using obmeVan;
using ralvatecCommCls;

namespace example
{
    /// <summary>
    /// 得意先登録（管理者のみ）
    /// </summary>
    public class Main : obsaTo.PageEx
    {
        protected DropDownList cmbGrp;
        protected DropDownList cmbDiv;
        protected DropDownList cmbCust;
        protected TextBoxEx txtCustId;
        protected TextBoxEx txtCustName;
        protected TextBoxEx txtSort;

        protected override void OnInit( EventArgs e )
        {
            // Set before base.OnInit runs, so the level is already in place for whatever PageEx
            // does there.
            ReqLvl = estC.UL_ADMIN;
            base.OnInit( e );
        }

        protected void Page_Load( object sender, EventArgs e )
        {
            if( !IsPostBack ) {
                cCom.setGrpCmb( cmbGrp );
                cCom.setDivCmb( cmbDiv, estC.DIV_PROCESS );
                cCom.setCustCmb( cmbCust );
                }
        }

        protected void btnSave_Click( object sender, EventArgs e )
        {
            // Each field is checked against its own combination of flags. The || operator stops at
            // the first failing check, and that check's message goes out through FooterMsg.
            if( !cCom.chkStrPara( txtCustId.Text, estComCls.CHK_ESS | estComCls.CHK_HAN ) ||
                !cCom.chkStrPara( txtCustName.Text, estComCls.CHK_ESS ) ||
                !cCom.chkStrPara( txtSort.Text, estComCls.CHK_NUM_P ) ) {
                cCom.FooterMsg();
                return;
                }
            cCom.strTbName = "MCUSTOMER";
            cCom.initItem();
            cCom.setItem( "CCUSTID", txtCustId.Text );
            cCom.setItem( "CCUSTNAME", txtCustName.Text );
            cCom.setItem( "NSORT", txtSort.Text );
            // A non-zero result is the database error number. For example, an id that already
            // exists gives 2627 (see DbTests), and the list and selection are then left unchanged.
            if( cCom.InsItem() != 0 ) {
                cCom.FooterMsg();
                return;
                }
            cCom.setCustCmb( cmbCust );
            cCom.setCmbDefValue( cmbCust, txtCustId.Text );
            cCom.FooterMsg( "保存しました。", estComCls.MT_INF );
        }
    }
}
