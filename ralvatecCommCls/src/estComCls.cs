/*
 * Gives ASP.NET Web Forms pages one helper object per request. It runs SQL Server queries through
 * the "ConnStr" connection string from application state, converts and validates form text, fills
 * DropDownLists from master tables, and builds INSERT, UPDATE and DELETE statements from a
 * column-to-value Hashtable. It also checks a login against VUSER and writes status messages into
 * a footer frame through startup scripts. On failure most database methods leave their outcome in
 * shared error fields (message, number, kind), which callers read through properties. For writes,
 * callers set strTbName, call initItem and setItem, then call InsItem, UpItem, DelItem or UpItemEx
 * and read intUpNum or intKeyId. getProjHist, GetProjScale and GetUserInfo put their results into
 * fields that are exposed as read-only properties.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ralvatecCommCls
{
    /// <summary>
    /// estComCls の概要の説明です。
    /// </summary>
    public class estComCls
    {
        /* for chkStrPara */
        public const int CHK_ESS = 1;
        /// <summary>
        /// Bit flags for the mode argument of chkStrPara. Each is a distinct power of two, so they
        /// can be added or ORed together, and chkStrPara tests each one with a bitwise AND.
        /// </summary>
        public const int CHK_HAN = 2;
        public const int CHK_NUM = 4;
        public const int CHK_REAL = 8;
        public const int CHK_PLUS = 16;
        /// <summary>
        /// CHK_NUM_P is 4 + 16 = 20: the text must parse as an integer and must not be negative.
        /// CHK_REAL_P is 8 + 16 = 24, the same rule for real numbers.
        /// </summary>
        public const int CHK_NUM_P = CHK_NUM + CHK_PLUS;
        public const int CHK_REAL_P = CHK_REAL + CHK_PLUS;

        private const string XML_CONN = "estAdoConf.xml";

        /* for v1.1.39707より プロセス別基本コストマスタ対応 */
        public const int EK_NORM = 0; /* 不明 */
        /// <summary>
        /// setUserErrStr and setErrStr store these kinds in p_intErrKind, which callers read
        /// through intErrKind. EK_USE and EK_REF both come from the same SQL error number and are
        /// told apart by the session EditMode.
        /// </summary>
        public const int EK_DUP = 1; /* 重複 */
        public const int EK_ERR = 2; /* その他エラー */
        public const int EK_USE = 3; /* 使用中、削除不可 */
        public const int EK_REF = 4; /* 参照先なし、既に削除されている */

        /// <summary>
        /// Message types for FooterMsg and ToFooterMsgClass. Any value outside these four falls to
        /// the normal black style.
        /// </summary>
        public const int MT_NON = 0; /* 通常 */
        public const int MT_ERR = 1; /* エラー */
        public const int MT_WARN = 2; /* 警告 */
        public const int MT_INF = 3; /* 情報 */

        /// <summary>
        /// RegisterStartupScript and IsStartupScriptRegistered use these as keys. ASP.NET keeps
        /// only one script per page type and key, so a later registration under the same key in the
        /// same request is ignored.
        /// </summary>
        private const string KEY_SETFOCUS = "setfocus";
        private const string KEY_FOOTERMSG = "FooterMsg";
        private const string KEY_CLRFOOTERMSG = "clrFooterMsg";
        //
        // EstmateSystemの共通パラメータ
        //
        // 【エラー情報】
        private string p_strSysErr; /* システムメッセージ */
        /// <summary>
        /// Error state shared by all methods. initErrInfo resets it, and failing methods overwrite
        /// it. Successful calls do not clear it, so a caller that needs a fresh status should call
        /// initErrInfo first.
        /// </summary>
        private int p_intErrNo = 0;	/* システムエラー番号(編集処理) */
        private int p_intErrKind = 0;	/* エラーの種類 */
        private string p_strErr;	/* エラー内容 */
        private string p_strTbName;	/* テーブル（ビュー）名 */
        /// <summary>
        /// Set to the row count of the last ExecuteNonQuery in RunSQL, InsItem, UpItem or DelItem.
        /// UpItemEx reads it to detect an update that matched no rows.
        /// </summary>
        private int p_intUpNum = 0; /* 更新処理件数 */
        /// <summary>
        /// Assigned only by InsItemIdent, after InsItem returned 0, from GetIdentId on the same
        /// connection.
        /// </summary>
        private int p_intKeyId = 0; /* 最後に挿入されたテーブルのIdentity Column の値 */
        //
        // 【ユーザ情報】
        //    [Session("EditMode"]...... -1(ログイン)、1(処理)、2(マスタ)
        //    [Session("UserGrp"]..... 0が識別子なので、ユーザグループの基点
        //    [Session("UserLvl"]..... 12=1+4+8、13=1+4+8+16、31=1+2+4+8+16
        //    [Session("UserID"]...... そのままユーザID
        private string p_uid;
        /// <summary>
        /// Holds the CPASSWD value read from VUSER. After a successful password check it is
        /// replaced by the typed password.
        /// </summary>
        private string p_pswd;
        private string p_uname;
        private int p_ulvl;
        private string p_ulvlname;
        private string p_ugrp;
        private string p_ugrpname;
        /// <summary>
        /// Typed as object because DLOGIN may come back as DBNull.
        /// </summary>
        private object p_lastLogin;
        private DateTime p_nowLogin;
        private string p_lastProjid;
        //
        // 【環境パラメータ】
        //    ＤＢが参照される動的なパラメータ
        //
        private Boolean p_IndCost;
        private Boolean p_IndEst;
        private int p_HofMonth;
        private string p_ProfitRate;
        //
        // 【差分履歴関連】
        //    [typ]...1(View_最新)、2(View_最古)、3(GetNext_最新)、4(GetNext_最古)、100(その他)
        //    [nadd] GetNextで設定した変数をすぐに使用することが前提のため、本変数はなし。っていいたいけど
        //           Cookieを使いたくないから、一時的に用意する
        private object p_phDate;
        /// <summary>
        /// Filled by getProjHist from the first matching TPROJHST row. A call that finds no row
        /// leaves the previous values in place.
        /// </summary>
        private int p_phNum;
        private double p_phMoney;
        private string p_phText;
        private string p_phNote;
        /// <summary>
        /// Filled by GetProjScale. These are typed as object because a SUM over no rows returns
        /// DBNull.
        /// </summary>
        private object p_ps_ufp;
        private object p_ps_fp;
        private object p_ps_loc;
        private object p_ps_hour;
        private object p_pr_hour;
        private object p_pr_loc;
        //
        // 【Web関連】
        //
        private string g_connstr;
        private HttpSessionState g_sess;
        private HttpApplicationState g_app;
        private System.Web.UI.Page g_page;
        private clsCrypt cCrypt;
        //
        // 【Itemリスト】
        private Hashtable p_Items = new Hashtable();


        //
        /* ＋def b20011029 */
        // estComClsのコンストラクタです。
        //
        //［引数］
        //  App:  HttpApplicationState(2.0)のObject
        //  Sess: HttpSessionState(4.3)のObject
        //  Pag:  UI.Page(6.2)のObject
        //
        public estComCls( HttpApplicationState App, HttpSessionState Sess, Page Pag )
        {
            // Error fields and the table name start empty so that an error message from a previous
            // object never appears.
            initErrInfo();
            p_strTbName = "";

            p_Items.Clear();
            p_IndCost = false;
            p_IndEst = false;
            // Until ldConfig reads an SK_HMONTH row, HofMonth stays 140.
            p_HofMonth = 140; /* 必要になったら346を使って接続先毎の MCONFIG　から取る */
            p_phMoney = 0;
            g_app = App;
            g_sess = Sess;
            g_page = Pag;
            // Application state must hold "ConnStr"; otherwise ToString is called on null and the
            // constructor throws NullReferenceException.
            g_connstr = g_app["ConnStr"].ToString();
            // GetUserInfo_sub uses this clsCrypt instance to encode the typed password, and the
            // crypt property hands it to callers.
            cCrypt = new clsCrypt("CRYPT_KEY_PLACEHOLDER");
        }


        //
        // エラー情報に関する変数初期化処理
        //
        public void initErrInfo()
        {
            // Only the four error fields are reset; p_intUpNum, p_intKeyId and p_strTbName keep
            // their values.
            p_strErr = "";
            p_intErrNo = 0;
            p_intErrKind = 0;
            p_strSysErr = "";
        }

        //
        // 定義可能なユーザエラー文字列を返す
        //
        // p_intErrNo をあらかじめセットしておくこと
        private string setUserErrStr( int errNo )
        {
            // Maps an error number to a user message and an error kind, and stores both. The
            // default branch embeds p_strSysErr, so that field must be set first, which is why
            // both setErrStr overloads assign it before calling here. Example: a plain Exception
            // gives number -1, which falls to the default branch and produces the unexpected-error
            // text followed by "(-1:<message>)".
            switch( errNo )
            {
                case estC.DBER_DUP: /* 重複エラー */
                    p_strErr = "既に登録されています。";
                    p_intErrKind = EK_DUP;
                    break;
                case estC.DBER_REF: /* 削除不可エラー(外部キー制約) */
                    // The same constraint error means different things depending on the session
                    // EditMode. In delete mode the row is still referenced; otherwise the
                    // referenced row is gone. ToInt turns a missing session value into 0.
                    if( ToInt( g_sess["EditMode"] ) == estC.ED_DEL ) {
                        p_strErr = "既に使用されているため削除できません。";
                        p_intErrKind = EK_USE;
                        }
                    else {
                        p_strErr = "参照先が既に削除されています。";
                        p_intErrKind = EK_REF;
                        }
                    break;
                default:
                    p_strErr = "予期せぬエラーです。\r\n（" + errNo + ":" + p_strSysErr + ")";
                    p_intErrKind = EK_ERR;
                    break;
            }
            return p_strErr;
        }

        //
        // エラー情報をセットする
        //
        private void setErrStr( Exception ex, string strErr )
        {
            // Handles any exception type; these carry no error number, so p_intErrNo becomes -1.
            // p_strSysErr is set before setUserErrStr because the default message reads it.
            p_intErrKind = EK_ERR;
            p_strSysErr = ex.Message;
            /* 承継元のExceptionにNoはないので自動代入＆代入時にシステムメッセージを作る */
            p_intErrNo  = -1;

            // IsNull treats an empty string like null, so passing "" also selects the generated
            // message. A caller-supplied message gets the system message appended in parentheses,
            // and the kind stays EK_ERR.
            if( IsNull( strErr ) )
                p_strErr = setUserErrStr( p_intErrNo );
            else
                p_strErr = strErr + "\r\n（" + p_strSysErr + ")";
        }
        /// <summary>
        /// The compiler picks this overload when the argument's static type is SqlException. It
        /// keeps ex.Number, so setUserErrStr can recognise duplicate and reference errors.
        /// </summary>
        private void setErrStr( SqlException ex, string strErr )
        {
            p_intErrKind = EK_ERR;
            p_strSysErr = ex.Message;
            p_intErrNo  = ex.Number;

            if(IsNull(strErr))
                p_strErr = setUserErrStr( p_intErrNo );
            else
                p_strErr = strErr + "\r\n（" + p_intErrNo + ":" + p_strSysErr + ")";
        }
        /* def b20011029＋ */

        //
        // 環境情報 By MCONFIG
        //
        public Boolean ldConfig()
        {
            // Reads every MCONFIG row and lets the NCONFKEY of each row choose which setting it
            // fills; unknown keys are skipped. It returns false when the table is empty, or null
            // because no connection string is set. SQL errors from SelectSQL are not caught here
            // and reach the caller.
            Boolean bret = false;
            string strSql = "select * from MCONFIG ";
            int ii;
            DataTable tb = SelectSQL( strSql );

            if( IsValidDT(tb) )
            {
                for( ii=0; ii<tb.Rows.Count; ii++ )
                {
                    DataRow dr = tb.Rows[ii];
                    switch( ToInt(dr["NCONFKEY"]) )
                    {
                        case estC.SK_HMONTH: /* hourofmonth */
                            p_HofMonth = ToInt(dr["NINT"]);
                            break;
                        case estC.SK_INDCOST: /* 該当工数取込制限 */
                            p_IndCost = CtoB(dr["CFLG"]);
                            break;
                        case estC.SK_INDEST: /* 該当見積取込制限 */
                            p_IndEst = CtoB(dr["CFLG"]);
                            break;
                        case estC.SK_PRPFITRATE: /* プロジェクト評価率 */
                            // The profit rate is kept as text from ToStr with CNV_INT, not as a
                            // number.
                            p_ProfitRate = ToStr( dr["NINT"],estC.CNV_INT);
                            break;
                        default:
                            break;
                    }
                }
                // Only a table with rows needs disposing here, because IsValidDT already disposes
                // an empty one.
                tb.Dispose();
                bret = true;
            }

            return( bret );
        }

        //
        // ＤＢ３戦士
        //
        public static string ToStr( DataTable tb, int iRow, string strClm, int typ )
        {
            // Reads the cell as text and parses it with ToInt(string), so DBNull becomes "" and
            // then 0. A value with non-zero fraction digits, such as "1.5", makes int.Parse throw.
            int iTmp = ToInt( tb.Rows[iRow][strClm].ToString() );
            return( ToStr(iTmp,typ) );
        }
        public static string ToStr( int intData, int typ )
        {
            // Both integer codes use "#,##0", which groups thousands with the current culture's
            // separator: 1234567 becomes "1,234,567". Any other code uses "G", which gives
            // "1234567".
            string strFmt = "G";
            switch( typ )
            {
                case estC.CNV_INT_C:
                    strFmt = "#,##0";
                    break;
                case estC.CNV_INT_M:
                    strFmt = "#,##0";
                    break;
                default:
                    strFmt = "G";
                    break;
            }
            return( intData.ToString(strFmt) );
        }
        public static string ToStr( double dblData, int typ )
        {
            string strFmt = "G";
            switch( typ )
            {
                case estC.CNV_INT_C:
                    strFmt = "#,##0";
                    break;
                case estC.CNV_INT_M:
                    strFmt = "#,##0";
                    break;
                // "0.##" rounds to at most two decimals and drops trailing zeros: 3.456 gives
                // "3.46" and 2.0 gives "2".
                case estC.CNV_DBL_2:
                    strFmt = "0.##";
                    break;
                default:
                    strFmt = "G";
                    break;
            }
            return( dblData.ToString(strFmt) );
        }
        // オブジェクトの型を判断して渡す
        public static string ToStr( Object objData, int typ )
        {
            string strBuf = "";
            switch( typ )
            {
                case estC.CNV_DBL_2:
                    strBuf = ToStr( Convert.ToDouble(objData), typ );
                    break;
                default:
                    strBuf = ToStr( ToInt(objData), typ );
                    break;
            }
            return( strBuf );
        }

        // 負の値を赤文字にした色を返す
        public static Color ToColorRed( int inum )
        {
            // Zero counts as non-negative and is shown black.
            Color col;
            if( inum >= 0 )
                col = Color.Black;
            else
                col = Color.Red;
            return( col );
        }

        //
        // 全角を考慮した数値以外排除
        //
        public static string TrimNum( string strIn )
        {
            // Keeps the first run of ASCII digits, commas, minus signs and periods, skips anything
            // before it, and stops at the first other character after it. Example: "¥1,234円" gives
            // "1,234" and "ab12x34" gives "12". Full-width digits lie outside '0'..'9', so they
            // count as other characters.
            string strBuf = "";
            char ch;
            int ii;
            bool bFlg;
            bool bStarted = false;

            for( ii=0; ii<strIn.Length; ii++ )
            {
                ch = strIn[ii];
                bFlg = true;
                if( ( ch<'0' || ch>'9' ) && ch != ',' && ch != '-' && ch != '.' ) {
                    bFlg = false;
                }

                if( bFlg )
                {
                    bStarted = true;
                    /* 仮出力*/
                    strBuf += ch;
                }
                else
                {
                    if( bStarted )
                        break;
                    /* それ以外は、何も出力しない */
                }
            }
            return( strBuf );
        }

        //
        // 数値への変換
        public static int ToInt(
            string strData  /* 変換元 */
            )
        {
            // An empty string gives 0. NumberStyles.Number accepts surrounding spaces, a sign,
            // thousands separators and a decimal point, so "1,234" gives 1234 and " -5 " gives -5,
            // while "abc" throws FormatException. IsInt depends on that exception.
            if(strData.Length > 0){
                return( int.Parse(strData, System.Globalization.NumberStyles.Number) ); /* def:Currency */
                }
            else {
                return(0);
                }
        }
        public static int ToInt(
            Object o      /* 変換元 */
            )
        {
            // null, DBNull and objects whose text is empty give 0. A string passed as object goes
            // to Convert.ToInt32, which does not accept thousands separators, so
            // ToInt((object)"1,234") throws while ToInt("1,234") returns 1234. The overload is
            // chosen by the argument's static type.
            int inum = 0;
            if(IsNull(o) == true)
                inum = 0;
            else
                inum = Convert.ToInt32( o );
            return( inum );
        }
        public static decimal ToDecimal(
            Object o      /* 変換元 */
            )
        {
            // Same empty-value rule as ToInt(object): null, DBNull and empty text become 0m.
            decimal dec;
            if(IsNull(o) == true)
                dec = 0.0m;
            else
                dec = Convert.ToDecimal( o );
            return( dec );
        }

        // 浮動小数点数への変換
        /* ＋add by42 */
        public static double ToDouble(
            string strData  /* 変換元 */
            )
        {
            // Parses like ToInt(string) but into a double: "1,234.5" gives 1234.5 and "" gives 0.
            // Exponent notation such as "1e3" is not accepted by NumberStyles.Number and throws.
            if(strData.Length > 0){
                return( double.Parse(strData, System.Globalization.NumberStyles.Number) );
                }
            else {
                return(0);
                }
        }
        /* add by24＋ */

        // ブール値→SQL用数値
        public static int BtoI(
            Boolean bIn     /* 変換元 */
            )
        {
            // Turns a flag into the 1 or 0 stored in integer columns.
            if(bIn == true){
                return( 1 );
                }
            else {
                return( 0 );
                }
        }

        // ブール値→SQL用数値NOT版
        public static int notBtoI(
            Boolean bIn     /* 変換元 */
            )
        {
            return( BtoI(!bIn) );
        }

        // SQL用数値→ブール値
        public static Boolean ItoB(
            int iIn    /* 変換元 */
            )
        {
            // Any non-zero value, including a negative one, counts as true.
            if( iIn == 0 ){
                return( false );
                }
            else {
                return( true );
                }
        }

        // SQL用数値→ブール値NOT版
        public static Boolean notItoB(
            int iIn    /* 変換元 */
            )
        {
            return( !ItoB(iIn) );
        }

        // SQL用文字列→ブール値
        public static Boolean CtoB(
            Object o   /* 変換元 */
            )
        {
            // Only the first character decides: '1', 'T' or 't' mean true. So "10", "true" and "T"
            // give true, while "0", "F", "", null and DBNull give false.
            Boolean bret = false;
            string strData;

            if(IsNull(o) == false){
                strData = o.ToString();
                if(strData.Length != 0){
                    if(strData[0] == '1')
                        bret = true;
                    else{
                        strData = strData.ToUpper();
                        if(strData[0] == 'T')
                            bret = true;
                        }
                    }
                }
            return( bret );
        }

        // ブール値→SQL用文字列
        public static string BtoC(
            Boolean b
            )
        {
            // The inverse of CtoB for character flag columns: "1" or "0".
            string sret = "0";
            if(b == true)
                sret = "1";
            return( sret );
        }

        // 文字列→トゥルーHTML文字列
        public static string ToHtml(
            string s
            )
        {
            string sret;
            // Encoding comes first so the inserted <br> tags are not escaped. Only CR-LF pairs are
            // converted; a lone LF stays as it is.
            sret = HttpUtility.HtmlEncode(s);
            sret = sret.Replace("\r\n", "<br>\r\n");
            return(sret);
        }

        // null値チェック
        public static Boolean IsNull(
            Object o
            )
        {
            // True for null, DBNull and any object whose ToString is empty. An empty string
            // therefore counts as null, but a single space does not.
            Boolean bret = true;
            if(o != null)
                if(o != System.DBNull.Value)
                    if(o.ToString().Length > 0)
                        bret = false;
            return( bret );
        }

        // DataTable値チェック
        public static Boolean IsValidDT(
            DataTable dt
            )
        {
            // Side effect: an empty table is disposed here, so a caller must not use the table
            // after a false result.
            Boolean bRet = false;
            if(dt != null){
                if(dt.Rows.Count > 0){
                    bRet = true;
                    }
                else {
                    dt.Dispose();
                    }
                }
            return( bRet );
        }

        // セッション存在チェック
        public Boolean IsSet(
            string sessKey
            )
        {
            Boolean bret = false;
            // Both conditions are needed: the key must exist and its text must be non-empty.
            if( ( g_sess[sessKey] != null ) && ( g_sess[sessKey].ToString().Length  > 0 ) ) {
                bret = true;
                }
            return(bret);
        }

        //
        // 権利ビット チェック
        //
        public Boolean chkComp( int lvl )
        {
            Boolean bRet = false;
            // Also overwrites p_ulvl from the session, so UserLvl then reflects the session rather
            // than the last login. A missing session value converts to 0. Example: session level
            // 13 and lvl 12 give 13 & 12 = 12, which is true; lvl 2 gives 0, which is false. lvl 0
            // always passes.
            p_ulvl = Convert.ToInt32( g_sess["UserLvl"] );
            if( ( p_ulvl & lvl ) == lvl ) {
                bRet = true;
                }
            return( bRet );
        }

        // 権利ビット チェック(論理値付)
        public Boolean chkComp( int lvl, Boolean bbool )
        {
            // When bbool is false the rights are not checked and false is returned.
            Boolean bRet = bbool;
            if( bbool ) {
                bRet = chkComp(lvl);
                }
            return( bRet );
        }

        //
        // パラメータチェック
        //
        public Boolean chkStrPara( string strIn, int mode )
        {
            Boolean bRet = true;
            if( ( mode & CHK_ESS ) != 0 ) {
                if( strIn.Length == 0 ) {
                    p_strErr = "必須項目が入力されていません。";
                    bRet = false;
                    }
                }
            if( bRet ) {
                if( ( mode & CHK_HAN ) != 0 ) {
                    if( !IsHAN( strIn ) ) {
                        p_strErr = "許可された半角英数文字以外が使用されています。";
                        bRet = false;
                        }
                    }
                }
            if( bRet ) {
                if( ( mode & CHK_NUM ) != 0 ) {
                    if( !IsInt( strIn ) ) {
                        p_strErr = "整数のみ入力可能です。";
                        bRet = false;
                        }
                    }
                }
            if( bRet ) {
                if( ( mode & CHK_REAL ) != 0 ) {
                    if( !IsReal( strIn ) ) {
                        p_strErr = "数値のみ入力可能です。";
                        bRet = false;
                        }
                    }
                }
            if( bRet ) {
                if( ( mode & CHK_PLUS ) != 0 ) {
                    if( !IsPlus( strIn ) ) {
                        p_strErr = "正の数のみ入力可能です。";
                        bRet = false;
                        }
                    }
                }
            return( bRet );
        }

        //
        // 一致チェック
        //
        public Boolean chkParent( string projid, string parid )
        {
            Boolean bRet = true;
            string strSql;

            // Identical IDs are rejected without a database call. Otherwise the database function
            // <fuser>.chkParent decides, and its result is read with CtoB. Connection and SQL
            // errors are not caught here.
            if( projid != parid ) {
                strSql = "select " + fuser + ".chkParent(@projid,@parid) AS CFLG";
                using( SqlConnection cnDB = new SqlConnection( g_connstr ) ) {
                    cnDB.Open();
                    SqlCommand sqlCmd = new SqlCommand( strSql, cnDB );
                    sqlCmd.Parameters.AddWithValue( "@projid", projid ?? "" );
                    sqlCmd.Parameters.AddWithValue( "@parid", parid ?? "" );
                    bRet = CtoB( sqlCmd.ExecuteScalar() );
                    }
                }
            else {
                bRet = false;
                }
            // The same message is set whether the IDs were equal or the database function refused.
            if( !bRet ) {
                p_strErr = "自分の配下プロジェクトを親プロジェクトには指定できません。";
                }
            return( bRet );
        }
        //
        // 編集中チェック
        //
        public Boolean chkEditing(string projid)
        {
            // Any row in sexcl for the project means it is locked for editing. The message names
            // the user and start time from the first row. SQL and other errors also return false,
            // with the error stored by setErrStr.
            Boolean bret = true;
            string strSql = "SELECT * FROM sexcl WHERE cprojid = @projid";
            try {
                using( SqlConnection cn = new SqlConnection(g_connstr) ) {
                    cn.Open();
                    SqlCommand cmd = new SqlCommand(strSql, cn);
                    cmd.Parameters.AddWithValue( "@projid", projid ?? "" );
                    SqlDataReader dr = cmd.ExecuteReader();
                    if( dr.HasRows ) {
                        /* read once only */
                        dr.Read();
                        /* result */
                        bret = false;
                        p_strErr = "クライアントで編集中のため操作できません。";
                        p_strErr += "\r\n" + dr["CNAME"] + "(" +
                            dr["CUSERID"] + ")さんが" + dr["DDATE"] +
                            "から編集しています。";
                        }
                    // The reader is closed before the using block disposes the connection.
                    dr.Close();
                    }
                }
            catch( SqlException err ) {
                setErrStr( err, null );
                bret = false;
                }
            catch ( Exception err ) {
                setErrStr( err, null );
                bret = false;
                }
            return(bret);
        }

        //
        // データグリッドのチェック (SkEstAdjustment.aspx)
        //
        public Boolean chkDGData(DataGrid dg, string ctlName, int chkFlg)
        {
            Boolean bret = true;
            // Validates one TextBox per grid row with the same chkStrPara flags and stops at the
            // first failing row, whose message stays in p_strErr. An empty grid returns true. A
            // row without a control named ctlName gives a null from FindControl and throws on
            // .Text.
            foreach( DataGridItem dgi in dg.Items ) {
                TextBox ctlComment = (TextBox)dgi.FindControl( ctlName );
                bret = chkStrPara( ctlComment.Text, chkFlg );
                if( !bret ) {
                    break;
                    }
                }
            return(bret);
        }

        //
        // 半角英数字チェック
        //
        public Boolean IsHAN( string strIn )
        {
            int ii;
            char ch;
            // Allows only ASCII digits, ASCII letters, '-' and '_'. "AB-1_x" passes, and "ab c"
            // fails on the space. An empty string passes.
            for( ii=0; ii<strIn.Length; ii++ ) {
                ch = strIn[ii];
                if( ( ch<'0' || ch>'9' ) ) {
                    if( ( ch<'A' || ch>'Z' ) ) {
                        if( ( ch<'a' || ch>'z' ) ) {
                            switch( ch ) {
                                case '-':
                                    break;
                                case '_':
                                    break;
                                default:
                                    return( false );
                                }
                            }
                        }
                    }
                }
            return( true );
        }

        //
        // 整数チェック
        //
        public Boolean IsInt( string strIn )
        {
            Boolean bRet;

            // Success means ToInt did not throw, so "" counts as an integer (0) and so does
            // "1,000".
            try {
                ToInt( strIn );
                bRet = true;
                }
            catch( System.Exception ) {
                bRet = false;
                }
            return( bRet );
        }

        //
        // 実数チェック
        //
        public Boolean IsReal( string strIn )
        {
            Boolean bRet;

            try {
                ToDouble( strIn );
                bRet = true;
                }
            catch( System.Exception ) {
                bRet = false;
                }
            return( bRet );
        }

        //
        // 正数チェック
        //
        public Boolean IsPlus( string strIn )
        {
            Boolean bRet;

            // Zero counts as positive, and "" passes because it parses to 0. Text that does not
            // parse fails rather than throwing.
            try {
                double dd = ToDouble( strIn );
                if( dd >= 0 )
                    bRet = true;
                else
                    bRet = false;
                }
            catch( System.Exception ) {
                bRet = false;
                }
            return( bRet );
        }

        //
        // ビュー更新後のページ数補正
        //
        public static int AdjPageIndex( DataGrid dg )
        {
            // DataSource must be the DataTable the grid was bound to; otherwise the cast throws.
            // The last valid page is (rows - 1) / PageSize, and the current page is pulled back to
            // it when it lies beyond. Example: 21 rows with PageSize 10 give page 2, so current
            // page 3 becomes 2; 20 rows give 1; 0 rows give 0. A grid without paging always gets
            // 0.
            DataTable dt = (DataTable)dg.DataSource;
            int ii;
            int iAdj = dg.CurrentPageIndex;
            int kk = dt.Rows.Count;
            if( kk > 0 )
                kk--;
            if( dg.AllowPaging ) {
                ii = kk / dg.PageSize;
                if( ii < dg.CurrentPageIndex ) {
                    iAdj = ii;
                    }
                }
            else {
                iAdj = 0;
                }
            return( iAdj );
        }

        //
        //SELECTのSQLを実行し、戻り値をDataTableで返す。
        //
        public DataTable SelectSQL(
            string strSql   /* SQL文 */
            )
        {
            // The SQL is saved in session "LastSQL" before it runs. The data adapter opens and
            // closes its own connection. No rows give an empty table, not null; null means only
            // that no connection string is set. SQL errors are not caught and reach the caller.
            if(g_connstr.Length > 0){
                g_sess["LastSQL"] = strSql;
                SqlDataAdapter da = new SqlDataAdapter( strSql, g_connstr);

                DataTable tbTmp = new DataTable("TTMP");
                da.Fill( tbTmp );
                return(tbTmp);
                }
            else {
                p_strErr = "接続文字列が指定されていません。";
                return(null);
                }
        }

        //
        //SELECTのSQLを実行し、戻り値をObjectで返す。(集合関数用)
        //
        public Object ScalarSQL(
            string strSql   /* SQL文 */
            )
        {
            // Only SqlException is caught: the error is stored with a fixed prefix message and
            // null is returned. ExecuteScalar also returns null when there is no row, and DBNull
            // when the first value is NULL.
            Object objbuf = null;
            if(g_connstr.Length > 0) {
                g_sess["LastSQL"] = strSql;
                try {
                    using(SqlConnection cnDB = new SqlConnection(g_connstr)) {
                        cnDB.Open();
                        using(SqlCommand sqlCmd = new SqlCommand( strSql, cnDB )) {
                            objbuf = sqlCmd.ExecuteScalar();
                            }
                        }
                    }
                catch( SqlException err ) {
                    setErrStr( err, "ＤＢ読込みに失敗しました（ExecuteScalar）。" );
                    }
                }
            else {
                p_strErr = "接続文字列が指定されていません。";
                }
            return( objbuf );
        }

        //
        // 更新系のSQLを実行し、エラーニューメリックを返す。
        //
        public int RunSQL(
            SqlCommand sqlCmd,  /* executecommand object */
            string strSql       /* SQL文 */
            )
        {
            // Runs on the caller's command, so the caller's connection and transaction apply. The
            // result is 0 on success or the SqlException number; p_intUpNum is left unchanged on
            // failure.
            int inum = 0;
            try {
                sqlCmd.CommandText = strSql;
                p_intUpNum = sqlCmd.ExecuteNonQuery();
                }
            catch(SqlException ex) {
                setErrStr( ex, null );
                inum = ex.Number;
                }
            return(inum);
        }

        //
        // Item 操作
        //
        public void initItem()
        {
            // Must be called before building a new statement, because setItem uses Hashtable.Add,
            // which throws on a name left over from the previous statement.
            p_Items.Clear();
        }

        public void setItem(
            string strClmName,
            string strClmData   /* null転用可 */
            )
        {
            // null, DBNull and empty text are all stored as null. At execution that becomes
            // DBNull, except for D columns on insert, which get DateTime.Now.
            if( IsNull( strClmData ) ) {
                p_Items.Add( strClmName, null );
                return;
                }

            /* 大文字化 */
            string strBuf2 = strClmName.ToUpper();

            /* keyを除外して、Nで始まるものは数値で解釈して正規化する */
            switch( strBuf2[0] ) {
                // Columns whose uppercased name starts with N get their text normalised through a
                // number. Example: NPRICE with "1,200" goes through ToInt and is stored as "1200";
                // NRATE with "0.50" goes through ToDecimal and is stored as "0.50". Text that does
                // not parse throws before Add, so p_Items stays unchanged.
                case 'N':
                    /* Double? */
                    if( strClmData.IndexOf(".") >= 0 ) {
                        decimal dec;
                        dec = ToDecimal( strClmData );
                        strBuf2 = dec.ToString();
                        }
                    else {
                        int inum;
                        inum = ToInt( strClmData );
                        strBuf2 = inum.ToString();
                        }
                    break;
                default:
                    strBuf2 = strClmData;
                    break;
                }
            // The key keeps the caller's casing, so "nprice" and "NPRICE" are separate Hashtable
            // keys even though they name the same column.
            p_Items.Add( strClmName, strBuf2 ); /* original case */
        }
        public void setItem(
            string strClmName,
            Object objClmData   /* null転用可 */
            )
        {
            // Non-null values are stored as their ToString text and then follow the string
            // overload's rules, so a DateTime becomes culture-formatted text.
            if( IsNull( objClmData ) ) {
                p_Items.Add( strClmName, null );
                return;
                }
            setItem( strClmName, objClmData.ToString() );
        }

        public void setItemFloat(
            string strClmName,
            string strClmData
            )
        {
            p_Items.Add( strClmName, ToDouble(strClmData).ToString() );
        }

        public void unsetItem(
            string strClmName
            )
        {
            // Removes by exact key casing. A name that is absent is ignored by Hashtable.Remove.
            p_Items.Remove( strClmName ); /* original case */
        }

        //
        // Item 座標の為のタイプ変換
        //
        private SqlDbType getDbtype( string strClm, Object val, int kind )
        {
            // Chooses the parameter type from the first letter of the uppercased column name. D
            // columns are VarChar in updates (the text is passed as sent) and DateTime otherwise.
            // N columns are Int unless the value text contains '.', which makes them Decimal: NQTY
            // "12" is Int and NRATE "0.5" is Decimal. A null N value stays Int, and every other
            // column is VarChar.
            SqlDbType ss;
            switch( strClm[0] ) {
                case 'D':
                    if (kind == estC.DB_UP) {
                        ss = SqlDbType.VarChar;
                    } else {
                        ss = SqlDbType.DateTime;
                    }
                    break;
                case 'N':
                    ss = SqlDbType.Int;
                    if( !IsNull(val) ) {
                        if( val.ToString().IndexOf(".") >= 0 ) {
                            ss = SqlDbType.Decimal;
                            }
                        }
                    break;
                default:
                    ss = SqlDbType.VarChar;
                    break;
                }
            return( ss );
        }

        //
        // InsItem群
        // kind:
        // 1：insert
        // 2：update
        // 3：delete

        //
        // ＩＮＳＥＲＴ（トランザクション版）
        //
        public int InsItemIdent()
        {
            // Runs InsItem and the identity lookup inside one transaction on a new connection. It
            // commits only when InsItem returned 0, and rolls back otherwise. If GetIdentId fails
            // it returns -1, which becomes intKeyId, while the insert is still committed.
            int ires = -1;
            SqlTransaction sqlTran;
            using( SqlConnection cnDB = new SqlConnection(g_connstr) ) {
                // Open and BeginTransaction sit outside the try, so connection failures reach the
                // caller as exceptions.
                cnDB.Open();
                sqlTran = cnDB.BeginTransaction();
                try {
                    SqlCommand sqlCmd = new SqlCommand();
                    sqlCmd.Connection = cnDB;
                    sqlCmd.Transaction = sqlTran;
                    ires = InsItem( sqlCmd );
                    if( ires == 0 ) {
                        p_intKeyId = GetIdentId( sqlCmd );
                        sqlTran.Commit();
                        }
                    else {
                        sqlTran.Rollback();
                        }
                    }
                catch( SqlException ex ) {
                    setErrStr( ex, null );
                    /* SqlCommandの生成に失敗しているなら上に返して対処してもらわないとね */
                    ires = ex.Number;
                    sqlTran.Rollback();
                    }
                }
            return( ires );
        }
        //
        // ＩＮＳＥＲＴ
        //
        public int InsItem( SqlCommand sqlCmd )
        {
            // Makes two passes over p_Items. The first builds the column list and @-placeholders
            // from uppercased names and adds typed parameters. The second fills each parameter's
            // value. Example: {NPRICE:"1200", CNAME:"abc"} on table T gives "insert into T
            // (NPRICE,CNAME) values (@NPRICE,@CNAME)", with the order possibly swapped. An empty
            // p_Items gives "()" lists, which SQL Server rejects.
            IDictionaryEnumerator iEnm = p_Items.GetEnumerator();
            string strSql_Buf;
            string strSql_Head;
            string strSql_Body;
            string strBuf;
            Boolean bFst = true;
            int ires = 0;

            /* SQLコマンド体を組み込みこむ。*/
            sqlCmd.Parameters.Clear();
            // Parameters are cleared first because the same command is reused across calls, for
            // example by UpItemEx and InsItemIdent.
            strSql_Head = "insert into " + p_strTbName + " (";
            strSql_Body = "(";
            while( iEnm.MoveNext() ) {
                /* Hashtableに大文字は存在しないはず... KeyにPropが使えないから */
                strBuf = iEnm.Key.ToString().ToUpper(); /* CLmName */
                if( bFst ) {
                    bFst = false;
                    }
                else {
                    strSql_Head += ",";
                    strSql_Body += ",";
                    }
                strSql_Head += strBuf;
                strSql_Buf = "@" + strBuf;
                strSql_Body += strSql_Buf;
                SqlDbType ss = getDbtype( strBuf, iEnm.Value, estC.DB_INS );
                sqlCmd.Parameters.Add( strSql_Buf, ss );
                }
            strSql_Head += ") values " + strSql_Body + ")";
            sqlCmd.CommandText = strSql_Head;
            /* SQLコマンドのパラメータ要素を組む */
            try {
                // Reset lets the same enumerator walk the unchanged table a second time.
                iEnm.Reset();
                while( iEnm.MoveNext() ) {
                    strSql_Buf = "@" + iEnm.Key.ToString();
                    sqlCmd.Parameters[strSql_Buf].IsNullable = true;
                    // A null value for a DateTime-typed parameter (a D column on insert) is
                    // replaced by the web server's current time; other nulls go in as DBNull.
                    if( iEnm.Value == null ) {
                        if (sqlCmd.Parameters[strSql_Buf].SqlDbType == SqlDbType.DateTime) {
                            sqlCmd.Parameters[strSql_Buf].Value = DateTime.Now;
                            } else {
                            sqlCmd.Parameters[strSql_Buf].Value = System.DBNull.Value;
                            }
                        }
                    else {
                    sqlCmd.Parameters[strSql_Buf].Value = iEnm.Value;
                        }
                    }
                // Returns 0 on success, with the row count in intUpNum. Only SqlException is
                // caught, and its number becomes the result.
                p_intUpNum = sqlCmd.ExecuteNonQuery();
                }
            catch( SqlException ex ) {
                setErrStr( ex, null );
                ires = ex.Number;
                }
            return( ires );
        }

        //
        // ＩＮＳＥＲＴ 別 connection 版
        //
        public int InsItem()
        {
            // Uses its own connection and no transaction. A failure to open is stored through
            // setErrStr and returned as its SQL error number.
            int ires = -1;
            using( SqlConnection cnDB = new SqlConnection(g_connstr) ) {
                try {
                    cnDB.Open();
                    SqlCommand sqlCmd = new SqlCommand();
                    sqlCmd.Connection = cnDB;
                    ires = InsItem( sqlCmd );
                    }
                catch( SqlException ex ) {
                    setErrStr( ex, null );
                    ires = p_intErrNo;
                    }
                }
            return( ires );
        }

        //
        // 挿入された @@IDENTITY 値を返す
        //
        public int GetIdentId( SqlCommand sqlCmd )
        {
            int ires = -1;
            try {
                // @@IDENTITY is the last identity value generated on this connection in any table,
                // so the same command must run it right after the insert. The FROM clause returns
                // one row per table row, and ExecuteScalar reads the first.
                sqlCmd.CommandText = "select @@IDENTITY from " + p_strTbName;
                ires = Convert.ToInt32( sqlCmd.ExecuteScalar() );
                }
            catch( SqlException ex ) {
                setErrStr( ex, null );
                p_intErrNo = ex.Number;
                }
            return( ires );
        }

        //
        // ＵＰＤＡＴＥ
        //
        public int UpItem( string strWhere )
        {
            // Wraps UpItem(SqlCommand, string) in a transaction on a new connection. The inner
            // UpItem catches its own SqlException, so Commit follows even a non-zero result; this
            // catch mainly handles failures of Commit itself.
            int ires = -1;
            SqlTransaction sqlTran;
            using( SqlConnection cnDB = new SqlConnection(g_connstr) ) {
                cnDB.Open();
                sqlTran = cnDB.BeginTransaction();
                try {
                    SqlCommand sqlCmd = new SqlCommand();
                    sqlCmd.Connection = cnDB;
                    sqlCmd.Transaction = sqlTran;
                    ires = UpItem( sqlCmd, strWhere );
                    sqlTran.Commit();
                    }
                catch( SqlException ex ) {
                    setErrStr( ex, null );
                    ires = ex.Number;
                    sqlTran.Rollback();
                    }
                }
            return( ires );
        }
        public int UpItem( SqlCommand sqlCmd, string strWhere )
        {
            IDictionaryEnumerator iEnm = p_Items.GetEnumerator();
            string strSql_Buf, strSql_Head;
            string strBuf;
            Boolean bFst = true;
            int ires = 0;

            /* SQLコマンド体を組み込みこむ。*/
            sqlCmd.Parameters.Clear();
            // Example: items {NPRICE:"1200"} on T with strWhere "NID = 5" give "update T set
            // NPRICE = @NPRICE where NID = 5". strWhere is appended verbatim and may use @-names
            // of the items, since those are the only parameters. Matching no rows is not an error:
            // the result is 0 and intUpNum is 0.
            strSql_Head = "update " + p_strTbName + " set ";
            while( iEnm.MoveNext() ) {
                /* Hashtableに大文字は存在しないはず... KeyにPropが使えないから */
                strBuf = iEnm.Key.ToString().ToUpper(); /* CLmName */
                if( bFst ) {
                    bFst = false;
                    }
                else {
                    strSql_Head += ",";
                    }
                strSql_Buf = "@" + strBuf;
                strSql_Head += strBuf + " = " + strSql_Buf;
                // DB_UP makes D columns VarChar, so date text is passed as sent and the server
                // converts it. Null dates become DBNull rather than the current time.
                SqlDbType ss = getDbtype( strBuf, iEnm.Value, estC.DB_UP );
                sqlCmd.Parameters.Add( strSql_Buf, ss );
                }
            strSql_Head += " where " + strWhere;
            sqlCmd.CommandText = strSql_Head;
            /* SQLコマンドのパラメータ要素を組む */
            try {
                iEnm.Reset();
                while( iEnm.MoveNext() ) {
                    strSql_Buf = "@" + iEnm.Key.ToString();
                    sqlCmd.Parameters[strSql_Buf].IsNullable = true;
                    if( iEnm.Value == null ) {
                        sqlCmd.Parameters[strSql_Buf].IsNullable = true;
                        sqlCmd.Parameters[strSql_Buf].Value = System.DBNull.Value;
                        }
                    else {
                        sqlCmd.Parameters[strSql_Buf].Value = iEnm.Value;
                        }
                    }
                p_intUpNum = sqlCmd.ExecuteNonQuery();
                }
            catch( SqlException ex ) {
                setErrStr( ex, null );
                ires = ex.Number;
                setUserErrStr( ires );
                }
            return( ires );
        }

        //
        // ＤＥＬＥＴＥ
        //
        public int DelItem( string strWhere )
        {
            int ires = -1;
            SqlTransaction sqlTran;
            using( SqlConnection cnDB = new SqlConnection(g_connstr) ) {
                cnDB.Open();
                sqlTran = cnDB.BeginTransaction();
                try {
                    SqlCommand sqlCmd = new SqlCommand();
                    sqlCmd.Connection = cnDB;
                    sqlCmd.Transaction = sqlTran;
                    ires = DelItem( sqlCmd, strWhere );
                    sqlTran.Commit();
                    }
                catch( SqlException ex ) {
                    setErrStr( ex, null );
                    ires = ex.Number;
                    sqlTran.Rollback();
                    }
                }
            return( ires );
        }
        /// <summary>
        /// Builds "delete &lt;table&gt;  where &lt;strWhere&gt;" with no column list. The items
        /// only become parameters that strWhere can refer to by their @-names.
        /// </summary>
        public int DelItem( SqlCommand sqlCmd, string strWhere )
        {
            IDictionaryEnumerator iEnm = p_Items.GetEnumerator();
            string strSql_Buf, strSql_Head;
            string strBuf;
            int ires = 0;

            /* SQLコマンド体を組み込みこむ。*/
            sqlCmd.Parameters.Clear();
            strSql_Head = "delete " + p_strTbName + " ";
            while( iEnm.MoveNext() ) {
                /* Hashtableに大文字は存在しないはず... KeyにPropが使えないから */
                strBuf = iEnm.Key.ToString(); /* CLmName */
                strSql_Buf = "@" + strBuf;
                SqlDbType ss = getDbtype( strBuf.ToUpper(), iEnm.Value, estC.DB_DEL );
                sqlCmd.Parameters.Add( strSql_Buf, ss );
                }
            strSql_Head += " where " + strWhere;
            sqlCmd.CommandText = strSql_Head;
            /* SQLコマンドのパラメータ要素を組む */
            try {
                iEnm.Reset();
                while( iEnm.MoveNext() ) {
                    strSql_Buf = "@" + iEnm.Key.ToString();
                    sqlCmd.Parameters[strSql_Buf].IsNullable = true;
                    if( iEnm.Value == null ) {
                        sqlCmd.Parameters[strSql_Buf].IsNullable = true;
                        sqlCmd.Parameters[strSql_Buf].Value = System.DBNull.Value;
                        }
                    else {
                        sqlCmd.Parameters[strSql_Buf].Value = iEnm.Value;
                        }
                    }
                p_intUpNum = sqlCmd.ExecuteNonQuery();
                }
            catch( SqlException ex ) {
                setErrStr( ex, null );
                ires = ex.Number;
                }
            return( ires );
        }

        // upItem NO exist INSTEAD Insert //
        public int UpItemEx( SqlCommand sqlCmd, string strWhere, string strNullDelItemName )
        {
            // Deletes when strNullDelItemName is given and that item is null, empty or absent (a
            // missing Hashtable key reads as null). Otherwise it updates, and falls back to an
            // insert when the update succeeded but matched no rows. Example: items {NID:"3",
            // NQTY:null} with name "NQTY" run DelItem with strWhere. Every step uses the caller's
            // command and transaction.
            int ires = 0;
            int iTyp = estC.DB_UP; /* def:upItem */
            
            if( strNullDelItemName != null ){
                if( IsNull( p_Items[strNullDelItemName] ) ) {
                    iTyp = estC.DB_DEL;
                    }
                }
            
            if( iTyp == estC.DB_UP ) {
                ires = UpItem( sqlCmd, strWhere );
                // intUpNum was just set by UpItem's ExecuteNonQuery, so 0 here means no row
                // matched strWhere.
                if( ires == 0 && intUpNum == 0 )
                    iTyp = estC.DB_INS; /* retype:insert */
                }
            if( ires == 0 ) {
                if( iTyp == estC.DB_INS ) {
                    ires = InsItem( sqlCmd ); /* upItem miss then insItem(1) */
                    } else if( iTyp == estC.DB_DEL ) {
                    ires = DelItem( sqlCmd, strWhere ); /* upItem null then delItem(1) */
                    }
                }
            return( ires );
        }

        //
        // DB参照系
        //
        public DataTable SelectDiv(
            int divId
            )
        {
            // Returns every MDIV entry of one division ID, ordered by NSORT for display, or null
            // when no connection string is set.
            string strSQL  = "select NVAL, CNAME, NCOEF, NCOEF2, NCOEF3, CDEF from MDIV";
            strSQL += " where NDID = " + divId.ToString();
            /* ＋def#031:20020603 */
            strSQL += " order by NSORT";
            /* def#031:20020603＋ */
            DataTable tb = SelectSQL( strSQL );
            return( tb );
        }
        /// <summary>
        /// Returns the first row for the division ID and value, or null. The table is not disposed
        /// when a row is returned, because the row belongs to it.
        /// </summary>
        public DataRow SelectDiv(
            int divId,
            int divVal
            )
        {
            string strSQL;
            DataTable tb;
            DataRow tr = null;

            strSQL  = "select NVAL, CNAME, NCOEF, NCOEF2, NCOEF3, CDEF from MDIV";
            strSQL += " where NDID = " + divId.ToString();
            strSQL += " AND NVAL = " + divVal.ToString();

            tb = SelectSQL( strSQL );
            if( IsValidDT( tb ) ) {
                tr = tb.Rows[0];
                }
            return( tr );
        }
        public void setDivCmb(
            DropDownList cmb,
            int divId
            )
        {
            // Binds CNAME as the text and NVAL as the value, then preselects the first row flagged
            // CDEF = '1' if there is one. An empty table binds an empty list.
            DataTable tbTmp = SelectDiv( divId );

            if(tbTmp != null){
                cmb.DataSource = tbTmp;
                cmb.DataTextField = "CNAME";
                cmb.DataValueField = "NVAL";
                cmb.DataBind();
                /* ＋def#031:20020726 */
                DataRow[] ds = tbTmp.Select( "CDEF = '1'" );
                // DataTable.Select filters in memory on the table already loaded, with no second
                // query.
                if( ds.Length > 0 ) {
                    cmb.SelectedValue = ds[0]["NVAL"].ToString();
                    }
                /* def#031:20020726＋ */
                }
        }

        /// <summary>
        /// Returns the number of price kinds bound, or 0 when no connection string is set.
        /// </summary>
        public int setPriCmb(
            DropDownList cmb
            )
        {
            string strSQL;
            int inum = 0;

            strSQL  = "select NPRIKIND, CPRINAME from MPRIBASE ";
            /* ＋def#031:20020603 */
            strSQL += "order by NSORT, NPRIKIND";
            /* def#031:20020603＋ */
            DataTable tbTmp = SelectSQL( strSQL );

            if(tbTmp != null){
                inum = tbTmp.Rows.Count;
                cmb.DataSource = tbTmp;
                cmb.DataTextField = "CPRINAME";
                cmb.DataValueField = "NPRIKIND";
                cmb.DataBind();
                }
            return( inum );
        }

        //
        // ユーザグループ
        //
        public void setGrpCmb(
            DropDownList cmb,
            string topGrpId,
            string ownGrpId,
            Boolean bRoot       /* ルートを挿入 */
            )
        {
            // Builds the group filter. With no top group but an own group, it lists every group
            // outside the own subtree. With a top group, it lists only that subtree, without the
            // own subtree when one is given through getUnderGrpsEx. With neither, there is no
            // filter. Example: top "" and own "G1" give "CGRPID NOT IN (<list>) AND CGRPID !=
            // 'EST_ADMIN' " for a non-admin session.
            string strSQL;
            string strWSQL = ""; /* sql where clause */
            DataTable tbTmp;
            string strTarg;

            //
            // assist チェック/selfの除外/ルートの除外（EST_USER）
            //
            if( IsNull( topGrpId ) ) {
                if( !IsNull( ownGrpId ) ) {
                    strTarg = getUnderGrps( ownGrpId );
                    strWSQL = "CGRPID NOT IN (" + strTarg + ") ";
                    }
                }
            else {
                if( IsNull( ownGrpId ) ) {
                    strTarg = getUnderGrps( topGrpId );
                    }
                else {
                    strTarg = getUnderGrps( topGrpId, ownGrpId );
                    }
                strWSQL = "CGRPID IN (" + strTarg + ") ";
                }
            /* ルートを消す */
            if( g_sess["UserGrp"].ToString() != "EST_ADMIN" ) {
                // Unless the session group is EST_ADMIN, that group is hidden. Session "UserGrp"
                // must exist, or ToString throws.
                if( strWSQL.Length > 0 )
                    strWSQL += " AND ";
                strWSQL += "CGRPID != 'EST_ADMIN' ";
                }

            //
            // sql command
            //
            strSQL  = "select CGRPID, '(' + CGRPID + ')' + CFULLGRPNAME AS GRPNAME from VGRP ";
            if( strWSQL.Length > 0 )
                strSQL += " where " + strWSQL;
            strSQL += "order by NSORT, CGRPID";
            tbTmp = SelectSQL( strSQL );

            //
            // map to ddl
            //
            if( IsValidDT(tbTmp) ) {
                cmb.DataSource = tbTmp;
                cmb.DataTextField = "GRPNAME";
                cmb.DataValueField = "CGRPID";
                cmb.DataBind();
                if( IsNull(topGrpId) ) {
                    if( bRoot ) {
                        /* insert root on head surface*/
                        cmb.Items.Insert( 0,"【ルート】");
                        // The root entry is added only when there is no top group and bRoot is
                        // set. Its value is set to null, so it carries no group ID of its own.
                        cmb.Items[0].Value = null;
                        }
                    }
                // Preselects the session user's group when it is in the list; otherwise the
                // selection is left alone.
                setCmbDefValue(cmb,g_sess["UserGrp"].ToString());
                }
        }

        public void setCmbDefValue(
            DropDownList cmb,
            string val)
        {
            // Does nothing when no item has that value, instead of letting SelectedValue throw.
            if( cmb.Items.FindByValue( val ) != null ) {
                cmb.SelectedValue = val;
                }
        }
        public void setGrpCmb(
            DropDownList cmb,
            string topGrpId,
            Boolean bRoot
            )
        {
            // An empty ownGrpId counts as absent through IsNull, so no own subtree is excluded.
            setGrpCmb( cmb, topGrpId, "", bRoot );
        }
        /* def42＋ */
        public void setGrpCmb(
            DropDownList cmb
            )
        {
            string strTarg;

            // Users with the UL_ROOT right see every group. Others see only their session group's
            // subtree, and neither gets the root entry.
            if( ( chkComp( estC.UL_ROOT ) ) )
                strTarg = null;
            else
                strTarg = g_sess["UserGrp"].ToString();
            setGrpCmb( cmb, strTarg, false );
        }
        //
        // 得意先最上位
        //
        public int setCustCmb(
            DropDownList cmb
            )
        {
            // Same pattern as setPriCmb for customers: returns the row count, or 0 without a
            // connection string.
            string strSQL;
            int inum = 0;

            /* ＋def#031:20020603 */
            strSQL  = "select CCUSTID, '(' + CCUSTID + ')' + CCUSTNAME AS CUSTNAME from MCUSTOMER ";
            strSQL += "order by NSORT, CCUSTID";
            /* def#031:20020603＋ */
            DataTable tbTmp = SelectSQL( strSQL );

            if(tbTmp != null){
                inum = tbTmp.Rows.Count;
                cmb.DataSource = tbTmp;
                cmb.DataTextField = "CUSTNAME";
                cmb.DataValueField = "CCUSTID";
                cmb.DataBind();
                }
            return( inum );
        }

        //
        //. 得意先案件
        //
        public void setProjCmb( DropDownList cmb, string ownProjId, string grpIds )
        {
            string strSQL;
            string strWSQL = ""; /* sql where clause */

            // grpIds is placed inside IN (...), so it must already be a comma-separated list of
            // quoted IDs, such as the text returned by getUnderGrps.
            if( ! IsNull( grpIds ) ) {
                strWSQL += "CGRPID in (" + grpIds + ")";
                }
            /* excludes own from buffer ＋def#025:20020725 */
            if( ! IsNull( ownProjId ) ) {
                if( strWSQL.Length > 0 )
                    strWSQL += " AND";
                // Excludes the own project and everything getChildProjs returns for it. Example:
                // grpIds "'G1','G2'" and own "P1" give "WHERE CGRPID in ('G1','G2') AND CPROJID
                // NOT IN (<list>)".
                strWSQL += " CPROJID NOT IN (" + getChildProjs( ownProjId ) + ")";
                }
            strSQL  = "select CPROJID, '(' + CPROJID + ')' + CFULLPROJNAME AS PROJNAME from VPROJLST";
            /* def#025:20020725＋ */

            if( strWSQL.Length > 0 ) {
                strSQL += " WHERE " + strWSQL;
                }

            /* def#031:20020603 */
            strSQL += " order by NSORT, DMAKE DESC";
            /* def#031:20020603＋ */
            DataTable tb = SelectSQL( strSQL );

            if(IsValidDT(tb)){
                cmb.DataSource = tb;
                cmb.DataTextField = "PROJNAME";
                cmb.DataValueField = "CPROJID";
                cmb.DataBind();
                // The first project is selected. When nothing matches, the list is emptied so
                // entries from an earlier binding do not remain.
                cmb.SelectedIndex = 0;
                }
            else {
                cmb.Items.Clear();
                }
        }
        /// <summary>
        /// Passes a null own project, so no project is excluded.
        /// </summary>
        public void setProjCmb( DropDownList cmb, string grpIds )
        {
            /* call as exclude owner mode ＋def#024:20020725 */
            setProjCmb( cmb, null, grpIds );
        }

        //
        //. プロセス
        //
        public int setProcCmb(
            DropDownList cmb
            )
        {
            string strSQL;
            int inum = 0;

            // Same pattern as setDivCmb: binds processes and preselects the first row flagged CDEF
            // = '1'.
            strSQL = "select NPROCID, CPROCESS, CDEF from MPROCESS";
            strSQL += " order by NSORT, NPROCID";
            DataTable tbTmp = SelectSQL( strSQL );

            if(tbTmp != null){
                inum = tbTmp.Rows.Count;
                cmb.DataSource = tbTmp;
                cmb.DataTextField = "CPROCESS";
                cmb.DataValueField = "NPROCID";
                cmb.DataBind();
                /* ＋def#031:20020726 */
                DataRow[] ds = tbTmp.Select( "CDEF = '1'" );
                if( ds.Length > 0 ) {
                    cmb.SelectedValue = ds[0]["NPROCID"].ToString();
                    }
                /* def#031:20020726＋ */
                }
            return( inum );
        }

        //
        // 下位グループ（部署）一括取得
        //
        public string getUnderGrps( string strGrpId )
        {
            // The database function <fuser>.getUnderGrps receives the group ID and a seed list
            // holding that ID in quotes ("G1" becomes "'G1'"). Its text result replaces the local
            // seed value and is used directly inside IN clauses.
            string strRet = "'" + strGrpId + "'";
            string strSql;
            strSql = "select " + fuser + ".getUnderGrps(@grpid,@grplist) AS CGRPIDS";
            using( SqlConnection cnDB = new SqlConnection( g_connstr ) ) {
                cnDB.Open();
                SqlCommand sqlCmd = new SqlCommand( strSql, cnDB );
                sqlCmd.Parameters.AddWithValue( "@grpid", strGrpId ?? "" );
                sqlCmd.Parameters.AddWithValue( "@grplist", "'" + strGrpId + "'" );
                strRet = (string)sqlCmd.ExecuteScalar();
                }
            return( strRet );
        }
        /* ＋def#036:20020620 */
        public string getUnderGrps( string strGrpId, string strOwnId )
        {
            // Same as getUnderGrps but through getUnderGrpsEx, which also receives the own group
            // ID.
            string strRet;
            string strSql;
            strSql = "select " + fuser + ".getUnderGrpsEx(@grpid,@ownid,@grplist) AS CGRPIDS";
            using( SqlConnection cnDB = new SqlConnection( g_connstr ) ) {
                cnDB.Open();
                SqlCommand sqlCmd = new SqlCommand( strSql, cnDB );
                sqlCmd.Parameters.AddWithValue( "@grpid", strGrpId ?? "" );
                sqlCmd.Parameters.AddWithValue( "@ownid", strOwnId ?? "" );
                sqlCmd.Parameters.AddWithValue( "@grplist", "'" + strGrpId + "'" );
                strRet = (string)sqlCmd.ExecuteScalar();
                }
            return( strRet );
        }
        /* def9＋ */

        //
        // 下位プロジェクトを取得
        //
        public string getChildProjs( string strProjId )
        {
            // Returns the database function's list text for the project and its children, seeded
            // with the quoted project ID, for use in NOT IN clauses.
            string strRet;
            string strSql;
            strSql  = "select " + fuser + ".getChildProjIds(@projid,@projlist) AS CPROJIDS";
            using( SqlConnection cnDB = new SqlConnection( g_connstr ) ) {
                cnDB.Open();
                SqlCommand sqlCmd = new SqlCommand( strSql, cnDB );
                sqlCmd.Parameters.AddWithValue( "@projid", strProjId ?? "" );
                sqlCmd.Parameters.AddWithValue( "@projlist", "'" + strProjId + "'" );
                strRet = (string)sqlCmd.ExecuteScalar();
                }
            return( strRet );
        }


        //
        // Get ProjHst Information
        //  typ   = 1(View_最新)、2(View_最古)
        //          3(GetNext_最新)、4(GetNext_最古)、100(その他)
        //
        public Boolean getProjHist( string projid, int kind, int typ, int nadd )
        {
            string strSql;
            DataTable dt;
            Boolean bret = false;

            // Quotes in projid are doubled before the ID is embedded. typ 1 orders by NADD
            // descending so the newest entry comes first, typ 2 orders ascending, and any other
            // typ asks for the exact NADD: typ 3 with nadd 5 adds " and NADD = 5".
            strSql  = "select * from TPROJHST";
            strSql += " where CPROJID = '" + ( projid ?? "" ).Replace( "'", "''" ) + "'";
            strSql += " and NKIND = " + kind;
            DataRow dr;
            switch( typ ) {
                case 1:
                    strSql += " order by NADD DESC";
                    break;

                case 2:
                    strSql += " order by NADD";
                    break;

                default:
                    strSql += " and NADD = " + nadd;
                    break;
                }
            dt = SelectSQL( strSql );
            // Only the first row is used. phMoney is not touched here, and when no row is found
            // the previous ph values remain.
            if( IsValidDT( dt ) ) {
                dr = dt.Rows[0];
                p_phDate  = dr["DDATE"];
                p_phNum   = ToInt(dr["NNUM"]);
                p_phText  = dr["CTEXT"].ToString();
                p_phNote  = dr["CNOTE"].ToString();
                dt.Dispose();
                bret = true;
                }
            return( bret );
        }


       //
        // チェック「存在するか？」
        //
        public Boolean chkExist( string tbname, string strWhere )
        {
            Boolean bret = true;
            // tbname and strWhere are inserted as given.
            string strSql = "select count(*) from " + tbname + " where ";
            strSql += strWhere;

            Object objbuf = ScalarSQL( strSql );
            // Only a count of exactly 0 gives false. If ScalarSQL failed and returned null, the
            // result is true and the error is in strErr.
            if( !IsNull(objbuf) && ToInt(objbuf) == 0 ) {
                bret = false;
                }
            return( bret );
        }


        //
        // login check.
        //
        public Boolean GetUserInfo( SqlCommand sqlCmd, string uid, string pswd )
        {
            // Checks the password and, on a match, records this login time in MUSER.
            return( GetUserInfo_sub(sqlCmd,uid,pswd,true) );
        }
        public Boolean GetUserInfo( SqlCommand sqlCmd, string uid )
        {
            // Loads the user's fields without checking a password. It returns false even when the
            // user exists, and intErrNo is set to 1 only when the user is missing, so callers look
            // at the loaded fields.
            return( GetUserInfo_sub(sqlCmd,uid,"",false) );
        }
        private Boolean GetUserInfo_sub( SqlCommand sqlCmd, string uid, string pswd, Boolean ckpswd )
        {
            SqlDataReader dr;
            Boolean bRet = false;

            try {
                sqlCmd.Parameters.Clear();
                // The user ID goes in as a VarChar(32) parameter. Only the first matching row is
                // read.
                sqlCmd.CommandText = "select * from VUSER where CUSERID = @uid";
                sqlCmd.Parameters.Add("@uid",SqlDbType.VarChar,32);
                sqlCmd.Parameters["@uid"].Value = uid;

                dr = sqlCmd.ExecuteReader();
                if( dr.HasRows ) {
                    dr.Read();
                    p_uid     = dr["CUSERID"].ToString();
                    p_pswd    = dr["CPASSWD"].ToString();
                    p_uname   = dr["CUSERNAME"].ToString();
                    p_ulvl    = Convert.ToInt32(dr["NUSERLVL"]);
                    p_ulvlname= dr["CUSERLVL"].ToString();
                    p_ugrp    = dr["CGRPID"].ToString();
                    p_ugrpname= dr["CFULLGRPNAME"].ToString();
                    p_lastLogin = dr["DLOGIN"];
                    p_lastProjid = dr["CLASTPID"].ToString();
                    string encodPswd;
                    // The typed password is always encoded, so either stored form can be compared
                    // below.
                    encodPswd = cCrypt.Md5EncodeStr( pswd );
                    if( ckpswd ) {
                        /* a stored value of 32 characters is an MD5 hash: only the hash of the password matches it */
                        if( ( p_pswd == pswd && p_pswd.Length != 32 ) || p_pswd == encodPswd ) {
                            // From here on Passwd returns the typed password instead of the stored
                            // value. Error number 0 means success, 1 an unknown user and 2 a wrong
                            // password.
                            p_pswd = pswd; /* use plain pass from now on */
                            p_intErrNo = 0;
                            bRet = true;
                            p_nowLogin = DateTime.Now;
                            }
                        else {
                            p_intErrNo = 2;
                            p_strErr = "パスワードが一致しません。";
                            }
                        }
                    } else {
                    p_intErrNo = 1;
                    p_strErr = "指定のユーザは登録されていません。";
                    }
                // The reader must be closed before upLastLogin reuses the same command and
                // connection, because an open SqlDataReader blocks other commands on its
                // connection.
                dr.Close();
                if( bRet ) {
                    upLastLogin(sqlCmd);
                    }
                }
            catch( SqlException ex ) {
                setErrStr( ex, null );
                }
            catch( Exception e ) {
                setErrStr( e, null );
                }
            return( bRet );
        }

        private void upLastLogin( SqlCommand sqlCmd )
        {
            try {
                sqlCmd.Parameters.Clear();
                // Writes to MUSER, not VUSER, using the time stored at the successful check. A
                // failure is recorded in the error fields, but the login result stays true.
                sqlCmd.CommandText = "update MUSER set DLOGIN = @dlogin where CUSERID = @uid";
                sqlCmd.Parameters.Add( "@uid", SqlDbType.VarChar, 32 );
                sqlCmd.Parameters.Add( "@dlogin", SqlDbType.DateTime );
                sqlCmd.Parameters["@uid"].Value = p_uid;
                sqlCmd.Parameters["@dlogin"].Value = p_nowLogin;
                sqlCmd.ExecuteNonQuery();
                /* err do nothing */
                }
            catch( SqlException ex ) {
                setErrStr( ex, null );
                }
            catch( Exception e ) {
                setErrStr( e, null );
                }
        }

        //
        // FooterMSG translation routine
        //
        private string ToFooterMsgClass( int msgTyp )
        {
            string strBuf;
            // Returns the CSS class name for a message type.
            switch( msgTyp ) {
                case MT_INF: /* info=green */
                    strBuf = "foot_info";
                    break;
                case MT_ERR: /* error=red */
                    strBuf = "foot_err";
                    break;
                case MT_WARN: /* warn=red */
                    strBuf = "foot_warn";
                    break;
                default: /* normal=black */
                    strBuf = "foot_normal";
                    break;
                }
            return( strBuf );
        }

        //
        // make FooterMSG text for startup_script
        //
        public string MkFooterMsgStr( string strMsg, int msgTyp )
        {
            // Produces the footer cell with the ids MsgTD and MsgID that FooterMsg's script later
            // looks up. An empty message writes "&nbsp" so the span is not empty.
            string strBuf;
            string strClass = ToFooterMsgClass( msgTyp );
            strBuf  = "<TD id='MsgTD' align='right' vAlign='top' class='" + strClass + "'>";
            strBuf +=   "<span id='MsgID'>";
            if( strMsg.Length == 0 )
                strBuf += "&nbsp";
            else
                strBuf += g_page.Server.HtmlEncode( strMsg );
            strBuf +=   "</span></TD>";
            return( strBuf );
        }

        //
        // FooterMsg v2 ONLY
        //
        public void FooterMsg( string strMsg, int msgTyp )
        {
            // Uses the Page given to the constructor.
            FooterMsg( g_page, strMsg, msgTyp );
        }
        private string FooterMsgEncode( string strMsg )
        {
            // The order matters: HTML-encode first, then turn CR-LF into "</br>", then double
            // single quotes for the script string. Example: "a\r\nb" becomes "a</br>b".
            string strOut = g_page.Server.HtmlEncode( strMsg );
            strOut = strOut.Replace("\r\n", "</br>");
            strOut = strOut.Replace("'", "''");
            return( strOut );
        }
        public void FooterMsg( Page pg, string strMsg, int msgTyp )
        {
            string strScript;
            string fgColor;
            string bgColor;
            // Chooses the text and background colours; unknown types get black on the pale yellow
            // background.
            switch( msgTyp ) {
                case MT_ERR: /* error=red */
                    fgColor = "Red";
                    bgColor = "Yellow";
                    break;
                case MT_INF: /* info=green */
                    fgColor = "Green";
                    bgColor = "#FFFFCC";
                    break;
                case MT_WARN: /* warn=red */
                    fgColor = "Purple";
                    bgColor = "#FFFFCC";
                    break;
                default: /* normal=black */
                    fgColor = "Black";
                    bgColor = "#FFFFCC";
                    break;
            }
            strScript  = "<script language='javascript'>";
            // The script assumes a frame named footer that contains MsgTD and MsgID, and does not
            // check for them.
            strScript += "top.footer.document.getElementById('MsgTD').style.color = '" + fgColor + "';";
            strScript += "top.footer.document.getElementById('MsgTD').style.backgroundColor = '" + bgColor + "';";
            strScript += "top.footer.document.getElementById('MsgID').innerHTML = '" +
                FooterMsgEncode( strMsg ) + "';";
            strScript += "</script>";

            // Only the first FooterMsg registered in a request takes effect, because the same key
            // and page type are reused.
            pg.ClientScript.RegisterStartupScript( pg.GetType(), KEY_FOOTERMSG, strScript );

            // Clears the message kept in the session once it has been shown.
            g_sess[estC.SES_FOOTERMSGTYPE] = MT_NON;
            g_sess[estC.SES_FOOTERMSG] = "";
        }

        //
        // FooterMsg v1 (compatible) = v2(p_strErr,1)
        //
        public void FooterMsg()
        {
            // Shows whatever p_strErr holds as an error.
            FooterMsg( g_page, p_strErr, MT_ERR );
        }
        public void FooterMsg( SqlException ex )
        {
            // Stores the SQL error first so that p_strErr contains its message before it is shown.
            this.setErrStr( ex, null );
            FooterMsg();
        }

        //
        // FooterMsg Clear
        //
        public void clrFooterMsg()
        {
            string strBuf;
            // Unlike FooterMsg, this script checks that the footer frame and the cell exist. It
            // uses its own key, so it can be registered in the same request as a FooterMsg script.
            strBuf  = "<script language='javascript'>";
            strBuf += "if(top.footer){";
            strBuf += "if(top.footer.document.getElementById('MsgTD')){";
            strBuf += "top.footer.document.getElementById('MsgTD').style.color = 'Green';";
            strBuf += "top.footer.document.getElementById('MsgTD').style.backgroundColor = '#FFFFCC';";
            strBuf += "top.footer.document.getElementById('MsgID').innerHTML = '&nbsp';";
            strBuf += "}}</script>";

            g_page.ClientScript.RegisterStartupScript( g_page.GetType(), KEY_CLRFOOTERMSG, strBuf );

        }

        //
        // 指定IDから、DataRowを得る。
        //
        public void setSelRow( DataGrid dg, int keyCell, object key )
        {

            // A null key clears the selection.
            if( key == null ) {
                dg.SelectedIndex = -1;
                return;
                }
            int ii = 0;
            for( ; ii<dg.Items.Count; ii++ ) {
                DataGridItem di = dg.Items[ii];
                // Compares the cell text with key.ToString() exactly and selects the first match.
                // When the loop finishes without a match, ii equals Items.Count and the selection
                // is cleared.
                if( di.Cells[keyCell].Text == key.ToString() ) {
                    dg.SelectedIndex = ii;
                    break;
                    }
                }
            if( ii == dg.Items.Count )
                dg.SelectedIndex = -1;
            return;
        }


        /* def27＋ */
        //
        // 次の番号を得る
        //
        public int getNextNo( DataTable dt, string clmname )
        {
            // Returns the largest non-null value plus one. Example: {3, 7, DBNull} gives 8, and an
            // empty table gives 1. The running maximum starts at 0, so tables holding only zeros
            // or negatives also give 1.
            int ii;
            int incrpos = 0;
            DataRow dr;
            int derval;

            for( ii=0; ii<dt.Rows.Count; ii++ ) {
                dr = dt.Rows[ii];
                if( dr[clmname] != System.DBNull.Value ) {
                    // The unboxing cast requires the column to hold Int32; any other numeric type
                    // throws InvalidCastException.
                    derval = (int)dr[clmname];
                    if( derval > incrpos ) {
                        incrpos = derval;
                        }
                    }
                }
            return( incrpos + 1 );
        }
        /* def27＋ */


        /* def37＋ */
        //
        // 一覧見出しの表示
        //
        public static void setLstHead( Literal lit, Boolean visible, string strHead )
        {
            lit.Visible = visible;
            if( visible ) {
                // strHead goes into the markup as given, so it may contain HTML. When the literal
                // is hidden, Text is left unchanged.
                lit.Text = "<div class='head'>" + strHead + "</div>\r\n";
                }
        }
        /* def37＋ */

        //
        // 見積計画プロジェクト規模の取得
        //
        public Boolean GetProjScale( string pid )
        {
            string strsql;
            DataTable dt;
            DataRow dr;
            Boolean bRet = false;

            // Quotes in pid are doubled. "NOT CVALID = '1'" is not true when CVALID is NULL, so
            // rows with a NULL flag are left out of this query and also of the third one below.
            strsql  = "select sum(NUFP) AS NUFPALL, sum(NFP) AS NFPALL, sum(NLOC) AS NLOCALL";
            strsql += " from VFUNCLST2";
            strsql += " where CPROJID = '" + ( pid ?? "" ).Replace( "'", "''" ) + "'";
            strsql += " and NOT CVALID = '1'";
            dt = SelectSQL( strsql );
            // A SUM query returns one row even when nothing matches, with NULL sums, so IsValidDT
            // fails only when no connection string is set.
            if( IsValidDT(dt) ) {
                dr = dt.Rows[0];
                p_ps_ufp = dr["NUFPALL"];
                p_ps_fp  = dr["NFPALL"];
                p_ps_loc = dr["NLOCALL"];
                dt.Dispose();

                strsql  = "select sum(C.NHOUR) AS NHOURALL, sum(C.NHUSE) AS NHUSEALL, sum(C.NLUSE) AS NLUSEALL";
                strsql += " from TCHARGE C";
                strsql += " inner join TFUNCTION F";
                // Sums the stage 1 charges of functions whose CVALID is not '1', into ps_hour,
                // pr_hour and pr_loc.
                strsql += " on F.CPROJID = C.CPROJID and F.NFUNCID = C.NFUNCID and C.NSTAGE = 1 and NOT F.CVALID = '1'";
                strsql += " where C.CPROJID = '" + ( pid ?? "" ).Replace( "'", "''" ) + "'"; /* auto exclude fileid != 0 */


                dt = SelectSQL( strsql );
                if( IsValidDT(dt) ) {
                    dr = dt.Rows[0];
                    p_ps_hour = dr["NHOURALL"];
                    p_pr_hour = dr["NHUSEALL"];
                    p_pr_loc  = dr["NLUSEALL"];
                    dt.Dispose();
                    strsql  = "select sum(C.NHOUR) AS NHOURALL, sum(C.NHUSE) AS NHUSEALL, sum(C.NLUSE) AS NLUSEALL";
                    strsql += " from TCHARGE C";
                    strsql += " inner join TFUNCTION F";
                    // Sums the stage 1 charges of functions whose CVALID is '1'. Only the NHUSE
                    // total is added to pr_hour.
                    strsql += " on F.CPROJID = C.CPROJID and F.NFUNCID = C.NFUNCID and C.NSTAGE = 1 and F.CVALID = '1'";
                    strsql += " where C.CPROJID = '" + ( pid ?? "" ).Replace( "'", "''" ) + "'"; /* auto exclude fileid != 0 */
                    dt = SelectSQL( strsql );
                    if( IsValidDT(dt) ) {
                        dr = dt.Rows[0];
                        // ToInt turns DBNull into 0 and rounds decimal sums half to even. Example:
                        // 120 plus 30 gives 150, and pr_hour then holds a boxed int instead of the
                        // database value.
                        int iHour = ToInt(p_pr_hour);
                        iHour += ToInt(dr["NHUSEALL"]);
                        p_pr_hour = iHour;
                        dt.Dispose();
                        bRet = true;
                        }
                    }
                }
            return( bRet );
        }

        /* for focus */
        public static void setfocus( WebControl ctrl ) {
            // Focus is set only on a visible, enabled control, and only while no startup script is
            // registered under the setfocus key for the page.
            if( ctrl.Visible && ctrl.Enabled && !ctrl.Page.ClientScript.IsStartupScriptRegistered(KEY_SETFOCUS) ) {
                ctrl.Focus();
                }
        }
        /* add20 ＋ */

        //
        // 定数系
        //
        public string fuser {
            // Read from application state on every access. chkParent, getUnderGrps and
            // getChildProjs prefix their database function names with it.
            get { return( g_app["FunctionUser"].ToString() ); }
            }
        /// <summary>
        /// InsItem, UpItem, DelItem and GetIdentId insert this name as given, so it must be set
        /// before them.
        /// </summary>
        public string strTbName {
            get { return( p_strTbName ); }
            set { p_strTbName = value; }
            }
        /// <summary>
        /// Settable, so pages can replace the message before calling FooterMsg().
        /// </summary>
        public string strErr {
            get { return( p_strErr ); }
            set { p_strErr = value; }
            }
        public string strSysErr {
            get { return( p_strSysErr ); }
            }
        /// <summary>
        /// -1 for exceptions that are not SQL errors, the SqlException number for SQL errors, and 1
        /// or 2 from the login check.
        /// </summary>
        public int intErrNo {
            get { return( p_intErrNo ); }
            }
        public int intErrKind {
            get { return( p_intErrKind ); }
            }
        public int intUpNum {
            get { return( p_intUpNum ); }
            }
        public int intKeyId {
            get { return( p_intKeyId ); }
            }
        public string UserId {
            get { return( p_uid ); }
            }
        public string Passwd {
            get { return( p_pswd ); }
            }
        public string UserName {
            get { return( p_uname ); }
            }
        /// <summary>
        /// Set by GetUserInfo and overwritten from the session by every chkComp call.
        /// </summary>
        public int UserLvl {
            get { return( p_ulvl ); }
            }
        public string UserLvlName {
            get { return( p_ulvlname ); }
            }
        public string UserGrp {
            get { return( p_ugrp ); }
            }
        public string UserGrpName {
            get { return( p_ugrpname ); }
            }
        /// <summary>
        /// DLOGIN is read before upLastLogin runs, so this is the previous login time, or DBNull.
        /// </summary>
        public object LastLogin {
            get { return( p_lastLogin ); }
            }
        /// <summary>
        /// Holds the default DateTime until a password check succeeds.
        /// </summary>
        public DateTime NowLogin {
            get { return( p_nowLogin ); }
            }
        public string lastProjid {
            get { return( p_lastProjid ); }
            }
        public Boolean IndCost {
            get { return( p_IndCost ); }
            }
        public Boolean IndEst {
            get { return( p_IndEst ); }
            }
        public int HofMonth {
            get { return( p_HofMonth ); }
            }
        public string ProfitRate {
            get { return( p_ProfitRate ); }
            }
        public clsCrypt crypt {
            get { return( cCrypt ); }
            }
        public object phDate {
            get { return( p_phDate ); }
            }
        public int phNum {
            get { return( p_phNum ); }
            }
        public double phMoney {
            get { return( p_phMoney ); }
            }
        public string phText {
            get { return( p_phText ); }
            }
        public string phNote {
            get { return( p_phNote ); }
            }
        public object ps_ufp {
            get { return( p_ps_ufp ); }
            }
        public object ps_fp {
            get { return( p_ps_fp ); }
            }
        public object ps_loc {
            get { return( p_ps_loc ); }
            }
        public object ps_hour {
            get { return( p_ps_hour ); }
            }
        /// <summary>
        /// A database value, or DBNull, after the second GetProjScale query; a boxed int once all
        /// three queries have run.
        /// </summary>
        public object pr_hour {
            get { return( p_pr_hour ); }
            }
        public object pr_loc {
            get { return( p_pr_loc ); }
            }
    }
}
