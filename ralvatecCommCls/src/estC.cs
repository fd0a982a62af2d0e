/*
 * Holds shared constants: string names used as keys for application, session and login values, and
 * numeric codes for user levels, shared info IDs, price and master divisions, edit states, project
 * phases and screen modes. The class has only const members, so callers use them through the class
 * name and never need an instance. Numeric groups are independent of each other: the same number,
 * such as 1, means different things in different groups, so a value is only meaningful alongside
 * the group it was taken from.
 */
namespace ralvatecCommCls
{
    /// <summary>
    /// SEEST 共通定数定義
    /// </summary>
    public class estC
    {
        // アプリケーション変数
        public const string APP_CONNSTR = "ConnStr";        // 接続文字列
        /// <summary>
        /// Each APP_ constant is a name under which an application-level value is stored, not the
        /// value itself.
        /// </summary>
        public const string APP_FUNCUSER = "FunctionUser";
        public const string APP_INDCOST = "IndCost";
        public const string APP_INDEST = "IndEst";
        public const string APP_HMONTH = "HofMonth";
        // セッション変数
        // フッター表示
        public const string SES_FOOTERMSG = "FooterMsg";
        /// <summary>
        /// The SES_ strings are session key names; two keys that share a string would overwrite
        /// each other's values.
        /// </summary>
        public const string SES_FOOTERMSGTYPE = "FooterMsgType";
        // 編集グループ・ユーザー名
        public const string SES_EDITGRPID = "EditGroupID";
        public const string SES_EDITUSERID = "EditUserID";
        public const string SES_EDITCUSTID = "EditCustID";
        public const string SES_EDITLANGID = "EditLangID";
        public const string SES_EDITPROJID = "EditProjID";
        public const string SES_EDITPRIID = "EditPriceID";
        public const string SES_EDITPROCID = "EditProcID";
        // 公数プロジェクト・機能選択
        public const string SES_SELPROJID = "SelectProjID";
        public const string SES_SELFUNCID = "SelectFuncID";
        public const string SES_SELPHASE = "SelectPhase";
        // ユーザー管理選択
        public const string SES_SELUSERID = "SelectUserID";
        public const string SES_SELUSERKIND = "SelectUserKind";
        // 見積もり情報検索条件
        public const string SES_SERGRPID = "SearchGroupID";
        public const string SES_SERUSERNAME = "SearchUserName";
        public const string SES_SERUSERCODE = "SearchUserCode";
        // その他
        public const string SES_EDITMODE = "EditMode";
        // エラー時変数名
        public const string ERR_LASTSQL = "LastSQL";
        // 名称・定数
        public const string STR_PRGNAME = "SEESTWeb";       // AuthInfoのProgName
        /// <summary>
        /// Display labels written in full-width brackets; text compared against them must match
        /// exactly, brackets included.
        /// </summary>
        public const string STR_ROOT = "【ルート】";
        public const string STR_NOTHING = "【指定なし】";
        public const string STR_ADMINGRP = "EST_ADMIN";
        public const int NUM_PASSWD = 16;
        // 認証情報
        public const string LOGIN_USERLVL = "UserLvl";
        public const string LOGIN_USERLVLNAME = "UserLvlName";
        public const string LOGIN_USERID = "UserId";
        public const string LOGIN_USERNAME = "UserName";
        public const string LOGIN_USERGRP = "UserGrp";
        public const string LOGIN_USERGRPNAME = "UserGrpName";
        public const string LOGIN_LASTLOGIN = "LastLoginDate";
        public const string LOGIN_NOWLOGIN = "NowLoginDate";
        // ユーザーレベル
        public const int UL_USER = 1;
        public const int UL_LEADER = 2;
        public const int UL_PM = 4;      // USERだけど、事務処理でPM権限
        public const int UL_ADMIN = 8;
        public const int UL_ROOT = 128;
        // 共有情報ＩＤ
        public const int SK_VMAJOR = 1;
        public const int SK_VMINOR = 2;
        public const int SK_FUNCBIT = 3;
        public const int SK_FUNCUSER = 4;
        public const int SK_HMONTH = 11;
        public const int SK_INDCOST = 12;
        public const int SK_INDEST = 13;
        public const int SK_PRPFITRATE = 20;
        // 単価区分
        public const int PR_PRICE = 1;
        public const int PR_WORKPRI = 2;
        public const int PR_COST = 3;
        // マスター区分
        public const int DIV_NEW_OR_RE = 1;
        public const int DIV_IMPORTANCE = 2;
        public const int DIV_DIFFICULTY = 3;
        public const int DIV_SECURE = 4;
        public const int DIV_TERM = 5;
        public const int DIV_PROCESS = 7;
        public const int DIV_DELIVE = 8;
        public const int DIV_RIGHT = 9;
        public const int DIV_GUARANTEE = 10;
        public const int DIV_INSTALL = 11;
        public const int DIV_CONSERV = 12;
        public const int DIV_EDUCATE = 13;
        public const int DIV_MEETING = 14;
        public const int DIV_COCOMOLVL = 15;
        public const int DIV_OWNER = 16;
        public const int DIV_JOBTYPE = 17;
        public const int DIV_PRIBASIS = 18;
        public const int DIV_PURCHASE = 19;
        public const int DIV_FPKIND = 20;
        public const int DIV_FPCOMPLEX = 21;
        // 救済措置処理モード
        public const int DB_INS = 1;
        public const int DB_UP = 2;
        public const int DB_DEL = 3;
        // 編集情報最新の確認
        public const int ED_NON = 0;
        public const int ED_NEW = 1;
        public const int ED_UP = 2;
        public const int ED_DEL = 3;
        public const int ED_ERR = -1;
        // 見積もり指標計算区分
        public const int CNV_INT = 1;
        public const int CNV_INT_C = 2;
        public const int CNV_INT_M = 3;
        public const int CNV_DBL_2 = 4;
        // 見積もり指標計算区分
        public const int CCM_SCALE = 1;
        public const int CCM_COST = 2;
        // 援用・取込時エラー 2627 dup 547 ref
        public const int DBER_DUP = 2627;
        public const int DBER_REF = 0x0223;
        public const int DBER_NULL = 0x0203;
        // プロジェクトフェーズ区分
        public const int PK_RESULT = 1;
        public const int PK_DELIV = 2;
        public const int PK_DELIV_R = 3;
        public const int PK_ACCEPT = 4;
        public const int PK_ACCEPT_R = 5;
        public const int PK_END = 8;
        public const int PK_END_R = 9;
        public const int PK_END_MEMO = 16;
        // 選択編集モード
        public const int USEL_EDPROJ = 1;
        // 見積もり指標出力パターン定数
        public const int STYP_MAX = 1;
        public const int STYP_MIN = 2;
        public const int STYP_NUM = 0;
        // フラグ変数
        public const string FLG_ON = "1";
        public const string FLG_OFF = "0";
        // STAT変数定義
        public const int STAT_NORMAL = 0;
        public const int STAT_END = 128;
        public const int STAT_FEX = 256;
        // 公数画面リターン定数
        public const int DFP_NON = 0;
        public const int DFP_PROJ = 1;
        public const int DFP_TOPFUNC = 2;
        // 局所見積画面の見積配分法モード
        public const int HSB_LOC = 0;
        public const int HSB_FP = 1;
    }
}
