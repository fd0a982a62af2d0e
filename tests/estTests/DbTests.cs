/*
 * Runs estComCls against the database through SqlClient. The tests check logins, config loading,
 * item-based inserts, updates and deletes, raw SQL, error messages, and the master and tree
 * drop-downs. Each test hands a lambda to TestPage.Com, which gives it an estComCls, or to
 * TestPage.Run, which gives it a page with cCom, Session and Application. Methods that need a
 * SqlCommand get one from WithCmd, which opens its own connection for the length of the lambda.
 * The expected counts, texts and sums all rest on the rows already in the test database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using ralvatecCommCls;
using Xunit;

namespace estTests
{
    // estComCls on the database, through SqlClient and the stand-in
    public class DbTests
    {
        /// <summary>
        /// Flattens a drop-down into its item texts, with an asterisk after each selected item, so
        /// one array assertion checks both order and selection. For example, items B (selected) and
        /// A give { "B*", "A" }.
        /// </summary>
        private static string[] Texts( DropDownList cmb )
        {
            string[] ret = new string[cmb.Items.Count];
            for( int ii = 0; ii < ret.Length; ii++ )
                ret[ii] = cmb.Items[ii].Text + ( cmb.Items[ii].Selected ? "*" : "" );
            return( ret );
        }

        /// <summary>
        /// The command has empty text and is bound to a connection that is disposed when job
        /// returns or throws, so job must not keep the command afterwards.
        /// </summary>
        private static void WithCmd( Action<SqlCommand> job )
        {
            using( SqlConnection cn = new SqlConnection( TestPage.ConnStr ) ) {
                cn.Open();
                job( new SqlCommand( "", cn ) );
                }
        }

        // logging in
        [Fact]
        public void LogInFillsTheUserAndStampsDLOGIN()
        {
            // GetUserInfo must fill the user's fields and write the login time to DLOGIN. The
            // stored time must lie within one second of NowLogin.
            TestPage.Com( c => WithCmd( cmd => {
                Assert.True( c.GetUserInfo( cmd, "u1", "pw1" ) );
                Assert.Equal( 0, c.intErrNo );
                Assert.Equal( "一郎", c.UserName );
                Assert.Equal( 13, c.UserLvl );
                Assert.Equal( "管理者", c.UserLvlName );
                Assert.Equal( "G1", c.UserGrp );
                Assert.Equal( "管理/一課", c.UserGrpName );
                DateTime dtLogin = (DateTime)c.ScalarSQL( "select DLOGIN from MUSER where CUSERID = 'u1'" );
                Assert.True( Math.Abs( ( dtLogin - c.NowLogin ).TotalSeconds ) < 1 );
                } ) );
        }

        [Fact]
        public void LogInRulesUnknownWrongAndMd5Passwords()
        {
            TestPage.Com( c => WithCmd( cmd => {
                // Error 1 stands for an unknown user id and error 2 for a wrong password, each
                // with its own message in strErr.
                Assert.False( c.GetUserInfo( cmd, "nobody", "x" ) );
                Assert.Equal( 1, c.intErrNo );
                Assert.Equal( "指定のユーザは登録されていません。", c.strErr );
                Assert.False( c.GetUserInfo( cmd, "u1", "bad" ) );
                Assert.Equal( 2, c.intErrNo );
                Assert.Equal( "パスワードが一致しません。", c.strErr );
                Assert.True( c.GetUserInfo( cmd, "u2", "pw2" ) );
                // The same hex string is refused as a password in both upper and lower case. This
                // holds even for a user who has just logged in with the plain password.
                Assert.False( c.GetUserInfo( cmd, "u2", "D73EFD0695871B6B31571D93CDE99AF1" ) );
                Assert.False( c.GetUserInfo( cmd, "u2", "d73efd0695871b6b31571d93cde99af1" ) );
                Assert.Equal( 2, c.intErrNo );
                // Called without a password, GetUserInfo returns false, yet afterwards UserName
                // must hold u1's name.
                Assert.False( c.GetUserInfo( cmd, "u1" ) );
                Assert.Equal( "一郎", c.UserName );
                } ) );
        }

        // the settings from MCONFIG
        [Fact]
        public void LdConfigReadsMCONFIG()
        {
            TestPage.Com( c => {
                // ldConfig must return true and fill the settings. ProfitRate stays a string, so
                // it is compared with "12" and not with a number.
                Assert.True( c.ldConfig() );
                Assert.Equal( 150, c.HofMonth );
                Assert.True( c.IndCost );
                Assert.False( c.IndEst );
                Assert.Equal( "12", c.ProfitRate );
                } );
        }

        // writing rows through the item list
        [Fact]
        public void ItemsInsertUpdateDelete()
        {
            TestPage.Com( c => {
                c.strTbName = "TPROJHST";
                c.setItem( "CPROJID", "Q" );
                c.setItem( "NKIND", "02" );
                c.setItemFloat( "NADD", "1.0" );
                // DDATE is set to null, yet the check below expects a time within the last five
                // minutes. CNOTE, removed by unsetItem, must come back as DBNull. Both are what
                // InsItem is expected to write.
                c.setItem( "DDATE", (object)null );
                c.setItem( "CNOTE", "消える" );
                c.unsetItem( "CNOTE" );
                Assert.Equal( 0, c.InsItem() );
                Assert.Equal( 1, c.intUpNum );
                DataRow dr = c.SelectSQL( "select * from TPROJHST where CPROJID = 'Q' and NKIND = 2 and NADD = 1" ).Rows[0];
                Assert.True( (DateTime)dr["DDATE"] > DateTime.Now.AddMinutes( -5 ) );
                Assert.Equal( DBNull.Value, dr["CNOTE"] );

                // After initItem only CTEXT and DDATE go to UpItem. The date string must be stored
                // as that date with no time part.
                c.initItem();
                c.setItem( "CTEXT", "更新" );
                c.setItem( "DDATE", "2026/01/02" );
                Assert.Equal( 0, c.UpItem( "CPROJID = 'Q' and NKIND = 2" ) );
                Assert.Equal( 1, c.intUpNum );
                dr = c.SelectSQL( "select * from TPROJHST where CPROJID = 'Q' and NKIND = 2" ).Rows[0];
                Assert.Equal( "更新", dr["CTEXT"] );
                Assert.Equal( new DateTime( 2026, 1, 2 ), dr["DDATE"] );

                c.initItem();
                c.setItem( "CPROJID", "Q" );
                // The where clause names @CPROJID, and DelItem must fill it from the item of that
                // name set just above, or no row would be deleted.
                Assert.Equal( 0, c.DelItem( "CPROJID = @CPROJID and NKIND = 2" ) );
                Assert.Equal( 1, c.intUpNum );
                Assert.False( c.chkExist( "TPROJHST", "CPROJID = 'Q' and NKIND = 2" ) );

                c.strTbName = "MDIV";
                c.initItem();
                c.setItem( "NDID", "9" );
                c.setItem( "NVAL", "1" );
                c.setItem( "CNAME", "係数" );
                // The string "1.250" must come back equal to 1.25m. Decimal equality ignores
                // trailing zeros, so the returned scale does not matter here.
                c.setItem( "NCOEF", "1.250" );
                Assert.Equal( 0, c.InsItem() );
                Assert.Equal( 1.25m, c.ScalarSQL( "select NCOEF from MDIV where NDID = 9" ) );
                } );
        }

        [Fact]
        public void InsItemIdentKeepsTheNewIdentity()
        {
            TestPage.Com( c => {
                c.strTbName = "TFUNCTION";
                c.setItem( "CPROJID", "Q" );
                c.setItem( "NUFP", "3" );
                // InsItemIdent must leave the new row's identity in intKeyId. It must equal the
                // largest NFUNCID and be greater than 3.
                Assert.Equal( 0, c.InsItemIdent() );
                Assert.Equal( c.intKeyId, estComCls.ToInt( c.ScalarSQL( "select max(NFUNCID) from TFUNCTION" ) ) );
                Assert.True( c.intKeyId > 3 );
                } );
        }

        [Fact]
        public void UpItemExUpdatesElseInsertsAndDeletesOnEmptyItem()
        {
            // The same key is written twice. The first pass must insert and the second must
            // update, each reporting one row. Then CTEXT, the column named as the third argument,
            // is set to an empty string, and UpItemEx must delete the row.
            TestPage.Com( c => WithCmd( cmd => {
                string strWhere = "CPROJID = 'Q' and NKIND = 3 and NADD = 1";
                c.strTbName = "TPROJHST";
                foreach( string strText in new string[] { "挿入", "更新" } ) {
                    c.initItem();
                    c.setItem( "CPROJID", "Q" );
                    c.setItem( "NKIND", "3" );
                    c.setItem( "NADD", "1" );
                    c.setItem( "CTEXT", strText );
                    Assert.Equal( 0, c.UpItemEx( cmd, strWhere, "CTEXT" ) );
                    Assert.Equal( 1, c.intUpNum );
                    Assert.Equal( strText, c.ScalarSQL( "select CTEXT from TPROJHST where " + strWhere ) );
                    }
                c.unsetItem( "CTEXT" );
                c.setItem( "CTEXT", "" );
                Assert.Equal( 0, c.UpItemEx( cmd, strWhere, "CTEXT" ) );
                Assert.False( c.chkExist( "TPROJHST", strWhere ) );
                } ) );
        }

        [Fact]
        public void DuplicateBrokenReferenceAndOtherErrorsGiveTheirMessages()
        {
            SiteRequest req = TestPage.Run( p => {
                estComCls c = p.cCom;
                c.strTbName = "MCUSTOMER";
                c.setItem( "CCUSTID", "C1" );
                c.setItem( "CCUSTNAME", "重複" );
                // A second customer C1 must fail with 2627, the already-registered message and
                // error kind MT_ERR.
                Assert.Equal( 2627, c.InsItem() );
                Assert.Equal( "既に登録されています。", c.strErr );
                Assert.Equal( estComCls.MT_ERR, c.intErrKind );

                c.strTbName = "TPROJ";
                c.initItem();
                // The session's edit mode is set before each 547 case. Deleting a project that is
                // still referenced and inserting a row that points at a missing project expect
                // different messages for the same number.
                p.Session[estC.SES_EDITMODE] = estC.DB_DEL;
                Assert.Equal( 547, c.DelItem( "CPROJID = 'P1'" ) );
                Assert.Equal( "既に使用されているため削除できません。", c.strErr );
                Assert.Equal( estComCls.EK_USE, c.intErrKind );

                c.strTbName = "TPROJHST";
                c.setItem( "CPROJID", "ZZ" );
                c.setItem( "NKIND", "1" );
                c.setItem( "NADD", "1" );
                p.Session[estC.SES_EDITMODE] = estC.DB_INS;
                Assert.Equal( 547, c.InsItemIdent() );
                Assert.Equal( "参照先が既に削除されています。", c.strErr );

                c.strTbName = "MCUSTOMER";
                c.initItem();
                c.setItem( "CCUSTID", "C9" );
                // After initItem, only CCUSTID is set and CCUSTNAME is left out. This must give
                // 515, reported as an unexpected error whose text carries the number.
                Assert.Equal( 515, c.InsItem() );
                Assert.StartsWith( "予期せぬエラーです。\r\n（515:", c.strErr );
                Assert.Equal( estComCls.EK_ERR, c.intErrKind );
                } );
        }

        // running SQL
        [Fact]
        public void RunsSqlAndKeepsTheLastInTheSession()
        {
            // SelectSQL must leave its statement in the session under ERR_LASTSQL. chkExist is
            // true only when the where clause matches a row.
            TestPage.Run( p => {
                estComCls c = p.cCom;
                string strSql = "select CCUSTNAME from MCUSTOMER where CCUSTID = 'C1'";
                Assert.Equal( "顧客", c.SelectSQL( strSql ).Rows[0]["CCUSTNAME"] );
                Assert.Equal( strSql, p.Session[estC.ERR_LASTSQL] );
                Assert.Equal( 2, estComCls.ToInt( c.ScalarSQL( "select count(*) from MPRIBASE" ) ) );
                Assert.True( c.chkExist( "MPRIBASE", "NPRIKIND = 2" ) );
                Assert.False( c.chkExist( "MPRIBASE", "NPRIKIND = 9" ) );
                WithCmd( cmd => {
                    // RunSQL returns 0 and sets intUpNum to the number of changed rows. It returns
                    // non-zero when the table does not exist.
                    Assert.Equal( 0, c.RunSQL( cmd, "update MUSERLVL set CUSERLVL = '管理者' where NUSERLVL = 13" ) );
                    Assert.Equal( 1, c.intUpNum );
                    Assert.NotEqual( 0, c.RunSQL( cmd, "update NOTABLE set X = 1" ) );
                    } );
                } );
        }

        [Fact]
        public void SqlErrorsAndAnEmptyConnectionStringGiveTheirMessages()
        {
            TestPage.Run( p => {
                Assert.Null( p.cCom.ScalarSQL( "select X from NOTABLE" ) );
                Assert.StartsWith( "ＤＢ読込みに失敗しました（ExecuteScalar）。\r\n（50000:", p.cCom.strErr );
                p.Application[estC.APP_CONNSTR] = "";
                // A new estComCls is built after the connection string is cleared. SelectSQL and
                // ScalarSQL must both return null with the no-connection-string message. strErr is
                // emptied between the two calls, so the second message comes from ScalarSQL
                // itself.
                estComCls c = new estComCls( p.Application, p.Session, p );
                Assert.Null( c.SelectSQL( "select 1" ) );
                Assert.Equal( "接続文字列が指定されていません。", c.strErr );
                c.strErr = "";
                Assert.Null( c.ScalarSQL( "select 1" ) );
                Assert.Equal( "接続文字列が指定されていません。", c.strErr );
                } );
        }

        // the master drop-downs
        [Fact]
        public void FillsMasterDropDowns()
        {
            TestPage.Com( c => {
                DropDownList cmb = new DropDownList();
                // Division kind 1 must list B first and selected. SelectDiv with only the kind
                // gives all of its rows. Adding a value gives that single row, or null for a value
                // that does not exist.
                c.setDivCmb( cmb, 1 );
                Assert.Equal( new[] { "B*", "A" }, Texts( cmb ) );
                Assert.Equal( 2, c.SelectDiv( 1 ).Rows.Count );
                Assert.Equal( 1.5m, c.SelectDiv( 1, 1 )["NCOEF"] );
                Assert.Null( c.SelectDiv( 1, 9 ) );
                cmb = new DropDownList();
                Assert.Equal( 2, c.setPriCmb( cmb ) );
                Assert.Equal( new[] { "原価", "単価" }, Texts( cmb ) );
                cmb = new DropDownList();
                Assert.Equal( 2, c.setProcCmb( cmb ) );
                Assert.Equal( new[] { "設計", "製造*" }, Texts( cmb ) );
                // The value "9" is not in the list, so the selection stays on "2". A listed value
                // such as "1" is selected.
                c.setCmbDefValue( cmb, "9" );
                Assert.Equal( "2", cmb.SelectedValue );
                c.setCmbDefValue( cmb, "1" );
                Assert.Equal( "1", cmb.SelectedValue );
                cmb = new DropDownList();
                Assert.Equal( 1, c.setCustCmb( cmb ) );
                // Customer items read as the id in parentheses followed by the name. setCustCmb
                // returns the number of items.
                Assert.Equal( "(C1)顧客", cmb.Items[0].Text );
                } );
        }

        // the group drop-down
        [Fact]
        public void GroupDropDownFollowsTheTree()
        {
            TestPage.Com( c => {
                DropDownList cmb = new DropDownList();
                // With the user TestPage.Com sets up by default, the list starts at G1 with G1
                // selected. Each text shows the path of names from the top.
                c.setGrpCmb( cmb );
                Assert.Equal( new[] { "(G1)管理/一課*", "(G11)管理/一課/一係" }, Texts( cmb ) );
                // getUnderGrps returns a quoted, comma-separated list of the group and all groups
                // below it. With G1 as the second argument, G1 and G11 drop out of EST_ADMIN's
                // list.
                Assert.Equal( "'G1','G11'", c.getUnderGrps( "G1" ) );
                Assert.Equal( "'EST_ADMIN','G2'", c.getUnderGrps( "EST_ADMIN", "G1" ) );
                } );
        }

        [Fact]
        public void GroupDropDownRootEntryAdminGroupAndOwnSubtree()
        {
            TestPage.Com( c => {
                DropDownList cmb = new DropDownList();
                // Adding UL_ROOT to level 13 lists the whole tree, and the passed group EST_ADMIN
                // is the selected entry.
                c.setGrpCmb( cmb );
                Assert.Equal( new[] { "(EST_ADMIN)管理*", "(G1)管理/一課", "(G11)管理/一課/一係", "(G2)管理/二課" }, Texts( cmb ) );
                }, 13 | estC.UL_ROOT, "EST_ADMIN" );
            TestPage.Com( c => {
                DropDownList cmb = new DropDownList();
                // With (null, G1, true) only the 【ルート】 entry and G2 must appear. With (EST_ADMIN,
                // G2, false) only G1 and G11 must appear, with G1, the user's group, selected.
                c.setGrpCmb( cmb, null, "G1", true );
                Assert.Equal( new[] { "【ルート】", "(G2)管理/二課" }, Texts( cmb ) );
                cmb = new DropDownList();
                c.setGrpCmb( cmb, "EST_ADMIN", "G2", false );
                Assert.Equal( new[] { "(G1)管理/一課*", "(G11)管理/一課/一係" }, Texts( cmb ) );
                }, 13 | estC.UL_ROOT, "G1" );
        }

        // the project drop-down and chkParent
        [Fact]
        public void ProjectDropDownAndParentCheck()
        {
            TestPage.Com( c => {
                DropDownList cmb = new DropDownList();
                // A quoted group list gives that group's projects as paths. The same cmb is reused
                // below, so each call must replace the items rather than add to them.
                c.setProjCmb( cmb, "'G1'" );
                Assert.Equal( new[] { "(P1)親*", "(P2)親/子", "(P3)親/子/孫" }, Texts( cmb ) );
                // With a project id and null, the list leaves out P2 and everything below it (P3)
                // and keeps the rest.
                c.setProjCmb( cmb, "P2", null );
                Assert.Equal( new[] { "(P1)親*", "(Q)他" }, Texts( cmb ) );
                c.setProjCmb( cmb, "'NONE'" );
                Assert.Empty( cmb.Items );
                Assert.Equal( "'P1','P2','P3'", c.getChildProjs( "P1" ) );
                // chkParent(project, parent) refuses a parent that lies under the project, and
                // refuses the project itself as its own parent. It sets strErr only on refusal.
                Assert.True( c.chkParent( "P3", "P1" ) );
                Assert.Equal( "", c.strErr );
                Assert.False( c.chkParent( "P1", "P3" ) );
                Assert.Equal( "自分の配下プロジェクトを親プロジェクトには指定できません。", c.strErr );
                Assert.False( c.chkParent( "Q", "Q" ) );
                } );
        }

        // a project being edited
        [Fact]
        public void ChkEditingNamesWhoAndSince()
        {
            TestPage.Com( c => {
                // chkEditing is true for a project no one holds. For a held project it is false,
                // and strErr names the holder and the start time, formatted with DateTime's
                // current-culture ToString.
                Assert.True( c.chkEditing( "Q" ) );
                Assert.False( c.chkEditing( "P1" ) );
                Assert.Equal( "クライアントで編集中のため操作できません。\r\nテスト(u1)さんが" + new DateTime( 2026, 4, 1, 9, 30, 0 ) + "から編集しています。", c.strErr );
                } );
        }

        // a project's scale
        [Fact]
        public void GetProjScaleSumsTheProject()
        {
            TestPage.Com( c => {
                // The sums are compared through ToInt, so the test does not rely on the type of
                // the ps_ and pr_ fields.
                Assert.True( c.GetProjScale( "P1" ) );
                Assert.Equal( 15, estComCls.ToInt( c.ps_ufp ) );
                Assert.Equal( 26, estComCls.ToInt( c.ps_fp ) );
                Assert.Equal( 307, estComCls.ToInt( c.ps_loc ) );
                Assert.Equal( 15, estComCls.ToInt( c.ps_hour ) );
                Assert.Equal( 8, estComCls.ToInt( c.pr_hour ) );
                Assert.Equal( 70, estComCls.ToInt( c.pr_loc ) );
                } );
        }

        // a project's history
        [Fact]
        public void GetProjHistReadsLatestOldestOrNumbered()
        {
            TestPage.Com( c => {
                // The third argument picks the row: 1 the latest, 2 the oldest, and 100 the
                // version given as the fourth argument. Kind 2 has no rows for P1, so that call
                // returns false.
                Assert.True( c.getProjHist( "P1", 1, 1, 0 ) );
                Assert.Equal( "三版", c.phText );
                Assert.Equal( 30, c.phNum );
                Assert.Equal( "c", c.phNote );
                Assert.Equal( new DateTime( 2026, 3, 1 ), c.phDate );
                Assert.True( c.getProjHist( "P1", 1, 2, 0 ) );
                Assert.Equal( "初版", c.phText );
                Assert.True( c.getProjHist( "P1", 1, 100, 2 ) );
                Assert.Equal( "二版", c.phText );
                Assert.False( c.getProjHist( "P1", 2, 1, 0 ) );
                } );
        }
    }
}
