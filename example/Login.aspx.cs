/*
 * Handles the login button by checking the id and password through estComCls.GetUserInfo, on a
 * connection that stays open only for that check. On success it loads the configuration into
 * Application state, copies the user's fields into Session and redirects to Main.aspx. On failure
 * it calls FooterMsg and returns before Session or Application is touched, so a refused login
 * leaves both as they were.
 */
using System;
using System.Data.SqlClient;
using obmeVan;
using ralvatecCommCls;

namespace example
{
    /// <summary>
    /// ログイン：ユーザー情報を Session へ
    /// </summary>
    public class Login : System.Web.UI.Page
    {
        protected TextBoxEx txtUserId;
        protected TextBoxEx txtPasswd;
        protected ButtonEx btnLogin;

        protected void btnLogin_Click( object sender, EventArgs e )
        {
            estComCls cCom = new estComCls( Application, Session, this );
            Boolean bOk;
            using( SqlConnection cnDB = new SqlConnection( Application[estC.APP_CONNSTR].ToString() ) ) {
                cnDB.Open();
                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = cnDB;
                bOk = cCom.GetUserInfo( sqlCmd, txtUserId.Text, txtPasswd.Text );
                }
            if( !bOk ) {
                cCom.FooterMsg();
                return;
                }
            // Application state is shared by every session, and it is overwritten on each
            // successful login. A login by any user therefore reloads these settings for all
            // users.
            cCom.ldConfig();
            Application[estC.APP_HMONTH] = cCom.HofMonth;
            Application[estC.APP_INDCOST] = cCom.IndCost;
            Application[estC.APP_INDEST] = cCom.IndEst;
            Session[estC.LOGIN_USERLVL] = cCom.UserLvl;
            Session[estC.LOGIN_USERLVLNAME] = cCom.UserLvlName;
            Session[estC.LOGIN_USERID] = cCom.UserId;
            Session[estC.LOGIN_USERNAME] = cCom.UserName;
            Session[estC.LOGIN_USERGRP] = cCom.UserGrp;
            Session[estC.LOGIN_USERGRPNAME] = cCom.UserGrpName;
            Session[estC.LOGIN_LASTLOGIN] = cCom.LastLogin;
            Session[estC.LOGIN_NOWLOGIN] = cCom.NowLogin;
            Response.Redirect( "Main.aspx" );
        }
    }
}
